// Stand-in for UnityEngine.AnimationCurve and Keyframe: curves evaluated with cubic Hermite segments.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> list = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return list.ToArray(); }
			set { list = new List<Keyframe>(value); list.Sort((a, b) => a.time.CompareTo(b.time)); }
		}

		// Clamped outside the keys; Hermite between two keys using their out/in tangents.
		public float Evaluate(float t)
		{
			int n = list.Count;
			if (n == 0) return 0f;
			if (t <= list[0].time) return list[0].value;
			if (t >= list[n - 1].time) return list[n - 1].value;
			int i = 0;
			while (t >= list[i + 1].time) i++;
			Keyframe a = list[i], b = list[i + 1];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
	}
}
