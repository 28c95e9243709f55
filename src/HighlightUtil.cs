/*
 * Places eight LocatorHandle nodes on a camera, one for each side and corner, and ties each of
 * them to a bounds locator of the node. Dragging a handle starts a resize, rebuilds the node's
 * bounds from the drag distance and moves every handle on the camera again; dropping it ends the
 * resize. RemoveHighlight and RelocateHandles pick handles out of the camera's children by type,
 * so they act on handles placed for any node.
 */
using System.Drawing;
using Tan.Zui.PiccX;
using UMD.HCIL.Piccolo;

/// <summary>
/// Puts resize handles around a node onto a camera. Dragging a handle moves that side of the
/// node's bounds.
/// </summary>
internal static class HighlightUtil
{
	internal static void Highlight(PNode node, PCamera camera)
	{
		AddHandle(PBoundsLocator.CreateNorth(node), camera);
		AddHandle(PBoundsLocator.CreateNorthEast(node), camera);
		AddHandle(PBoundsLocator.CreateEast(node), camera);
		AddHandle(PBoundsLocator.CreateSouthEast(node), camera);
		AddHandle(PBoundsLocator.CreateSouth(node), camera);
		AddHandle(PBoundsLocator.CreateSouthWest(node), camera);
		AddHandle(PBoundsLocator.CreateWest(node), camera);
		AddHandle(PBoundsLocator.CreateNorthWest(node), camera);
	}

	private static void AddHandle(PBoundsLocator locator, PCamera camera)
	{
		LocatorHandle handle = new LocatorHandle(locator);
		PNode node = locator.GetNode();
		handle.AddPositionDraggedListener(delegate { node.StartResizeBounds(); });
		handle.AddSizeDraggedListener(delegate(object sender, SizeF size, InputEvent e)
		{
			// The handle lies on the camera; the event gives the drag distance in the node's coordinates.
			SizeF delta = e.LocalOffset(node);
			RectangleF b = node.Bounds;
			Direction side = locator.GetSide();
			// Worked example: a West drag of 5 units moves the left edge 5 to the right and
			// shrinks the width by 5, so the right edge stays where it was. A corner applies both
			// the horizontal rule and the vertical rule.
			if (side == Direction.West || side == Direction.NorthWest || side == Direction.SouthWest)
			{
				b.X += delta.Width;
				b.Width -= delta.Width;
			}
			if (side == Direction.East || side == Direction.NorthEast || side == Direction.SouthEast) b.Width += delta.Width;
			if (side == Direction.North || side == Direction.NorthWest || side == Direction.NorthEast)
			{
				b.Y += delta.Height;
				b.Height -= delta.Height;
			}
			if (side == Direction.South || side == Direction.SouthWest || side == Direction.SouthEast) b.Height += delta.Height;
			node.SetBounds(b.X, b.Y, b.Width, b.Height);
			RelocateHandles(camera);
		});
		handle.AddPositionDroppedListener(delegate { node.EndResizeBounds(); });
		camera.AddChild(handle);
	}

	internal static void RemoveHighlight(PCamera camera)
	{
		// ToArray takes a copy, so that removing children does not change the list being walked.
		foreach (PNode child in camera.ChildrenReference.ToArray())
		{
			if (child is LocatorHandle) child.RemoveFromParent();
		}
	}

	internal static void RelocateHandles(PCamera camera)
	{
		foreach (PNode child in camera.ChildrenReference.ToArray())
		{
			if (child is LocatorHandle) ((LocatorHandle)child).RelocateHandle();
		}
	}
}
