using System.Collections.Generic;

/// <summary>
/// Bridge to the device's native audio layer: the tuning values of the mix and of the recognisers,
/// and the microphone permission. Without a native layer it answers with the defaults below, as a
/// device that grants the microphone without a prompt would.
/// </summary>
public static class iOSAudio {

	private static readonly Dictionary<string, float> properties = new Dictionary<string, float> {
		{ "gain", 0f },
		{ "lowCut", 40f },
		{ "melodyCutoff", 200f },
		{ "chordCutoff", 80f },
		{ "bassLowCutoff", 400f },
		{ "bassHighCutoff", 2000f },
		{ "kickCutoff", 60f },
		{ "snareCutoff", 200f },
		{ "cymbalCutoff", 500f },
		{ "kickDamping", -3f },
		{ "snareDamping", -6f },
		{ "cymbalDamping", -12f },
		{ "melodyLevel", 1f },
		{ "bassLevel", 1f },
		{ "chordLevel", 0.5f },
		{ "kickLevel", 1.4f },
		{ "snareLevel", 1.2f },
		{ "cymbalLevel", 0.5f },
		{ "analysisFrameRate", 10f },
		{ "minRecognitionFrequency", 70f },
		{ "maxRecognitionFrequency", 800f },
		{ "rejectScoreThreshold", 0f },
		{ "peakThreshold", -80f },
		{ "dynamicRange", 30f },
		{ "recognitionAcceptDistance", 0.5f },
		{ "minTransientFrequency", 80f },
		{ "maxTransientFrequency", 4000f },
		{ "log", 0f },
	};

	public static void Initialize () {}

	/// <summary>
	/// A tuning value; 0 for a key the layer doesn't know.
	/// </summary>
	public static float GetProperty (string key) {
		float value;
		return properties.TryGetValue (key, out value) ? value : 0f;
	}

	public static bool IsMicrophonePermissionRequested () {
		return false;
	}

	public static bool HasMicrophonePermission () {
		return true;
	}

	public static void LaunchSettings () {}

}
