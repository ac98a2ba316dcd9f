// Stand-in for the Android Native Audio plugin's player: a device, so there is no Android media player to pause.
namespace PelviNia.AndroidNativeAudio
{
	public static class ANAMusic
	{
		public static void OnApplicationPause(bool isPaused) { }
	}
}
