/*
 * Holds ObjectView entries, each paired with its source list and an int index, and finds them by
 * list and index, by wrapped object, or by view. The object and view lookups and the Contains
 * checks skip any pair whose index is negative. ToViews and the view enumerator return every pair
 * in list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Equin.ApplicationFramework;

internal sealed class ObjectViewCollection<T> : List<KeyValuePair<ObjectViewEntry<T>, int>>
{
	public void AddEntry(IList items, ObjectView<T> view, int index)
	{
		Add(new KeyValuePair<ObjectViewEntry<T>, int>(new ObjectViewEntry<T>(items, view), index));
	}

	public int IndexOfEntry(IList items, int index)
	{
		for (int i = 0; i < Count; i++)
		{
			// The list is matched by reference, so an equal but distinct list does not match.
			if (this[i].Key.GetItems() == items && this[i].Value == index)
			{
				return i;
			}
		}
		return -1;
	}

	public int IndexOfObject(T item)
	{
		for (int i = 0; i < Count; i++)
		{
			// The first matching pair wins, and the wrapped object's Equals decides the match.
			if (this[i].Key.GetView().Object.Equals(item) && this[i].Value > -1)
			{
				return i;
			}
		}
		return -1;
	}

	public int IndexOfView(ObjectView<T> view)
	{
		for (int i = 0; i < Count; i++)
		{
			if (this[i].Key.GetView().Equals(view) && this[i].Value > -1)
			{
				return i;
			}
		}
		return -1;
	}

	public bool ContainsObject(T item)
	{
		return IndexOfObject(item) != -1;
	}

	public bool ContainsView(ObjectView<T> view)
	{
		return IndexOfView(view) != -1;
	}

	public ObjectView<T>[] ToViews()
	{
		return ConvertAll<ObjectView<T>>(delegate(KeyValuePair<ObjectViewEntry<T>, int> pair)
		{
			return pair.Key.GetView();
		}).ToArray();
	}

	public IEnumerator<ObjectView<T>> GetViewEnumerator()
	{
		ObjectViewEnumerator enumerator = new ObjectViewEnumerator(0);
		enumerator.Owner = this;
		return enumerator;
	}

	/// <summary>
	/// Walks Owner's views in order, starting at the index given to the constructor.
	/// </summary>
	internal sealed class ObjectViewEnumerator : IEnumerator<ObjectView<T>>
	{
		public ObjectViewCollection<T> Owner;
		private int _start;
		private int _next;
		private ObjectView<T> _current;

		public ObjectViewEnumerator(int start)
		{
			_start = start;
			_next = start;
		}

		public ObjectView<T> Current
		{
			get
			{
				return _current;
			}
		}

		object IEnumerator.Current
		{
			get
			{
				return _current;
			}
		}

		public bool MoveNext()
		{
			// Count is read on each call, so pairs added or removed during enumeration change what
			// is returned; Owner must be set before the first call.
			if (_next < 0 || _next >= Owner.Count)
			{
				_current = null;
				return false;
			}
			_current = Owner[_next].Key.GetView();
			_next++;
			return true;
		}

		public void Reset()
		{
			_next = _start;
			_current = null;
		}

		public void Dispose()
		{
		}
	}
}
