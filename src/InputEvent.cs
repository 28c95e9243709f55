using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using UMD.HCIL.Piccolo;

/// <summary>
/// <b>InputEvent</b> holds information about an input event (keyboard, mouse or drag events).
/// </summary>
/// 
/// <remarks>
/// <p>
/// Once an input event has been generated it is dispatched to the nodes, which receive
/// it through their keyboard, mouse, drag and focus handlers.
/// </p>
/// <p>
/// Methods that return points relative to a node convert the canvas position into the
/// coordinate system of that node.
/// </p>
/// </remarks>
public sealed class InputEvent
{
	#region Data Members

	private EventArgs eventArgs;
	/// <summary>
	/// Null until SetTransform is called. Every camera, canvas, picked-node and position accessor
	/// reads it, so they throw NullReferenceException before then.
	/// </summary>
	private EventTarget transform;
	private CanvasInputHandler inputHandler;
	/// <summary>
	/// False from construction and changed only by SetHandled. Dispatch does not read it, so
	/// callers decide whether to skip handled events.
	/// </summary>
	private bool handled;
	private InputEventType kind;

	#endregion

	#region Constructor

	/// <summary>
	/// Constructs a new input event.
	/// </summary>
	/// <param name="pInputHandler">input handler that processed this event</param>
	/// <param name="pEventArgs">platform event that initiated the input event</param>
	/// <param name="pKind">type of the event</param>
	public InputEvent(CanvasInputHandler pInputHandler, EventArgs pEventArgs, InputEventType pKind)
	{
		inputHandler = pInputHandler;
		eventArgs = pEventArgs;
		kind = pKind;
	}

	#endregion

	#region Publics

	#region Cursor

	/// <summary>
	/// Pushes the given cursor onto the cursor stack of the canvas.
	/// </summary>
	public void SetCursor(Cursor pCursor)
	{
		// Each call pushes one cursor. Pair it with PopCursor so the canvas returns to its earlier
		// cursor.
		TopCamera().Canvas.PushCursor(pCursor);
	}

	/// <summary>
	/// Removes the top cursor from the cursor stack of the canvas.
	/// </summary>
	public void PopCursor()
	{
		TopCamera().Canvas.PopCursor();
	}

	#endregion

	#region Event Arguments

	/// <summary>
	/// Returns the camera that rendered the node the event occured over.
	/// </summary>
	public PCamera Camera()
	{
		// Can differ from TopCamera when cameras view other cameras. Position and Delta convert
		// through this camera.
		return transform.BottomCamera;
	}

	/// <summary>
	/// Returns the topmost camera on the path of this event.
	/// </summary>
	public PCamera TopCamera()
	{
		return transform.TopCamera;
	}

	/// <summary>
	/// Returns the canvas object that generated this event.
	/// </summary>
	public PCanvas Canvas()
	{
		return TopCamera().Canvas;
	}

	/// <summary>
	/// Returns the input handler that processed this event.
	/// </summary>
	public CanvasInputHandler InputHandler()
	{
		return inputHandler;
	}

	/// <summary>
	/// Returns the path that this event is traveling over.
	/// </summary>
	public EventTarget Transform()
	{
		return transform;
	}

	/// <summary>
	/// Sets the path that this event is traveling over.
	/// </summary>
	public void SetTransform(EventTarget pTransform)
	{
		transform = pTransform;
	}

	/// <summary>
	/// Returns the node the event occurred over.
	/// </summary>
	public PNode PickedNode()
	{
		return transform.PickedNode;
	}

	#endregion

	#region Keyboard events

	/// <summary>
	/// Returns the key code of a keyboard event.
	/// </summary>
	public Keys KeyCode()
	{
		// KeyDown and KeyUp carry KeyEventArgs. A KeyPress event carries KeyPressEventArgs, a
		// different type, so the key accessors throw for it.
		if (!IsKeyEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693841) + kind.ToString() + StringTable.GetString(-123693885));
		}

		KeyEventArgs keyEvent = (KeyEventArgs)eventArgs;
		return keyEvent.KeyCode;
	}

	/// <summary>
	/// Returns the key data (key code combined with modifiers) of a keyboard event.
	/// </summary>
	public Keys KeyData()
	{
		if (!IsKeyEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693264) + kind.ToString() + StringTable.GetString(-123693885));
		}

		KeyEventArgs keyEvent = (KeyEventArgs)eventArgs;
		return keyEvent.KeyData;
	}

	/// <summary>
	/// Returns the key value of a keyboard event.
	/// </summary>
	public int KeyValue()
	{
		if (!IsKeyEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693292) + kind.ToString() + StringTable.GetString(-123693885));
		}

		KeyEventArgs keyEvent = (KeyEventArgs)eventArgs;
		return keyEvent.KeyValue;
	}

	/// <summary>
	/// Returns the modifier keys pressed, taken from the keyboard event or else from the current keyboard state.
	/// </summary>
	public Keys Modifiers()
	{
		if (IsKeyEvent())
		{
			KeyEventArgs keyEvent = (KeyEventArgs)eventArgs;
			return keyEvent.Modifiers;
		}
		else
		{
			// For non-key events the modifiers are read when this is called, not when the event
			// was raised, so a late call can see a different state.
			return System.Windows.Forms.Control.ModifierKeys;
		}
	}

	/// <summary>
	/// Returns a boolean representing if the shift key was pressed.
	/// </summary>
	public bool Shift()
	{
		if (!IsKeyEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693207) + kind.ToString() + StringTable.GetString(-123693885));
		}

		KeyEventArgs keyEvent = (KeyEventArgs)eventArgs;
		return keyEvent.Shift;
	}

	/// <summary>
	/// Returns a boolean representing if the alt key was pressed.
	/// </summary>
	public bool Alt()
	{
		if (!IsKeyEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693225) + kind.ToString() + StringTable.GetString(-123693885));
		}

		KeyEventArgs keyEvent = (KeyEventArgs)eventArgs;
		return keyEvent.Alt;
	}

	/// <summary>
	/// Returns a boolean representing if the Ctrl key was pressed.
	/// </summary>
	public bool Control()
	{
		if (!IsKeyEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693133) + kind.ToString() + StringTable.GetString(-123693885));
		}

		KeyEventArgs keyEvent = (KeyEventArgs)eventArgs;
		return keyEvent.Control;
	}

	/// <summary>
	/// Returns the character typed in a key press event.
	/// </summary>
	public char KeyChar()
	{
		// Only KeyPress events carry a character. KeyDown and KeyUp events throw here.
		if (!IsKeyPressEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693165) + kind.ToString() + StringTable.GetString(-123693885));
		}

		KeyPressEventArgs keyEvent = (KeyPressEventArgs)eventArgs;
		return keyEvent.KeyChar;
	}

	#endregion

	#region Mouse events

	/// <summary>
	/// Returns which mouse button was pressed.
	/// </summary>
	public MouseButtons Button()
	{
		// Drag events carry DragEventArgs, not MouseEventArgs, so the mouse accessors throw for
		// them.
		if (!IsMouseEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693069) + kind.ToString() + StringTable.GetString(-123693885));
		}

		MouseEventArgs mouseEvent = (MouseEventArgs)eventArgs;
		return mouseEvent.Button;
	}

	/// <summary>
	/// Returns the number of mouse clicks associated with this event.
	/// </summary>
	public int Clicks()
	{
		if (!IsMouseEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693102) + kind.ToString() + StringTable.GetString(-123693885));
		}

		MouseEventArgs mouseEvent = (MouseEventArgs)eventArgs;
		return mouseEvent.Clicks;
	}

	/// <summary>
	/// Returns the wheel rotation of a mouse event.
	/// </summary>
	public int WheelDelta()
	{
		if (!IsMouseEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693519) + kind.ToString() + StringTable.GetString(-123693885));
		}

		MouseEventArgs mouseEvent = (MouseEventArgs)eventArgs;
		// The sign gives the direction, and one wheel notch is reported as 120.
		return mouseEvent.Delta;
	}

	#endregion

	#region Drag & Drop events

	/// <summary>
	/// The drag accessors work only on DragEventArgs. Any other kind throws
	/// InvalidOperationException.
	/// </summary>
	public DragDropEffects AllowedEffects()
	{
		if (!IsDragEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693548) + kind.ToString() + StringTable.GetString(-123693885));
		}

		DragEventArgs dragEvent = (DragEventArgs)eventArgs;
		return dragEvent.AllowedEffect;
	}

	public IDataObject Data()
	{
		if (!IsDragEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693469) + kind.ToString() + StringTable.GetString(-123693885));
		}

		DragEventArgs dragEvent = (DragEventArgs)eventArgs;
		return dragEvent.Data;
	}

	public DragDropEffects Effect()
	{
		if (!IsDragEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693384) + kind.ToString() + StringTable.GetString(-123693885));
		}

		DragEventArgs dragEvent = (DragEventArgs)eventArgs;
		return dragEvent.Effect;
	}

	public void SetEffect(DragDropEffects pEffect)
	{
		if (!IsDragEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693409) + kind.ToString() + StringTable.GetString(-123693885));
		}

		DragEventArgs dragEvent = (DragEventArgs)eventArgs;
		// This writes into the platform args, so the drag source sees the effect chosen here.
		dragEvent.Effect = pEffect;
	}

	public int KeyState()
	{
		if (!IsDragEvent())
		{
			throw new InvalidOperationException(StringTable.GetString(-123693324) + kind.ToString() + StringTable.GetString(-123693885));
		}

		DragEventArgs dragEvent = (DragEventArgs)eventArgs;
		// These are raw key and mouse-button state bits from the platform, not a Keys value.
		return dragEvent.KeyState;
	}

	#endregion

	#region Event State

	/// <summary>
	/// Returns true if this event has been handled.
	/// </summary>
	public bool Handled()
	{
		return handled;
	}

	/// <summary>
	/// Marks this event as handled or not handled.
	/// </summary>
	public void SetHandled(bool pHandled)
	{
		handled = pHandled;
	}

	/// <summary>
	/// Returns the platform event arguments of this event.
	/// </summary>
	public EventArgs SourceEventArgs()
	{
		return eventArgs;
	}

	/// <summary>
	/// Returns the type of this event.
	/// </summary>
	public InputEventType Kind()
	{
		return kind;
	}

	/// <summary>
	/// Sets the type of this event.
	/// </summary>
	public void SetKind(InputEventType pKind)
	{
		// This changes only which handler Dispatch calls. The args keep their type, so the typed
		// accessors still follow the original platform event.
		kind = pKind;
	}

	#endregion

	#region Types of events

	/// <summary>
	/// Returns a boolean representing if the event is a keyboard event.
	/// </summary>
	public bool IsKeyEvent()
	{
		return eventArgs is KeyEventArgs;
	}

	/// <summary>
	/// Returns a boolean representing if the event is a key press event.
	/// </summary>
	public bool IsKeyPressEvent()
	{
		return eventArgs is KeyPressEventArgs;
	}

	/// <summary>
	/// Returns a boolean representing if the event is a mouse event.
	/// </summary>
	public bool IsMouseEvent()
	{
		return eventArgs is MouseEventArgs;
	}

	/// <summary>
	/// Returns a boolean representing if the event is a drag event.
	/// </summary>
	public bool IsDragEvent()
	{
		return eventArgs is DragEventArgs;
	}

	/// <summary>
	/// Returns a boolean representing if the event is a click.
	/// </summary>
	public bool IsClick()
	{
		return Kind() == InputEventType.Click;
	}

	/// <summary>
	/// Returns a boolean representing if the event carries no platform event arguments.
	/// </summary>
	public bool HasNoArgs()
	{
		// With no args every Is check is false, so every typed accessor throws. Modifiers falls
		// back to the live keyboard state.
		return eventArgs == null;
	}

	/// <summary>
	/// Returns a boolean representing if the event is a enter or leave event.
	/// </summary>
	public bool IsMouseCrossing()
	{
		return (Kind() == InputEventType.MouseEnter || Kind() == InputEventType.MouseLeave);
	}

	#endregion

	#region Positions

	/// <summary>
	/// Returns the current mouse position in the canvas coordinate system.
	/// </summary>
	public PointF CanvasPosition()
	{
		return inputHandler.CurrentPosition();
	}

	/// <summary>
	/// Returns the distance between the last and the current mouse position in the canvas coordinate system.
	/// </summary>
	public SizeF CanvasDelta()
	{
		PointF last = inputHandler.LastPosition();
		PointF current = inputHandler.CurrentPosition();
		// Example: last (10, 20) and current (15, 18) give (5, -2).
		return new SizeF(current.X - last.X, current.Y - last.Y);
	}

	/// <summary>
	/// Returns the event position in the given nodes local coordinate system.
	/// </summary>
	public PointF GetPositionRelativeTo(PNode pNode)
	{
		PointF pos = CanvasPosition();
		return transform.CanvasToLocal(pos, pNode);
	}

	/// <summary>
	/// Returns the event delta in the given nodes local coordinate system.
	/// </summary>
	public SizeF LocalOffset(PNode pNode)
	{
		SizeF delta = CanvasDelta();
		// The delta is converted as a size, so translations are ignored and only scale and
		// rotation apply.
		return transform.CanvasToLocal(delta, pNode);
	}

	/// <summary>
	/// Returns the position of the mouse in the camera's view coordinate system.
	/// </summary>
	public PointF Position()
	{
		PointF pos = CanvasPosition();
		pos = transform.CanvasToLocal(pos, Camera());
		return Camera().LocalToView(pos);
	}

	/// <summary>
	/// Returns the mouse delta in the camera's view coordinate system.
	/// </summary>
	public SizeF Delta()
	{
		SizeF delta = CanvasDelta();
		delta = transform.CanvasToLocal(delta, Camera());
		// Canvas to camera-local, then LocalToView undoes the camera's view transform. At a view
		// scale of 2, a 10 pixel delta becomes 5 view units.
		return Camera().LocalToView(delta);
	}

	#endregion

	#region Dispatching

	/// <summary>
	/// Delivers this event to the handler of the given node that matches the event type.
	/// </summary>
	public void Dispatch(object pTarget)
	{
		// The target must be a PNode or the cast throws InvalidCastException. Kinds not listed
		// here fall through and no handler is called.
		switch (kind)
		{
			// Keyboard events
			case InputEventType.KeyDown:
				((PNode)pTarget).OnKeyDown(this);
				break;
			case InputEventType.KeyPress:
				((PNode)pTarget).OnKeyPress(this);
				break;
			case InputEventType.KeyUp:
				((PNode)pTarget).OnKeyUp(this);
				break;

			// Click events
			case InputEventType.Click:
				((PNode)pTarget).OnClick(this);
				break;
			case InputEventType.DoubleClick:
				((PNode)pTarget).OnDoubleClick(this);
				break;

			// Mouse events
			case InputEventType.MouseDown:
				((PNode)pTarget).OnMouseDown(this);
				break;
			case InputEventType.MouseDrag:
				((PNode)pTarget).OnMouseDrag(this);
				break;
			case InputEventType.MouseUp:
				((PNode)pTarget).OnMouseUp(this);
				break;
			case InputEventType.MouseMove:
				((PNode)pTarget).OnMouseMove(this);
				break;
			case InputEventType.MouseEnter:
				((PNode)pTarget).OnMouseEnter(this);
				break;
			case InputEventType.MouseLeave:
				((PNode)pTarget).OnMouseLeave(this);
				break;
			case InputEventType.MouseWheel:
				((PNode)pTarget).OnMouseWheel(this);
				break;

			// Drag and drop events
			case InputEventType.DragEnter:
				((PNode)pTarget).OnDragEnter(this);
				break;
			case InputEventType.DragLeave:
				((PNode)pTarget).OnDragLeave(this);
				break;
			case InputEventType.DragOver:
				((PNode)pTarget).OnDragOver(this);
				break;
			case InputEventType.DragDrop:
				((PNode)pTarget).OnDragDrop(this);
				break;

			// Focus events
			case InputEventType.GotFocus:
				((PNode)pTarget).OnGotFocus(this);
				break;
			case InputEventType.LostFocus:
				((PNode)pTarget).OnLostFocus(this);
				break;
		}
	}

	#endregion

	#endregion

	#region Overrides

	/// <summary>
	/// Overide to string for debugging
	/// </summary>
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append(base.ToString());
		sb.Append('[');

		// Only the handled flag is shown. Kind and args are left out.
		if (handled)
		{
			sb.Append(StringTable.GetString(-123693363));
		}

		sb.Append(']');
		return sb.ToString();
	}

	#endregion
}
