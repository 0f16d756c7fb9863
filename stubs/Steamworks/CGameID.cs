// Local stand-in for Steamworks.NET's CGameID, written from the game's callers: the id of the game a
// friend is playing (SteamFriends.GetFriendGamePlayed). In the stand-in it is the app id the running
// game process has (STEAM_STANDIN_APP_ID, 0 by default; see SteamAPI.cs).
using System;

namespace Steamworks {
	[Serializable]
	public struct CGameID : IEquatable<CGameID> {
		public ulong m_GameID;

		public CGameID(ulong GameID) {
			m_GameID = GameID;
		}

		public override string ToString() {
			return m_GameID.ToString();
		}

		public override bool Equals(object other) {
			return other is CGameID && this == (CGameID)other;
		}

		public override int GetHashCode() {
			return m_GameID.GetHashCode();
		}

		public bool Equals(CGameID other) {
			return m_GameID == other.m_GameID;
		}

		public static bool operator ==(CGameID x, CGameID y) {
			return x.m_GameID == y.m_GameID;
		}

		public static bool operator !=(CGameID x, CGameID y) {
			return !(x == y);
		}
	}
}
