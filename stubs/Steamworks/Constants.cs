// Local stand-in for Steamworks.NET's Constants and CallbackIdentityAttribute, written from the game's
// callers: the game's own callback structs in src/Steamworks/ name their callback number with these.
// The stand-in dispatches callbacks by their type, so the numbers are only labels here.
using System;

namespace Steamworks {
	public static class Constants {
		public const int k_iSteamUserCallbacks = 100;
		public const int k_iSteamUserStatsCallbacks = 1100;
	}

	[AttributeUsage(AttributeTargets.Struct, AllowMultiple = false)]
	public class CallbackIdentityAttribute : Attribute {
		public int Identity { get; set; }

		public CallbackIdentityAttribute(int callbackNum) {
			Identity = callbackNum;
		}
	}
}
