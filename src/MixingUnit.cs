/// <summary>
/// Mixes the connected stereo input buffers into signalOutput. Each input is scaled by its own gain
/// and an equal-power pan, and the whole mix by a master gain that setGain can ramp over time.
/// processSignals writes the first connected input with processReplace and adds the rest with
/// processAdd, and zeroes the output when none is connected. Both helpers replay the same
/// master-gain ramp from the stored state. The stored gain and frame count advance only after the
/// inputs are done, so each input in a block sees the same ramp.
/// </summary>
public class MixingUnit : SignalProcessor {

	//
	// overview
	//
	
	/**
	 * var eng:AudioEngine = new AudioEngine ();
	 * var mix:MixingUnit = new MixingUnit (2);
	 * var sin:ISignalSource = new SinewaveSignalsource (440);
	 * var sinBuf:SignalBuffer = new SignalBuffer (2048);
	 * var saw:ISignalSource = new SawtoothSignalsource (220);
	 * var sawBuf:SignalBuffer = new SignalBuffer (2048);
	 * mix.connectAt (sinBuf, 0);
	 * mix.connectAt (sawBuf, 1);
	 * eng.connectOutputBuffer (mix.signalOutput);
	 * sin.process (2048);
	 * saw.process (2048);
	 */

	//
	// constant
	//
	
	public const float DefaultGain = 0.7f;
	
	//
	// variables
	//
	
	private int _numInputs;
	private SignalBuffer[] _inputs;
	private float[] _gains;
	private float[] _pans;
	private float _gainStep;
	private int _fadeFrames;
	public readonly SignalBuffer signalOutput = new SignalBuffer (0);
	private float _gain = 1f;

	//
	// constructor
	//
	
	public MixingUnit (int numInputs) {
		_numInputs = numInputs;
		_inputs = new SignalBuffer[numInputs];
		_gains = new float[numInputs];
		_pans = new float[numInputs];
		for (int i = 0; i < numInputs; i++) {
			_gains [i] = DefaultGain;
		}
	}
	
	//
	// public
	//

	public int numInputs {
		get {
			return _numInputs;
		}
	}
	
	public void connectAt (SignalBuffer output, int index) {
		_inputs[index] = output;
	}
	
	public void disconnectAt (int index) {
		_inputs[index] = null;
	}

	public void setGainAt (float gain, int index) {
		_gains[index] = gain;
	}

	public float getGainAt (int index) {
		return _gains[index];
	}

	public void setPanAt (float pan, int index) {
		_pans[index] = pan;
	}
	
	public float getPanAt (int index) {
		return _pans[index];
	}

	public void setGain (float gain, float time = 0) {
		if (time > 0) {
			// The fade is counted in sample frames: 0.5 seconds at a 44100 rate is 22050 frames,
			// and the step spreads the gain change evenly across them.
			_fadeFrames = UnityEngine.Mathf.RoundToInt (time * Constants.samplingRate);
			_gainStep = (gain - _gain) / _fadeFrames;
		} else {
			_gain = gain;
			_gainStep = 0;
			_fadeFrames = 0;
		}
	}

	public float getGain () {
		return _gain;
	}
	
	public bool isChangingGain () {
		return _fadeFrames > 0;
	}

	protected override void processSignals (int numSignals) {
		SignalBuffer inputBuffer = null;
		bool isFirst = true;
		Signal outSignal = signalOutput.current;
		
		for (int j = _inputs.Length, i = 0; i < j; i ++) {
			inputBuffer = _inputs[i];
			if (inputBuffer == null) continue;
			
			// Pan from -1 to 1 maps to an angle from 0 to a quarter turn, and cos and sin then
			// give equal-power gains: pan 0 yields about 0.707 on each side, and -1 gives left
			// only.
			float panRad = (_pans[i] + 1f) * 3.1415926f * 0.25f; // range: 0 to PI*0.5
			float gain = _gains[i];
			float gainL = (float) System.Math.Cos (panRad) * gain;
			float gainR = (float) System.Math.Sin (panRad) * gain;
			if (isFirst) {
				processReplace (inputBuffer.current, outSignal, numSignals, gainL, gainR);
				isFirst = false;
			} else {
				processAdd (inputBuffer.current, outSignal, numSignals, gainL, gainR);
			}
		}
		
		// With no input connected, the output is silenced rather than left holding old samples.
		if (isFirst) {
			signalOutput.zero (numSignals);
		}
		
		if (_fadeFrames > 0) {
			// Min caps the last block so the gain lands on the target: with 100 frames left and a
			// 256-frame block, only 100 steps are added. The count then goes negative, which
			// isChangingGain treats as finished.
			_gain += System.Math.Min (numSignals, _fadeFrames) * _gainStep;
			_fadeFrames -= numSignals;
		}
	}

	private void processReplace (Signal inp, Signal outSignal, int numSignals, float gainL, float gainR) {
		// Local copies let every input replay the ramp from the same starting point within a
		// block.
		float fade = _fadeFrames;
		float gain = _gain;
		for (int i = 0; i < numSignals; i++) {
			if (fade > 0) {
				gain += _gainStep;
				fade -= 1;
			}
			outSignal.l = gain * inp.l * gainL;
			outSignal.r = gain * inp.r * gainR;
			outSignal = outSignal.next;
			inp = inp.next;
		}
	}
	
	private void processAdd (Signal inp, Signal outSignal, int numSignals, float gainL, float gainR) {
		float fade = _fadeFrames;
		float gain = _gain;
		for (int i = 0; i < numSignals; i++) {
			if (fade > 0) {
				gain += _gainStep;
				fade -= 1;
			}
			outSignal.l += gain * inp.l * gainL;
			outSignal.r += gain * inp.r * gainR;
			outSignal = outSignal.next;
			inp = inp.next;
		}
	}

	public override void reset () {
		base.reset ();
		// Master gain returns to 1 and any fade is cancelled; per-input gains and pans are not
		// touched here.
		signalOutput.zero (signalOutput.vector.Length);
		_fadeFrames = 0;
		_gainStep = 0;
		_gain = 1f;
	}

}
