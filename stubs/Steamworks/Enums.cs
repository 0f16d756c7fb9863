// Local stand-in for Steamworks.NET's enums, written from the game's callers: only the values the game
// names (and EResult values the stand-in reports). The numbers are those of the Steamworks SDK's public
// headers, so flags combine and casts to byte/uint compare as the callers expect.
using System;

namespace Steamworks {
	public enum EResult {
		k_EResultOK = 1,
		k_EResultFail = 2,
	}

	public enum EP2PSend {
		k_EP2PSendReliable = 2,
		k_EP2PSendReliableWithBuffering = 3,
	}

	public enum EP2PSessionError {
		k_EP2PSessionErrorNotRunningApp = 1,
		k_EP2PSessionErrorNoRightsToApp = 2,
		k_EP2PSessionErrorDestinationNotLoggedIn = 3,
		k_EP2PSessionErrorTimeout = 4,
		k_EP2PSessionErrorMax = 5,
	}

	public enum ELobbyType {
		k_ELobbyTypePublic = 2,
	}

	[Flags]
	public enum EFriendFlags {
		k_EFriendFlagImmediate = 0x04,
	}

	[Flags]
	public enum EChatMemberStateChange {
		k_EChatMemberStateChangeEntered = 0x0001,
		k_EChatMemberStateChangeLeft = 0x0002,
		k_EChatMemberStateChangeDisconnected = 0x0004,
	}

	[Flags]
	public enum EPersonaChange {
		k_EPersonaChangeName = 0x0001,
		k_EPersonaChangeStatus = 0x0002,
		k_EPersonaChangeGoneOffline = 0x0008,
		k_EPersonaChangeGamePlayed = 0x0010,
		k_EPersonaChangeGameServer = 0x0020,
		k_EPersonaChangeAvatar = 0x0040,
	}

	public enum ELeaderboardUploadScoreMethod {
		k_ELeaderboardUploadScoreMethodKeepBest = 1,
	}

	public enum ELeaderboardSortMethod {
		k_ELeaderboardSortMethodDescending = 2,
	}

	public enum ELeaderboardDisplayType {
		k_ELeaderboardDisplayTypeNumeric = 1,
	}

	public enum ELeaderboardDataRequest {
		k_ELeaderboardDataRequestGlobal = 0,
		k_ELeaderboardDataRequestGlobalAroundUser = 1,
		k_ELeaderboardDataRequestFriends = 2,
	}

	public enum EGamepadTextInputMode {
		k_EGamepadTextInputModeNormal = 0,
	}

	public enum EGamepadTextInputLineMode {
		k_EGamepadTextInputLineModeSingleLine = 0,
	}
}
