/// <summary>
/// Wraps an interleaved sample array and derives its frame count by dividing the array length by
/// Constants.numChannels.
/// </summary>
public class AudioDecoder : IAudioDecoder {

	//
	// variables
	//
	
	private readonly float[] _samples;
	private readonly int _numSamples;

	public AudioDecoder (float[] samples) {
		_samples		= samples;
		// Integer division drops any trailing partial frame.
		_numSamples		= _samples.Length / Constants.numChannels;
	}

	public float[] samples {
		get {
			return _samples;
		}
	}

	public int numSamples {
		get {
			return _numSamples;
		}
	}
}
