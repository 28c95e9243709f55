using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>
/// Turns the opaque, dark pixels of an image into a path, in pixel coordinates.
/// </summary>
internal static class ImageOutliner
{
	// A pixel belongs to the shape when its alpha is at least this and its brightness below the
	// other, both on the 0..255 scale.
	private const int MinAlpha = 128;
	private const int MaxBrightness = 128;

	/// <summary>
	/// Each row is scanned for runs of shape pixels; a run repeated unchanged on the rows below is
	/// grown into one taller rectangle. The rectangles do not overlap, so the path fills the same
	/// area in either fill mode. An image with no shape pixels gives an empty path.
	/// </summary>
	public static GraphicsPath TraceOutline(Bitmap bitmap)
	{
		GraphicsPath path = new GraphicsPath(FillMode.Winding);
		int width = bitmap.Width;
		int height = bitmap.Height;
		int[] pixels = new int[width * height];

		// A 32-bit copy reads the same way whatever the source format (indexed, 24-bit ...).
		using (Bitmap copy = new Bitmap(width, height, PixelFormat.Format32bppArgb))
		{
			using (Graphics graphics = Graphics.FromImage(copy))
			{
				graphics.DrawImage(bitmap, new Rectangle(0, 0, width, height));
			}
			BitmapData data = copy.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			try
			{
				for (int y = 0; y < height; y++)
				{
					Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), pixels, y * width, width);
				}
			}
			finally
			{
				copy.UnlockBits(data);
			}
		}

		// Runs still open from the row above: key (start, end) to the row the run began on.
		Dictionary<long, int> open = new Dictionary<long, int>();
		for (int y = 0; y <= height; y++)
		{
			Dictionary<long, int> next = new Dictionary<long, int>();
			int x = 0;
			while (y < height && x < width)
			{
				if (!IsShape(pixels[y * width + x]))
				{
					x++;
					continue;
				}
				int start = x;
				while (x < width && IsShape(pixels[y * width + x]))
				{
					x++;
				}
				long key = ((long)start << 32) | (uint)x;
				int top;
				if (open.TryGetValue(key, out top))
				{
					open.Remove(key);
				}
				else
				{
					top = y;
				}
				next.Add(key, top);
			}
			// Runs that did not continue on this row are finished.
			foreach (KeyValuePair<long, int> run in open)
			{
				int left = (int)(run.Key >> 32);
				int right = (int)(run.Key & 0xFFFFFFFFL);
				path.AddRectangle(new Rectangle(left, run.Value, right - left, y - run.Value));
			}
			open = next;
		}
		return path;
	}

	private static bool IsShape(int argb)
	{
		int alpha = (argb >> 24) & 0xFF;
		int red = (argb >> 16) & 0xFF;
		int green = (argb >> 8) & 0xFF;
		int blue = argb & 0xFF;
		int brightness = (red * 299 + green * 587 + blue * 114) / 1000;
		return alpha >= MinAlpha && brightness < MaxBrightness;
	}
}
