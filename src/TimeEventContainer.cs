using System.Collections.Generic;

/// <summary>
/// Time events kept in order of their bar position.
/// </summary>
public class TimeEventContainer {

	private readonly List<TimeEvent> _events = new List<TimeEvent> ();

	public int Count {
		get {
			return _events.Count;
		}
	}

	public TimeEvent this[int index] {
		get {
			return _events[index];
		}
	}

	/// <summary>
	/// Inserts the event after those at the same or an earlier position.
	/// </summary>
	public void Push (TimeEvent evt) {
		_events.Insert (IndexOf (evt.barPosition, true), evt);
	}

	/// <summary>
	/// Index of the first event at or after position (after it, when after is true).
	/// </summary>
	public int IndexOf (float position, bool after = false) {
		int lo = 0, hi = _events.Count;
		while (lo < hi) {
			int m = (lo + hi) / 2;
			float p = _events[m].barPosition;
			if (p < position || (after && p == position)) lo = m + 1;
			else hi = m;
		}
		return lo;
	}

}
