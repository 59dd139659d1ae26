/*
 * Asset describing one ship type: shared tuning constants, stats and modifier, model and colors,
 * sound packs, weapon slots, AI settings, spawn, drop and death-spawn rules, and a level.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class ShipData: ScriptableObject
{
	public const float floorHeight = -1.25f;
	public const float aiFriendlyFire = 0.5f;
	public const float hullPerLevel = 0.25f;
	public const float moveSpeedPerLevel = 0.0165f;
	public const float turnSpeedPerLevel = 0.0165f;
	public const float predictionPerLevel = 0.05f;
	public const float thinkRatePerLevel = 0.05f;
	public const float matterMaxPerLevel = 0.25f;
	public const float matterRegenPerLevel = 0.25f;
	public const float powerRegen = 0.3f;
	public const float hoverHeight = 1.25f;
	public const float interactRadius = 3f;
	public const float contactTorque = 1f;

    public string tag;

	public MovementPreset movement;
	public PhysicMaterial physicsMaterial;

	public ShipFlags flags;

	public FloatValue hull;
	public FloatValue energy;
	public FloatValue energyRegen;
	public ShipModifier modifier;

	public ShipModel modelData;
    public ShipColors shipColors;

	public EngineSoundPak engineSound;
	/// <summary>
	/// Range sets the inspector slider for the pitch to 0 through 3; it does not clamp values set
	/// from code.
	/// </summary>
	[Range(0f, 3f)]
	public float enginePitch;
	public EmoteSoundPak emotes;
	[Range(0f, 3f)]
	public float emotePitch;

	public WeaponData primary;
    public WeaponData secondary;
    public WeaponData altPrimary;
    public WeaponData altSecondary;
    public WeaponData onDeathWeapon;
    public WeaponData altOnDeathWeapon;
    public DriveData drive;
    public DecalData deathDecal;
    /// <summary>
    /// Starts empty, so a ship without turrets has an empty list rather than null.
    /// </summary>
    public List<TurretParams> turrets = new List<TurretParams>();

    public AIData aiData;

	public ShipClasses shipClass;
	public MovementTypes movementType;
	public SpawnParams spawnParams;
	public DropParams dropParams;

	public int level;

	public OnDeathSpawnParams onDeathSpawns;

    /// <summary>
    /// tag is a lookup key: Name fetches its text from the "Actors" table of the shared StringPool
    /// on every read.
    /// </summary>
    public string Name { get { return Singleton<StringPool>.Instance.Get("Actors", tag); } }
}
