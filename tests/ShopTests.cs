using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The shop after an elite level: Composer's flow from the level summary, Shop's stock,
/// HShopItem and the purchases handed over on the next teleport.
/// </summary>
public class ShopTests : GameTest
{
	static UpgradeData Upgrade(string name, int level)
	{
		var u = ScriptableObject.CreateInstance<UpgradeData>();
		u.name = u.tag = name;
		u.level = level;
		u.model = Content.Mesh();
		u.shipModifier.maxHullMod = 0.1f;
		return u;
	}

	static T Item<T>(string name, int level) where T : PickupData
	{
		var p = ScriptableObject.CreateInstance<T>();
		p.name = p.tag = name;
		p.level = level;
		p.model = Content.Mesh();
		return p;
	}

	static void Click(string label) { Program.Run("click " + label); }

	// After an elite level, the level summary's Continue opens the shop before the level menu.
	// Both drones are affordable until one is bought; the other, now too dear, can no longer be
	// clicked. The bought drone is dropped where the ship teleports in at the next level.
	[Fact]
	public void After_an_elite_level_the_shop_sells_and_the_purchase_drops_on_the_next_teleport()
	{
		var library = ScriptableObject.CreateInstance<PickupLibrary>();
		DroneData drone = Item<DroneData>("Buddy", 1), other = Item<DroneData>("Pal", 1);
		Set(library, "drones", new List<DroneData> { drone, other });
		Ship ship = Content.LevelUnderWay(Level.Types.Elite, Content.PilotType("Ava", Content.Gun(), Content.Gun()), library, drone.Cost + 500);

		Composer.Instance.EndLevel();
		Host.Run(0.5f);
		Click("Continue");
		HShopItem[] items = Object.FindObjectsOfType<HShopItem>();
		Assert.Equal(2, items.Length);
		Assert.All(items, i => Assert.True(i.GetComponent<Button>().IsInteractable()));
		HShopItem bought = System.Array.Find(items, i => i.Pickup == drone), left = System.Array.Find(items, i => i.Pickup == other);
		bought.GetComponent<Button>().onClick.Invoke();
		Host.Run(0.5f);

		Assert.Equal(500, ship.Credits);
		Assert.Equal(new[] { left }, Object.FindObjectsOfType<HShopItem>());
		Assert.False(left.GetComponent<Button>().IsInteractable());
		Click("Continue");
		// The shop's Continue leads on to the level menu with the next level options.
		Assert.NotNull(Object.FindObjectOfType<HLevel>());

		// The next level's start teleports the ship in (Composer.TeleportPlayer).
		Teleporter.Create(new Vector3(3, 0, 4), ship, 4, 1.5f, Color.white);
		Host.Run(1.5f);
		Assert.Contains(Object.FindObjectsOfType<Pickup>(), p => p.PickupData == drone);
		var held = new List<PickupData>();
		ship.GetPurchases(held.Add);
		Assert.Empty(held);
	}

	// The stock holds only what the player can afford (a cost equal to the credits included) and
	// leaves out the equipped weapons; upgrades weigh 2, weapons 1, drones and drives 0.25.
	[Fact]
	public void The_stock_is_affordable_unequipped_and_weighted_by_kind()
	{
		Scene0.Build();
		Host.Frame();
		PilotData pd = Content.PilotType("Ava", Content.Gun(), Content.Gun());
		Ship ship = Content.Flying(pd);
		UpgradeData upgrade = Upgrade("Plating", 1), dear = Upgrade("Armour", 30);
		WeaponData gun = Content.Gun(), costly = Content.Gun();
		costly.level = 30;
		var drone = Item<DroneData>("Buddy", 0);
		var drive = Item<DriveData>("Boost", 0);
		ship.AddCredits(ship.transform, drive.Cost);
		var library = ScriptableObject.CreateInstance<PickupLibrary>();
		Set(library, "weapons", new List<WeaponData> { pd.primary, pd.secondary, gun, costly });
		Set(library, "drones", new List<DroneData> { drone });
		Set(library, "drives", new List<DriveData> { drive });
		Set(library, "upgrades", new List<UpgradeData> { upgrade, dear });

		var shop = new Shop(library, Singleton<GameManager>.Instance.Players[0]);
		var weights = new Dictionary<PickupData, float>();
		foreach (var pair in Get<WeightedList<PickupData>>(shop, "pickups").Elements)
			weights[pair.Key] = pair.Value.weight;
		Assert.Equal(new Dictionary<PickupData, float> { { gun, 1 }, { drone, 0.25f }, { drive, 0.25f }, { upgrade, 2 } }, weights);

		List<PickupData> items = shop.GetItems();
		Assert.Equal(4, new HashSet<PickupData>(items).Count);
		Assert.Empty(shop.GetItems());
	}
}
