/*
 * Tests send WinForms events to the canvas by calling its protected handlers through
 * InteractionTests.Feed and Mouse. Recorder listeners on words or the camera log which events
 * reach them and in what order. Each UI test runs inside Ui.Run, on a window
 * InteractionTests.Start opens with the words alpha and beta. A separate test loads ImageNode from
 * a PNG written to the temp folder, checks where it paints, and checks the pair of images it
 * reports when its image is replaced.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using UMD.HCIL.Piccolo;
using Xunit;

/// <summary>
/// Where the canvas input handler sends events, what the events' typed accessors allow, and the
/// image node.
/// </summary>
public class InputTests
{
	/// <summary>Notes each event a node hands it as "Kind" or, with a probe, "Kind:result".</summary>
	sealed class Recorder : BasicInputListener
	{
		/// <summary>
		/// Entries are added in arrival order, so tests compare the whole sequence.
		/// </summary>
		public readonly List<string> Seen = new List<string>();
		/// <summary>
		/// When set, its result is appended to each entry, letting a test record what an accessor
		/// did during the event.
		/// </summary>
		public Func<InputEvent, string> Probe;

		void Note(InputEvent e)
		{
			// Without a probe the entry is the bare kind, e.g. "MouseMove".
			Seen.Add(e.Kind() + (Probe == null ? "" : ":" + Probe(e)));
		}

		public override void OnKeyDown(object sender, InputEvent e) { Note(e); }
		public override void OnKeyPress(object sender, InputEvent e) { Note(e); }
		public override void OnMouseDown(object sender, InputEvent e) { Note(e); }
		public override void OnMouseDrag(object sender, InputEvent e) { Note(e); }
		public override void OnMouseUp(object sender, InputEvent e) { Note(e); }
		public override void OnMouseMove(object sender, InputEvent e) { Note(e); }
		public override void MouseEnter(object sender, InputEvent e) { Note(e); }
		public override void MouseLeave(object sender, InputEvent e) { Note(e); }
	}

	[Fact]
	public void KeysGoToTheFocusPressesToThePressedNodeMovesToTheHoveredOneWithEnterAndLeave()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = InteractionTests.Start(out alpha, out beta))
			{
				PCanvas canvas = form.Canvas;
				Recorder onAlpha = new Recorder(), onBeta = new Recorder();
				alpha.AddInputEventListener(onAlpha);
				beta.AddInputEventListener(onBeta);
				// Both points lie on alpha; the first move also makes alpha the hovered node,
				// which is why alpha logs MouseEnter before two MouseMove entries.
				InteractionTests.Mouse(canvas, "OnMouseMove", MouseButtons.None, 178, 179);
				InteractionTests.Mouse(canvas, "OnMouseMove", MouseButtons.None, 180, 181);
				// The middle button neither pans nor zooms, so the view stays put.
				InteractionTests.Mouse(canvas, "OnMouseDown", MouseButtons.Middle, 180, 181);
				// Alpha was pressed, so the drag and the release still go to alpha even though the
				// pointer is over beta. Beta only gets MouseEnter, and alpha gets MouseLeave
				// before the drag.
				InteractionTests.Mouse(canvas, "OnMouseMove", MouseButtons.Middle, 412, 273);
				InteractionTests.Mouse(canvas, "OnMouseUp", MouseButtons.Middle, 412, 273);
				// Focus is given the pick path at beta's position, so the key press below goes to
				// beta and not to alpha, where the mouse was pressed.
				canvas.Root.GetInputHandler().FocusTarget(canvas.Camera.Pick(412, 273, 1f));
				InteractionTests.Feed(canvas, "OnKeyDown", new KeyEventArgs(Keys.A));

				Assert.Equal(new[] { "MouseEnter", "MouseMove", "MouseMove", "MouseDown", "MouseLeave", "MouseDrag", "MouseUp" }, onAlpha.Seen);
				Assert.Equal(new[] { "MouseEnter", "KeyDown" }, onBeta.Seen);
			}
		});
	}

	[Theory]
	[InlineData("OnKeyDown", "KeyCode", "A")]
	[InlineData("OnKeyDown", "KeyChar", "InvalidOperationException")]
	[InlineData("OnKeyDown", "Button", "InvalidOperationException")]
	[InlineData("OnKeyPress", "KeyChar", "a")]
	[InlineData("OnKeyPress", "Shift", "InvalidOperationException")]
	[InlineData("OnMouseDown", "Button", "Middle")]
	[InlineData("OnMouseDown", "KeyCode", "InvalidOperationException")]
	[InlineData("OnMouseDown", "Data", "InvalidOperationException")]
	public void TypedAccessorsThrowForTheWrongKindOfEvent(string feed, string accessor, string result)
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = InteractionTests.Start(out alpha, out beta))
			{
				PCanvas canvas = form.Canvas;
				Recorder onCamera = new Recorder();
				// The accessor is called by name; any exception it throws comes back wrapped in
				// TargetInvocationException, so the inner type's name is what gets recorded.
				onCamera.Probe = delegate(InputEvent e)
				{
					try
					{
						return typeof(InputEvent).GetMethod(accessor).Invoke(e, null).ToString();
					}
					catch (TargetInvocationException x)
					{
						return x.InnerException.GetType().Name;
					}
				};
				canvas.Camera.AddInputEventListener(onCamera);
				// With the camera focused, key events reach onCamera. The mouse events at
				// (800,600) fall away from both words.
				canvas.Root.GetInputHandler().FocusTarget(canvas.Camera.ToPickPath());
				// One event of the kind named by feed: key A, the character 'a', or a middle press
				// at (800,600).
				EventArgs args = feed == "OnKeyDown" ? new KeyEventArgs(Keys.A) : feed == "OnKeyPress" ? (EventArgs)new KeyPressEventArgs('a') : new MouseEventArgs(MouseButtons.Middle, 1, 800, 600, 0);
				InteractionTests.Feed(canvas, feed, args);
				// Substring(2) drops "On", so "OnKeyDown" matches the Kind "KeyDown".
				Assert.Contains(feed.Substring(2) + ":" + result, onCamera.Seen);
			}
		});
	}

	[Fact]
	public void ImageNodeFromAFileUriShowsTheImageAtItsSizeAndTellsOldAndNewImage()
	{
		string file = Path.Combine(Path.GetTempPath(), "image-node-test.png");
		using (Bitmap red = new Bitmap(30, 20))
		{
			using (Graphics g = Graphics.FromImage(red)) g.Clear(Color.Red);
			red.Save(file, ImageFormat.Png);
		}
		// The node takes the image's pixel size, 30 × 20, as its bounds at the origin.
		ImageNode node = new ImageNode(new Uri(file));
		Assert.Equal(new RectangleF(0, 0, 30, 20), node.Bounds);
		using (Bitmap shown = new Bitmap(40, 30))
		{
			using (Graphics g = Graphics.FromImage(shown))
			{
				g.Clear(Color.White);
				node.FullPaint(new PaintContext(g));
			}
			// (28,18) lies inside the red image near its far corner and (32,22) just beyond it, so
			// the image is drawn at its own size, unscaled, from the origin.
			Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(28, 18).ToArgb());
			Assert.Equal(Color.White.ToArgb(), shown.GetPixel(32, 22).ToArgb());
		}

		PairEventArgs told = null;
		// The listener keeps the last change it saw: the old image first, the new one second.
		node.AddChangedListener(delegate(object sender, PairEventArgs e) { told = e; });
		Image old = node.GetImage();
		Bitmap next = new Bitmap(5, 6);
		node.SetImage(next);
		// After the swap the bounds follow the new image's 5 × 6 size.
		Assert.Same(old, told.GetFirstItem());
		Assert.Same(next, told.GetSecondItem());
		Assert.Equal(new RectangleF(0, 0, 5, 6), node.Bounds);
		File.Delete(file);
	}
}
