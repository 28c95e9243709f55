/*
 * Builds the main window: a docked Piccolo canvas under a menu strip whose items call into
 * WordCloud, ColorPalette and the dialogs. Item, Check and OpenFile wrap their commands in Run, so
 * an exception from one of them appears in a message box and does not escape the event handler.
 * The constructor calls WordCloud.Initialize only after every menu exists. Build disables its own
 * menu item while placement is busy, and OnBuildFinished turns it back on.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using UMD.HCIL.Piccolo;

/// <summary>
/// The main window: a canvas showing the cloud, and a menu reaching every job.
/// </summary>
public sealed class CloudHostForm : Form
{
	private readonly PCanvas canvas = new PCanvas();
	private readonly MenuStrip menu = new MenuStrip();
	private ToolStripMenuItem buildItem;

	public CloudHostForm()
	{
		Text = "Word Cloud";
		ClientSize = new Size(1000, 700);
		canvas.Dock = DockStyle.Fill;
		Controls.Add(canvas);
		Controls.Add(menu);
		MainMenuStrip = menu;

		AddMenu("&File",
			Item("&Open...", delegate { string path = ColorBlender.SelectFile("Open cloud", "Cloud files|*.*"); if (path.Length > 0) OpenFile(path); }),
			Item("&Save...", delegate { string path = ColorBlender.ShowSaveFileDialog("Cloud files", "Save cloud", "*.*"); if (path.Length > 0) WordCloud.SaveToXml(path); }),
			Item("Export &SVG...", delegate { string path = ColorBlender.ShowSaveFileDialog("SVG files", "Export SVG", "*.svg"); if (path.Length > 0) WordCloud.ExportSvg(path); }),
			Item("Export &image...", delegate { ExportImage(); }),
			Item("&Activate...", delegate { Activate(); }),
			Item("E&xit", delegate { Close(); }));
		// Kept in a field so that Build and OnBuildFinished can switch this item on and off.
		buildItem = Item("&Build", delegate { Build(); });
		AddMenu("&Words",
			Item("&Edit words...", delegate { using (MainForm form = new MainForm()) form.ShowDialog(this); }),
			buildItem,
			Item("Shape from &image...", delegate
			{
				string path = ColorBlender.SelectFile("Shape from image", "Images|*.png;*.bmp;*.gif;*.jpg");
				if (path.Length > 0) using (Bitmap bitmap = new Bitmap(path)) WordCloud.ApplyRootShape(ImageOutliner.TraceOutline(bitmap));
			}));
		ToolStripMenuItem rotation = new ToolStripMenuItem("&Rotation");
		for (int mode = 0; mode <= 4; mode++)
		{
			// A fresh copy for each pass, because the delegate captures it: each item passes its
			// own mode from 0 to 4, not the loop variable's final value of 5.
			int chosen = mode;
			rotation.DropDownItems.Add(Item("Mode " + mode, delegate { WordCloud.SetRotationMode(chosen); }));
		}
		AddMenu("&View",
			rotation,
			Item("&Font...", delegate { using (FontDialog dialog = new FontDialog()) if (dialog.ShowDialog(this) == DialogResult.OK) WordCloud.SetWordFont(dialog.Font); }),
			Item("Gradient &start...", delegate { Color c; if (PickColor(out c)) ColorPalette.SetGradientStart(c); }),
			Item("Gradient &end...", delegate { Color c; if (PickColor(out c)) ColorPalette.SetGradientEnd(c); }),
			Item("&Rainbow", delegate { ColorPalette.SetRainbow(true); }),
			Check("&Outlines", ColorPalette.SetShowLayer),
			Check("&Placed words only", ColorPalette.SetShowHighlight),
			Check("&Tooltips", WordCloud.SetTooltipsEnabled),
			Check("Se&lect mode", WordCloud.SetSelectionMode),
			Item("Rotate selected &word", delegate { WordCloud.RotateSingleWord(); }));

		WordCloud.Initialize(canvas, this);
	}

	internal PCanvas Canvas
	{
		get { return canvas; }
	}

	/// <summary>
	/// Opens and builds an existing cloud file; an empty or missing path opens nothing. A file
	/// that cannot be read is reported in a message box, also at the command-line start.
	/// </summary>
	public void OpenFile(string path)
	{
		if (string.IsNullOrEmpty(path) || !File.Exists(path)) return;
		Run(delegate { WordCloud.LoadFromXml(path); Build(); });
	}

	internal void Build()
	{
		WordCloud.Layout();
		WordCloud.ArrangeWords();
		WordCloud.StartLayoutWorker();
		// The layout worker may still be running after StartLayoutWorker returns, and in that case
		// the item stays off until OnBuildFinished.
		buildItem.Enabled = !WordCloud.IsBusy();
	}

	/// <summary>
	/// Placement has ended: Build can run again.
	/// </summary>
	public void OnBuildFinished()
	{
		buildItem.Enabled = true;
	}

	private void ExportImage()
	{
		using (OptionsForm options = new OptionsForm())
		{
			options.ShowDialog(this);
			// The dialog result itself is not checked, and only an empty output path ends the
			// export.
			if (options.GetOutputPath().Length == 0) return;
			// GlobalFullBounds covers the whole layer. The bitmap is at least 1 by 1, so an empty
			// layer still gives a valid image, and the translation puts the bounds' corner at the
			// bitmap's origin.
			RectangleF bounds = canvas.Layer.GlobalFullBounds;
			using (Bitmap bitmap = new Bitmap(Math.Max(1, (int)bounds.Width), Math.Max(1, (int)bounds.Height)))
			{
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					g.Clear(Color.White);
					g.TranslateTransform(-bounds.X, -bounds.Y);
					canvas.Layer.FullPaint(new PaintContext(g));
				}
				// The quality bar runs from 50 to 5000; the encoder takes 0 to 100.
				DrawingConverter.SaveImage(options.GetOutputPath(), bitmap, Math.Min(100, options.GetQuality() / 50), options.GetSelectedFormat());
			}
		}
	}

	/// <summary>
	/// The new keyword hides Form.Activate, and the menu calls this version. The licence is
	/// rechecked after the dialog closes, which also invalidates the canvas so that it repaints.
	/// </summary>
	private new void Activate()
	{
		using (MainForm2 form = new MainForm2())
		{
			form.SetProgress(CanvasHelper.ProductCode);
			form.SetSearchTerm(Text);
			form.ShowDialog(this);
		}
		CanvasHelper.CheckLicense(canvas);
	}

	private bool PickColor(out Color color)
	{
		using (ColorDialog dialog = new ColorDialog())
		{
			// An out parameter must always be set, so the colour is assigned even on cancel, and
			// callers act only on the returned flag.
			bool ok = dialog.ShowDialog(this) == DialogResult.OK;
			color = dialog.Color;
			return ok;
		}
	}

	private void AddMenu(string text, params ToolStripItem[] items)
	{
		ToolStripMenuItem top = new ToolStripMenuItem(text);
		top.DropDownItems.AddRange(items);
		menu.Items.Add(top);
	}

	/// <summary>
	/// A command whose failure is shown in a message box.
	/// </summary>
	private ToolStripMenuItem Item(string text, EventHandler action)
	{
		// The click's own sender and arguments are passed on to action.
		return new ToolStripMenuItem(text, null, delegate(object sender, EventArgs e) { Run(delegate { action(sender, e); }); });
	}

	private ToolStripMenuItem Check(string text, Action<bool> set)
	{
		ToolStripMenuItem item = new ToolStripMenuItem(text);
		item.CheckOnClick = true;
		// Runs on every toggle with the new state, because CheckOnClick flips Checked before this
		// handler sees it.
		item.CheckedChanged += delegate { Run(delegate { set(item.Checked); }); };
		return item;
	}

	/// <summary>
	/// Any exception is caught and only its message is shown, with this form as owner. Whatever the
	/// action had already changed stays changed.
	/// </summary>
	private void Run(MethodInvoker action)
	{
		try
		{
			action();
		}
		catch (Exception x)
		{
			MessageBox.Show(this, x.Message);
		}
	}
}
