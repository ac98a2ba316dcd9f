/// <summary>
/// Format of the audio engine's signal: its rate, channel count and processing block length.
/// </summary>
public static class Constants {

	public const int samplingRate = 44100;
	public const int numChannels = 2;
	/// <summary>
	/// Frames per processing block; signal buffers made after a change take the new length.
	/// </summary>
	public static int blockSize = 1024;

}
