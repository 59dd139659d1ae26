/*
 * Describes one projectile type as an asset. It links a mesh, effect and trail assets, a movement
 * preset and a list of pulses, plus an FX struct of flare sizes and trail switches. The constants
 * hold shared values for the light, motion and per-level scaling.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu]
public class ProjectileData : ScriptableObject
{
	[System.Serializable]
	public struct FX
	{
		public float			flareSize;
		/// <summary>
		/// Like Flare alpha in ParticleFXSettings, this uses a 0 to 255 inspector range.
		/// </summary>
		[Range(0, 255)]
		public float			flareAlpha;
		public float			glowSize;
		public bool				dumbfireTrail;
		public bool				smokeTrail;
		public bool				missileFlare;
	}

	public ProjectileTypes type;
	public EffectTypes effectType;
	public MeshData model;
	public FX fx;
	public TrailData trailData;
	public RingTrailData ringTrailData;
	public WeaponTrail weaponTrail;
	public MovementPreset movement;
	public List<PulseData> pulseData = new List<PulseData>();
	public PhysicMaterial physicsMaterial;

	public const float lightRange = 4f;
	public const float lightIntensity = 3f;

	public const float bobFreq = 6f;
	public const float physicsRotationRate = 120f;
	public const float zRotationRate = 12f;
	public const float yRotationRate = 14f;
	public const float xRotationRate = 8f;
	public const float arcFreq = 100f;
	public const float arcDist = 0.03f;

	public const float bulletSizePerLevel = 0.05625f;
	public const float trailTimePerLevel = 0.225f;
}
