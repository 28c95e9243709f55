using System.Collections.Generic;
using System.Drawing;
using UMD.HCIL.Piccolo;

/// <summary>
/// The pick path of an event: the camera, then the nodes from the picked node's topmost ancestor
/// down to the picked node. Nodes hung on the camera are in camera coordinates (the canvas's
/// pixels); nodes of the layers are seen through the camera's view transform.
/// </summary>
public sealed class EventTarget
{
	private readonly PCamera camera;
	private readonly List<PNode> nodes;

	public EventTarget(PCamera camera, List<PNode> path)
	{
		this.camera = camera;
		nodes = new List<PNode>();
		nodes.Add(camera);
		nodes.AddRange(path);
	}

	public PCamera TopCamera { get { return camera; } }

	public PCamera BottomCamera { get { return camera; } }

	public PNode PickedNode { get { return nodes[nodes.Count - 1]; } }

	public PNode GetNode()
	{
		return PickedNode;
	}

	private bool InCameraSpace(PNode node)
	{
		for (PNode n = node; n != null; n = n.Parent)
		{
			if (n == camera) return true;
		}
		return false;
	}

	/// <summary>
	/// Converts a point of the canvas into the node's local coordinates.
	/// </summary>
	public PointF CanvasToLocal(PointF point, PNode node)
	{
		PointF global = InCameraSpace(node) ? camera.LocalToGlobal(point) : camera.LocalToView(point);
		return node.GlobalToLocal(global);
	}

	/// <summary>
	/// Converts a distance on the canvas into the node's local coordinates.
	/// </summary>
	public SizeF CanvasToLocal(SizeF size, PNode node)
	{
		if (!InCameraSpace(node)) size = camera.LocalToView(size);
		return node.GlobalToLocal(size);
	}

	/// <summary>
	/// Makes this path the event's transform and dispatches the event from the picked node up to
	/// the camera.
	/// </summary>
	public void HandleEvent(InputEvent e)
	{
		e.SetTransform(this);
		for (int i = nodes.Count - 1; i >= 0; i--)
		{
			e.Dispatch(nodes[i]);
		}
	}
}
