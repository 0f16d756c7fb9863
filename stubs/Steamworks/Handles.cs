// Local stand-in for Steamworks.NET's handle types (SteamAPICall_t, SteamLeaderboard_t,
// SteamLeaderboardEntries_t), written from the game's callers: plain numbers that name a pending call, a
// leaderboard found by SteamUserStats.FindOrCreateLeaderboard and a downloaded set of entries.
using System;

namespace Steamworks {
	[Serializable]
	public struct SteamAPICall_t {
		public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0x0);
		public ulong m_SteamAPICall;

		public SteamAPICall_t(ulong value) {
			m_SteamAPICall = value;
		}

		public override string ToString() {
			return m_SteamAPICall.ToString();
		}
	}

	[Serializable]
	public struct SteamLeaderboard_t {
		public ulong m_SteamLeaderboard;

		public SteamLeaderboard_t(ulong value) {
			m_SteamLeaderboard = value;
		}

		public override string ToString() {
			return m_SteamLeaderboard.ToString();
		}
	}

	[Serializable]
	public struct SteamLeaderboardEntries_t {
		public ulong m_SteamLeaderboardEntries;

		public SteamLeaderboardEntries_t(ulong value) {
			m_SteamLeaderboardEntries = value;
		}

		public override string ToString() {
			return m_SteamLeaderboardEntries.ToString();
		}
	}
}
