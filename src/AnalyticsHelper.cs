/*
 * Sends gameplay events to Unity Analytics. Most reports start from GetSessionInfo's dictionary,
 * which holds the level index, location name, score, game time rounded to whole seconds, the
 * session ID and, with Steam running, the user's persona name. Each report then adds its own keys
 * (entity1, entity2, type, value1) and sends a custom event named after a Types member. Game start
 * and level start instead build their own small dictionaries with no per-player fields, and the
 * level reports use Unity's built-in level start, complete and fail events keyed by level index.
 */
using UnityEngine;
using UnityEngine.Analytics;

public static class AnalyticsHelper
{
	/// <summary>
	/// Member names become event names through ToString, so renaming a member changes the name
	/// recorded in analytics.
	/// </summary>
	enum Types
	{
		player_died,

		player_weaponChange,

		player_perkSelected,

		player_levelUp,

		game_start,
	}

	static System.Collections.Generic.Dictionary<string, object> GetSessionInfo(TALSALIX.Player player)
	{
		Session session = Composer.Instance.Session;

		var analyticsInfo = new System.Collections.Generic.Dictionary<string, object>()
		{
			{ "level", Composer.Level.index },
			{ "location", Composer.Level.location.name },
			{ "score", player.trackerSession.DataCollected },
			{ "time", Mathf.RoundToInt(player.trackerSession.GameTime) },
			{ "session", Session.ID },
		};

		// The "user" key is present only while Steam is initialized; otherwise events carry no
		// user at all.
		if (SteamManager.Initialized)
		{
			string name = Steamworks.SteamFriends.GetPersonaName();
			analyticsInfo.Add("user", name);
		}
		return analyticsInfo;
	}

	public static void ReportPlayerDeath(TALSALIX.Player player, ShipData kShip, WeaponData kWeapon, ShipClasses kShipClass)
	{
		var analyticsInfo = GetSessionInfo(player);

		// Dictionary.Add throws on a duplicate key, so event-specific keys must never reuse level,
		// location, score, time, session or user from GetSessionInfo.
		analyticsInfo.Add("entity1", kShip.name);
		analyticsInfo.Add("entity2", kWeapon.name);
		analyticsInfo.Add("type", kShipClass);

		AnalyticsEvent.Custom(Types.player_died.ToString(), analyticsInfo);
	}

	public static void ReportWeaponChange(TALSALIX.Player player, WeaponData prevWeapon, WeaponData nextWeapon, WeaponClass weaponClass, int kills, float time)
	{
		// Weapon swaps made with zero kills send no event.
		if (kills == 0) return;

		var analyticsInfo = GetSessionInfo(player);

		analyticsInfo.Add("entity1", prevWeapon.name);
		analyticsInfo.Add("entity2", nextWeapon.name);
		analyticsInfo.Add("type", weaponClass);
		analyticsInfo.Add("value1", kills);

		AnalyticsEvent.Custom(Types.player_weaponChange.ToString(), analyticsInfo);
	}

	public static void ReportLevelUp(TALSALIX.Player player, int level)
	{
		var analyticsInfo = GetSessionInfo(player);

		analyticsInfo.Add("value1", level);

		AnalyticsEvent.Custom(Types.player_levelUp.ToString(), analyticsInfo);
	}

	public static void ReportPerkSelected(TALSALIX.Player player, PerkData perk)
	{
		var analyticsInfo = GetSessionInfo(player);

		analyticsInfo.Add("entity1", perk.name);

		AnalyticsEvent.Custom(Types.player_perkSelected.ToString(), analyticsInfo);
	}

	public static void ReportGameStart(Session session)
	{
		var analyticsInfo = new System.Collections.Generic.Dictionary<string, object>();

		// Only the first player's ship and pilot are reported.
		var player = session.Players[0];

		analyticsInfo.Add("entity1", player.ShipData.name);
		analyticsInfo.Add("entity2", player.PilotData.name);
		// value1 here carries the music volume setting rather than a gameplay number.
		analyticsInfo.Add("value1", Singleton<GameSettings>.Instance.GetSetting(GameSettings.Types.MusicVolume));
		analyticsInfo.Add("session", Session.ID);

		AnalyticsEvent.Custom(Types.game_start.ToString(), analyticsInfo);
	}

	public static void ReportLevelStarted(Level level)
	{
		var analyticsInfo = new System.Collections.Generic.Dictionary<string, object>();

		analyticsInfo.Add("session", Session.ID);
		analyticsInfo.Add("level", level.index);

		// This is Unity's built-in level start event keyed by index, not a custom event.
		AnalyticsEvent.LevelStart(level.index, analyticsInfo);
	}

	public static void ReportLevelCompleted(TALSALIX.Player player, Level level)
	{
		var analyticsInfo = GetSessionInfo(player);

		AnalyticsEvent.LevelComplete(level.index, analyticsInfo);
	}

	public static void ReportLevelFailed(TALSALIX.Player player, Level level)
	{
		var analyticsInfo = GetSessionInfo(player);

		AnalyticsEvent.LevelFail(level.index, analyticsInfo);
	}
}
