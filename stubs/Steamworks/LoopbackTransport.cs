// Part of the local stand-in for Steamworks.NET, written from the game's callers: the wire between game
// processes on this machine. Each process listens on a TCP port on 127.0.0.1 (chosen by the system and
// written to its online/users file) and opens one connection to each user it sends to. A connection
// starts with the sender's and the receiver's user ids (the receiver answers 1, or 0 if it is not that
// user) and then carries frames: [int body length][byte kind][body]. Connections stay open until a
// process signs out or ends, so a connection closing means that user is gone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Steamworks {
	internal static class LoopbackTransport {
		internal const byte KindPacket = 1;
		internal const byte KindSessionClose = 2;
		internal const byte KindLobbyJoin = 3;
		internal const byte KindLobbyJoinReply = 4;
		internal const byte KindLobbyLeave = 5;
		internal const byte KindLobbyState = 6;

		private sealed class Link {
			public ulong Peer;
			public TcpClient Client;
			public NetworkStream Stream;
			public readonly object WriteLock = new object();
			public bool Closed;
		}

		private static readonly object s_Sync = new object();
		private static readonly object s_ConnectLock = new object();
		private static readonly Dictionary<ulong, Link> s_Out = new Dictionary<ulong, Link>();
		private static readonly List<Link> s_In = new List<Link>();
		private static TcpListener s_Listener;
		private static volatile bool s_Running;

		internal static int Port { get; private set; }

		internal static void Start() {
			s_Listener = new TcpListener(IPAddress.Loopback, 0);
			s_Listener.Start();
			Port = ((IPEndPoint)s_Listener.LocalEndpoint).Port;
			s_Running = true;
			TcpListener listener = s_Listener;
			Thread accept = new Thread(() => AcceptLoop(listener));
			accept.IsBackground = true;
			accept.Name = "Steamworks stand-in: accept";
			accept.Start();
		}

		internal static void Stop() {
			List<Link> links;
			lock (s_Sync) {
				s_Running = false;
				links = new List<Link>(s_Out.Values);
				links.AddRange(s_In);
				s_Out.Clear();
				s_In.Clear();
			}
			try {
				s_Listener.Stop();
			}
			catch (Exception) {
			}
			foreach (Link link in links) {
				link.Closed = true;
				link.Client.Close();
			}
			Port = 0;
		}

		internal static bool IsConnected(ulong peer) {
			lock (s_Sync) {
				return s_Out.ContainsKey(peer) || s_In.Exists(l => l.Peer == peer);
			}
		}

		// Sends one frame to a user, connecting first if need be; false if the user is not online or the
		// connection fails.
		internal static bool Send(ulong peer, byte kind, byte[] body) {
			Link link = Connect(peer);
			if (link == null) {
				return false;
			}
			byte[] frame = new byte[5 + body.Length];
			BitConverter.GetBytes(body.Length).CopyTo(frame, 0);
			frame[4] = kind;
			body.CopyTo(frame, 5);
			try {
				lock (link.WriteLock) {
					link.Stream.Write(frame, 0, frame.Length);
				}
				return true;
			}
			catch (Exception) {
				Lost(link);
				return false;
			}
		}

		private static Link Connect(ulong peer) {
			Link link;
			lock (s_Sync) {
				if (s_Out.TryGetValue(peer, out link)) {
					return link;
				}
			}
			lock (s_ConnectLock) {
				lock (s_Sync) {
					if (s_Out.TryGetValue(peer, out link)) {
						return link;
					}
					if (!s_Running) {
						return null;
					}
				}
				LocalUser user = LocalClient.ReadUser(peer);
				if (user == null || !user.Online) {
					return null;
				}
				TcpClient client = new TcpClient(AddressFamily.InterNetwork);
				NetworkStream stream;
				try {
					client.NoDelay = true;
					client.Connect(IPAddress.Loopback, user.Port);
					stream = client.GetStream();
					byte[] hello = new byte[16];
					BitConverter.GetBytes(LocalClient.UserId).CopyTo(hello, 0);
					BitConverter.GetBytes(peer).CopyTo(hello, 8);
					stream.Write(hello, 0, hello.Length);
					stream.ReadTimeout = 5000;
					if (stream.ReadByte() != 1) {
						client.Close();
						return null;
					}
					stream.ReadTimeout = Timeout.Infinite;
				}
				catch (Exception) {
					client.Close();
					return null;
				}
				link = new Link();
				link.Peer = peer;
				link.Client = client;
				link.Stream = stream;
				lock (s_Sync) {
					if (!s_Running) {
						client.Close();
						return null;
					}
					s_Out[peer] = link;
				}
				// The other side never writes on this connection, so a read returns only when it closes.
				Thread watch = new Thread(() => {
					try {
						while (link.Stream.ReadByte() != -1) {
						}
					}
					catch (Exception) {
					}
					Lost(link);
				});
				watch.IsBackground = true;
				watch.Name = "Steamworks stand-in: link to " + peer;
				watch.Start();
				return link;
			}
		}

		private static void AcceptLoop(TcpListener listener) {
			while (true) {
				TcpClient client;
				try {
					client = listener.AcceptTcpClient();
				}
				catch (Exception) {
					if (!s_Running || listener != s_Listener) {
						return;
					}
					continue;
				}
				Thread read = new Thread(() => ReadIncoming(client));
				read.IsBackground = true;
				read.Name = "Steamworks stand-in: incoming";
				read.Start();
			}
		}

		private static void ReadIncoming(TcpClient client) {
			Link link = null;
			try {
				client.NoDelay = true;
				NetworkStream stream = client.GetStream();
				BinaryReader reader = new BinaryReader(stream);
				ulong from = reader.ReadUInt64();
				ulong to = reader.ReadUInt64();
				if (from == 0 || to != LocalClient.UserId) {
					stream.WriteByte(0);
					client.Close();
					return;
				}
				link = new Link();
				link.Peer = from;
				link.Client = client;
				link.Stream = stream;
				lock (s_Sync) {
					if (!s_Running) {
						client.Close();
						return;
					}
					s_In.Add(link);
				}
				stream.WriteByte(1);
				while (true) {
					int length = reader.ReadInt32();
					byte kind = reader.ReadByte();
					byte[] body = reader.ReadBytes(length);
					if (body.Length != length) {
						break;
					}
					try {
						Receive(from, kind, body);
					}
					catch (Exception e) {
						Console.Error.WriteLine("Steamworks stand-in: frame " + kind + " from " + from + " failed: " + e);
					}
				}
			}
			catch (Exception) {
			}
			if (link != null) {
				Lost(link);
			}
			else {
				client.Close();
			}
		}

		private static void Receive(ulong from, byte kind, byte[] body) {
			switch (kind) {
				case KindPacket:
					SteamNetworking.OnPacket(from, body);
					break;
				case KindSessionClose:
					SteamNetworking.OnSessionClosed(from);
					break;
				case KindLobbyJoin:
				case KindLobbyJoinReply:
				case KindLobbyLeave:
				case KindLobbyState:
					SteamMatchmaking.OnLobbyMessage(from, kind, body);
					break;
			}
		}

		// A connection closed or failed: when it was the last one with that user, the user is gone.
		private static void Lost(Link link) {
			bool gone;
			lock (s_Sync) {
				if (link.Closed) {
					return;
				}
				link.Closed = true;
				Link current;
				if (s_Out.TryGetValue(link.Peer, out current) && current == link) {
					s_Out.Remove(link.Peer);
				}
				s_In.Remove(link);
				gone = s_Running && !s_Out.ContainsKey(link.Peer) && !s_In.Exists(l => l.Peer == link.Peer);
			}
			link.Client.Close();
			if (gone) {
				SteamNetworking.OnPeerLost(link.Peer);
				SteamMatchmaking.OnPeerLost(link.Peer);
			}
		}
	}
}
