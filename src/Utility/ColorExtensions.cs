/*
 * Color helpers that replace the alpha, or scale red, green and blue by a factor without clamping,
 * so 0.8 times 2 gives 1.6.
 */
using UnityEngine;

namespace Utility
{
	public static class ColorExtensions
	{
		

		public static Color ColorWithAlpha(this Color color, float alpha)
		{
			return new Color(color.r, color.g, color.b, alpha);
		}

        public static Color Multiply(this Color color, float value)
        {
            return new Color(value * color.r, value * color.g, value * color.b, color.a);
    	}
	}
}
