/*
 * Reusable payload for weapon events. Set(type) changes only the event type and leaves any earlier
 * ammo change in place. Set(amount) marks the event as AmmoChanged and stores the amount.
 */
using System;
using UnityEngine;

public class WeaponEventArgs
{
	public WeaponEventArgs() {}
	
	private WeaponEventTypes _type;
	
	public WeaponEventTypes Type
	{
		get { return _type; }
		private set { _type = value; }
	}
	
	private float _ammoChange;
	
	public float AmmoChange
	{
		get { return _ammoChange; }
		private set { _ammoChange = value; }
	}
	
	public void Set(WeaponEventTypes type)
	{
		this.Type = type;
	}
	
	public void Set(float ammoChange)
	{
		this.Type = WeaponEventTypes.AmmoChanged;
		this.AmmoChange = ammoChange;
	}
}
