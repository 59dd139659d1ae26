// Stand-in for UnityEngine.Mathf: float math helpers, with an own gradient noise for PerlinNoise.
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Tan(float f) => (float)Math.Tan(f);
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);

		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;

		public static int Min(params int[] v)
		{
			if (v.Length == 0) return 0;
			int m = v[0];
			foreach (int f in v) if (f < m) m = f;
			return m;
		}

		public static float Max(params float[] v)
		{
			if (v.Length == 0) return 0f;
			float m = v[0];
			foreach (float f in v) if (f > m) m = f;
			return m;
		}

		public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;

		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;

		public static float MoveTowards(float current, float target, float maxDelta)
		{
			return Math.Abs(target - current) <= maxDelta ? target : current + (target > current ? maxDelta : -maxDelta);
		}

		// Critically damped spring towards target that reaches it in about smoothTime.
		public static float SmoothDamp(float current, float target, ref float velocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			// All six arguments must be passed here, whereas Unity's overloads default maxSpeed to
			// Infinity and deltaTime to Time.deltaTime.
			smoothTime = Math.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime, x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float maxChange = maxSpeed * smoothTime;
			float change = Clamp(current - target, -maxChange, maxChange);
			float goal = current - change;
			float temp = (velocity + omega * change) * deltaTime;
			velocity = (velocity - omega * temp) * exp;
			float result = goal + (change + temp) * exp;
			if ((target - current > 0f) == (result > target))
			{
				result = target;
				velocity = deltaTime > 0f ? (result - target) / deltaTime : 0f;
			}
			return result;
		}

		// 2D gradient noise in 0..1 (0.5 at integer points), hashed gradients per lattice corner.
		public static float PerlinNoise(float x, float y)
		{
			int ix = (int)Math.Floor(x), iy = (int)Math.Floor(y);
			float fx = x - ix, fy = y - iy;
			float u = Fade(fx), v = Fade(fy);
			float n00 = Grad(ix, iy, fx, fy), n10 = Grad(ix + 1, iy, fx - 1f, fy);
			float n01 = Grad(ix, iy + 1, fx, fy - 1f), n11 = Grad(ix + 1, iy + 1, fx - 1f, fy - 1f);
			float n = LerpUnclamped(LerpUnclamped(n00, n10, u), LerpUnclamped(n01, n11, u), v);
			// The result is clamped to 0..1 and differs from Unity's for the same inputs, whereas
			// Unity's PerlinNoise may fall slightly below 0 or above 1.
			return Clamp01(0.5f + n * 0.7071f);
		}

		static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

		static float Grad(int ix, int iy, float dx, float dy)
		{
			uint h = (uint)ix * 0x8da6b343u ^ (uint)iy * 0xd8163841u;
			h ^= h >> 13; h *= 0x5bd1e995u; h ^= h >> 15;
			double a = (h & 0xffff) / 65536.0 * 2.0 * Math.PI;
			return (float)(Math.Cos(a) * dx + Math.Sin(a) * dy);
		}
	}
}
