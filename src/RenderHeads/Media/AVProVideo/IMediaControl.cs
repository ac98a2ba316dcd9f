// Stand-in for AVPro Video: control of the open media.
namespace RenderHeads.Media.AVProVideo
{
	public interface IMediaControl
	{
		void Seek(float timeMs);
		bool IsSeeking();
		bool IsBuffering();
		float GetCurrentTimeMs();
	}
}
