// Stand-in for the Unity engine: cameras, each seeing the whole screen.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (Camera camera in FindObjectsOfType<Camera>())
					if (camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera") return camera;
				return null;
			}
		}

		public Rect pixelRect
		{
			get { return new Rect(0, 0, Screen.width, Screen.height); }
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);
		}

		// The stand-in draws no 3D view: its world units are screen pixels.
		public Vector3 WorldToViewportPoint(Vector3 position) => ScreenToViewportPoint(position);
	}
}
