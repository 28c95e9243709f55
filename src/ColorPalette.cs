/*
 * Keeps one shared six-entry palette of colors, each with a matching brush and pen, that holds
 * either a fixed rainbow or a blend between two gradient colors, plus two display flags whose
 * setters repaint. Initialize must run first: it stores the canvas that every setter except
 * SetRainbow(false) repaints, and turns the rainbow on so the lists exist. Changing either
 * gradient end turns the rainbow flag off and rebuilds all six entries. The brushes and pens are
 * recolored in place, so references already handed out follow each change.
 */
using System.Collections.Generic;
using System.Drawing;

using UMD.HCIL.Piccolo;


public sealed class ColorPalette
{
	public static List<Color> Colors = null;
	public static List<SolidBrush> Brushes = null;
	public static List<Pen> Pens = null;
	static PCanvas _theCanvas = null;
	public static SolidBrush DefaultBrush = new SolidBrush(Color.Black);
	public static Pen DefaultPen = new Pen(Color.Black);
	static Color cGradientStart = Color.LightGray;
	static Color cGradientEnd = Color.Black;
	static SolidBrush cBackgroundBrush = new SolidBrush(Color.FromArgb(240, 240, 240));
	static Pen cBackgroundPen = new Pen(Color.FromArgb(240, 240, 240));
	static bool cShowLayer = false;
	static bool cShowHighlight = false;
	static bool cRainbow = false;
	
	public static Color GetGradientStart()
	{
		return cGradientStart;
	}
	public static void SetGradientStart(Color value)
	{
		cGradientStart = value;
		cRainbow = false;
		SetGradientColors();
	}
	public static Color GetGradientEnd()
	{
		return cGradientEnd;
	}
	public static void SetGradientEnd(Color value)
	{
		cGradientEnd = value;
		cRainbow = false;
		SetGradientColors();
	}
	public static SolidBrush GetBackgroundBrush()
	{
		return cBackgroundBrush;
	}
	public static Pen GetBackgroundPen()
	{
		return cBackgroundPen;
	}

	public static bool GetShowLayer()
	{
		return cShowLayer;
	}
	public static void SetShowLayer(bool value)
	{
		cShowLayer = value;
		_theCanvas.Layer.InvalidatePaint();
	}
	public static bool GetRainbow()
	{
		return cRainbow;
	}
	/// <summary>
	/// Turning the flag off leaves the current colors as they are; only a gradient setter replaces
	/// them.
	/// </summary>
	public static void SetRainbow(bool value)
	{
		cRainbow = value;
		if (cRainbow)
			SetRainbowColors();
	}
	public static bool GetShowHighlight()
	{
		return cShowHighlight;
	}
	public static void SetShowHighlight(bool value)
	{
		cShowHighlight = value;
		_theCanvas.Layer.InvalidatePaint();
	}
	
	internal static void Initialize (PCanvas canvas)
	{
		_theCanvas = canvas;
		SetRainbow(true);
	}

	private static void CreateLists()
	{
		// Runs once: Brushes and Pens are created together with Colors, so the null check on
		// Colors covers all three lists.
		if (Colors == null)
		{
			Colors = new List<Color>(6);
			Brushes = new List<SolidBrush>(6);
			Pens = new List<Pen>(6);

			for (int i = 0; i < 6; i++)
			{
				Colors.Add(Color.Gray);
				Brushes.Add(new SolidBrush(Color.Gray));
				Pens.Add(new Pen(Color.Gray));
			}
		}
	}

	private static void SetGradientColors()
	{
		CreateLists();
		for (int i = 0; i < 6; i++)
		{
			// The weights run 0, 0.2, 0.4, 0.6, 0.8 and 1.0 (5 × 0.2) across the six entries.
			Colors[i] = ColorBlender.Blend(i*0.2f,cGradientStart,cGradientEnd);
			// change color for each brush and pen
			Brushes[i].Color = Colors[i];
			Pens[i].Color = Colors[i];
		}
		_theCanvas.Layer.InvalidatePaint();
	}

	private static void SetRainbowColors()
	{
		CreateLists();
		Colors[0] = Color.Violet;
		Colors[1] = Color.Indigo;
		Colors[2] = Color.Blue;
		Colors[3] = Color.Green;
		Colors[4] = Color.Orange;
		Colors[5] = Color.Red;
		for (int i = 0; i < 6; i++)
		{
			// change color for each brush and pen
			Brushes[i].Color = Colors[i];
			Pens[i].Color = Colors[i];
		}
		_theCanvas.Layer.InvalidatePaint();
	}
}
