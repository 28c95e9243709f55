/*
 * Drives a build as the menu does: entries go into WordCloud.Entries, form.Build starts placement,
 * and Finish waits until WordCloud.IsBusy turns false and the scheduler's animations end. The
 * tests then check where words land, inside an image shape without sharing visibility-grid cells,
 * or in a column beside the shape when their group is -1, along with weight ranking, rotation,
 * font, stretch, palette colours, image entries and failure messages. WordCloud and ColorPalette
 * settings are shared, so tests that change them restore them in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using UMD.HCIL.Piccolo;
using Xunit;

public class BuildTests
{
	/// <summary>Words → Build as the menu runs it.</summary>
	internal static void Build(CloudHostForm form)
	{
		form.Build();
		Finish(form);
	}

	/// <summary>Waits for the placement worker and the animations it starts.</summary>
	internal static void Finish(CloudHostForm form)
	{
		// Placement gets up to 30 s and its animations 5 s more; a false Pump result fails the
		// test instead of letting it hang.
		Assert.True(Ui.Pump(30000, () => !WordCloud.IsBusy()));
		Assert.True(Ui.Pump(5000, () => form.Canvas.Root.GetActivityScheduler().GetActivities().Count == 0));
	}

	/// <summary>A 700 × 500 frame with a hole in its middle made the shape, as Words → Shape from image… does.</summary>
	static void FrameShape()
	{
		using (Bitmap image = new Bitmap(700, 500))
		{
			// A white 300 × 200 hole at (200, 150) sits in a black 700 × 500 frame; the outline
			// traced from it becomes the root shape.
			using (Graphics g = Graphics.FromImage(image)) { g.Clear(Color.Black); g.FillRectangle(Brushes.White, 200, 150, 300, 200); }
			WordCloud.ApplyRootShape(ImageOutliner.TraceOutline(image));
		}
	}

	internal static void AddWords(params string[] words)
	{
		// Each entry is keyed by its text and weighted by its position from 1, so the last word
		// given is the heaviest.
		for (int i = 0; i < words.Length; i++) WordCloud.Entries.Add(words[i], new Item(words[i], i + 1));
	}

	/// <summary>
	/// Selected nodes are left out; the layout test shows that the added trial words are the
	/// selected ones.
	/// </summary>
	static IEnumerable<WordNode> Words() { return WordCloud.WordNodes.Where(n => !n.IsSelected()); }

	/// <summary>
	/// The second item of the second top menu, whose Enabled state shows whether a build is
	/// running.
	/// </summary>
	static ToolStripItem BuildItem(CloudHostForm form) { return ((ToolStripMenuItem)form.MainMenuStrip.Items[1]).DropDownItems[1]; }

	static int VisibleCaptions(CloudHostForm form) { return form.Canvas.Camera.ChildrenReference.OfType<CaptionNode>().Count(c => c.Visible); }

	[Fact]
	public void Build_OnAnImageShape_PlacesWordsInsideApartAndStacksTheRestBeside()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				FrameShape();
				AddWords("tau", "nu", "chi", "rho", "pi");
				WordCloud.Entries.Add("w", new Item("wwwwwwwwwwww", 100));
				int captions = VisibleCaptions(form);
				form.Build();
				// Build returns while placement still runs, so the busy flag, the disabled item
				// and one extra caption are checked before Finish.
				Assert.True(WordCloud.IsBusy());
				Assert.False(BuildItem(form).Enabled);
				Assert.Equal(captions + 1, VisibleCaptions(form));
				Finish(form);
				Assert.True(BuildItem(form).Enabled);
				Assert.Equal(captions, VisibleCaptions(form));

				RectangleF shape = WordCloud.CloudRoot.GetPath().GetBounds();
				RectangleF view = form.Canvas.Camera.LocalToView(form.Canvas.Camera.Bounds);
				Assert.True(view.Contains(shape));
				// The twelve-w entry weighs 100, the heaviest, yet its group of -1 marks it as not
				// placed inside the shape.
				Assert.Equal(-1, WordCloud.WordNodes.Single(n => n.GetLabel().StartsWith("www")).GetGroupId());
				Assert.Equal(5, Words().Count(n => n.GetGroupId() == 0));
				Region inside = new Region(WordCloud.CloudRoot.GetPath());
				HashSet<Point> taken = new HashSet<Point>();
				// Unplaced words stand in a column one tenth of the shape's width to the right of
				// its right edge.
				float column = shape.Right + shape.Width * .1f;
				foreach (WordNode node in WordCloud.WordNodes)
				{
					if (node.GetGroupId() < 0)
					{
						Assert.Equal(column, node.Bounds.X, 2);
						continue;
					}
					Assert.Equal(0, node.GetGroupId());
					PointF at = node.GetAnchorPoint();
					Assert.Equal(at.X, node.Bounds.X, 2);
					Assert.Equal(at.Y, node.Bounds.Y, 2);
					// Offsets are the anchor's distance from the shape's corner rounded to whole
					// units; each set grid cell is one unit there, so a repeated point means two
					// words overlap, and the cell centre at +0.5 must lie inside the shape's
					// region.
					int cellX = Convert.ToInt32(at.X - shape.X), cellY = Convert.ToInt32(at.Y - shape.Y);
					bool[][] cells = node.visibilityGrid.Cells;
					for (int x = 0; x < cells.Length; x++)
						for (int y = 0; y < cells[x].Length; y++)
							if (cells[x][y])
							{
								Assert.True(taken.Add(new Point(cellX + x, cellY + y)), node.GetLabel() + " meets another word");
								Assert.True(inside.IsVisible(shape.X + cellX + x + .5f, shape.Y + cellY + y + .5f), node.GetLabel() + " leaves the shape");
							}
				}
				CaptionNode watermark = form.Canvas.Layer.ChildrenReference.OfType<CaptionNode>().Single();
				Assert.Equal(shape.Bottom + shape.Height * .01f, watermark.Bounds.Y, 2);

				// A second build changes the shown words only on the UI thread, which paints them.
				form.Build();
				// The UI thread is blocked while the worker runs, so the shown words must stay
				// unchanged until it pumps again.
				System.Threading.Thread.Sleep(1000);
				Assert.Equal(5, Words().Count(n => n.GetGroupId() == 0));
				Finish(form);
			}
		});
	}

	[Fact]
	public void Build_OnTheDefaultShape_StacksEveryWordBesideAndStaysUsable()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				AddWords("tau", "nu");
				Build(form);
				float y = 0;
				foreach (WordNode node in WordCloud.WordNodes)
				{
					Assert.Equal(-1, node.GetGroupId());
					// On the default 4500-wide shape no word fits, so the column starts at 4500 +
					// 450 = 4950 and each word sits 1.05 selection heights below the one before.
					Assert.Equal(4950f, node.Bounds.X, 2);
					Assert.Equal(y, node.Bounds.Y, 2);
					y += node.GetSelectionBounds().Height * 1.05f;
				}
				Assert.True(BuildItem(form).Enabled);
				Build(form);
				Assert.True(BuildItem(form).Enabled);
			}
		});
	}

	[Theory]
	[InlineData(20, 50)]
	[InlineData(5000, 60)]
	public void Layout_KeepsTheHeaviestUpToTheClampedCountAndAddsTheTrialWords(int count, int kept)
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				// Sixty entries w1 to w60 weigh 1 to 60, so w60 ranks first.
				for (int i = 1; i <= 60; i++) WordCloud.Entries.Add("w" + i, new Item("w" + i, i));
				WordCloud.SetMaxWordCount(count);
				WordCloud.Layout();
				List<WordNode> words = Words().ToList();
				// A requested 20 still keeps 50 words and 5000 keeps all 60, and weights are
				// rescaled so the heaviest kept word gets 1 and the lightest 0.
				Assert.Equal(kept, words.Count);
				Assert.Equal("w60", words[0].GetLabel());
				Assert.Equal(1f, words[0].GetWeight());
				Assert.Equal(0f, words[kept - 1].GetWeight());
				// The trial words come from splitting one table string on the characters of
				// another; they must be the first nodes, selected and in reverse order.
				string[] trial = StringTable.GetString(-123695193).Split(StringTable.GetString(-123675533).ToCharArray());
				Assert.Equal(trial.Reverse(), WordCloud.WordNodes.Take(trial.Length).Select(n => n.IsSelected() ? n.GetLabel() : null));
			}
		});
	}

	[Fact]
	public void Build_WithNoWords_StopsWithTheLayoutMessage()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				// Building with no entries throws with the table string for that id as its message
				// and leaves the cloud idle.
				Assert.Equal("_-123695134", Assert.Throws<Exception>(() => form.Build()).Message);
				Assert.False(WordCloud.IsBusy());
			}
		});
	}

	[Theory]
	[InlineData(0, 4)]
	[InlineData(4, 0)]
	public void RotationMode_ShowsAtTheNextBuild(int first, int second)
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				try
				{
					AddWords("mm", "ww");
					WordCloud.SetRotationMode(first);
					Build(form);
					Func<bool> across = () => Words().All(n => n.Bounds.Width > n.Bounds.Height);
					Assert.Equal(first == 0, across());
					WordCloud.SetRotationMode(second);
					// Changing the mode leaves the laid-out words as they are; it shows only after
					// the next build.
					Assert.Equal(first == 0, across());
					Build(form);
					Assert.Equal(second == 0, across());
				}
				finally { WordCloud.SetRotationMode(1); }
			}
		});
	}

	[Fact]
	public void FontAndStretch_ShowAtTheNextBuild()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				try
				{
					AddWords("mm");
					WordCloud.SetRotationMode(0);
					Build(form);
					WordNode word = Words().Single();
					float plain = word.Bounds.Width;
					WordCloud.SetWordFont(new Font(FontFamily.GenericSerif, 30f, FontStyle.Bold));
					// A new font does not resize existing nodes until a rebuild; a stretch of 2
					// then doubles the width to within 0.5.
					Assert.Equal(plain, word.Bounds.Width);
					Build(form);
					float bold = word.Bounds.Width;
					Assert.NotEqual(plain, bold, 1);
					WordCloud.SetHorizontalStretch(2f);
					Build(form);
					Assert.Equal(2 * bold, word.Bounds.Width, 0);
				}
				finally { WordCloud.SetRotationMode(1); WordCloud.SetHorizontalStretch(1f); }
			}
		});
	}

	[Fact]
	public void GradientAndRainbow_ColourTheWords()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				AddWords("tau", "nu", "chi");
				ColorPalette.SetGradientStart(Color.FromArgb(255, 200, 0, 0));
				ColorPalette.SetGradientEnd(Color.FromArgb(255, 0, 0, 200));
				// Six colours run from start to end in equal steps: red falls 200 to 0 and blue
				// rises 0 to 200 by 40.
				Assert.Equal(new[] { 200, 160, 120, 80, 40, 0 }, ColorPalette.Colors.Select(c => (int)c.R));
				Assert.Equal(new[] { 0, 40, 80, 120, 160, 200 }, ColorPalette.Colors.Select(c => (int)c.B));
				Build(form);
				foreach (WordNode word in Words())
				{
					// Each word's brush comes from the palette and its pen is the one at the same
					// index, so red equals 200 − 40 × index.
					int index = ColorPalette.Brushes.IndexOf(word.GetFillBrush());
					Assert.True(index >= 0);
					Assert.Same(ColorPalette.Pens[index], word.GetOutlinePen());
					Assert.Equal(200 - 40 * index, word.GetFillBrush().Color.R);
				}
				Assert.False(ColorPalette.GetRainbow());
				// Switching to rainbow changes the palette: the last brush becomes red and the
				// first pen violet.
				ColorPalette.SetRainbow(true);
				Assert.Equal(Color.Red, ColorPalette.Brushes[5].Color);
				Assert.Equal(Color.Violet, ColorPalette.Pens[0].Color);
			}
		});
	}

	[Fact]
	public void ImageEntry_IsDrawnAsItsOutlineScaledToItsSize()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				try
				{
					Item image = new Item("picture", 5);
					// Four points separated by "!" give a 20 × 10 outline; the built node keeps
					// the four points but draws them at 40 × 20.
					image.SetShapePath("0,0,0!20,0,1!20,10,1!0,10,129");
					WordCloud.Entries.Add(image.Text, image);
					WordCloud.SetRotationMode(0);
					Build(form);
					WordNode node = Words().Single();
					Assert.Equal(4, node.GetPath().PointCount);
					Assert.Equal(40, node.GetPath().GetBounds().Width, 2);
					Assert.Equal(20, node.GetPath().GetBounds().Height, 2);
				}
				finally { WordCloud.SetRotationMode(1); }
			}
		});
	}

	[Fact]
	public void AddImageShape_KeepsTheHiddenPathFormat_SoBuildStops()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				string file = Path.GetTempFileName();
				using (Bitmap image = new Bitmap(4, 4))
				{
					using (Graphics g = Graphics.FromImage(image)) g.Clear(Color.Black);
					image.Save(file);
				}
				AddWords("tau");
				// The image becomes an entry keyed by the file path with weight 1; its shape path
				// holds only repeats of one table string, and building with it throws another
				// table message and leaves the cloud idle.
				WordCloud.AddImageShape(file);
				Item entry = WordCloud.Entries[file];
				Assert.Equal(1f, entry.Weight);
				Assert.Equal(string.Empty, entry.GetShapePath().Replace("_-123675557", string.Empty));
				Assert.Equal("_-123695164", Assert.Throws<Exception>(() => form.Build()).Message);
				Assert.False(WordCloud.IsBusy());
			}
		});
	}
}
