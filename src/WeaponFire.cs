/*
 * Builds up a record of a weapon firing: directions, the largest dodge size, range, radius,
 * position, class and time. Add appends one direction and overwrites the other fields with the
 * latest shot, except DodgeSize, which keeps the maximum, so several shots merge into one record
 * until Clear resets it. Set replaces the record with a copy of another one. WeaponModifier is an
 * additive set of weapon bonuses that can be summed, removed field by field, and listed as
 * localized bonus strings when positive.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WeaponFire
{
	public WeaponFire()
	{
	}
	
	public WeaponClass WeaponClass { get; private set; }
	/// <summary>
	/// -1 means nothing has been recorded since construction or the last Clear.
	/// </summary>
	private float _lastFireTime = -1f;
	public float LastFireTime
	{
		get { return _lastFireTime; }
		private set { _lastFireTime = value; }
	}
	
	public float DodgeSize { get; private set; }
	public float MaxRange { get; private set; }
	public float MinRange { get; private set; }
	
	private float _radius;
	public float Radius
	{
		get { return _radius; }
		private set { _radius = value; }
	}
	
	private Vector3 _position;
	public Vector3 Position
	{
		get { return _position; }
		private set { _position = value; }
	}
	
	/// <summary>
	/// FireDirections returns this same list, so callers that change it change the record.
	/// </summary>
	private List<Vector3> fireDirections = new List<Vector3>();
	/// <summary>
	/// Returns a List of all fire directions available from this struct.
	/// </summary>
	public List<Vector3> FireDirections
	{
		get { return fireDirections; }
	}
	
	/// <summary>
	/// Sets all information for fire and adds a fireDirection to the list.
	/// </summary>
	/// <param name="fireDirection"></param>
	/// <param name="dodgeSize"></param>
	/// <param name="maxRange"></param>
	/// <param name="minRange"></param>
	/// <param name="radius"></param>
	/// <param name="position"></param>
	/// <param name="weaponClass"></param>
	public void Add(Vector3 fireDirection, float dodgeSize,
		float minRange, float maxRange,
		float radius, Vector3 position,
		WeaponClass weaponClass)
	{
		fireDirections.Add(fireDirection);
		
		// Keeps the largest dodge size across merged shots. For example, adds of 1.5 then 0.8
		// leave 1.5.
		DodgeSize = Mathf.Max(DodgeSize, dodgeSize);
		MaxRange = maxRange;
		MinRange = minRange;
		
		Radius = radius;
		
		Position = position;
		
		// Stamped with Time.time on every Add, so it marks the latest shot.
		LastFireTime = Time.time;
		
		this.WeaponClass = weaponClass;
	}
	
	public void Set(WeaponFire wf)
	{
		// Clears first so the copy replaces the existing directions instead of appending to them.
		Clear();
		
		// Copies the direction values, not the list, so the two records stay independent.
		fireDirections.AddRange(wf.fireDirections);
		DodgeSize = wf.DodgeSize;
		MaxRange = wf.MaxRange;
		MinRange = wf.MinRange;
		Radius = wf.Radius;
		Position = wf.Position;
		LastFireTime = wf.LastFireTime;
		
		this.WeaponClass = wf.WeaponClass;
	}
	
	public void Clear()
	{
		fireDirections.Clear();
		DodgeSize = 0f;
		MaxRange = 0f;
		Radius = 0f;
		Position = Vector3.zero;
		LastFireTime = -1f;
	}
}

[Serializable]
public struct WeaponModifier
{
	public float firerate;
	public float projectileMoveSpeed;
	public float projectileTurnSpeed;
	public float damage;
	public float radius;
	public float flanking;
	
	/// <summary>
	/// Percentage (0.0f - 1.0f)
	/// </summary>
	public float range;
	
	public float matterCost;
	public float selfDamageReduction;
	public float projectileCount;
	public float fragmentCount;
	public float beamDamage;
	public float primaryDamage;
	public float secondaryDamage;
	
	public void Add(WeaponModifier m)
	{
		firerate += m.firerate;
		projectileMoveSpeed += m.projectileMoveSpeed;
		projectileTurnSpeed += m.projectileTurnSpeed;
		damage += m.damage;
		radius += m.radius;
		flanking += m.flanking;
		matterCost += m.matterCost;
		range += m.range;
		projectileCount += m.projectileCount;
		fragmentCount += m.fragmentCount;
		beamDamage += m.beamDamage;
		primaryDamage += m.primaryDamage;
		secondaryDamage += m.secondaryDamage;
	}
	
	/// <summary>
	/// Inverse of Add, used to remove a previously added modifier.
	/// </summary>
	public void Subtract(WeaponModifier m)
	{
		firerate -= m.firerate;
		projectileMoveSpeed -= m.projectileMoveSpeed;
		projectileTurnSpeed -= m.projectileTurnSpeed;
		damage -= m.damage;
		radius -= m.radius;
		flanking -= m.flanking;
		matterCost -= m.matterCost;
		range -= m.range;
		projectileCount -= m.projectileCount;
		fragmentCount -= m.fragmentCount;
		beamDamage -= m.beamDamage;
		primaryDamage -= m.primaryDamage;
		secondaryDamage -= m.secondaryDamage;
	}
	
	/// <summary>
	/// Each positive field adds one string with its value scaled by level. Zero or negative fields
	/// are skipped, so a modifier with nothing positive returns an empty list. For example, damage
	/// 0.25 at level 2 passes 0.5 with the tagDamage key.
	/// </summary>
	public List<string> GetBonusStrings(int level = 1)
	{
		List<string> output = new List<string>();
		
		if (damage > 0f)
			output.Add(ShipModifier.GetBonusString(damage * (float)level, true, "tagDamage"));
		if (firerate > 0f)
			output.Add(ShipModifier.GetBonusString(firerate * (float)level, true, "tagFirerate"));
		if (projectileMoveSpeed > 0f)
			output.Add(ShipModifier.GetBonusString(projectileMoveSpeed * (float)level, true, "tagProjectileSpeed"));
		if (range > 0f)
			output.Add(ShipModifier.GetBonusString(range * (float)level, true, "tagRange"));
		if (radius > 0f)
			output.Add(ShipModifier.GetBonusString(radius * (float)level, true, "tagRadius"));
		if (selfDamageReduction > 0f)
			output.Add(ShipModifier.GetBonusString(selfDamageReduction * (float)level, true, "tagSelfDamageReduction"));
		if (projectileCount > 0f)
			output.Add(ShipModifier.GetBonusString(projectileCount * (float)level, true, "tagProjectileCount"));
		if (fragmentCount > 0f)
			output.Add(ShipModifier.GetBonusString(fragmentCount * (float)level, true, "tagFragmentCount"));
		if (beamDamage > 0f)
			output.Add(ShipModifier.GetBonusString(beamDamage * (float)level, true, "tagBeamDamage"));
		if (primaryDamage > 0f)
			output.Add(ShipModifier.GetBonusString(primaryDamage * (float)level, true, "tagPrimaryDamage"));
		if (secondaryDamage > 0f)
			output.Add(ShipModifier.GetBonusString(secondaryDamage * (float)level, true, "tagSecondaryDamage"));
		
		return output;
	}
}
