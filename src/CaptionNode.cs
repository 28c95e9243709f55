using System.Drawing;
using System.Drawing.Drawing2D;
using UMD.HCIL.Piccolo;

/// <summary>
/// A node showing one text; its bounds follow the text's size at its current location.
/// </summary>
public sealed class CaptionNode : PNode
{
	private static readonly Graphics measure = Graphics.FromImage(new Bitmap(1, 1));
	private string text = string.Empty;
	private Font font = SystemFonts.DefaultFont;
	private Brush textBrush = Brushes.Black;

	public void SetText(string value)
	{
		text = value ?? string.Empty;
		UpdateSize();
	}

	public void SetFont(Font value)
	{
		font = value;
		UpdateSize();
	}

	public void SetTextBrush(Brush value)
	{
		textBrush = value;
		InvalidatePaint();
	}

	private void UpdateSize()
	{
		SizeF size;
		lock (measure) size = text.Length == 0 ? SizeF.Empty : measure.MeasureString(text, font);
		SetBounds(bounds.X, bounds.Y, size.Width, size.Height);
	}

	protected override void Paint(PaintContext paintContext)
	{
		base.Paint(paintContext);
		if (text.Length == 0) return;
		// A filled path, as the words are, paints at any view scale; a font's points become world units.
		Graphics g = paintContext.Graphics;
		using (GraphicsPath path = new GraphicsPath())
		{
			path.AddString(text, font.FontFamily, (int)font.Style, font.SizeInPoints * g.DpiY / 72f, bounds.Location, StringFormat.GenericDefault);
			g.FillPath(textBrush, path);
		}
	}
}
