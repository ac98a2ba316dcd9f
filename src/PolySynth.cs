/// <summary>
/// Polyphonic synthesizer
/// </summary>
public class PolySynth : SignalProcessor {

	//
	// overview
	//
	
	/**
	 * var eng:AudioEngine = new AudioEngine ();
	 * var synth:PolySynth = new PolySynth (SampleSynthSignalSource.FACTORY);
	 * synth.connect (eng.timeInput);
	 * eng.connectOutputBuffer (synth.signalOutput);
	 */

	//
	// variables
	//
	
	/// <summary>
	/// An output buffer.
	/// </summary>
	public readonly SignalBuffer signalOutput = new SignalBuffer (0);
	/// <summary>
	/// A volume parameter.
	/// </summary>
	public readonly Parameter paramVolume = new Parameter ("volume", 1);
	private readonly ObjectPoolList<IPolySynthVoice> _activeVoices = new ObjectPoolList<IPolySynthVoice> (32, 32);
	private IPolySynthVoiceFactory _voicefactory;

		
	/// <summary>
	/// Create a new PolySynth instance.
	/// </summary>
	/// <param name='voicefactory'>
	/// A syntheis voice generator.
	/// </param>
	public PolySynth (IPolySynthVoiceFactory voicefactory) {
		_voicefactory = voicefactory;
	}

	public IPolySynthVoiceFactory voiceFactory {
		get {
			return _voicefactory;
		}
	}

	public void clear () {
		while(_activeVoices.Count > 0) {
			_activeVoices.PopFirst().dispose();
		}
	}
		
	protected override void processTimeEvent (TimeEvent evt) {
		if(evt is TimeEventNote) startVoice (evt as TimeEventNote);
	}
		
	public void startVoice (TimeEventNote evt) {
		IPolySynthVoice voice = _activeVoices.GetRecycledObject();
		// 再利用可能なオブジェクトがある場合
		if (voice != null) {
			voice = _voicefactory.recycle(voice, evt);
		} else {
			voice = _voicefactory.create(evt);
		}

		voice.start(evt);
		_activeVoices.AddObject(voice);
	}
		
	protected override void processSignals (int numSignals) {
		signalOutput.zero(numSignals);
		Signal outSignal = signalOutput.current;
		int i = _activeVoices.Count;
		while (--i > -1) {
			if(_activeVoices.ObjectAt(i).processAdd(outSignal, numSignals)) {
				// remove
				_activeVoices.RemoveAt(i);
			}
		}
		
		signalOutput.multiply(numSignals, paramVolume.value);
		signalOutput.advancePointer(numSignals);
	}

	public override void reset () {
		base.reset ();
		signalOutput.zero (signalOutput.vector.Length);
		_activeVoices.TrashAll();
	}

}
