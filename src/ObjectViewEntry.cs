/*
 * Pairs a source list with one ObjectView; neither can be replaced after construction, only read
 * back.
 */
using System.Collections;

using Equin.ApplicationFramework;

internal sealed class ObjectViewEntry<T>
{
	private IList _items;
	private ObjectView<T> _view;

	public ObjectViewEntry(IList items, ObjectView<T> view)
	{
		_items = items;
		_view = view;
	}

	public IList GetItems()
	{
		return _items;
	}

	public ObjectView<T> GetView()
	{
		return _view;
	}
}
