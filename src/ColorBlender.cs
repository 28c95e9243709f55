using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

/// <summary>
/// Small shared helpers: colour blending, number curves, word cleaning and the file dialogs.
/// </summary>
internal static class ColorBlender
{
	/// <summary>
	/// Blends each ARGB channel linearly: t = 0 gives a, t = 1 gives b. Channels are rounded and
	/// kept within 0..255, so a t outside 0..1 clamps instead of wrapping.
	/// </summary>
	public static Color Blend(float t, Color a, Color b)
	{
		return Color.FromArgb(
			BlendChannel(t, a.A, b.A),
			BlendChannel(t, a.R, b.R),
			BlendChannel(t, a.G, b.G),
			BlendChannel(t, a.B, b.B));
	}

	private static int BlendChannel(float t, int from, int to)
	{
		int value = (int)Math.Round(from + (to - from) * t);
		return Math.Max(0, Math.Min(255, value));
	}

	/// <summary>
	/// A standard normal sample (mean 0, deviation 1) by the Box-Muller transform.
	/// </summary>
	public static float NextGaussian(Random random)
	{
		// 1 - NextDouble lies in (0, 1], so the logarithm never sees zero.
		double u1 = 1d - random.NextDouble();
		double u2 = random.NextDouble();
		return (float)(Math.Sqrt(-2d * Math.Log(u1)) * Math.Cos(2d * Math.PI * u2));
	}

	/// <summary>
	/// Normalises value over inMin..inMax to 0..1 (clamped), raises it to power and maps the result
	/// onto outMin..outMax. An empty input range gives outMin.
	/// </summary>
	public static float ApplyPowerCurve(float power, float value, float inMin, float inMax, float outMin, float outMax)
	{
		if (inMax == inMin)
		{
			return outMin;
		}
		float normal = (value - inMin) / (inMax - inMin);
		normal = Math.Max(0f, Math.Min(1f, normal));
		float curved = (float)Math.Pow(normal, power);
		return outMin + curved * (outMax - outMin);
	}

	/// <summary>
	/// Linear interpolation: t = 0 gives min, t = 1 gives max.
	/// </summary>
	public static float Interpolate(float t, float min, float max)
	{
		return min + (max - min) * t;
	}

	/// <summary>
	/// Keeps the letters and digits of a token, and the apostrophes and hyphens inside it, so
	/// "(don't!)" gives "don't" and "well-known," gives "well-known". Leading and trailing
	/// apostrophes and hyphens are dropped. A null token gives an empty string.
	/// </summary>
	public static string CleanWord(string token)
	{
		if (token == null)
		{
			return string.Empty;
		}
		StringBuilder word = new StringBuilder(token.Length);
		foreach (char c in token)
		{
			if (char.IsLetterOrDigit(c) || IsWordJoiner(c))
			{
				word.Append(c);
			}
		}
		return word.ToString().Trim(WordJoiners);
	}

	private static readonly char[] WordJoiners = new char[] { '\'', '\u2019', '-' };

	private static bool IsWordJoiner(char c)
	{
		return Array.IndexOf(WordJoiners, c) >= 0;
	}

	/// <summary>
	/// Shows an open dialog. Returns the chosen path, or string.Empty when cancelled. A filter that
	/// the dialog refuses (not "text|pattern" pairs) is left out, so every file is listed.
	/// </summary>
	public static string SelectFile(string title, string filter)
	{
		using (OpenFileDialog dialog = new OpenFileDialog())
		{
			dialog.Title = title;
			SetFilter(dialog, filter);
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				return dialog.FileName;
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Shows a save dialog for one file type: the MIME type names the pattern in filter (for
	/// example "image/png" and "*.png"). Returns the chosen path, or string.Empty when cancelled.
	/// </summary>
	public static string ShowSaveFileDialog(string mimeType, string title, string filter)
	{
		using (SaveFileDialog dialog = new SaveFileDialog())
		{
			dialog.Title = title;
			SetFilter(dialog, mimeType + "|" + filter);
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				return dialog.FileName;
			}
		}
		return string.Empty;
	}

	private static void SetFilter(FileDialog dialog, string filter)
	{
		try
		{
			dialog.Filter = filter;
		}
		catch (ArgumentException)
		{
			dialog.Filter = string.Empty;
		}
	}
}
