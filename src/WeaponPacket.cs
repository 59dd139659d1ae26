/*
 * Damage payload carried from a weapon to what it hits. The weapon Update fills it at firing time,
 * choosing AI or player damage by source; the area Update then reshapes it over an area's
 * lifetime, reusing the stored modifier, charge and AI flag, so it must run after the weapon
 * Update. Reflect makes the packet bypass friendly fire.
 */
using System;
using UnityEngine;

/// <summary>
/// A struct: copies are independent, so Reflect or setting DoHitParticles changes only the copy it
/// is called on.
/// </summary>
[Serializable]
public struct WeaponPacket
{
	public DamageFlags Flags { get; private set; }

	public float Damage { get; private set; }
	public float Radius { get; private set; }
	public float Force { get; private set; }

	public int SourceID { get; private set; }
	public int WeaponID { get; private set; }

	public short Team { get; private set; }

	public bool AI { get; private set; }

    public bool DoHitParticles { get; set; }
    public bool DoHitSound { get; private set; }
    public bool DoHitFlash { get; private set; }

	public int Level { get; private set; }

    public WeaponClass WeaponClass { get; private set; }

    public TechTypes TechType { get; private set; }

    public Color Color { get; private set; }

    public WeaponModifier WeaponModifier { get; private set; }

    public float Charge { get; private set; }

    public bool BypassFriendlyFire { get; private set; }

    public WeaponData WeaponData { get; private set; }

    public ShipData ShipData { get; private set; }

    public ShipClasses ShipClass { get; private set; }

    public void Update(WeaponData wd, ShipData sd, ShipClasses shipClass, WeaponModifier weaponModifier, int source, int weapon, short team, bool isSourceAI, Color color, float charge, bool bypassFriendlyFire)
	{
		WeaponData = wd;
        ShipData = sd;
        ShipClass = shipClass;
        WeaponModifier = weaponModifier;
		Flags = wd.damageFlags;
		SourceID = source;
		WeaponID = weapon;
		Team = team;
		AI = isSourceAI;
		// Hit feedback flags return to true on every weapon Update.
		DoHitParticles = true;
		DoHitSound = true;
		DoHitFlash = true;
		Level = wd.level;
        WeaponClass = wd.weaponClass;
        TechType = wd.techType;
        Color = color;
        Charge = charge;
        BypassFriendlyFire = bypassFriendlyFire;

		if (wd.impactForce)
		{
			Force = wd.impactForce.value;
		}
		else
		{
			Force = 0;
		}

		// AI sources use the AI damage value. Example: base 10, damage modifier 0.2, charge damage
		// 0.5 gives 10 × 1.2 × 1.5 = 18; a missing value gives 0.
		if (isSourceAI)
		{
			if (wd.aiDamage)
			{
				Damage = wd.aiDamage.value * (1f + weaponModifier.damage) * (1f + WeaponData.GetChargeDamage(Charge));
			}
			else
			{
				Damage = 0;
			}
		}
		else
		{
			if (wd.damage)
			{
				Damage = wd.damage.value * (1f + weaponModifier.damage) * (1f + WeaponData.GetChargeDamage(Charge));
			}
			else
			{
				Damage = 0;
			}
		}

		// Radius gets half the charge bonus, e.g. 4 with charge damage 0.5 gives 5; without a
		// radius value it keeps its previous value.
		if (wd.radius)
		{
			Radius = wd.radius.value * (1f + WeaponData.GetChargeDamage(Charge) * 0.5f);
		}
	}

    public void Reflect()
    {
        BypassFriendlyFire = true;
    }

	public void Update(AreaOfEffectData ad, float lifetime)
	{
		// Area radius shrinks linearly to 0 over the area's lifetime and also takes the radius
		// modifier: radius 6 at half its lifetime gives 3 before modifiers.
		Radius = ad.radius.value * (1f - (lifetime / ad.lifetime.value)) * (1f + WeaponModifier.radius) * (1f + WeaponData.GetChargeDamage(Charge) * 0.5f);

		if (AI)
		{
			if (ad.aiDamage)
			{
                Damage = ad.aiDamage.value * (1f + WeaponModifier.damage) * (1f + WeaponData.GetChargeDamage(Charge));
			}
			else
			{
				Damage = 0;
			}
		}
		else
		{
			if (ad.damage)
			{
                Damage = ad.damage.value * (1f + WeaponModifier.damage) * (1f + WeaponData.GetChargeDamage(Charge));
			}
			else
			{
				Damage = 0;
			}
		}

		if (ad.force)
		{
			Force = ad.force.value;
		}
		else
		{
			Force = 0;
		}

		Flags = ad.damageFlags;
	}
}
