/*
 * Tests the word list dialog and the WordCloud loaders in a started program. Each test starts a
 * fresh program window through Ui, seeds the word list with LoadFromText, and opens the dialog
 * through EditWords. It then reads the dialog's grid as one comma-joined string, so a load,
 * filter, sort or remove is checked by comparing strings. File loads go through LoadFile, which
 * writes a temporary file, runs the loader and Layout, then refreshes the grid. Message boxes are
 * closed by a timer that keeps their texts in EditWords.Boxes, which most tests expect to stay
 * null.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

/// <summary>
/// Drives the word list dialog (Words → Edit words…) in the started program. The separators of the
/// paste, lines and text loads are hidden strings; their placeholders split on '_' and '-'.
/// </summary>
internal static class EditWords
{
	/// <summary>Texts of the message boxes shown so far; each box is closed as it opens.</summary>
	public static string Boxes;

	/// <summary>
	/// Runs body on the UI thread with a fresh program window whose list was loaded from pasted,
	/// and with the dialog shown over it. LoadFromText comes before the dialog is built so the wait
	/// below has rows to find; if pasted yields no rows, the wait runs the full 2 s.
	/// </summary>
	public static void Run(string pasted, Action<MainForm> body)
	{
		Ui.Run(delegate
		{
			using (CloudHostForm host = Ui.StartProgram())
			{
				WordCloud.LoadFromText(pasted);
				// The box closer starts before the dialog is built, so boxes raised while the
				// dialog loads are caught. The usings dispose the dialog first, then the timer,
				// then the window.
				using (CloseBoxes())
				using (MainForm form = new MainForm())
				{
					form.Show();
					Ui.Pump(2000, () => Rows(form).Length > 0);
					body(form);
				}
			}
		});
	}

	/// <summary>Closes message boxes until the returned timer is disposed.</summary>
	public static Timer CloseBoxes()
	{
		// Boxes is reset on each call, so it holds only this test's texts; += on null yields just
		// the first text.
		Boxes = null;
		Timer closer = new Timer();
		closer.Interval = 50;
		// A WinForms timer ticks only while this thread pumps messages, as it does inside a
		// message box's modal loop. Forms without the private msgbox_text field are skipped. One
		// box is closed per tick, and the loop breaks because closing changes
		// Application.OpenForms while it is being enumerated.
		closer.Tick += delegate
		{
			foreach (Form box in Application.OpenForms)
			{
				FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
				if (text == null) continue;
				Boxes += text.GetValue(box);
				box.Close();
				break;
			}
		};
		closer.Start();
		return closer;
	}

	public static T Get<T>(MainForm form, string field)
	{
		// A wrong field name leaves GetField null, and this line then throws.
		return (T)typeof(MainForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
	}

	public static void Click(MainForm form, string button)
	{
		Get<Button>(form, button).PerformClick();
	}

	public static string Refresh(MainForm form)
	{
		// RefreshGrid is private; calling it makes the grid show entries changed outside the
		// dialog, such as by a loader.
		typeof(MainForm).GetMethod("RefreshGrid", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
		return Rows(form);
	}

	/// <summary>The grid's rows as "Text:Weight:Narration", read by column name.</summary>
	public static string Rows(MainForm form)
	{
		// Cells are read by column name, so the column order doesn't matter. A null narration
		// prints as empty, as in "fig:1:", and an empty grid gives "".
		return string.Join(",", Get<DataGridView>(form, "itemsGrid").Rows.Cast<DataGridViewRow>().Select(row =>
			row.Cells["Text"].Value + ":" + row.Cells["Weight"].Value + ":" + row.Cells["Narration"].Value));
	}
}

public class WordListTests
{
	/// <summary>A load button after its file dialog: loader, Layout, grid refreshed (or the error).</summary>
	private static string LoadFile(string content, Action<string> loader)
	{
		// rows is set either to the grid string or to the exception message, so a failing load
		// returns its message as the result.
		string path = Path.GetTempFileName(), rows = null;
		File.WriteAllText(path, content);
		// The expected results hold no seed row, so each loader replaces the list rather than
		// adding to it.
		EditWords.Run("seed", form =>
		{
			try
			{
				loader(path);
				WordCloud.Layout();
				rows = EditWords.Refresh(form);
			}
			catch (Exception error)
			{
				rows = error.Message;
			}
			// Load errors must come back as exceptions, not as message boxes.
			Assert.Null(EditWords.Boxes);
		});
		// The file is deleted after Run returns, once the loader is done with it.
		File.Delete(path);
		return rows;
	}

	[Fact]
	public void EditWordsMenu_ShowsTheGrid_AndCloseEndsIt()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm host = Ui.StartProgram())
			using (EditWords.CloseBoxes())
			{
				WordCloud.LoadFromText("kiwi_fig_kiwi");
				string shown = null;
				int ticks = 0;
				Timer tick = new Timer();
				tick.Interval = 100;
				// The menu click runs the dialog's message loop, so these ticks come while
				// PerformClick is still running; ticks counts only the ticks that find the dialog
				// open.
				tick.Tick += delegate
				{
					MainForm form = Application.OpenForms.OfType<MainForm>().FirstOrDefault();
					if (form == null) return;
					// Waits for the grid; a dialog Close left open is ended after 2 s.
					if (++ticks > 20) form.DialogResult = DialogResult.Cancel;
					else if (shown == null && EditWords.Rows(form).Length > 0)
					{
						// Rows are read once, on the first tick that finds them, and Close is
						// clicked right away. The InRange check below then proves that Close ended
						// the dialog within 20 ticks.
						shown = EditWords.Rows(form);
						EditWords.Click(form, "closeButton");
					}
				};
				tick.Start();
				((ToolStripMenuItem)host.MainMenuStrip.Items[1]).DropDownItems[0].PerformClick();
				tick.Stop();
				// "kiwi_fig_kiwi" counts kiwi twice and fig once, in order of first appearance.
				Assert.Equal("kiwi:2:,fig:1:", shown);
				Assert.InRange(ticks, 1, 20);
				Assert.Null(EditWords.Boxes);
			}
		});
	}

	[Fact]
	public void LoadTextFile_CountsWords_SkippingNumbers()
	{
		// Words are counted case-sensitively, in order of first appearance. 80 and 0.8 are skipped
		// as numbers, and the parentheses around don't are dropped.
		Assert.Equal("Apple:1:,pear:2:,apple:2:,don't:1:,APPLE:1:",
			LoadFile("Apple_pear-apple_80_pear_apple\n(don't)_0.8_APPLE\n", WordCloud.LoadFromTextFile));
	}

	/// <summary>
	/// Lines are trimmed and split into word, weight and narration. " fig_8" gives fig a weight of
	/// 8, the blank line is skipped, plum without a weight gets 1, and fig_0_x adds 0 to fig's 8.
	/// </summary>
	[Fact]
	public void LoadLinesFile_ReadsWordWeightNarration()
	{
		// A repeated word adds its weight and keeps its first narration.
		Assert.Equal("pear:4:sweet,fig:8:,plum:1:", LoadFile("pear_4_ sweet \n fig_8\n\nplum\nfig_0_x\n", WordCloud.LoadLinesFromFile));
	}

	[Fact]
	public void LoadDataSetFile_ReadsTheLastTable()
	{
		// Only the last table, w, is read; the x table is ignored. sun's weights 2.5 and 1 add up
		// to 3.5, and its first narration " hot " is kept, trimmed. moon's empty N gives an empty
		// narration.
		Assert.Equal("sun:3.5:hot,moon:4:", LoadFile("<D><x><a>1</a></x><w><T>sun</T><W>2.5</W><N> hot </N></w><w><T>moon</T><W>4</W><N /></w>"
			+ "<w><T>sun</T><W>1</W><N>cold</N></w></D>", WordCloud.LoadFromDataSetFile));
	}

	/// <summary>
	/// Either loader throws on a weight that isn't a number, x here, and LoadFile returns the
	/// exception message, which must match the hidden string.
	/// </summary>
	[Theory]
	[InlineData(false, "kiwi_x\n", "_-123695323")]
	[InlineData(true, "<D><w><T>sun</T><W>x</W></w></D>", "_-123695278")]
	public void BadWeight_StopsTheLoad_WithItsMessage(bool dataSet, string content, string message)
	{
		Assert.Equal(message, LoadFile(content, dataSet ? (Action<string>)WordCloud.LoadFromDataSetFile : WordCloud.LoadLinesFromFile));
	}

	[Fact]
	public void Paste_LoadsTheClipboardText()
	{
		// Paste replaces the seed with the clipboard's words and shows them without a separate
		// refresh.
		EditWords.Run("seed", form =>
		{
			Clipboard.SetText("kiwi_fig_kiwi_lime");
			EditWords.Click(form, "pasteButton");
			Assert.Equal("kiwi:2:,fig:1:,lime:1:", EditWords.Rows(form));
			Assert.Null(EditWords.Boxes);
		});
	}

	[Fact]
	public void LoadFolder_WeighsFilesBySize()
	{
		string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "a.txt"), "hello");
		File.WriteAllBytes(Path.Combine(dir, "b.bin"), new byte[3000]);
		EditWords.Run("seed", form =>
		{
			WordCloud.LoadFromDirectory(dir);
			WordCloud.Layout();
			// Each file becomes an entry named by its file name and weighted by its size in bytes:
			// 5 for "hello" and 3000 for the zero bytes. The rows are sorted because directory
			// listing order is not specified.
			Assert.Equal(new[] { "a.txt:5:", "b.bin:3000:" }, EditWords.Refresh(form).Split(',').OrderBy(row => row));
		});
		Directory.Delete(dir, true);
	}

	[Fact]
	public void AddImageShape_AddsTheTracedOutline_AtTheLargestWeight()
	{
		string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".png");
		// A 60×40 white image holds two separate black rectangles, 10×10 at (5,5) and 20×10 at
		// (30,20), so the traced outline has two closed shapes.
		using (Bitmap bitmap = new Bitmap(60, 40))
		{
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.Clear(Color.White);
				graphics.FillRectangle(Brushes.Black, 5, 5, 10, 10);
				graphics.FillRectangle(Brushes.Black, 30, 20, 20, 10);
			}
			bitmap.Save(path);
		}
		EditWords.Run("kiwi_fig_kiwi", form =>
		{
			WordCloud.AddImageShape(path);
			// The shape entry is keyed by its path and weighted 2, the largest weight in the list,
			// which is kiwi's.
			Assert.Equal("kiwi:2:,fig:1:," + path + ":2:", EditWords.Refresh(form));
			// Two rectangles of four points, each written with a hidden format string.
			Assert.Equal(string.Concat(Enumerable.Repeat("_-123675557", 8)), WordCloud.Entries[path].GetShapePath());
		});
		File.Delete(path);
	}

	[Fact]
	public void FilterBox_ShowsMatchingWords_IgnoringCase()
	{
		EditWords.Run("Kiwi_fig_pear_kiwi", form =>
		{
			// Setting Text filters at once: "I" matches Kiwi, fig and kiwi but not pear. Kiwi and
			// kiwi are counted apart, each with weight 1. Clearing the box brings back every row
			// in load order.
			TextBox filter = EditWords.Get<TextBox>(form, "filterTextBox");
			filter.Text = "I";
			Assert.Equal("Kiwi:1:,fig:1:,kiwi:1:", EditWords.Rows(form));
			filter.Text = "";
			Assert.Equal("Kiwi:1:,fig:1:,pear:1:,kiwi:1:", EditWords.Rows(form));
		});
	}

	[Fact]
	public void ColumnHeaderSort_HoldsAcrossLoads()
	{
		EditWords.Run("pear_fig_kiwi_kiwi_fig_kiwi", form =>
		{
			DataGridView grid = EditWords.Get<DataGridView>(form, "itemsGrid");
			// Sorting by Weight descending gives kiwi 3, fig 2, pear 1. After "plum_fig_fig" is
			// loaded, the load order would be plum, fig, but the refreshed grid keeps the sort and
			// shows fig first.
			grid.Sort(grid.Columns["Weight"], ListSortDirection.Descending);
			Assert.Equal("kiwi:3:,fig:2:,pear:1:", EditWords.Rows(form));
			WordCloud.LoadFromText("plum_fig_fig");
			Assert.Equal("fig:2:,plum:1:", EditWords.Refresh(form));
		});
	}

	[Fact]
	public void Remove_TakesTheCurrentRow_WhileSortedAndFiltered()
	{
		EditWords.Run("pear_fig_kiwi_kiwi_fig_kiwi_lime", form =>
		{
			DataGridView grid = EditWords.Get<DataGridView>(form, "itemsGrid");
			// The weights are pear 1, fig 2, kiwi 3 and lime 1. Sorted, that is kiwi, fig, pear,
			// lime; filtering on "I" leaves kiwi, fig, lime, so Rows[1] is fig.
			grid.Sort(grid.Columns["Weight"], ListSortDirection.Descending);
			EditWords.Get<TextBox>(form, "filterTextBox").Text = "I";
			grid.CurrentCell = grid.Rows[1].Cells[0];
			EditWords.Click(form, "removeButton");
			Assert.Equal("kiwi:3:,lime:1:", EditWords.Rows(form));
			// fig also leaves the underlying list, which keeps its load order and the filtered-out
			// pear.
			Assert.Equal("pear,kiwi,lime", string.Join(",", WordCloud.Entries.Keys));
			Assert.Null(EditWords.Boxes);
		});
	}

	[Fact]
	public void ShowAsText_WritesTheListToATemporaryFile()
	{
		string expected = "kiwi_-1236790212\nfig_-1236790211_-123679021green\n";
		// start is set two seconds back so that a file written in the same second still counts,
		// even with coarse file times.
		DateTime start = DateTime.Now.AddSeconds(-2);
		EditWords.Run("kiwi_fig_kiwi", form =>
		{
			WordCloud.Entries["fig"].Narration = "green";
			// Opening the file needs a desktop file opener; without one it fails.
			EditWords.Click(form, "showTextButton");
		});
		// After the dialog closes, the temp folder is searched for a .tmp file written since start
		// with exactly the expected text. Files that can't be read are skipped.
		string file = Directory.GetFiles(Path.GetTempPath(), "*.tmp").FirstOrDefault(f =>
		{
			try { return File.GetLastWriteTime(f) >= start && File.ReadAllText(f) == expected; }
			catch (IOException) { return false; }
		});
		Assert.NotNull(file);
		File.Delete(file);
	}

	[Fact]
	public void Spinners_ShowTheSettings_AndSetThem()
	{
		// These values are set before the dialog is built, so the spinners must show them when it
		// opens; the word count spinner shows 200.
		WordCloud.SetMaxLabelLength(60);
		WordCloud.SetHorizontalStretch(0.5f);
		EditWords.Run("kiwi_fig", form =>
		{
			NumericUpDown count = EditWords.Get<NumericUpDown>(form, "wordCountUpDown");
			NumericUpDown length = EditWords.Get<NumericUpDown>(form, "labelLengthUpDown");
			NumericUpDown stretch = EditWords.Get<NumericUpDown>(form, "stretchUpDown");
			Assert.Equal(new decimal[] { 200, 60, 0.5m }, new[] { count.Value, length.Value, stretch.Value });
			// Each spinner writes its setting at once, as read back below, and layoutDirty must
			// stay false after these changes.
			count.Value = 300;
			length.Value = 40;
			stretch.Value = 2.5m;
			Assert.Equal(new float[] { 300, 40, 2.5f }, new float[] { WordCloud.MaxWordCount(), WordCloud.MaxLabelLength(), WordCloud.HorizontalStretch() });
			Assert.False(WordCloud.layoutDirty);
			Assert.Null(EditWords.Boxes);
		});
		// The settings are static, so label length and stretch are put back to 25 and 1 for later
		// tests.
		WordCloud.SetMaxLabelLength(25);
		WordCloud.SetHorizontalStretch(1f);
	}

	[Theory]
	[InlineData(0, 20f, 50f)]
	[InlineData(0, 5000f, 1000f)]
	[InlineData(1, 5f, 10f)]
	[InlineData(1, 500f, 100f)]
	[InlineData(2, 0f, 0.1f)]
	[InlineData(2, 50f, 10f)]
	public void Settings_AreClamped(int setting, float value, float expected)
	{
		// Each setting is set once below and once above its range: word count 20 goes up to 50 and
		// 5000 down to 1000, label length 5 goes to 10 and 500 to 100, and stretch 0 goes to 0.1
		// and 50 to 10.
		if (setting == 0) WordCloud.SetMaxWordCount((int)value);
		if (setting == 1) WordCloud.SetMaxLabelLength((int)value);
		if (setting == 2) WordCloud.SetHorizontalStretch(value);
		float[] now = { WordCloud.MaxWordCount(), WordCloud.MaxLabelLength(), WordCloud.HorizontalStretch() };
		Assert.Equal(expected, now[setting]);
		WordCloud.SetMaxLabelLength(25);
		WordCloud.SetHorizontalStretch(1f);
	}
}
