/*
 * Asset holding one weapon's stats, colors, sounds and per-behaviour data blocks, plus shared
 * tuning constants. As a pickup it reports the Weapon type, is never auto-picked up, never
 * despawns, is interactable and uses a light. Static helpers turn a charge level into damage and
 * effect scale, pick a model scale from mesh bounds and weapon class, and look up localized tech
 * tags in the UI string table. GetPowerModifier converts a power level into firerate, damage and
 * matter cost bonuses.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System;

[CreateAssetMenu]
public class WeaponData : PickupData
{
	public WeaponTypes weaponType;
	public WeaponClass weaponClass;
	public TechTypes techType;
	public WeaponFlags weaponFlags;
	public DamageFlags damageFlags;
	
	public FloatValue weaponWeight; // Affects speed
	
	public StringValue firingSound;
	public AudioClip chargeSound;
	[FormerlySerializedAs("lowColor")] public SColor friendlyColor;
	public SColor enemyColor;
	
	public FloatValue damage;
	public FloatValue firerate; // (Seconds - lower # is faster)
	public FloatValue ammoCost;

	public FloatValue speed; // Traveling speed
	public FloatValue range; // Travel distance
	
	public FloatValue radius;
	public FloatValue impactForce;
	public FloatValue recoilForce;
	public FloatValue lifetime; // Is rarely used
	public float arcOfAttack;
		
	public HomingData homingData;
	public SpreadData spreadData;
	public BounceData bounceData;
	public FragmentData fragmentData;
	public AreaOfEffectData areaOfEffectData;
	public GravityWellData gravityWellData;
	public FireData fireData;
	public ShipData spawnData;
	public ProjectileData projectileData;
	public BeamData beamData;
	public WRayData rayData;
	public ImpactData impactData;
	public DecalData decalData;
	public BarrelData barrelData;
	public BladeData bladeData;
	public BulletcasingData bulletcasingData;
	public FloatValue screenShake;
	
	[Header("AI")]
	public FloatValue aiDamage;
	public FloatValue aiFirerate;
	public FloatValue aiSpeed;
	public FiringData firingData;
	
	public int projectileCount = 1;
	
	public const float rangeRandomization = 0.33f;
	public const float grenadeVelocityKillThreshold = 4f;
	public const float grenadeMinLifetime = 1f;
	public const float mineRadius = 1f;
	public const float lowAmmoThreshold = 0.15f;
	public const float explosionImpactSpeed = 15f;
	public const float beamImpactSpeed = 10f;
	public const float rayImpactSpeed = 25f;
	public const float splashFactor = 0.25f;
	public const float playerSelfDamage = 0.25f;
	public const float secondarySplashRadius = 1.5f;
	public const float damageInterval = 0.05f;
	public const float beamInterval = 0.0375f; // about 26hz 
	public const float burnDuration = 4f;
	public const float weightSpeedReduction = 0.1f;
	public const float underpowerPenalty = 0.5f;
	public const float minCharge = 0.1f;
	public const float chargeDamage = 4f;
	public const float chargeMaxDamage = 1f;
	public const float dangerRadius = 20f;
	public const float freezeDuration = 2f;
	public const float freezeImpactSpeed = 5f;
	public const float flashDuration = 2f;
	public const int maxMineCount = 12;
	public const float convertDuration = 12f;
	public const int maxConverts = 4;
	public const int maxSpawns = 4;
	public const float homingAirburstRange = 20f;
	public const float airburstMinLifetime = 0.2f;
	
	public const float aiProjectileTurnSpeed = -0.75f;
	
	public const float powerPrimaryDamage = 1f;
	public const float powerPrimaryFirerate = 0.75f;
	public const float powerPrimaryRange = 0.25f;
	public const float powerPrimaryMoveSpeed = 0.03f;
	public const float powerPrimaryTurnSpeed = 0.03f;
	public const float powerPrimaryMatterCost = 0.125f;
	public const float powerSecondaryDamage = 1f;
	public const float powerSecondaryFirerate = 0.5f;
	public const float powerSecondaryRadius = 0.25f;
	public const float powerSecondaryRange = 0.25f;
	public const float powerSecondaryMoveSpeed = 0.03f;
	public const float powerSecondaryTurnSpeed = 0.03f;
	public const float powerSecondaryMatterCost = 0.25f;
	public const float damagePerLevel = 0.5f;
	public const float matterCostPerLevel = 0.25f;
	public const float beamUptime = 0.4f;
	public const float beamUptimePerLevel = 0.12f;
	public const float powerBeamFirerate = 0.09375f;
	
	public const float superDamage = 0.3f;
	public const float superFirerate = 0.15f;
	public const float superRadius = 0.3f;
	public const float superRange = 0.25f;
	public const float superSpeed = 0.25f;
	
	public const float primaryLength = 0.8f;
	public const float primaryWidth = 0.35f;
	public const float secondaryLength = 0.45f;
	public const float secondaryWidth = 0.4f;
	/// <summary>
	/// Highest power level. GetPowerModifier divides by it, so power 2 gives a fraction of 1.
	/// </summary>
	public const int maxPower = 2;

	#region Properties
		public override PickupTypes Type
		{
			get { return PickupTypes.Weapon; }
		}
		
		public override bool IsAutoPickup(Ship ship)
		{
			return false;
		}
		
		public override bool Despawns
		{
			get { return false; }
		}
		
		public override bool IsInteractable
		{
			get { return true; }
		}
		
		public override bool UseLight
		{
			get { return true; }
		}
	#endregion
	
	
	#region Static Methods
		public static float GetChargeDamage(float charge)
		{
			// Charge is eased along a cubic curve and multiplied by 4. A charge of 1 or more adds
			// one extra point on top of the eased value.
			float damage = chargeDamage * MathHelper.EaseInOutCubic(charge, 0f, 1f, 1f);
			if (charge >= 1f)
				damage++;
			return damage;
		}
		
		public static float GetChargeFXScale(float charge)
		{
			// Subtracts the secondary splash radius and halves the result. For example, damage 5
			// gives (5 - 1.5) * 0.5 = 1.75.
			return (GetChargeDamage(charge) - secondarySplashRadius) * 0.5f;
		}
	#endregion
	
	
	#region Weapon Modification
		public bool UseSyncFire(int power)
		{
			// Sync fire applies to any powered weapon, any secondary, any weapon type other than
			// the enum's default, and any charged weapon. Only an unpowered primary of the default
			// type without the charged flag returns false.
			if (power > 0 || weaponClass == WeaponClass.Secondary || weaponType != default(WeaponTypes) || weaponFlags.charged)
				return true;
			else
				return false;
		}
		
		public WeaponModifier GetPowerModifier(int power)
		{
			WeaponModifier m = new WeaponModifier();
			// Fraction of max power. For example, power 1 gives 0.5.
			float p = (float)power / (float)maxPower;
			
			switch (weaponClass)
			{
				case WeaponClass.Primary:
					if (weaponType == WeaponTypes.Beam)
					{
						m.firerate += powerBeamFirerate * p;
					}
					else
					{
						// For example, power 1 adds 0.75 * 0.5 = 0.375. A sync-fire weapon for
						// which UseSyncFire returns false also gets the full 0.75 on top.
						m.firerate += powerPrimaryFirerate * p;
						// Mod weapons with syncfire falloff for higher power levels (I.E. shotgun)
						if (weaponFlags.syncFire && !UseSyncFire(power))
							m.firerate += powerPrimaryFirerate;
					}
					break;
				case WeaponClass.Secondary:
					m.firerate += powerSecondaryFirerate * p;
					break;
			}
			
			// Damage and matter cost scale with level, weighted from half at power 0 to full at
			// max power. For example, level 2 at power 1 adds 0.75 * 2 * 0.5 = 0.75 damage.
			m.damage += (1f + p) * 0.5f * level * damagePerLevel;
			m.matterCost += (1f + p) * 0.5f * level * matterCostPerLevel;
			
			return m;
		}
	#endregion
	
	
	/// <summary>
	/// Returns the factor that shrinks or grows the larger of the X and Z half-extents to the class
	/// width (for X) or length (for Z). For example, a primary with a Z extent of 1.6 gets 0.8 /
	/// 1.6 = 0.5. Any other class leaves both targets at zero, and the result comes out as 0.
	/// </summary>
	public static float GetWeaponScale(Bounds bounds, WeaponClass weaponClass)
	{
		float length = 0f;
		float width = 0f;
		switch (weaponClass)
		{
			case WeaponClass.Primary:
				length = primaryLength;
				width = primaryWidth;
				break;
			case WeaponClass.Secondary:
				length = secondaryLength;
				width = secondaryWidth;
				break;
		}
		
		if (bounds.extents.x > bounds.extents.z)
			return 1f / (bounds.extents.x / width);
		else
			return 1f / (bounds.extents.z / length);
	}
	
	public static string GetTech(TechTypes tech)
	{
		// Any value not listed passes an empty id to the lookup.
		string id = string.Empty;
		switch (tech)
		{
			case TechTypes.Energy:
				id = "tagEnergy";
				break;
			case TechTypes.Kinetic:
				id = "tagKinetic";
				break;
			case TechTypes.Exotic:
				id = "tagExotic";
				break;
			case TechTypes.Munition:
				id = "tagMunition";
				break;
			case TechTypes.Explosive:
				id = "tagExplosive";
				break;
			case TechTypes.Antimatter:
				id = "tagAntimatter";
				break;
			case TechTypes.Biotech:
				id = "tagBiotech";
				break;
		}
		
		return Singleton<StringPool>.Instance.Get("UI", id);
	}
	
	public static string GetTechShort(TechTypes tech)
	{
		// Same mapping as GetTech, with an S suffix on each tag key.
		string id = string.Empty;
		switch (tech)
		{
			case TechTypes.Energy:
				id = "tagEnergyS";
				break;
			case TechTypes.Kinetic:
				id = "tagKineticS";
				break;
			case TechTypes.Exotic:
				id = "tagExoticS";
				break;
			case TechTypes.Munition:
				id = "tagMunitionS";
				break;
			case TechTypes.Explosive:
				id = "tagExplosiveS";
				break;
			case TechTypes.Antimatter:
				id = "tagAntimatterS";
				break;
			case TechTypes.Biotech:
				id = "tagBiotechS";
				break;
		}
		
		return Singleton<StringPool>.Instance.Get("UI", id);
	}
}

/// <summary>
/// Declaration order fixes the underlying int values that Unity serializes, so reordering these
/// entries changes what saved assets refer to.
/// </summary>
public enum TechTypes
{
	Kinetic,
	Explosive,
	Energy,
	Antimatter,
	Munition,
	Biotech,
	Exotic
}
