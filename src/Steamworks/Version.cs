/*
 * Compile-time constants for the wrapper, SDK and native DLL versions and both DLL byte sizes.
 */
using System;

namespace Steamworks {
	public static class Version {
		public const string SteamworksNETVersion = "13.0.0";
		public const string SteamworksSDKVersion = "1.46";
		public const string SteamAPIDLLVersion = "05.25.65.21";
		public const int SteamAPIDLLSize = 259360;
		public const int SteamAPI64DLLSize = 289568;
	}
}
