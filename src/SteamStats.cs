/*
 * Sends end-of-run results to Steam: per-player stats for the current Session and the first
 * player's score to a mode-specific leaderboard. Upload starts both parts. The stats part waits in
 * LateUpdate until Steam is connected and the user's stats have been requested and reported OK,
 * then stores them. The leaderboard part is a chain of callbacks: lookup, OnLeaderboardFound,
 * UploadScore, then OnScoreUploaded. IsUploading reports whether either part is still pending.
 */
using Steamworks;
using TALSALIX;
using UnityEngine;

public class SteamStats : Singleton<SteamStats>
{
    public Session Session
    {
        get
        {
            return _session;
        }
        set
        {
            // Assigning a session clears all progress flags, so stats are requested again and
            // nothing from the previous run stays pending.
            _session = value;
            storeStats = false;
            recievedStats = false;
            validStats = false;
            isUploadingScore = false;
        }
    }

    public bool IsUploading
    {
        get
        {
            return storeStats || isUploadingScore;
        }
    }

    private Session _session;
    private CGameID gameID;

    private void Awake()
    {
        // Keeps this object alive across scene loads, so Steam callbacks still have a receiver
        // after the scene changes.
        DontDestroyOnLoad(gameObject);
    }

    private bool isInitialized;

    private void Initialize()
    {
        if (isInitialized) return;
        isInitialized = true;
        gameID = new CGameID(SteamUtils.GetAppID());
        leaderboardScoreUploaded = CallResult<LeaderboardScoreUploaded_t>.Create(OnScoreUploaded);
    }

    private bool storeStats;
    /// <summary>
    /// Set once the stats request has been issued, not when the answer arrives; validStats records
    /// the answer.
    /// </summary>
    private bool recievedStats;
    private bool validStats;

    private void LateUpdate()
    {
        if (!SteamHelper.IsConnected) return;
        Initialize();
        if (Session == null) return;
        if (!recievedStats)
        {
            recievedStats = SteamHelper.RequestUserStats(OnStatsReceived);
        }
        if (!validStats)
        {
            return;
        }
        if (storeStats)
        {
            StoreStats();
        }
    }

    void OnStatsReceived(UserStatsReceived_t result)
    {
        // Any result other than OK leaves validStats false, so LateUpdate never stores stats for
        // this session.
        validStats = result.m_eResult == EResult.k_EResultOK;
    }

    public void Upload()
    {
        // Nothing happens unless scoring is on and Steam is initialized. Only the first player's
        // score goes to the leaderboard.
        if (!Session.IsScoringActive || !SteamManager.Initialized)
            return;
        storeStats = true;
        SubmitScore(Session.Players[0]);
    }

    void StoreStats()
    {
        foreach (TALSALIX.Player player in Session.Players)
        {
            SteamHelper.UpdateStat(StatTypes.NumKillsCommon, player.trackerSession.KillsCommon);
            SteamHelper.UpdateStat(StatTypes.NumKillsElite, player.trackerSession.KillsElite);
            SteamHelper.UpdateStat(StatTypes.NumKillsBoss, player.trackerSession.KillsBoss);
            SteamHelper.UpdateStat(StatTypes.NumKillsRival, player.trackerSession.KillsRival);
        }

        SteamHelper.UpdateStat(StatTypes.NumRuns, 1);

        int dataCollected = 0;
        foreach (TALSALIX.Player player in Session.Players)
        {
            dataCollected += (int)player.trackerSession.DataCollected;
        }
        SteamHelper.UpdateStatAvg(StatTypes.AvgData, dataCollected);

        float dataPercent = 0;
        foreach (TALSALIX.Player player in Session.Players)
        {
            // Players with nothing dropped are skipped to avoid dividing by zero. They still count
            // in Session.Players.Count, so each one pulls the average down as a zero.
            if (player.trackerSession.DataDropped != 0)
                dataPercent += player.trackerSession.DataCollected / player.trackerSession.DataDropped / Session.Players.Count;
        }
        SteamHelper.UpdateStatAvg(StatTypes.AvgDataPercent, dataPercent);

        int avgLevel = 0;
        foreach (TALSALIX.Player player in Session.Players)
        {
            // The value sent is the highest Mission reached by any player; avgTime likewise takes
            // the longest GameTime.
            avgLevel = Mathf.Max(player.trackerSession.Mission, avgLevel);
        }
        SteamHelper.UpdateStatAvg(StatTypes.AvgLevel, avgLevel);

        float avgTime = 0;
        foreach (TALSALIX.Player player in Session.Players)
        {
            avgTime = Mathf.Max(player.trackerSession.GameTime, avgTime);
        }
        SteamHelper.UpdateStatAvg(StatTypes.AvgTime, avgTime);

        // If StoreUserStats fails, storeStats stays true and LateUpdate tries again next frame.
        storeStats = !SteamHelper.StoreUserStats(null);
    }

    Score score;

    void SubmitScore(TALSALIX.Player player)
    {
        // The score is kept in a field because the upload happens later, in the leaderboard-found
        // callback.
        score = player.Score;
        if (SteamHelper.IsConnected)
        {
            // The leaderboard name depends on the mode: "Global", or "D" or "W" followed by
            // SteamHelper.Day or Week. Any other mode leaves the score unsent.
            switch (player.trackerSession.Session.Mode)
            {
                case Session.Modes.Global:
                    SteamHelper.GetLeaderboard("Global", OnLeaderboardFound);
                    break;
                case Session.Modes.Daily:
                    SteamHelper.GetLeaderboard("D" + SteamHelper.Day, OnLeaderboardFound);
                    break;
                case Session.Modes.Weekly:
                    SteamHelper.GetLeaderboard("W" + SteamHelper.Week, OnLeaderboardFound);
                    break;
            }

        }
    }

    public void SubmitBogusScore(TALSALIX.Player player, Session.Modes mode)
    {
        // Same lookup as SubmitScore, but with a default-constructed Score and the mode passed in
        // directly.
        score = new Score();
        if (SteamHelper.IsConnected)
        {
            switch (mode)
            {
                case Session.Modes.Global:
                    SteamHelper.GetLeaderboard("Global", OnLeaderboardFound);
                    break;
                case Session.Modes.Daily:
                    SteamHelper.GetLeaderboard("D" + SteamHelper.Day, OnLeaderboardFound);
                    break;
                case Session.Modes.Weekly:
                    SteamHelper.GetLeaderboard("W" + SteamHelper.Week, OnLeaderboardFound);
                    break;
            }

        }
    }

    CallResult<LeaderboardFindResult_t> leaderboardFindResult;
    SteamLeaderboard_t leaderboard;

    CallResult<LeaderboardScoreUploaded_t> leaderboardScoreUploaded;

    void OnLeaderboardFound(LeaderboardFindResult_t result)
    {
        leaderboard = result.m_hSteamLeaderboard;
        UploadScore();
    }

    bool isUploadingScore;

    void UploadScore()
    {
        // A score can come before the first LateUpdate (a Daily's start), so the call result is
        // made here too.
        Initialize();
        isUploadingScore = true;
        // The detail order is mission, ship, pilot, primary, secondary; anything reading these
        // details back must use the same order.
        int[] scoreDetails = new int[]
        {
            score.mission,
            score.ship,
            score.pilot,
            score.primary,
            score.secondary
        };
        // KeepBest makes Steam keep the user's existing entry unless the new score.data beats it.
        var hSteamAPICall = SteamUserStats.UploadLeaderboardScore(leaderboard, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest,
            score.data, scoreDetails, scoreDetails.Length);
        // Binds the pending call to leaderboardScoreUploaded so OnScoreUploaded runs when Steam
        // answers.
        leaderboardScoreUploaded.Set(hSteamAPICall);
    }

    void OnScoreUploaded(LeaderboardScoreUploaded_t result, bool IOFailure)
    {
        isUploadingScore = false;
        if (IOFailure)
        {
            Debug.LogError("Score upload IO failure ");
        }
        else if (result.m_bSuccess == 0)
        {
            Debug.LogError("Score upload failed");
        }
        else
        {
            Debug.Log("Score uploaded");
        }
    }
}
