/*
 * Maps MIDI notes onto seven equal slices of a decoded sample buffer, each slice tied to one pitch
 * from Notes. Setting decoder recomputes the slice length. The index from getNearestKeyIndexByNote
 * then feeds the start, end and frequency lookups. With useKeyIndex off, the whole buffer and the
 * last table frequency are used instead.
 */
using System;

public class BackingSoundSheet : ISoundSheet {

	//
	// constants
	//
	
	public static readonly int[] Notes = {64, 65, 67, 69, 71, 72, 74};
	public static readonly float[] IndexToFrequency = CreateIndexToFrequencyTable();

	private static float[] CreateIndexToFrequencyTable() {
		float[] indexOfNoteToFrequency = new float[Notes.Length];
		for (int i=0; i<Notes.Length; i++) {
			indexOfNoteToFrequency[i] = ConversionUtils.noteToFrequency (Notes [i]);
		}
		return indexOfNoteToFrequency;
	}

	//
	// variables
	//
	
	private IAudioDecoder _decoder;
	private int _numSamplesEachKey;
	private bool _useKeyIndex = true;

	public int getNearestKeyIndexByNote(int note) {
		int nearestKeyIndex = 0;
		for (int i=0; i<Notes.Length; i++) {
			// Strict less-than keeps the lower key on ties: note 66 is one away from both 65 and
			// 67 and resolves to index 1.
			if (Math.Abs(Notes [i] - note) < Math.Abs(Notes [nearestKeyIndex] - note)) {
				nearestKeyIndex = i;
			}
		}
		return nearestKeyIndex;
	}

	public float getFrequencyByKeyIndex(int keyIndex) {
		return _useKeyIndex ? IndexToFrequency[keyIndex] : IndexToFrequency[IndexToFrequency.Length-1];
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
			// A null decoder gives zero-length slices, and integer division drops any frames left
			// over after the seven slices.
			_numSamplesEachKey = _decoder != null ? _decoder.numSamples / Notes.Length : 0;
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
