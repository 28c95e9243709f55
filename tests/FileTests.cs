/*
 * Drives the main window's File menu on the UI thread and answers each modal dialog it opens,
 * using a polling timer. Answer supplies the path to file dialogs, accepts the export options,
 * closes message boxes and collects their texts. SavedCloud and Read show the file form: XML text
 * passed through BinaryCodec. The tests cover Save, Open, a command-line open, LoadFromXml after
 * editing the XML, SVG export under two cultures, and image export, including SaveImage's quality
 * check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Xunit;

public class FileTests
{
	private static string TempPath(string extension)
	{
		// The "N" format gives 32 hex digits, so parallel runs never share a file.
		return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
	}

	/// <summary>
	/// Runs a job of the main window and answers the windows it opens, topmost first: a file
	/// dialog gets the path, the export options are taken as shown (look sees them first), message
	/// boxes are closed. Returns the texts of the message boxes.
	/// </summary>
	private static List<string> Answer(Form main, MethodInvoker job, string path, Action<Form> look = null)
	{
		// The job blocks inside modal dialogs, which keep pumping messages, so the timer still
		// ticks and answers them.
		List<string> messages = new List<string>();
		List<Form> answered = new List<Form>();
		using (Timer timer = new Timer())
		{
			timer.Interval = 50;
			timer.Tick += delegate
			{
				Form top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f != main && f.Visible);
				// A form waiting for its queued click would otherwise be answered twice.
				if (top == null || answered.Contains(top)) return;
				answered.Add(top);
				// Only a form with the private msgbox_text field is treated as a message box.
				FieldInfo text = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				if (text != null) messages.Add((string)text.GetValue(top));
				if (look != null) look(top);
				// The options form has exactly one button; every other dialog is accepted through
				// its AcceptButton.
				Button button = top is OptionsForm ? top.Controls.OfType<Button>().Single() : (Button)top.AcceptButton;
				// Only file dialogs have an editable combo box, and the path is typed into it.
				ComboBox name = top.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
				if (!(top is OptionsForm) && name != null) name.Text = path;
				// BeginInvoke runs the click after the tick handler returns, not nested inside it.
				top.BeginInvoke((MethodInvoker)button.PerformClick);
			};
			timer.Start();
			job();
		}
		return messages;
	}

	private static List<string> Click(CloudHostForm form, string command, string path, Action<Form> look = null)
	{
		// The first menu item is File; "&" is removed so menu texts with mnemonics still match.
		ToolStripMenuItem file = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
		return Answer(form, file.DropDownItems.Cast<ToolStripItem>().Single(i => i.Text.Replace("&", "") == command).PerformClick, path, look);
	}

	/// <summary>A cloud of two entries saved as the Save command writes it.</summary>
	private static string SavedCloud()
	{
		// Entries are added straight to the static cloud state, which SaveToXml then writes.
		WordCloud.Entries.Add("alpha", new Item("alpha", 2.5f));
		Item shaped = new Item("beta", 1f);
		shaped.Narration = "note";
		shaped.SetShapePath("outline");
		WordCloud.Entries.Add("beta", shaped);
		string path = TempPath(".cloud");
		WordCloud.SaveToXml(path);
		return path;
	}

	private static XmlDocument Read(string path)
	{
		XmlDocument document = new XmlDocument();
		// Files hold an XML string encoded by BinaryCodec, so decoding gives back text that
		// LoadXml can read.
		document.LoadXml((string)BinaryCodec.Decode(File.ReadAllBytes(path)));
		return document;
	}

	[Fact]
	public void SaveWritesEntriesAndSettingsThroughTheCodec()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				WordCloud.Entries.Add("alpha", new Item("alpha", 2.5f));
				WordCloud.SetMaxLabelLength(40);
				string path = TempPath(".cloud");
				Assert.Empty(Click(form, "Save...", path));
				XmlElement root = Read(path).DocumentElement;
				Assert.Equal(StringTable.GetString(-123695476), root.Name);
				// Element names come from StringTable keys, so the test finds them the same way.
				Assert.Equal("40", root.SelectSingleNode("//" + StringTable.GetString(-123694731)).InnerText);
				XmlNode entry = root.SelectSingleNode("//" + StringTable.GetString(-123694626));
				Assert.Equal("alpha", entry.ChildNodes[0].InnerText);
				// The weight is written with the current culture's number format.
				Assert.Equal(2.5f.ToString(), entry.ChildNodes[1].InnerText);
			}
		});
	}

	[Fact]
	public void OpenReadsTheSavedCloudUpToItsHiddenShapeFormat()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				string path = SavedCloud();
				// The shape was written with the hidden path format, so it parses to null and
				// the root's path refuses it: the entries are cleared and the shape is emptied.
				Assert.Equal(new[] { new ArgumentNullException("addingPath").Message }, Click(form, "Open...", path));
				Assert.Empty(WordCloud.Entries);
				Assert.Equal(0, WordCloud.CloudRoot.GetPath().PointCount);
			}
		});
	}

	[Fact]
	public void CommandLineStartReportsAFileItCannotReadAndShowsTheWindow()
	{
		Ui.Run(delegate
		{
			string path = TempPath(".cloud");
			File.WriteAllText(path, "not a cloud file");
			using (CloudHostForm form = new CloudHostForm())
			{
				// No file dialog opens, so no path is needed. The unreadable file must produce
				// exactly one message box while the form is still hidden.
				List<string> messages = Answer(form, delegate { form.OpenFile(path); }, null);
				// Showing the form and pumping afterwards proves the failed open did not close or
				// block the window.
				form.Show();
				Ui.Pump(200);
				Assert.True(form.Visible);
				Assert.Single(messages);
			}
		});
	}

	[Fact]
	public void LoadReadsEntriesAndSettingsPastTheShapeThroughTheSetters()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				// These values are set before saving so that they are written to the file.
				ColorPalette.SetGradientStart(Color.FromArgb(10, 20, 30, 40));
				ColorPalette.SetRainbow(true);
				string path = SavedCloud();
				XmlDocument document = Read(path);
				XmlElement root = document.DocumentElement;
				// Removing the root's first child drops the shape, so loading reaches the entries
				// and settings without it.
				root.RemoveChild(root.FirstChild);
				root.SelectSingleNode("//" + StringTable.GetString(-123694731)).InnerText = "500";
				File.WriteAllBytes(path, BinaryCodec.Encode(document.OuterXml));
				// This state differs from the file, so each assertion below proves that the load
				// replaced it.
				WordCloud.Entries.Add("gamma", new Item("gamma"));
				ColorPalette.SetGradientStart(Color.Red);
				ColorPalette.SetRainbow(false);
				WordCloud.LoadFromXml(path);
				Assert.Equal(new[] { "alpha", "beta" }, WordCloud.Entries.Keys.ToArray());
				Assert.Equal(2.5f, WordCloud.Entries["alpha"].Weight);
				Assert.False(WordCloud.Entries["alpha"].HasShape());
				Assert.Equal("note", WordCloud.Entries["beta"].Narration);
				Assert.Equal("outline", WordCloud.Entries["beta"].GetShapePath());
				// The edited value is 500, but the test expects 100 after loading through the
				// setter.
				Assert.Equal(100, WordCloud.MaxLabelLength());
				Assert.Equal(Color.FromArgb(10, 20, 30, 40).ToArgb(), ColorPalette.GetGradientStart().ToArgb());
				Assert.True(ColorPalette.GetRainbow());
				// The font was written with the hidden separator, so the fallback size comes back.
				Assert.Equal(12f, WordCloud.WordFont().Size);
			}
		});
	}

	private static WordNode Word(int group, float x, float y)
	{
		GraphicsPath path = new GraphicsPath();
		// The rectangle runs from (0.25, 0.5) to (10.25, 20.5) before the offset is added.
		path.AddRectangle(new RectangleF(0.25f, 0.5f, 10, 20));
		WordNode node = new WordNode("w", 1);
		node.SetPath(path);
		node.SetGroupId(group);
		node.SetFillBrush(ColorPalette.Brushes[0]);
		node.SetOffset(x, y);
		// Nodes are added to the canvas layer, whose coordinates the SVG uses.
		WordCloud.Canvas().Layer.AddChild(node);
		return node;
	}

	[Theory]
	[InlineData("")]
	[InlineData("de-DE")]
	public void ExportSvgWritesPlacedWordsInLayerCoordinates(string culture)
	{
		Ui.Run(delegate
		{
			System.Globalization.CultureInfo was = System.Threading.Thread.CurrentThread.CurrentCulture;
			// "" is the invariant culture; de-DE uses a decimal comma, so finding dotted numbers
			// shows that the export ignores the thread culture.
			System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(culture);
			try
			{
				using (CloudHostForm form = Ui.StartProgram())
				{
					Word(0, 1000.5f, 2000.25f);
					Word(-1, 3000.5f, 0);
					string path = TempPath(".svg");
					Click(form, "Export SVG...", path);
					string svg = File.ReadAllText(path);
					Assert.StartsWith(DrawingConverter.BuildHeader(), svg);
					// 1000.5 + 0.25 = 1000.75 is the left edge of the first word.
					Assert.Contains("1000.75", svg);
					// 2000.25 + 0.5 + 20 = 2020.75 is the bottom edge of the first word.
					Assert.Contains("2020.75", svg);
					// The word in group -1 is left out of the export.
					Assert.DoesNotContain("3000.75", svg);
				}
			}
			// The UI thread serves every test, so its culture goes back even when an assertion fails.
			finally { System.Threading.Thread.CurrentThread.CurrentCulture = was; }
		});
	}

	[Fact]
	public void ExportImageRunsTheOptionsAndSaveDialogsIntoSaveImage()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				ComboBox formats = null;
				string path = TempPath(".png");
				List<string> messages = Click(form, "Export image...", path, delegate(Form f)
				{
					// The look callback captures the format list before the options dialog is
					// accepted.
					if (f is OptionsForm) formats = f.Controls.OfType<ComboBox>().Single();
				});
				// The list offers one item per encoder from GetEncodersByMimeType, with PNG
				// preselected.
				Assert.Equal(DrawingConverter.GetEncodersByMimeType().Count, formats.Items.Count);
				Assert.Contains("JPEG", formats.Items.Cast<string>());
				Assert.Equal("PNG", formats.SelectedItem);
				// The encoder is looked up under the hidden MIME prefix, finds none, and Image.Save
				// fails on the missing encoder.
				Assert.Equal(new[] { "Object reference not set to an instance of an object" }, messages);
				Assert.False(File.Exists(path));
				// After the failed export the window is enabled again.
				Assert.True(form.Enabled);
			}
		});
	}

	[Theory]
	[InlineData(-1, false)]
	[InlineData(0, true)]
	[InlineData(100, true)]
	[InlineData(101, false)]
	public void SaveImageChecksTheQualityBeforeTheEncoder(int quality, bool passes)
	{
		string path = TempPath(".png");
		using (Bitmap bitmap = new Bitmap(4, 4))
		{
			// Quality is checked first: -1 and 101 throw ArgumentOutOfRangeException. Values from
			// 0 to 100 pass on to the encoder lookup, which fails with NullReferenceException.
			Exception error = Record.Exception(() => DrawingConverter.SaveImage(path, bitmap, quality, "PNG"));
			Assert.IsType(passes ? typeof(NullReferenceException) : typeof(ArgumentOutOfRangeException), error);
		}
		// No case leaves a file behind.
		Assert.False(File.Exists(path));
	}
}
