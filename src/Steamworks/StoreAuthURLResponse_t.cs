/*
 * Steam user callback whose k_iCallback matches its CallbackIdentity; the URL is marshalled inline
 * as a fixed 512-character string.
 */
using System.Runtime.InteropServices;

namespace Steamworks {
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	[CallbackIdentity(Constants.k_iSteamUserCallbacks + 65)]
	public struct StoreAuthURLResponse_t {
		public const int k_iCallback = Constants.k_iSteamUserCallbacks + 65;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
		public string m_szURL; //512 characters for URL
	}
}
