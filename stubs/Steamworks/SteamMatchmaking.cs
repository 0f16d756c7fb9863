// Local stand-in for Steamworks.NET's SteamMatchmaking (lobbies), written from the game's callers
// (src/Network/Connection.cs, src/UI/JoinGame.cs, src/UI/LobbyItem.cs). A lobby lives among the game
// processes on this machine: its owner's process holds it, writes it to online/lobbies/<id>.txt for
// anyone to read (owner, member limit, members, data), and sends every change to the members over
// LoopbackTransport. Joining asks the owner; the owner answers with the lobby. Members get
// LobbyChatUpdate_t when someone enters, leaves or goes away, and LobbyDataUpdate_t when the data
// changes. When the owner leaves or goes away, the first remaining member (the earliest to join) owns it.
// Member 0 is always the owner.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Steamworks {
	internal sealed class LocalLobby {
		public ulong Id;
		public ulong Owner;
		public int Limit;
		public List<ulong> Members = new List<ulong>();
		public Dictionary<string, string> Data = new Dictionary<string, string>();

		internal static string FilePath(ulong id) {
			return Path.Combine(LocalClient.LobbiesDir, id + ".txt");
		}

		internal void Save() {
			Dictionary<string, string> file = new Dictionary<string, string>();
			file["owner"] = Owner.ToString();
			file["limit"] = Limit.ToString();
			file["members"] = string.Join(",", Members);
			foreach (KeyValuePair<string, string> pair in Data) {
				file["data." + pair.Key] = pair.Value;
			}
			LocalFiles.WriteKeyValues(FilePath(Id), file);
		}

		internal static LocalLobby Load(ulong id) {
			Dictionary<string, string> file = LocalFiles.ReadKeyValues(FilePath(id));
			if (file == null) {
				return null;
			}
			LocalLobby lobby = new LocalLobby();
			lobby.Id = id;
			ulong.TryParse(LocalFiles.Get(file, "owner"), out lobby.Owner);
			int.TryParse(LocalFiles.Get(file, "limit"), out lobby.Limit);
			foreach (string member in LocalFiles.Get(file, "members").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
				lobby.Members.Add(ulong.Parse(member));
			}
			foreach (KeyValuePair<string, string> pair in file) {
				if (pair.Key.StartsWith("data.")) {
					lobby.Data[pair.Key.Substring(5)] = pair.Value;
				}
			}
			return lobby;
		}

		internal void Write(BinaryWriter writer) {
			writer.Write(Id);
			writer.Write(Owner);
			writer.Write(Limit);
			writer.Write(Members.Count);
			foreach (ulong member in Members) {
				writer.Write(member);
			}
			writer.Write(Data.Count);
			foreach (KeyValuePair<string, string> pair in Data) {
				writer.Write(pair.Key);
				writer.Write(pair.Value);
			}
		}

		internal static LocalLobby Read(BinaryReader reader) {
			LocalLobby lobby = new LocalLobby();
			lobby.Id = reader.ReadUInt64();
			lobby.Owner = reader.ReadUInt64();
			lobby.Limit = reader.ReadInt32();
			int members = reader.ReadInt32();
			for (int i = 0; i < members; i++) {
				lobby.Members.Add(reader.ReadUInt64());
			}
			int data = reader.ReadInt32();
			for (int i = 0; i < data; i++) {
				string key = reader.ReadString();
				lobby.Data[key] = reader.ReadString();
			}
			return lobby;
		}

		internal bool SameData(LocalLobby other) {
			if (other.Data.Count != Data.Count) {
				return false;
			}
			foreach (KeyValuePair<string, string> pair in Data) {
				string value;
				if (!other.Data.TryGetValue(pair.Key, out value) || value != pair.Value) {
					return false;
				}
			}
			return true;
		}
	}

	public static class SteamMatchmaking {
		private static readonly object s_Sync = new object();
		private static readonly Dictionary<ulong, LocalLobby> s_Joined = new Dictionary<ulong, LocalLobby>();
		private static readonly Dictionary<ulong, SteamAPICall_t> s_PendingJoins = new Dictionary<ulong, SteamAPICall_t>();
		private static readonly List<ulong> s_JoinOrder = new List<ulong>();
		private static readonly Random s_Random = new Random();

		// A lobby member's frame to send once the lock is let go.
		private struct Outgoing {
			public ulong To;
			public byte Kind;
			public byte[] Body;
		}

		/// <summary>
		/// The lobby type is ignored, so anyone who knows a lobby's id can ask to join it, and no
		/// upper member limit is checked; Steam applies the type and caps a lobby at 250 members.
		/// </summary>
		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers) {
			LocalClient.EnsureInit();
			SteamAPICall_t call = CallbackQueue.NewCall();
			LobbyCreated_t created = new LobbyCreated_t();
			if (cMaxMembers < 1) {
				created.m_eResult = EResult.k_EResultFail;
				CallbackQueue.Post(created);
				CallbackQueue.PostResult(call, created);
				return call;
			}
			LocalLobby lobby = new LocalLobby();
			lock (s_Sync) {
				// Lobby ids are random numbers with the top byte 0x0F, a range of their own.
				do {
					byte[] bytes = new byte[8];
					s_Random.NextBytes(bytes);
					lobby.Id = (BitConverter.ToUInt64(bytes, 0) & 0x00FFFFFFFFFFFFFFUL) | 0x0F00000000000000UL;
				} while (File.Exists(LocalLobby.FilePath(lobby.Id)));
				lobby.Owner = LocalClient.UserId;
				lobby.Limit = cMaxMembers;
				lobby.Members.Add(LocalClient.UserId);
				lobby.Save();
				AddJoined(lobby);
			}
			UpdatePresence();
			created.m_eResult = EResult.k_EResultOK;
			created.m_ulSteamIDLobby = lobby.Id;
			CallbackQueue.Post(created);
			CallbackQueue.PostResult(call, created);
			LobbyEnter_t enter = new LobbyEnter_t();
			enter.m_ulSteamIDLobby = lobby.Id;
			CallbackQueue.Post(enter);
			return call;
		}

		// Asks the lobby's owner to let this user in; LobbyEnter_t follows either way (as a callback and as
		// the call's result), and on success the lobby's getters answer from the owner's copy.
		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby) {
			LocalClient.EnsureInit();
			SteamAPICall_t call = CallbackQueue.NewCall();
			ulong id = steamIDLobby.m_SteamID;
			lock (s_Sync) {
				if (s_Joined.ContainsKey(id)) {
					PostEnter(id, call);
					return call;
				}
			}
			ThreadPool.QueueUserWorkItem(state => AskToJoin(id, call));
			return call;
		}

		public static void LeaveLobby(CSteamID steamIDLobby) {
			LocalClient.EnsureInit();
			List<Outgoing> outgoing = new List<Outgoing>();
			lock (s_Sync) {
				LocalLobby lobby;
				if (!s_Joined.TryGetValue(steamIDLobby.m_SteamID, out lobby)) {
					return;
				}
				RemoveJoined(lobby.Id);
				if (lobby.Owner == LocalClient.UserId) {
					lobby.Members.Remove(LocalClient.UserId);
					if (lobby.Members.Count == 0) {
						File.Delete(LocalLobby.FilePath(lobby.Id));
					}
					else {
						lobby.Owner = lobby.Members[0];
						SendState(outgoing, lobby, LocalClient.UserId, EChatMemberStateChange.k_EChatMemberStateChangeLeft, 0);
					}
				}
				else {
					outgoing.Add(Frame(lobby.Owner, LoopbackTransport.KindLobbyLeave, LobbyIdBytes(lobby.Id)));
				}
			}
			Send(outgoing);
			UpdatePresence();
		}

		// Only the owner sets lobby data.
		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue) {
			LocalClient.EnsureInit();
			List<Outgoing> outgoing = new List<Outgoing>();
			lock (s_Sync) {
				LocalLobby lobby;
				if (!s_Joined.TryGetValue(steamIDLobby.m_SteamID, out lobby) || lobby.Owner != LocalClient.UserId) {
					return false;
				}
				lobby.Data[pchKey] = pchValue ?? "";
				lobby.Save();
				SendState(outgoing, lobby, 0, 0, 0);
			}
			Send(outgoing);
			PostDataUpdate(steamIDLobby.m_SteamID);
			return true;
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey) {
			LocalClient.EnsureInit();
			LocalLobby lobby = Look(steamIDLobby.m_SteamID);
			string value;
			return lobby != null && lobby.Data.TryGetValue(pchKey, out value) ? value : "";
		}

		// The getters read the lobby at once, so the request only posts LobbyDataUpdate_t.
		public static bool RequestLobbyData(CSteamID steamIDLobby) {
			LocalClient.EnsureInit();
			if (!steamIDLobby.IsValid()) {
				return false;
			}
			PostDataUpdate(steamIDLobby.m_SteamID);
			return true;
		}

		public static CSteamID GetLobbyOwner(CSteamID steamIDLobby) {
			LocalClient.EnsureInit();
			LocalLobby lobby = Look(steamIDLobby.m_SteamID);
			return lobby != null ? new CSteamID(lobby.Owner) : CSteamID.Nil;
		}

		/// <summary>
		/// Like the other getters, this also answers for a lobby this user is not in, reading its
		/// file while the owner is online; Steam gives the member count and the members only for
		/// lobbies the user is in.
		/// </summary>
		public static int GetNumLobbyMembers(CSteamID steamIDLobby) {
			LocalClient.EnsureInit();
			LocalLobby lobby = Look(steamIDLobby.m_SteamID);
			return lobby != null ? lobby.Members.Count : 0;
		}

		public static int GetLobbyMemberLimit(CSteamID steamIDLobby) {
			LocalClient.EnsureInit();
			LocalLobby lobby = Look(steamIDLobby.m_SteamID);
			return lobby != null ? lobby.Limit : 0;
		}

		public static CSteamID GetLobbyMemberByIndex(CSteamID steamIDLobby, int iMember) {
			LocalClient.EnsureInit();
			LocalLobby lobby = Look(steamIDLobby.m_SteamID);
			if (lobby == null || iMember < 0 || iMember >= lobby.Members.Count) {
				return CSteamID.Nil;
			}
			return new CSteamID(lobby.Members[iMember]);
		}

		// The lobby this user shows friends (SteamFriends.GetFriendGamePlayed): the last one entered.
		internal static ulong CurrentLobby() {
			lock (s_Sync) {
				return s_JoinOrder.Count > 0 ? s_JoinOrder[s_JoinOrder.Count - 1] : 0;
			}
		}

		// SteamAPI.Shutdown.
		internal static void LeaveAll() {
			List<ulong> ids;
			lock (s_Sync) {
				ids = new List<ulong>(s_Joined.Keys);
				s_PendingJoins.Clear();
			}
			foreach (ulong id in ids) {
				LeaveLobby(new CSteamID(id));
			}
		}

		// A lobby this user is in (its live copy), or else the one on file while its owner is online.
		private static LocalLobby Look(ulong id) {
			lock (s_Sync) {
				LocalLobby joined;
				if (s_Joined.TryGetValue(id, out joined)) {
					return joined;
				}
			}
			LocalLobby lobby = LocalLobby.Load(id);
			if (lobby == null || lobby.Owner == 0) {
				return null;
			}
			LocalUser owner = LocalClient.ReadUser(lobby.Owner);
			return owner != null && owner.Online ? lobby : null;
		}

		private static void AskToJoin(ulong id, SteamAPICall_t call) {
			LocalLobby lobby = Look(id);
			if (lobby == null || lobby.Owner == LocalClient.UserId) {
				PostEnter(id, call);
				return;
			}
			lock (s_Sync) {
				s_PendingJoins[id] = call;
			}
			bool sent = LoopbackTransport.Send(lobby.Owner, LoopbackTransport.KindLobbyJoin, LobbyIdBytes(id));
			// The owner's answer ends the wait (OnLobbyMessage); with no answer in 10 s the join fails.
			DateTime giveUp = DateTime.UtcNow.AddSeconds(sent ? 10 : 0);
			while (true) {
				lock (s_Sync) {
					SteamAPICall_t pending;
					if (!s_PendingJoins.TryGetValue(id, out pending) || pending.m_SteamAPICall != call.m_SteamAPICall) {
						return;
					}
					if (DateTime.UtcNow >= giveUp) {
						s_PendingJoins.Remove(id);
						break;
					}
				}
				Thread.Sleep(20);
			}
			PostEnter(id, call);
		}

		// Frames from other members (LoopbackTransport's reader threads).
		internal static void OnLobbyMessage(ulong from, byte kind, byte[] body) {
			BinaryReader reader = new BinaryReader(new MemoryStream(body));
			List<Outgoing> outgoing = new List<Outgoing>();
			ulong me = LocalClient.UserId;
			switch (kind) {
				case LoopbackTransport.KindLobbyJoin: {
					ulong id = reader.ReadUInt64();
					MemoryStream reply = new MemoryStream();
					BinaryWriter writer = new BinaryWriter(reply);
					writer.Write(id);
					bool entered = false;
					lock (s_Sync) {
						LocalLobby lobby;
						if (s_Joined.TryGetValue(id, out lobby) && lobby.Owner == me && (lobby.Members.Contains(from) || lobby.Members.Count < lobby.Limit)) {
							if (!lobby.Members.Contains(from)) {
								lobby.Members.Add(from);
								lobby.Save();
								entered = true;
								SendState(outgoing, lobby, from, EChatMemberStateChange.k_EChatMemberStateChangeEntered, from);
							}
							writer.Write(true);
							lobby.Write(writer);
						}
						else {
							writer.Write(false);
						}
					}
					outgoing.Add(Frame(from, LoopbackTransport.KindLobbyJoinReply, reply.ToArray()));
					Send(outgoing);
					if (entered) {
						PostChatUpdate(from, EChatMemberStateChange.k_EChatMemberStateChangeEntered);
					}
					break;
				}
				case LoopbackTransport.KindLobbyJoinReply: {
					ulong id = reader.ReadUInt64();
					bool ok = reader.ReadBoolean();
					LocalLobby lobby = ok ? LocalLobby.Read(reader) : null;
					SteamAPICall_t call;
					lock (s_Sync) {
						if (!s_PendingJoins.TryGetValue(id, out call)) {
							// The wait ran out before the answer came: leave again.
							if (ok) {
								outgoing.Add(Frame(from, LoopbackTransport.KindLobbyLeave, LobbyIdBytes(id)));
							}
							call = SteamAPICall_t.Invalid;
						}
						else {
							s_PendingJoins.Remove(id);
							if (ok) {
								AddJoined(lobby);
							}
						}
					}
					Send(outgoing);
					if (call.m_SteamAPICall != 0) {
						UpdatePresence();
						PostEnter(id, call);
					}
					break;
				}
				case LoopbackTransport.KindLobbyLeave: {
					ulong id = reader.ReadUInt64();
					bool left = false;
					lock (s_Sync) {
						LocalLobby lobby;
						if (s_Joined.TryGetValue(id, out lobby) && lobby.Owner == me && lobby.Members.Remove(from)) {
							lobby.Save();
							left = true;
							SendState(outgoing, lobby, from, EChatMemberStateChange.k_EChatMemberStateChangeLeft, from);
						}
					}
					Send(outgoing);
					if (left) {
						PostChatUpdate(from, EChatMemberStateChange.k_EChatMemberStateChangeLeft);
					}
					break;
				}
				case LoopbackTransport.KindLobbyState: {
					ulong changed = reader.ReadUInt64();
					EChatMemberStateChange change = (EChatMemberStateChange)reader.ReadUInt32();
					LocalLobby lobby = LocalLobby.Read(reader);
					bool postChange = false;
					bool postData = false;
					bool presence = false;
					lock (s_Sync) {
						LocalLobby old;
						if (!s_Joined.TryGetValue(lobby.Id, out old)) {
							return;
						}
						if (!lobby.Members.Contains(me)) {
							RemoveJoined(lobby.Id);
							presence = true;
						}
						else {
							s_Joined[lobby.Id] = lobby;
							if (lobby.Owner == me) {
								lobby.Save();
							}
							postChange = changed != 0 && (change == EChatMemberStateChange.k_EChatMemberStateChangeEntered) != old.Members.Contains(changed);
							postData = !lobby.SameData(old);
						}
					}
					if (presence) {
						UpdatePresence();
					}
					if (postChange) {
						PostChatUpdate(changed, change);
					}
					if (postData) {
						PostDataUpdate(lobby.Id);
					}
					break;
				}
			}
		}

		// A user went away (their process ended): they leave every lobby this user is in with them. The
		// owner tells the others; if the owner went, the next owner takes the lobby over and tells them.
		internal static void OnPeerLost(ulong peer) {
			List<Outgoing> outgoing = new List<Outgoing>();
			List<ulong> lost = new List<ulong>();
			lock (s_Sync) {
				foreach (LocalLobby lobby in s_Joined.Values) {
					if (!lobby.Members.Contains(peer) || (lobby.Owner != peer && lobby.Owner != LocalClient.UserId)) {
						continue;
					}
					lobby.Members.Remove(peer);
					lobby.Owner = lobby.Members[0];
					if (lobby.Owner == LocalClient.UserId) {
						lobby.Save();
						SendState(outgoing, lobby, peer, EChatMemberStateChange.k_EChatMemberStateChangeDisconnected, 0);
					}
					lost.Add(lobby.Id);
				}
			}
			Send(outgoing);
			foreach (ulong id in lost) {
				PostChatUpdate(peer, EChatMemberStateChange.k_EChatMemberStateChangeDisconnected);
			}
		}

		private static void AddJoined(LocalLobby lobby) {
			s_Joined[lobby.Id] = lobby;
			s_JoinOrder.Remove(lobby.Id);
			s_JoinOrder.Add(lobby.Id);
		}

		private static void RemoveJoined(ulong id) {
			s_Joined.Remove(id);
			s_JoinOrder.Remove(id);
		}

		private static void UpdatePresence() {
			LocalClient.WritePresence(LoopbackTransport.Port, CurrentLobby());
		}

		// Queues the lobby, with the change it went through, for every member but this user and skip.
		private static void SendState(List<Outgoing> outgoing, LocalLobby lobby, ulong changed, EChatMemberStateChange change, ulong skip) {
			MemoryStream body = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(body);
			writer.Write(changed);
			writer.Write((uint)change);
			lobby.Write(writer);
			byte[] bytes = body.ToArray();
			foreach (ulong member in lobby.Members) {
				if (member != LocalClient.UserId && member != skip) {
					outgoing.Add(Frame(member, LoopbackTransport.KindLobbyState, bytes));
				}
			}
		}

		private static Outgoing Frame(ulong to, byte kind, byte[] body) {
			Outgoing frame = new Outgoing();
			frame.To = to;
			frame.Kind = kind;
			frame.Body = body;
			return frame;
		}

		private static void Send(List<Outgoing> outgoing) {
			foreach (Outgoing frame in outgoing) {
				LoopbackTransport.Send(frame.To, frame.Kind, frame.Body);
			}
		}

		private static byte[] LobbyIdBytes(ulong id) {
			return BitConverter.GetBytes(id);
		}

		/// <summary>
		/// Only the lobby id is filled in, so m_EChatRoomEnterResponse stays 0 on success and on
		/// failure alike; Steam sets it to k_EChatRoomEnterResponseSuccess or to an error code.
		/// </summary>
		private static void PostEnter(ulong id, SteamAPICall_t call) {
			LobbyEnter_t enter = new LobbyEnter_t();
			enter.m_ulSteamIDLobby = id;
			CallbackQueue.Post(enter);
			CallbackQueue.PostResult(call, enter);
		}

		private static void PostChatUpdate(ulong changed, EChatMemberStateChange change) {
			// m_ulSteamIDLobby and m_ulSteamIDMakingChange are left 0, while Steam fills in both.
			LobbyChatUpdate_t update = new LobbyChatUpdate_t();
			update.m_ulSteamIDUserChanged = changed;
			update.m_rgfChatMemberStateChange = (uint)change;
			CallbackQueue.Post(update);
		}

		private static void PostDataUpdate(ulong id) {
			// m_ulSteamIDMember and m_bSuccess are left 0; for lobby data, Steam sets the member
			// to the lobby's own id and sets m_bSuccess to true on success.
			LobbyDataUpdate_t update = new LobbyDataUpdate_t();
			update.m_ulSteamIDLobby = id;
			CallbackQueue.Post(update);
		}
	}
}
