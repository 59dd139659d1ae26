using UnityEngine;

/// <summary>
/// Random helpers on top of UnityEngine.Random.
/// </summary>
public static class RndHelper
{
	/// <summary>
	/// A random factor in 1 - violence .. 1 + violence.
	/// </summary>
	public static float Mod(float violence)
	{
		return 1f + Random.Range(-violence, violence);
	}

	public static bool Bool()
	{
		return Random.value < 0.5f;
	}

	/// <summary>
	/// True with the given chance (0..1).
	/// </summary>
	public static bool Bool(float chance)
	{
		return Random.value < chance;
	}

	/// <summary>
	/// A random unit direction on the ground plane (XZ).
	/// </summary>
	public static Vector3 OnUnitCircle
	{
		get
		{
			float a = Random.Range(0f, Mathf.PI * 2f);
			return new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
		}
	}
}
