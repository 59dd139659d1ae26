/*
 * Sorts a pickup library into per-category lists once, then draws random pickups weighted by how
 * close each one's level is to a source level. Every draw clears and refills one static weighted
 * table shared by all instances, so a draw's table is valid only until the next draw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PickupPool
{
	/// <summary>
	/// Pickups more than 3 levels above the source level are skipped; lower ones always pass and
	/// rely on a low weight.
	/// </summary>
	private const float maxLevelDiff = 3;
	List<PickupData> primaries = new List<PickupData>();
	List<PickupData> secondaries = new List<PickupData>();
	List<PickupData> cores = new List<PickupData>();
	List<PickupData> drives = new List<PickupData>();
	List<PickupData> consumables = new List<PickupData>();
	List<PickupData> upgrades = new List<PickupData>();

	public PickupPool(PickupLibrary pickups)
	{
		foreach (var weapon in pickups.GetWeapons())
		{
			// Weapons of any class other than Primary or Secondary are left out of the pool.
			switch (weapon.weaponClass)
			{
				case WeaponClass.Primary:
					primaries.Add(weapon);
					break;

				case WeaponClass.Secondary:
					secondaries.Add(weapon);
					break;
			}
		}

		foreach (var core in pickups.GetDrones())
		{
			cores.Add(core);
		}

		foreach (var drive in pickups.GetDrives())
		{
			drives.Add(drive);
		}

		foreach (var consumable in pickups.GetConsumables())
		{
			consumables.Add(consumable);
		}

		foreach (var upgrade in pickups.GetUpgrades())
		{
			upgrades.Add(upgrade);
		}
	}

	public bool HasPrimary { get { return primaries.Count > 0; } }
	public bool HasSecondary { get { return secondaries.Count > 0; } }

	/// <summary>
	/// The as casts yield null if a list entry is not of the requested type.
	/// </summary>
	public WeaponData GetPrimary(int sourceLevel) { return GetPickup(primaries, sourceLevel) as WeaponData; }
	public WeaponData GetSecondary(int sourceLevel) { return GetPickup(secondaries, sourceLevel) as WeaponData; }
	public DroneData GetDrone(int sourceLevel) { return GetPickup(cores, sourceLevel) as DroneData; }
	public DriveData GetDrive(int sourceLevel) { return GetPickup(drives, sourceLevel) as DriveData; }
	public ConsumableData GetConsumable(int sourceLevel) { return GetPickup(consumables, sourceLevel) as ConsumableData; }
	public UpgradeData GetUpgrade(int sourceLevel) { return GetPickup(upgrades, sourceLevel) as UpgradeData; }

	private PickupData GetPickup(List<PickupData> pool, int sourceLevel)
	{
		table.Clear();

		foreach (var pickup in pool)
		{
			// E.g. sourceLevel 2 admits level 5 but not level 6, and every level below 2.
			if ((pickup.level - sourceLevel) <= maxLevelDiff)
			{
				table.AddItem(pickup, GetWeight(pickup.level, sourceLevel));
			}
		}

		if (table.Count > 0)
		{
			return table.GetRandomElement();
		}
		else
		{
			return null;
		}
	}

	public WeaponData GetWeightedWeapon(WeaponClass weaponClass, TechTypes techType, int sourceLevel)
	{
		table.Clear();

		var pickups = weaponClass == WeaponClass.Primary ? primaries : secondaries;

		foreach (var pickup in pickups)
		{
			if ((pickup.level - sourceLevel) <= maxLevelDiff)
			{
				WeaponData weapon = pickup as WeaponData;

				// A matching tech type triples the weight: at the source level, a matching weapon
				// weighs 3 against 1.
				float w = GetWeight(weapon.level, sourceLevel);
				if (weapon.techType == techType)
				{
					w *= 3;
				}

				table.AddItem(pickup, w);
			}
		}

		if (table.Count > 0)
		{
			return table.GetRandomElement() as WeaponData;
		}
		else
		{
			return null;
		}
	}

	public WeaponData GetUniqueWeapon(int sourceLevel, List<WeaponData> ignore, float primaryWeight, float secondaryWeight)
	{
		table.Clear();

		foreach (PickupData pickup in primaries)
		{
			if ((pickup.level - sourceLevel) <= maxLevelDiff)
			{
				float w = GetWeight(pickup.level, sourceLevel) * primaryWeight;
				// Weapons in ignore are never offered; primaryWeight and secondaryWeight scale
				// each class's share.
				if (!ignore.Contains(pickup as WeaponData))
				{
					table.AddItem(pickup, w);
				}
			}
		}

		foreach (var pickup in secondaries)
		{
			if ((pickup.level - sourceLevel) <= maxLevelDiff)
			{
				float w = GetWeight(pickup.level, sourceLevel) * secondaryWeight;
				if (!ignore.Contains(pickup as WeaponData))
				{
					table.AddItem(pickup, w);
				}
			}
		}

		return table.GetRandomElement() as WeaponData;
	}

	private float GetWeight(int weaponLevel, int sourceLevel)
	{
		// Gives 1 at the same level, 0.5 one level apart and 0.25 three apart, in either
		// direction.
		return 1f / (1 + Mathf.Abs(weaponLevel - sourceLevel));
	}

	private static WeightedList<PickupData> table = new WeightedList<PickupData>();
}
