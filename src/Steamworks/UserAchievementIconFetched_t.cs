using System.Runtime.InteropServices;

namespace Steamworks {
	/// <summary>
	/// Sequential layout with Pack 8 mirrors the native struct, so reordering or retyping fields
	/// breaks marshalling.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(Constants.k_iSteamUserStatsCallbacks + 9)]
	public struct UserAchievementIconFetched_t {
		public const int k_iCallback = Constants.k_iSteamUserStatsCallbacks + 9;
		public CGameID m_nGameID; //CGameID is a 64bit identifier, which includes the appid.
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
		public string m_rgchAchievementName; //name of the achievement, a little redundant since we know the appid and can just look it up client side, but we also send it for convenience for the client allowing a more flexible transition. k_cchStatNameMax=128.
		/// <summary>
		/// I1 marshals the bool as one byte, as the native layout expects, rather than the default
		/// four-byte form.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)]
		public bool m_bAchieved; //has this been unlocked or not.
		public int m_nIconHandle; //iIcon handle from CSteamUtils::GetImageRGBA
	}
}
