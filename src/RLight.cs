/*
 * Scenery light with randomised range and intensity. Init runs the base setup and then SetupLight,
 * which also fetches the light and material that the colour methods use. SetLightColor remembers
 * the last colour that is not black. SetCachedColor restores that colour after the light has been
 * set to black, which also stops its particles.
 */
using UnityEngine;

public class RLight : RScenery
{
	public enum LightTypes
	{
		Primary,
		Secondary,
		Tertiary
	}

	public LightTypes lightType;

	[HideInInspector]
	public bool isBroken;
	Light light;
	Material material;

	Color c_color;

	public override void Init()
	{
		base.Init();
		SetupLight();
	}

	public void SetupLight()
	{
		light = GetComponentInChildren<Light>();
		material = GetComponentInChildren<MeshRenderer>().material;
		// Range is scaled by LevelScale, and both range and intensity are multiplied by a random
		// factor from RndHelper.Mod with violence 0.3.
		light.range *= LevelGenerator.Instance.LevelScale * RndHelper.Mod(violence: 0.3f);
		light.intensity *= RndHelper.Mod(violence: 0.3f);
		light.shadows = LightShadows.None;

		float flickChance = 0, intensityChance = 0.1f;

		if (RndHelper.Bool(flickChance))
		{
			isBroken = true;
		}
		else if (RndHelper.Bool(intensityChance))
		{
		}
	}

	public void SetCachedColor()
	{
		SetLightColor(c_color);
	}

	public void SetLightColor(Color color)
	{
		if (color != Color.black)
		{
			c_color = color;
		}

		light.color = color;
		material.SetColor("_EmissionColor", color * 1.5f);

		var particles = GetComponentsInChildren<ParticleSystem>();

		foreach (var particle in particles)
		{
			if (color == Color.black)
			{
				particle.Stop();
			} 
			else
			{
				var sc = particle.main.startColor;
				// Particle colour is 90% light colour and 10% white, keeping each particle
				// system's own alpha.
				sc.color = (color * 0.9f + Color.white * 0.1f).SetAlpha(sc.color.a);
				var main = particle.main;
				main.startColor = sc;
				// Clear followed by Play restarts the system, so particles with the old colour are
				// removed.
				particle.Clear();
				particle.Play();
			}
		}
	}

	public void SetIntensity(float intensity)
	{
		// Multiplies rather than sets, so repeated calls compound: 0.5 applied twice leaves a
		// quarter of the intensity.
		light.intensity *= intensity;
	}
}
