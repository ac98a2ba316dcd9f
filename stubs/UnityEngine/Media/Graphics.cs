// Stand-in for the Unity engine: render textures and the immediate drawing calls, done in software on pixel arrays.
using System;

namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			Allocate(width, height);
		}

		public static RenderTexture active { get; set; }

		// The stand-in holds no GPU memory: the pixels stay with the object until it is collected.
		public void Release() { }
	}

	public static class Graphics
	{
		public static void SetRenderTarget(RenderTexture rt)
		{
			RenderTexture.active = rt;
		}

		// Draws the texture stretched over the rectangle, placed through GL's pixel matrix.
		public static void DrawTexture(Rect screenRect, Texture texture)
		{
			RenderTexture target = RenderTexture.active;
			if (target == null) return;
			float x0 = GL.MapX(screenRect.xMin, target.width), x1 = GL.MapX(screenRect.xMax, target.width);
			float y0 = GL.MapY(screenRect.yMin, target.height), y1 = GL.MapY(screenRect.yMax, target.height);
			int left = (int)Math.Round(Math.Min(x0, x1)), right = (int)Math.Round(Math.Max(x0, x1));
			int bottom = (int)Math.Round(Math.Min(y0, y1)), top = (int)Math.Round(Math.Max(y0, y1));
			for (int y = Math.Max(0, bottom); y < Math.Min(target.height, top); y++)
				for (int x = Math.Max(0, left); x < Math.Min(target.width, right); x++)
				{
					float u = (x + 0.5f - left) / (right - left), v = (y + 0.5f - bottom) / (top - bottom);
					target.pixels[y * target.width + x] = texture.Sample(u, v);
				}
		}
	}

	public static class GL
	{
		private static float left, right = 1, bottom, top = 1;
		private static bool pixelMatrix;

		public static void LoadPixelMatrix(float left, float right, float bottom, float top)
		{
			GL.left = left;
			GL.right = right;
			GL.bottom = bottom;
			GL.top = top;
			pixelMatrix = true;
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			RenderTexture target = RenderTexture.active;
			if (clearColor && target != null)
				for (int i = 0; i < target.pixels.Length; i++) target.pixels[i] = backgroundColor;
		}

		internal static float MapX(float x, int width)
		{
			return pixelMatrix ? (x - left) / (right - left) * width : x;
		}

		internal static float MapY(float y, int height)
		{
			return pixelMatrix ? (y - bottom) / (top - bottom) * height : y;
		}
	}
}
