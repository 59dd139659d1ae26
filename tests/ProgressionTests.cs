using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Pilot progression: XP from data pickups, level-ups and their bonuses, the LevelBuffer
/// and the Perk menu.
/// </summary>
public class ProgressionTests : GameTest
{
	// A perk raising max hull by the given fraction.
	static PerkData Perk(string name, float maxHullMod = 0.1f)
	{
		var p = ScriptableObject.CreateInstance<PerkData>();
		p.name = p.tagName = name;
		p.shipModifier.maxHullMod = maxHullMod;
		return p;
	}

	static PilotData PilotWith(List<PerkData> specialties, List<PerkData> library)
	{
		var pd = ScriptableObject.CreateInstance<PilotData>();
		pd.specialties = specialties;
		pd.perkLibrary = ScriptableObject.CreateInstance<PerkLibrary>();
		Set(pd.perkLibrary, "perks", library);
		return pd;
	}

	// Scene 0 with player 1 flying a ship with this pilot, and scene 1's Composer between levels.
	static Ship PlayerShip(PilotData pd)
	{
		Scene0.Build();
		Host.Frame();
		Content.IdleComposer();
		return Content.Flying(pd);
	}

	// The ship collects a data bonus as its pickup detector reports one in reach.
	static void CollectData(Ship ship, float value)
	{
		var data = ScriptableObject.CreateInstance<BonusData>();
		data.bonusType = BonusTypes.Data;
		data.bonusValue = value;
		data.model = new MeshData();
		var pickup = Pickup.Create(data, ship.transform.position, null);
		ship.GetComponentInChildren<PickupDetector>(true).gameObject.BroadcastMessage("OnTriggerEnter", pickup.GetComponent<Collider>());
	}

	// Data collected during a level raises the pilot a level; when the level's summary closes the
	// Perk menu offers four perks, the chosen one applies once for each level its entry holds, and
	// the level menu follows.
	[Fact]
	public void Data_levels_the_pilot_up_and_the_perk_menu_applies_the_chosen_perk()
	{
		PilotData pd = Content.PilotType("Ava", Content.Gun(), Content.Gun());
		Set(pd.perkLibrary, "perks", new List<PerkData> { Perk("a"), Perk("b"), Perk("c"), Perk("d"), Perk("e") });
		Ship ship = Content.LevelUnderWay(Level.Types.Common, pd, ScriptableObject.CreateInstance<PickupLibrary>());
		CollectData(ship, 60);

		Assert.Equal(1, ship.Level);
		Assert.Equal(10, ship.Pilot.XP, 3);
		Assert.Equal(new[] { 2 }, ship.Pilot.LevelBuffer);
		// The ship's own +25% a level and the pilot's level bonus of +10%.
		Assert.Equal(135, ship.MaxHull, 3);
		Assert.Contains(Object.FindObjectsOfType<TextPopup>(), p => Get<TMPro.TextMeshProUGUI>(p, "label").text == "LEVEL 1!");

		Composer.Instance.EndLevel();
		Host.Run(0.5f);
		Program.Run("click Continue");
		HPerk[] offer = Object.FindObjectsOfType<HPerk>();
		Assert.Equal(4, offer.Length);
		PerkData chosen = Get<PerkData>(offer[0], "perk");
		offer[0].GetComponent<Button>().onClick.Invoke();
		Host.Run(0.5f);

		Assert.Same(chosen, ship.Pilot.LastSelectedPerk);
		Assert.Empty(ship.Pilot.LevelBuffer);
		// Applied once for each of the two levels the entry holds: +20% max hull.
		Assert.Equal(155, ship.MaxHull, 3);
		Assert.DoesNotContain(chosen, ship.Pilot.GetPerks());
		Assert.NotNull(Object.FindObjectOfType<HLevel>());
	}

	// XPToNextLevel is 50 + level * 350 * sqrt(level + 1): 50 from level 0, 545 from level 1,
	// 1262 from level 2. One large gain crosses several levels at their rising costs, each adds
	// the pilot's level bonus and queues a perk entry of its level + 1.
	[Fact]
	public void Xp_crosses_each_level_at_its_own_cost_with_its_bonus_and_perk_entry()
	{
		PilotData pd = PilotWith(new List<PerkData>(), new List<PerkData> { Perk("a"), Perk("b") });
		pd.levelBonus.shipModifier.moveSpeed = 0.1f;
		Ship ship = PlayerShip(pd);
		Assert.Equal(50, ship.Pilot.XPToNextLevel);

		CollectData(ship, 49);
		Assert.Equal(0, ship.Level);
		CollectData(ship, 1 + 545 + 7);

		Assert.Equal(2, ship.Level);
		Assert.Equal(7, ship.Pilot.XP, 3);
		Assert.Equal(1262, ship.Pilot.XPToNextLevel);
		Assert.Equal(new[] { 2, 3 }, ship.Pilot.LevelBuffer);
		// Two level bonuses of +10% and the ship's own +1.65% a level.
		Assert.Equal(0.2f + 2 * 0.0165f, ship.ShipModifier.moveSpeed, 4);
		// XP set to zero drops what was gathered toward the next level and keeps the level.
		ship.Pilot.XP = 0;
		Assert.Equal(0, ship.Pilot.XP);
		Assert.Equal(2, ship.Level);
	}

	// The menu's offer holds four distinct perks, one or two of them specialties; a chosen perk is
	// never offered again. Pilots other than the player's (rivals) take a random perk at once.
	[Fact]
	public void Perk_offers_are_distinct_mix_in_specialties_and_drop_the_chosen_perk()
	{
		var specialties = new List<PerkData> { Perk("s1"), Perk("s2"), Perk("s3") };
		var library = new List<PerkData>(specialties);
		for (int i = 0; i < 6; i++) library.Add(Perk("g" + i));
		Ship ship = PlayerShip(PilotWith(specialties, library));
		Pilot pilot = ship.Pilot;

		var seen = new HashSet<int>();
		PerkData chosen = specialties[1];
		pilot.LevelBuffer.Add(1);
		pilot.OnPerkSelected(chosen);
		for (int i = 0; i < 100; i++)
		{
			List<PerkData> offer = pilot.GetPerks();
			Assert.Equal(4, new HashSet<PerkData>(offer).Count);
			Assert.DoesNotContain(chosen, offer);
			seen.Add(offer.FindAll(specialties.Contains).Count);
		}
		Assert.Equal(new HashSet<int> { 1, 2 }, seen);

		var rival = Ship.Create(Content.Ship(ShipClasses.Common, Content.Gun(), Content.Gun()), Vector3.zero, Quaternion.identity, Composer.EnemyTeam);
		rival.AddPilot(Pilot.Create(PilotWith(new List<PerkData>(), new List<PerkData> { Perk("r") }), rival));
		rival.Pilot.XP += 50;
		Assert.Equal(1, rival.Level);
		Assert.Empty(rival.Pilot.LevelBuffer);
		Assert.Equal("r", rival.Pilot.LastSelectedPerk.name);
	}

	// A perk's bonus lines, scaled by the pending level, read from the UI table.
	[Fact]
	public void Bonus_strings_scale_by_level()
	{
		Scene0.Build();
		PerkData perk = Perk("p", 0.25f);
		perk.techModifier.exoticDamage = 0.1f;
		perk.weaponModifier.damage = 0.05f;
		Assert.Equal(new[] { "+75% Max hull", "+30% Exotic damage", "+15% Damage" }, perk.GetBonusStrings(3));
	}
}
