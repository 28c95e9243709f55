using System.Drawing;
using System.Windows.Forms;
using System.Text;

/// <summary>
/// The basic input listener: a node hands it each event, and an accepted event goes to the
/// method of its kind. Pointer moves and pointer leaves are also passed to PointerMove and
/// PointerExit.
/// </summary>
public class BasicInputListener
{
	public PointerMoveHandler PointerMove;
	public PointerExitHandler PointerExit;

	/// <summary>
	/// Accepts every event that no listener before it has handled.
	/// </summary>
	public virtual bool doesAcceptEvent(InputEvent e)
	{
		return !e.Handled();
	}

	internal void ProcessEvent(object sender, InputEvent e)
	{
		if (!doesAcceptEvent(e)) return;
		switch (e.Kind())
		{
			case InputEventType.KeyDown: OnKeyDown(sender, e); break;
			case InputEventType.KeyPress: OnKeyPress(sender, e); break;
			case InputEventType.KeyUp: OnKeyUp(sender, e); break;
			case InputEventType.Click: OnClick(sender, e); break;
			case InputEventType.DoubleClick: OnDoubleClick(sender, e); break;
			case InputEventType.MouseDown: OnMouseDown(sender, e); break;
			case InputEventType.MouseDrag: OnMouseDrag(sender, e); break;
			case InputEventType.MouseUp: OnMouseUp(sender, e); break;
			case InputEventType.MouseMove: OnMouseMove(sender, e); break;
			case InputEventType.MouseEnter: MouseEnter(sender, e); break;
			case InputEventType.MouseLeave: MouseLeave(sender, e); break;
			case InputEventType.MouseWheel: OnMouseWheel(sender, e); break;
			case InputEventType.GotFocus: OnGotFocus(sender, e); break;
			case InputEventType.LostFocus: OnLostFocus(sender, e); break;
		}
	}

	public virtual void OnKeyDown(object sender, InputEvent e) { }
	public virtual void OnKeyPress(object sender, InputEvent e) { }
	public virtual void OnKeyUp(object sender, InputEvent e) { }
	public virtual void OnClick(object sender, InputEvent e) { }
	public virtual void OnDoubleClick(object sender, InputEvent e) { }
	public virtual void OnMouseDown(object sender, InputEvent e) { }
	public virtual void OnMouseDrag(object sender, InputEvent e) { }
	public virtual void OnMouseUp(object sender, InputEvent e) { }
	public virtual void OnMouseWheel(object sender, InputEvent e) { }
	public virtual void OnGotFocus(object sender, InputEvent e) { }
	public virtual void OnLostFocus(object sender, InputEvent e) { }

	public virtual void OnMouseMove(object sender, InputEvent e)
	{
		if (PointerMove != null) PointerMove(sender, e);
	}

	public virtual void MouseEnter(object sender, InputEvent e) { }

	public virtual void MouseLeave(object sender, InputEvent e)
	{
		if (PointerExit != null) PointerExit(sender, e);
	}
}

/// <summary>
/// A press-drag-release sequence: OnStartDrag on the press, OnDrag on each move, OnEndDrag on
/// the release, and a drag activity that steps while the drag lasts.
/// </summary>
public class DragListenerBase : BasicInputListener
{
	public AcceptsEventDelegate AcceptsEvent;
	private bool dragging;
	private PointF position;
	private object dragSender;
	private InputEvent dragEvent;
	private Activity dragActivity;

	/// <summary>
	/// The press point in canvas pixels.
	/// </summary>
	public PointF Position
	{
		get { return position; }
	}

	/// <summary>
	/// Without an AcceptsEvent delegate, takes events not yet handled whose button, if any, is the
	/// left one.
	/// </summary>
	public override bool doesAcceptEvent(InputEvent e)
	{
		if (AcceptsEvent != null) return AcceptsEvent(e);
		return base.doesAcceptEvent(e) && (!e.IsMouseEvent() || e.Button() == MouseButtons.Left);
	}

	public override void OnMouseDown(object sender, InputEvent e)
	{
		base.OnMouseDown(sender, e);
		if (dragging) return;
		dragging = true;
		position = e.CanvasPosition();
		dragSender = sender;
		dragEvent = e;
		OnStartDrag(sender, e);
	}

	public override void OnMouseDrag(object sender, InputEvent e)
	{
		base.OnMouseDrag(sender, e);
		if (!dragging) return;
		dragEvent = e;
		OnDrag(sender, e);
	}

	public override void OnMouseUp(object sender, InputEvent e)
	{
		base.OnMouseUp(sender, e);
		if (!dragging) return;
		dragEvent = e;
		OnEndDrag(sender, e);
		dragging = false;
	}

	protected virtual void OnStartDrag(object sender, InputEvent e)
	{
		bool first = true;
		dragActivity = new Activity(-1, delegate(float t)
		{
			if (first) OnDragActivityFirstStep(dragSender, dragEvent);
			first = false;
			OnDragActivityStep(dragSender, dragEvent);
		});
		e.TopCamera().Root.GetActivityScheduler().AddActivity(dragActivity);
	}

	protected virtual void OnDrag(object sender, InputEvent e) { }

	protected virtual void OnEndDrag(object sender, InputEvent e)
	{
		if (dragActivity != null) dragActivity.Terminate();
		dragActivity = null;
	}

	protected virtual void OnDragActivityFirstStep(object sender, InputEvent e) { }

	protected virtual void OnDragActivityStep(object sender, InputEvent e) { }

	protected virtual string ParamString
	{
		get
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("dragging=" + dragging);
			sb.Append(",position=" + position);
			return sb.ToString();
		}
	}

	public override string ToString()
	{
		return base.ToString() + "[" + ParamString + "]";
	}
}
