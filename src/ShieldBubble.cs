/*
 * Drives a pooled shield sphere on a parent. Create spawns it from the FX pool, and Init tints the
 * material and child particle systems before attaching it at the parent's position. Activate grows
 * its scale from zero to twice the radius. Deactivate shrinks it in half that time, then clears
 * the particles and returns it to the pool. Hits are forwarded to the ShieldEffectManager on the
 * same object.
 */
using UnityEngine;
using PathologicalGames;
using DarkTonic.MasterAudio;

public class ShieldBubble : MonoBehaviour
{
	float				radius;
	float				expansionTime = 0.2f;

	bool				isDespawning;

	Material			material;

	ParticleSystem[]	particles;

	ShieldEffectManager	impactHandler;

	void Awake()
	{
		material = GetComponent<MeshRenderer>().material;
		particles = GetComponentsInChildren<ParticleSystem>();

		impactHandler = GetComponent<ShieldEffectManager>();
	}

	public static ShieldBubble Create(float radius, Color color, Transform parent)
	{
		ShieldBubble prefab = Singleton<SharedAssets>.Instance.fx.shieldBubble;

		ShieldBubble bubble = PoolHelper.Get(PoolHelper.Types.FX)
									.Spawn(prefab.transform)
									.GetComponent<ShieldBubble>();

		bubble.Init(radius, color, parent);

		return bubble;
	}

	void Init(float radius, Color color, Transform parent)
	{
		this.radius = radius;
		// Emission is cut to an eighth of the colour while the rim is boosted eightfold, giving a
		// faint body and a bright edge from one colour.
		material.SetColor("_EmissionColor", color / 8f);
		material.SetColor("_RimColor", color * 8f);

		foreach (ParticleSystem s in particles)
		{
			var main = s.main;
			// Only the colour changes; each system keeps the alpha of its current start colour.
			main.startColor = color.SetAlpha(main.startColor.color.a);
			s.Play();
		}

		transform.position = parent.position;
		transform.parent = parent;
	}

	public void DoImpactFX(Vector3 hitDir, Color hitColor)
	{
		impactHandler.ReceiveHit(hitDir, hitColor);
	}

	public void Activate()
	{
		transform.localScale = Vector3.zero;

		// Cancelling first stops a shrink still in progress, whose completion would otherwise
		// despawn the bubble that was just reactivated.
		LeanTween.cancel(gameObject);
		LeanTween.scale(gameObject, Vector3.one * radius * 2f, expansionTime)
					.setEase(LeanTweenType.easeInOutCubic);
		MasterAudio.PlaySound3DAtTransformAndForget("Barrier Activate", transform);
	}

	public void Deactivate()
	{
		LeanTween.cancel(gameObject);

		LTDescr lt = LeanTween.scale(gameObject, Vector3.zero, expansionTime / 2f)
								.setEase(LeanTweenType.easeInOutCubic);
		lt.setOnComplete(Despawn);

		MasterAudio.PlaySound3DAtTransformAndForget("Barrier Deactivate", transform);
	}

	void Despawn()
	{
		foreach (ParticleSystem s in particles)
		{
			s.Clear();
		}

		transform.parent = null;
		PoolHelper.Get(PoolHelper.Types.FX).Despawn(transform);
	}
}
