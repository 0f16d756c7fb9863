using System.Runtime.InteropServices;

namespace Steamworks {
	/// <summary>
	/// Explicit offsets pin the native layout: the 8-byte ulong at 0, the 4-byte EResult at 8, and
	/// the CSteamID at 12.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Pack = 8)]
	[CallbackIdentity(Constants.k_iSteamUserStatsCallbacks + 1)]
	public struct UserStatsReceived_t {
		public const int k_iCallback = Constants.k_iSteamUserStatsCallbacks + 1;
		[FieldOffset(0)]
		public ulong m_nGameID; //Game these stats are for
		[FieldOffset(8)]
		public EResult m_eResult; //Success / error fetching the stats
		[FieldOffset(12)]
		public CSteamID m_steamIDUser; //The user for whom the stats are retrieved for
	}
}
