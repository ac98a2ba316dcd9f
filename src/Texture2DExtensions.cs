/*
 * Drawing into textures made in code (the chord symbol sprites): copying part of another texture,
 * and writing a line of text centred on the texture with glyphs taken from a font's texture.
 * Changes stay in the pixels until the caller applies them.
 */
using UnityEngine;

public static class Texture2DExtensions
{
    public static void DrawTexture(this Texture2D target, Rect targetRect, Texture2D source, Rect sourceRect)
    {
        Color[] to = target.GetPixels();
        Color[] from = source.GetPixels();
        for (int y = 0; y < (int)targetRect.height; y++)
        {
            for (int x = 0; x < (int)targetRect.width; x++)
            {
                int sx = (int)(sourceRect.x + x * sourceRect.width / targetRect.width);
                int sy = (int)(sourceRect.y + y * sourceRect.height / targetRect.height);
                int tx = (int)targetRect.x + x;
                int ty = (int)targetRect.y + y;
                if (tx < target.width && ty < target.height && sx < source.width && sy < source.height)
                {
                    to[ty * target.width + tx] = from[sy * source.width + sx];
                }
            }
        }
        target.SetPixels(to);
    }

    // x and y move the text away from the centre of the texture.
    public static void DrawText(this Texture2D target, string text, int x, int y, Font font, Texture2D fontTexture, int spacing = 0)
    {
        CharacterInfo info;
        int width = 0;
        foreach (char c in text)
        {
            if (font.GetCharacterInfo(c, out info))
            {
                width += info.advance + spacing;
            }
        }

        Color[] to = target.GetPixels();
        Color[] glyphs = fontTexture.GetPixels();
        int penX = x + (target.width - width) / 2;
        int baseY = y + target.height / 2;
        foreach (char c in text)
        {
            if (!font.GetCharacterInfo(c, out info))
            {
                continue;
            }
            for (int gy = 0; gy < info.glyphHeight; gy++)
            {
                for (int gx = 0; gx < info.glyphWidth; gx++)
                {
                    float u = Mathf.Lerp(info.uvBottomLeft.x, info.uvTopRight.x, (gx + 0.5f) / info.glyphWidth);
                    float v = Mathf.Lerp(info.uvBottomLeft.y, info.uvTopRight.y, (gy + 0.5f) / info.glyphHeight);
                    int fx = Mathf.Clamp((int)(u * fontTexture.width), 0, fontTexture.width - 1);
                    int fy = Mathf.Clamp((int)(v * fontTexture.height), 0, fontTexture.height - 1);
                    int tx = penX + info.minX + gx;
                    int ty = baseY + info.minY + gy;
                    if (tx >= 0 && ty >= 0 && tx < target.width && ty < target.height)
                    {
                        Color glyph = glyphs[fy * fontTexture.width + fx];
                        int i = ty * target.width + tx;
                        to[i] = Color.Lerp(to[i], new Color(glyph.r, glyph.g, glyph.b, 1f), glyph.a);
                    }
                }
            }
            penX += info.advance + spacing;
        }
        target.SetPixels(to);
    }
}
