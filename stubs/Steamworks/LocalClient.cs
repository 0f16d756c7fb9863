// Part of the local stand-in for Steamworks.NET, written from the game's callers: the state of the one
// local user (id, persona name, app id), the stand-in's folder, and the "online" registry through which
// game processes on this machine see each other. The folder (STEAM_STANDIN_DIR, see SteamAPI.cs) holds:
//   remote/<user id>/          SteamRemoteStorage files (names escaped, see LocalFiles.EscapeName)
//   stats/<user id>.txt        stats and achievements (SteamUserStats)
//   leaderboards/<name>.txt    leaderboard entries of every user of this machine
//   online/users/<user id>.txt persona name, process id, loopback port, app id and lobby of a user;
//                              written only by that user's process
//   online/lobbies/<id>.txt    owner, member limit, members and data of a lobby; written only by its owner
// A user counts as online (signed in and playing) while the process named in its file runs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Steamworks {
	internal sealed class LocalUser {
		public ulong Id;
		public string Name = "";
		public int Pid;
		public int Port;
		public ulong AppId;
		public ulong Lobby;
		public bool Online;
	}

	internal static class LocalClient {
		internal static readonly object Sync = new object();
		internal static bool Initialized;
		internal static ulong UserId;
		internal static string PersonaName;
		internal static ulong AppId;
		internal static string Root;

		private static Dictionary<ulong, LocalUser> s_LastSeen = new Dictionary<ulong, LocalUser>();
		private static DateTime s_NextPresencePoll = DateTime.MinValue;

		internal static string UsersDir { get { return Path.Combine(Root, "online", "users"); } }
		internal static string LobbiesDir { get { return Path.Combine(Root, "online", "lobbies"); } }

		internal static void EnsureInit() {
			if (!Initialized) {
				throw new InvalidOperationException("Steamworks is not initialized: SteamAPI.Init has not succeeded.");
			}
		}

		internal static string UserFile(ulong id) {
			return Path.Combine(UsersDir, id + ".txt");
		}

		internal static bool IsProcessAlive(int pid) {
			if (pid <= 0) {
				return false;
			}
			if (pid == Process.GetCurrentProcess().Id) {
				return true;
			}
			if (Directory.Exists("/proc/self")) {
				return Directory.Exists("/proc/" + pid);
			}
			try {
				return !Process.GetProcessById(pid).HasExited;
			}
			catch (Exception) {
				return false;
			}
		}

		internal static LocalUser ReadUser(ulong id) {
			Dictionary<string, string> file = LocalFiles.ReadKeyValues(UserFile(id));
			if (file == null) {
				return null;
			}
			LocalUser user = new LocalUser();
			user.Id = id;
			user.Name = LocalFiles.Get(file, "name");
			int.TryParse(LocalFiles.Get(file, "pid"), out user.Pid);
			int.TryParse(LocalFiles.Get(file, "port"), out user.Port);
			ulong.TryParse(LocalFiles.Get(file, "app"), out user.AppId);
			ulong.TryParse(LocalFiles.Get(file, "lobby"), out user.Lobby);
			user.Online = user.Port != 0 && IsProcessAlive(user.Pid);
			return user;
		}

		// Every other user this machine knows of (the stand-in's friends list), online or not, by id.
		internal static List<LocalUser> OtherUsers() {
			List<LocalUser> users = new List<LocalUser>();
			if (!Directory.Exists(UsersDir)) {
				return users;
			}
			foreach (string path in Directory.GetFiles(UsersDir, "*.txt")) {
				ulong id;
				if (!ulong.TryParse(Path.GetFileNameWithoutExtension(path), out id) || id == 0 || id == UserId) {
					continue;
				}
				LocalUser user = ReadUser(id);
				if (user != null) {
					users.Add(user);
				}
			}
			users.Sort((a, b) => a.Id.CompareTo(b.Id));
			return users;
		}

		// Writes this user's registry file; port 0 means signed out.
		internal static void WritePresence(int port, ulong lobby) {
			Dictionary<string, string> file = new Dictionary<string, string>();
			file["name"] = PersonaName;
			file["pid"] = port == 0 ? "0" : Process.GetCurrentProcess().Id.ToString();
			file["port"] = port.ToString();
			file["app"] = AppId.ToString();
			file["lobby"] = lobby.ToString();
			LocalFiles.WriteKeyValues(UserFile(UserId), file);
		}

		// Called from RunCallbacks about once a second: posts PersonaStateChange_t for friends who came
		// online, went offline, changed name or changed lobby since the last look. Init calls it with
		// post false to take the first look without posting.
		internal static void PollPresence(bool post) {
			if (post && DateTime.UtcNow < s_NextPresencePoll) {
				return;
			}
			s_NextPresencePoll = DateTime.UtcNow.AddSeconds(1);
			Dictionary<ulong, LocalUser> seen = new Dictionary<ulong, LocalUser>();
			foreach (LocalUser user in OtherUsers()) {
				seen[user.Id] = user;
				if (!post) {
					continue;
				}
				LocalUser last;
				s_LastSeen.TryGetValue(user.Id, out last);
				EPersonaChange change = 0;
				bool wasOnline = last != null && last.Online;
				ulong lastLobby = wasOnline ? last.Lobby : 0;
				ulong lobby = user.Online ? user.Lobby : 0;
				if (user.Online && !wasOnline) {
					change |= EPersonaChange.k_EPersonaChangeStatus | EPersonaChange.k_EPersonaChangeGamePlayed;
				}
				else if (!user.Online && wasOnline) {
					change |= EPersonaChange.k_EPersonaChangeStatus | EPersonaChange.k_EPersonaChangeGoneOffline;
				}
				if (lobby != lastLobby) {
					change |= EPersonaChange.k_EPersonaChangeGameServer;
				}
				if (last != null && last.Name != user.Name) {
					change |= EPersonaChange.k_EPersonaChangeName;
				}
				if (change != 0) {
					PersonaStateChange_t callback = new PersonaStateChange_t();
					callback.m_ulSteamID = user.Id;
					callback.m_nChangeFlags = change;
					CallbackQueue.Post(callback);
				}
			}
			s_LastSeen = seen;
		}
	}

	// Small file helpers: atomic writes (write aside, then rename over) so that other processes read either
	// the old or the new content, one-line-per-key text files, and names escaped into file names.
	internal static class LocalFiles {
		// The file aside starts with '.', which no escaped name does, so folder listings can skip it.
		internal static void WriteAtomic(string path, byte[] data) {
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = Path.Combine(Path.GetDirectoryName(path), "." + Path.GetFileName(path) + "." + Process.GetCurrentProcess().Id + "." + System.Threading.Thread.CurrentThread.ManagedThreadId + ".tmp");
			File.WriteAllBytes(temp, data);
			if (File.Exists(path)) {
				File.Replace(temp, path, null);
			}
			else {
				try {
					File.Move(temp, path);
				}
				catch (IOException) {
					File.Replace(temp, path, null);
				}
			}
		}

		internal static Dictionary<string, string> ReadKeyValues(string path) {
			string[] lines;
			try {
				lines = File.ReadAllLines(path, Encoding.UTF8);
			}
			catch (IOException) {
				return null;
			}
			catch (UnauthorizedAccessException) {
				return null;
			}
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string line in lines) {
				int eq = line.IndexOf('=');
				if (eq <= 0) {
					continue;
				}
				values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
			}
			return values;
		}

		internal static void WriteKeyValues(string path, Dictionary<string, string> values) {
			StringBuilder text = new StringBuilder();
			foreach (KeyValuePair<string, string> pair in values) {
				text.Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value ?? "")).Append('\n');
			}
			WriteAtomic(path, Encoding.UTF8.GetBytes(text.ToString()));
		}

		internal static string Get(Dictionary<string, string> values, string key) {
			string value;
			return values != null && values.TryGetValue(key, out value) ? value : "";
		}

		// Turns a name into a file name that keeps every character: anything but letters, digits, '.', '-'
		// and '_' becomes %XX (UTF-8), so "Saves\save0.sav" is stored as "Saves%5Csave0.sav".
		internal static string EscapeName(string name) {
			StringBuilder escaped = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(name)) {
				char c = (char)b;
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || (c == '.' && escaped.Length > 0)) {
					escaped.Append(c);
				}
				else {
					escaped.Append('%').Append(((int)b).ToString("X2"));
				}
			}
			return escaped.ToString();
		}

		internal static string UnescapeName(string fileName) {
			List<byte> bytes = new List<byte>();
			for (int i = 0; i < fileName.Length; i++) {
				if (fileName[i] == '%' && i + 2 < fileName.Length) {
					bytes.Add(Convert.ToByte(fileName.Substring(i + 1, 2), 16));
					i += 2;
				}
				else {
					bytes.Add((byte)fileName[i]);
				}
			}
			return Encoding.UTF8.GetString(bytes.ToArray());
		}
	}
}
