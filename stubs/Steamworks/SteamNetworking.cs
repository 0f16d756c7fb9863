// Local stand-in for Steamworks.NET's SteamNetworking (P2P packets), written from the game's callers
// (src/Network/Connection.cs). Packets travel between game processes on this machine over the loopback
// connections of LoopbackTransport, in order and without loss, on the channels the game names (0 main,
// 1 update, 2 event); every send type is delivered reliably. As with the Steam client: packets from a
// user whose session this user has not accepted wait, and P2PSessionRequest_t is posted once; accepting
// (AcceptP2PSessionWithUser, or sending to them) releases them. A session this user sends on stays
// connecting until the other side answers (a packet from them: they accepted); if it does not within
// ConnectTimeoutSeconds, or its user goes away, it ends with P2PSessionConnectFail_t
// (k_EP2PSessionErrorTimeout); one that cannot reach its user (not online on this machine) with
// k_EP2PSessionErrorDestinationNotLoggedIn. A failed session stays failed until the other side answers
// or it is closed.
using System;
using System.Collections.Generic;

namespace Steamworks {
	public static class SteamNetworking {
		private const double ConnectTimeoutSeconds = 10;

		private sealed class Session {
			public bool Accepted;
			public bool Answered;
			public DateTime ConnectingSince = DateTime.MinValue;
			public byte Error;
			public readonly List<KeyValuePair<int, byte[]>> Waiting = new List<KeyValuePair<int, byte[]>>();
		}

		private struct Packet {
			public ulong From;
			public byte[] Data;
		}

		private static readonly object s_Sync = new object();
		private static readonly Dictionary<ulong, Session> s_Sessions = new Dictionary<ulong, Session>();
		private static readonly Dictionary<int, Queue<Packet>> s_Channels = new Dictionary<int, Queue<Packet>>();

		public static bool SendP2PPacket(CSteamID steamIDRemote, byte[] pubData, uint cubData, EP2PSend eP2PSendType, int nChannel = 0) {
			LocalClient.EnsureInit();
			ulong to = steamIDRemote.m_SteamID;
			if (to == 0) {
				return false;
			}
			byte[] data = new byte[cubData];
			if (cubData > 0) {
				Array.Copy(pubData, data, cubData);
			}
			Session session;
			lock (s_Sync) {
				session = GetSession(to);
				session.Accepted = true;
				if (to == LocalClient.UserId) {
					Enqueue(nChannel, to, data);
					return true;
				}
			}
			byte[] body = new byte[4 + data.Length];
			BitConverter.GetBytes(nChannel).CopyTo(body, 0);
			data.CopyTo(body, 4);
			bool sent = LoopbackTransport.Send(to, LoopbackTransport.KindPacket, body);
			lock (s_Sync) {
				if (sent) {
					if (!session.Answered && session.ConnectingSince == DateTime.MinValue) {
						session.ConnectingSince = DateTime.UtcNow;
					}
				}
				else if (session.Error == 0) {
					session.Error = (byte)EP2PSessionError.k_EP2PSessionErrorDestinationNotLoggedIn;
					PostConnectFail(to, session.Error);
				}
			}
			return sent;
		}

		public static bool IsP2PPacketAvailable(out uint pcubMsgSize, int nChannel = 0) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				Queue<Packet> queue;
				if (s_Channels.TryGetValue(nChannel, out queue) && queue.Count > 0) {
					pcubMsgSize = (uint)queue.Peek().Data.Length;
					return true;
				}
			}
			pcubMsgSize = 0;
			return false;
		}

		// Takes the next packet of the channel. A packet longer than cubDest stays queued (false, with its size
		// in pcubMsgSize), so a caller that sized its buffer from IsP2PPacketAvailable while another thread
		// read the same channel asks again rather than getting a cut packet.
		public static bool ReadP2PPacket(byte[] pubDest, uint cubDest, out uint pcubMsgSize, out CSteamID psteamIDRemote, int nChannel = 0) {
			LocalClient.EnsureInit();
			Packet packet;
			lock (s_Sync) {
				Queue<Packet> queue;
				if (!s_Channels.TryGetValue(nChannel, out queue) || queue.Count == 0) {
					pcubMsgSize = 0;
					psteamIDRemote = CSteamID.Nil;
					return false;
				}
				packet = queue.Peek();
				pcubMsgSize = (uint)packet.Data.Length;
				psteamIDRemote = new CSteamID(packet.From);
				if (packet.Data.Length > cubDest || packet.Data.Length > pubDest.Length) {
					return false;
				}
				queue.Dequeue();
			}
			Array.Copy(packet.Data, pubDest, packet.Data.Length);
			return true;
		}

		public static bool AcceptP2PSessionWithUser(CSteamID steamIDRemote) {
			LocalClient.EnsureInit();
			lock (s_Sync) {
				Session session = GetSession(steamIDRemote.m_SteamID);
				session.Accepted = true;
				foreach (KeyValuePair<int, byte[]> waiting in session.Waiting) {
					Enqueue(waiting.Key, steamIDRemote.m_SteamID, waiting.Value);
				}
				session.Waiting.Clear();
			}
			return true;
		}

		// Ends the session: packets from that user that are not read yet are dropped, and the other side's
		// session with this user ends too.
		public static bool CloseP2PSessionWithUser(CSteamID steamIDRemote) {
			LocalClient.EnsureInit();
			ulong peer = steamIDRemote.m_SteamID;
			bool existed;
			lock (s_Sync) {
				existed = s_Sessions.Remove(peer);
				DropQueued(peer);
			}
			if (existed && peer != LocalClient.UserId && LoopbackTransport.IsConnected(peer)) {
				LoopbackTransport.Send(peer, LoopbackTransport.KindSessionClose, new byte[0]);
			}
			return existed;
		}

		public static bool GetP2PSessionState(CSteamID steamIDRemote, out P2PSessionState_t pConnectionState) {
			LocalClient.EnsureInit();
			pConnectionState = new P2PSessionState_t();
			ulong peer = steamIDRemote.m_SteamID;
			lock (s_Sync) {
				Session session;
				if (!s_Sessions.TryGetValue(peer, out session)) {
					return false;
				}
				CheckTimeout(peer, session);
				if (session.Error != 0) {
					pConnectionState.m_eP2PSessionError = session.Error;
				}
				else if (peer == LocalClient.UserId || (session.Answered && LoopbackTransport.IsConnected(peer))) {
					pConnectionState.m_bConnectionActive = 1;
				}
				else {
					pConnectionState.m_bConnecting = 1;
				}
				return true;
			}
		}

		private static Session GetSession(ulong peer) {
			Session session;
			if (!s_Sessions.TryGetValue(peer, out session)) {
				session = new Session();
				s_Sessions[peer] = session;
			}
			return session;
		}

		// A session still connecting after ConnectTimeoutSeconds (the other side never answered) fails.
		private static void CheckTimeout(ulong peer, Session session) {
			if (session.Error == 0 && !session.Answered && session.ConnectingSince != DateTime.MinValue && peer != LocalClient.UserId
				&& (DateTime.UtcNow - session.ConnectingSince).TotalSeconds > ConnectTimeoutSeconds) {
				session.Error = (byte)EP2PSessionError.k_EP2PSessionErrorTimeout;
				PostConnectFail(peer, session.Error);
			}
		}

		// From SteamAPI.RunCallbacks.
		internal static void CheckTimeouts() {
			lock (s_Sync) {
				foreach (KeyValuePair<ulong, Session> session in s_Sessions) {
					CheckTimeout(session.Key, session.Value);
				}
			}
		}

		private static void Enqueue(int channel, ulong from, byte[] data) {
			Queue<Packet> queue;
			if (!s_Channels.TryGetValue(channel, out queue)) {
				queue = new Queue<Packet>();
				s_Channels[channel] = queue;
			}
			Packet packet = new Packet();
			packet.From = from;
			packet.Data = data;
			queue.Enqueue(packet);
		}

		private static void DropQueued(ulong peer) {
			foreach (int channel in new List<int>(s_Channels.Keys)) {
				s_Channels[channel] = new Queue<Packet>(new List<Packet>(s_Channels[channel]).FindAll(p => p.From != peer));
			}
		}

		private static void PostConnectFail(ulong peer, byte error) {
			P2PSessionConnectFail_t callback = new P2PSessionConnectFail_t();
			callback.m_steamIDRemote = new CSteamID(peer);
			callback.m_eP2PSessionError = error;
			CallbackQueue.Post(callback);
		}

		// From LoopbackTransport's reader threads.
		internal static void OnPacket(ulong from, byte[] body) {
			int channel = BitConverter.ToInt32(body, 0);
			byte[] data = new byte[body.Length - 4];
			Array.Copy(body, 4, data, 0, data.Length);
			lock (s_Sync) {
				Session session;
				if (s_Sessions.TryGetValue(from, out session) && session.Accepted) {
					session.Error = 0;
					session.Answered = true;
					Enqueue(channel, from, data);
					return;
				}
				if (session == null) {
					session = GetSession(from);
					P2PSessionRequest_t callback = new P2PSessionRequest_t();
					callback.m_steamIDRemote = new CSteamID(from);
					CallbackQueue.Post(callback);
				}
				session.Answered = true;
				session.Waiting.Add(new KeyValuePair<int, byte[]>(channel, data));
			}
		}

		internal static void OnSessionClosed(ulong from) {
			lock (s_Sync) {
				s_Sessions.Remove(from);
			}
		}

		internal static void OnPeerLost(ulong peer) {
			lock (s_Sync) {
				Session session;
				if (!s_Sessions.TryGetValue(peer, out session)) {
					return;
				}
				session.Waiting.Clear();
				session.Answered = false;
				if (session.Error == 0) {
					session.Error = (byte)EP2PSessionError.k_EP2PSessionErrorTimeout;
					PostConnectFail(peer, session.Error);
				}
			}
		}

		// SteamAPI.Shutdown: sessions end with the sign-out.
		internal static void Reset() {
			lock (s_Sync) {
				s_Sessions.Clear();
				s_Channels.Clear();
			}
		}
	}
}
