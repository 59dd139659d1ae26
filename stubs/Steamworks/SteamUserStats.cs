// Stand-in for Steamworks.NET's SteamUserStats: the local user's stats and leaderboard scores, kept in memory.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	public static class SteamUserStats
	{
		class Row
		{
			public LeaderboardEntry_t entry;
			public int[] details;
		}

		class Board
		{
			public string name;
			public ELeaderboardSortMethod sort;
			public Row row; // the local user's entry, the only user there is
		}

		static Dictionary<string, int> ints = new Dictionary<string, int>();
		static Dictionary<string, float> floats = new Dictionary<string, float>();
		static Dictionary<string, (double count, double length)> rates = new Dictionary<string, (double, double)>();
		static List<Board> boards = new List<Board>();
		static List<Row[]> downloads = new List<Row[]>();

		internal static void Clear()
		{
			ints.Clear();
			floats.Clear();
			rates.Clear();
			boards.Clear();
			downloads.Clear();
		}

		static ulong GameID => (ulong)new CGameID(SteamUtils.GetAppID());

		public static bool RequestCurrentStats()
		{
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK, m_steamIDUser = SteamUser.GetSteamID() });
			return true;
		}

		public static bool StoreStats()
		{
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		// A stat never set reads 0.
		public static bool GetStat(string name, out int value)
		{
			ints.TryGetValue(name, out value);
			// Gives true for any name, even before the stats were requested; Steam gives false for
			// a stat the app does not define or before the user's stats are received.
			return true;
		}

		public static bool GetStat(string name, out float value)
		{
			floats.TryGetValue(name, out value);
			return true;
		}

		public static bool SetStat(string name, int value)
		{
			ints[name] = value;
			return true;
		}

		// An average-rate stat reads the sum of the counts over the sum of the session lengths.
		public static bool UpdateAvgRateStat(string name, float countThisSession, double sessionLength)
		{
			rates.TryGetValue(name, out var r);
			r = (r.count + countThisSession, r.length + sessionLength);
			rates[name] = r;
			floats[name] = r.length > 0 ? (float)(r.count / r.length) : 0f;
			return true;
		}

		public static SteamAPICall_t FindOrCreateLeaderboard(string name, ELeaderboardSortMethod sort, ELeaderboardDisplayType display)
		{
			int i = boards.FindIndex(b => b.name == name);
			if (i < 0)
			{
				// The display type is ignored here; Steam uses it when it creates the board.
				boards.Add(new Board { name = name, sort = sort });
				i = boards.Count - 1;
			}
			return SteamAPI.PostResult(new LeaderboardFindResult_t { m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)i + 1), m_bLeaderboardFound = 1 });
		}

		static Board Get(SteamLeaderboard_t h)
		{
			ulong i = h.m_SteamLeaderboard;
			return i >= 1 && i <= (ulong)boards.Count ? boards[(int)i - 1] : null;
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t h, ELeaderboardUploadScoreMethod method, int score, int[] details, int detailCount)
		{
			Board board = Get(h);
			var result = new LeaderboardScoreUploaded_t { m_hSteamLeaderboard = h, m_nScore = score };
			if (board != null)
			{
				result.m_bSuccess = 1;
				Row old = board.row;
				bool better = old == null || method == ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodForceUpdate
					|| (board.sort == ELeaderboardSortMethod.k_ELeaderboardSortMethodAscending ? score < old.entry.m_nScore : score > old.entry.m_nScore);
				if (better)
				{
					int[] kept = new int[Math.Min(detailCount, details?.Length ?? 0)];
					if (kept.Length > 0) Array.Copy(details, kept, kept.Length);
					// The rank is always 1 because there is one user; on Steam it is the entry's
					// place among all users.
					board.row = new Row { details = kept, entry = new LeaderboardEntry_t { m_steamIDUser = SteamUser.GetSteamID(), m_nGlobalRank = 1, m_nScore = score, m_cDetails = kept.Length } };
					result.m_bScoreChanged = 1;
				}
			}
			return SteamAPI.PostResult(result);
		}

		// Global takes ranks start..end, GlobalAroundUser offsets start..end from the user's rank, Friends the user.
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t h, ELeaderboardDataRequest request, int start, int end)
		{
			Row row = Get(h)?.row;
			bool shown = row != null && request switch
			{
				ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal => start <= 1 && end >= 1,
				ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser => start <= 0 && end >= 0,
				_ => true,
			};
			downloads.Add(shown ? new[] { row } : new Row[0]);
			return SteamAPI.PostResult(new LeaderboardScoresDownloaded_t
			{
				m_hSteamLeaderboard = h,
				m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t((ulong)downloads.Count),
				m_cEntryCount = shown ? 1 : 0,
			});
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t h, int index, out LeaderboardEntry_t entry, int[] details, int detailsMax)
		{
			entry = default;
			ulong d = h.m_SteamLeaderboardEntries;
			if (d < 1 || d > (ulong)downloads.Count) return false;
			Row[] rows = downloads[(int)d - 1];
			if (index < 0 || index >= rows.Length) return false;
			entry = rows[index].entry;
			if (details != null)
				Array.Copy(rows[index].details, details, Math.Min(Math.Min(detailsMax, details.Length), rows[index].details.Length));
			return true;
		}
	}
}
