/*
 * Keeps a fixed set of ShieldEffectHandler instances so several hits can show at once. Start
 * creates maxShieldEffects child copies of the prefab, so Init must run before Start for passive
 * glow to reach them. ReceiveHit gives each hit to the first idle handler, or replays the one with
 * the largest LocalTime. Update sets the light colour to the sum of the handlers' impact colours
 * divided by their count.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShieldEffectManager : MonoBehaviour
{
	bool										usePassiveGlow;
	Color										passiveGlowColor;

	public int									maxShieldEffects = 0;
	public ShieldEffectHandler					shieldEffectPrefab;
	public Vector3								shieldScale;

	List<ShieldEffectHandler>					shieldEffects = new List<ShieldEffectHandler>();

	float										effectDuration = 1f;

	Light light;

	public void Init(bool usePassiveGlow, Color passiveGlowColor)
	{
		this.usePassiveGlow = usePassiveGlow;
		this.passiveGlowColor = passiveGlowColor;
		
	}

	void Start()
	{
		light = GetComponent<Light>();

		for (int i = 0; i < maxShieldEffects; i++)
		{
			ShieldEffectHandler newEffect = Instantiate(shieldEffectPrefab, transform.position, transform.rotation);
			newEffect.transform.parent = transform;
			newEffect.transform.localScale = shieldScale;

			if (usePassiveGlow)
			{
				newEffect.usePassiveGlow = true;
				// Passive glow is split across handlers: with 4 handlers each gets one eighth of
				// the colour.
				newEffect.passiveGlowColor = passiveGlowColor / (maxShieldEffects * 2);
			}

			shieldEffects.Add(newEffect);
		}
	}

	void Update()
	{
		UpdateLight();
	}

	public void ReceiveHit(Vector3 hitDir, Color hitColour, float damage = 100f)
	{
		// Pick the first non-active shield effect
		foreach (ShieldEffectHandler ef in shieldEffects)
		{
			if (!ef.isEffectActive)
			{
				// The hit direction is negated, and damage divided by 100 is passed as thickness;
				// the default damage of 100 gives 1.
				ef.PlayHitEffect(-hitDir, damage / 100f, effectDuration, hitColour);
				return;
			}
		}

		// If all shield effects are active, pick the eldest and replay it
		float maxLocalTime = float.MinValue;
		ShieldEffectHandler eldestEffect = null;
		foreach (ShieldEffectHandler ef in shieldEffects)
		{
			if (ef.LocalTime > maxLocalTime)
			{
				maxLocalTime = ef.LocalTime;
				eldestEffect = ef;
			}
		}

		eldestEffect.PlayHitEffect(-hitDir, damage / 100f, effectDuration, hitColour);
	}

	public void SetProgress(float progress)
	{
		foreach (ShieldEffectHandler s in shieldEffects)
		{
			s.ImpactProgress = progress;
		}
	}

	void UpdateLight()
	{
		if (!light)
			return;

		Color baseColor = Color.black;

		foreach (ShieldEffectHandler s in shieldEffects)
		{
			baseColor += s.ImpactColor / maxShieldEffects;
		}

		light.color = baseColor;
	}
}
