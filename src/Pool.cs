/*
 * A keyed object pool in which Get returns the live object for a key, reuses an inactive one, or
 * creates one, calling Activate whenever it hands out an object that was not live. Remove and
 * Clear deactivate live objects and stack them for reuse, and Flush destroys every stacked object.
 */
using System;
using System.Collections.Generic;

public class Pool<K, V> {
	private Func<K, V> Create;
	private Action<K, V> Activate;
	private Action<K, V> Deactivate;
	private Action<V> Destroy;
	private Dictionary<K, V> keyToActive;
	private Stack<V> inactivePool;

	public Pool(int capacity,
			    Func<K, V> create,
			    Action<K, V> activate,
			    Action<K, V> deactivate,
			    Action<V> destroy) {
		this.Create = create;
		this.Activate = activate;
		this.Deactivate = deactivate;
		this.Destroy = destroy;
		this.keyToActive = new Dictionary<K, V>(capacity);
		this.inactivePool = new Stack<V>(capacity);
	}

	public IEnumerable<V> Items {
		get {
			return keyToActive.Values;
		}
	}

	public V Get(K key) {
		if (keyToActive.ContainsKey(key)) {
			return keyToActive[key];
		} else if (inactivePool.Count > 0) {
			// A popped object may have served any earlier key, so Activate must prepare it for the
			// new one.
			V v = inactivePool.Pop();
			keyToActive[key] = v;
			Activate(key, v);
			return keyToActive[key];
		}

		V created = Create(key);
		keyToActive[key] = created;
		Activate(key, created);
		return keyToActive[key];
	}

    public void Remove(K key) {
		// Throws KeyNotFoundException if the key is not live.
		Deactivate(key, keyToActive[key]);
		inactivePool.Push(keyToActive[key]);
		keyToActive.Remove(key);
	}

	public bool Contains(K key) {
        return keyToActive.ContainsKey(key);
	}

	public void Clear() {
	    foreach (var key in keyToActive.Keys) {
            V value = keyToActive[key];
            Deactivate(key, value);
        }
	
	    // The values are copied first because the dictionary is emptied on the next line.
	    List<V> list = new List<V>(keyToActive.Values);
	    keyToActive.Clear();
	
	    foreach (var value in list) {
	        inactivePool.Push(value);
	    }
	}

	public void Flush() {
        foreach (V v in inactivePool)
        {
            Destroy(v);
        }
        inactivePool.Clear();
    }
}
