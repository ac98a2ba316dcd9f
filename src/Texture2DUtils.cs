/*
 * Averages the red, green and blue channels over a texture's pixels. Alpha is dropped, and the
 * returned Color takes its default alpha of 1.
 */
using UnityEngine;

public class Texture2DUtils
{
    public static Color GetAverageColorWithPrincipalBias(Texture2D tex)
    {
        Color[] pixels = tex.GetPixels();
        int len = pixels.Length;
        int ignored = 0;
        float[] averages = new float[] {0, 0, 0};
        // A pixel is summed when, for some channel, the other two channels added together exceed
        // it by more than 0.4. For example r 0.5, g 0.3, b 0.1 gives 0.5 + 0.3 - 0.1 = 0.7, so it
        // is summed; grey 0.2, 0.2, 0.2 gives 0.2 in every test, so it is counted as skipped.
        float threshold = 0.4f;
        
        for (int i = 0; i < len; ++i)
        {
            bool ignore = false;

            if((pixels[i].r + pixels[i].b) - pixels[i].g > threshold
                || (pixels[i].r + pixels[i].g) - pixels[i].b > threshold)
            {
                ignore = true;
            }

            else if((pixels[i].g + pixels[i].b) - pixels[i].r > threshold
                || (pixels[i].g + pixels[i].r) - pixels[i].b > threshold)
            {
                ignore = true;
            }

            else if((pixels[i].b + pixels[i].g) - pixels[i].r > threshold
                || (pixels[i].b + pixels[i].r) - pixels[i].g > threshold)
            {
                ignore = true;
            }

            if(ignore)
            {
                averages[0] += pixels[i].r;
                averages[1] += pixels[i].g;
                averages[2] += pixels[i].b;
            }
            else
            {
                ignored++;
            }
        }

        // Skipped pixels are removed from the divisor, so only summed pixels are averaged. If none
        // were summed, each channel becomes 0/0, which is NaN.
        len -= ignored;

        return new Color(averages[0]/len, averages[1]/len, averages[2]/len);
    }

	public static Color GetAverageColor(Texture2D tex)
	{
		Color[] pixels = tex.GetPixels();
		int len = pixels.Length;
		float[] averages = new float[] {0, 0, 0};

		for (int i = 0; i < len; ++i)
		{
			averages[0] += pixels[i].r;
			averages[1] += pixels[i].g;
			averages[2] += pixels[i].b;
		}

		// Plain mean over every pixel.
		return new Color(averages[0]/len, averages[1]/len, averages[2]/len);
	}
}
