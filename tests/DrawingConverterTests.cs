/*
 * Checks DrawingConverter's text formats for colours, brushes, bytes, geometry, pens, paths,
 * fonts, colour lists and SVG path data. The Format methods write separators and prefixes taken
 * from StringTable, which S fetches by key. Several parsers expect commas or "!" instead, so
 * reading the formatted text back gives each parser's fallback: an empty value, the identity
 * matrix, null or a default font size. The direct parser tests pin the field order and the
 * all-or-nothing handling of bad input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using Xunit;

public class DrawingConverterTests
{
	/// <summary>
	/// Every negative key is passed to StringTable unchanged; the tests use the result only as an
	/// opaque expected piece.
	/// </summary>
	private static string S(int id)
	{
		return StringTable.GetString(id);
	}

	[Fact]
	public void ColourBrushAndBase64RoundTrip()
	{
		Color colour = Color.FromArgb(128, 10, 20, 30);
		// Colours are compared by ToArgb because Color equality also compares naming state, not
		// just the four channels.
		Assert.Equal(colour.ToArgb(), DrawingConverter.ParseArgbColor(DrawingConverter.FormatColorArgb(colour)).ToArgb());
		Brush brush = DrawingConverter.ParseSolidBrush(DrawingConverter.FormatBrushArgb(new SolidBrush(colour)));
		Assert.Equal(colour.ToArgb(), ((SolidBrush)brush).Color.ToArgb());
		// A null brush formats to text that parses back as ARGB 0.
		Assert.Equal(0, ((SolidBrush)DrawingConverter.ParseSolidBrush(DrawingConverter.FormatBrushArgb(null))).Color.ToArgb());
		byte[] bytes = { 0, 1, 254, 255 };
		Assert.Equal(bytes, DrawingConverter.ParseBase64Bytes(DrawingConverter.FormatBase64(bytes)));
		// Empty bytes and text that is not Base64 both parse to null instead of throwing.
		Assert.Null(DrawingConverter.ParseBase64Bytes(DrawingConverter.FormatBase64(new byte[0])));
		Assert.Null(DrawingConverter.ParseBase64Bytes("not base64!"));
		// ParseArgbColor reads only numbers; colour names are handled by ParseColor.
		Assert.Equal(Color.Transparent, DrawingConverter.ParseArgbColor("red"));
	}

	[Fact]
	public void FormatsWriteHiddenSeparatorsThatTheParsersDoNotSplitOn()
	{
		// The four numbers are joined by the table separator, not by commas.
		string sep = S(-123675533);
		Assert.Equal("1" + sep + "2" + sep + "3" + sep + "4", DrawingConverter.FormatRectangleF(new RectangleF(1, 2, 3, 4)));
		// The parser cannot split this text into four numbers, so it returns RectangleF.Empty; the
		// point and the matrix fall back the same way.
		Assert.Equal(RectangleF.Empty, DrawingConverter.ParseRectangleF(DrawingConverter.FormatRectangleF(new RectangleF(1, 2, 3, 4))));
		Assert.Equal(PointF.Empty, DrawingConverter.ParsePointF(DrawingConverter.FormatPointF(new PointF(1, 2))));
		Assert.True(DrawingConverter.ParseMatrix(DrawingConverter.FormatMatrix(new Matrix(2, 0, 0, 2, 5, 5))).IsIdentity);
		Pen pen = new Pen(Color.Red, 3);
		// The formatted pen starts with the ARGB value, then the width, each followed by the table
		// separator.
		Assert.StartsWith(Color.Red.ToArgb() + S(-123675549) + "3" + S(-123675549), DrawingConverter.FormatPen(pen));
		Assert.Null(DrawingConverter.ParsePen(DrawingConverter.FormatPen(pen)));
		GraphicsPath path = new GraphicsPath();
		path.AddRectangle(new RectangleF(0, 0, 5, 5));
		// The expected text is one table string per point of the four-point rectangle.
		Assert.Equal(string.Concat(Enumerable.Repeat(S(-123675557), 4)), DrawingConverter.FormatGraphicsPath(path));
		Assert.Null(DrawingConverter.ParseGraphicsPath(DrawingConverter.FormatGraphicsPath(path)));
		Font font = new Font(FontFamily.GenericSerif, 20);
		Assert.Equal(font.FontFamily.Name + S(-123675578) + "20", DrawingConverter.FormatFont(font));
		// 12 is the fallback size when the text after the font name cannot be read.
		Assert.Equal(12f, DrawingConverter.ParseFont(DrawingConverter.FormatFont(font)).Size);
		Assert.Equal(string.Empty, DrawingConverter.FormatColorList(null));
		Assert.Null(DrawingConverter.ParseColorList(DrawingConverter.FormatColorList(new List<Color>())));
	}

	[Fact]
	public void ParsePenReadsEveryFieldInOrder()
	{
		// There are thirteen "!"-terminated fields. They are colour -65536 (red), width 2.5, start
		// cap 2 (Round), end cap 3 (Triangle), dash style 5 (Custom), dash pattern, compound
		// array, dash cap 2 (Round), dash offset 1.5, alignment 0 (Center), join 2 (Round), miter
		// limit 4, and the six transform elements.
		Pen pen = DrawingConverter.ParsePen("-65536!2.5!2!3!5!1,2!0,0.25,0.75,1!2!1.5!0!2!4!1,0,0,1,3,4!");
		Assert.Equal(Color.Red.ToArgb(), pen.Color.ToArgb());
		Assert.Equal(2.5f, pen.Width);
		Assert.Equal(LineCap.Round, pen.StartCap);
		Assert.Equal(LineCap.Triangle, pen.EndCap);
		Assert.Equal(DashStyle.Custom, pen.DashStyle);
		Assert.Equal(new float[] { 1, 2 }, pen.DashPattern);
		Assert.Equal(new float[] { 0, 0.25f, 0.75f, 1 }, pen.CompoundArray);
		Assert.Equal(DashCap.Round, pen.DashCap);
		Assert.Equal(1.5f, pen.DashOffset);
		Assert.Equal(PenAlignment.Center, pen.Alignment);
		Assert.Equal(LineJoin.Round, pen.LineJoin);
		Assert.Equal(4f, pen.MiterLimit);
		Assert.Equal(new float[] { 1, 0, 0, 1, 3, 4 }, pen.Transform.Elements);
	}

	[Theory]
	[InlineData(null)]
	[InlineData("")]
	[InlineData("-65536!2.5")]
	[InlineData("red!2.5!2!3!0!!!2!1.5!1!2!4!!")]
	public void ParsePenGivesNullForMissingOrBadFields(string text)
	{
		// A missing field, a colour that is not a number, or empty arrays each make the whole pen
		// null.
		Assert.Null(DrawingConverter.ParsePen(text));
	}

	[Theory]
	[InlineData("0,0,0!10,0,1!10,10,129", true)]
	[InlineData("0,0,0!10,x,1", false)]
	[InlineData("0,0", false)]
	[InlineData("", false)]
	public void ParseGraphicsPathReadsAllEntriesOrNothing(string text, bool reads)
	{
		// Each "!"-separated entry is x,y,type. Type 0 starts a figure, 1 is a line, and 129 is a
		// line with the close flag 0x80. One bad or short entry rejects the whole path.
		GraphicsPath path = DrawingConverter.ParseGraphicsPath(text);
		if (!reads)
		{
			Assert.Null(path);
			return;
		}
		Assert.Equal(new[] { new PointF(0, 0), new PointF(10, 0), new PointF(10, 10) }, path.PathPoints);
		Assert.Equal(new byte[] { 0, 1, 129 }, path.PathTypes);
	}

	[Theory]
	[InlineData("1,2")]
	[InlineData("1,2,3,4")]
	[InlineData("1,2,3,4,5,6")]
	[InlineData("1,2,x,4")]
	[InlineData("")]
	public void MatrixRectangleAndPointNeedExactlyTheirValueCount(string text)
	{
		float value;
		// "" splits into one empty part that does not parse, so it counts as non-numeric.
		string[] parts = text.Split(',');
		bool numbers = parts.All(p => float.TryParse(p, out value));
		// Each parser needs exactly its own count of numbers: six for a matrix, four for a
		// rectangle, two for a point. Any other input gives the default value.
		Assert.Equal(numbers && parts.Length == 6 ? new float[] { 1, 2, 3, 4, 5, 6 } : new Matrix().Elements, DrawingConverter.ParseMatrix(text).Elements);
		Assert.Equal(numbers && parts.Length == 4 ? new RectangleF(1, 2, 3, 4) : RectangleF.Empty, DrawingConverter.ParseRectangleF(text));
		Assert.Equal(numbers && parts.Length == 2 ? new PointF(1, 2) : PointF.Empty, DrawingConverter.ParsePointF(text));
	}

	[Theory]
	[InlineData(" #102030 ", 0x10, 0x20, 0x30)]
	[InlineData("#GG2030", 0, 0, 0)]
	[InlineData("Blue", 0, 0, 255)]
	public void ParseColorReadsHexOrNames(string text, int r, int g, int b)
	{
		// Surrounding spaces are ignored; "#GG2030" is not hex and gives opaque black; names
		// resolve as known colours.
		Color colour = DrawingConverter.ParseColor(text);
		Assert.Equal(new[] { 255, r, g, b }, new int[] { colour.A, colour.R, colour.G, colour.B });
	}

	[Fact]
	public void ColorToNameWritesNamesOrHiddenPrefixAndRgb()
	{
		Assert.Equal("Red", DrawingConverter.ColorToName(Color.Red));
		// A colour without a known name is written as the table prefix plus RRGGBB, so the alpha
		// of 99 is dropped.
		Assert.Equal(S(-123675570) + "102030", DrawingConverter.ColorToName(Color.FromArgb(99, 0x10, 0x20, 0x30)));
	}

	[Fact]
	public void ParseFontAndColourListFallBack()
	{
		// A family name, "$" and a numeric size give that size.
		Assert.Equal(14f, DrawingConverter.ParseFont(FontFamily.GenericSansSerif.Name + "$14").Size);
		// A size that is not a number falls back to 12.
		Assert.Equal(12f, DrawingConverter.ParseFont("Sans$big").Size);
		Assert.Null(DrawingConverter.ParseColorList(null));
		// Null gives null, but unreadable text gives an empty list.
		Assert.Empty(DrawingConverter.ParseColorList("x"));
	}

	[Fact]
	public void FormatPathDataWritesLinesCurvesAndClosings()
	{
		// The first three points form a closed line figure (types 0, 1, 129). The last four form a
		// Bezier figure whose final point has type 131, which is 3 with the close flag.
		GraphicsPath path = new GraphicsPath(
			new[] { new PointF(0, 0), new PointF(10, 0), new PointF(10, 10), new PointF(20, 20), new PointF(21, 21), new PointF(22, 22), new PointF(23, 23) },
			new byte[] { 0, 1, 129, 0, 3, 3, 131 });
		string m = S(-123674972), l = S(-123674986), c = S(-123674979), x = S(-123675533), p = S(-123675541);
		// Closing a line figure writes an explicit line back to its start (0,0). Closing the curve
		// figure writes a cubic from (23,23) back to (20,20), using those two points as control
		// points, so it draws as a straight line.
		string[] expected = {
			S(-123675066), S(-123674966),
			m + 0 + x + 0, l + 10 + x + 0, l + 10 + x + 10, l + 0 + x + 0,
			m + 20 + x + 20, c + 21 + x + 21 + p + 22 + x + 22 + p + 23 + x + 23, c + 23 + x + 23 + p + 23 + x + 23 + p + 20 + x + 20,
			S(-123674993), "" };
		// The trailing "" comes from the newline after the last line.
		Assert.Equal(expected, DrawingConverter.FormatPathData(path).Split(new[] { Environment.NewLine }, StringSplitOptions.None));
		Assert.Equal(string.Empty, DrawingConverter.FormatPathData(null));
	}
}
