/*
 * Renders pooled trails. Awake adds a TrailRenderer, and Create spawns from the Trail pool and
 * applies a TrailData's material, lifetime, width curve and alpha keys with one solid colour.
 * Detach unparents the trail and starts a two-second countdown that ends in Despawn.
 */
using UnityEngine;
using PathologicalGames;

[CreateAssetMenu]
public class TrailData : ScriptableObject
{
	public Material material;
	public Gradient gradient;
	public AnimationCurve size;

	public float lifetime;
}

public class TrailFX : MonoBehaviour
{
	private TrailRenderer trail;
	private float lifetime;

	private const PoolHelper.Types pool = PoolHelper.Types.Trail;

	/// <summary>
	/// This static buffer is shared by every instance and refilled on each Init before SetKeys
	/// reads it.
	/// </summary>
	static GradientColorKey[] colorKeyBuffer = new GradientColorKey[2];
	private Gradient gradient = new Gradient();

	public static TrailFX Create(TrailData td, Color color, Vector3 pos, Transform parent)
	{
		var trail = PoolHelper.Get(PoolHelper.Types.Trail).Spawn(Singleton<SharedAssets>.Instance.fx.trailFX.transform, pos, Quaternion.identity, parent).GetComponent<TrailFX>();
		trail.Init(td, color);
		return trail;
	}

	private void Init(TrailData td, Color color)
	{
		trail.Clear();
		trail.material = td.material;
		trail.time = td.lifetime;
		trail.widthCurve = td.size;

		colorKeyBuffer[0] = new GradientColorKey(color, 0f);
		colorKeyBuffer[1] = new GradientColorKey(color, 1f);

		gradient.SetKeys(colorKeyBuffer, td.gradient.alphaKeys);
		trail.colorGradient = gradient;
	}

	public void MultiplyLifetime(float mul)
	{
		// mul is an added fraction: 0.5 turns a 2 second trail into 3 seconds.
		trail.time *= 1 + mul;
	}

	void Awake()
	{
		trail = gameObject.AddComponent<TrailRenderer>();
		trail.minVertexDistance = 0.1f;
	}

	void Update()
	{
		// lifetime stays zero until Detach sets it, so an attached trail never despawns on its
		// own.
		if (lifetime > 0)
		{
			lifetime -= Time.deltaTime;
			if (lifetime <= 0) Despawn();
		}
	}

	public void Detach()
	{
		transform.parent = null;
		lifetime = 2f;
	}

	public void Despawn()
	{
		trail.Clear();
		transform.parent = null;
		PoolHelper.Get(PoolHelper.Types.Trail).Despawn(transform);
	}
}
