// Stand-in for the Unity engine: canvases and their groups and renderers, as plain state holders.
namespace UnityEngine
{
	public class Canvas : Behaviour
	{
		public Camera worldCamera { get; set; }
	}

	public class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public class CanvasRenderer : Component
	{
		private float alpha = 1f;

		public void SetAlpha(float alpha)
		{
			this.alpha = alpha;
		}
	}
}
