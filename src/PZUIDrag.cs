/*
 * Provides a small square handle node that stays centered on the point of a PLocator and turns
 * mouse input into position and size events. Two listeners share the input. The drag listener
 * takes only left-button events other than enter, leave and move, and the hover listener takes
 * only those three, so the two never accept the same event. Dragging raises a position event at
 * the start, a size event for each nonzero move and a position event on drop; hovering tints the
 * handle. The handle recenters whenever its parent, the parent's bounds or its locator changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

// Piccolo
using Tan.Zui.PiccX;
using UMD.HCIL.Piccolo;
using UMD.HCIL.Piccolo.Nodes;

class LocatorHandle : PPath
{
	private PositionDraggedHandler cPositionDragged;
	private SizeDraggedHandler cSizeDragged;
	private PositionDroppedHandler cPositionDropped;
	private PLocator cLocator;

	/// <summary>
	/// Side length of the square handle in its own units; CreateHandleShape builds a square from 0
	/// to 10 out of it.
	/// </summary>
	private static float cBoxSize = 10.0f;
	private static Color cNormalColor = Color.Transparent;
	
	internal LocatorHandle(PLocator startLocator)
	{
		Pen = new Pen(Color.DarkGreen);
		AddPath(CreateHandleShape(), false);
		cLocator = startLocator;
		Brush = new SolidBrush(cNormalColor);
		Tag = "ZOOM_UI";
		
		// setup delegation
		AddInputEventListener(new DragInputListener(this));
		AddInputEventListener(new HoverInputListener(this));
	}
	
	/// <summary>
	/// The Synchronized attribute locks on this handle, so adds and removes on the three event
	/// lists do not overlap.
	/// </summary>
	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddPositionDraggedListener(PositionDraggedHandler value)
	{
		cPositionDragged += value;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemovePositionDraggedListener(PositionDraggedHandler value)
	{
		cPositionDragged -= value;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddSizeDraggedListener(SizeDraggedHandler value)
	{
		cSizeDragged += value;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemoveSizeDraggedListener(SizeDraggedHandler value)
	{
		cSizeDragged -= value;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void AddPositionDroppedListener(PositionDroppedHandler value)
	{
		cPositionDropped += value;
	}
	[MethodImpl(MethodImplOptions.Synchronized)]
	internal void RemovePositionDroppedListener(PositionDroppedHandler value)
	{
		cPositionDropped -= value;
	}
	protected virtual GraphicsPath CreateHandleShape()
	{
		GraphicsPath gp = new GraphicsPath();
		gp.AddRectangle(new RectangleF(0, 0, cBoxSize, cBoxSize));
		return gp;
	}
	
	protected override void Paint(PaintContext paintContext)
	{
		Graphics g = paintContext.Graphics;
		
		// The fill is drawn before the outline so the pen stays on top; a null brush or pen skips
		// only its own pass.
		if (null != Brush)
		{
			g.FillPath(Brush, PathReference);
		}
		
		if (null != Pen)
		{
			g.DrawPath(Pen, PathReference);
		}
	}
	
	internal virtual void RaisePositionDragged(object sender, PointF aPoint, InputEvent e)
	{
		if (cPositionDragged != null)
		{
			cPositionDragged(sender,aPoint,e);
		}
	}
	internal virtual void RaiseSizeDragged(object sender, SizeF aDimension, InputEvent e)
	{
		if (cSizeDragged != null)
		{
			cSizeDragged(sender, aDimension, e);
		}
	}
	internal virtual void RaisePositionDropped(object sender, PointF aPoint, InputEvent e)
	{
		if (cPositionDropped != null)
		{
			cPositionDropped(sender,aPoint,e);
		}
	}
	internal virtual PLocator GetLocator()
	{
		return cLocator;
	}
	internal virtual void SetLocator(PLocator locator)
	{
		cLocator = locator;
		// The old area is invalidated before RelocateHandle moves the handle.
		InvalidatePaint();
		RelocateHandle();
	}
	public override PNode Parent
	{
		set
		{
			base.Parent = value;
			RelocateHandle();
		}
	}
	public override void ParentBoundsChanged()
	{
		RelocateHandle();
	}
	internal virtual void RelocateHandle()
	{
		if (cLocator != null)
		{
			RectangleF handleBounds = Bounds;
			PointF location = cLocator.ToPoint();
			// A node locator's point is in the located node's local space, so it is taken to
			// global coordinates and then into this handle's space.
			if (cLocator is PNodeLocator)
			{
				PNode locatedNode = ((PNodeLocator)cLocator).GetNode();
				PNode parentNode = this.Parent;
				location = locatedNode.LocalToGlobal(location);
				location = GlobalToLocal(location);
				
				// When the handle hangs on a camera other than the located node, the point is
				// further converted from view coordinates to the camera's local ones.
				if ((parentNode != locatedNode) && (parentNode is PCamera ))
				{
					location = ((PCamera)parentNode).ViewToLocal(location);
				}
			}
			float locX = location.X;
			float locY = location.Y;
			PointF center = GeometryUtil.GetCenter2D(handleBounds);
			// Moves only when off target. For example, bounds 0,0,10,10 have center 5,5, so a
			// locator at 20,30 recenters them on 20,30.
			if (( locX != center.X) || (locY != center.Y) )
			{
				CenterBoundsOnPoint(locX, locY);
			}
		}
	}
}

sealed class DragInputListener : DragListenerBase
{
	LocatorHandle cParentNode;
	internal DragInputListener(LocatorHandle aNode)
	{
		cParentNode = aNode;
	}
	
	public override bool doesAcceptEvent(InputEvent aEvent)
	{
		if ((aEvent.Kind() != InputEventType.MouseEnter)
		    && (aEvent.Kind() != InputEventType.MouseLeave)
		    && (aEvent.Kind() != InputEventType.MouseMove))
		{
			// left mouse button
			if ((aEvent.IsMouseEvent() && (aEvent.Button() == MouseButtons.Left)) && base.doesAcceptEvent(aEvent))
			{
				aEvent.SetHandled(true);
				return true;
			}
		}
		return false;
	}

	protected override void OnStartDrag(object sender, InputEvent aDragEvent)
	{
		base.OnStartDrag(sender, aDragEvent);
		// The start position is taken relative to the handle, as is the drop position in
		// OnEndDrag.
		cParentNode.RaisePositionDragged(sender, aDragEvent.GetPositionRelativeTo(cParentNode), aDragEvent);
	}

	protected override void OnDrag(object sender, InputEvent aDragEvent)
	{
		base.OnDrag(sender, aDragEvent);				
		SizeF delta = aDragEvent.LocalOffset(cParentNode);
		// A move with no offset raises no size event.
		if ((delta.Width != 0) || (delta.Height != 0) )
		{
			cParentNode.RaiseSizeDragged(sender, delta, aDragEvent);
		}
	}
	protected override void OnEndDrag(object sender, InputEvent aDragEvent)
	{					
		base.OnEndDrag(sender, aDragEvent);
		cParentNode.RaisePositionDropped(sender, aDragEvent.GetPositionRelativeTo(cParentNode), aDragEvent);
	}
}

sealed class HoverInputListener : BasicInputListener
{
	LocatorHandle parentNode;
	
	internal HoverInputListener(LocatorHandle aNode)
	{
		parentNode = aNode;
	}
	/// <summary>
	/// MouseLeave restores this copy, not LocatorHandle's, so both must change together to keep a
	/// single resting color.
	/// </summary>
	static Color cNormalColor = Color.Transparent;
	
	static Color cOverColor = Color.FromArgb(100, Color.Red);

	public override bool doesAcceptEvent(InputEvent aEvent)
	{
		if (((aEvent.Kind() == InputEventType.MouseEnter)
		        || (aEvent.Kind() == InputEventType.MouseLeave)
		        || (aEvent.Kind() == InputEventType.MouseMove))
		        && base.doesAcceptEvent(aEvent))
		{
			aEvent.SetHandled(true);
			return true;
		}
		return false;
	}

	public override void MouseEnter(object sender, InputEvent e)
	{
		parentNode.Brush = new SolidBrush(cOverColor);
		base.MouseEnter(sender, e);
	}

	public override void MouseLeave(object sender, InputEvent e)
	{
		parentNode.Brush = new SolidBrush(cNormalColor);
		base.MouseLeave(sender, e);
	}

}
