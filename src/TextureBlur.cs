/*
 * Box blur of a texture: each pass averages every pixel with its neighbours within the radius,
 * first along the rows, then along the columns. The texture is changed in place (Apply is left to
 * the caller) and returned.
 */
using UnityEngine;

public class TextureBlur
{
    public Texture2D Blur(Texture2D texture, int passes, int radius)
    {
        int width = texture.width;
        int height = texture.height;
        Color[] pixels = texture.GetPixels();
        Color[] buffer = new Color[pixels.Length];

        for (int pass = 0; pass < passes; pass++)
        {
            BlurLine(pixels, buffer, width, height, 1, width, radius);
            BlurLine(buffer, pixels, height, width, width, 1, radius);
        }

        texture.SetPixels(pixels);
        return texture;
    }

    // Blurs count lines of length pixels each; step moves along a line, lineStep to the next line.
    private static void BlurLine(Color[] source, Color[] target, int length, int count, int step, int lineStep, int radius)
    {
        for (int line = 0; line < count; line++)
        {
            int start = line * lineStep;
            for (int i = 0; i < length; i++)
            {
                Color sum = Color.clear;
                int from = Mathf.Max(0, i - radius);
                int to = Mathf.Min(length - 1, i + radius);
                for (int j = from; j <= to; j++)
                {
                    sum += source[start + j * step];
                }
                target[start + i * step] = sum / (to - from + 1);
            }
        }
    }
}
