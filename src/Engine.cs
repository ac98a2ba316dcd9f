using System.Collections.Generic;

/// <summary>
/// The audio engine: runs its processors block by block, copies the input buffer out and moves
/// the bar position on at the tempo.
/// </summary>
public class Engine {

	public static readonly Engine Instance = new Engine ();

	public bool running;
	public long currentFrame;
	public float barPosition;
	public float bpm = 120f;
	public float beatsPerBar = 4f;
	/// <summary>
	/// The buffer whose signal the engine renders.
	/// </summary>
	public SignalBuffer input;
	public readonly List<SignalProcessor> processors = new List<SignalProcessor> ();

	/// <summary>
	/// Adds whole blocks of the engine's output into data, interleaved over channels.
	/// </summary>
	public void render (float[] data, int channels) {
		if (!running) return;
		int blockSize = Constants.blockSize;
		for (int offset = 0; offset + blockSize <= data.Length / channels; offset += blockSize) {
			for (int i = 0; i < processors.Count; i++) {
				processors[i].process (blockSize);
			}
			if (input != null) {
				Signal s = input.current;
				for (int i = 0; i < blockSize; i++) {
					int j = (offset + i) * channels;
					if (channels > 1) {
						data[j] += s.l;
						data[j + 1] += s.r;
					} else {
						data[j] += 0.5f * (s.l + s.r);
					}
					s = s.next;
				}
			}
			barPosition += TimeConversion.numSamplesToBars (blockSize, bpm, beatsPerBar);
			currentFrame += blockSize;
		}
	}

}
