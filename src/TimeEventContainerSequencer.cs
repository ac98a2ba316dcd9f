/// <summary>
/// Hands the events of a container to timeEventTarget as the engine's bar position passes them,
/// each at its frame within the block.
/// </summary>
public class TimeEventContainerSequencer : SignalProcessor {

	public SignalProcessor timeEventTarget;
	private readonly TimeEventContainer _container;
	private readonly Engine _engine = Engine.Instance;

	public TimeEventContainerSequencer (TimeEventContainer container) {
		_container = container;
	}

	protected override void processSignals (int numSignals) {
		if (timeEventTarget == null) return;
		float from = _engine.barPosition;
		float length = TimeConversion.numSamplesToBars (numSignals, _engine.bpm, _engine.beatsPerBar);
		for (int i = _container.IndexOf (from); i < _container.Count; i++) {
			TimeEvent evt = _container[i];
			if (evt.barPosition >= from + length) break;
			timeEventTarget.addTimeEvent (evt, (int) ((evt.barPosition - from) / length * numSignals));
		}
	}

}
