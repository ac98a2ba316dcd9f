// Stand-in for the Unity engine: fonts with their glyphs, and materials.
using System.Collections.Generic;

namespace UnityEngine
{
	// A font of glyphs on a texture, as a custom font asset has.
	public class Font : Object
	{
		public CharacterInfo[] characterInfo { get; set; } = new CharacterInfo[0];

		public bool GetCharacterInfo(char ch, out CharacterInfo info)
		{
			foreach (CharacterInfo glyph in characterInfo)
				if (glyph.index == ch)
				{
					info = glyph;
					return true;
				}
			info = default(CharacterInfo);
			return false;
		}
	}

	// A glyph: its place on the font texture and its size and offset in pixels.
	public struct CharacterInfo
	{
		public int index;
		public int advance;
		public int glyphWidth;
		public int glyphHeight;
		public int minX;
		public int minY;
		public Vector2 uvBottomLeft;
		public Vector2 uvTopRight;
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
