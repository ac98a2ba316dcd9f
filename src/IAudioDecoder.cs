/// <summary>
/// Decoded audio: interleaved stereo samples and their frame count.
/// </summary>
public interface IAudioDecoder {

	float[] samples { get; }

	int numSamples { get; }

}
