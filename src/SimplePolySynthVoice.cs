/*
 * Sine voice that plays a note's pitch for the note's length in bars. The length is converted to
 * samples with the engine's tempo and meter when start runs. processAdd mixes into the caller's
 * signal chain and returns true once the sample count runs out, which PolySynth uses to remove the
 * voice.
 */
using UnityEngine;

/// <summary>
/// A simple sinewave synthesiser as a test.
/// </summary>
public class SimplePolySynthVoice: IPolySynthVoice {

	//
	// variables
	//
	
	private const float volume = 0.2f;
	private float _phase;
	private float _phaseIncr;
	private int _duration;
	private int _remaining;

	private readonly Engine engine = Engine.Instance;

	//
	// constructor
	//

	public SimplePolySynthVoice () {}
		
	//
	// public
	//

	public void start (TimeEvent evt) {
		TimeEventNote note = evt as TimeEventNote;
		_phase = 0;
		_phaseIncr = ConversionUtils.noteToFrequency(note.note) / Constants.samplingRate;
		_duration = _remaining = (int)TimeConversion.barsToNumSamples(note.barDuration, engine.bpm, engine.beatsPerBar);
	}

	public void stop () {
		
	}

	public bool processAdd (Signal current, int numSignals) {
		float env;
		float val;
		
		for (int j = 0; j < numSignals; j ++) {
			if (_remaining > 0) {
				// The envelope is 1 minus the square of (remaining / duration - 1): with duration
				// 4 it gives 0.9375, then falls to 0 at the final frame.
				env = -- _remaining / (float) _duration - 1f;
				env = 1f - env * env;
				val = WaveFunction.biSinus (_phase) * env * volume;
				current.l += val;
				current.r += val;
				current = current.next;
				_phase += _phaseIncr;
				// Wrapping keeps the phase in the range 0 to 1.
				if (_phase >= 1f) _phase --;
			} else return true;
		}
		
		return false;
	}

	public void dispose () {
		
	}

	public void reset () {
		_phase = 0;
		_phaseIncr = 0;
		_duration = 0;
		_remaining = 0;
	}
}
