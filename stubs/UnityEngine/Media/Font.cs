// Stand-in for the Unity engine: fonts and materials, assets the app only passes around.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Font : Object
	{
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();

		public void SetTexture(string name, Texture value)
		{
			textures[name] = value;
		}
	}
}
