/*
 * Converts System.Drawing values (colors, pens, brushes, fonts, matrices, rectangles, points,
 * graphics paths and byte arrays) to and from delimited text, and fills string-table templates
 * with pen, brush, color and path data. Parse and Format methods pair up by field position: for
 * example, ParsePen reads thirteen '!'-separated fields by index and hands the transform field to
 * ParseMatrix, while FormatPen writes the same fields in the same order. Most parsers catch their
 * own failures and fall back to null, an empty value or a default object instead of throwing, so
 * callers must check results. The image helpers share a lazily filled static cache of encoders
 * keyed by lowercased MIME type, which SaveImage reaches through FindEncoder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Media;
using System.Text;
using System.Web;

/// <summary>
/// All members are static. The only state is the encoder cache, which stays null until
/// GetEncodersByMimeType first runs and is then shared by FindEncoder and SaveImage.
/// </summary>
internal sealed class DrawingConverter
{
    /// <summary>
    /// Hold all ImageCodecInfo
    /// </summary>
    private static Dictionary<string, System.Drawing.Imaging.ImageCodecInfo> m_StandardImageEncoders = null;
    /// <summary>
    /// Parse(string serialize) to int
    /// </summary>
    /// <param name="Text">string text</param>
    /// <returns>int value</returns>
    internal static int ParseInt(string Text)
    {
        // The result is 0 both for "0" and for any text that fails to parse, such as "12a" or an
        // empty string, so callers cannot tell the two apart. Text must be non-null, because Trim
        // is called on it before parsing; " 42 " yields 42.
        int iParseValue = 0;
        int iTest = 0;

        if (int.TryParse(Text.Trim(), out iTest))
        {
            iParseValue = iTest; // success
        }

        return iParseValue;
    }
    /// <summary>
    /// Remove all line breaks and tabs
    /// </summary>
    /// <param name="Text">string text</param>
    /// <returns>text without line breaks and tabs</returns>
    internal static string StripLineBreaksAndTabs(string Text)
    {
        // Only the two-character CR LF sequence is removed, so a lone CR or a lone LF stays in the
        // text. Tabs (char 9) are removed wherever they occur.
        Text = Text.Replace(Convert.ToChar(13).ToString() + Convert.ToChar(10).ToString(), string.Empty);
        Text = Text.Replace(Convert.ToChar(9).ToString(), string.Empty);

        return Text;
    }
    /// <summary>
    ///	Parse(string serialize) to Color
    /// </summary>
    /// <param name="ColorARGB">string color</param>
    /// <returns>Color object</returns>
    internal static System.Drawing.Color ParseArgbColor(string ColorARGB)
    {
        // Transparent is returned for null, empty or unparsable input, so a failed parse looks the
        // same as a stored transparent color.
        System.Drawing.Color cParseColor = System.Drawing.Color.Transparent;

        if (string.IsNullOrEmpty(ColorARGB) == false)
        {
            try
            {
                // The text is one signed 32-bit ARGB value, as FormatColorArgb writes it:
                // "-16777216" is 0xFF000000, opaque black, and "-65536" is opaque red. int.Parse
                // follows the current culture, and the empty catch swallows bad text or overflow.
                cParseColor = System.Drawing.Color.FromArgb(int.Parse(ColorARGB));
            }
            catch { }
        }

        return cParseColor;
    }
    /// <summary>
    /// Parse((string serialize) to Color[])
    /// </summary>
    /// <param name="ColorList">string color list</param>
    /// <returns>Color[] object</returns>
    internal static List<System.Drawing.Color> ParseColorList(string ColorList)
    {
        // The result is null for null or empty input; otherwise it is a list, which may be empty
        // when no element parses.
        List<System.Drawing.Color> cParseColorList = null;

        try
        {
            if (string.IsNullOrEmpty(ColorList) == false)
            {
                cParseColorList = new List<System.Drawing.Color>();

                // Split breaks the text at every character of the string-table separator, so a
                // separator of several characters splits on each of those characters separately.
                string[] sColors = ColorList.Split(StringTable.GetString(-123675533).ToCharArray());
                foreach (string s in sColors)
                {
                    // An element that fails int.Parse is skipped with no placeholder, so the list
                    // can be shorter than the number of parts and later colors shift to lower
                    // indexes.
                    try
                    {
                        cParseColorList.Add(System.Drawing.Color.FromArgb(int.Parse(s)));
                    }
                    catch
                    {

                    }
                }
            }
        }
        catch (System.Exception ex)
        {
            // Only failures outside the per-element catch reach this point; the method then
            // reports null, the same as for empty input.
            cParseColorList = null;
        }

        return cParseColorList;
    }
    /// <summary>
    /// Parse a hex (#RRGGBB) or named color string to Color
    /// </summary>
    /// <param name="ColorString">string color</param>
    /// <returns>Color object</returns>
    internal static System.Drawing.Color ParseColor(string ColorString)
    {
        // Color.Empty is only a starting value; both branches below overwrite it.
        System.Drawing.Color cParseColor = System.Drawing.Color.Empty;

        // ColorString must be non-null because Trim is called on it directly. Every occurrence of
        // the string-table text is removed before the format test.
        string sColor = ColorString.Trim().Replace(StringTable.GetString(-123675541), string.Empty);

        // test hex
        if (sColor.Length == 7 && sColor[0] == '#')
        {
            // The channels start at 0, so a pair that fails hex conversion leaves that channel and
            // every later one at 0. For example, "#12ZZ34" sets R to 0x12 = 18, then G throws, so
            // G and B both stay 0.
            byte cR = 0;
            byte cG = 0;
            byte cB = 0;
            try
            {
                cR = System.Convert.ToByte(sColor.Substring(1, 2), 16);
                cG = System.Convert.ToByte(sColor.Substring(3, 2), 16);
                cB = System.Convert.ToByte(sColor.Substring(5, 2), 16);
            }
            catch { }
            // FromArgb with three components sets alpha to 255, so hex input always yields an
            // opaque color: "#FF8000" gives A=255, R=255, G=128, B=0.
            cParseColor = System.Drawing.Color.FromArgb(cR, cG, cB);
        }
        else
        {
            // Anything that is not exactly '#' plus six characters goes to FromName, including
            // "#FFF" and "#FF800000". FromName does not throw on an unknown name; it returns a
            // color whose IsKnownColor is false.
            cParseColor = System.Drawing.Color.FromName(sColor);
        }

        return cParseColor;
    }
    /// <summary>
    /// Parse a string to Pen
    /// </summary>
    /// <param name="PenString">string serialize of design</param>
    /// <returns>Pen</returns>
    internal static System.Drawing.Pen ParsePen(string PenString)
    {
        // The pen is built field by field. On any failure the catch disposes the partly built pen
        // and returns null, so null means the whole string was rejected.
        System.Drawing.Pen pen = null;

        try
        {
            if (string.IsNullOrEmpty(PenString) == false)
            {
                // Field layout by index: 0 ARGB color, 1 width, 2 start cap, 3 end cap, 4 dash
                // style, 5 dash pattern, 6 compound array, 7 dash cap, 8 dash offset, 9 alignment,
                // 10 line join, 11 miter limit, 12 transform. Fewer than 13 fields throws
                // IndexOutOfRangeException into the catch, and extra fields are ignored. For
                // example, "-16777216!2!0!0!0!!!0!0!0!0!10!" is a black, 2-wide, solid pen with
                // flat caps and an identity transform.
                string[] sArray = PenString.Split(new char[1] { '!' }, System.StringSplitOptions.None);
                System.Drawing.Color cColor = System.Drawing.Color.FromArgb(int.Parse(sArray[0]));
                // float.Parse follows the current culture, so a width written as "1.5" reads back
                // as 1.5 only where the decimal separator is a period.
                pen = new System.Drawing.Pen(cColor, float.Parse(sArray[1]));
                pen.StartCap = (LineCap)int.Parse(sArray[2]);
                pen.EndCap = (LineCap)int.Parse(sArray[3]);
                int iDashStyle = int.Parse(sArray[4]);
                // DashStyle.Custom has the value 5. Field 5 is read only in that case; for any
                // other style its content is ignored and may be empty.
                pen.DashStyle = (DashStyle)iDashStyle;

                if (iDashStyle == (int)DashStyle.Custom)
                {
                    string[] sPattern = sArray[5].Split(new char[1] { ',' }, System.StringSplitOptions.None);
                    float[] fPattern = new float[sPattern.Length];

                    int iLoop = 0;
                    foreach (string sValue in sPattern)
                    {
                        fPattern[iLoop++] = float.Parse(sValue);
                    }

                    pen.DashPattern = fPattern;
                }

                // An empty field 6 leaves the pen's default compound array. Otherwise each
                // comma-separated value becomes one entry; for example, "0,0.4,0.6,1" draws two
                // parallel strokes, covering 0 to 0.4 and 0.6 to 1 of the width.
                if (sArray[6].Length > 0)
                {
                    string[] sPattern = sArray[6].Split(new char[1] { ',' }, System.StringSplitOptions.None);
                    float[] fPattern = new float[sPattern.Length];

                    int iLoop = 0;
                    foreach (string sValue in sPattern)
                    {
                        fPattern[iLoop++] = float.Parse(sValue);
                    }

                    pen.CompoundArray = fPattern;
                }

                // Enum fields are stored as their integer values, matching the (int) casts in
                // FormatPen.
                pen.DashCap = (DashCap)int.Parse(sArray[7]);
                pen.DashOffset = float.Parse(sArray[8]);
                pen.Alignment = (PenAlignment)int.Parse(sArray[9]);
                pen.LineJoin = (LineJoin)int.Parse(sArray[10]);
                pen.MiterLimit = float.Parse(sArray[11]);
                // ParseMatrix never throws and returns identity for an empty or malformed field,
                // so a bad transform does not reject the pen. The using disposes the matrix built
                // here once it has been assigned.
                using (System.Drawing.Drawing2D.Matrix transform = ParseMatrix(sArray[12])) pen.Transform = transform;
            }
        }
        catch (Exception)
        {
            if (pen != null) pen.Dispose();
            pen = null;
        }

        return pen;
    }
    /// <summary>
    /// Parse a string to GraphicsPath
    /// </summary>
    /// <param name="PathString">string serialize</param>
    /// <returns>GraphicsPath object</returns>
    internal static System.Drawing.Drawing2D.GraphicsPath ParseGraphicsPath(string PathString)
    {
        // Both catches map any failure to null, so null means either no input or an unreadable
        // path.
        System.Drawing.Drawing2D.GraphicsPath gp = null;

        try
        {
            if (string.IsNullOrEmpty(PathString) == false)
            {
                try
                {
                    // Each '!'-separated entry is "x,y,type": one point and its path-type byte.
                    // Both arrays therefore get exactly one slot per entry.
                    string[] sPairs = PathString.Split(new char[1] { '!' }, System.StringSplitOptions.None);


                    byte[] bTypes = new byte[sPairs.Length];
                    PointF[] pPoints = new PointF[sPairs.Length];

                    int iLoop = 0;
                    foreach (string sPair in sPairs)
                    {
                        string[] sValues = sPair.Split(new char[1] { ',' }, System.StringSplitOptions.None);
                        pPoints[iLoop] = new PointF(float.Parse(sValues[0]), float.Parse(sValues[1]));
                        // The type bytes are GDI+ path point types: 0 start, 1 line, 3 Bezier,
                        // with 0x80 marking the point that closes a subpath. For example,
                        // "0,0,0!10,0,1!10,10,129" is a start point, a line, and a line with 129 =
                        // 1 + 128 that closes the subpath. byte.Parse throws on values above 255.
                        bTypes[iLoop++] = byte.Parse(sValues[2]);
                    }

                    // Points and types go to the constructor as parallel arrays of equal length.
                    gp = new System.Drawing.Drawing2D.GraphicsPath(pPoints, bTypes);
                }
                catch (System.Exception ex)
                {
                    gp = null;
                }
            }

        }
        catch (System.Exception ex)
        {
            gp = null;
        }

        return gp;
    }
    /// <summary>
    /// Parse a string to Matrix
    /// </summary>
    /// <param name="MatrixString">string serialize</param>
    /// <returns>Matrix object</returns>
    internal static System.Drawing.Drawing2D.Matrix ParseMatrix(string MatrixString)
    {
        // The caller always receives a new Matrix and must dispose it. It starts as identity and
        // is replaced only when parsing fully succeeds.
        System.Drawing.Drawing2D.Matrix mr = new System.Drawing.Drawing2D.Matrix();

        try
        {
            if (string.IsNullOrEmpty(MatrixString) == false)
            {
                // Exactly six comma-separated floats are expected, in the order m11, m12, m21,
                // m22, dx, dy: "1,0,0,1,5,10" is a translation by (5,10). Four or seven values
                // leave the identity matrix.
                string[] sValues = MatrixString.Split(new char[1] { ',' }, System.StringSplitOptions.None);
                float[] fValues = new float[sValues.Length];

                int iLoop = 0;
                foreach (string sValue in sValues)
                {
                    // NumberStyles.Float allows exponents such as "1E-05" but not thousands
                    // separators; the current culture still decides the decimal separator.
                    fValues[iLoop++] = float.Parse(sValue, System.Globalization.NumberStyles.Float);
                }

                if (fValues.Length == 6)
                {
                    // The identity matrix is disposed before it is replaced, so the discarded GDI+
                    // object is released.
                    mr.Dispose();
                    mr = new System.Drawing.Drawing2D.Matrix(fValues[0], fValues[1], fValues[2], fValues[3], fValues[4], fValues[5]);
                }
            }
        }
        catch (System.Exception ex)
        {
            // On any parse failure the current matrix is disposed and a fresh identity matrix is
            // returned instead of throwing.
            mr.Dispose();
            mr = new System.Drawing.Drawing2D.Matrix();
        }

        return mr;
    }
    /// <summary>
    /// Parse a string to RectangleF
    /// </summary>
    /// <param name="RectangleString">string serialize</param>
    /// <returns>RectangleF object</returns>
    internal static System.Drawing.RectangleF ParseRectangleF(string RectangleString)
    {
        // The result is an all-zero rectangle for empty input, a wrong value count or a parse
        // failure, so a real zero rectangle cannot be told apart from an error.
        System.Drawing.RectangleF fRect = new System.Drawing.RectangleF();

        try
        {
            if (string.IsNullOrEmpty(RectangleString) == false)
            {
                string[] sValues = RectangleString.Split(new char[1] { ',' }, System.StringSplitOptions.None);
                float[] fValues = new float[sValues.Length];

                int iLoop = 0;
                foreach (string sValue in sValues)
                {
                    fValues[iLoop++] = float.Parse(sValue, System.Globalization.NumberStyles.Float);
                }

                // Exactly four values are required, in X, Y, Width, Height order as
                // FormatRectangleF writes them: "10,20,30,40" is a 30 by 40 box at (10,20).
                if (fValues.Length == 4)
                {
                    fRect = new System.Drawing.RectangleF(fValues[0], fValues[1], fValues[2], fValues[3]);
                }
            }
        }
        catch (System.Exception ex)
        {
            fRect = new System.Drawing.RectangleF();
        }

        return fRect;
    }
    /// <summary>
    /// Parse a string to PointF
    /// </summary>
    /// <param name="PointString">string serialize</param>
    /// <returns>PointF object</returns>
    internal static System.Drawing.PointF ParsePointF(string PointString)
    {
        // The result is (0,0) for empty input, a parse failure or any count other than two. In a
        // culture with a period decimal separator, "3.5,-2" gives X=3.5 and Y=-2.
        System.Drawing.PointF fPoint = new System.Drawing.PointF();

        try
        {
            if (string.IsNullOrEmpty(PointString) == false)
            {
                string[] sValues = PointString.Split(new char[1] { ',' }, System.StringSplitOptions.None);
                float[] fValues = new float[sValues.Length];

                int iLoop = 0;
                foreach (string sValue in sValues)
                {
                    fValues[iLoop++] = float.Parse(sValue, System.Globalization.NumberStyles.Float);
                }

                if (fValues.Length == 2)
                {
                    fPoint = new System.Drawing.PointF(fValues[0], fValues[1]);
                }
            }
        }
        catch (System.Exception ex)
        {
            fPoint = new System.Drawing.PointF();
        }

        return fPoint;
    }
    /// <summary>
    /// Parse a string to SolidBrush
    /// </summary>
    /// <param name="BrushString">string serialize</param>
    /// <returns>SolidBrush object</returns>
    internal static System.Drawing.Brush ParseSolidBrush(string BrushString)
    {
        // Null is returned only for null or empty input; otherwise the caller owns the new brush
        // and must dispose it.
        System.Drawing.Brush sfBrush = null;

        try
        {
            if (string.IsNullOrEmpty(BrushString) == false)
            {
                int iColor = 0;

                // TryParse leaves iColor at 0 when the text is not a number, so unreadable input
                // yields FromArgb(0), a brush with alpha 0, rather than null.
                int.TryParse(BrushString, out iColor);
                sfBrush = new SolidBrush(System.Drawing.Color.FromArgb(iColor));
            }
        }
        catch (System.Exception ex)
        {
            sfBrush = null;
        }

        return sfBrush;
    }
    /// <summary>
    /// Parse a string to byte[]
    /// </summary>
    /// <param name="ByteArrayString">string serialize</param>
    /// <returns>byte[] object</returns>
    internal static byte[] ParseBase64Bytes(string ByteArrayString)
    {
        // Null or empty input, and text that is not valid Base64 (FormatException), all give null.
        byte[] bArray = null;

        try
        {
            if (string.IsNullOrEmpty(ByteArrayString) == false)
            {
                bArray = System.Convert.FromBase64String(ByteArrayString);
            }
        }
        catch (System.Exception ex)
        {
            bArray = null;
        }

        return bArray;
    }
    /// <summary>
    /// Parse a string to Font
    /// </summary>
    /// <param name="FontString">font parameters</param>
    /// <returns>Font object</returns>
    internal static System.Drawing.Font ParseFont(string FontString)
    {
        // The fallback font uses a family name from the string table at size 12. It is returned
        // whenever the input is empty or fails to parse.
        System.Drawing.Font fF = new System.Drawing.Font(StringTable.GetString(-123679238), 12);

        try
        {
            if (string.IsNullOrEmpty(FontString) == false)
            {
                try
                {
                    // Field 0 is the family name and field 1 the size; any further fields are
                    // ignored. Font(string, float) measures the size in points, which matches
                    // FormatFont writing SizeInPoints.
                    string[] strArr = FontString.Split(new char[1] { '$' }, System.StringSplitOptions.None);
                    System.Drawing.Font parsed = new System.Drawing.Font(strArr[0], float.Parse(strArr[1]));
                    // The default font is disposed only after the new one exists, so a failure in
                    // float.Parse or in the constructor leaves the default intact to be returned.
                    fF.Dispose();
                    fF = parsed;
                }
                catch (System.Exception ex) { }
            }

        }
        catch (System.Exception ex)
        {
            fF = new System.Drawing.Font(StringTable.GetString(-123679238), 12);
        }

        return fF;
    }
    /// <summary>
    /// Rebuild a Pen to string
    /// </summary>
    /// <param name="Pen">Pen object</param>
    /// <returns>pen string serialize</returns>
    internal static string FormatPen(System.Drawing.Pen Pen)
    {
        // A null pen serializes to an empty string, which ParsePen turns back into null.
        string serialize = string.Empty;

        if (Pen != null)
        {
            // Fields are written in the order ParsePen reads them, each followed by the
            // string-table separator. Numbers go through implicit ToString, so they follow the
            // current culture.
            serialize += Pen.Color.ToArgb() + StringTable.GetString(-123675549);
            serialize += Pen.Width + StringTable.GetString(-123675549);
            serialize += (int)Pen.StartCap + StringTable.GetString(-123675549);
            serialize += (int)Pen.EndCap + StringTable.GetString(-123675549);
            int iStyle = (int)Pen.DashStyle;
            serialize += iStyle + StringTable.GetString(-123675549);
            // The dash pattern is written only for DashStyle.Custom, matching ParsePen, which
            // reads field 5 only in that case.
            if (iStyle == (int)DashStyle.Custom)
            {
                if (Pen.DashPattern.Length > 0)
                {
                    for (int iLoop = 0; iLoop < Pen.DashPattern.Length; iLoop++)
                    {
                        serialize += Pen.DashPattern[iLoop] + StringTable.GetString(-123675533);
                    }
                    // Trailing ',' characters are trimmed so that the last pattern value has
                    // nothing after it.
                    serialize = serialize.TrimEnd(new char[1] { ',' });
                }
            }
            // This separator is appended even when no pattern was written, which leaves field 5
            // empty and keeps every later field at its fixed position.
            serialize += StringTable.GetString(-123675549);
            if (Pen.CompoundArray.Length > 0)
            {
                for (int iLoop = 0; iLoop < Pen.CompoundArray.Length; iLoop++)
                {
                    serialize += Pen.CompoundArray[iLoop] + StringTable.GetString(-123675533);
                }
                serialize = serialize.TrimEnd(new char[1] { ',' });
            }
            // This separator closes the compound-array field whether or not it held values, which
            // keeps dash cap at field 7.
            serialize += StringTable.GetString(-123675549);
            serialize += (int)Pen.DashCap + StringTable.GetString(-123675549);
            serialize += Pen.DashOffset + StringTable.GetString(-123675549);
            serialize += (int)Pen.Alignment + StringTable.GetString(-123675549);
            serialize += (int)Pen.LineJoin + StringTable.GetString(-123675549);
            serialize += Pen.MiterLimit + StringTable.GetString(-123675549);
            // The matrix read from Pen.Transform is disposed after FormatMatrix has used it. A
            // separator also follows the matrix, so the output ends with the separator.
            using (System.Drawing.Drawing2D.Matrix transform = Pen.Transform) serialize += FormatMatrix(transform) + StringTable.GetString(-123675549);
        }

        return serialize;
    }
    /// <summary>
    /// Rebuild a GraphicsPath to string
    /// </summary>
    /// <param name="GraphicsPath">GraphicsPath object</param>
    /// <returns>GraphicsPath string serialize</returns>
    internal static string FormatGraphicsPath(System.Drawing.Drawing2D.GraphicsPath GraphicsPath)
    {
        // A null path gives an empty string, which ParseGraphicsPath turns into null.
        System.Text.StringBuilder sb = new StringBuilder();

        if (GraphicsPath != null)
        {
            System.Drawing.Drawing2D.PathData pData = GraphicsPath.PathData;
            for (int iLoop = 0; iLoop < pData.Points.Length; iLoop++)
            {
                // Each entry comes from a string-table format filled with the point's X, its Y and
                // its type byte widened to int, so close and marker flags in the type are kept.
                sb.Append(string.Format(StringTable.GetString(-123675557), pData.Points[iLoop].X, pData.Points[iLoop].Y, (int)pData.Types[iLoop]));
            }
        }

        string value = sb.ToString();
        // Only trailing '!' characters are removed, so the last entry has no separator after it.
        value = value.TrimEnd(new char[1] { '!' });

        return value;
    }
    /// <summary>
    /// Rebuild a Matrix to string
    /// </summary>
    /// <param name="Matrix">Matrix object</param>
    /// <returns>Matrix string serialize</returns>
    internal static string FormatMatrix(System.Drawing.Drawing2D.Matrix Matrix)
    {
        // A null matrix gives an empty string, which ParseMatrix reads back as identity.
        string serialize = string.Empty;

        if (Matrix != null)
        {
            // Elements holds the six values in m11, m12, m21, m22, dx, dy order, the order
            // ParseMatrix passes to the constructor. A translation by (5,10) is written as 1, 0,
            // 0, 1, 5, 10.
            for (int iV = 0; iV < 6; iV++)
            {
                serialize += Matrix.Elements[iV] + StringTable.GetString(-123675533);
            }
            serialize = serialize.TrimEnd(new char[1] { ',' });
        }

        return serialize;
    }
    /// <summary>
    /// Rebuild a Color to string
    /// </summary>
    /// <param name="Color">Color object</param>
    /// <returns>Color string serialize</returns>
    internal static string FormatColorArgb(System.Drawing.Color Color)
    {
        // ToArgb packs alpha, red, green and blue into one signed int, so opaque red becomes
        // "-65536". ParseArgbColor reverses this.
        return Color.ToArgb().ToString();
    }
    /// <summary>
    /// Rebuild a Color to string
    /// </summary>
    /// <param name="Color">Color object</param>
    /// <returns>Color HTML serialize</returns>
    internal static string ColorToName(System.Drawing.Color Color)
    {
        string HTMLValue;

        // if NamedColor then return name else hex string
        if (Color.IsNamedColor)
        {
            // Named colors, meaning known colors and those made by FromName, come back as their
            // name. A color made by FromArgb is not named even when its value equals a known
            // color, so it takes the hex branch.
            return Color.Name;
        }
        else
        {
            // ToArgb gives 0xAARRGGBB. On a little-endian machine GetBytes puts blue at index 0,
            // green at 1, red at 2 and alpha at 3, so reading indexes 2, 1, 0 gives red, green,
            // blue.
            byte[] bytes = System.BitConverter.GetBytes(Color.ToArgb());

            HTMLValue = StringTable.GetString(-123675570);

            // Each BitConverter.ToString call yields two uppercase hex digits, so (A=255, R=18,
            // G=52, B=86) becomes the prefix followed by "123456". Alpha is dropped.
            HTMLValue += System.BitConverter.ToString(bytes, 2, 1);
            HTMLValue += System.BitConverter.ToString(bytes, 1, 1);
            HTMLValue += System.BitConverter.ToString(bytes, 0, 1);

            return HTMLValue;
        }
    }
    /// <summary>
    /// Rebuild a Brush to string
    /// </summary>
    /// <param name="Brush">SolidBrush object</param>
    /// <returns>Brush string serialize</returns>
    internal static string FormatBrushArgb(System.Drawing.Brush Brush)
    {
        int aColorValue;
        // Anything other than a SolidBrush is written as Color.Empty's ARGB value, 0; this
        // includes null, because 'is' is false for null. ParseSolidBrush reads 0 as a fully
        // transparent brush.
        if (!(Brush is SolidBrush))
        {
            aColorValue = System.Drawing.Color.Empty.ToArgb();
        }
        else
            aColorValue = ((SolidBrush)Brush).Color.ToArgb();

        return aColorValue.ToString();
    }
    /// <summary>
    /// Rebuild List Color to string
    /// </summary>
    /// <param name="ColorList">Color object List</param>
    /// <returns>Color[] string serialize</returns>
    internal static string FormatColorList(List<System.Drawing.Color> ColorList)
    {
        string serialize = string.Empty;

        // A null list gives an empty string, which ParseColorList maps back to null.
        if (ColorList != null)
        {
            foreach (System.Drawing.Color c in ColorList)
            {
                serialize += c.ToArgb() + StringTable.GetString(-123675533);
            }
        }

        // Every character of the separator is trimmed from the end, which removes the separator
        // left after the last color.
        return serialize.TrimEnd(StringTable.GetString(-123675533).ToCharArray());
    }
    /// <summary>
    /// Rebuild a RectangleF to string
    /// </summary>
    /// <param name="Rect">RectangleF object</param>
    /// <returns>Rectangle string serialize</returns>
    internal static string FormatRectangleF(System.Drawing.RectangleF Rect)
    {
        // The values are joined with the string-table separator in X, Y, Width, Height order, the
        // order ParseRectangleF expects. Float formatting follows the current culture.
        return Rect.X + StringTable.GetString(-123675533) + Rect.Y + StringTable.GetString(-123675533) + Rect.Width + StringTable.GetString(-123675533) + Rect.Height;
    }
    /// <summary>
    ///  Rebuild a PointF to string
    /// </summary>
    /// <param name="Point">PointF object</param>
    /// <returns>PointF string serialize</returns>
    internal static string FormatPointF(System.Drawing.PointF Point)
    {
        // X comes first, then Y, the order ParsePointF expects.
        return Point.X + StringTable.GetString(-123675533) + Point.Y;
    }
    /// <summary>
    /// Rebuild a byte[] to string
    /// </summary>
    /// <param name="Bytes">byte[] object</param>
    /// <returns>Base64 string serialize</returns>
    internal static string FormatBase64(byte[] Bytes)
    {
        string value = string.Empty;

        // Null and zero-length arrays both give an empty string, which ParseBase64Bytes returns as
        // null, so an empty array does not come back as empty.
        if (Bytes != null)
        {
            if (Bytes.Length > 0)
            {
                value = System.Convert.ToBase64String(Bytes);
            }
        }

        return value;
    }
    /// <summary>
    /// Rebuild a Font to string
    /// </summary>
    /// <param name="Font">Font object</param>
    /// <returns>string serialize</returns>
    internal static string FormatFont(System.Drawing.Font Font)
    {
        string serialize = string.Empty;

        if (Font != null)
        {
            // Only the family name and SizeInPoints are written, joined by a string-table
            // separator. Style such as bold or italic is not kept, so ParseFont rebuilds a
            // regular-style font.
            serialize = Font.FontFamily.Name + StringTable.GetString(-123675578) + Font.SizeInPoints;
        }

        return serialize;
    }

    internal static string BuildHeader()
    {
        System.Text.StringBuilder sb = new StringBuilder();

        // Seven fixed string-table lines, each ended by AppendLine's newline, make up the header.
        // BuildFooter returns a single separate string.
        sb.AppendLine(StringTable.GetString(-123675458));
        sb.AppendLine(StringTable.GetString(-123675397));
        sb.AppendLine(StringTable.GetString(-123674873));
        sb.AppendLine(StringTable.GetString(-123674766));
        sb.AppendLine(StringTable.GetString(-123674803));
        sb.AppendLine(StringTable.GetString(-123674701));
        sb.AppendLine(StringTable.GetString(-123674708));

        return sb.ToString();
    }

    internal static string BuildFooter()
    {
        return StringTable.GetString(-123674655);
    }
    /// <summary>
    /// serialize a pen
    /// </summary>
    /// <param name="Pen">Pen</param>
    /// <returns>xml</returns>
    internal static string FormatPenStyle(System.Drawing.Pen Pen)
    {
        // The placeholders in the string-table template are replaced textually. Replace
        // substitutes every occurrence, so a placeholder may appear more than once. Pen must be
        // non-null.
        string xml = StringTable.GetString(-123674669);

        // The color goes in through ColorToName, which gives either a name or a prefixed six-digit
        // hex value without alpha.
        xml = xml.Replace(StringTable.GetString(-123675109), ColorToName(Pen.Color));
        // Width uses the invariant culture, so 1.5 is always written with a period whatever the
        // machine's culture is.
        xml = xml.Replace(StringTable.GetString(-123675114), Pen.Width.ToString(CultureInfo.InvariantCulture));

        return xml;
    }
    /// <summary>
    /// serialize a solid brush
    /// </summary>
    /// <param name="SolidBrush">SolidBrush</param>
    /// <returns>xml</returns>
    internal static string FormatBrushStyle(SolidBrush SolidBrush)
    {
        // SolidBrush must be non-null because its Color is read directly. It uses the same
        // template and placeholders as FormatColorStyle.
        string xml = StringTable.GetString(-123675135);

        xml = xml.Replace(StringTable.GetString(-123675109), ColorToName(SolidBrush.Color));
        // Alpha is scaled to the range 0 to 1 by dividing A by 255 as a float: A=255 gives 1,
        // A=128 about 0.502, and A=0 gives 0. The string-table format decides how many digits are
        // written.
        string alpha = string.Format(CultureInfo.InvariantCulture, StringTable.GetString(-123675043), SolidBrush.Color.A / (float)255);
        xml = xml.Replace(StringTable.GetString(-123675061), alpha);

        return xml;
    }
    /// <summary>
    /// serialize a color
    /// </summary>
    /// <param name="Color">Color</param>
    /// <returns>xml</returns>
    internal static string FormatColorStyle(System.Drawing.Color Color)
    {
        // This fills the same template as FormatBrushStyle, but from a plain color instead of a
        // brush.
        string xml = StringTable.GetString(-123675135);

        xml = xml.Replace(StringTable.GetString(-123675109), ColorToName(Color));
        string alpha = string.Format(StringTable.GetString(-123675043), Color.A / (float)255);
        xml = xml.Replace(StringTable.GetString(-123675061), alpha);

        return xml;
    }
    /// <summary>
    /// Serialize a GraphicsPath
    /// </summary>
    /// <param name="GPath">GraphicsPath</param>
    /// <returns>SVG path string</returns>
    internal static string FormatPathData(System.Drawing.Drawing2D.GraphicsPath GPath)
    {
        // firstPoint remembers the start of the current subpath so that closing commands can
        // return to it.
        System.Text.StringBuilder sb = new StringBuilder();
        System.Drawing.PointF firstPoint = System.Drawing.PointF.Empty;

        if (GPath != null)
        {
            // Two fixed string-table lines open the output and one closes it after the loop. A
            // null path produces an empty string with none of them.
            sb.AppendLine(StringTable.GetString(-123675066));
            sb.AppendLine(StringTable.GetString(-123674966));
            System.Drawing.Drawing2D.PathData pData = GPath.PathData;
            for (int i = 0; i < pData.Points.Length; i++)
            {
                // Type 0 marks a start point: it emits a move command and resets firstPoint. A
                // start point is neither a Bezier nor a line point, so it emits nothing else.
                if (pData.Types[i] == 0) // new subPath
                {
                    sb.AppendLine(StringTable.GetString(-123674972) + pData.Points[i].X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + pData.Points[i].Y.ToString(CultureInfo.InvariantCulture));
                    firstPoint = pData.Points[i];
                }

                // Bezier points come in triples of type 3 (control, control, end), so points i,
                // i+1 and i+2 form one curve command. The path must supply all three, or the
                // indexing runs past the end and throws.
                if ((pData.Types[i] & 3) == 3) // Bezier
                {
                    sb.AppendLine(StringTable.GetString(-123674979) + pData.Points[i].X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + pData.Points[i].Y.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675541) + pData.Points[i + 1].X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + pData.Points[i + 1].Y.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675541) + pData.Points[i + 2].X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + pData.Points[i + 2].Y.ToString(CultureInfo.InvariantCulture));
                    // When the curve's end point carries the close flag 0x80, an extra curve runs
                    // back to firstPoint with both of its control points placed on that end point.
                    if ((pData.Types[i + 2] & 128) == 128) // last closed subpath
                    {
                        sb.AppendLine(StringTable.GetString(-123674979) + pData.Points[i + 2].X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + pData.Points[i + 2].Y.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675541) + pData.Points[i + 2].X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + pData.Points[i + 2].Y.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675541) + firstPoint.X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + firstPoint.Y.ToString(CultureInfo.InvariantCulture));
                    }
                    // A close flag on the first point of the triple also appends a line back to
                    // firstPoint.
                    if ((pData.Types[i] & 128) == 128) // close this
                    {
                        sb.AppendLine(StringTable.GetString(-123674986) + firstPoint.X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + firstPoint.Y.ToString(CultureInfo.InvariantCulture));
                    }
                    // This skips the other two points of the triple, and the loop's increment then
                    // moves past the curve's end. IsLinePoint below sees the end point's type,
                    // which is not a line type, so no extra line is written.
                    i += 2;
                }

                // Line points emit a line command whatever flags they carry. One that also has the
                // close flag adds a line back to firstPoint: type 129 draws to its own point and
                // then to the subpath start.
                if (IsLinePoint(pData.Types[i]))
                {
                    sb.AppendLine(StringTable.GetString(-123674986) + pData.Points[i].X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + pData.Points[i].Y.ToString(CultureInfo.InvariantCulture));
                    if ((pData.Types[i] & 128) == 128) // close this
                    {
                        sb.AppendLine(StringTable.GetString(-123674986) + firstPoint.X.ToString(CultureInfo.InvariantCulture) + StringTable.GetString(-123675533) + firstPoint.Y.ToString(CultureInfo.InvariantCulture));
                    }
                }
            }
            sb.AppendLine(StringTable.GetString(-123674993));
        }

        return sb.ToString();
    }
    /// <summary>
    /// Check if point of contour is a line point
    /// </summary>
    /// <param name="b">path point type</param>
    /// <returns>true if the point is a line point</returns>
    private static bool IsLinePoint(byte b)
    {
        // The flag values 128 (close), 32 (marker) and 16 (dash mode) are stripped by subtraction,
        // then 7 is subtracted if the value is still above 7, and the test checks for base type 1.
        // Traces: 1 gives true; 129 becomes 1, true; 161 becomes 33, then 1, true; 3 and 131 end
        // at 3, false; 0 is false; 128 is not above 128, so it runs 128, 96, 80, 73 and is false.
        bool isLine = false;
        int value = b;
        if (value > 128)
            value -= 128;
        if (value > 32)
            value -= 32;
        if (value > 16)
            value -= 16;
        if (value > 7)
            value -= 7;
        if (value == 1)
            isLine = true;
        return isLine;
    }
    /// <summary>
    /// Return a dictionary of image encoders
    /// </summary>
    /// <returns>dictionary of encoders</returns>
    public static Dictionary<string, ImageCodecInfo> GetEncodersByMimeType()
    {
        // The shared cache is created lazily and filled only while it is empty, so later calls
        // return the same dictionary instance.
        if (m_StandardImageEncoders == null)
            m_StandardImageEncoders = new Dictionary<string, ImageCodecInfo>();
        if (m_StandardImageEncoders.Count == 0)
        {
            ImageCodecInfo[] ArrayImageEncoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo ici in ArrayImageEncoders)
                m_StandardImageEncoders.Add(ici.MimeType.ToLower(), ici);
        }
        return m_StandardImageEncoders;
    }
    /// <summary>
    /// Resize a System.Drawing.Image using high quality bicubic interpolation
    /// </summary>
    /// <param name="image"></param>
    /// <param name="width"></param>
    /// <param name="height"></param>
    /// <returns></returns>
    public static Bitmap ResizeImage(Image image, int width, int height)
    {
        // The output is always exactly width by height, stretched without keeping the source's
        // aspect ratio: a 400x200 image resized to 100x100 shrinks by a quarter horizontally but
        // only by half vertically. Bitmap requires positive dimensions, and the caller owns the
        // result.
        Bitmap resizedbitmap = new Bitmap(width, height);
        // The quality settings are set before DrawImage so that they apply to it, and the Graphics
        // is disposed right after drawing.
        using (Graphics g = Graphics.FromImage(resizedbitmap))
        {
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBicubic;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.DrawImage(image, 0, 0, resizedbitmap.Width, resizedbitmap.Height);
        }

        return resizedbitmap;
    }
    /// <summary>
    /// Save a System.Drawing.Image with a given Quality Compression Ratio using the encoder of the given mime subtype
    /// </summary>
    /// <param name="filename"></param>
    /// <param name="image"></param>
    /// <param name="quality"></param>
    /// <param name="mimeTypeEncoder"></param>
    public static void SaveImage(string filename, Image image, int quality, string mimeTypeEncoder)
    {
        // Quality outside 0 to 100 inclusive is rejected before any encoder lookup; 0 and 100
        // themselves are accepted.
        if (quality < 0 || quality > 100)
        {
            string error = string.Format(StringTable.GetString(-123674884), quality);
            throw new ArgumentOutOfRangeException("quality", error);
        }

        // Quality becomes the only encoder parameter; the int is widened to long by the
        // EncoderParameter overload.
        EncoderParameter qualityParam = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
        // The lookup key is a string-table prefix plus the lowercased subtype, so callers pass
        // only the part that follows the prefix. FindEncoder returns null when no installed
        // encoder matches.
        ImageCodecInfo codec = FindEncoder(StringTable.GetString(-123674354) + mimeTypeEncoder.ToLowerInvariant());
        EncoderParameters encoderParams = new EncoderParameters(1);
        encoderParams.Param[0] = qualityParam;
        image.Save(filename, codec, encoderParams);
    }
    /// <summary>
    /// Gets a codec from memory
    /// </summary>
    /// <param name="mimeType"></param>
    /// <returns></returns>
    public static ImageCodecInfo FindEncoder(string mimeType)
    {
        // mimeType must be non-null. It is lowercased invariantly so that lookups ignore case
        // against the lowercased cache keys. A missing type gives null rather than an exception.
        string lookupKey = mimeType.ToLowerInvariant();
        ImageCodecInfo foundCodec = null;
        if (GetEncodersByMimeType().ContainsKey(lookupKey))
            foundCodec = (GetEncodersByMimeType())[lookupKey];
        return foundCodec;
    }
}
