// Local stand-in for Steamworks.NET's SteamFriends, written from the game's callers. The friends list is
// every other user this machine knows of (each game process signed in to the stand-in registers its user
// in online/users/); a friend plays the game while their process runs, and shows the lobby they are in.
// Changes reach the game as PersonaStateChange_t (see LocalClient.PollPresence). Rich presence is kept
// for this process only, as nothing in the game reads it back. There are no avatars.
using System;
using System.Collections.Generic;

namespace Steamworks {
	public static class SteamFriends {
		private static readonly Dictionary<string, string> s_RichPresence = new Dictionary<string, string>();

		public static string GetPersonaName() {
			LocalClient.EnsureInit();
			return LocalClient.PersonaName;
		}

		// An unknown user has no name yet: "".
		public static string GetFriendPersonaName(CSteamID steamIDFriend) {
			LocalClient.EnsureInit();
			if (steamIDFriend.m_SteamID == LocalClient.UserId) {
				return LocalClient.PersonaName;
			}
			LocalUser user = steamIDFriend.IsValid() ? LocalClient.ReadUser(steamIDFriend.m_SteamID) : null;
			return user != null ? user.Name : "";
		}

		public static int GetFriendCount(EFriendFlags iFriendFlags) {
			LocalClient.EnsureInit();
			return LocalClient.OtherUsers().Count;
		}

		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) {
			LocalClient.EnsureInit();
			List<LocalUser> users = LocalClient.OtherUsers();
			return iFriend >= 0 && iFriend < users.Count ? new CSteamID(users[iFriend].Id) : CSteamID.Nil;
		}

		public static bool HasFriend(CSteamID steamIDFriend, EFriendFlags iFriendFlags) {
			LocalClient.EnsureInit();
			return steamIDFriend.IsValid() && steamIDFriend.m_SteamID != LocalClient.UserId && LocalClient.ReadUser(steamIDFriend.m_SteamID) != null;
		}

		// True while the friend's game process runs; the lobby is the one they are in, if any.
		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo) {
			LocalClient.EnsureInit();
			pFriendGameInfo = new FriendGameInfo_t();
			LocalUser user = steamIDFriend.IsValid() ? LocalClient.ReadUser(steamIDFriend.m_SteamID) : null;
			if (user == null || !user.Online) {
				return false;
			}
			pFriendGameInfo.m_gameID = new CGameID(user.AppId);
			pFriendGameInfo.m_steamIDLobby = new CSteamID(user.Lobby);
			return true;
		}

		// 0: the user has no avatar.
		public static int GetLargeFriendAvatar(CSteamID steamIDFriend) {
			LocalClient.EnsureInit();
			return 0;
		}

		public static bool SetRichPresence(string pchKey, string pchValue) {
			LocalClient.EnsureInit();
			lock (s_RichPresence) {
				if (string.IsNullOrEmpty(pchValue)) {
					s_RichPresence.Remove(pchKey);
				}
				else {
					s_RichPresence[pchKey] = pchValue;
				}
			}
			return true;
		}

		public static void ClearRichPresence() {
			LocalClient.EnsureInit();
			lock (s_RichPresence) {
				s_RichPresence.Clear();
			}
		}
	}
}
