using System.Collections.Generic;

/// <summary>
/// A list of objects in use plus a pool of removed ones kept for reuse.
/// </summary>
public class ObjectPoolList<T> where T : class {

	private readonly List<T> _objects;
	private readonly Stack<T> _recycled;
	private readonly int _maxRecycled;

	/// <param name="capacity">Initial room for objects in use.</param>
	/// <param name="maxRecycled">The most removed objects kept for reuse.</param>
	public ObjectPoolList (int capacity, int maxRecycled) {
		_objects = new List<T> (capacity);
		_recycled = new Stack<T> (maxRecycled);
		_maxRecycled = maxRecycled;
	}

	public int Count {
		get {
			return _objects.Count;
		}
	}

	public T ObjectAt (int index) {
		return _objects[index];
	}

	public void AddObject (T obj) {
		_objects.Add (obj);
	}

	/// <summary>
	/// Takes an object out of the pool, or null when it is empty.
	/// </summary>
	public T GetRecycledObject () {
		return _recycled.Count > 0 ? _recycled.Pop () : null;
	}

	/// <summary>
	/// Moves the object at index to the pool.
	/// </summary>
	public void RemoveAt (int index) {
		Recycle (_objects[index]);
		_objects.RemoveAt (index);
	}

	/// <summary>
	/// Removes the first object and hands it to the caller instead of the pool.
	/// </summary>
	public T PopFirst () {
		T obj = _objects[0];
		_objects.RemoveAt (0);
		return obj;
	}

	/// <summary>
	/// Moves every object in use to the pool.
	/// </summary>
	public void TrashAll () {
		for (int i = 0; i < _objects.Count; i++) {
			Recycle (_objects[i]);
		}
		_objects.Clear ();
	}

	/// <summary>
	/// Drops the objects in use and the pool.
	/// </summary>
	public void Clear () {
		_objects.Clear ();
		_recycled.Clear ();
	}

	private void Recycle (T obj) {
		if (_recycled.Count < _maxRecycled) _recycled.Push (obj);
	}

}
