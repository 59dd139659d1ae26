/*
 * Pooled spark effect built on an FXParticles added in Awake, with cone shape, size over lifetime
 * and color over lifetime enabled once. CreateCone aims a cone along a direction, and CreateSphere
 * emits in every direction. Both set the shape on the reused instance and then call Init. Init
 * resets the particles and applies one Sparks setting. Looping sparks emit continuously and
 * inherit velocity, while one-shot sparks emit a randomized count in a single burst. Update
 * returns the object to the pool once the system is no longer alive.
 */
using UnityEngine;

public class FXSparks : MonoBehaviour
{
	private const PoolHelper.Types pool = PoolHelper.Types.Sparks;

	private FXParticles particles;

	private Sparks sparks;

	private Color color;

	private void Awake()
	{
		particles = base.gameObject.AddComponent<FXParticles>();
		ParticleSystem.ShapeModule shape = particles.System.shape;
		shape.shapeType = ParticleSystemShapeType.Cone;
		shape.angle = 30f;
		shape.radius = 0.05f;
		shape.enabled = true;
		ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particles.System.sizeOverLifetime;
		sizeOverLifetime.enabled = true;
		ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particles.System.colorOverLifetime;
		colorOverLifetime.enabled = true;
	}
	/// <summary>
	/// The cone opens around dir because the spawn rotation's forward axis is set to it.
	/// </summary>
	public static FXSparks CreateCone(Vector3 pos, Vector3 dir, Transform parent, float speed, int count, Sparks sparks, Color color, bool loop = false)
	{
		Quaternion rot = Quaternion.LookRotation(dir);
		FXSparks fx = PoolHelper.Get(PoolHelper.Types.Sparks).Spawn(PooledAssets.Sparks, pos, rot, parent).GetComponent<FXSparks>();
		fx.SetCone();
		fx.Init(speed, count, sparks, color, loop);
		return fx;
	}
	public static FXSparks CreateSphere(Vector3 pos, Transform parent, float speed, int count, Sparks sparks, Color color, bool loop = false)
	{
		FXSparks fx = PoolHelper.Get(PoolHelper.Types.Sparks).Spawn(PooledAssets.Sparks, pos, Quaternion.identity, parent).GetComponent<FXSparks>();
		fx.SetSphere();
		fx.Init(speed, count, sparks, color, loop);
		return fx;
	}
	private void SetCone()
	{
		// Re-applied on every cone spawn because the same pooled object may have been set to a
		// sphere last time.
		ParticleSystem.ShapeModule shape = particles.System.shape;
		shape.shapeType = ParticleSystemShapeType.Cone;
		shape.angle = 30f;
		shape.radius = 0.05f;
	}
	private void SetSphere()
	{
		ParticleSystem.ShapeModule shape = particles.System.shape;
		shape.shapeType = ParticleSystemShapeType.Sphere;
		shape.radius = 0.05f;
	}
	private void Init(float speed, int count, Sparks sparks, Color color, bool loop)
	{
		particles.Reset();
		ParticleSystem.MainModule main = particles.System.main;
		main.loop = loop;
		main.startLifetime = sparks.lifetime;
		main.gravityModifier = sparks.gravity;
		main.startColor = color;
		// Example: speed 10 gives start speeds between 6.6 and 13.3.
		main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.66f, speed * 1.33f);
		main.startRotation = new ParticleSystem.MinMaxCurve(0, 360);
		// World space keeps emitted sparks where they were emitted when the parent moves.
		main.simulationSpace = ParticleSystemSimulationSpace.World;
		ParticleSystem.InheritVelocityModule inheritVelocity = particles.System.inheritVelocity;
		inheritVelocity.enabled = loop;
		particles.Renderer.material = sparks.material;
		particles.AnimationTiles = sparks.tiles;
		particles.Drag = sparks.drag;
		ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = particles.System.sizeOverLifetime;
		sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, sparks.size);
		ParticleSystem.ColorOverLifetimeModule colorOverLifetime = particles.System.colorOverLifetime;
		colorOverLifetime.color = sparks.gradient;
		ParticleSystem.EmissionModule emission = particles.System.emission;
		emission.enabled = loop;
		if (loop)
		{
			emission.rateOverTime = count;
			// Integer division: count 5 gives 2 particles per unit of distance.
			emission.rateOverDistance = count / 2;
			particles.System.Play();
		}
		else
		{
			// A one-shot burst scales count by RndHelper.Mod(0.5f) and rounds the result to a
			// whole particle count.
			count = Mathf.RoundToInt(count * RndHelper.Mod(0.5f));
			particles.System.Emit(count);
		}
	}
	private void Update()
	{
		// A looping system that is still playing stays alive, so looping sparks stay until Despawn
		// is called.
		if (!particles.System.IsAlive())
		{
			Despawn();
		}
	}
	public void Despawn()
	{
		base.transform.parent = null;
		// Clearing before pooling removes leftover particles so a reused instance starts empty.
		particles.System.Clear();
		PoolHelper.Get(PoolHelper.Types.Sparks).Despawn(base.transform);
	}
}
