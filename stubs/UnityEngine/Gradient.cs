// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey: colour and alpha keys kept, sorted by time.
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
	}
}
