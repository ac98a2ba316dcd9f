using System.Collections.Generic;

/// <summary>
/// A named value that tells its observers when it changes.
/// </summary>
public class Parameter {

	private float _value;
	private readonly List<IParameterObserver> _observers = new List<IParameterObserver> ();

	public Parameter (string name, float value) {
		_value = value;
	}

	public float value {
		get {
			return _value;
		}
		set {
			if (_value == value) return;
			_value = value;
			for (int i = 0; i < _observers.Count; i++) {
				_observers[i].onParameterChanged (this);
			}
		}
	}

	public void addObserver (IParameterObserver observer) {
		if (!_observers.Contains (observer)) _observers.Add (observer);
	}

}
