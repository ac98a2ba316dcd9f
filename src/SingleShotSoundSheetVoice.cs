/*
 * Plays the stereo sample registered for a note, scaled by velocity. start sets a sustain counter
 * from the note's bar duration. After it runs out, a linear fade over RELEASE_DURATION frames
 * follows. processAdd returns true at the end of the sample or of the fade so the voice can be
 * removed.
 */
using UnityEngine;

public class SingleShotSoundSheetVoice : IPolySynthVoice {

	//
	// variables
	//
	
	private const int RELEASE_DURATION = 8820;
	private int _position;
	private int _end;
	private int _envelopePointer;
	private ISingleShotSoundSheet _sheet;
	private float _velocity;
	private int _note;
	private float[] _samples;

	private readonly Engine engine = Engine.Instance;

	//
	// constructor
	//

	public SingleShotSoundSheetVoice (ISingleShotSoundSheet sheet) {
		_sheet = sheet;
	}

	//
	// public
	//
	
	public void start (TimeEvent evt) {
		_note = (evt as TimeEventNote).note;
		_position = 0;
		_samples = _sheet.getSamples(_note);
		// Frames are interleaved, and the reads of samples[j] and samples[j + 1] below take the
		// first two channels of each frame.
		_end = _samples.Length / Constants.numChannels;
		_velocity = (evt as TimeEventNote).velocity;
		_envelopePointer = (int) TimeConversion.barsToNumSamples((evt as TimeEventNote).barDuration, engine.bpm, engine.beatsPerBar);
	}

	public void stop () {
		
	}

	public bool processAdd (Signal current, int numSignals) {
		float[] samples = _samples;
		float envelope;
		int j;
		float l, r;
		
		for (int i=0; i < numSignals; i ++) {
			// fin
			if (_position >= _end) {
				return true;
			}
			
			// envelope
			if (0 < _envelopePointer --) {
				envelope = 1f;
			} else if (- RELEASE_DURATION > _envelopePointer) {
				return true;
			} else {
				// The pointer runs from 0 down to -RELEASE_DURATION, so the envelope falls
				// linearly from 1 to 0: at -4410 it is 0.5.
				envelope = 1f + _envelopePointer / (float) RELEASE_DURATION;
			}
			
			envelope *= _velocity;
			
			j = _position * Constants.numChannels;
			l = samples[j];
			r = samples[j + 1];
			
			current.l += l * envelope;
			current.r += r * envelope;
			
			current = current.next;
			_position ++;
		}
		return false;
	}

	public void dispose () {
		_sheet = null;
	}

	/// <summary>
	/// The sheet is cleared too, so a recycled voice needs setSheet before start, as the factory
	/// does.
	/// </summary>
	public void reset () {
		_position = 0;
		_end = 0;
		_envelopePointer = 0;
		_sheet = null;
		_velocity = 0;
		_note = 0;
		_samples = null;
	}

	public void setSheet (ISingleShotSoundSheet sheet) {
		_sheet = sheet;
	}

}
