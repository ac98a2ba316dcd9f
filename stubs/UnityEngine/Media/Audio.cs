// Stand-in for the Unity engine: audio clips as sample arrays, and sources whose playback only advances a position.
using System;
using System.IO;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		private float[] data;

		public int samples { get; private set; }
		public int channels { get; private set; }
		public int frequency { get; private set; }

		internal float length
		{
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
		}

		// Interleaved samples from frame offsetSamples on, wrapping round at the end as a looping clip does.
		public bool GetData(float[] data, int offsetSamples)
		{
			if (this.data.Length == 0) return false;
			for (int i = 0; i < data.Length; i++)
				data[i] = this.data[(offsetSamples * channels + i) % this.data.Length];
			return true;
		}

		public bool LoadAudioData()
		{
			return true;
		}

		public bool UnloadAudioData()
		{
			return true;
		}

		// The app reads clips as interleaved stereo at 44.1 kHz, the form its sample banks were built in: a plain
		// mono or low-rate WAV is imported in that form, upmixed and resampled.
		internal static AudioClip FromWav(string name, Stream stream)
		{
			const int Rate = 44100;
			using (var reader = new WaveFileReader(stream))
			{
				ISampleProvider provider = reader.ToSampleProvider();
				if (provider.WaveFormat.Channels == 1) provider = new MonoToStereoSampleProvider(provider);
				if (provider.WaveFormat.SampleRate != Rate) provider = new WdlResamplingSampleProvider(provider, Rate);
				var frames = (int)(reader.Length / reader.WaveFormat.BlockAlign * Rate / reader.WaveFormat.SampleRate);
				AudioClip clip = Create(name, frames, provider.WaveFormat.Channels, Rate, false);
				int read = 0, n;
				while (read < clip.data.Length && (n = provider.Read(clip.data, read, clip.data.Length - read)) > 0) read += n;
				return clip;
			}
		}
	}

	public class AudioSource : Behaviour
	{
		private AudioClip audioClip;
		private bool playing;
		private float position;
		private float mark;

		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;

		public AudioClip clip
		{
			get { return audioClip; }
			set
			{
				audioClip = value;
				playing = false;
				position = 0f;
			}
		}

		public bool isPlaying
		{
			get
			{
				Advance();
				return playing;
			}
		}

		public void Play()
		{
			if (audioClip == null) return;
			playing = true;
			position = 0f;
			mark = Time.unscaledTime;
		}

		public void Stop()
		{
			playing = false;
			position = 0f;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }

		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }

		private void Advance()
		{
			if (!playing) return;
			float now = Time.unscaledTime;
			position += now - mark;
			mark = now;
			float length = audioClip.length;
			if (position < length) return;
			if (loop && length > 0f)
			{
				position %= length;
			}
			else
			{
				playing = false;
				position = 0f;
			}
		}
	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}

	public static class AudioSettings
	{
		public static int outputSampleRate
		{
			get { return 48000; }
		}

		public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
		{
			bufferLength = 1024;
			numBuffers = 4;
		}
	}
}
