/// <summary>
/// Converts between bars, milliseconds and samples at a tempo (bpm) and a bar length in beats.
/// </summary>
public static class TimeConversion {

	public static float millisToBars (float millis, float bpm, float beatsPerBar) {
		return millis * bpm / (60000f * beatsPerBar);
	}

	public static float barsToMillis (float bars, float bpm, float beatsPerBar) {
		return bars * beatsPerBar * 60000f / bpm;
	}

	public static double barsToMillis (double bars, double bpm, double beatsPerBar) {
		return bars * beatsPerBar * 60000.0 / bpm;
	}

	public static double barsToNumSamples (float bars, float bpm, float beatsPerBar) {
		return (double) bars * beatsPerBar * 60.0 / bpm * Constants.samplingRate;
	}

	public static float numSamplesToBars (int numSamples, float bpm, float beatsPerBar) {
		return (float) (numSamples * (double) bpm / (60.0 * beatsPerBar * Constants.samplingRate));
	}

}
