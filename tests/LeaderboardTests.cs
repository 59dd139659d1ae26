/*
 * Fills player 1's session tracker with a run's tallies, uploads them through SteamStats, then
 * drives the menus by typed clicks and reads the screen's text. UploadRun is called before any
 * menu is opened, and each test checks the Leaderboards pages and the Stats screen.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class LeaderboardTests : MenuTest
{
	// A finished run of player 1 as the game uploads it: the session started, the session tracker
	// holding the run's tallies, then SteamStats.Upload as the run's summary calls it.
	static void UploadRun(GameManager gm, int data, int mission, int kills)
	{
		TALSALIX.Player player = gm.Players[0];
		GameData content = gm.GetGameData;
		player.PilotData = content.Pilots.GetPilots()[1];
		player.ShipData = content.Ships.GetShips()[1];
		List<WeaponData> weapons = Get<List<WeaponData>>(content.PickupLibrary, "weapons");
		weapons.Add(player.PilotData.secondary);
		weapons.Add(player.PilotData.primary);

		var session = new Session(9, Session.Modes.Global, content, gm.Players);
		session.Start();
		player.trackerSession = Tracker.Create(player.ShipID, player, session, false, false);
		// Sets the tracker's tallies through the auto-properties' backing fields; DataDropped is
		// twice the collected data.
		Set(player.trackerSession, "<DataCollected>k__BackingField", (float)data);
		Set(player.trackerSession, "<DataDropped>k__BackingField", data * 2);
		Set(player.trackerSession, "<Mission>k__BackingField", mission);
		Set(player.trackerSession, "<KillsCommon>k__BackingField", kills);
		Set(player.trackerSession, "<Primary>k__BackingField", player.PilotData.primary);
		Set(player.trackerSession, "<Secondary>k__BackingField", player.PilotData.secondary);
		// Lets frames pass so the started session and tracker settle before uploading.
		Host.Run(0.5f);

		Singleton<SteamStats>.Instance.Upload();
		Host.Run(0.5f);
	}

	[Fact]
	public void Leaderboard_pages_show_the_uploaded_score_and_Stats_the_stored_career()
	{
		GameManager gm = Content.Run();
		Host.Run(0.5f);
		UploadRun(gm, 1234, 3, 7);
		Assert.Contains("Score uploaded", log);
		Assert.Contains("Stats stored", log);

		Type("click Leaderboards");
		string[] row = { "#1", "PLAYER", "1234" };
		// Elements 1 to 3 are the rank, the name and the score; element 0 is skipped.
		Assert.Equal(row, Screen()[1..4]);
		Type("click You");
		Assert.Equal(row, Screen()[1..4]);
		Type("click Friends");
		Assert.Equal(row, Screen()[1..4]);

		Type("click Back", "click Stats", "wait 2");
		string[] screen = Screen();
		Assert.Equal(new[] { "RUNS", "1", "AVERAGE DATA", "1234" }, screen[..4]);
		Assert.Equal(new[] { "ENEMIES DESTROYED", "7" }, screen[10..12]);
	}

	// A second run adds to the career counts, averages the data, and leaves the board's best score.
	[Fact]
	public void Later_runs_add_up_in_Stats_while_the_board_keeps_the_best_score()
	{
		GameManager gm = Content.Run();
		Host.Run(0.5f);
		UploadRun(gm, 1234, 3, 7);
		UploadRun(gm, 766, 5, 5);

		Type("click Leaderboards");
		// 1234 stays on the board after the 766 run, so the board keeps the best score.
		Assert.Equal(new[] { "#1", "PLAYER", "1234" }, Screen()[1..4]);
		Type("click Back", "click Stats", "wait 2");
		string[] screen = Screen();
		// The average data is (1234 + 766) / 2 = 1000.
		Assert.Equal(new[] { "RUNS", "2", "AVERAGE DATA", "1000" }, screen[..4]);
		// The average level is (3 + 5) / 2 = 4.
		Assert.Equal(new[] { "AVERAGE LEVEL", "4" }, screen[6..8]);
		// The enemies destroyed add up across runs: 7 + 5 = 12.
		Assert.Equal(new[] { "ENEMIES DESTROYED", "12" }, screen[10..12]);
	}
}
