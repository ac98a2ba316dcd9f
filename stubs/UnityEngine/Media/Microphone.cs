// Stand-in for the Unity engine: one "Default" microphone that records silence, its position following unscaled time.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Microphone
	{
		private const string DefaultDevice = "Default";
		private static readonly Dictionary<string, Recording> recordings = new Dictionary<string, Recording>();

		private class Recording
		{
			public AudioClip clip;
			public float start;
			public bool loop;
		}

		public static string[] devices
		{
			get { return new[] { DefaultDevice }; }
		}

		// 0 and 0: any rate is taken.
		public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
		{
			minFreq = 0;
			maxFreq = 0;
		}

		public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
		{
			string device = deviceName ?? DefaultDevice;
			if (device != DefaultDevice || lengthSec <= 0 || frequency <= 0) return null;
			AudioClip clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
			recordings[device] = new Recording { clip = clip, start = Time.unscaledTime, loop = loop };
			return clip;
		}

		public static void End(string deviceName)
		{
			recordings.Remove(deviceName ?? DefaultDevice);
		}

		public static int GetPosition(string deviceName)
		{
			Recording recording;
			if (!recordings.TryGetValue(deviceName ?? DefaultDevice, out recording)) return 0;
			int samples = recording.clip.samples;
			long frames = (long)((Time.unscaledTime - recording.start) * recording.clip.frequency);
			return recording.loop ? (int)(frames % samples) : (int)System.Math.Min(frames, samples);
		}
	}
}
