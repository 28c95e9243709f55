using System;
using System.Text;

/// <summary>
/// <b>PairEventArgs</b> carries a pair of items with an event.
/// </summary>
public sealed class PairEventArgs : EventArgs
{
	#region Data Members

	protected object firstItem;
	protected object secondItem;
	protected object tag;

	#endregion

	#region Constructor

	/// <summary>
	/// Constructs new event arguments for the given pair of items.
	/// </summary>
	/// <param name="pFirstItem">first item of the pair</param>
	/// <param name="pSecondItem">second item of the pair</param>
	public PairEventArgs(object pFirstItem, object pSecondItem)
	{
		// Either item may be null. ToString prints a placeholder for a null item instead of
		// throwing.
		firstItem = pFirstItem;
		secondItem = pSecondItem;
	}

	#endregion

	#region Publics

	/// <summary>
	/// Returns the first item of the pair.
	/// </summary>
	public object GetFirstItem()
	{
		return firstItem;
	}

	/// <summary>
	/// Returns the second item of the pair.
	/// </summary>
	public object GetSecondItem()
	{
		return secondItem;
	}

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
		sb.Append(StringTable.GetString(-123694202) + (firstItem == null ? StringTable.GetString(-123679659) : firstItem.ToString()));
		sb.Append(StringTable.GetString(-123694090) + (secondItem == null ? StringTable.GetString(-123679659) : secondItem.ToString()));
		sb.Append(']');
		return sb.ToString();
	}

	#endregion
}
