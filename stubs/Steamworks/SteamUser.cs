// Local stand-in for Steamworks.NET's SteamUser, written from the game's callers: the id of the one
// local user (STEAM_STANDIN_USER_ID, see SteamAPI.cs).
namespace Steamworks {
	public static class SteamUser {
		public static CSteamID GetSteamID() {
			LocalClient.EnsureInit();
			return new CSteamID(LocalClient.UserId);
		}
	}
}
