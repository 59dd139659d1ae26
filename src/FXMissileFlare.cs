/*
 * Emits fixed-size glow particles on a pooled missile flare: three nested layers of falling alpha
 * on the main system, and one large faint particle on the corona system. The lifetime of both
 * systems is tied to the move speed, so faster missiles get shorter-lived glows.
 */
using UnityEngine;

public class FXMissileFlare : FXBase
{
	[SerializeField] ParticleSystem corona = default;

	// Properties

	protected override PoolHelper.Types Pool => PoolHelper.Types.MissileFlare;
	protected override bool BlankSystem => false;

	// Init

	public static FXMissileFlare Create (Transform parent, float moveSpeed, Color color)
	{
		FXMissileFlare missileFlare = PooledAssets.MissileFlare;

		FXMissileFlare fx = PoolHelper.Get(missileFlare.Pool).Spawn(missileFlare.transform, parent.position, Quaternion.identity, parent).GetComponent<FXMissileFlare>();
		fx.Init(moveSpeed, color);

		return fx;
	}

	void Init (float moveSpeed, Color color)
	{
		// The lifetime shrinks as speed rises: a speed of 12 gives 2 seconds, and a speed of 48
		// gives 0.5.
		float lifetime = 24f / moveSpeed;

		ParticleSystem.MainModule main = system.main;
		main.startLifetime = lifetime;

		ParticleSystem.EmitParams p = new ParticleSystem.EmitParams();
		p.startColor = color.SetAlpha(0.25f);
		p.startSize = 4f;

		system.Emit(p, 1);

		p = new ParticleSystem.EmitParams();
		p.startColor = color.SetAlpha(0.05f);
		p.startSize = 12f;

		system.Emit(p, 1);
		
		p = new ParticleSystem.EmitParams();
		p.startColor = color.SetAlpha(0.015f);
		p.startSize = 48f;

		system.Emit(p, 1);

		main = corona.main;
		main.startLifetime = lifetime;

		p = new ParticleSystem.EmitParams();
		p.startColor = color.SetAlpha(0.005f);
		p.startSize = 64f;

		corona.Emit(p, 1);
	}
}
