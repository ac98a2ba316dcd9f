// Stand-in for AVPro Video: what is known of the open media.
namespace RenderHeads.Media.AVProVideo
{
	public interface IMediaInfo
	{
		float GetDurationMs();
	}
}
