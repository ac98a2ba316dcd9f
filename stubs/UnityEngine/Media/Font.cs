// Stand-in for the Unity engine: fonts with their glyphs (read from a BMFont file), and materials.
using System.Collections.Generic;
using System.IO;
using System.Linq;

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

		// The glyphs of a BMFont description, placed as a custom font asset has them: y up, from the baseline.
		internal static Font FromBitmapFont(string name, byte[] data)
		{
			var description = new Cyotek.Drawing.BitmapFont.BitmapFont();
			description.Load(new MemoryStream(data));
			float width = description.TextureSize.Width, height = description.TextureSize.Height;
			return new Font
			{
				name = name,
				characterInfo = description.Characters.Values.Select(c => new CharacterInfo
				{
					index = c.Char,
					advance = c.XAdvance,
					glyphWidth = c.Width,
					glyphHeight = c.Height,
					minX = c.XOffset,
					minY = description.BaseHeight - c.YOffset - c.Height,
					uvBottomLeft = new Vector2(c.X / width, 1f - (c.Y + c.Height) / height),
					uvTopRight = new Vector2((c.X + c.Width) / width, 1f - c.Y / height)
				}).ToArray()
			};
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
