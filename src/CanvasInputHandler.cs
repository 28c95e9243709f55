/*
 * Routes Windows Forms mouse, drag and key events from a Piccolo canvas to event targets.
 * BeginEvent stores the raw event with its camera and canvas and asks the camera's root to process
 * inputs. ProcessPendingEvent then wraps the event, updates the last and current positions and
 * picks the hover target for mouse and drag events, and hands the event to DispatchEvent.
 * DispatchEvent chooses the recipient by kind: the focus target for keys, the pressed target for
 * presses, drags and releases, and the hover target for moves, wheel and drag-over or drop. Enter
 * and leave notifications are derived by comparing the nodes of the current and last hover
 * targets.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using UMD.HCIL.Piccolo;

public sealed class CanvasInputHandler : InputHandlerBase
{
    /// <summary>
    /// Position before the latest mouse or drag event, copied from currentPosition in
    /// ProcessPendingEvent.
    /// </summary>
    private PointF lastPosition;
    /// <summary>
    /// Canvas client coordinates. Mouse events supply them directly, while drag events supply
    /// screen coordinates that are converted through PointToClient.
    /// </summary>
    private PointF currentPosition;
    /// <summary>
    /// Set by BeginEvent and cleared by ProcessPendingEvent. While null, ProcessPendingEvent does
    /// nothing, so a second call for the same input is ignored.
    /// </summary>
    private EventArgs pendingEvent;
    private InputEventType pendingType;
    private PCamera pendingCamera;
    private PCanvas pendingCanvas;
    /// <summary>
    /// Set from the hover target on MouseDown and MouseWheel, and cleared after MouseUp has been
    /// delivered.
    /// </summary>
    private EventTarget pressedTarget;
    /// <summary>
    /// Holds whatever the PressedTarget setter replaced.
    /// </summary>
    private EventTarget previousPressedTarget;
    /// <summary>
    /// Result of the camera pick at currentPosition, updated on each mouse or drag event before
    /// dispatch.
    /// </summary>
    private EventTarget hoverTarget;
    /// <summary>
    /// Hover target as of the last enter/leave notification. Both the mouse and the drag variants
    /// compare against and update this one field.
    /// </summary>
    private EventTarget lastHoverTarget;
    private EventTarget focusTarget;

    /// <summary>
    /// Both positions start at the origin, so the first event's lastPosition is (0,0).
    /// </summary>
    public CanvasInputHandler()
    {
        this.lastPosition = new PointF(0f, 0f);
        this.currentPosition = new PointF(0f, 0f);
    }

    public PointF LastPosition() =>
        this.lastPosition;

    public PointF CurrentPosition() =>
        this.currentPosition;

    public EventTarget FocusTarget() =>
        this.focusTarget;

    /// <summary>
    /// Sends LostFocus to the old target, then GotFocus to the new one, reusing one event that has
    /// no underlying arguments. Passing null sends only LostFocus. Passing the current target sends
    /// it both notifications.
    /// </summary>
    public void FocusTarget(EventTarget target)
    {
        InputEvent e = new InputEvent(this, null, InputEventType.LostFocus);
        if (this.focusTarget != null)
        {
            this.NotifyTarget(e, InputEventType.LostFocus, this.focusTarget);
        }
        this.focusTarget = target;
        if (this.focusTarget != null)
        {
            this.NotifyTarget(e, InputEventType.GotFocus, this.focusTarget);
        }
    }

    public EventTarget PressedTarget() =>
        this.pressedTarget;

    public void PressedTarget(EventTarget target)
    {
        this.previousPressedTarget = this.pressedTarget;
        this.pressedTarget = target;
    }

    public EventTarget HoverTarget() =>
        this.hoverTarget;

    /// <summary>
    /// Only records the target; enter and leave notifications come from the Update methods during
    /// dispatch.
    /// </summary>
    public void HoverTarget(EventTarget target)
    {
        this.hoverTarget = target;
    }

    public void ProcessPendingEvent()
    {
        if (this.pendingEvent == null)
        {
            return;
        }
        InputEvent inputEvent = new InputEvent(this, this.pendingEvent, this.pendingType);
        if (inputEvent.IsMouseEvent() || inputEvent.IsDragEvent())
        {
            // Shifts before overwriting. For example, moves to (10,5) and then (12,9) leave
            // last=(10,5) and current=(12,9).
            this.lastPosition = this.currentPosition;
            if (inputEvent.IsMouseEvent())
            {
                this.currentPosition = new PointF(((MouseEventArgs)this.pendingEvent).X, ((MouseEventArgs)this.pendingEvent).Y);
            }
            else
            {
                Point point = new Point(((DragEventArgs)this.pendingEvent).X, ((DragEventArgs)this.pendingEvent).Y);
                // Converting the drag point to client coordinates lets drag picks use the same
                // space as mouse picks.
                this.currentPosition = this.pendingCanvas.PointToClient(point);
            }
            EventTarget pickedNode = this.pendingCamera.Pick(this.currentPosition.X, this.currentPosition.Y, 1f);
            // The hover target is updated before dispatch, so enter/leave detection and the
            // recipient choice both see the newly picked node.
            this.HoverTarget(pickedNode);
        }
        // pendingType and pendingCanvas are left set; the next BeginEvent overwrites them.
        this.pendingEvent = null;
        this.pendingCamera = null;
        this.DispatchEvent(inputEvent);
    }

    public void DispatchEvent(InputEvent e)
    {
        // Kinds without a case, such as the focus kinds, are dropped here.
        switch (e.Kind())
        {
            case InputEventType.KeyDown:
                this.NotifyTarget(e, InputEventType.KeyDown, this.FocusTarget());
                break;

            case InputEventType.KeyUp:
                this.NotifyTarget(e, InputEventType.KeyUp, this.FocusTarget());
                break;

            case InputEventType.KeyPress:
                this.NotifyTarget(e, InputEventType.KeyPress, this.FocusTarget());
                break;

            case InputEventType.DoubleClick:
                this.NotifyTarget(e, InputEventType.DoubleClick, this.PressedTarget());
                break;

            case InputEventType.MouseDown:
                // The press captures the node under the pointer, so later drag, release and click
                // notifications go to that node even if the pointer moves off it.
                this.PressedTarget(this.HoverTarget());
                this.NotifyTarget(e, InputEventType.MouseDown, this.PressedTarget());
                break;

            case InputEventType.MouseUp:
                this.UpdateMouseEnterLeave(e);
                this.NotifyTarget(e, InputEventType.MouseUp, this.PressedTarget());
                // Cleared only after delivery. Until the next MouseDown or MouseWheel, recipients
                // chosen by PressedTarget are null and NotifyTarget skips them.
                this.pressedTarget = null;
                break;

            case InputEventType.MouseDrag:
                this.UpdateMouseEnterLeave(e);
                this.NotifyTarget(e, InputEventType.MouseDrag, this.PressedTarget());
                break;

            case InputEventType.Click:
                this.NotifyTarget(e, InputEventType.Click, this.PressedTarget());
                break;

            case InputEventType.MouseMove:
                this.UpdateMouseEnterLeave(e);
                this.NotifyTarget(e, InputEventType.MouseMove, this.HoverTarget());
                break;

            case InputEventType.MouseWheel:
                // The wheel also makes the hovered node the pressed target before notifying it.
                this.PressedTarget(this.HoverTarget());
                this.NotifyTarget(e, InputEventType.MouseWheel, this.HoverTarget());
                break;

            case InputEventType.DragOver:
                this.UpdateDragEnterLeave(e);
                this.NotifyTarget(e, InputEventType.DragOver, this.HoverTarget());
                break;

            case InputEventType.DragDrop:
                this.UpdateDragEnterLeave(e);
                this.NotifyTarget(e, InputEventType.DragDrop, this.HoverTarget());
                break;
        }
    }

    /// <summary>
    /// Compares nodes rather than target objects, so two targets for the same node count as no
    /// change. The old target gets the leave first, then the new one gets the enter. For example,
    /// moving from node A to empty space sends MouseLeave to A, sends no enter, and leaves
    /// lastHoverTarget null.
    /// </summary>
    public void UpdateMouseEnterLeave(InputEvent e)
    {
        PNode node = (this.hoverTarget != null) ? this.hoverTarget.GetNode() : null;
        PNode lastNode = (this.lastHoverTarget != null) ? this.lastHoverTarget.GetNode() : null;
        if (!ReferenceEquals(node, lastNode))
        {
            this.NotifyTarget(e, InputEventType.MouseLeave, this.lastHoverTarget);
            this.NotifyTarget(e, InputEventType.MouseEnter, this.hoverTarget);
            this.lastHoverTarget = this.hoverTarget;
        }
    }

    public void UpdateDragEnterLeave(InputEvent e)
    {
        PNode node = (this.hoverTarget != null) ? this.hoverTarget.GetNode() : null;
        PNode lastNode = (this.lastHoverTarget != null) ? this.lastHoverTarget.GetNode() : null;
        // Shares lastHoverTarget with the mouse variant, so a node already entered by a mouse move
        // gets no DragEnter while the pointer stays on it.
        if (!ReferenceEquals(node, lastNode))
        {
            this.NotifyTarget(e, InputEventType.DragLeave, this.lastHoverTarget);
            this.NotifyTarget(e, InputEventType.DragEnter, this.hoverTarget);
            this.lastHoverTarget = this.hoverTarget;
        }
    }

    /// <summary>
    /// Mutates the shared event: after a call, its kind is the last type sent. Each target starts
    /// with Handled reset to false, and a null target is skipped.
    /// </summary>
    public void NotifyTarget(InputEvent e, InputEventType type, EventTarget target)
    {
        if (target != null)
        {
            e.SetKind(type);
            e.SetHandled(false);
            target.HandleEvent(e);
        }
    }

    /// <summary>
    /// Stores the event and then asks the root to process inputs, which is expected to call back
    /// into ProcessPendingEvent.
    /// </summary>
    public void BeginEvent(EventArgs e, InputEventType type, PCamera camera, PCanvas canvas)
    {
        // All four fields must be set before ProcessInputs, because the callback reads them during
        // that call; camera must be non-null for Root.
        this.pendingEvent = e;
        this.pendingType = type;
        this.pendingCamera = camera;
        this.pendingCanvas = canvas;
        camera.Root.ProcessInputs();
    }
}
