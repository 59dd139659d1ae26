/*
 * Spawns pooled explosion effects made of three parts: a texture-sheet fireball particle whose
 * preset is chosen by size, a burst of sparks that scales with size, and a flare burst. The public
 * Create variants differ only in lifetime multiplier and tint. A non-zero normal adds a second
 * instance rotated to the surface and aligned in local space. Update leaves expiry to
 * FXBase.UpdateLifetime.
 */
using UnityEngine;

public class FXExplosion : FXBase
{
	[SerializeField] Explosion explosionSmall = default;
	[SerializeField] Explosion explosionMedium = default;
	[SerializeField] Explosion explosionLarge = default;
	[SerializeField] Explosion explosionHuge = default;

	[SerializeField] ParticleSystem sparks = default;
	[SerializeField] ParticleSystem flare = default;

	protected override PoolHelper.Types Pool => PoolHelper.Types.Explosion;

	// Init

	public static void Create(Vector3 pos, Vector3 normal, Transform parent, float size)
	{
		Create(pos, normal, parent, size, 1.3f, Color.white);
	}

	public static void CreateSlow(Vector3 pos, Vector3 normal, Transform parent, float size)
	{
		Create(pos, normal, parent, size, 2f, Color.white);
	}

	public static void CreateFast(Vector3 pos, Vector3 normal, Transform parent, float size)
	{
		Create(pos, normal, parent, size, .7f, new Color(1,.75f,.75f, .5f));
	}

	public static void Create(Vector3 pos, Vector3 normal, Transform parent, float size, float lifetimeMod, Color color)
	{
		FXExplosion explosionFX = Singleton<SharedAssets>.Instance.fx.explosionFX;

		FXExplosion fx = PoolHelper.Get(explosionFX.Pool).Spawn(explosionFX.transform, pos, Quaternion.identity, parent).GetComponent<FXExplosion>();
		fx.Init(size, false, lifetimeMod, color);

		if (normal != Vector3.zero)
		{
			Quaternion rot = Quaternion.LookRotation(normal);

			fx = PoolHelper.Get(explosionFX.Pool).Spawn(explosionFX.transform, pos, rot, parent).GetComponent<FXExplosion>();
			fx.Init(size, true, lifetimeMod, color);
		}
	}

	void Init(float size, bool planar, float lifetimeMod, Color color)
	{
		// Setup

		Explosion e;
		// Size bands are up to 4 for small, up to 8 for medium, up to 16 for large, and anything
		// above for huge; for example, size 6 picks the medium preset.
		if (size <= 4)
			e = explosionSmall;
		else if (size <= 8)
			e = explosionMedium;
		else if (size <= 16)
			e = explosionLarge;
		else
			e = explosionHuge;

		// For example, a preset lifetime of 1 gives 1.3 seconds through Create, 2 through
		// CreateSlow and 0.7 through CreateFast.
		lifetime = e.lifetime * lifetimeMod;

		ParticleSystem.MainModule main = system.main;
		main.simulationSpace = ParticleSystemSimulationSpace.Local;

		transform.localScale = Vector3.one;

		// Setup system

		ParticleSystem.TextureSheetAnimationModule texSheet = system.textureSheetAnimation;
		texSheet.enabled = true;
		texSheet.numTilesX = e.tiles.x;
		texSheet.numTilesY = e.tiles.y;

		renderer.material = e.material;
		renderer.alignment = planar ? ParticleSystemRenderSpace.Local : ParticleSystemRenderSpace.View;

		// Explosion particle

		ParticleSystem.EmitParams p = new ParticleSystem.EmitParams();
		p.startColor = color;
		p.startSize = size;
		p.startLifetime = lifetime;
		p.rotation = Random.Range(0, 360);

		system.Emit(p, 1);

		// Sparks particle

		main = sparks.main;
		// Spark speed rises by 10% per unit of size; size 5 gives 15 * 1.5 = 22.5.
		main.startSpeed = 15f * (1f + size / 10f);

		p = new ParticleSystem.EmitParams();
		p.startColor = color.SetAlpha(0.75f);
		p.startLifetime = lifetime * 3f;

		sparks.gameObject.SetActive(true);
		// Simulating zero time with restart set resets the child system, so particles from an
		// earlier pooled use are gone before the new burst.
		sparks.Simulate(0, false, true);
		// The count is 5 plus 5 per unit of size, rounded; size 2 gives 15 sparks.
		sparks.Emit(p, Mathf.RoundToInt(5f + size * 5f));

		// Flare particle

		main = flare.main;
		main.startLifetime = lifetime * 0.25f;
		main.startSize = size;
		main.startColor = color;

		flare.gameObject.SetActive(true);
		flare.Simulate(0, false, true);
		// The flare emits its configured maximum particle count in a single burst.
		flare.Emit(main.maxParticles);
	}

	void Update()
	{
		UpdateLifetime();
	}
}
