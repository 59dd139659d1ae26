/*
 * Groups the tuning values for particle effects into one asset created from the editor menu. Each
 * nested serializable struct bundles some mix of a material, sprite-sheet tiling, lifetimes,
 * sizes, rates, curves and gradients. The fields below the structs hold one instance per named
 * effect; for example explosionSmall through explosionHuge each carry their own material, tiles
 * and lifetime. The class holds data only and has no methods or validation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class ParticleFXSettings : ScriptableObject
{
	[Serializable]
	public struct Sparks
	{
		public Material			material;
		/// <summary>
		/// Tiles holds two integer counts, one per axis. Nothing here checks them, so zero or
		/// negative values pass through unchanged.
		/// </summary>
		public Vector2Int 		tiles;
		public float			lifetime;
		public float			size;
		public float			speed;
		public float			drag;
	}

	[Serializable]
	public struct Explosion
	{
		public Material			material;
		public Vector2Int		tiles;
		public float			lifetime;
	}

	[Serializable]
	public struct Smoke
	{
		public Material			material;
		public Vector2Int		tiles;
		public float			drag;
		/// <summary>
		/// Smoke is the only struct with its own vertex-stream list. It is kept apart from
		/// defaultVertexStreams at the bottom of the class.
		/// </summary>
		public List<ParticleSystemVertexStream>	vertexStreams;
	}

	[Serializable]
	public struct SmokeRing
	{
		public float			speed;
		public float			density;
		public float			size;
		public float			lifetime;
		public Gradient			colorGradient;
	}

	[Serializable]
	public struct Flash
	{
		public Material			material;
		public float			decayRate;
		public float			lifetime;
	}

	[Serializable]
	public struct Ring
	{
		public Material			material;
		public float			lifetime;
		public float			alphaDecayRate;
		public float			sizeGrowthRate;
	}

	[Serializable]
	public struct Steam
	{
		public Material			material;
		public Vector2Int		tiles;
		public float			size;
		public float			lifetime;
		public AnimationCurve	sizeCurve;
		public Gradient			colorGradient;
	}

	[Serializable]
	public struct Fade
	{
		public Material			material;
		public float			lifetime;
		public AnimationCurve 	sizeCurve;
		public Gradient			colorGradient;
	}

	[Serializable]
	public struct Muzzle
	{
		public Material			material;
		public float			lifetime;
		/// <summary>
		/// The Range attribute limits inspector input to 0 to 255, a byte-style scale rather than
		/// Unity's 0 to 1 alpha. Code can still assign any float.
		/// </summary>
		[Range(0, 255)]
		public float			alpha;
		public float			alphaDecay;
		public float			sizeDecay;
	}

	[Serializable]
	public struct Corona
	{
		public Material			material;
		[Range(0, 255)]
		public float			alpha;
		public float			alphaDecay;
	}

	[Serializable]
	public struct Flare
	{
		public Material material;
		[Range(0, 255)]
		public float alpha;
	}

	[Serializable]
	public struct Trail
	{
		public float			size;
		public float			lifetime;
		public AnimationCurve	sizeCurve;
		public Gradient			colorGradient;
	}

	public Explosion			explosionSmall;
	public Explosion			explosionMedium;
	public Explosion			explosionLarge;
	public Explosion			explosionHuge;
	public Sparks				sparks;
	public Sparks				explosionSparks;
	public Smoke				smoke;
	public SmokeRing			smokeRing;
	/// <summary>
	/// Flare is reused for flare, glow, light and pickupGlow, so each of these four fields has only
	/// a material and an alpha.
	/// </summary>
	public Flare				flare;
	public Flare				glow;
	public Flare				light;
	public Ring					ring;
	public Ring					shockwave;
	public Muzzle				muzzle;
	public Flash				flash;
	public Trail				dumbfireTrail;
	public Trail				smokeTrail;
	public Trail				debrisTrail;
	public Trail				engineTrail;
	public Trail				afterburnerTrail;
	public Flare				pickupGlow;
	public Steam				vaporTrail;
	public Steam				hoverSteam;
	public Fade					corona;
	public Fade					afterglow;
	public Gradient				trailGradient;

	[Header("Default")]
	public List<ParticleSystemVertexStream> defaultVertexStreams = new List<ParticleSystemVertexStream>();
}
