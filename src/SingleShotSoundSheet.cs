using System.Collections.Generic;

public class SingleShotSoundSheet : ISingleShotSoundSheet {

	//
	// variables
	//
	
	private Dictionary<int, float[]> _soundBank;

	public SingleShotSoundSheet () {
		_soundBank = new Dictionary<int, float[]> ();
	}

	//
	// public
	//
	
	/// <summary>
	/// Register a sound to particular note.
	/// </summary>
	public void addSound (int note, float[] samples) {
		_soundBank.Add(note, samples);
	}
	
	/// <summary>
	/// Remove all sounds.
	/// </summary>
	public void clearSounds () {
		_soundBank.Clear();
	}

	/// <summary>
	/// Get a sound samples as an array.
	/// </summary>
	/// <param name="note">a MIDI note number</param>
	public float[] getSamples (int note) {
		return _soundBank[note];
	}

	public Dictionary<int, float[]> soundBank {
		get {
			return _soundBank;
		}
		set {
			_soundBank = value;
		}
	}

}
