using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Play (Normal / Daily / Weekly), the loadout, the run's start in scene 1.
public class RunTests : GameTest, IDisposable
{
	public void Dispose() { Host.sceneBuilder = null; }

	static void Click(string label) { Program.Run("click " + label); }

	// Clicks the card's button (which opens its selector), then the selector's cell `index`.
	static void Pick(Component card, int index)
	{
		card.GetComponent<Button>().onClick.Invoke();
		card.GetComponentInChildren<HSelector>().GetComponentsInChildren<Button>()[index].onClick.Invoke();
		Host.Run(0.25f);
	}

	[Fact]
	public void Play_takes_the_chosen_pilot_and_ship_into_scene_1_and_offers_the_first_missions()
	{
		GameManager gm = Content.Run();
		Host.Run(0.25f);
		Click("Play");
		Click("Normal");
		TALSALIX.Player player = gm.Players[0];
		var pilots = gm.GetGameData.Pilots.GetPilots();
		var ships = gm.GetGameData.Ships.GetShips();
		PilotData pilot = pilots.First(p => p != player.PilotData);
		ShipData ship = ships.First(s => s != player.ShipData);
		Pick(UnityEngine.Object.FindObjectOfType<HPilot>(), pilots.IndexOf(pilot));
		Pick(UnityEngine.Object.FindObjectOfType<HShip>(), ships.IndexOf(ship));
		Click("Play");
		Host.Run(1f);

		Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
		Assert.Same(ship, player.Ship.ShipData);
		Assert.Same(pilot, player.Ship.Pilot.Data);
		Assert.Same(pilot.primary, player.Ship.Primary.WeaponData);
		Assert.Same(pilot.secondary, player.Ship.Secondary.WeaponData);
		Session session = Composer.Instance.Session;
		Assert.Equal(Session.Modes.Global, session.Mode);
		// The player's pilot left the pool that rivals are drawn from.
		Assert.DoesNotContain(pilot, session.GetGameData.Pilots.GetPilots());
		var options = UnityEngine.Object.FindObjectsOfType<HLevel>().Select(h => Get<Level>(h, "level")).ToList();
		Assert.Equal(3, options.Count);
		Assert.All(options, level => Assert.Equal(1, level.index));
		var errors = log.Where(l => l.StartsWith("Exception")).Distinct().ToList();
		Assert.True(errors.Count == 0, string.Join("\n", errors));
	}

	// The loadout's stat rows rate a ship type by its movement preset (speed 10, deceleration
	// 0.1, turn 360 with acceleration 1 and deceleration 0.2) scaled by its modifier (turn +50%).
	[Fact]
	public void Ship_stat_rows_rate_the_movement_preset()
	{
		ShipData sd = Content.Ship(ShipClasses.Player);
		sd.modifier.turnSpeed = 0.5f;

		Assert.Equal(100f, ShipStatDisplay.GetShipStatValue(sd, ShipStatDisplay.Types.MoveSpeed), 3);
		Assert.Equal(2700f, ShipStatDisplay.GetShipStatValue(sd, ShipStatDisplay.Types.TurnSpeed), 3);
		Assert.Equal(1.3f, ShipStatDisplay.GetShipStatValue(sd, ShipStatDisplay.Types.Handling), 3);
	}

	// A day's (or week's) number as everyone's Steam clock gives it: days since 1970 (UTC), and
	// weeks as SteamHelper rounds them.
	static int Period(Session.Modes mode)
	{
		int day = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays;
		return mode == Session.Modes.Daily ? day : Mathf.RoundToInt(day / 7f);
	}

	[Theory]
	[InlineData(Session.Modes.Daily)]
	[InlineData(Session.Modes.Weekly)]
	public void Daily_and_weekly_runs_seed_their_missions_from_the_day_or_week(Session.Modes mode)
	{
		GameManager gm = Content.Run();
		Host.Frame();
		Content.Scene1();
		// A run of the period, as StartSession makes it: its first three missions take their seeds
		// from the period's.
		var run = new Session(9, mode, gm.GetGameData, gm.Players);
		int seed = Period(mode);

		Assert.Equal(seed, run.Seed);
		Assert.Equal(new[] { seed + 3, seed + 4, seed + 5 }, run.GetLevelOptions().Select(l => l.seed));
	}

	[Fact]
	public void Daily_can_be_played_once_a_day_and_weekly_whenever_Steam_is_on()
	{
		GameManager gm = Content.Run();
		Host.Run(0.25f);
		Click("Play");
		Assert.Contains("[Daily]\n", Program.Show());
		Click("Daily");
		Click("Play");
		Host.Run(1f);
		Assert.Equal(Session.Modes.Daily, Composer.Instance.Session.Mode);

		gm.ReturnToMainMenu(false);
		Host.Run(0.5f);
		Click("Play");
		Assert.Contains("[Daily] (not interactable)", Program.Show());
		Assert.Contains("[Weekly]\n", Program.Show());
	}

	// A run of `length` levels that has played `done` of them (each completed, so the difficulty
	// rose by one each time).
	static Session Played(GameManager gm, int length, int done)
	{
		var session = new Session(length, Session.Modes.Global, gm.GetGameData, gm.Players);
		Set(session, "<LevelCount>k__BackingField", done);
		Set(session, "<Difficulty>k__BackingField", done + 1);
		return session;
	}

	[Theory]
	[InlineData(9, 0, Level.Types.Common)]
	[InlineData(9, 2, Level.Types.Elite)]
	[InlineData(9, 4, Level.Types.Common)]
	[InlineData(9, 8, Level.Types.Final)]
	public void Missions_are_elite_every_third_level_and_final_at_the_end_of_the_run(int length, int done, Level.Types type)
	{
		GameManager gm = Content.Run();
		Host.Frame();
		Content.Scene1();
		GameData data = gm.GetGameData;
		var environments = Get<System.Collections.Generic.List<EnvironmentSet>>(data.EnvironmentPool, "environments");
		var places = (type == Level.Types.Common ? data.CommonLevels : data.EliteLevels).Get(100, 0);

		var options = Played(gm, length, done).GetLevelOptions();

		Assert.Equal(3, options.Select(l => l.location).Distinct().Count());
		foreach (Level level in options)
		{
			Assert.Equal(type, level.type);
			Assert.Equal(done + 1, level.index);
			Assert.Contains(level.location, places);
			// The environments go in order, then at random once they run out.
			if (done < environments.Count) Assert.Same(environments[done], level.environment);
			else Assert.Contains(level.environment, environments);
			Assert.Equal(done + 1 + (type == Level.Types.Common ? 0 : type == Level.Types.Elite ? 1 : 4), level.difficulty);
			Assert.Equal(type == Level.Types.Final, level.spawnSuperBoss);
			// No bosses (so no rivals) on the first level; eight on the last.
			Assert.Equal(done == 0 ? 0 : type == Level.Types.Final ? 8 : Mathf.Min(1 + Mathf.RoundToInt(done / 2f), 4), level.bosses.Count);
			Assert.All(level.bosses, boss => Assert.True(boss.spawnParams.boss));
			Assert.True(done > 0 || level.rivals.Count == 0);
			Assert.NotNull(level.map);
		}
	}

	[Fact]
	public void Locations_nearest_the_difficulty_are_offered_first_and_chosen_ones_wait_until_all_were_played()
	{
		LevelLayout layout = Content.Layout(1);
		Location near = Content.Place("Near", 1, layout);
		var far = new[] { Content.Place("Far 1", 9, layout), Content.Place("Far 2", 9, layout), Content.Place("Far 3", 9, layout) };
		LocationPool pool = LocationPool.Create(Content.Places(new[] { near }.Concat(far).ToArray()));

		for (int seed = 0; seed < 10; seed++)
		{
			UnityEngine.Random.InitState(seed);
			Assert.Contains(near, pool.Get(3, 1));
		}
		pool.OnLocationSelected(near);
		Assert.Equal(far, pool.Get(3, 1).OrderBy(l => l.name));
		foreach (Location location in far)
			pool.OnLocationSelected(location);
		Assert.Contains(near, pool.Get(3, 1));
	}
}
