// Stand-in for the Unity engine: colour gradients, blending linearly between keys.
using System;

namespace UnityEngine
{
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time)
		{
			color = col;
			this.time = time;
		}
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time)
		{
			this.alpha = alpha;
			this.time = time;
		}
	}

	[Serializable]
	public class Gradient
	{
		private GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		private GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys
		{
			get { return colors; }
			set { colors = Sorted(value, k => k.time); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			colors = Sorted(colorKeys, k => k.time);
			alphas = Sorted(alphaKeys, k => k.time);
		}

		public Color Evaluate(float time)
		{
			Color c = Blend(colors, k => k.time, (a, b, t) => Color.Lerp(a.color, b.color, t), time);
			c.a = Blend(alphas, k => k.time, (a, b, t) => Mathf.Lerp(a.alpha, b.alpha, t), time);
			return c;
		}

		private static T[] Sorted<T>(T[] keys, Func<T, float> time)
		{
			var copy = (T[])keys.Clone();
			Array.Sort(copy, (a, b) => time(a).CompareTo(time(b)));
			return copy;
		}

		private static R Blend<T, R>(T[] keys, Func<T, float> time, Func<T, T, float, R> lerp, float at)
		{
			if (at <= time(keys[0])) return lerp(keys[0], keys[0], 0f);
			for (int i = 1; i < keys.Length; i++)
				if (at <= time(keys[i]))
					return lerp(keys[i - 1], keys[i], (at - time(keys[i - 1])) / (time(keys[i]) - time(keys[i - 1])));
			return lerp(keys[keys.Length - 1], keys[keys.Length - 1], 0f);
		}
	}
}
