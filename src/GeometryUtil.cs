using System.Drawing;

/// <summary>
/// Rectangle helpers.
/// </summary>
public static class GeometryUtil
{
	public static PointF GetCenter2D(RectangleF rect)
	{
		return new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height / 2f);
	}

	/// <summary>
	/// Grows the rectangle to hold the point; an empty rectangle becomes the point.
	/// </summary>
	public static RectangleF AddPointToRect(RectangleF rect, PointF point)
	{
		if (rect == RectangleF.Empty) return new RectangleF(point, SizeF.Empty);
		return RectangleF.FromLTRB(System.Math.Min(rect.Left, point.X), System.Math.Min(rect.Top, point.Y),
			System.Math.Max(rect.Right, point.X), System.Math.Max(rect.Bottom, point.Y));
	}
}
