/*
 * Wraps Steamworks.NET calls for leaderboards, user stats, avatars and rich presence behind static
 * methods. Each asynchronous request stores its caller's callback and its Steam callback object in
 * static fields. A private handler runs when Steam answers and forwards the result, so each kind
 * of request has only one stored callback and a new request replaces the old one. Stat writes
 * depend on RequestUserStats having been answered. Score downloads are chained through a
 * leaderboard lookup that saves the handle first.
 */
using Steamworks;
using System;
using TALSALIX;
using UnityEngine;

public class SteamHelper {

  /// <summary>
  /// Seconds since the Unix epoch, as reported by Steam's server clock.
  /// </summary>
  public static float Time { get { return (float)SteamUtils.GetServerRealTime(); } }
  public static int Day {
    get {
      // Gives whole days since the epoch because TimeSpan.Days drops the partial day, e.g. 90,000
      // seconds gives day 1.
      DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(SteamHelper.Time);
      return (dt - new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).Days;
    }
  }
  /// <summary>
  /// Rounded rather than floored, so day 10 (1.43) is week 1 and day 11 (1.57) is week 2.
  /// </summary>
  public static int Week { get { return Mathf.RoundToInt(SteamHelper.Day / 7f); } }
  public static bool IsConnected { get { return SteamManager.Initialized && SteamUser.BLoggedOn(); } }

  /// <summary>
  /// These fields hold the Steam call and callback objects for as long as their answers are
  /// awaited.
  /// </summary>
  static CallResult<LeaderboardFindResult_t> leaderboardFindResult;
  static CallResult<LeaderboardScoresDownloaded_t> leaderboardScoresDownloaded;
  static private SteamLeaderboard_t leaderboard;
  static Callback<UserStatsReceived_t> userStatsReceived;
  static Action<UserStatsReceived_t> userStatsReceivedCallback;
  static Callback<UserStatsStored_t> userStatsStored;
  static Action userStatsStoredCallback;
  static bool userStatsAvailable;
  static Action<LeaderboardFindResult_t> leaderboardFoundCallback;
  static Action<LeaderboardScoresDownloaded_t> scoresDownloadedCallback;
  static ELeaderboardDataRequest leaderboardDataRequest;
  static int dataRangeStart, dataRangeEnd;
  static Action<bool> playerOnLeaderboardCallback;
  static Callback<AvatarImageLoaded_t> avatarImageLoaded;
  static Action avatarLoadedCallback;

  // The running app's game id; stats callbacks for other apps are dropped.
  static ulong GameID { get { return (ulong)new CGameID(SteamUtils.GetAppID()); } }

  /// <summary>
  /// Status values begin with # so Steam reads them as localization tokens for the steam_display
  /// key.
  /// </summary>
  public const string status_mainMenu = "#Status_MainMenu";
  public const string status_loadout = "#Status_Loadout";
  public const string status_options = "#Status_Options";
  const string status_paused = "#Status_Paused";
  const string status_game = "#Status_Game";

  /// <summary>
  /// Rich presence keys set alongside the status token by SetSteamStatus(player, level).
  /// </summary>
  const string key_pilot = "pilot";
  const string key_ship = "ship";
  const string key_location = "location";
  const string key_level = "level";
  const string key_score = "score";

  // Leaderboards: https://partner.steamgames.com/doc/features/leaderboards

  public static void GetLeaderboard (string leaderboard, Action<LeaderboardFindResult_t> callback) {
    leaderboardFoundCallback = callback;
    // Finds the named board, creating it sorted descending with numeric display if it does not
    // exist; the answer arrives later in OnLeaderboardFound.
    leaderboardFindResult = CallResult<LeaderboardFindResult_t>.Create(OnLeaderboardFound);
    SteamAPICall_t handle = SteamUserStats.FindOrCreateLeaderboard(leaderboard, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
    leaderboardFindResult.Set(handle);
  }

  static void OnLeaderboardFound (LeaderboardFindResult_t result, bool IOFailure) {
    // A failure is only logged, so the callback receives the result either way and can test
    // m_bLeaderboardFound itself.
    if (IOFailure || result.m_bLeaderboardFound == 0) Debug.LogError("Failed retrieving leaderboard");
    // The handle is saved before the callback runs because DownloadLeaderboardScores reads it from
    // this field.
    leaderboard = result.m_hSteamLeaderboard;
    leaderboardFoundCallback(result);
  }

  public static void GetLeaderboardScores (string leaderboard, ELeaderboardDataRequest dataRequest, int rangeStart, int rangeEnd, Action<LeaderboardScoresDownloaded_t> callback) {
    // Request parameters wait in static fields until the leaderboard lookup finishes and
    // DownloadLeaderboardScores picks them up.
    scoresDownloadedCallback = callback;
    dataRangeStart = rangeStart;
    dataRangeEnd = rangeEnd;
    leaderboardDataRequest = dataRequest;
    GetLeaderboard(leaderboard, DownloadLeaderboardScores);
  }

  static void DownloadLeaderboardScores (LeaderboardFindResult_t leaderboardFindResult) {
    leaderboardScoresDownloaded = CallResult<LeaderboardScoresDownloaded_t>.Create(OnScoresDownloaded);
    SteamAPICall_t handle = SteamUserStats.DownloadLeaderboardEntries(leaderboard, leaderboardDataRequest, dataRangeStart, dataRangeEnd);
    leaderboardScoresDownloaded.Set(handle);
  }

  static void OnScoresDownloaded (LeaderboardScoresDownloaded_t result, bool IOFailure) {
    if (IOFailure) Debug.LogError("Leaderboard fetch failed");
    scoresDownloadedCallback(result);
  }

  public static void IsPlayerOnLeaderboard (string leaderboard, Action<bool> callback) {
    playerOnLeaderboardCallback = callback;
    // A zero-to-zero range around the user asks for just the user's own row, so row 0 is theirs
    // when they are on the board.
    GetLeaderboardScores(leaderboard, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser, 0, 0, OnPlayerScoreDownloaded);
  }

  static void OnPlayerScoreDownloaded (LeaderboardScoresDownloaded_t result) {
    LeaderboardEntry_t entry;
    bool ok = SteamUserStats.GetDownloadedLeaderboardEntry(result.m_hSteamLeaderboardEntries, 0, out entry, null, 0);
    // Returns true only when the first downloaded row belongs to the signed-in user.
    playerOnLeaderboardCallback(entry.m_steamIDUser == SteamUser.GetSteamID());
  }

  // Stats https://partner.steamgames.com/doc/features/achievements/ach_guide

  public static bool RequestUserStats(Action<UserStatsReceived_t> callback = null) {
    userStatsReceivedCallback = callback;
    userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsDownloaded);
    return SteamUserStats.RequestCurrentStats();
  }

  static void OnUserStatsDownloaded(UserStatsReceived_t result) {
    if (result.m_nGameID != GameID) return;
    // UpdateStat does nothing until this flag is set.
    userStatsAvailable = true;
    Debug.Log("User stats received");
    if (userStatsReceivedCallback != null) userStatsReceivedCallback(result);
  }

  public static bool StoreUserStats(Action callback = null) {
    userStatsStoredCallback = callback;
    userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
    // Sends values changed locally by SetStat and UpdateStatAvg to Steam; OnUserStatsStored then
    // runs the optional callback.
    return SteamUserStats.StoreStats();
  }

  static void OnUserStatsStored(UserStatsStored_t callback) {
    if (callback.m_nGameID != GameID) return;
    Debug.Log("Stats stored");
    if (userStatsStoredCallback != null) userStatsStoredCallback();
  }

  public static int DownloadAvatarImage(CSteamID steamId, Action callback) {
    avatarLoadedCallback = callback;
    avatarImageLoaded = Callback<AvatarImageLoaded_t>.Create(OnAvatarImageLoaded);
    // Returns Steam's image handle for the small avatar. The callback fires when Steam reports any
    // avatar loaded, whichever user it belongs to.
    return SteamFriends.GetSmallFriendAvatar(steamId);
  }

  static void OnAvatarImageLoaded(AvatarImageLoaded_t callback) {
    avatarLoadedCallback();
  }

  public static void UpdateStat(StatTypes stat, int val, bool additive = true) {
    // Skipped silently until RequestUserStats has been answered for this app.
    if (!userStatsAvailable) return;

    if (additive) {
      int statVal = 0;
      SteamUserStats.GetStat(stat.ToString(), out statVal);
      // Additive mode adds to the stored value, e.g. stored 5 and val 3 set 8; otherwise val
      // replaces it. The stat name is the enum member's name.
      val += statVal;
    }

    SteamUserStats.SetStat(stat.ToString(), val);
  }

  public static void UpdateStatAvg(StatTypes stat, float val, double length = 1) {
    // Steam keeps the average of val over length; a failure is logged and not returned.
    bool ok = SteamUserStats.UpdateAvgRateStat(stat.ToString(), val, length);
    if (!ok) Debug.LogError("Failed updating " + stat.ToString());
  }

  public static int GetStatInt (StatTypes stat) {
    int val = -1;
    SteamUserStats.GetStat(stat.ToString(), out val);
    return val;
  }

  public static float GetStatFloat (StatTypes stat) {
    float val = -1;
    SteamUserStats.GetStat(stat.ToString(), out val);
    return val;
  }
  
  // Rich Presence

  public static void SetSteamStatus(string value) {
    if (!IsConnected) return;
    SteamFriends.SetRichPresence("steam_display", value);
  }

  public static void SetSteamStatus(TALSALIX.Player player, Level level) {
    if (!IsConnected) return;
    // The detail keys are set first, then the status token for paused or in-game.
    SteamFriends.SetRichPresence(key_pilot, player.PilotData.Name);
    SteamFriends.SetRichPresence(key_ship, player.ShipData.Name);
    SteamFriends.SetRichPresence(key_location, level.location.name);
    // Mission is shown one-based, e.g. mission 0 appears as 1.
    SteamFriends.SetRichPresence(key_level, (player.trackerSession.Mission+1).ToString());
    SteamFriends.SetRichPresence(key_score, player.trackerSession.DataCollected.ToString());

    SetSteamStatus(GameManager.IsPaused ? status_paused : status_game);
  }
}
