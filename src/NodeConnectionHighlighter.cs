/*
 * Shows selection on a NodeConnection by highlighting each added node through HighlightUtil on the
 * given camera and giving it a fill, then removing the camera's highlight and the fill when a node
 * leaves.
 */
using System.Drawing;

using UMD.HCIL.Piccolo;
using UMD.HCIL.Piccolo.Util;

internal sealed class NodeConnectionHighlighter : NodeConnection
{
	private PCamera _camera;

	internal NodeConnectionHighlighter(PNode marqueeParent, PNode target, PCamera camera)
		: base(marqueeParent, target)
	{
		_camera = camera;
	}

	internal NodeConnectionHighlighter(PNode marqueeParent, PNodeList targets, PCamera camera)
		: base(marqueeParent, targets)
	{
		_camera = camera;
	}

	public override void OnNodeAdded(PNode node)
	{
		HighlightUtil.Highlight(node, _camera);
		node.Brush = new SolidBrush(Color.FromArgb(30, 128, 128, 255));
	}

	public override void OnNodeRemoved(PNode node)
	{
		// RemoveHighlight is passed only the camera, not the removed node.
		HighlightUtil.RemoveHighlight(_camera);
		node.Brush = null;
	}

	/// <summary>
	/// The handles hang on the camera, so they are put back on the moved nodes.
	/// </summary>
	protected override void MoveSelectedNodes(InputEvent e)
	{
		base.MoveSelectedNodes(e);
		HighlightUtil.RelocateHandles(_camera);
	}
}
