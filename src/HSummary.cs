/*
 * Builds a column of stat rows under its own GameObject, adding one row every 0.125 seconds from a
 * coroutine. Create makes the component, parents it and stores the player that the three public
 * Display methods read from. Each Display method starts a coroutine that walks a fixed list of
 * StatTypes, reads each value from the player's tracker or from Steam user stats, and passes it to
 * CreateStatLabel with its list index as the row number. DisplayStats first requests Steam user
 * stats and waits frame by frame until OnUserStatsReceived clears waitingForUserStats.
 * CreateStatLabel localises the caption and places caption and value, adding a signed delta label
 * only when a previous value is supplied.
 */
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HSummary : MonoBehaviour
{
    /// <summary>
    /// Set just before the Steam request and cleared by its callback; DisplayStats stays in its
    /// wait loop until this turns false.
    /// </summary>
    bool waitingForUserStats;

    private TALSALIX.Player player;
    /// <summary>
    /// SetParent with worldPositionStays false keeps the new object's local transform relative to
    /// the parent; the player must be set here before any Display call reads its trackers.
    /// </summary>
    public static HSummary Create(TALSALIX.Player player, Transform parent)
    {
        HSummary instance = new GameObject("HSummary").AddComponent<HSummary>();
        instance.transform.SetParent(parent, false);
        instance.player = player;
        return instance;
    }
    public void DisplayPostLevelStats()
    {
        // Uses the per-level tracker, so these rows describe only the level just finished.
        StartCoroutine(DisplayPostLevelStats(player.trackerLevel));
    }
    public void DisplayPostGameStats()
    {
        StartCoroutine(DisplayPostGameStats(player.Score, player.trackerSession));
    }
    public void DisplayStats()
    {
        StartCoroutine(DisplayStats(player.Score, player.trackerSession));
    }
    IEnumerator DisplayPostLevelStats(Tracker tracker)
    {
        // The order of this list is the row order on screen, because the loop index becomes the
        // row index.
        List<StatTypes> stats = new List<StatTypes>();
        stats.Add(StatTypes.NumKillsCommon);
        stats.Add(StatTypes.NumKillsElite);
        stats.Add(StatTypes.NumKillsBoss);
        stats.Add(StatTypes.NumKillsRival);
        stats.Add(StatTypes.NumData);
        stats.Add(StatTypes.NumDataPercent);
        stats.Add(StatTypes.NumTime);

        for (int i = 0; i < stats.Count; i++)
        {
            float value = 0;
            switch (stats[i])
            {
                case StatTypes.NumKillsCommon: value = tracker.KillsCommon; break;
                case StatTypes.NumKillsElite: value = tracker.KillsElite; break;
                case StatTypes.NumKillsBoss: value = tracker.KillsBoss; break;
                case StatTypes.NumKillsRival: value = tracker.KillsRival; break;
                case StatTypes.NumData: value = tracker.DataCollected; break;
                // The percentage is computed only when something was dropped; otherwise it stays
                // 0, which avoids dividing by zero.
                case StatTypes.NumDataPercent: if (tracker.DataDropped != 0) value = (tracker.DataCollected / tracker.DataDropped) * 100; break;
                case StatTypes.NumTime: value = tracker.GameTime; break;
            }

            // Passing NaN as the previous value selects the plain caption-and-value layout in
            // CreateStatLabel, with no delta.
            CreateStatLabel(stats[i], value, float.NaN, i);

            // Staggers the rows so they appear one by one; the seven rows here take seven waits,
            // about 0.875 seconds.
            yield return new WaitForSeconds(0.125f);
        }
    }
    IEnumerator DisplayPostGameStats(Score score, Tracker tracker)
    {
        List<StatTypes> stats = new List<StatTypes>();
        stats.Add(StatTypes.NumKillsCommon);
        stats.Add(StatTypes.NumKillsElite);
        stats.Add(StatTypes.NumKillsBoss);
        stats.Add(StatTypes.NumKillsRival);
        stats.Add(StatTypes.NumData);

        for (int i = 0; i < stats.Count; i++)
        {
            float value = 0;
            // NaN marks "no stored value"; only the Avg cases replace it with a value read from
            // Steam.
            float previous = float.NaN;
            switch (stats[i])
            {
                case StatTypes.NumKillsCommon: value = tracker.KillsCommon; break;
                case StatTypes.NumKillsElite: value = tracker.KillsElite; break;
                case StatTypes.NumKillsBoss: value = tracker.KillsBoss; break;
                case StatTypes.NumKillsRival: value = tracker.KillsRival; break;
                case StatTypes.NumData: value = tracker.DataCollected; break;
                case StatTypes.AvgData:
                    value = tracker.DataCollected;
                    previous = SteamHelper.GetStatFloat(StatTypes.AvgData);
                    break;
                case StatTypes.AvgDataPercent:
                    value = tracker.DataCollected / tracker.DataDropped;
                    previous = SteamHelper.GetStatFloat(StatTypes.AvgDataPercent);
                    break;
                case StatTypes.AvgTime:
                    value = tracker.GameTime;
                    previous = SteamHelper.GetStatFloat(StatTypes.AvgTime);
                    break;
            }
                
            CreateStatLabel(stats[i], value, float.NaN, i);

            yield return new WaitForSeconds(0.125f);
        }
    }
    IEnumerator DisplayStats(Score score, Tracker tracker)
    {
        // The flag is raised before the request is made, so a callback that fires immediately
        // still clears it rather than being overwritten afterwards.
        waitingForUserStats = true;
        SteamHelper.RequestUserStats(OnUserStatsReceived);
        while (waitingForUserStats == true)
            yield return null;

        List<StatTypes> stats = new List<StatTypes>();
        stats.Add(StatTypes.NumRuns);
        stats.Add(StatTypes.AvgData);
        stats.Add(StatTypes.AvgDataPercent);
        stats.Add(StatTypes.AvgLevel);
        stats.Add(StatTypes.AvgTime);
        stats.Add(StatTypes.NumKillsCommon);
        stats.Add(StatTypes.NumKillsElite);
        stats.Add(StatTypes.NumKillsBoss);
        stats.Add(StatTypes.NumKillsRival);

        for (int i = 0; i < stats.Count; i++)
        {
            float value = 0;
            switch (stats[i])
            {
                // Counters are read as Steam int stats and the averages below as float stats; both
                // end up in the same float value.
                case StatTypes.NumKillsCommon:
                    value = SteamHelper.GetStatInt(stats[i]);
                    break;
                case StatTypes.NumKillsElite:
                    value = SteamHelper.GetStatInt(stats[i]);
                    break;
                case StatTypes.NumKillsBoss:
                    value = SteamHelper.GetStatInt(stats[i]);
                    break;
                case StatTypes.NumKillsRival:
                    value = SteamHelper.GetStatInt(stats[i]);
                    break;
                case StatTypes.NumRuns:
                    value = SteamHelper.GetStatInt(stats[i]);
                    break;
                case StatTypes.AvgData:
                    value = SteamHelper.GetStatFloat(stats[i]);
                    break;
                case StatTypes.AvgDataPercent:
                    value = SteamHelper.GetStatFloat(stats[i]);
                    break;
                case StatTypes.AvgLevel:
                    value = SteamHelper.GetStatFloat(stats[i]);
                    break;
                case StatTypes.AvgTime:
                    value = SteamHelper.GetStatFloat(stats[i]);
                    break;
            }

            CreateStatLabel(stats[i], value, float.NaN, i);

            yield return new WaitForSeconds(0.125f);
        }
    }
	/// <summary>
	/// The callback's payload is not inspected; receiving any result is what releases the wait in
	/// DisplayStats.
	/// </summary>
	private void OnUserStatsReceived(UserStatsReceived_t result)
	{
        waitingForUserStats = false;
	}
    private void CreateStatLabel(StatTypes stat, float value, float previous, int index)
	{
		// Rows hang downward from a point 100 units above this object's origin.
		var localPosition = Vector3.up * 100;

		// "Label" remains the caption for any stat type not handled by the switch.
		string labelText = "Label";
		switch (stat)
		{
			case StatTypes.NumKillsCommon: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagKillsCommon")}"; break;
			case StatTypes.NumKillsElite: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagKillsElite")}"; break;
			case StatTypes.NumKillsBoss: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagKillsBoss")}"; break;
			case StatTypes.NumKillsRival: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagKillsRival")}"; break;
			case StatTypes.NumData: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagData")}"; break;
			case StatTypes.NumDataPercent: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagDataPercent")}"; break;
			case StatTypes.NumTime: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagTime")}"; break;
			case StatTypes.NumRuns: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagRuns")}"; break;
			case StatTypes.AvgLevel: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagLevelAverage")}"; break;
			case StatTypes.AvgData: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagDataAverage")}"; break;
			case StatTypes.AvgDataPercent: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagDataAveragePercent")}"; break;
			case StatTypes.AvgTime: labelText = $"{Singleton<StringPool>.Instance.Get("UI", "tagTimeAverage")}"; break;
		}

		// A real previous value selects the comparison layout; NaN selects the plain layout in the
		// else branch.
		if (!float.IsNaN(previous))
		{
			var label0 = HLabel.CreateLabel(transform, labelText, HLabel.Alignments.Left);
			// The caption sits 50 units left and each row drops index × 1.5 × 5 = 7.5 units; for
			// example index 3 lands at y = 100 − 22.5 = 77.5.
			label0.transform.localPosition = localPosition + Vector3.left * 50 + Vector3.down * (float)index * 1.5f * 5;
			// Shows the running total previous + value, rounded; for example a previous 120 and
			// this game's 8 display as 128.
			var label1 = HLabel.CreateText(transform, $"{Mathf.RoundToInt(previous + value)}{GetStatSuffix(stat)}", HLabel.Alignments.Left);
			label1.transform.localPosition = localPosition + Vector3.right * 50 + Vector3.down * (float)index * 1.5f * 5;
			var delta = string.Empty;

			float deltaValue = 0f;

			// Relies on enum order: types declared before AvgLevel are treated as counters and
			// show "+value" only when it is positive, so a zero count leaves the delta empty.
			if (stat < StatTypes.AvgLevel)
			{
				if (value > 0)
				{
					delta += "+";
					deltaValue = value;
					delta += $"{Mathf.RoundToInt(deltaValue)}";
				}
			}
			else
			{
				// For averages the sign comes from comparing old and new; for example previous
				// 12.4 and value 10 give "-" and |10 − 12.4| = 2.4 rounds to 2, so "-2". Equal
				// values show "0" with no sign.
				if (previous > value)
					delta += "-";
				else if (previous < value)
					delta += "+";

				deltaValue = Mathf.Abs(value - previous);
				delta += $"{Mathf.RoundToInt(deltaValue)}";
			}
			var label2 = HLabel.CreateLabel(transform, $"{delta}", HLabel.Alignments.Left);
			// The delta sits 25 units to the right of the value on the same row.
			label2.transform.localPosition = label1.transform.localPosition + Vector3.right * 25;
		}
		else
		{
			var label0 = HLabel.CreateLabel(transform, labelText, HLabel.Alignments.Left);
			label0.transform.localPosition = localPosition + Vector3.left * 50 + Vector3.down * (float)index * 1.5f * 5;
			var label1 = HLabel.CreateText(transform, $"{Mathf.RoundToInt(value)}{GetStatSuffix(stat)}", HLabel.Alignments.Left);
			label1.transform.localPosition = localPosition + Vector3.right * 50 + Vector3.down * (float)index * 1.5f * 5;
		}
	}
	/// <summary>
	/// Only the two percentage stats get a "%" suffix; every other stat gets an empty suffix.
	/// </summary>
	public static string GetStatSuffix(StatTypes stat)
	{
		switch (stat)
		{
			case StatTypes.AvgDataPercent: return "%";
			case StatTypes.NumDataPercent: return "%";
			default: return string.Empty;
		}
	}
}
