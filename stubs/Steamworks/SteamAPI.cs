// Local stand-in for Steamworks.NET's SteamAPI, written from the game's callers (src/Game.cs signs in,
// runs the callbacks each frame and signs out). There is no Steam client on these machines; the stand-in
// plays its part for one local user and the game processes on this machine. Settings (environment
// variables, read by Init):
//   STEAM_STANDIN_USER_ID    the user's 64-bit id, any number but 0 (default 1). Two game processes
//                            that are to play together need different ids; Init fails while another
//                            running process is signed in with the same id.
//   STEAM_STANDIN_USER_NAME  the persona name (default: the operating-system user name).
//   STEAM_STANDIN_DIR        the stand-in's folder (default: the local application data folder
//                            + "/steam-standin", i.e. ~/.local/share/steam-standin on Linux): save files
//                            (remote/<user id>/), stats, leaderboards and the registry of running game
//                            processes and their lobbies (online/). Processes that play together must
//                            share it.
//   STEAM_STANDIN_APP_ID     the app id friends see this process playing (default 0, the id
//                            src/UI/JoinGame.cs looks for).
// Lobbies and P2P packets travel between the processes over TCP on 127.0.0.1 only.
using System;
using System.IO;

namespace Steamworks {
	public static class SteamAPI {
		// Signs the local user in: takes the settings, loads the user's stats, opens the loopback port and
		// registers the user as online. False (with the reason on stderr) if the folder cannot be used or
		// the same user id is signed in in another running process.
		public static bool Init() {
			lock (LocalClient.Sync) {
				if (LocalClient.Initialized) {
					return true;
				}
				ulong userId;
				string idSetting = Environment.GetEnvironmentVariable("STEAM_STANDIN_USER_ID");
				if (string.IsNullOrEmpty(idSetting)) {
					userId = 1;
				}
				else if (!ulong.TryParse(idSetting, out userId) || userId == 0) {
					Console.Error.WriteLine("Steamworks stand-in: STEAM_STANDIN_USER_ID must be a number above 0, not \"" + idSetting + "\".");
					return false;
				}
				string name = Environment.GetEnvironmentVariable("STEAM_STANDIN_USER_NAME");
				if (string.IsNullOrEmpty(name)) {
					name = Environment.UserName;
				}
				ulong appId = 0;
				string appSetting = Environment.GetEnvironmentVariable("STEAM_STANDIN_APP_ID");
				if (!string.IsNullOrEmpty(appSetting) && !ulong.TryParse(appSetting, out appId)) {
					Console.Error.WriteLine("Steamworks stand-in: STEAM_STANDIN_APP_ID must be a number, not \"" + appSetting + "\".");
					return false;
				}
				string root = Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR");
				if (string.IsNullOrEmpty(root)) {
					root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "steam-standin");
				}

				LocalClient.UserId = userId;
				LocalClient.PersonaName = name;
				LocalClient.AppId = appId;
				LocalClient.Root = Path.GetFullPath(root);
				try {
					Directory.CreateDirectory(LocalClient.UsersDir);
					Directory.CreateDirectory(LocalClient.LobbiesDir);
					LocalUser same = LocalClient.ReadUser(userId);
					if (same != null && same.Online && same.Pid != System.Diagnostics.Process.GetCurrentProcess().Id) {
						Console.Error.WriteLine("Steamworks stand-in: user " + userId + " is already signed in by process " + same.Pid + "; give this process another STEAM_STANDIN_USER_ID.");
						return false;
					}
					SteamUserStats.Load();
					LoopbackTransport.Start();
					LocalClient.WritePresence(LoopbackTransport.Port, 0);
				}
				catch (Exception e) {
					Console.Error.WriteLine("Steamworks stand-in: cannot sign in with folder " + LocalClient.Root + ": " + e.Message);
					if (LoopbackTransport.Port != 0) {
						LoopbackTransport.Stop();
					}
					return false;
				}
				LocalClient.Initialized = true;
				LocalClient.PollPresence(false);
				return true;
			}
		}

		// Signs out: leaves the user's lobbies, ends the P2P sessions, closes the port and marks the user
		// offline. Results not yet delivered are dropped.
		public static void Shutdown() {
			lock (LocalClient.Sync) {
				if (!LocalClient.Initialized) {
					return;
				}
				SteamMatchmaking.LeaveAll();
				LoopbackTransport.Stop();
				SteamNetworking.Reset();
				LocalClient.WritePresence(0, 0);
				LocalClient.Initialized = false;
				CallbackQueue.Clear();
			}
		}

		// Delivers, on this thread, the callbacks and call results queued so far, and looks at the
		// friends' state about once a second.
		public static void RunCallbacks() {
			if (!LocalClient.Initialized) {
				return;
			}
			LocalClient.PollPresence(true);
			SteamNetworking.CheckTimeouts();
			CallbackQueue.Run();
		}

		// The stand-in is the client: it runs once Init has succeeded.
		public static bool IsSteamRunning() {
			return LocalClient.Initialized;
		}
	}
}
