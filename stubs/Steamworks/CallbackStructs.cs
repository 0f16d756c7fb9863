// Local stand-in for Steamworks.NET's callback and data structs, written from the game's callers: each
// carries only the fields the game (or src/Game.cs, for LeaderboardFindResult_t) reads. The
// stand-in fills them in and posts them through Callback<T>/CallResult<T> on SteamAPI.RunCallbacks.
using System;

namespace Steamworks {
	// Another user sent this user a P2P packet while no session with them is accepted.
	public struct P2PSessionRequest_t {
		public CSteamID m_steamIDRemote;
	}

	// A P2P session could not be made or was lost; m_eP2PSessionError is an EP2PSessionError value.
	public struct P2PSessionConnectFail_t {
		public CSteamID m_steamIDRemote;
		public byte m_eP2PSessionError;
	}

	public struct P2PSessionState_t {
		public byte m_bConnectionActive;
		public byte m_bConnecting;
		public byte m_eP2PSessionError;
	}

	public struct LobbyCreated_t {
		public EResult m_eResult;
		public ulong m_ulSteamIDLobby;
	}

	public struct LobbyEnter_t {
		public ulong m_ulSteamIDLobby;
	}

	// A member entered or left a lobby this user is in; m_rgfChatMemberStateChange holds
	// EChatMemberStateChange flags.
	public struct LobbyChatUpdate_t {
		public ulong m_ulSteamIDUserChanged;
		public uint m_rgfChatMemberStateChange;
	}

	public struct LobbyDataUpdate_t {
		public ulong m_ulSteamIDLobby;
	}

	// Posted when the user accepts a lobby invite in the client's own interface; the stand-in has no
	// such interface, so it never posts it.
	public struct GameLobbyJoinRequested_t {
		public CSteamID m_steamIDLobby;
		public CSteamID m_steamIDFriend;
	}

	public struct PersonaStateChange_t {
		public ulong m_ulSteamID;
		public EPersonaChange m_nChangeFlags;
	}

	public struct FriendGameInfo_t {
		public CGameID m_gameID;
		public CSteamID m_steamIDLobby;
	}

	// Posted on the big-picture text entry closing; the stand-in has no such overlay, so it never posts it.
	public struct GamepadTextInputDismissed_t {
	}

	public struct LeaderboardFindResult_t {
		public SteamLeaderboard_t m_hSteamLeaderboard;
		public byte m_bLeaderboardFound;
	}

	public struct LeaderboardScoresDownloaded_t {
		public SteamLeaderboardEntries_t m_hSteamLeaderboardEntries;
	}

	public struct LeaderboardEntry_t {
		public CSteamID m_steamIDUser;
		public int m_nGlobalRank;
		public int m_nScore;
	}

	public struct GlobalStatsReceived_t {
	}
}
