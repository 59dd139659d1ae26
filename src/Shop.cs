/*
 * Builds a weighted stock of affordable pickups the ship does not already have, then hands out up
 * to four distinct items per call.
 */
using System;
using System.Collections.Generic;
using TALSALIX;

public class Shop
{
	private const int itemCount = 4;
	private Player player;
	private WeightedList<PickupData> pickups = new WeightedList<PickupData>();

	public Shop(PickupLibrary pickupLibrary, Player player)
	{
		this.player = player;

		foreach (var pickup in pickupLibrary.GetWeapons())
		{
			// Credits are checked only once, here. The constructor needs the ship's primary,
			// secondary and drone to be present.
			if (pickup.Cost <= player.Ship.Credits &&
				pickup != player.Ship.Primary.WeaponData &&
				pickup != player.Ship.Secondary.WeaponData)
			{
				pickups.AddItem(pickup, 1);
			}
		}

		foreach (var pickup in pickupLibrary.GetDrones())
		{
			if (pickup.Cost <= player.Ship.Credits &&
				pickup != player.Ship.Drone.DroneData)
			{
				pickups.AddItem(pickup, 0.25f);
			}
		}

		foreach (DriveData pickup in pickupLibrary.GetDrives())
		{
			if (pickup.Cost <= player.Ship.Credits &&
				pickup != player.Ship.Drive)
			{
				pickups.AddItem(pickup, 0.25f);
			}
		}

		foreach (var pickup in pickupLibrary.GetUpgrades())
		{
			if (pickup.Cost <= player.Ship.Credits)
			{
				// Upgrades weigh 2, weapons 1, and drones and drives 0.25; upgrades are not
				// filtered by ownership.
				pickups.AddItem(pickup, 2);
			}
		}
	}

	public List<PickupData> GetItems()
	{
		List<PickupData> items = new List<PickupData>();

		while (pickups.Count > 0 && items.Count < itemCount)
		{
			var item = pickups.GetRandomElement();
			// Removing each drawn item prevents repeats and shrinks the stock, so later calls
			// offer only what remains.
			pickups.RemoveItem(item);
			items.Add(item);
		}

		return items;
	}
}
