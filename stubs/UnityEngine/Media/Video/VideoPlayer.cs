// Stand-in for the Unity engine: a video player component that shows nothing.
namespace UnityEngine.Video
{
	public class VideoPlayer : Behaviour
	{
	}
}
