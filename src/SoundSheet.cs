/// <summary>
/// Maps MIDI notes onto fifteen equal slices of a decoded sample buffer, tied to pitches four
/// semitones apart from note 36. A note is rounded to the nearest slice and clamped to the range.
/// Setting decoder fixes the slice length used by the start, end and frequency lookups. With
/// useKeyIndex off, the whole buffer is used and a fixed frequency is reported.
/// </summary>
public class SoundSheet : ISoundSheet {

	//
	// constants
	//
	
	private const int SampleNoteCount = 15;
	private const int LowestSampleNote = 36; // c2
	private const int SampleNoteInterval = 4;
	
	public static readonly float[] FREQUENCIES = createFrequencyTable();

	private static float[] createFrequencyTable () {
		float[] frequencies = new float[SampleNoteCount];
		for (int i = 0; i < SampleNoteCount; i++) {
			frequencies[i] = ConversionUtils.noteToFrequency(LowestSampleNote + i * SampleNoteInterval);
		}
		return frequencies;
	}

	//
	// variables
	//
	
	private IAudioDecoder _decoder;
	private int _numSamplesEachKey;
	private bool _useKeyIndex = true;

	public int getNearestKeyIndexByNote(int note) {
		// Adding 0.5 rounds to the nearest slice: note 62 gives 26 / 4 + 0.5 = 7.0, which is index
		// 7, the slice for note 64.
		int keyIndex = (int)((note - LowestSampleNote) / (float)SampleNoteInterval + 0.5f);
		// overlapped range
		if (keyIndex < 0) {
			keyIndex = 0;
		} else if (keyIndex >= SampleNoteCount) {
			keyIndex = SampleNoteCount-1;
		}
		return keyIndex;
	}

	public float getFrequencyByKeyIndex(int keyIndex) {
		return _useKeyIndex ? FREQUENCIES[keyIndex] : 415.3f;
	}

	public float numSamplesEachKey {
		get {
			return _numSamplesEachKey;
		}
	}

	public IAudioDecoder decoder {
		get {
			return _decoder;
		}
		set {
			_decoder = value;
			// Frames left over after the fifteen slices are dropped by integer division, and a
			// null decoder gives zero-length slices.
			_numSamplesEachKey = _decoder != null ? _decoder.numSamples / SampleNoteCount : 0;
		}
	}

	public bool useKeyIndex {
		get {
			return _useKeyIndex;
		}
		set {
			_useKeyIndex = value;
		}
	}

	public float getStartPositionFromKeyIndex(int keyIndex) {
		return _useKeyIndex ? keyIndex * numSamplesEachKey : 0;
	}

	public float getEndPositionFromKeyIndex(int keyIndex) {
		return _useKeyIndex ? (keyIndex + 1) * numSamplesEachKey : _decoder.numSamples;
	}
}
