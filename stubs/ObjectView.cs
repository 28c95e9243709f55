// Stand-in for Equin.ApplicationFramework.ObjectView<T>, the item wrapper of the ObjectView
// list-view library (BindingListView), which no registry serves. Only what the program calls.
namespace Equin.ApplicationFramework
{
	/// <summary>
	/// Wraps one item of a list view. Two views are equal when they wrap equal items.
	/// </summary>
	public class ObjectView<T>
	{
		private T _object;

		public ObjectView(T item)
		{
			_object = item;
		}

		public T Object
		{
			get
			{
				return _object;
			}
		}

		public override bool Equals(object obj)
		{
			ObjectView<T> other = obj as ObjectView<T>;
			if (other == null)
			{
				return false;
			}
			return object.Equals(_object, other._object);
		}

		public override int GetHashCode()
		{
			return _object == null ? 0 : _object.GetHashCode();
		}
	}
}
