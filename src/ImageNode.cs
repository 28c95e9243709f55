using System; 
using System.Text;
using System.IO; 

using UMD.HCIL.Piccolo; 
using System.Drawing;
using System.Net;

/// <summary>
/// A node that displays an image.
/// </summary>
[System.Serializable]
public sealed class ImageNode :PNode{
	protected Image image;

	public ImageNode(Uri uri) {
		// A null uri leaves the node with no image and its bounds unchanged. Otherwise the
		// download blocks the caller.
		if (uri != null) {
			// The bitmap is copied, because a bitmap read from a stream needs that stream for as
			// long as it lives; the stream and the client are closed however the read ends.
			using (WebClient client = new WebClient())
			using (Stream stream = client.OpenRead(uri.AbsoluteUri))
			using (Bitmap bitmap = new Bitmap(stream))
				SetImage(new Bitmap(bitmap));
		}
	}

	protected static readonly object ChangedEventKey = new object();

	private const int ImagePropertyCode = 16384;

	public void AddChangedListener(ChangedHandler handler) {
		HandlerList.AddHandler(ChangedEventKey, handler);
	}

	public void RemoveChangedListener(ChangedHandler handler) {
		HandlerList.RemoveHandler(ChangedEventKey, handler);
	}


	/// <summary>
	/// Gets the image displayed by this node.
	/// </summary>
	public Image GetImage() {
		return image;
	}

	/// <summary>
	/// Sets the image displayed by this node, sizes the bounds to the image
	/// and notifies the registered listeners.
	/// </summary>
	public void SetImage(Image newImage) {
		Image oldImage = image;
		image = newImage;

		// adjust bounds to match image size
		if (image == null) {
			// Bounds always follow the image size, and become zero when there is no image.
			SetBounds(0, 0, 0, 0);
		} else {
			SetBounds(0, 0, image.Width, image.Height);
		}
		InvalidatePaint();

		// Listeners receive both the old and the new image.
		FirePropertyChangedEvent(ChangedEventKey, ImagePropertyCode, oldImage, image);
	}

	// ****************************************************************
	// Painting
	// ****************************************************************

	/// <summary>
	/// Paint the image into the node's bounds.
	/// </summary>
	protected override void Paint(PaintContext paintContext) {			
		if (GetImage() != null) {
			RectangleF r = Bounds;
			Graphics g2 = paintContext.Graphics;
			// The image is stretched to the node's current bounds, which can differ from its pixel
			// size after a resize.
			g2.DrawImage(image, r);
		}
	}

	protected override string  ParamString {
		get {
			StringBuilder result = new StringBuilder();

			result.Append(StringTable.GetString(-123696782) + ((image == null) ? StringTable.GetString(-123679659) : image.ToString()));
			result.Append(',');

			result.Append(base.ParamString);

			return result.ToString();
		}
	}
}
