using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

using Equin.ApplicationFramework;

/// <summary>
/// A test that decides whether an item is shown in a SortableBindingList.
/// </summary>
public interface Filter<T>
{
	bool Matches(T item);
}

/// <summary>
/// A sorted and filtered view over a List that a DataGridView can bind to. The rows are the list's
/// items themselves, so the grid shows T's public properties as columns; behind each row sits an
/// ObjectView, found with GetObjectView(row). The source list is only read: after it changes,
/// Refresh builds the rows again, keeping the current filter and sort.
/// </summary>
internal sealed class SortableBindingList<T> : IBindingList, ITypedList
{
	private List<T> _items;
	private ObjectViewCollection<T> _views = new ObjectViewCollection<T>();
	private Filter<T> _filter;
	private List<KeyValuePair<PropertyDescriptor, ListSortDirection>> _sorts = new List<KeyValuePair<PropertyDescriptor, ListSortDirection>>();

	public event ListChangedEventHandler ListChanged;

	public SortableBindingList(List<T> items)
	{
		_items = items;
		Refresh();
	}

	/// <summary>
	/// Builds the rows from the source list again: the items the filter lets through, in the
	/// current sort order. Bound grids are told to reload.
	/// </summary>
	public void Refresh()
	{
		_views.Clear();
		for (int i = 0; i < _items.Count; i++)
		{
			T item = _items[i];
			if (_filter == null || _filter.Matches(item))
			{
				_views.AddEntry(_items, new ObjectView<T>(item), i);
			}
		}
		if (_sorts.Count > 0)
		{
			_views.Sort(CompareEntries);
		}
		OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
	}

	/// <summary>
	/// Sorts by "Name [ASC|DESC], Name [ASC|DESC] ...", property names of T, ignoring case. Names
	/// that match no property are skipped; when none matches, the order stays as it is.
	/// </summary>
	public void ApplySort(string sort)
	{
		List<KeyValuePair<PropertyDescriptor, ListSortDirection>> sorts = new List<KeyValuePair<PropertyDescriptor, ListSortDirection>>();
		PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(T));
		foreach (string part in (sort ?? string.Empty).Split(','))
		{
			string[] words = part.Trim().Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
			{
				continue;
			}
			PropertyDescriptor property = properties.Find(words[0], true);
			if (property == null)
			{
				continue;
			}
			ListSortDirection direction = ListSortDirection.Ascending;
			if (words.Length > 1 && string.Equals(words[1], "DESC", StringComparison.OrdinalIgnoreCase))
			{
				direction = ListSortDirection.Descending;
			}
			sorts.Add(new KeyValuePair<PropertyDescriptor, ListSortDirection>(property, direction));
		}
		if (sorts.Count == 0)
		{
			return;
		}
		_sorts = sorts;
		Refresh();
	}

	/// <summary>
	/// Shows only the items the predicate accepts, until the next ApplyFilter.
	/// </summary>
	public void ApplyFilter(Predicate<T> predicate)
	{
		_filter = new PredicateFilter<T>(predicate, null);
		Refresh();
	}

	/// <summary>
	/// The view behind a row, right while the rows are sorted or filtered.
	/// </summary>
	public ObjectView<T> GetObjectView(int index)
	{
		return _views[index].Key.GetView();
	}

	/// <summary>
	/// Compares by each sort key in turn; ties keep the source list's order.
	/// </summary>
	private int CompareEntries(KeyValuePair<ObjectViewEntry<T>, int> x, KeyValuePair<ObjectViewEntry<T>, int> y)
	{
		foreach (KeyValuePair<PropertyDescriptor, ListSortDirection> sort in _sorts)
		{
			object xValue = sort.Key.GetValue(x.Key.GetView().Object);
			object yValue = sort.Key.GetValue(y.Key.GetView().Object);
			int result = Comparer.Default.Compare(xValue, yValue);
			if (result != 0)
			{
				return sort.Value == ListSortDirection.Descending ? -result : result;
			}
		}
		return x.Value.CompareTo(y.Value);
	}

	private void OnListChanged(ListChangedEventArgs e)
	{
		ListChangedEventHandler handler = ListChanged;
		if (handler != null)
		{
			handler(this, e);
		}
	}

	// The item type's indexer lets binding find T's properties even while the list is empty.
	public T this[int index]
	{
		get
		{
			return GetObjectView(index).Object;
		}
	}

	public int Count
	{
		get
		{
			return _views.Count;
		}
	}

	public IEnumerator GetEnumerator()
	{
		IEnumerator<ObjectView<T>> views = _views.GetViewEnumerator();
		while (views.MoveNext())
		{
			yield return views.Current.Object;
		}
	}

	#region ITypedList

	PropertyDescriptorCollection ITypedList.GetItemProperties(PropertyDescriptor[] listAccessors)
	{
		return TypeDescriptor.GetProperties(typeof(T));
	}

	string ITypedList.GetListName(PropertyDescriptor[] listAccessors)
	{
		return typeof(T).Name;
	}

	#endregion

	#region IBindingList: sorting by a column header

	bool IBindingList.SupportsSorting
	{
		get
		{
			return true;
		}
	}

	bool IBindingList.IsSorted
	{
		get
		{
			return _sorts.Count > 0;
		}
	}

	PropertyDescriptor IBindingList.SortProperty
	{
		get
		{
			return _sorts.Count > 0 ? _sorts[0].Key : null;
		}
	}

	ListSortDirection IBindingList.SortDirection
	{
		get
		{
			return _sorts.Count > 0 ? _sorts[0].Value : ListSortDirection.Ascending;
		}
	}

	void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction)
	{
		_sorts = new List<KeyValuePair<PropertyDescriptor, ListSortDirection>>();
		_sorts.Add(new KeyValuePair<PropertyDescriptor, ListSortDirection>(property, direction));
		Refresh();
	}

	void IBindingList.RemoveSort()
	{
		_sorts = new List<KeyValuePair<PropertyDescriptor, ListSortDirection>>();
		Refresh();
	}

	bool IBindingList.SupportsChangeNotification
	{
		get
		{
			return true;
		}
	}

	bool IBindingList.SupportsSearching
	{
		get
		{
			return false;
		}
	}

	bool IBindingList.AllowEdit
	{
		get
		{
			return true;
		}
	}

	bool IBindingList.AllowNew
	{
		get
		{
			return false;
		}
	}

	bool IBindingList.AllowRemove
	{
		get
		{
			return false;
		}
	}

	object IBindingList.AddNew()
	{
		throw new NotSupportedException();
	}

	void IBindingList.AddIndex(PropertyDescriptor property)
	{
	}

	void IBindingList.RemoveIndex(PropertyDescriptor property)
	{
	}

	int IBindingList.Find(PropertyDescriptor property, object key)
	{
		throw new NotSupportedException();
	}

	#endregion

	#region IList: the rows, read only

	object IList.this[int index]
	{
		get
		{
			return this[index];
		}
		set
		{
			throw new NotSupportedException();
		}
	}

	bool IList.IsReadOnly
	{
		get
		{
			return true;
		}
	}

	bool IList.IsFixedSize
	{
		get
		{
			return true;
		}
	}

	bool IList.Contains(object value)
	{
		return value is T && _views.ContainsObject((T)value);
	}

	int IList.IndexOf(object value)
	{
		return value is T ? _views.IndexOfObject((T)value) : -1;
	}

	int IList.Add(object value)
	{
		throw new NotSupportedException();
	}

	void IList.Insert(int index, object value)
	{
		throw new NotSupportedException();
	}

	void IList.Remove(object value)
	{
		throw new NotSupportedException();
	}

	void IList.RemoveAt(int index)
	{
		throw new NotSupportedException();
	}

	void IList.Clear()
	{
		throw new NotSupportedException();
	}

	void ICollection.CopyTo(Array array, int index)
	{
		foreach (object item in this)
		{
			array.SetValue(item, index++);
		}
	}

	bool ICollection.IsSynchronized
	{
		get
		{
			return false;
		}
	}

	object ICollection.SyncRoot
	{
		get
		{
			return this;
		}
	}

	#endregion
}
