// Stand-in for the Unity engine: audio mixers keeping their exposed parameters and current snapshot; no sound is mixed.
using System.Collections.Generic;

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		private readonly Dictionary<string, float> parameters = new Dictionary<string, float>();
		private readonly Dictionary<string, AudioMixerSnapshot> snapshots = new Dictionary<string, AudioMixerSnapshot>();

		internal AudioMixerSnapshot current;

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}

		// The stand-in mixer has every snapshot asked for.
		public AudioMixerSnapshot FindSnapshot(string name)
		{
			AudioMixerSnapshot snapshot;
			if (!snapshots.TryGetValue(name, out snapshot))
				snapshots[name] = snapshot = new AudioMixerSnapshot { name = name, audioMixer = this };
			return snapshot;
		}
	}

	public class AudioMixerSnapshot : Object
	{
		internal AudioMixer audioMixer;

		public void TransitionTo(float timeToReach)
		{
			audioMixer.current = this;
		}
	}
}
