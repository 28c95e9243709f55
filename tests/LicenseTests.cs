/*
 * Tests cover licensing: trial-mode building, the MainForm2 activation dialog, LicenseValidator,
 * and the HashIdGenerator helpers. Dialog controls are looked up by names taken from StringTable.
 * Enter types a key, presses the button and reads the result box. When the dialog is opened from
 * the menu, a WinForms Timer finds it, fills it in and closes it while the menu click is still
 * running. Validator tests work on the license file that LicenseFile names for a code, and leave
 * it existing and empty afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class LicenseTests
{
	/// <summary>
	/// Splits the hardware code into its parts.
	/// </summary>
	private static readonly string Separator = StringTable.GetString(-123697479);

	/// <summary>
	/// Looks up a dialog control by the name a StringTable id gives.
	/// </summary>
	private static Control Part(Form dialog, int id)
	{
		return dialog.Controls[StringTable.GetString(id)];
	}

	/// <summary>Types the key into the dialog, presses Activate and gives the result box's text.</summary>
	private static string Enter(MainForm2 dialog, string key)
	{
		Part(dialog, -123696708).Text = key;
		((Button)Part(dialog, -123696660)).PerformClick();
		return Part(dialog, -123696695).Text;
	}

	/// <summary>The license file of a code, as LicenseValidator names it; the code creates it empty.</summary>
	private static string LicenseFile(int code)
	{
		string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), StringTable.GetString(-123697433));
		return Path.Combine(folder, StringTable.GetString(-123697449) + code + StringTable.GetString(-123697457));
	}

	[Fact]
	public void BuildInTrialModeAddsTheTrialWordsAndTheWatermarkBelowTheShape()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				// The program is expected to start in state 0, and it stays there through the
				// build.
				Assert.Equal(0, CanvasHelper.LicenseState());
				WordCloud.LoadFromText("apple");
				WordCloud.SetRotationMode(0);
				form.Build();
				// Pump returns true only if the build finished within 30 seconds.
				Assert.True(Ui.Pump(30000, delegate { return !WordCloud.IsBusy(); }));
				RectangleF shape = WordCloud.CloudRoot.GetPath().GetBounds();
				CaptionNode watermark = form.Canvas.Layer.ChildrenReference.OfType<CaptionNode>().Single();
				// The watermark is positioned after the build, so the test pumps until its top
				// settles at 1% below the shape's bottom; its left edge lines up with the shape.
				Assert.True(Ui.Pump(5000, delegate { return Math.Abs(watermark.Bounds.Y - shape.Bottom * 1.01f) < 1; }));
				Assert.Equal(shape.Left, watermark.Bounds.X, 1);

				// Expected trial words are WatermarkText split on a StringTable's characters and
				// trimmed. They appear as selected words, and both lists are sorted because layout
				// order can vary.
				string[] expected = CanvasHelper.WatermarkText.Split(StringTable.GetString(-123675533).ToCharArray()).Select(w => w.Trim()).OrderBy(w => w).ToArray();
				WordNode[] trial = form.Canvas.Layer.ChildrenReference.OfType<WordNode>().Where(n => n.IsSelected()).ToArray();
				Assert.Equal(expected, trial.Select(n => n.GetLabel()).OrderBy(w => w));
				Assert.Contains(form.Canvas.Layer.ChildrenReference.OfType<WordNode>(), n => n.GetLabel() == "apple");
			}
		});
	}

	[Fact]
	public void ActivateMenuShowsTheHardwareCodeAndRefusesAKeyWithTheTrialKept()
	{
		Ui.Run(delegate
		{
			using (CloudHostForm form = Ui.StartProgram())
			{
				// The key is 59 copies of 'K'.
				string key = new string('K', 59), hardware = null, result = null;
				int code = 0, ticks = 0;
				Timer timer = new Timer();
				timer.Interval = 50;
				// Runs every 50 ms until the dialog exists and its hardware box is filled; after
				// 100 ticks, about 5 s, it goes on even with the box empty.
				timer.Tick += delegate
				{
					MainForm2 dialog = Application.OpenForms.OfType<MainForm2>().FirstOrDefault();
					// ++ticks only runs while the box is empty, so the count measures time spent
					// waiting for the hardware code.
					if (dialog == null || (Part(dialog, -123697146).Text.Length == 0 && ++ticks < 100)) return;
					timer.Stop();
					try
					{
						hardware = Part(dialog, -123697146).Text;
						result = Enter(dialog, key);
						code = dialog.GetResultCode();
					}
					finally { dialog.Close(); }
				};
				timer.Start();
				ToolStripMenuItem file = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
				file.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == "&Activate...").PerformClick();
				timer.Dispose();

				// The hardware code has ten parts separated by Separator; the first nine must be
				// five characters long.
				string[] parts = hardware.Split(new string[] { Separator }, StringSplitOptions.None);
				Assert.Equal(10, parts.Length);
				Assert.All(parts.Take(9), p => Assert.Equal(5, p.Length));
				// The result reports the key and the hardware code after fixed prefixes. Result
				// code −1 means refused, and the license state stays 0.
				Assert.Contains(StringTable.GetString(-123696009) + key, result);
				Assert.Contains(StringTable.GetString(-123696033) + hardware, result);
				Assert.Equal(-1, code);
				Assert.Equal(0, CanvasHelper.LicenseState());
			}
		});
	}

	/// <summary>
	/// When checkedAsKey is true, the result is one fixed message and the key box shows the key
	/// upper-cased; otherwise the result reports the key and hardware code. In every case the code
	/// is −1 and the bar stays at 0.
	/// </summary>
	[Theory]
	[InlineData("abcde-fghij-klmno-pqrst-uvwxy-z1234", true)]
	[InlineData("ABCDE", false)]
	[InlineData("ABCDEFGHIJ-ABCDEFGHIJ-ABCDEFGHIJ-ABCDEFGHIJ-ABCDEFGHIJ-ABCDE", false)]
	public void ActivateRefusesKeysThatAreNotFiftyNineLong(string key, bool checkedAsKey)
	{
		Ui.Run(delegate
		{
			using (MainForm2 dialog = new MainForm2())
			{
				dialog.SetProgress(CanvasHelper.ProductCode);
				dialog.Show();
				// Waits up to 5 seconds for the hardware code to fill in.
				Ui.Pump(5000, delegate { return Part(dialog, -123697146).Text.Length > 0; });
				string result = Enter(dialog, key);
				Assert.Equal(-1, dialog.GetResultCode());
				Assert.Equal(0, dialog.Controls.OfType<ProgressBar>().Single().Value);
				if (checkedAsKey)
				{
					Assert.Equal(StringTable.GetString(-123697065), result);
					Assert.Equal(key.ToUpper(), Part(dialog, -123696708).Text);
				}
				else
				{
					Assert.Contains(StringTable.GetString(-123696009) + key, result);
					Assert.Contains(StringTable.GetString(-123696033) + Part(dialog, -123697146).Text, result);
				}
			}
		});
	}

	[Fact]
	public void OnlineActivationIsRefusedAndTheBarEndsAtFifty()
	{
		Ui.Run(delegate
		{
			using (ProgressBar bar = new ProgressBar())
			{
				// Activate with a 59-character key returns false, leaves the bar at 50 and clears
				// the stored key to empty.
				LicenseValidator validator = new LicenseValidator();
				validator.SetKey(CanvasHelper.ProductCode);
				validator.SetLicenseKey(new string('K', 59));
				Assert.False(validator.Activate("ABCDE", bar));
				Assert.Equal(50, bar.Value);
				Assert.Equal(string.Empty, validator.GetLicenseKey());
			}
		});
	}

	/// <summary>
	/// keyLength is the key given to the validator, and fileLength the text written to the license
	/// file first (0 means no file).
	/// </summary>
	[Theory]
	[InlineData(0, 0)]
	[InlineData(58, 0)]
	[InlineData(60, 59)]
	[InlineData(59, 0)]
	public void CheckLicenseRefusesWrongLengthsAndKeysWithoutFourHardwareHashes(int keyLength, int fileLength)
	{
		const int code = 1;
		// Code 1 has its own license file; deleting it first means each case starts without one.
		string path = LicenseFile(code), key = new string('K', keyLength), stored = new string('F', fileLength);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		File.Delete(path);
		try
		{
			// Only a nonzero length writes the file; otherwise it stays absent.
			if (fileLength > 0) File.WriteAllText(path, stored);
			LicenseValidator validator = new LicenseValidator();
			validator.SetKey(code);
			validator.SetLicenseKey(key);
			Assert.False(validator.NeedsActivation());
			// A key of another length is replaced by the file, which is created empty; a 59-character
			// key that matched nothing is kept and not written.
			Assert.Equal(keyLength == 59 ? key : stored, validator.GetLicenseKey());
			Assert.Equal(keyLength == 59 ? null : stored, File.Exists(path) ? File.ReadAllText(path) : null);
		}
		finally { File.WriteAllText(path, string.Empty); }
	}

	/// <summary>
	/// Lengths 5 and 44 are kept; 45, 0 and −1 all give an empty string, for all three forms.
	/// </summary>
	[Theory]
	[InlineData(5, 5)]
	[InlineData(44, 44)]
	[InlineData(45, 0)]
	[InlineData(0, 0)]
	[InlineData(-1, 0)]
	public void HashedFormsKeepTheAskedLengthOrGiveEmpty(int asked, int length)
	{
		HashIdGenerator hasher = new HashIdGenerator();
		Assert.Equal(length, hasher.MakeHashedKey("input", 7, asked).Length);
		Assert.Equal(length, hasher.MakeHashedName("input", 7, asked).Length);
		Assert.Equal(length, hasher.MakeHashedId("input", 7, asked).Length);
	}

	[Fact]
	public void HashedFormsDifferByKindAndDependOnTheUniquenessCode()
	{
		HashIdGenerator hasher = new HashIdGenerator();
		// The three kinds at codes 7 and 8 give six different strings.
		string[] forms = { hasher.MakeHashedKey("input", 7, 20), hasher.MakeHashedName("input", 7, 20), hasher.MakeHashedId("input", 7, 20),
			hasher.MakeHashedKey("input", 8, 20), hasher.MakeHashedName("input", 8, 20), hasher.MakeHashedId("input", 8, 20) };
		Assert.Equal(6, forms.Distinct().Count());
		// A new generator gives the same result as the old one for the same input.
		Assert.Equal(forms[0], new HashIdGenerator().MakeHashedKey("input", 7, 20));
		// ToHexCode(42, 7) equals the 23-character hashed id of "42" in upper case, and it changes
		// with the code.
		Assert.Equal(hasher.MakeHashedId("42", 7, 23).ToUpper(), hasher.ToHexCode(42, 7));
		Assert.NotEqual(hasher.ToHexCode(42, 7), hasher.ToHexCode(42, 8));
	}

	/// <summary>
	/// Hex digits are read lowest first: "1000000" is 1, "0000001" is 16^6 = 16777216, and text
	/// with non-hex characters or empty text gives 0.
	/// </summary>
	[Theory]
	[InlineData("1000000", 1)]
	[InlineData("A", 10)]
	[InlineData("0000001", 16777216)]
	[InlineData("XYZ", 0)]
	[InlineData("", 0)]
	public void DecodeNumberReadsReversedHexAndGivesZeroForOtherText(string text, int number)
	{
		Assert.Equal(number, new HashIdGenerator().DecodeNumber(text));
	}

	/// <summary>
	/// Surrounding spaces are trimmed and a sign is accepted; anything else, empty included, gives
	/// 0.
	/// </summary>
	[Theory]
	[InlineData(" 42 ", 42)]
	[InlineData("-7", -7)]
	[InlineData("4x", 0)]
	[InlineData("", 0)]
	public void ParseIntOrZeroTrimsAndGivesZeroForOtherText(string text, int number)
	{
		Assert.Equal(number, new HashIdGenerator().ParseIntOrZero(text));
	}

	/// <summary>
	/// A separator goes after every count characters and trailing ones are dropped, so "ABCDE" with
	/// 2 gives AB-CD-E and "AB-" with 5 gives AB. A count of 0 gives empty.
	/// </summary>
	[Theory]
	[InlineData("ABCDEF", 2, "AB-CD-EF")]
	[InlineData("ABCDE", 2, "AB-CD-E")]
	[InlineData("AB-", 5, "AB")]
	[InlineData("ABCDEF", 0, "")]
	public void InsertSeparatorsDropsTrailingSeparatorsAndGivesEmptyForZeroCount(string text, int count, string expected)
	{
		Assert.Equal(expected, new HashIdGenerator().InsertSeparators(text, count, "-"));
	}
}
