using UMD.HCIL.Piccolo;

/// <summary>
/// The node filter of PNode.GetAllNodes: which nodes are collected, and whose children are
/// searched.
/// </summary>
public abstract class SelectionRegion
{
	public abstract bool Accept(PNode node);

	public abstract bool AcceptChildrenOf(PNode node);
}
