// Stand-in for AVPro Video: the media player's event (kept beside the vendored ErrorCode it carries).
using UnityEngine.Events;

namespace RenderHeads.Media.AVProVideo
{
	public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
	{
		public enum EventType
		{
			MetaDataReady,
			Started,
			FinishedPlaying,
			Error,
			Stalled,
			Unstalled,
			StartedSeeking,
			FinishedSeeking,
			StartedBuffering,
			FinishedBuffering,
		}
	}
}
