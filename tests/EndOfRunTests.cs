using System;
using System.Collections.Generic;
using System.Linq;
using Steamworks;
using UnityEngine;
using Xunit;

/// <summary>
/// The end of a level and of a run: Tracker and Score, the level and session summaries,
/// the upload of the stats and the score (SteamStats), the restart or the return to the main
/// menu; and the Pause menu.
/// </summary>
public class EndOfRunTests : GameTest, IDisposable
{
	public void Dispose() { Host.sceneBuilder = null; }

	GameManager gm;
	Session session;
	Level level;
	readonly List<WeaponData> weapons = new List<WeaponData>();

	// The least of a run for the rules: scene 0 with the run's content (Content.Run), the pilot's
	// weapons in the library after three others, and the players on the first pilot and the
	// second ship as the loadout sets them; a session of the mode started as the Play menu and
	// the loadout start it; then what scene 1 holds on a level: the player's camera effects, each
	// player's ship with its pilot, weapons and session tracker (as SetupPlayer makes them), and
	// the Composer on a level the session selected as Composer.StartLevel selects it (disabled:
	// its Start and per-frame checks are not part of these tests).
	void Playing(Session.Modes mode, int players = 1)
	{
		gm = Content.Run();
		Host.sceneBuilder = index => { if (index == 0) Scene0.Build(); };
		Host.Frame();
		for (int i = 1; i < players; i++) gm.AddPlayer();
		GameData data = gm.GetGameData;
		PilotData pilot = data.Pilots.GetPilots()[0];
		weapons.AddRange(new[] { Content.Gun(), Content.Gun(), Content.Gun(), pilot.primary, pilot.secondary });
		Get<List<WeaponData>>(data.PickupLibrary, "weapons").AddRange(weapons);
		foreach (var player in gm.Players)
		{
			player.PilotData = pilot;
			player.ShipData = data.Ships.GetShips()[1];
		}
		gm.StartSession(mode);
		session = Get<Session>(gm, "<Session>k__BackingField");
		UnityEngine.Object.DontDestroyOnLoad(gm.gameObject);
		session.Start();

		Camera.main.gameObject.AddComponent<UnityStandardAssets.CinematicEffects.LensAberrations>();
		Camera.main.gameObject.AddComponent<DamageAberration>();
		foreach (var player in gm.Players)
		{
			Ship ship = Ship.Create(player.ShipData, Vector3.zero, Quaternion.identity, Composer.PlayerTeam, player.PilotData.shipColors);
			ship.AddPilot(Pilot.Create(player.PilotData, ship));
			ship.AddWeapon(player.PilotData.primary);
			ship.AddWeapon(player.PilotData.secondary);
			player.ShipID = ship.ID;
			player.trackerSession = Tracker.Create(ship.ID, player, session, true, true);
			player.canvas = UnityEngine.Object.FindObjectOfType<Canvas>();
		}
		var composer = Content.IdleComposer();
		composer.LoadSession(session);
		Select();
	}

	// The next level, selected as Composer.StartLevel selects it.
	void Select()
	{
		level = new Level { index = session.LevelCount + 1, location = session.GetGameData.CommonLevels.Get(1, 1)[0] };
		level.enemyPool = session.GetGameData.EnemyLibrary.GetPool(1);
		session.LevelSelected(level);
		Set(Composer.Instance, "level", level);
		Host.Frame();
	}

	// A tracker's counts, as the ship's kills and data pickups left them.
	static void Counts(Tracker tracker, float data, int common, int elite, int boss, int rival, float time)
	{
		Set(tracker, "<DataCollected>k__BackingField", data);
		Set(tracker, "<KillsCommon>k__BackingField", common);
		Set(tracker, "<KillsElite>k__BackingField", elite);
		Set(tracker, "<KillsBoss>k__BackingField", boss);
		Set(tracker, "<KillsRival>k__BackingField", rival);
		Set(tracker, "<GameTime>k__BackingField", time);
	}

	// The local user's entry on a board, read as the Leaderboards menu reads it: score and details.
	static (int score, int[] details) Entry(string board)
	{
		LeaderboardScoresDownloaded_t result = default;
		bool done = false;
		SteamHelper.GetLeaderboardScores(board, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal, 0, 10, r => { result = r; done = true; });
		for (int i = 0; i < 10 && !done; i++) Host.Frame();
		var details = new int[5];
		if (!SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, 0, out LeaderboardEntry_t entry, details, 5))
			return (int.MinValue, null);
		return (entry.m_nScore, details);
	}

	// A run as the player plays it: scene 0 with the run's content (Content.Run, with a fourth
	// common location so that the second mission has three to offer, and the ship camera's
	// damage and pause blur effects), Play, Normal, the loadout's Play, then the first mission
	// offered, generated and flown until the player's ship is in it (after the intro's teleport)
	// and may jump out.
	void Begin()
	{
		gm = Content.Run();
		Set(gm, "commonLevels", Content.Places(new[] { "Dock", "Yard", "Vault", "Pier" }.Select(n => Content.Place(n, 1, Content.Layout(2))).ToArray()));
		GameObject camera = gm.playerPrefabs.shipCamera.gameObject;
		camera.AddComponent<DamageAberration>();
		camera.AddComponent<UnityStandardAssets.ImageEffects.Blur>();
		camera.AddComponent<BlurController>();
		var scene1 = Host.sceneBuilder;
		Host.sceneBuilder = index => { if (index == 0) Scene0.Build(); else scene1(index); };
		Host.Run(0.25f);
		Program.Run("click Play");
		Program.Run("click Normal");
		Program.Run("click Play");
		Host.Run(1f);
		UnityEngine.Object.FindObjectsOfType<HLevel>()[0].GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
		Ship Ready() => gm.Players[0].Ship && gm.Players[0].Ship.CanJump && gm.Players[0].Ship.gameObject.activeSelf ? gm.Players[0].Ship : null;
		for (int i = 0; i < 1200 && !Ready(); i++) Host.Frame();
		Assert.NotNull(Ready());
	}

	// An enemy destroys the player's ship, the Composer takes the run for lost: the
	// level fails, the run is uploaded, the session summary offers Restart and Exit, and Exit
	// returns to the main menu.
	[Fact]
	public void A_lost_run_ends_in_its_summary_and_Exit_returns_to_the_main_menu()
	{
		Begin();
		Kill(gm.Players[0].Ship);
		string screen = Program.Show();
		Assert.Contains("TERMINATED", screen);
		Assert.Contains("ENEMIES DESTROYED", screen);
		Assert.Contains("[Restart]", screen);
		Assert.Equal(1, SteamHelper.GetStatInt(StatTypes.NumRuns));
		Assert.Equal(1, Entry("Global").details[0]);

		Program.Run("click Exit");
		Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
		Assert.Contains("[Play]", Program.Show());
		NoExceptions();
	}

	// On a level the pause action opens the Pause menu, which pauses the game; its Exit uploads
	// the run and returns to the main menu.
	[Fact]
	public void Exit_from_the_pause_menu_uploads_the_run_and_returns_to_the_main_menu()
	{
		Begin();
		Program.Run("key 18");
		Assert.True(GameManager.IsPaused);
		Assert.Contains("PAUSED", Program.Show());

		Program.Run("click Exit");
		Host.Run(0.5f);
		Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
		Assert.False(GameManager.IsPaused);
		Assert.Contains("[Play]", Program.Show());
		Assert.Equal(1, SteamHelper.GetStatInt(StatTypes.NumRuns));
		Assert.Equal(1, Entry("Global").details[0]);
		NoExceptions();
	}

	// Holding jump takes the ship out; once every player has jumped the level ends, its summary
	// shows, and Continue offers the next missions.
	[Fact]
	public void Jumping_out_ends_the_level_with_its_summary_then_the_next_missions()
	{
		Begin();
		var pad = Rewired.ReInput.players.GetPlayer(0);
		pad.SetButton(7, true);
		Host.Run(1f);
		pad.SetButton(7, false);
		Host.Run(2f);
		Assert.Contains("MISSION 1 \nCOMPLETED", Program.Show());
		Assert.Equal(2, Composer.Instance.Session.Difficulty);

		Program.Run("click Continue");
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<HLevel>().Length);
		NoExceptions();
	}

	// Resume unpauses (at the end of the frame); Options and its Back return to the Pause menu,
	// still paused; Restart uploads the run and starts a new session of the same mode, back in
	// scene 1 with its first missions.
	[Fact]
	public void Pause_menu_resumes_reopens_from_options_and_restarts_the_run()
	{
		Begin();
		Program.Run("key 18");
		Program.Run("click Resume");
		Assert.False(GameManager.IsPaused);
		Assert.DoesNotContain("PAUSED", Program.Show());

		Program.Run("key 18");
		Program.Run("click Options");
		Program.Run("click Back");
		Assert.True(GameManager.IsPaused);
		Assert.Contains("[Resume]", Program.Show());

		int id = Session.ID;
		Program.Run("click Restart");
		Host.Run(1f);
		Assert.Equal(1, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
		Assert.Equal(id + 1, Session.ID);
		Assert.Equal(Session.Modes.Global, Composer.Instance.Session.Mode);
		Assert.Equal(0, Composer.Instance.Session.LevelCount);
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<HLevel>().Length);
		Assert.Equal(1, SteamHelper.GetStatInt(StatTypes.NumRuns));
		NoExceptions();
	}

	// The trackers count what the player's ship does, frame by frame: each kill by the class of
	// the ship destroyed, the data picked up, the time flown until the level is cleared, and the
	// mission.
	[Fact]
	public void Trackers_count_the_kills_data_and_time_of_the_players_ship()
	{
		Playing(Session.Modes.Global);
		var player = gm.Players[0];
		Ship ship = player.Ship;
		foreach (var shipClass in new[] { ShipClasses.Common, ShipClasses.Elite, ShipClasses.Elite, ShipClasses.Boss })
			Kill(Ship.Create(Content.Ship(shipClass), Vector3.right * 5, Quaternion.identity, Composer.EnemyTeam), ship, 0.25f);
		var data = ScriptableObject.CreateInstance<BonusData>();
		data.bonusType = BonusTypes.Data;
		data.bonusValue = 25;
		data.model = Content.Mesh();
		var pickup = Pickup.Create(data, ship.transform.position, null);
		ship.GetComponentInChildren<PickupDetector>(true).gameObject.BroadcastMessage("OnTriggerEnter", pickup.GetComponent<Collider>());
		Host.Run(0.5f);
		float flown = Time.time;
		// The level is cleared (Composer.OnSpawnerCompleted lets the players jump).
		ship.CanJump = true;
		Host.Run(0.5f);

		foreach (Tracker tracker in new[] { player.trackerSession, player.trackerLevel })
		{
			Assert.Equal(new[] { 1, 2, 1, 0 }, new[] { tracker.KillsCommon, tracker.KillsElite, tracker.KillsBoss, tracker.KillsRival });
			Assert.Equal(25f, tracker.DataCollected);
			Assert.Equal(1, tracker.Mission);
		}
		Assert.InRange(player.trackerSession.GameTime, flown - 0.05f, flown);
		NoExceptions();
	}

	// The stats add up every player's kills and a run; the averages take the data of all players,
	// the mean of their collected share of the dropped data, the furthest mission and the longest
	// time. The score is player 1's data, with mission, ship, pilot, primary and secondary (as
	// list indices) for details, kept when it beats the one on the board of the session's mode.
	[Fact]
	public void Upload_stores_the_run_stats_and_the_best_score_of_the_mode()
	{
		Playing(Session.Modes.Weekly, players: 2);
		level.AddDroppedData(40);
		session.LevelCompleted(level);
		Select();
		var trackers = gm.Players.Select(p => p.trackerSession).ToArray();
		Counts(trackers[0], 30, 3, 1, 0, 0, 100);
		Counts(trackers[1], 10, 2, 0, 1, 1, 120);
		foreach (var player in gm.Players) player.Ship.Sleep();

		Singleton<SteamStats>.Instance.Upload();
		Host.Run(0.1f);

		Assert.False(Singleton<SteamStats>.Instance.IsUploading);
		Assert.Equal(new[] { 5, 1, 1, 1, 1 }, new[] { StatTypes.NumKillsCommon, StatTypes.NumKillsElite, StatTypes.NumKillsBoss, StatTypes.NumKillsRival, StatTypes.NumRuns }.Select(SteamHelper.GetStatInt));
		Assert.Equal(40f, SteamHelper.GetStatFloat(StatTypes.AvgData));
		Assert.Equal(0.5f, SteamHelper.GetStatFloat(StatTypes.AvgDataPercent));
		Assert.Equal(2f, SteamHelper.GetStatFloat(StatTypes.AvgLevel));
		Assert.Equal(120f, SteamHelper.GetStatFloat(StatTypes.AvgTime));

		var (score, details) = Entry("W" + SteamHelper.Week);
		Assert.Equal(30, score);
		Assert.Equal(new[] { 2, 1, 0, 3, 4 }, details);
		Assert.Equal(int.MinValue, Entry("Global").score);
		NoExceptions();
	}

	// The level summary (as Composer.NextLevel opens it between levels) shows the level tracker's
	// counts, the share of the level's dropped data collected and the time; Continue closes it
	// and hands on to the Composer.
	[Fact]
	public void Level_summary_shows_the_level_just_played()
	{
		Playing(Session.Modes.Global);
		level.AddDroppedData(40);
		Counts(gm.Players[0].trackerLevel, 30, 3, 2, 1, 0, 65);
		session.LevelCompleted(level);
		gm.Players[0].Ship.Sleep();

		bool closed = false;
		HMenu.Create(HMenu.MenuTypes.SummaryLevel, () => closed = true);
		Host.Run(3f);
		string screen = Program.Show();
		foreach (string row in new[] { "MISSION 1 \nCOMPLETED", "ENEMIES DESTROYED\n3", "ELITES DESTROYED\n2", "BOSSES DESTROYED\n1", "RIVALS DESTROYED\n0", "DATA\n30", "DATA COLLECTED\n75%", "TIME\n65", "[Continue]" })
			Assert.Contains(row + "\n", screen);

		Program.Run("click Continue");
		Assert.True(closed);
		NoExceptions();
	}

	// A run in which no data was dropped adds none collected to the uploaded average.
	[Fact]
	public void No_dropped_data_counts_as_none_collected()
	{
		Playing(Session.Modes.Global);
		session.LevelCompleted(level);
		Singleton<SteamStats>.Instance.Upload();
		Host.Run(0.1f);
		Assert.Equal(0f, SteamHelper.GetStatFloat(StatTypes.AvgDataPercent));
		NoExceptions();
	}

	// The session summary uploads the run; a run lost in Normal or Weekly mode may restart, a
	// won run or a Daily only exits.
	[Theory]
	[InlineData(Session.Modes.Daily, false, "TERMINATED", false)]
	[InlineData(Session.Modes.Global, true, "SUCCESS", false)]
	public void Session_summary_uploads_and_offers_restart_after_a_lost_run(Session.Modes mode, bool alive, string title, bool restart)
	{
		Playing(mode);
		if (!alive)
		{
			Kill(gm.Players[0].Ship);
			Assert.Null(gm.Players[0].Ship);
		}

		HMenu.Create(HMenu.MenuTypes.SummarySession);
		Host.Run(2f);
		string screen = Program.Show();
		Assert.Contains(title + "\n", screen);
		Assert.Equal(restart, screen.Contains("[Restart]"));
		Assert.Contains("[Exit]", screen);
		Assert.Equal(1, SteamHelper.GetStatInt(StatTypes.NumRuns));
		NoExceptions();
	}

	// Exit while Steam has yet to answer the score upload: the summary closes and waits for the
	// answer, then the run returns to the main menu.
	[Fact]
	public void Session_summary_Exit_waits_for_a_slow_upload_then_returns_to_the_main_menu()
	{
		Playing(Session.Modes.Global);
		HMenu.Create(HMenu.MenuTypes.SummarySession);
		Host.Frame();
		SteamManager.Instance.enabled = false;
		Host.Run(2f);
		Program.Run("click Exit");
		Host.Run(1f);
		Assert.True(Singleton<SteamStats>.Instance.IsUploading);
		Assert.DoesNotContain("[Play]", Program.Show());

		SteamManager.Instance.enabled = true;
		Host.Run(0.5f);
		Assert.Contains("[Play]", Program.Show());
		NoExceptions();
	}

	// A shot of the other ship (an enemy by default) destroys the ship (the call a projectile
	// makes on a hit), and the wreck goes as its death runs out.
	static void Kill(Ship ship, Ship by = null, float death = 6f)
	{
		by = by ?? Ship.Create(Content.Ship(ShipClasses.Common, Content.Gun()), Vector3.right * 5, Quaternion.identity, Composer.EnemyTeam);
		var wd = Content.Gun();
		wd.damage = Content.Value(10000);
		var wp = new WeaponPacket();
		wp.Update(wd, by.ShipData, by.ShipClass, new WeaponModifier(), by.ID, 0, by.Team, false, Color.white, 0f, false);
		ship.ReceiveDamage(wp, new ImpactPacket(ship.transform.position, Vector3.forward, Vector3.back, 9, ship.transform.position, 20f));
		Host.Run(death);
	}

	void NoExceptions() => Assert.DoesNotContain(log, l => l.StartsWith("Exception"));
}
