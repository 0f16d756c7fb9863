// Local stand-in for Steamworks.NET's SteamUserStats, written from the game's callers. There is no stats
// schema: any stat name holds an int (0 until set) and any achievement name can be set.
//  - Stats and achievements are kept per user in the stand-in's folder, stats/<user id>.txt, loaded when
//    SteamAPI.Init signs in and written by StoreStats.
//  - Global stats (RequestGlobalStats, GetGlobalStat) are the sums over every user's stored stats on this
//    machine.
//  - Leaderboards are leaderboards/<name>.txt, one entry per user of this machine. Scores rank highest
//    first; KeepBest keeps the higher score.
//    The "friends" of a Friends download are every user of this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Steamworks {
	public static class SteamUserStats {
		private sealed class Entry {
			public ulong User;
			public int Score;
			public long Time;
			public int[] Details = new int[0];
		}

		private static readonly object s_Sync = new object();
		private static readonly Dictionary<string, int> s_Stats = new Dictionary<string, int>();
		private static readonly HashSet<string> s_Achievements = new HashSet<string>();
		private static readonly List<string> s_Leaderboards = new List<string>();
		private static readonly Dictionary<ulong, List<KeyValuePair<int, Entry>>> s_Downloads = new Dictionary<ulong, List<KeyValuePair<int, Entry>>>();
		private static Dictionary<string, long> s_GlobalStats;
		private static ulong s_LastDownload;

		private static string StatsFolder {
			get { return Path.Combine(LocalClient.Root, "stats"); }
		}

		// SteamAPI.Init.
		internal static void Load() {
			lock (s_Sync) {
				s_Stats.Clear();
				s_Achievements.Clear();
				s_GlobalStats = null;
				Dictionary<string, string> file = LocalFiles.ReadKeyValues(Path.Combine(StatsFolder, LocalClient.UserId + ".txt"));
				if (file == null) {
					return;
				}
				foreach (KeyValuePair<string, string> pair in file) {
					int value;
					if (pair.Key.StartsWith("stat.") && int.TryParse(pair.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
						s_Stats[pair.Key.Substring(5)] = value;
					}
					else if (pair.Key.StartsWith("achievement.") && pair.Value == "1") {
						s_Achievements.Add(pair.Key.Substring(12));
					}
				}
			}
		}

		// The stats are loaded at sign-in, so this only posts UserStatsReceived_t.
		public static bool RequestCurrentStats() {
			LocalClient.EnsureInit();
			UserStatsReceived_t received = new UserStatsReceived_t();
			received.m_nGameID = LocalClient.AppId;
			received.m_eResult = EResult.k_EResultOK;
			received.m_steamIDUser = new CSteamID(LocalClient.UserId);
			CallbackQueue.Post(received);
			return true;
		}

		public static bool GetStat(string pchName, out int pData) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				s_Stats.TryGetValue(pchName, out pData);
			}
			return true;
		}

		public static bool SetStat(string pchName, int nData) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				s_Stats[pchName] = nData;
			}
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				pbAchieved = s_Achievements.Contains(pchName);
			}
			return true;
		}

		public static bool SetAchievement(string pchName) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				s_Achievements.Add(pchName);
			}
			return true;
		}

		// There is no overlay to show the progress on; false once the achievement is unlocked.
		public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				return !s_Achievements.Contains(pchName);
			}
		}

		public static bool StoreStats() {
			LocalClient.EnsureInit();
			Dictionary<string, string> file = new Dictionary<string, string>();
			lock (s_Sync) {
				foreach (KeyValuePair<string, int> stat in s_Stats) {
					file["stat." + stat.Key] = stat.Value.ToString(CultureInfo.InvariantCulture);
				}
				foreach (string achievement in s_Achievements) {
					file["achievement." + achievement] = "1";
				}
				LocalFiles.WriteKeyValues(Path.Combine(StatsFolder, LocalClient.UserId + ".txt"), file);
			}
			return true;
		}

		public static SteamAPICall_t RequestGlobalStats(int nHistoryDays) {
			LocalClient.EnsureInit();
			Dictionary<string, long> sums = new Dictionary<string, long>();
			if (Directory.Exists(StatsFolder)) {
				foreach (string path in Directory.GetFiles(StatsFolder, "*.txt")) {
					Dictionary<string, string> file = LocalFiles.ReadKeyValues(path);
					if (file == null) {
						continue;
					}
					foreach (KeyValuePair<string, string> pair in file) {
						long value;
						if (pair.Key.StartsWith("stat.") && long.TryParse(pair.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) {
							string name = pair.Key.Substring(5);
							long sum;
							sums.TryGetValue(name, out sum);
							sums[name] = sum + value;
						}
					}
				}
			}
			lock (s_Sync) {
				s_GlobalStats = sums;
			}
			SteamAPICall_t call = CallbackQueue.NewCall();
			CallbackQueue.PostResult(call, new GlobalStatsReceived_t());
			return call;
		}

		// False for a stat no user of this machine has stored, or before RequestGlobalStats.
		public static bool GetGlobalStat(string pchStatName, out long pData) {
			LocalClient.EnsureInit();
			pData = 0;
			lock (s_Sync) {
				return s_GlobalStats != null && s_GlobalStats.TryGetValue(pchStatName, out pData);
			}
		}

		// Every board ranks highest first (descending, the one sort the game asks for); a board is created
		// (empty) by its first upload.
		public static SteamAPICall_t FindOrCreateLeaderboard(string pchLeaderboardName, ELeaderboardSortMethod eLeaderboardSortMethod, ELeaderboardDisplayType eLeaderboardDisplayType) {
			LocalClient.EnsureInit();
			SteamAPICall_t call = CallbackQueue.NewCall();
			LeaderboardFindResult_t result = new LeaderboardFindResult_t();
			if (!string.IsNullOrEmpty(pchLeaderboardName)) {
				lock (s_Sync) {
					int index = s_Leaderboards.IndexOf(pchLeaderboardName);
					if (index < 0) {
						s_Leaderboards.Add(pchLeaderboardName);
						index = s_Leaderboards.Count - 1;
					}
					result.m_hSteamLeaderboard = new SteamLeaderboard_t((ulong)index + 1);
					result.m_bLeaderboardFound = 1;
				}
			}
			CallbackQueue.PostResult(call, result);
			return call;
		}

		public static SteamAPICall_t UploadLeaderboardScore(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardUploadScoreMethod eLeaderboardUploadScoreMethod, int nScore, int[] pScoreDetails, int cScoreDetailsCount) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				string path = BoardPath(hSteamLeaderboard);
				if (path == null) {
					return SteamAPICall_t.Invalid;
				}
				List<Entry> entries = ReadBoard(path);
				Entry mine = entries.Find(e => e.User == LocalClient.UserId);
				if (mine == null || nScore > mine.Score) {
					if (mine == null) {
						mine = new Entry();
						mine.User = LocalClient.UserId;
						entries.Add(mine);
					}
					mine.Score = nScore;
					mine.Time = DateTime.UtcNow.Ticks;
					mine.Details = new int[Math.Max(0, Math.Min(cScoreDetailsCount, pScoreDetails == null ? 0 : pScoreDetails.Length))];
					Array.Copy(pScoreDetails ?? new int[0], mine.Details, mine.Details.Length);
					WriteBoard(path, entries);
				}
			}
			return CallbackQueue.NewCall();
		}

		// Global: ranks nRangeStart to nRangeEnd (from 1). GlobalAroundUser: the user's rank plus nRangeStart
		// to plus nRangeEnd (nothing if the user has no score). Friends: this user and every other user of
		// this machine, whatever the range.
		public static SteamAPICall_t DownloadLeaderboardEntries(SteamLeaderboard_t hSteamLeaderboard, ELeaderboardDataRequest eLeaderboardDataRequest, int nRangeStart, int nRangeEnd) {
			LocalClient.EnsureInit();
			List<KeyValuePair<int, Entry>> picked = new List<KeyValuePair<int, Entry>>();
			ulong handle;
			lock (s_Sync) {
				string path = BoardPath(hSteamLeaderboard);
				if (path == null) {
					return SteamAPICall_t.Invalid;
				}
				List<Entry> entries = ReadBoard(path);
				int first = 1;
				int last = entries.Count;
				if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal) {
					first = Math.Max(1, nRangeStart);
					last = Math.Min(entries.Count, nRangeEnd);
				}
				else if (eLeaderboardDataRequest == ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser) {
					int rank = entries.FindIndex(e => e.User == LocalClient.UserId) + 1;
					first = rank == 0 ? 1 : Math.Max(1, rank + nRangeStart);
					last = rank == 0 ? 0 : Math.Min(entries.Count, rank + nRangeEnd);
				}
				for (int rank = first; rank <= last; rank++) {
					picked.Add(new KeyValuePair<int, Entry>(rank, entries[rank - 1]));
				}
				handle = ++s_LastDownload;
				s_Downloads[handle] = picked;
			}
			SteamAPICall_t call = CallbackQueue.NewCall();
			LeaderboardScoresDownloaded_t result = new LeaderboardScoresDownloaded_t();
			result.m_hSteamLeaderboardEntries = new SteamLeaderboardEntries_t(handle);
			CallbackQueue.PostResult(call, result);
			return call;
		}

		public static bool GetDownloadedLeaderboardEntry(SteamLeaderboardEntries_t hSteamLeaderboardEntries, int index, out LeaderboardEntry_t pLeaderboardEntry, int[] pDetails, int cDetailsMax) {
			LocalClient.EnsureInit();
			pLeaderboardEntry = new LeaderboardEntry_t();
			lock (s_Sync) {
				List<KeyValuePair<int, Entry>> entries;
				if (!s_Downloads.TryGetValue(hSteamLeaderboardEntries.m_SteamLeaderboardEntries, out entries) || index < 0 || index >= entries.Count) {
					return false;
				}
				Entry entry = entries[index].Value;
				pLeaderboardEntry.m_steamIDUser = new CSteamID(entry.User);
				pLeaderboardEntry.m_nGlobalRank = entries[index].Key;
				pLeaderboardEntry.m_nScore = entry.Score;
				if (pDetails != null) {
					Array.Copy(entry.Details, pDetails, Math.Max(0, Math.Min(entry.Details.Length, Math.Min(cDetailsMax, pDetails.Length))));
				}
				return true;
			}
		}

		private static string BoardPath(SteamLeaderboard_t board) {
			ulong index = board.m_SteamLeaderboard;
			if (index == 0 || index > (ulong)s_Leaderboards.Count) {
				return null;
			}
			return Path.Combine(LocalClient.Root, "leaderboards", LocalFiles.EscapeName(s_Leaderboards[(int)index - 1]) + ".txt");
		}

		// One line per user: user id, score, upload time (ticks), details; ranked highest score first,
		// then earliest upload.
		private static List<Entry> ReadBoard(string path) {
			List<Entry> entries = new List<Entry>();
			string[] lines;
			try {
				lines = File.ReadAllLines(path);
			}
			catch (IOException) {
				return entries;
			}
			foreach (string line in lines) {
				string[] parts = line.Split(' ');
				if (parts.Length < 3) {
					continue;
				}
				Entry entry = new Entry();
				entry.User = ulong.Parse(parts[0], CultureInfo.InvariantCulture);
				entry.Score = int.Parse(parts[1], CultureInfo.InvariantCulture);
				entry.Time = long.Parse(parts[2], CultureInfo.InvariantCulture);
				entry.Details = new int[parts.Length - 3];
				for (int i = 3; i < parts.Length; i++) {
					entry.Details[i - 3] = int.Parse(parts[i], CultureInfo.InvariantCulture);
				}
				entries.Add(entry);
			}
			entries.Sort((a, b) => a.Score != b.Score ? b.Score.CompareTo(a.Score) : a.Time.CompareTo(b.Time));
			return entries;
		}

		private static void WriteBoard(string path, List<Entry> entries) {
			StringBuilder text = new StringBuilder();
			foreach (Entry entry in entries) {
				text.Append(entry.User.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(entry.Score.ToString(CultureInfo.InvariantCulture)).Append(' ').Append(entry.Time.ToString(CultureInfo.InvariantCulture));
				foreach (int detail in entry.Details) {
					text.Append(' ').Append(detail.ToString(CultureInfo.InvariantCulture));
				}
				text.Append('\n');
			}
			LocalFiles.WriteAtomic(path, Encoding.UTF8.GetBytes(text.ToString()));
		}
	}
}
