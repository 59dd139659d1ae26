/*
 * Builds a looping world-space flame trail that emits by distance travelled rather than by time,
 * so a moving parent leaves flames behind it. The texture preset is chosen by size, and the
 * particles rise because of negative gravity. Init also spawns sparks parented to the trail.
 * Despawn returns those sparks only while they are still children of the trail, then hands off to
 * FXBase. SetSize changes the start size of particles emitted after the call.
 */
using UnityEngine;

public class FXFlameTrail : FXBase
{
	[SerializeField] float density = default;

	[SerializeField] AnimationCurve sizeCurve = default;
	[SerializeField] Gradient gradient = default;

	[SerializeField] Explosion explosionSmall = default;
	[SerializeField] Explosion explosionMedium = default;
	[SerializeField] Explosion explosionLarge = default;
	[SerializeField] Explosion explosionHuge = default;
	
	FXSparks sparks;

	// Init

	public static FXFlameTrail Create(Vector3 pos, Transform parent, float size, float lifetime)
	{
		FXFlameTrail fx = PoolHelper.Get(PoolHelper.Types.FX).Spawn(PooledAssets.FlameTrail, pos, Quaternion.identity, parent).GetComponent<FXFlameTrail>();
		fx.Init(size, lifetime);

		return fx;
	}

	void Init(float size, float lifetime)
	{
		// Init FX system

		Explosion explosion;
		// Size bands are up to 1 for small, up to 2 for medium, up to 4 for large, and anything
		// above for huge; for example, size 1.5 picks the medium preset.
		if (size <= 1)
			explosion = explosionSmall;
		else if (size <= 2)
			explosion = explosionMedium;
		else if (size <= 4)
			explosion = explosionLarge;
		else
			explosion = explosionHuge;

		// Texture

		ParticleSystem.TextureSheetAnimationModule texSheet = system.textureSheetAnimation;
		texSheet.enabled = true;
		texSheet.numTilesX = explosion.tiles.x;
		texSheet.numTilesY = explosion.tiles.y;

		renderer.material = explosion.material;

		// Size, color

		ParticleSystem.SizeOverLifetimeModule sol = system.sizeOverLifetime;

		sol.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);
		sol.enabled = true;

		ParticleSystem.ColorOverLifetimeModule col = system.colorOverLifetime;

		col.color = gradient;
		col.enabled = true;

		// Main

		ParticleSystem.MainModule main = system.main;

		main.startSize = size;
		main.startLifetime = lifetime;
		main.startRotation = new ParticleSystem.MinMaxCurve(0, 360f);
		main.loop = true;

		main.simulationSpace = ParticleSystemSimulationSpace.World;
		main.scalingMode = ParticleSystemScalingMode.Shape;

		main.gravityModifier = -4f;

		// Emission

		ParticleSystem.EmissionModule emit = system.emission;

		// Bigger flames are emitted more sparsely; a density of 10 at size 2 gives 5 particles per
		// unit of distance.
		emit.rateOverDistance = density / size;
		emit.rateOverTime = 0f;
		emit.enabled = true;

		// Sparks

		sparks = FXSparks.CreateSphere(transform.position, transform, 0.2f, 5, Singleton<SharedAssets>.Instance.fx.flameSparks, Colors.Blast.Color, true);

		// Start

		system.Simulate(0f);
		system.Play();
	}

	public void SetSize(float size)
	{
		ParticleSystem.MainModule main = system.main;
		main.startSize = size;
	}

	// Update

	void LateUpdate ()
	{
		UpdateLifetime();
	}

	public override void Despawn()
	{
		// Sparks that have been moved under another parent are left alone here, and only the
		// reference to them is dropped.
		if (sparks.transform.parent == transform)
			sparks.Despawn();

		sparks = null;

		base.Despawn();
	}
}
