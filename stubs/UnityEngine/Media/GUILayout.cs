// Stand-in for the Unity engine: immediate-mode GUI controls with no screen to draw on or input to take.
namespace UnityEngine
{
	public static class GUILayout
	{
		public static string TextField(string text)
		{
			return text;
		}

		public static bool Button(string text)
		{
			return false;
		}
	}
}
