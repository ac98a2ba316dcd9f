using System.Collections.Generic;

/// <summary>
/// A unit of the engine's chain. The engine calls process once a block; time events handed in by a
/// sequencer are applied at their frame within the block, between runs of processSignals.
/// </summary>
public abstract class SignalProcessor {

	private readonly List<TimeEvent> _events = new List<TimeEvent> ();
	private readonly List<int> _offsets = new List<int> ();

	/// <summary>
	/// Queues an event for the next block, at offset frames into it.
	/// </summary>
	public void addTimeEvent (TimeEvent evt, int offset) {
		int i = _offsets.Count;
		while (i > 0 && _offsets[i - 1] > offset) i--;
		_events.Insert (i, evt);
		_offsets.Insert (i, offset);
	}

	public void process (int numSignals) {
		int position = 0;
		for (int i = 0; i < _events.Count; i++) {
			int offset = System.Math.Min (System.Math.Max (_offsets[i], 0), numSignals);
			if (offset > position) {
				processSignals (offset - position);
				position = offset;
			}
			processTimeEvent (_events[i]);
		}
		_events.Clear ();
		_offsets.Clear ();
		if (position < numSignals) processSignals (numSignals - position);
	}

	protected abstract void processSignals (int numSignals);

	protected virtual void processTimeEvent (TimeEvent evt) {}

	public virtual void reset () {
		_events.Clear ();
		_offsets.Clear ();
	}

}
