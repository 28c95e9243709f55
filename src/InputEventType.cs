/// <summary>
/// The kinds of input event that InputEvent.Dispatch delivers to a node.
/// </summary>
public enum InputEventType
{
	KeyDown, KeyPress, KeyUp,
	Click, DoubleClick,
	MouseDown, MouseDrag, MouseUp, MouseMove, MouseEnter, MouseLeave, MouseWheel,
	DragEnter, DragLeave, DragOver, DragDrop,
	GotFocus, LostFocus
}

public delegate void ChangedHandler(object sender, PairEventArgs e);
public delegate void CameraClickHandler(object sender, InputEvent e);
public delegate void PointerMoveHandler(object sender, InputEvent e);
public delegate void PointerExitHandler(object sender, InputEvent e);
public delegate void SelectionChangedHandler(object sender, InputEvent e);
public delegate bool AcceptsEventDelegate(InputEvent e);
public delegate void PositionDraggedHandler(object sender, System.Drawing.PointF position, InputEvent e);
public delegate void PositionDroppedHandler(object sender, System.Drawing.PointF position, InputEvent e);
public delegate void SizeDraggedHandler(object sender, System.Drawing.SizeF size, InputEvent e);

/// <summary>
/// Base of the canvas input handler.
/// </summary>
public abstract class InputHandlerBase
{
}

/// <summary>
/// What a node is painted with.
/// </summary>
public sealed class PaintContext
{
	public PaintContext(System.Drawing.Graphics graphics)
	{
		Graphics = graphics;
	}

	public System.Drawing.Graphics Graphics { get; private set; }
}
