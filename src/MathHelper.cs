using System;
using UnityEngine;

/// <summary>
/// Small math helpers shared by movement, AI, UI and effects.
/// </summary>
public static class MathHelper
{
	public static readonly Vector3 Vector3NaN = new Vector3(float.NaN, float.NaN, float.NaN);

	/// <summary>
	/// Division that gives 0 for a zero divisor (an empty count shares nothing), where a / b would
	/// give NaN or infinity.
	/// </summary>
	public static float FDiv(float a, float b)
	{
		return b == 0f ? 0f : a / b;
	}

	public static float FPow(float f, float p)
	{
		return Mathf.Pow(f, p);
	}

	public static bool IsOdd(int value)
	{
		return value % 2 != 0;
	}

	public static int RoundToMultiple(int value, int multiple)
	{
		return Mathf.RoundToInt((float)value / multiple) * multiple;
	}

	/// <summary>
	/// Maps v from min..max to 0..1 (not clamped); also usable as val.Normalize(min, max).
	/// </summary>
	public static float Normalize(this float v, float min, float max)
	{
		return (v - min) / (max - min);
	}

	/// <summary>
	/// Maps v from inMin..inMax onto outMin..outMax, clamped to the output range.
	/// </summary>
	public static float Compress(float v, float inMin, float inMax, float outMin, float outMax = 1f)
	{
		return outMin + Mathf.Clamp01((v - inMin) / (inMax - inMin)) * (outMax - outMin);
	}

	/// <summary>
	/// Frame-rate independent decay: each frame at fps keeps (1 - decel) of the value.
	/// </summary>
	public static Vector3 Decelerate(Vector3 v, float decel, float deltaTime, float fps = 60f)
	{
		return v * DecayFactor(decel, deltaTime, fps);
	}

	public static float Decelerate(float v, float decel, float deltaTime, float fps = 60f)
	{
		return v * DecayFactor(decel, deltaTime, fps);
	}

	static float DecayFactor(float decel, float deltaTime, float fps)
	{
		return Mathf.Pow(Mathf.Clamp01(1f - decel), deltaTime * fps);
	}

	/// <summary>
	/// Penner easing: t time, b start, c change, d duration.
	/// </summary>
	public static float EaseOutCubic(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (t * t * t + 1f) + b;
	}

	public static float EaseInOutCubic(float t, float b, float c, float d)
	{
		t /= d / 2f;
		if (t < 1f)
			return c / 2f * t * t * t + b;
		t -= 2f;
		return c / 2f * (t * t * t + 2f) + b;
	}

	public static Vector3 GetShake(float intensity)
	{
		return UnityEngine.Random.insideUnitSphere * intensity;
	}

	/// <summary>
	/// True when the main camera sees the position; false when there is no camera.
	/// </summary>
	public static bool IsPositionInViewport(Vector3 position)
	{
		Camera cam = Camera.main;
		if (cam == null)
			return false;
		Vector3 vp = cam.WorldToViewportPoint(position);
		return vp.z > 0f && vp.x >= 0f && vp.x <= 1f && vp.y >= 0f && vp.y <= 1f;
	}

	/// <summary>
	/// Box-Muller sample of a normal distribution.
	/// </summary>
	public static float SampleGaussian(float mean, float stdDev)
	{
		float u1 = 1f - UnityEngine.Random.value;
		float u2 = UnityEngine.Random.value;
		return mean + stdDev * MathF.Sqrt(-2f * MathF.Log(u1)) * MathF.Cos(2f * MathF.PI * u2);
	}

	/// <summary>
	/// Spin of a body rolling along the ground with this velocity.
	/// </summary>
	public static Vector3 VelocityToTorque(Vector3 velocity)
	{
		return Vector3.Cross(Vector3.up, velocity);
	}

	/// <summary>
	/// Angle in degrees from one direction to another, positive when turning right seen from above.
	/// </summary>
	public static float SignedAngle(Vector3 from, Vector3 to)
	{
		float angle = Vector3.Angle(from, to);
		return Vector3.Cross(from, to).y < 0f ? -angle : angle;
	}

	/// <summary>
	/// Rotation of a body at center pushed at point along dir: the turn grows with the lever arm
	/// relative to radius.
	/// </summary>
	public static Quaternion ExternalRotation(Vector3 center, Vector3 point, Vector3 dir, float strength, float radius)
	{
		Vector3 axis = Vector3.Cross(point - center, dir.normalized);
		float lever = axis.magnitude;
		if (lever < 0.0001f)
			return Quaternion.identity;
		return Quaternion.AngleAxis(strength * lever / Mathf.Max(radius, 0.0001f), axis / lever);
	}

	/// <summary>
	/// Where a shot fired at shotSpeed meets a target moving at constant velocity; Vector3.zero when
	/// there is no solution.
	/// </summary>
	public static Vector3 FirstOrderIntercept(Vector3 shooterPos, Vector3 shooterVel, float shotSpeed, Vector3 targetPos, Vector3 targetVel)
	{
		Vector3 relPos = targetPos - shooterPos;
		Vector3 relVel = targetVel - shooterVel;
		float a = relVel.sqrMagnitude - shotSpeed * shotSpeed;
		float b = 2f * Vector3.Dot(relPos, relVel);
		float c = relPos.sqrMagnitude;
		float t;
		if (Mathf.Abs(a) < 0.0001f)
		{
			if (Mathf.Abs(b) < 0.0001f)
				return Vector3.zero;
			t = -c / b;
		}
		else
		{
			float disc = b * b - 4f * a * c;
			if (disc < 0f)
				return Vector3.zero;
			float root = MathF.Sqrt(disc);
			float t1 = (-b + root) / (2f * a);
			float t2 = (-b - root) / (2f * a);
			t = t1 > 0f && t2 > 0f ? Mathf.Min(t1, t2) : Mathf.Max(t1, t2);
		}
		if (t <= 0f)
			return Vector3.zero;
		return targetPos + relVel * t;
	}
}
