// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey: colour ramps with real interpolation.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	[Serializable]
	public class Gradient
	{
		GradientColorKey[] colors = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] alphas = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		// The arrays are copies, as in Unity: change them through SetKeys or the setters.
		public GradientColorKey[] colorKeys
		{
			get { return (GradientColorKey[])colors.Clone(); }
			set { colors = Sorted(value, k => k.time); }
		}

		public GradientAlphaKey[] alphaKeys
		{
			get { return (GradientAlphaKey[])alphas.Clone(); }
			set { alphas = Sorted(value, k => k.time); }
		}

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		static T[] Sorted<T>(T[] keys, Func<T, float> time)
		{
			T[] a = (T[])keys.Clone();
			Array.Sort(a, (p, q) => time(p).CompareTo(time(q)));
			return a;
		}

		public Color Evaluate(float t)
		{
			Color c = Color.white;
			if (colors.Length > 0)
			{
				int i = Find(colors.Length, k => colors[k].time, t, out float f);
				c = f <= 0f ? colors[i].color : Color.LerpUnclamped(colors[i].color, colors[i + 1].color, f);
			}
			float alpha = 1f;
			if (alphas.Length > 0)
			{
				int i = Find(alphas.Length, k => alphas[k].time, t, out float f);
				alpha = f <= 0f ? alphas[i].alpha : alphas[i].alpha + (alphas[i + 1].alpha - alphas[i].alpha) * f;
			}
			c.a = alpha;
			return c;
		}

		// Index of the key at or before t and the blend fraction towards the next.
		int Find(int n, Func<int, float> time, float t, out float f)
		{
			f = 0f;
			if (t <= time(0)) return 0;
			for (int i = 0; i < n - 1; i++)
			{
				if (t < time(i + 1))
				{
					float span = time(i + 1) - time(i);
					f = span > 0f ? (t - time(i)) / span : 0f;
					return i;
				}
			}
			return n - 1;
		}
	}
}
