// Stand-in for AVPro Video: a media player with no decoder; media it is asked to open fail to load.
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
	public class MediaPlayer : MonoBehaviour, IMediaInfo, IMediaControl
	{
		public enum FileLocation
		{
			AbsolutePathOrURL,
		}

		private readonly MediaPlayerEvent events = new MediaPlayerEvent();
		private string path;
		private bool failPending;

		public MediaPlayerEvent Events { get { return events; } }
		public IMediaInfo Info { get { return this; } }
		public IMediaControl Control { get { return this; } }

		public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
		{
			this.path = path;
			failPending = !string.IsNullOrEmpty(path);
			return failPending;
		}

		public void CloseVideo()
		{
			path = null;
			failPending = false;
		}

		public void Play() { }
		public void Pause() { }
		public void Stop() { }

		// Reported a frame after opening, as a player reports a load failure.
		void Update()
		{
			if (!failPending) return;
			failPending = false;
			Debug.LogWarning("MediaPlayer: no video decoder here; cannot load " + path);
			events.Invoke(this, MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
		}

		public float GetDurationMs() { return 0f; }
		public void Seek(float timeMs) { }
		public bool IsSeeking() { return false; }
		public bool IsBuffering() { return false; }
		public float GetCurrentTimeMs() { return 0f; }
	}
}
