/*
 * Tests drive the main window by feeding canvas events and clicking menu items, with helpers that
 * build presses, clicks and drags from single events. Start opens the program, makes a 600 × 400
 * rectangle the cloud's shape and adds alpha at (100,150) and beta at (350,250). Most tests first
 * turn select mode on through the menu, then click or drag. Handles are found among the camera's
 * children and told apart by the side of their locator. Shot paints the canvas into a bitmap for
 * pixel checks, and Ui.Pump lets timers and animations advance between events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using Tan.Zui.PiccX;
using UMD.HCIL.Piccolo;
using UMD.HCIL.Piccolo.Nodes;
using Xunit;

/// <summary>
/// Pan, zoom, tooltips, selection, handles and rotation, driven by WinForms events fed into the
/// main window's canvas. The cloud is a 600 x 400 shape with the words alpha and beta on it.
/// </summary>
public class InteractionTests
{
	/// <summary>
	/// The handler is found by name among the canvas's non-public instance methods, so each event
	/// takes the same path a window message would, without needing real input.
	/// </summary>
	internal static void Feed(PCanvas canvas, string name, EventArgs e)
	{
		typeof(PCanvas).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(canvas, new object[] { e });
	}

	/// <summary>
	/// A double-click passes clicks = 2; everything else uses 1.
	/// </summary>
	internal static void Mouse(PCanvas canvas, string name, MouseButtons button, int x, int y, int clicks = 1)
	{
		Feed(canvas, name, new MouseEventArgs(button, clicks, x, y, 0));
	}

	internal static void Click(PCanvas canvas, int x, int y)
	{
		Mouse(canvas, "OnMouseDown", MouseButtons.Left, x, y);
		Mouse(canvas, "OnMouseUp", MouseButtons.Left, x, y);
	}

	/// <summary>
	/// The midpoint uses integer division. Pumping between the two moves lets timer-driven
	/// handlers, such as the zoom, act while the button is held.
	/// </summary>
	internal static void Drag(PCanvas canvas, MouseButtons button, int x0, int y0, int x1, int y1)
	{
		Mouse(canvas, "OnMouseDown", button, x0, y0);
		Mouse(canvas, "OnMouseMove", button, (x0 + x1) / 2, (y0 + y1) / 2);
		Ui.Pump(50);
		Mouse(canvas, "OnMouseMove", button, x1, y1);
		Mouse(canvas, "OnMouseUp", button, x1, y1);
	}

	/// <summary>
	/// Only items one level below each top menu are searched, and each one whose text matches
	/// exactly, mnemonic ampersand included, is clicked.
	/// </summary>
	internal static void Menu(Form form, string text)
	{
		foreach (ToolStripMenuItem top in form.MainMenuStrip.Items)
			foreach (ToolStripItem item in top.DropDownItems)
				if (item.Text == text) item.PerformClick();
	}

	/// <summary>A word as ArrangeWords builds it, placed as placement places it.</summary>
	static WordNode Word(PCanvas canvas, string label, float x, float y)
	{
		// Weight 1; the path is the label drawn at 60 points in the generic sans-serif family.
		WordNode node = new WordNode(label, 1f);
		GraphicsPath path = new GraphicsPath();
		path.AddString(label, FontFamily.GenericSansSerif, 0, 60f, PointF.Empty, StringFormat.GenericTypographic);
		node.SetPath(path);
		node.SetEntry(new Item(label, 1f));
		canvas.Layer.AddChild(node);
		// SetBounds keeps the path's width and height and moves the node so its top-left is at (x,
		// y).
		node.SetBounds(x, y, node.Bounds.Width, node.Bounds.Height);
		return node;
	}

	internal static CloudHostForm Start(out WordNode alpha, out WordNode beta)
	{
		CloudHostForm form = Ui.StartProgram();
		GraphicsPath shape = new GraphicsPath();
		shape.AddRectangle(new RectangleF(0, 0, 600, 400));
		// This rectangle is the cloud's root shape; the double-click and tooltip tests depend on
		// its 600 × 400 size.
		WordCloud.ApplyRootShape(shape);
		alpha = Word(form.Canvas, "alpha", 100, 150);
		beta = Word(form.Canvas, "beta", 350, 250);
		return form;
	}

	static List<LocatorHandle> Handles(PCanvas canvas)
	{
		// The handles keep the camera's child order; the eight-handle test expects it to run N,
		// NE, E, SE, S, SW, W, NW.
		return canvas.Camera.ChildrenReference.FindAll(n => n is LocatorHandle).ConvertAll(n => (LocatorHandle)n);
	}

	static LocatorHandle Handle(PCanvas canvas, Direction side)
	{
		// Gives null when no handle has that side.
		return Handles(canvas).Find(h => ((PBoundsLocator)h.GetLocator()).GetSide() == side);
	}

	static PointF Center(PNode node)
	{
		return GeometryUtil.GetCenter2D(node.Bounds);
	}

	static void Near(PointF expected, PointF actual)
	{
		// Both coordinates are compared to two decimal places.
		Assert.Equal(expected.X, actual.X, 2);
		Assert.Equal(expected.Y, actual.Y, 2);
	}

	/// <summary>Paints the canvas as WinForms does, into a Graphics clipped to the client area.</summary>
	static Bitmap Shot(PCanvas canvas)
	{
		// The bitmap matches the canvas's size, and the clip stops painting outside the client
		// area.
		Bitmap bitmap = new Bitmap(canvas.Width, canvas.Height);
		using (Graphics g = Graphics.FromImage(bitmap))
		{
			g.Clear(Color.White);
			g.SetClip(canvas.ClientRectangle);
			Feed(canvas, "OnPaint", new PaintEventArgs(g, canvas.ClientRectangle));
		}
		return bitmap;
	}

	[Fact]
	public void LeftDragPansAndRightDragZoomsAboutThePressPoint()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				PCamera camera = form.Canvas.Camera;
				// The drag moves 50 left and 40 up, so the view only translates by (-50,-40) and
				// the scale stays 1.
				Drag(form.Canvas, MouseButtons.Left, 700, 500, 650, 460);
				Assert.Equal(new float[] { 1, 0, 0, 1, -50, -40 }, camera.ViewMatrix.Elements);

				// This is the view point under the press before zooming. After a rightward
				// right-drag the scale has grown, yet that point must still map to (700,500), so
				// zoom is anchored at the press.
				PointF pressed = camera.LocalToView(new PointF(700, 500));
				Drag(form.Canvas, MouseButtons.Right, 700, 500, 800, 500);
				Assert.True(camera.ViewScale > 1.05f);
				Assert.Equal(700, camera.ViewToLocal(pressed).X, 2);
				Assert.Equal(500, camera.ViewToLocal(pressed).Y, 2);
			}
		});
	}

	[Theory]
	[InlineData(-600, 0.5f)]
	[InlineData(600, 2f)]
	public void RightDragZoomStopsAtTheMinAndMaxScale(int dx, float scale)
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				// Moving 600 left or right of 500 asks for far more than the limits, and pumping
				// 300 ms lets the zoom run until it stops at 0.5 or 2.
				form.Canvas.ZoomEventHandler.MinScale = 0.5f;
				form.Canvas.ZoomEventHandler.MaxScale = 2f;
				Mouse(form.Canvas, "OnMouseDown", MouseButtons.Right, 500, 300);
				Mouse(form.Canvas, "OnMouseMove", MouseButtons.Right, 500 + dx, 300);
				Ui.Pump(300);
				Mouse(form.Canvas, "OnMouseUp", MouseButtons.Right, 500 + dx, 300);
				Assert.Equal(scale, form.Canvas.Camera.ViewScale, 3);
			}
		});
	}

	[Fact]
	public void DeepZoomOnTheTrialWatermarkStillPaints()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				BuildTests.AddWords("tau", "nu");
				BuildTests.Build(form);
				PCamera camera = form.Canvas.Camera;
				// The watermark is the caption on the layer. Scale 50 with translation middle − 50
				// × mark puts its centre at the camera's centre.
				PointF mark = Center(form.Canvas.Layer.ChildrenReference.Find(n => n is CaptionNode));
				PointF middle = Center(camera);
				camera.ViewMatrix = new Matrix(50, 0, 0, 50, middle.X - 50 * mark.X, middle.Y - 50 * mark.Y);
				// The caption's 50-point font, drawn as text at this scale, made GDI+ fail.
				Shot(form.Canvas).Dispose();
			}
		});
	}

	[Fact]
	public void DoubleClickZoomsToFitTheCloud()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				PCamera camera = form.Canvas.Camera;
				// Press, double-click and release at a point off the cloud, then pump until the
				// scheduler has no activities left or 1500 ms pass.
				Mouse(form.Canvas, "OnMouseDown", MouseButtons.Left, 800, 600);
				Mouse(form.Canvas, "OnMouseDoubleClick", MouseButtons.Left, 800, 600, 2);
				Mouse(form.Canvas, "OnMouseUp", MouseButtons.Left, 800, 600);
				Ui.Pump(1500, () => camera.Root.GetActivityScheduler().GetActivities().Count == 0);

				// 600 x 400 framed with 10% on each side: 720 x 480, centred.
				float scale = Math.Min(camera.Bounds.Width / 720f, camera.Bounds.Height / 480f);
				Assert.Equal(scale, camera.ViewScale, 3);
				// The cloud's centre, (300,200), must land at the camera's centre, to one decimal
				// place.
				Assert.Equal(Center(camera).X, camera.ViewToLocal(new PointF(300, 200)).X, 1);
				Assert.Equal(Center(camera).Y, camera.ViewToLocal(new PointF(300, 200)).Y, 1);
			}
		});
	}

	[Theory]
	[InlineData(178, 179, "nar")]
	[InlineData(500, 350, null)]
	[InlineData(800, 600, "")]
	public void TooltipShowsNarrationOrRootSizeBesideThePointerWhenSwitchedOn(int x, int y, string text)
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				alpha.GetEntry().Narration = "nar";
				// (178,179) is on alpha and shows its narration. (500,350) is on the shape but on
				// no word, and gets a StringTable format filled with 600 and 400. (800,600) is off
				// the shape and gives empty text.
				text = text ?? string.Format(StringTable.GetString(-123695890), 600, 400);
				// The tooltip is the camera's non-pickable caption; its shown text is read from
				// the private field "text".
				PNode tip = form.Canvas.Camera.ChildrenReference.Find(n => n is CaptionNode && !n.Pickable);
				FieldInfo shown = typeof(CaptionNode).GetField("text", BindingFlags.Instance | BindingFlags.NonPublic);

				// The first click switches tooltips on; the tip then sits 8 right of and 8 above
				// the pointer.
				Menu(form, "&Tooltips");
				Mouse(form.Canvas, "OnMouseMove", MouseButtons.None, x, y);
				Assert.Equal(text, shown.GetValue(tip));
				Assert.Equal(new PointF(x + 8, y - 8), tip.Offset);

				// The second click switches them off. A later move must leave both the text and
				// the position as they were.
				Menu(form, "&Tooltips");
				Mouse(form.Canvas, "OnMouseMove", MouseButtons.None, 420, 270);
				Assert.Equal(text, shown.GetValue(tip));
				Assert.Equal(new PointF(x + 8, y - 8), tip.Offset);
			}
		});
	}

	[Fact]
	public void SelectModeTakesPanAndZoomOffAndLeavingItRestoresThemAndClearsTheSelection()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				PCanvas canvas = form.Canvas;
				// In select mode neither a left nor a right drag may move the view; a click at
				// (178,179) hits alpha.
				Menu(form, "Se&lect mode");
				Drag(canvas, MouseButtons.Left, 700, 500, 650, 460);
				Drag(canvas, MouseButtons.Right, 700, 500, 800, 500);
				Assert.True(canvas.Camera.ViewMatrix.IsIdentity);
				Click(canvas, 178, 179);
				Assert.Same(alpha, WordCloud.GetFirstSelected());

				// Leaving select mode clears the selection, the fill and the handles, and
				// left-drag pans again.
				Menu(form, "Se&lect mode");
				Assert.Null(WordCloud.GetFirstSelected());
				Assert.Null(alpha.Brush);
				Assert.Empty(Handles(canvas));
				Drag(canvas, MouseButtons.Left, 700, 500, 650, 460);
				Assert.Equal(new float[] { 1, 0, 0, 1, -50, -40 }, canvas.Camera.ViewMatrix.Elements);
			}
		});
	}

	[Fact]
	public void PressSelectsAWordWithTranslucentFillAndEightHandlesAndPostsTheChange()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				int posts = 0;
				// Counts posts of the selection key on the default bus.
				MessageBus.GetDefault().AddListener(NodeConnection.SelectionEventKey, delegate { posts++; });
				Menu(form, "Se&lect mode");
				Click(form.Canvas, 178, 179);
				Assert.Same(alpha, WordCloud.GetFirstSelected());
				Assert.Equal(1, posts);
				// Selection fill: blue at alpha 30.
				Assert.Equal(Color.FromArgb(30, 128, 128, 255), ((SolidBrush)alpha.Brush).Color);
				RectangleF b = alpha.Bounds;
				// The expected handle centres in the same N, NE, E, SE, S, SW, W, NW order as
				// Handles.
				PointF[] sides = { new PointF(b.X + b.Width / 2, b.Y), new PointF(b.Right, b.Y), new PointF(b.Right, b.Y + b.Height / 2), new PointF(b.Right, b.Bottom),
					new PointF(b.X + b.Width / 2, b.Bottom), new PointF(b.X, b.Bottom), new PointF(b.X, b.Y + b.Height / 2), new PointF(b.X, b.Y) };
				List<LocatorHandle> handles = Handles(form.Canvas);
				Assert.Equal(8, handles.Count);
				for (int i = 0; i < 8; i++) Near(sides[i], Center(handles[i]));
				// The fill tints the shape's grey beside the letters blue.
				using (Bitmap shot = Shot(form.Canvas))
				{
					// (103,153) is inside alpha's bounds, near its top-left, in a gap beside the
					// letters.
					Color tinted = shot.GetPixel(103, 153);
					Assert.True(tinted.B > tinted.R + 8, tinted.ToString());
				}

				// Clicking the already selected word posts nothing; clicking empty canvas
				// deselects and posts once.
				Click(form.Canvas, 178, 179);
				Assert.Equal(1, posts);
				Click(form.Canvas, 800, 600);
				Assert.Equal(2, posts);
				Assert.Null(WordCloud.GetFirstSelected());
			}
		});
	}

	[Fact]
	public void DragOnEmptyCanvasDrawsADashedMarqueeAndSelectsTheWordsItMeets()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				PCanvas canvas = form.Canvas;
				Menu(form, "Se&lect mode");
				// The press lands on empty canvas, so the drag draws a marquee. Its rectangle runs
				// from the pointer back to the press, top-left (420,280), 280 × 220.
				Mouse(canvas, "OnMouseDown", MouseButtons.Left, 700, 500);
				Mouse(canvas, "OnMouseMove", MouseButtons.Left, 420, 280);
				PPath marquee = (PPath)canvas.Layer.ChildrenReference.FindLast(n => n is PPath);
				Assert.Equal(new RectangleF(420, 280, 280, 220), marquee.Bounds);
				Assert.Equal(DashStyle.Custom, marquee.Pen.DashStyle);
				float dash = marquee.Pen.DashOffset;
				// Pumping 100 ms must move the dash offset, so the dashes animate on a timer.
				Ui.Pump(100);
				Assert.NotEqual(dash, marquee.Pen.DashOffset);
				// The marquee meets beta but not alpha, and the selection already follows it
				// before the release.
				Assert.Same(beta, WordCloud.GetFirstSelected());
				Assert.Null(alpha.Brush);

				// Releasing removes the marquee from the layer and keeps the selection.
				Mouse(canvas, "OnMouseUp", MouseButtons.Left, 420, 280);
				Assert.Null(marquee.Parent);
				Assert.Same(beta, WordCloud.GetFirstSelected());
			}
		});
	}

	[Fact]
	public void DragOnASelectedWordMovesItWithItsHandlesAndItIsPaintedThere()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				PCanvas canvas = form.Canvas;
				// At scale 0.5, screen (89,89) is canvas (178,178) on alpha, and the 50,40 screen
				// drag is 100,80 on the canvas.
				canvas.Camera.ScaleViewBy(0.5f, 0, 0);
				Menu(form, "Se&lect mode");
				Click(canvas, 89, 89);
				Drag(canvas, MouseButtons.Left, 89, 89, 139, 129);
				// The offset started at zero, because Word places nodes through SetBounds, so the
				// move shows up as (100,80) exactly.
				Assert.Equal(new PointF(100, 80), alpha.Offset);
				// Alpha's top-left taken to global coordinates and then to screen coordinates; the
				// NorthWest handle must be centred there.
				PointF corner = canvas.Camera.ViewToLocal(alpha.LocalToGlobal(alpha.Bounds.Location));
				Near(corner, Center(Handle(canvas, Direction.NorthWest)));
				// Counts dark pixels in a 78 × 29 screen box from that corner; more than 200 shows
				// the word was painted at its new place.
				int dark = 0;
				using (Bitmap shot = Shot(canvas))
					for (int x = 0; x < 78; x++)
						for (int y = 0; y < 29; y++)
							if (shot.GetPixel((int)corner.X + x, (int)corner.Y + y).GetBrightness() < 0.3f) dark++;
				Assert.True(dark > 200, dark.ToString());
			}
		});
	}

	[Fact]
	public void DeleteRemovesTheSelectedWordsWithTheirHandlesAndFill()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				Menu(form, "Se&lect mode");
				Click(form.Canvas, 178, 179);
				// A Delete key press while alpha is selected.
				Feed(form.Canvas, "OnKeyDown", new KeyEventArgs(Keys.Delete));
				Assert.Null(alpha.Parent);
				Assert.Same(form.Canvas.Layer, beta.Parent);
				Assert.Null(WordCloud.GetFirstSelected());
				Assert.Empty(Handles(form.Canvas));
				Assert.Null(alpha.Brush);
			}
		});
	}

	/// <summary>
	/// dx and dy are the drag; x, y, w and h are the expected change to the bounds. For example,
	/// NorthWest by (20,10) moves the origin by (20,10) and shrinks the size by the same amount,
	/// while West by −20 moves x by −20 and widens by 20.
	/// </summary>
	[Theory]
	[InlineData("SouthEast", 20, 10, 0, 0, 20, 10)]
	[InlineData("NorthWest", 20, 10, 20, 10, -20, -10)]
	[InlineData("North", 20, 10, 0, 10, 0, -10)]
	[InlineData("West", -20, 10, -20, 0, 20, 0)]
	public void HoveredHandleReddensAndDraggingItResizesTheWord(string side, int dx, int dy, float x, float y, float w, float h)
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				PCanvas canvas = form.Canvas;
				Menu(form, "Se&lect mode");
				Click(canvas, 178, 179);
				RectangleF before = alpha.Bounds;
				LocatorHandle handle = Handle(canvas, (Direction)Enum.Parse(typeof(Direction), side));
				Point at = Point.Round(Center(handle));
				Mouse(canvas, "OnMouseMove", MouseButtons.None, at.X, at.Y);
				// A hovered handle is filled red at alpha 100; moving away makes it transparent
				// again.
				Assert.Equal(Color.FromArgb(100, Color.Red), ((SolidBrush)handle.Brush).Color);
				Mouse(canvas, "OnMouseMove", MouseButtons.None, 800, 600);
				Assert.Equal(Color.Transparent, ((SolidBrush)handle.Brush).Color);

				Drag(canvas, MouseButtons.Left, at.X, at.Y, at.X + dx, at.Y + dy);
				// After the drag the path's right and bottom edges must match the new bounds, and
				// the SouthEast handle must sit on the new corner.
				RectangleF after = new RectangleF(before.X + x, before.Y + y, before.Width + w, before.Height + h);
				Assert.Equal(after, alpha.Bounds);
				RectangleF path = alpha.GetPath().GetBounds();
				Assert.Equal(after.Right, path.Right, 2);
				Assert.Equal(after.Bottom, path.Bottom, 2);
				Near(new PointF(after.Right, after.Bottom), Center(Handle(canvas, Direction.SouthEast)));
			}
		});
	}

	[Fact]
	public void RotateTurnsTheOneSelectedWordAboutItsCorner()
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				Menu(form, "Se&lect mode");
				Click(form.Canvas, 178, 179);
				RectangleF before = alpha.Bounds;
				// Rotation keeps the top-left, swaps width and height, and moves the path and
				// handles to match.
				WordCloud.RotateSingleWord();
				Assert.Equal(before.Location, alpha.Bounds.Location);
				Assert.Equal(before.Height, alpha.Bounds.Width, 2);
				Assert.Equal(before.Width, alpha.Bounds.Height, 2);
				Assert.Equal(alpha.Bounds.Height, alpha.GetPath().GetBounds().Height, 2);
				Near(new PointF(alpha.Bounds.Right, alpha.Bounds.Bottom), Center(Handle(form.Canvas, Direction.SouthEast)));
			}
		});
	}

	[Theory]
	[InlineData(false)]
	[InlineData(true)]
	public void RotateWithNoneOrSeveralSelectedReportsTheError(bool both)
	{
		Ui.Run(delegate
		{
			WordNode alpha, beta;
			using (CloudHostForm form = Start(out alpha, out beta))
			{
				Menu(form, "Se&lect mode");
				// The marquee from (700,500) to (120,160) covers both words.
				if (both) Drag(form.Canvas, MouseButtons.Left, 700, 500, 120, 160);
				// Each selected word carries eight handles, so dividing by 8 gives the number
				// selected.
				Assert.Equal(both ? 2 : 0, Handles(form.Canvas).Count / 8);
				// With none or two selected, rotation throws a plain Exception whose message is a
				// StringTable string.
				Exception error = Assert.Throws<Exception>(() => WordCloud.RotateSingleWord());
				Assert.Equal(StringTable.GetString(-123695603), error.Message);
			}
		});
	}
}
