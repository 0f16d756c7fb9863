// Local stand-in for Steamworks.NET's CSteamID, written from the game's callers: a 64-bit id of a user
// or a lobby. In the stand-in any id but 0 is valid; user ids come from STEAM_STANDIN_USER_ID (see
// SteamAPI.cs) and lobby ids are made by SteamMatchmaking.CreateLobby.
using System;

namespace Steamworks {
	[Serializable]
	public struct CSteamID : IEquatable<CSteamID> {
		public static readonly CSteamID Nil = new CSteamID();

		public ulong m_SteamID;

		public CSteamID(ulong ulSteamID) {
			m_SteamID = ulSteamID;
		}

		public void Clear() {
			m_SteamID = 0;
		}

		public bool IsValid() {
			return m_SteamID != 0;
		}

		public override string ToString() {
			return m_SteamID.ToString();
		}

		public override bool Equals(object other) {
			return other is CSteamID && this == (CSteamID)other;
		}

		public override int GetHashCode() {
			return m_SteamID.GetHashCode();
		}

		public bool Equals(CSteamID other) {
			return m_SteamID == other.m_SteamID;
		}

		public static bool operator ==(CSteamID x, CSteamID y) {
			return x.m_SteamID == y.m_SteamID;
		}

		public static bool operator !=(CSteamID x, CSteamID y) {
			return !(x == y);
		}

		public static explicit operator CSteamID(ulong value) {
			return new CSteamID(value);
		}

		public static explicit operator ulong(CSteamID that) {
			return that.m_SteamID;
		}
	}
}
