// Stand-in for UnityEngine.Random: a static, seedable xorshift generator (InitState makes the sequence repeat).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random() { InitState(Environment.TickCount); }

		public static void InitState(int seed)
		{
			// Spread the seed over the state with a splitmix-style mixer; the state is never all zero.
			ulong z = (ulong)(uint)seed;
			s0 = Mix(ref z); s1 = Mix(ref z); s2 = Mix(ref z); s3 = Mix(ref z) | 1u;
		}

		static uint Mix(ref ulong z)
		{
			z += 0x9E3779B97F4A7C15ul;
			ulong r = z;
			r = (r ^ (r >> 30)) * 0xBF58476D1CE4E5B9ul;
			r = (r ^ (r >> 27)) * 0x94D049BB133111EBul;
			return (uint)((r ^ (r >> 31)) >> 16);
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// 0..1, both ends included.
		public static float value => (float)(Next() / (double)uint.MaxValue);

		public static float Range(float min, float max) => min + (max - min) * value;

		// max excluded; min when the range is empty.
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			long span = (long)max - min;
			long r = (long)(Next() % (ulong)Math.Abs(span));
			return span > 0 ? (int)(min + r) : (int)(min - r);
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
				return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
			}
		}

		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Cbrt(value);

		// Uniformly distributed rotation.
		public static Quaternion rotation
		{
			get
			{
				double u1 = value, u2 = value * 2.0 * Math.PI, u3 = value * 2.0 * Math.PI;
				double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}

	}
}
