// Stand-in for the Unity engine: graphics quality settings, kept as set.
namespace UnityEngine
{
	public static class QualitySettings
	{
		public static int vSyncCount { get; set; } = 1;
	}
}
