/*
 * A serializable bundle of weapon and equipment lists, grouped by slot: primaries, secondaries,
 * tech, boosters and orbitors.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class WeaponParams
{
	public List<Weapon> primaries = new List<Weapon>();

	public List<Weapon> secondaries = new List<Weapon>();

	public List<Equipment> tech = new List<Equipment>();

	public List<Equipment> boosters = new List<Equipment>();

	public List<Equipment> orbitors = new List<Equipment>();
}
