/*
 * Runs node and camera animations, the activity scheduler and word and caption painting inside a
 * started program, checking results by position, scale and painted pixels. Each test runs its body
 * through Ui.Run on a CloudHostForm from Ui.StartProgram that is disposed afterwards. Animations
 * are driven by the root's activity scheduler, so the tests wait with Ui.Pump until its activity
 * list empties instead of sleeping a fixed time. Painted turns a rendered bitmap into a pixel
 * count, so paint checks assert a share of pixels within bounds rather than an exact image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

public class AnimationTests
{
	/// <summary>
	/// Visits every column and row with GetPixel and counts the pixels the predicate accepts;
	/// callers divide by the area for a share, e.g. 30 hits in a 10 × 10 image give 0.3.
	/// </summary>
	static int Painted(Bitmap image, Func<Color, bool> counts)
	{
		int painted = 0;
		for (int x = 0; x < image.Width; x++)
			for (int y = 0; y < image.Height; y++)
				if (counts(image.GetPixel(x, y))) painted++;
		return painted;
	}

	[Fact]
	public void AnimateToBounds_StepsOnTheSchedulerTimerToItsTarget()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				ActivityScheduler scheduler = form.Canvas.Root.GetActivityScheduler();
				WordNode root = WordCloud.CloudRoot;
				// The move is registered with the scheduler at once, but the root keeps its 4500 ×
				// 3000 bounds until the timer steps it.
				Activity move = root.AnimateToBounds(1000, 500, 900, 600, 400);
				Assert.Equal(new[] { move }, scheduler.GetActivities());
				Assert.Equal(new RectangleF(0, 0, 4500, 3000), root.Bounds);
				Ui.Pump(200);
				Assert.InRange(root.Bounds.X, 1f, 999f);
				// Pump reports whether the condition came true within 2000 ms; the 400 ms move
				// should end well inside that, and the empty list shows the finished activity was
				// dropped.
				Assert.True(Ui.Pump(2000, () => scheduler.GetActivities().Count == 0));
				Assert.False(move.IsStepping());
				// Both the bounds and the path are checked, so the last step must move the path
				// along with the bounds.
				foreach (RectangleF end in new[] { root.Bounds, root.GetPath().GetBounds() })
				{
					Assert.Equal(1000, end.X, 2);
					Assert.Equal(500, end.Y, 2);
					Assert.Equal(900, end.Width, 2);
					Assert.Equal(600, end.Height, 2);
				}
			}
		});
	}

	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void AnimateViewToCenterBounds_EndsCentredAndTheCanvasPaintsThroughTheView(bool fit)
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				UMD.HCIL.Piccolo.PCamera camera = form.Canvas.Camera;
				RectangleF own = camera.Bounds;
				// With fit the expected scale is the smaller ratio, so the whole 2000 × 1000
				// rectangle fits: an 800 × 600 camera gives min(0.4, 0.6) = 0.4; without fit the
				// scale stays 1 and only the centre moves.
				float scale = fit ? Math.Min(own.Width / 2000, own.Height / 1000) : 1;
				camera.AnimateViewToCenterBounds(new RectangleF(-800, -400, 2000, 1000), fit, 300);
				Assert.Equal(1f, camera.ViewScale);
				Assert.True(Ui.Pump(2000, () => form.Canvas.Root.GetActivityScheduler().GetActivities().Count == 0));
				Assert.Equal(scale, camera.ViewScale, 4);
				// (200, 100) is the centre of the target rectangle, -800 + 1000 and -400 + 500, so
				// it must map to the middle of the camera.
				PointF centre = camera.ViewToLocal(new PointF(200, 100));
				Assert.Equal(own.Width / 2, centre.X, 2);
				Assert.Equal(own.Height / 2, centre.Y, 2);
				// The shape's top left corner (0, 0) is painted where the view puts it.
				PointF corner = camera.ViewToLocal(PointF.Empty);
				using (Bitmap shot = new Bitmap(form.Canvas.Width, form.Canvas.Height))
				{
					form.Canvas.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
					// Red 240 three pixels inside the corner and 255 three pixels outside show
					// that the canvas paint goes through the camera's view transform.
					Assert.Equal(240, shot.GetPixel((int)corner.X + 3, (int)corner.Y + 3).R);
					Assert.Equal(255, shot.GetPixel((int)corner.X - 3, (int)corner.Y - 3).R);
				}
			}
		});
	}

	[Fact]
	public void Scheduler_AddsOnceStepsLastFirstAndStopsStepping()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				ActivityScheduler scheduler = form.Canvas.Root.GetActivityScheduler();
				List<string> steps = new List<string>();
				// Each activity lasts 60 s and records its name on every step, so the record shows
				// the order in which the scheduler steps them.
				Func<string, Activity> make = name => new Activity(60000, t => steps.Add(name));
				Activity a = make("a"), b = make("b"), c = make("c");
				Assert.False(scheduler.HasActivities());
				scheduler.AddActivity(a);
				scheduler.AddActivity(b);
				// Adding a again must not duplicate it, and AddActivityAndStart with true puts c
				// in front, giving c, a, b.
				scheduler.AddActivity(a);
				scheduler.AddActivityAndStart(c, true);
				Assert.Equal(new[] { c, a, b }, scheduler.GetActivities());
				Assert.True(scheduler.HasActivities());
				// One manual update steps the list from last to first, which is why the record
				// reads "bac".
				scheduler.UpdateActivities(Environment.TickCount);
				Assert.Equal("bac", string.Concat(steps));
				scheduler.RemoveActivity(a);
				steps.Clear();
				// After removal only b and c step on the timer; waiting for four steps spans more
				// than one timer tick.
				Assert.True(Ui.Pump(1000, () => steps.Count >= 4));
				Assert.DoesNotContain("a", steps);
				scheduler.ClearActivities();
				Assert.False(scheduler.HasActivities());
				steps.Clear();
				// With the list cleared, 100 ms of pumping must record no step at all.
				Ui.Pump(100);
				Assert.Empty(steps);
			}
		});
	}

	[Theory]
	[InlineData(0f, 0f, false, false, 0, .25, .6)]
	[InlineData(1.1f, 0f, false, false, 0, 0, 0)]
	[InlineData(0f, 1.1f, false, false, 0, .95, 1)]
	[InlineData(0f, 0f, true, false, 0, .02, .15)]
	[InlineData(0f, 0f, false, true, -1, 0, 0)]
	[InlineData(0f, 0f, false, true, 0, .25, .6)]
	public void WordPaint_FollowsDetailThresholdsOutlinesAndPlacedOnly(float draw, float fill, bool outlines, bool placedOnly, int group, double least, double most)
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				try
				{
					BuildTests.AddWords("i", "mmmm");
					WordCloud.Layout();
					WordCloud.ArrangeWords();
					WordNode word = WordCloud.WordNodes.Single(n => n.GetLabel() == "mmmm");
					word.SetGroupId(group);
					// The image is drawn at half scale, so the drawn size is half the larger side,
					// e.g. a 200 × 80 word gives 100, and a factor of 1.1 puts the threshold just
					// above it.
					float onScreen = .5f * Math.Max(word.Bounds.Width, word.Bounds.Height);
					word.drawScaleThreshold = draw * onScreen;
					word.fillScaleThreshold = fill * onScreen;
					ColorPalette.SetShowLayer(outlines);
					ColorPalette.SetShowHighlight(placedOnly);
					using (Bitmap image = new Bitmap((int)(word.Bounds.Width / 2), (int)(word.Bounds.Height / 2)))
					{
						using (Graphics g = Graphics.FromImage(image))
						{
							g.Clear(Color.White);
							g.ScaleTransform(.5f, .5f);
							word.FullPaint(new PaintContext(g));
						}
						double share = Painted(image, c => c.ToArgb() != Color.White.ToArgb()) / (double)(image.Width * image.Height);
						Assert.InRange(share, least, most);
					}
				}
				finally
				{
					// These palette switches are program-wide, so they are reset even when an
					// assertion fails.
					ColorPalette.SetShowLayer(false);
					ColorPalette.SetShowHighlight(false);
				}
			}
		});
	}

	[Fact]
	public void BusyCaption_PaintsItsTextWhileBuilding()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				BuildTests.AddWords("mm");
				// Captions hidden before the build are kept so the busy one can be found as the
				// single one that turns visible.
				List<CaptionNode> hidden = form.Canvas.Camera.ChildrenReference.OfType<CaptionNode>().Where(c => !c.Visible).ToList();
				form.Build();
				CaptionNode busy = hidden.Single(c => c.Visible);
				using (Bitmap image = new Bitmap((int)busy.Bounds.Right, (int)busy.Bounds.Bottom))
				{
					using (Graphics g = Graphics.FromImage(image)) busy.FullPaint(new PaintContext(g));
					// At least 20 strongly red pixels but no more than half the image means text
					// is drawn rather than nothing or a filled block.
					Assert.InRange(Painted(image, c => c.R > 200 && c.G < 80), 20, image.Width * image.Height / 2);
				}
				Assert.True(busy.Bounds.Width > 100);
				BuildTests.Finish(form);
				Assert.False(busy.Visible);
			}
		});
	}
}
