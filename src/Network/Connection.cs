/*
 * Runs a Steam peer-to-peer multiplayer session in which client number 0 is the host and every
 * other peer talks only to the host. Two timers run on thread-pool threads alongside the game
 * loop. One packs per-frame state for entities this peer owns onto the update channel. The other
 * reads that channel and parks each buffer on the target entity's NextNetUpdate slot. Reliable
 * messages on the main and event channels are read by CheckMessages, called from Update, and
 * ReadMessage either acts on them at once or queues them in backlogs that Update drains in a fixed
 * order. Steam callbacks drive lobby creation, join requests and disconnect detection, and the
 * shared Clients list is indexed by client number throughout.
 */
using Lidgren.Network;
using SFML.System;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.UI;

namespace TALBETRA.Network
{
    /// <summary>
    /// One instance holds the whole session state. Its Clients list, Client entry and backlogs are
    /// read both by the game loop and by the two timer callbacks.
    /// </summary>
    internal class Connection
    {
		/// <summary>
		/// Every handler reaches the current level, the players, the HUD, the config and save data
		/// through this reference.
		/// </summary>
		protected Game Game;

		/// <summary>
		/// Steam channel numbers that keep traffic apart. CheckMessages polls only the main and
		/// event channels, so anything sent on CHANNEL_UPDATE is seen only by the unpacking timer
		/// and never reaches ReadMessage.
		/// </summary>
		public static int CHANNEL_MAIN = 0;
		public static int CHANNEL_UPDATE = 1;
		public static int CHANNEL_EVENT = 2;

		/* ================ *\
		|	  CLIENTS  		 |
		\* ================ */
		public List<Client> Clients;
		/// <summary>
		/// The local peer's own entry in Clients. IsHost tests its ClientNo against 0. It is null
		/// before StartServer or InitServerInfo assigns it, and again after Disconnect.
		/// </summary>
		public Client Client;
		/// <summary>
		/// The host always sits at index 0. Indexing an empty list throws, so callers check
		/// Clients.Count before touching Server.
		/// </summary>
		public Client Server { get { return Clients[0]; } }

        /* ================ *\
        |  STEAM CALLBACKS   |
        \* ================ */
        public CSteamID SteamLobbyID;
        /// <summary>
        /// Set by OnSteamLobbyEnter to lobby member 0, and reset to Nil when the host connection is
        /// lost mid-game.
        /// </summary>
        public CSteamID AttemptingToJoinSteamID;
        /// <summary>
        /// Gate for OnSteamLobbyEnter. Only OnSteamLobbyJoinRequested and JoinSteamLobby set it,
        /// and OnSteamLobbyEnter clears it after acting, so lobby entries this peer did not ask for
        /// are ignored.
        /// </summary>
        private bool SteamJoiningLobby = false;
        /// <summary>
        /// Written by a ConnectionResponse refusal or by OnSteamSessionConnectFail. Join's wait
        /// loop polls it and returns it as the failure reason once it has been set.
        /// </summary>
        string CurrentConnStatusMsg = "";
        /// <summary>
        /// Holds the thread started for the latest session request; each new request overwrites the
        /// reference.
        /// </summary>
        private Thread JoiningThread;
        /// <summary>
        /// The callback objects are kept in fields so the registrations stay reachable. Only the
        /// two host lobby callbacks are ever unregistered, in Disconnect.
        /// </summary>
        private Callback<P2PSessionRequest_t> SteamSessionRequest;               // both Server and client
        private Callback<P2PSessionConnectFail_t> SteamSessionConnectFail;       // both Server and client
        private Callback<LobbyCreated_t> SteamLobbyCreated;                      // server only
        private Callback<LobbyEnter_t> SteamLobbyEnter;                          // client only
        private Callback<LobbyChatUpdate_t> SteamLobbyChatUpdate;                // server only
        private Callback<GameLobbyJoinRequested_t> SteamLobbyJoinRequested;      // client only

        /* ================ *\
		|    MSG BACKLOGS	 |
		\* ================ */
        private List<ObjectEvent> PendingObjectEvents = new List<ObjectEvent>();
        /// <summary>
        /// Cloned spawn buffers whose read position is past the message type byte. On clients they
        /// are drained first-in first-out by DispatchPendingObjectSpawns during Update.
        /// </summary>
        private List<NetBuffer> PendingObjectSpawns = new List<NetBuffer>();
        /// <summary>
        /// Network IDs queued by ObjectDespawn messages. DispatchPendingObjectDespawns checks each
        /// one again before removing it, because the level may have changed since it was queued.
        /// </summary>
        private List<int> PendingObjectDespawns = new List<int>();
        /// <summary>
        /// Filled by ReadMessage for MiscEvent messages and for some EncounterCleared results.
        /// Update dispatches all of them and then clears the list.
        /// </summary>
        private List<MiscEvent> MiscEvents = new List<MiscEvent>();

        /* ================ *\
        |    NET THREADSD	 |
        \* ================ */
        public int Ping = 0;
        /// <summary>
        /// Millisecond time of day at which the last Ping was sent; zero means no ping is
        /// outstanding. PingServer will not send while it is non-zero, and PingBack turns it into
        /// Ping and resets it.
        /// </summary>
        private double PingSendTime = 0;
        /// <summary>
        /// System.Threading timers whose callbacks run on thread-pool threads. UnpackUpdates and
        /// PackUpdates can therefore run at the same moment as the game loop.
        /// </summary>
        private Timer UnpackingTimer, PackingTimer;

        /* ================ *\
        |   CHANGE LEVEL     |
        \* ================ */
        Game.LEVEL ChangeLevel_Level;
        /// <summary>
        /// The ChangeLevel fields carry a host ChangeLevel message across the fade-out.
        /// OnChangeLevelFadeEnd consumes them and resets the ID and encounter type to -1
        /// afterwards.
        /// </summary>
        int ChangeLevel_ID = -1;
        int ChangeLevel_EncounterType;
        bool ChangeLevel_Fighting;
        /// <summary>
        /// New spawn positions indexed by player number. Null when the host sent a count of zero.
        /// </summary>
        List<Vector2f> ChangeLevel_SpawnPos;


        #region HOST / JOIN GAME 
        // ======================================
        // COMMENCE LANDFALL COMMENCE
        // ======================================
        // start host
        public Connection(Game Game)
		{
			this.Game = Game;
			// The callbacks below serve both roles. The two host-only lobby callbacks are
			// registered later, in StartServer.
			Clients = new List<Client>();

			// steam callbacks
			SteamSessionRequest = Callback<P2PSessionRequest_t>.Create(new Callback<P2PSessionRequest_t>.DispatchDelegate(OnSteamSessionRequest));
			SteamSessionConnectFail = Callback<P2PSessionConnectFail_t>.Create(new Callback<P2PSessionConnectFail_t>.DispatchDelegate(OnSteamSessionConnectFail));
			// Lobby-enter and join-request handling is registered at construction, so an invite
			// accepted before any Join call is still caught.
			SteamLobbyEnter = Callback<LobbyEnter_t>.Create(new Callback<LobbyEnter_t>.DispatchDelegate(OnSteamLobbyEnter));
			SteamLobbyJoinRequested = Callback<GameLobbyJoinRequested_t>.Create(new Callback<GameLobbyJoinRequested_t>.DispatchDelegate(OnSteamLobbyJoinRequested));
		}

        // =========================================================
        // HOST
        // =========================================================

        // Start server
        public void StartServer()
		{
			// add local player info
			Client = AddClient(SteamUser.GetSteamID());

            // steam callbacks
            SteamLobbyCreated = Callback<LobbyCreated_t>.Create(new Callback<LobbyCreated_t>.DispatchDelegate(OnSteamLobbyCreated));
            // Registered before CreateLobby so that the LobbyCreated_t result reaches
            // OnSteamLobbyCreated, which stores SteamLobbyID and publishes lobby data.
            SteamLobbyChatUpdate = Callback<LobbyChatUpdate_t>.Create(new Callback<LobbyChatUpdate_t>.DispatchDelegate(OnSteamLobbyChatUpdate));

            // start steam lobby
            SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, Game.Config.MaxPlayers);

            // Both timers fire immediately and then periodically. Their callbacks return early
            // until Game.Multiplayer is true and at least one other client exists.
            StartUnpackingThread();
            StartPackingThread();
		}
       

        // =========================================================
        // CLIENT
        // =========================================================

        // Join game
        public string Join(CSteamID steamID)
		{
			// Resets all client state so that AddClient places the host at index 0, which is the
			// slot Server reads.
			Client = null;
			Clients.Clear();
			// host info
			AddClient(steamID);
			// join server
			SteamMatchmaking.JoinLobby(SteamLobbyID);
            StartUnpackingThread();
            StartPackingThread();

            CurrentConnStatusMsg = "";
            // As a non-host, SendMessage delivers this only to Server. The host's session-request
            // path answers it with a ConnectionResponse refusal or with InitServerInfo.
            NetBuffer msg = new NetBuffer();
            msg.Write((Byte)DataMessageType.ConnectionRequest);
			SendMessage(msg, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_MAIN);

			// wait for conn response from host
			DateTime ts = DateTime.Now;

			// Milliseconds since midnight, used to measure the 20-second join timeout below.
			int startTime = (int)(((ts.TimeOfDay).TotalMilliseconds));

			// The caller is blocked here, so the loop pumps CheckMessages itself. It ends when the
			// host's UpdateAcknowledgment marks Server ready and Game.Player is set, or when
			// Clients is emptied by a disconnect handled inside CheckMessages.
			while (Clients.Count > 0 && (!Server.Ready || Game.Player == null))
			{
				// if failed to join
				if(CurrentConnStatusMsg != "")
				{
					Disconnect();

                    return CurrentConnStatusMsg;
				}

				ts = DateTime.Now;
				// The limit is 20000 ms. For example, with startTime 50000 and a current reading
				// of 70001, the difference is 20001, so the join gives up and tears the session
				// down.
				if( (int)(((ts.TimeOfDay).TotalMilliseconds) - startTime) > 20000)
				{
					// timeout
					Disconnect();

					return "Timed out";
				}

				// ReadMessage runs on this thread through CheckMessages. Each pass then sleeps 10
				// ms.
				CheckMessages();
				Thread.Sleep(10);
			}

			// An empty list means a disconnect happened during the wait, for example a
			// ClientDisconnected message for slot 0, which calls Disconnect through
			// OnClientDisconnected.
			if( Clients.Count == 0 )
            {
                Disconnect();

                return CurrentConnStatusMsg;
			}
			// send acknowledgement of init to host
			SendMessage(CreateMessage(DataMessageType.UpdateAcknowledgment));

            return CurrentConnStatusMsg;
		}

        // Disconnect from everyone
        public void Disconnect(bool saveGame = true)
        {
            // Saving happens before any state is torn down, while Game.Player is still reachable.
            if (Game.Started && saveGame) Game.Save.SaveGames(Game.Player.Character != null);

            // Leaves the lobby under its current ID before SteamLobbyID is cleared further down.
            SteamMatchmaking.LeaveLobby(SteamLobbyID);
            Game.Multiplayer = false;

            // Disposing the timers and nulling the fields stops further pack and unpack ticks. The
            // start methods create new timers on the next session.
            if (UnpackingTimer != null) UnpackingTimer.Dispose();
            UnpackingTimer = null;
            if (PackingTimer != null) PackingTimer.Dispose();
            PackingTimer = null;

            // IsHost must be read here, before Client is nulled at the end of this method, or the
            // host lobby callbacks would never be unregistered.
            if (IsHost())
			{
                if (SteamLobbyCreated != null) SteamLobbyCreated.Unregister();
                if (SteamLobbyChatUpdate != null) SteamLobbyChatUpdate.Unregister();
				SteamLobbyCreated = null;
				SteamLobbyChatUpdate = null;
			}

            SteamLobbyID.Clear();

            // Closes the Steam session with every remote peer. Null slots and the local entry are
            // skipped.
            for (int i = 0; i < Clients.Count; i++)
            {
                if (Clients[i] == null || Clients[i] == Client) continue;
                SteamNetworking.CloseP2PSessionWithUser(Clients[i].SteamID);
            }
			// Clients is emptied and Client nulled, so IsHost returns false and Join's wait loop
			// sees Count == 0.
			Clients.Clear();
            Client = null;
		}

        #endregion

        #region UPDATING   (Updated from game loop)

        // =============================================================================================
        // The main Update Loop!
        // =============================================================================================
        public void Update()
        {
            // Reads main and event messages first, so backlog entries they add are dispatched in
            // the same frame.
            CheckMessages();

            // The host produces spawns and despawns rather than receiving them, so only clients
            // drain those two backlogs. Despawns run before spawns, and object events run after
            // both.
            if (!IsHost())
            {
                // handle object messages
                DispatchPendingObjectDespawns();
                DispatchPendingObjectSpawns();
            }

            // handle object messages
            DispatchPendingObjectEvents();

            // handle misc
            if (MiscEvents.Count != 0)
            {
                // The loop reads Count on every pass, so events added while dispatching are also
                // run before the list is cleared.
                for (int i = 0; i < MiscEvents.Count; i++)
                    MiscEvents[i].Dispatch();

                MiscEvents.Clear();
            }
        }

        #region Unpacking Updates
        // =============================================================================================
        // -- UNPACKING THREAD  -- 
        // updates put into backlog until they're dispatched in the right order        Update() / CheckMessages()
        // =============================================================================================

        public void StartUnpackingThread()
        {
            // The period is Config.ServerTickRate when positive and 40 ms otherwise. For example,
            // 40 ms gives 25 reads a second and 50 ms gives 20.
            UnpackingTimer = new Timer(new TimerCallback(UnpackUpdates), null, 0, Game.Config.ServerTickRate <= 0 ? 40 : Game.Config.ServerTickRate);   // 25 times a second
        }

        //! main thread loop - check for net updates
        public void UnpackUpdates(Object stateInfo)
        {
            // Returns unless a multiplayer session with at least one other peer exists.
            if (!Game.Multiplayer || Clients.Count <= 1) return;

            uint size;

            // Drains every packet waiting on the update channel on each tick.
            while (SteamNetworking.IsP2PPacketAvailable(out size, CHANNEL_UPDATE))
            {
                byte[] bytes = new byte[size];
                uint bytesRead;
                CSteamID o_steamID;

                bool success = SteamNetworking.ReadP2PPacket(bytes, size, out bytesRead, out o_steamID, CHANNEL_UPDATE);
                if (!success)
                {
                    continue;
                }
                // Zero-length packets are skipped. PackUpdates sends such an empty packet after
                // each batch, so those never reach UnpackUpdate.
                if (bytesRead == 0)
                {
                    continue;
                }

                // The NetBuffer wraps the received array directly, and LengthBytes limits it to
                // the bytes actually read.
                NetBuffer msg = new NetBuffer();
                msg.Data = bytes;
                msg.LengthBytes = (int)bytesRead;

                UnpackUpdate(msg);
            }
        }

        /// <summary>
        /// Packet layout is an Int16 network ID, a byte level ID, then the entity's own payload.
        /// The payload is left unread for the entity that receives the buffer.
        /// </summary>
        private void UnpackUpdate(NetBuffer buffer)
        {
            int nid = buffer.ReadInt16();
            // A level ID of 0 targets the overworld level and any other value targets Game.Level.
            // This matches the gl.ID byte written by PackUpdates.
            int levelId = buffer.ReadByte();

			// A negative network ID cannot index NetworkUpdateList, so the packet is dropped.
			if (nid < 0)
				return;

			// Any exception is swallowed so that one bad packet cannot end the timer callback.
			try
			{
				// A buffer is stored only when the entity's slot is empty. Until that slot is
				// cleared, later packets for the same entity are dropped rather than queued.
				if (levelId == 0)
				{
					// OverWorldLevel
					if (Game.OverworldLevel != null
						&& nid < Game.OverworldLevel.NetworkUpdateList.Count
						&& Game.OverworldLevel.NetworkUpdateList[nid] != null
						&& Game.OverworldLevel.NetworkUpdateList[nid].NextNetUpdate == null)
						Game.OverworldLevel.NetworkUpdateList[nid].NextNetUpdate = buffer;
				}
				else
				{
					// Level
					if (Game.Level != null
						&& nid < Game.Level.NetworkUpdateList.Count
						&& Game.Level.NetworkUpdateList[nid] != null
						&& Game.Level.NetworkUpdateList[nid].NextNetUpdate == null)
						Game.Level.NetworkUpdateList[nid].NextNetUpdate = buffer;
				}
			}
			catch(Exception){}
        }

        #endregion

        #region Packing Updates
        // =============================================================================================
        // -- PACKING THREAD  -- 
        // updates put into backlog until they're dispatched in the right order        Update() / CheckMessages()
        // =============================================================================================

        public void StartPackingThread()
        {
            // A fixed 40 ms period, or 25 sends a second, independent of ServerTickRate.
            PackingTimer = new Timer(new TimerCallback(PackUpdates), null, 0, (int)40);   // 25 times a second
        }

        public void PackUpdates(Object stateInfo)
        {
			
			// Nothing is sent outside a multiplayer level with another peer present, or while the
			// game shows its waiting state.
			if (!(Game.Multiplayer && Clients.Count > 1 && Game.Level != null)
                || Game.IsWaiting()
                ) return;

            // Recipients are only the other ready clients whose player is in the same level.
            List<Client> clients = GetClientsReadyForUpdate();

            if (clients.Count == 0) return;

            bool hadMessages = false;

            Levels.GeneralLevel gl = Game.Level;

            // The loop counter lives on the level object as NetworkUpdateListIndex, so its current
            // position is visible outside this method.
            for (gl.NetworkUpdateListIndex = 0; gl.NetworkUpdateListIndex < gl.NetworkUpdateList.Count; gl.NetworkUpdateListIndex++)
            {
				try
				{
					// Bounds and null are rechecked on every pass because the game loop can change
					// the list while this timer runs.
					if (gl.NetworkUpdateListIndex < 0 || gl.NetworkUpdateListIndex >= gl.NetworkUpdateList.Count || gl.NetworkUpdateList[gl.NetworkUpdateListIndex] == null) continue;

					Entity entity = gl.NetworkUpdateList[gl.NetworkUpdateListIndex];
					if (entity == null || !entity.NetworkSyncEachFrame) continue;
					// Only entities owned by this peer's ClientNo are packed, so each entity's
					// per-frame state has a single sender.
					if (entity.BelongsToClient == Game.ClientNo)
					{
						// The header is 3 bytes: an Int16 network ID followed by a byte level ID.
						// UnpackUpdate reads these back in the same order.
						NetBuffer packet = new NetBuffer();
						packet.Write((Int16)entity.NetworkID);
						packet.Write((Byte)gl.ID);
						entity.PackUpdate(packet);

						// When PackUpdate adds nothing, the length stays at the 3-byte header (2 +
						// 1), so the packet is skipped.
						if (packet.LengthBytes <= 3) continue;

						// Reliable-with-buffering lets Steam collect several small updates before
						// sending them.
						Game.Conn.SendMessageTo(packet, clients, EP2PSend.k_EP2PSendReliableWithBuffering, Connection.CHANNEL_UPDATE);
						hadMessages = true;
					}
				}
				catch (System.Exception)
				{
				}
			}

            // After a batch, the empty reliable packet sent through the null-message branch of
            // SendMessageTo pushes the buffered updates out. UnpackUpdates drops it because it has
            // zero length.
            try
            {
				if (hadMessages)
					Game.Conn.SendMessageTo(null, clients, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_UPDATE);
			}
			catch (System.Exception)
			{
				
			}
		}


        #endregion

        public void CheckMessages()
        {
            // Returns when no session exists or no clients are known.
            if( !Game.Multiplayer || Clients.Count == 0 ) return;

            // Main-channel messages are read before event-channel messages on every call.
            CheckChannel(Connection.CHANNEL_MAIN);
            CheckChannel(Connection.CHANNEL_EVENT);
			
			// The host polls the Steam session state of every remote slot from index 1 upward.
			if(IsHost())
			{
				// check for clients disconnection
				for(int i = 1; i < Clients.Count; i++)
				{
                    if (Clients[i] == null) continue;

					SteamNetworking.GetP2PSessionState(Clients[i].SteamID, out Clients[i].P2PSessionState );
					// A peer counts as gone when its connection is not active and it is either not
					// connecting or reports a non-zero session error.
					if( Clients[i].P2PSessionState.m_bConnectionActive == (Byte)0 && (Clients[i].P2PSessionState.m_bConnecting == (Byte)0 || Clients[i].P2PSessionState.m_eP2PSessionError > (Byte)0) )
					{
						// client disconnect
						Console.WriteLine("{0} disconnected ({1})", Clients[i].SteamID, Clients[i].P2PSessionState.m_eP2PSessionError);
						
						// send out client disconnect notify
						NetBuffer msg = CreateMessage(DataMessageType.ClientDisconnected);
						// The slot index is the client number, because Clients is indexed by
						// ClientNo.
						msg.Write((Byte)i);
						// The others are notified before OnClientDisconnected empties the slot,
						// while Clients[i] is still available to exclude.
						SendMessageTo(msg, GetClients(false, Clients[i]), EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_MAIN);
						OnClientDisconnected(Clients[i]);
					}
				}
			}
			else if (Clients.Count > 0 && Server != null)
			{
				SteamNetworking.GetP2PSessionState(Server.SteamID, out Server.P2PSessionState);
				if (Server.P2PSessionState.m_bConnectionActive == (Byte)0 && (Server.P2PSessionState.m_bConnecting == (Byte)0 || Server.P2PSessionState.m_eP2PSessionError > (Byte)0))
				{
					Console.WriteLine("Disconnected from host ({0})", Server.P2PSessionState.m_eP2PSessionError);

					// disconnected from host

					if (Game.HUD != null && Game.HUD.Chat != null) Game.HUD.Chat.WriteMessage("Disconnected from host", true);
					// Disconnect saves and clears every client before the game itself is torn down
					// below.
					Disconnect();

                    if (Game.Started)
                    {
                        // Every player except the local one is removed. The index steps back after
                        // each RemoveAt so no entry is skipped.
                        for (int i = 0; i < Game.Players.Count; i++)
                        {
                            if (Game.Players[i] == Game.Player) continue;

                            Game.Players.RemoveAt(i);
                            i--;
                        }

                        Game.Stop();
                        Game.GameSpeed = 1;
                        Game.PauseMenu = null;
                        AttemptingToJoinSteamID = CSteamID.Nil;

                        // A fresh main menu is shown greyed out with its components disabled, and
                        // a lost-connection prompt is placed on top of it.
                        Game.MainMenu = new UI.MainMenu(Game, true);
                        Game.Layer_GUI.AddChild(Game.MainMenu);
                        Game.MainMenu.GreyAlphaTarget = 140;
                        Game.MainMenu.ComponentsEnabled = false;

                        // spawn disconnection error box
                        Game.MainMenu.AddChild(new UI.Prompt(Game, Game.MainMenu, -1, 10, false, Language.UI_LOST_CONN, true, false, -1));
                    }
                }
			}

        }

        // check P2P message channel incoming messages
        private void CheckChannel(int channel = 0)
        {
            // Mirrors UnpackUpdates but hands each packet to ReadMessage, and it runs on the
            // calling thread.
            uint size;

            while (SteamNetworking.IsP2PPacketAvailable(out size, channel))
            {
                byte[] bytes = new byte[size];
                uint bytesRead;
                CSteamID o_steamID;

                bool success = SteamNetworking.ReadP2PPacket(bytes, size, out bytesRead, out o_steamID, channel);
                if (!success)
                {
                    continue;
                }

                NetBuffer msg = new NetBuffer();
                msg.Data = bytes;
                msg.LengthBytes = (int)bytesRead;

				try
				{
					// The sender is looked up by Steam ID; an unknown peer yields null, which
					// ReadMessage ignores. Exceptions are swallowed so that one malformed message
					// does not stop the remaining packets from being read.
					ReadMessage(msg, GetClient(o_steamID), o_steamID);
				}
				catch (Exception) { }
            }
        }
        #endregion

        #region  MESSAGING BETWEEN CLIENTS

        // simple, handle message
        public void SendMessage(NetBuffer msg, EP2PSend sendMethod = EP2PSend.k_EP2PSendReliable, int channel = 0)
        {
            // Only LengthBytes are copied, because the backing Data array can be longer than what
            // was written.
            byte[] buff = new byte[msg.LengthBytes];
            System.Array.Copy(msg.Data, buff, buff.Length);

            // if we're the host, send to all clients
            if (IsHost())
            {
                // The host sends to every non-null remote slot, whether or not that client is
                // ready or in the same level.
                for (int i = 1; i < Clients.Count; i++)
                {
                    if( Clients[i] != null ) SteamNetworking.SendP2PPacket(Clients[i].SteamID, buff, (uint)buff.Length, sendMethod, channel);
                }
            }
            // else send only to the host
            else
            {
                // A client sends only to Server, and sends nothing once Server is null.
                if (Server == null) return;
                SteamNetworking.SendP2PPacket(Server.SteamID, buff, (uint)buff.Length, sendMethod, channel);
            }
        }

        // send to a specific client
        public void SendMessageTo(NetBuffer msg, Client client, EP2PSend sendMethod = EP2PSend.k_EP2PSendReliable, int channel = 0)
        {
            // A null client is a no-op, which covers lookups that found no one.
            if (client == null) return;

			byte[] buff = new byte[msg.LengthBytes];
			System.Array.Copy(msg.Data, buff, buff.Length);

			SteamNetworking.SendP2PPacket(client.SteamID, buff, (uint)buff.Length, sendMethod, channel);
        }

        public void SendMessageTo(NetBuffer msg, List<Client> clients, EP2PSend sendMethod = EP2PSend.k_EP2PSendReliable, int channel = 0)
        {
            // An empty list sends nothing.
            if (clients.Count <= 0) return;

            // A null message sends a zero-length packet to each recipient. PackUpdates uses this
            // to flush buffered updates.
            if (msg == null)
            {
				for (int i = 0; i < clients.Count; i++)
					SteamNetworking.SendP2PPacket(clients[i].SteamID, null, (uint)0, sendMethod, channel);
			}
            else
            {
				byte[] buff = new byte[msg.LengthBytes];
				System.Array.Copy(msg.Data, buff, buff.Length);

				for (int i = 0; i < clients.Count; i++)
					SteamNetworking.SendP2PPacket(clients[i].SteamID, buff, (uint)buff.Length, sendMethod, channel);
			}

            
        }

        // send to a specific steam user
        public void SendMessageTo(NetBuffer msg, CSteamID steamID, EP2PSend sendMethod = EP2PSend.k_EP2PSendReliable, int channel = 0)
        {
            // Targets a raw Steam ID, so it can reach a peer with no Client entry, such as a
            // refused join request.
            byte[] buff = new byte[msg.LengthBytes];
            System.Array.Copy(msg.Data, buff, buff.Length);

            SteamNetworking.SendP2PPacket(steamID, buff, (uint)buff.Length, sendMethod, channel);
        }

        // send to clients in the game / same level only
        public void SendMessageToAllInLevel(NetBuffer msg, EP2PSend sendMethod = EP2PSend.k_EP2PSendReliable, int channel = 0)
        {
            // Reaches only ready clients in the same level, per GetClientsReadyForUpdate.
            SendMessageTo(msg, GetClientsReadyForUpdate(), sendMethod, channel);
        }

        // sends only to clients in the game
        public void SendMessageToAll(NetBuffer msg, EP2PSend sendMethod = EP2PSend.k_EP2PSendReliable, int channel = 0)
        {
            // Calling GetClients(false) with no exclusions passes an empty, non-null params array.
            // That returns every non-null remote slot, regardless of level.
            SendMessageTo(msg, GetClients(false), sendMethod, channel);
        }

        // create outbound messages
        public NetBuffer CreateMessage(DataMessageType type)
        {
            // The first byte is the DataMessageType that ReadMessage switches on.
            NetBuffer msg = new NetBuffer();
            msg.Write((Byte)type);
            return msg;
        }

		// send a Misc Net Message
		public void SendNetworkMiscEvent(MiscEventType miscEvent, params Object[] args)
		{
			// Does nothing outside online multiplayer.
			if (!Game.Multiplayer) return;

			// Send data to client
			NetBuffer msgMiscEvent = Game.Conn.CreateMessage(DataMessageType.MiscEvent);
			// Layout is the MiscEventType byte followed by each argument in order, as written by
			// NetUtils.WriteToNetBuffer. The receiver queues it as a MiscEvent with the rest of
			// the buffer.
			msgMiscEvent.Write((Byte)miscEvent);

			for (int i = 0; i < args.Length; i++)
				NetUtils.WriteToNetBuffer(msgMiscEvent, args[i]);

			// Sent on CHANNEL_EVENT through SendMessage: a host broadcasts it to all clients, a
			// client sends it to the host only.
			Game.Conn.SendMessage(msgMiscEvent, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
		}

        #endregion

        #region CLIENT HELPERS

        // ======================
        // PACKET GET
        // ======================

        // simple, am i the host?
        public bool IsHost()
        {
            // Returns false while Client is null, which is the case before hosting starts or
            // before InitServerInfo identifies the local slot.
            return Client != null && Client.ClientNo == 0;
        }

        public bool AreThereOtherClients(bool thatAreReady = true)
        {
            // Scans every non-null entry, the local one included, and returns true on the first
            // that is Ready. When thatAreReady is false it falls through to false.
            if (Clients.Count < 1) return false;

            if (thatAreReady)
            {
                for (int i = 0; i < Clients.Count; i++)
                {
                    if (Clients[i] != null && Clients[i].Ready) return true;
                }
            }

            return false;
        }

        // get a list of connected clients other then me
        public List<Client> GetClients(bool levelOnly = true, params Client[] exclude)
		{
			// Branch choice depends on exclude being null, and an omitted params argument is an
			// empty array, not null. The second branch, reached only when null is passed
			// explicitly, always filters by level. The third skips excluded clients and filters by
			// level only when levelOnly is true. Both exclude the local Client and null slots, and
			// the level filter needs a non-null Game.Level.
			if (exclude == null && !levelOnly && Clients.Count <= 1)
				return new List<Client>();
			else if (exclude == null)
				return Clients.FindAll(nc => nc != null && nc != Client && nc.Player != null && nc.Player.LevelID == Game.Level.ID);
			else
				return Clients.FindAll(nc => nc != null && nc != Client && !exclude.Contains(nc) && (!levelOnly || ( nc.Player != null && nc.Player.LevelID == Game.Level.ID)) );
		}

        public List<Client> GetClientsReadyForUpdate()
        {
            // Requires Game.Level to be non-null. A client qualifies only when it is remote, has a
            // Player in the current level ID, and is Ready.
            return Clients.FindAll(nc => nc != null && nc != Client && nc.Player != null && nc.Player.LevelID == Game.Level.ID && nc.Ready);
        }

        // get client - by steamID
        public Client GetClient(CSteamID steamID)
        {
            // Returns the first entry with a matching Steam ID, or null.
            return Clients.Find(c => c != null && c.SteamID == steamID);
        }

        // get client - by Client No
        public Client GetClient(int clientNo)
        {
            // Out-of-range numbers return null, and so do vacated slots, which stay in the list as
            // null.
            return ( clientNo >= 0 && clientNo < Clients.Count) ? Clients[clientNo] : null;
        }

        // is client - by SteamID
        public bool IsClient(CSteamID steamID)
        {
            return Clients.Exists(c => c != null && c.SteamID == steamID);
        }

        // ======================
        // PACKET SET
        // ======================

        // new client
        public Client AddClient(CSteamID steamID)
        {
            // if it's a client we have to accept the P2P session for com
            SteamNetworking.AcceptP2PSessionWithUser(steamID);

            // The new client starts with ClientNo equal to Count and takes the first null slot if
            // one exists. For example, with [host, null, c2] it gets number 1 and index 1; with
            // [host, c1] it is appended as number 2.
            Client newClient = new Client(steamID, Clients.Count);
            bool found = false;
            for (int i = 0; i < Clients.Count; i++)
            {
                if (Clients[i] == null)
                {
                    newClient.ClientNo = i;
                    Clients[i] = newClient;
                    found = true;
                    break;
                }
            }
            if (!found) Clients.Add(newClient);
            return newClient;
        }

        // new client - only used by client!
        public Client AddClientAtNo(CSteamID steamID, int clientNo)
        {
            // if it's a client we have to accept the P2P session for com
            SteamNetworking.AcceptP2PSessionWithUser(steamID);

            // Used when the host dictates the slot number, so indices match the host's numbering.
            Client newClient = new Client(steamID, clientNo);

            while (Clients.Count <= clientNo) Clients.Add(null);
            // The list is padded with nulls up to clientNo. For example, with Count 1 and clientNo
            // 3, three nulls are added, giving [host, null, null, new].
            Clients[clientNo] = newClient;

            return newClient;
        }

        // remove client
        public void RemoveClient(CSteamID steamID)
        {
            // Slots are nulled rather than removed so that every other client keeps its index. The
            // matching Players entry is nulled, and the host also releases the leaver's reserved
            // network IDs.
            SteamNetworking.CloseP2PSessionWithUser(steamID);
            for (int i = 0; i < Clients.Count; i++)
            {
                if (Clients[i] == null || Clients[i].SteamID != steamID) continue;
                if (i < Game.Players.Count) Game.Players[i] = null;
                Clients[i].Player = null;
                if (IsHost() && Clients[i].ReservedNetworkIDs != null) Clients[i].ReleaseReservedNetworkIDs();
                Clients[i] = null;
            }
        }

        #endregion

        #region STEAM API CALLBACKS

        // ==========================================================================================
        // Steam Events *callbacks
        // triggered by the server
        // ==========================================================================================

        // =============
        // network
        // any networking info regarding users both on clients/hosting
        private void OnSteamSessionRequest(P2PSessionRequest_t callback)
        {
            // Unless SingleThreadLoading is set, the request is handled on its own thread, because
            // the handler may sleep while earlier joiners finish.
            if( !Game.Config.SingleThreadLoading )
            {
                JoiningThread = new Thread(new ParameterizedThreadStart(OnSteamSessionRequest));
                JoiningThread.Start(callback.m_steamIDRemote);
            }
            else OnSteamSessionRequest(callback.m_steamIDRemote);
        }
        private void OnSteamSessionRequest(object steamID)
        {
            // With no local Client, this peer is neither hosting nor joined, so the request is
            // ignored.
            if (Client == null) return;

            // server full
            if (Clients.Count >= Game.Config.MaxPlayers && !Clients.Exists(n => n == null))
            {
                NetBuffer msg = CreateMessage(DataMessageType.ConnectionResponse);
                // Refusal code 1, which the joiner's ReadMessage turns into UI_SERVER_FULL.
                msg.Write((Byte)1);
                SendMessageTo(msg, (CSteamID)steamID);
                return;
            }
            
            // alread in server
            if (Clients.Exists(c => c != null && c.SteamID == (CSteamID)steamID)) return;

            // friends only and they are not my friend
            if( Game.Config.FriendsOnly && !SteamFriends.HasFriend((CSteamID)steamID, EFriendFlags.k_EFriendFlagImmediate) )
            {
                NetBuffer msg = CreateMessage(DataMessageType.ConnectionResponse);
                // Refusal code 2, shown by the joiner as UI_SERVER_FRIENDS_ONLY.
                msg.Write((Byte)2);
                SendMessageTo(msg, (CSteamID)steamID);
                return;
            }

            // if we are a client
            if(!IsHost())
            {
                // A non-host only accepts the session so peer traffic can flow, and stops there.
                SteamNetworking.AcceptP2PSessionWithUser((CSteamID)steamID);
				return;
            }

            // connecting to a boss encounter
            if (Game.CurrentLevel == Game.LEVEL.PARLIAMENT_BUILDING
                || Game.CurrentLevel == Game.LEVEL.FOREST_GRAVE 
                || (Game.Level.Mode == Levels.GameMode.GatlingDefence) || Game.Level.Mode == Levels.GameMode.Mayhem  )
            {
                // get boss encounter type
                int type = (Game.CurrentLevel == Game.LEVEL.PARLIAMENT_BUILDING || Game.CurrentLevel == Game.LEVEL.FOREST_GRAVE) ? 1 : 2;
                
                NetBuffer msg = CreateMessage(DataMessageType.ConnectionResponse);
                msg.Write((byte)(2 + type));
                SendMessageTo(msg, (CSteamID)steamID);
                return;
            }

            // ACCEPT!
            // wait for my turn
            DateTime ts = DateTime.Now;

            int startTime = (int)(((ts.TimeOfDay).TotalMilliseconds));

            // Checks slots 1 to Count - 1 for a client still flagged WaitingFor. The elapsed test
            // runs once, just after startTime is taken, and the loop after it sleeps 10 ms per
            // pass until no earlier slot is waiting.
            if( WaitingForEarlierClient(Clients.Count) )
            {
                ts = DateTime.Now;
                if ((int)(((ts.TimeOfDay).TotalMilliseconds) - startTime) > 18000) return;

                while (WaitingForEarlierClient(Clients.Count)) Thread.Sleep(10);
            }

			/* SEND CONN RESPONSE + SAVE DATA */

			
            lock(Clients)
            {
                // my turn!
                if (Clients.Exists(c => c != null && c.SteamID == (CSteamID)steamID)) return;

                // have we left yet!?
                if (!Game.Started) return;

                // add client
                Client client = AddClient((CSteamID)steamID);

                NetBuffer msg;

                // Send info to client
                try
                {
                    // InitServerInfo layout: a count byte, one UInt64 Steam ID per slot from 1
                    // upward (0 for an empty slot), the level enum, the level ID, the mode,
                    // difficulty plus 4, the music ID plus 1, and an encounter-active flag. The
                    // joiner reads them in the same order and subtracts the same offsets.
                    msg = CreateMessage(DataMessageType.InitServerInfo);
                    msg.Write((Byte)Clients.Count);
                    // Slot 0 is not written, because the joiner already placed the host at index 0
                    // in Join.
                    for (int i = 1; i < Clients.Count; i++)
                    {
                        msg.Write(Clients[i] == null ? 0 : Clients[i].SteamID.m_SteamID);
                    }
                    msg.Write((Byte)Game.CurrentLevel);
                    msg.Write((Byte)Game.Level.ID);
                    msg.Write((Byte)Game.Level.Mode);
                    msg.Write((Byte)(Game.Difficulty + 4));
                    // The reader subtracts 1 and plays music only for a valid index, so a value
                    // written as 0 plays nothing.
                    msg.Write((byte)(Audio.GetCurrentMusicID() + 1));
                    msg.Write(Game.AIManager.EnemyCount != 0 || Game.AIManager.CurrentEncounter != null);

                    SendMessageTo(msg, client);
                }
                catch (Exception)
                {
                    // Any failure while building the message undoes the AddClient above.
                    RemoveClient((CSteamID)steamID);
                    return;
                }

                // send save data for each player including myself
                client.WaitingFor = true;

                // The joiner's Steam name replaces the ^ in the text, and the wait allows 20000
                // ms.
                Game.StartWaiting(true, 140, Language.UI_JOINING.Replace("^", client.SteamName), 20000);

                // Tell all other clients they are joining
                List<Client> clientsToSend = GetClients(false, client);

                if (clientsToSend.Count > 0)
                {
                    msg = CreateMessage(DataMessageType.ClientJoining);
                    msg.Write(client.SteamName);

                    SendMessageTo(msg, clientsToSend);
                }
            }
        }

        // connection refused / no connection in time
        private void OnSteamSessionConnectFail(P2PSessionConnectFail_t callback)
        {
            string msg = "";

            // Maps the Steam session error to text. A timeout returns at once and changes nothing.
            switch (callback.m_eP2PSessionError)
            {
                case ((int)EP2PSessionError.k_EP2PSessionErrorNotRunningApp):
                    msg = "Not Running App";
                    break;
                case ((int)EP2PSessionError.k_EP2PSessionErrorNoRightsToApp):
                    msg = "No Rights to App";
                    break;
                case ((int)EP2PSessionError.k_EP2PSessionErrorDestinationNotLoggedIn):
                    msg = "Destination Not Logged In";
                    break;
                case ((int)EP2PSessionError.k_EP2PSessionErrorTimeout):
                    // timeout connect, just ignore (do nothing)
                    return;
                case ((int)EP2PSessionError.k_EP2PSessionErrorMax):
                    msg = "Server Maxed Out";
                    break;
                default:
                    msg = callback.m_eP2PSessionError.ToString();
                    break;
            }

            // Setting the status message makes Join's wait loop stop and return it.
            CurrentConnStatusMsg = msg;

			// A known peer goes through the same broadcast-and-remove path as a detected
			// disconnect. An unknown peer only has its session closed and the failure logged.
			if (IsClient(callback.m_steamIDRemote))
            {
                Client client = GetClient(callback.m_steamIDRemote);
                NetBuffer msgDisconnect = CreateMessage(DataMessageType.ClientDisconnected);
                msgDisconnect.Write((Byte)client.ClientNo);
                SendMessageTo(msgDisconnect, GetClients(false, client), EP2PSend.k_EP2PSendReliable, CHANNEL_MAIN);
                OnClientDisconnected(client);
            }
            else
            {
                SteamNetworking.CloseP2PSessionWithUser(callback.m_steamIDRemote);
                DebugMessage(SteamFriends.GetFriendPersonaName(callback.m_steamIDRemote) + " disconnected: ", msg);
            }
        }

        // =============
        // region map
        // events to do with the Steam Lobby 

        // start creating lobby, assign our lobby id
        private void OnSteamLobbyCreated(LobbyCreated_t callback)
        {
            // The lobby ID is stored even when it is 0. A zero value means creation failed, which
            // is logged, and UpdateLobbyData still runs.
            SteamLobbyID = (CSteamID)callback.m_ulSteamIDLobby;

            if (callback.m_ulSteamIDLobby == 0) DebugMessage("Failed to start Steam Lobby: ", callback.m_eResult.ToString());

			UpdateLobbyData();
        }

        /// <summary>
        /// Publishes Steam rich presence for friends and, when hosting online, lobby metadata. The
        /// optional encounterType selects a boss number.
        /// </summary>
        public void UpdateLobbyData(int encounterType = -1)
        {
            UpdateLobbyData_Difficulty();

            // steam
            int area = -1;

            // The area comes from the overmap zone at the overmap character's position, or at the
            // saved map position when no character exists.
            if(Game.OverworldLevel != null)
            {
                Vector2f pos;
                if (Game.Player.OverMapCharacter == null) pos = new Vector2f(Game.Player.SaveData.MapPosX, Game.Player.SaveData.MapPosY);
                else pos = Game.Player.OverMapCharacter.Position;

                area = ((Game.OverworldLevel as Levels.OverMap).GetZoneID(pos));
            }

            SteamFriends.ClearRichPresence();
            SteamFriends.SetRichPresence("steam_display", "#Status_InGame");
            SteamFriends.SetRichPresence("rank", Game.Player.SaveData.Rank().ToString());

            // area (pub - church - base - bridge - 69)
            int ar = 0;
            // Zone IDs collapse into an area index: 2 or 3 give 1, 4 gives 2, 5 or 6 give 3, 7
            // gives 4, and anything else gives 0. For example, zone 5 gives ar 3, which selects
            // AREA_3 below.
            if (area == 2 || area == 3) ar = 1;
            else if (area == 4) ar = 2;
            else if (area == 5 || area == 6) ar = 3;
            else if (area == 7) ar = 4;

            // state (overworld  -  dying  -  in battle)
            int state = 0;

            // Stays -1 unless a boss encounter is recognised below. It is published only when it
            // has been set.
            int encnounterBossNo = -1;

            // Only the overmap, church and pub levels get a level key; every other level leaves it
            // empty.
            string level = "";
            if (Game.CurrentLevel == Game.LEVEL.OVERMAP) level = "OVERMAP";
            else if (Game.CurrentLevel == Game.LEVEL.CHURCH || Game.CurrentLevel == Game.LEVEL.CHURCH_YARD) level = "CHURCH";
            else if (Game.CurrentLevel == Game.LEVEL.PUB || Game.CurrentLevel == Game.LEVEL.PUB_OUTSIDE) level = "PUB";
            else if (Game.CurrentLevel == Game.LEVEL.TOWER_BRIDGE)
            {
                state = 3;
                encnounterBossNo = 5;
            }
            else if (Game.Level.Mode != Levels.GameMode.None) state = (int)Game.Level.Mode + 3;
            else
            {
                state = 2;

                // norm encounter
                switch (encounterType)
                {
                    case 2:
                        state = 3;
                        encnounterBossNo = 0;
                        break;
                    case 3:
                        state = 3;
                        encnounterBossNo = 1;
                        break;
                    case 4:
                        state = 3;
                        encnounterBossNo = 2;
                        break;
                    case 9:
                        state = 3;
                        encnounterBossNo = 3;
                        break;
                    case 7:
                        state = 3;
                        encnounterBossNo = 4;
                        break;
                    case 13:
                        state = 3;
                        encnounterBossNo = 6;
                        break;
                    case 15:
                        state = 3;
                        encnounterBossNo = 7;
                        break;
                    // gatling defence, not really bosses
                    case 14:
                        state = 9;
                        break;
                }

            }

            SteamFriends.SetRichPresence("level", level);
            // The area is published only when a zone was found and the state is not 0, 3 or 8.
            if(area != -1 && state != 0 && state != 3 && state != 8) SteamFriends.SetRichPresence("area", ar.ToString());
            if(encnounterBossNo != -1) SteamFriends.SetRichPresence("bossno", encnounterBossNo.ToString());
            SteamFriends.SetRichPresence("state", state.ToString());

            string steamplayers = "";
            int playerCount = 0;

            // Counts occupied slots only, since vacated slots stay as nulls.
            for (int i = 0; i < Clients.Count; i++ )
            {
                if (Clients[i] != null) playerCount++;
            }

            if (Game.Multiplayer && Clients != null && Clients.Count > 0 )
            {
                steamplayers = "Multiplayer";

                if (Clients[0] != null)
                {
                    // The host's Steam name, with a fixed prefix, forms the group key, so peers in
                    // the same session share one group.
                    SteamFriends.SetRichPresence("steam_player_group", "GIBZ_" + Clients[0].SteamName);
                    SteamFriends.SetRichPresence("steam_player_group_size", playerCount.ToString());
                }
            }
            else
            {
                steamplayers = Game.LocalMultiplayer ? "LocalMultiplayer" : "Singleplayer";
            }

            SteamFriends.SetRichPresence("extrainfo", steamplayers);

            // lobby
            if (Game.Multiplayer && IsHost())
			{
                // Only the host writes lobby metadata.
                SteamMatchmaking.SetLobbyData(SteamLobbyID, "state", state.ToString());    // overworld  -  dying  -  in battle
                SteamMatchmaking.SetLobbyData(SteamLobbyID, "area", ar.ToString());
                SteamMatchmaking.SetLobbyData(SteamLobbyID, "level", level );
                SteamMatchmaking.SetLobbyData(SteamLobbyID, "bossno", encnounterBossNo.ToString()); // boss no

            }

            // ar is always between 0 and 4 from the mapping above, so it always indexes one of
            // these five names.
            string[] areas = { Language.AREA_0, Language.AREA_1, Language.AREA_2, Language.AREA_3, Language.AREA_4 };
            // friend info
            if (Game.Multiplayer) SteamFriends.SetRichPresence("status", string.Format("{0} - {1}\n{2} - {3}/4", areas[ar], Game.DifficultyName(), Language.STATUS_MULTIPLAYER, playerCount));
            else if (Game.LocalMultiplayer) SteamFriends.SetRichPresence("status", string.Format("{0} - {1}\n{2} ({3})", areas[ar], Game.DifficultyName(), Language.STATUS_LOCAL_COOP, Game.Players.Count));
            else SteamFriends.SetRichPresence("status", areas[ar] + " - " + Game.DifficultyName() + "\n" + Language.STATUS_SINGLEPLAYER);
        }

        public void UpdateLobbyData_Difficulty()
        {
            // Used on its own when only the difficulty changes; only a hosting online game writes
            // it.
            if (Game.Multiplayer && IsHost()) SteamMatchmaking.SetLobbyData(SteamLobbyID, "difficulty", Game.DifficultyName());
        }

        // joined lobby, assign our lobby id
        private void OnSteamLobbyEnter(LobbyEnter_t callback)
        {
            // if we didn't request to join a lobby, dump it!
            if (!SteamJoiningLobby) return;
            
            SteamJoiningLobby = false;
            SteamLobbyID = (CSteamID)callback.m_ulSteamIDLobby;

            // Lobby member 0 is taken as the host, and its P2P session is accepted before joining.
            AttemptingToJoinSteamID = SteamMatchmaking.GetLobbyMemberByIndex(SteamLobbyID, 0);
            SteamNetworking.AcceptP2PSessionWithUser(AttemptingToJoinSteamID);

            // A running game is stopped and the main menu rebuilt, so that AttemptJoinGame can run
            // from the menu.
            if (Game.Started)
            {
                Game.Stop();
                Game.GameSpeed = 1;
                Game.PauseMenu = null;

                Game.MainMenu = new MainMenu(Game, true);
                Game.Layer_GUI.AddChild(Game.MainMenu);
            }

            Game.MainMenu.AttemptJoinGame();
        }

        private void OnSteamLobbyJoinRequested(GameLobbyJoinRequested_t callback)
        {
            // An invite to the lobby this peer is already in is ignored.
            if (SteamLobbyID == callback.m_steamIDLobby) return;

            SteamJoiningLobby = true;
            SteamMatchmaking.JoinLobby(callback.m_steamIDLobby);

            // Shows a joining screen naming the friend who sent the invite, with a timeout
            // argument of 0.
            Game.StartWaiting(true, 255, Language.UI_JOINING_GAME.Replace("^", SteamFriends.GetFriendPersonaName(callback.m_steamIDFriend)), 0);
        }

        public void JoinSteamLobby( CSteamID lobbyID )
        {
            // Setting the flag first lets OnSteamLobbyEnter accept the entry that follows.
            SteamJoiningLobby = true;
            SteamMatchmaking.JoinLobby(lobbyID);
        }

        // =============
        // lobby chat
        // updates to lobby

        // part of lobby has been updated
        private void OnSteamLobbyChatUpdate(LobbyChatUpdate_t callback)
        {
            // A known member who left or dropped goes through the same broadcast-and-remove path
            // as CheckMessages. An unknown member who entered is handled like a P2P session
            // request, on its own thread unless SingleThreadLoading is set.
            if (( callback.m_rgfChatMemberStateChange == (byte)EChatMemberStateChange.k_EChatMemberStateChangeDisconnected
                || callback.m_rgfChatMemberStateChange == (byte)EChatMemberStateChange.k_EChatMemberStateChangeLeft )
                && IsClient((CSteamID)callback.m_ulSteamIDUserChanged) )
            {
                // their disconnected!
                Client client = GetClient((CSteamID)callback.m_ulSteamIDUserChanged);

                // send out client disconnect notify
                NetBuffer msg = CreateMessage(DataMessageType.ClientDisconnected);
                msg.Write((Byte)client.ClientNo);
                SendMessageTo(msg, GetClients(false, client), EP2PSend.k_EP2PSendReliable, CHANNEL_MAIN);
                OnClientDisconnected(client);
            }
            else if (callback.m_rgfChatMemberStateChange == (byte)EChatMemberStateChange.k_EChatMemberStateChangeEntered
                && !IsClient((CSteamID)callback.m_ulSteamIDUserChanged))
            {
                // player joined;
                if (!Game.Config.SingleThreadLoading)
                {
                    JoiningThread = new Thread(new ParameterizedThreadStart(OnSteamSessionRequest));
                    JoiningThread.Start((CSteamID)callback.m_ulSteamIDUserChanged);
                }
                else OnSteamSessionRequest((CSteamID)callback.m_ulSteamIDUserChanged);
            }
        }

        #endregion

        #region READING INCOMMING MESSAGES

        // ==========================================================================================
        // Messages *callbacks
        // ==========================================================================================
        private void ReadMessage(NetBuffer msg, Client sender, CSteamID steamID)
        {
            // only peers that are part of this session are listened to
            if (sender == null) return;

            // The first byte of every main or event message is its DataMessageType. Each case then
            // reads its fields in the order the sender wrote them.
            DataMessageType msgType = (DataMessageType)msg.ReadByte();

            switch (msgType)
            {
                case DataMessageType.Empty:
                    break;

                // response from host - allowed to join, isn't allowed etc
                case DataMessageType.ConnectionResponse:
                    // Refusal codes 1 to 4 come from OnSteamSessionRequest. Setting the message
                    // aborts Join's wait loop.
                    switch (msg.ReadByte())
                    {
                        case 1:
                            CurrentConnStatusMsg = Language.UI_SERVER_FULL;
                            break;
                        case 2:
                            CurrentConnStatusMsg = Language.UI_SERVER_FRIENDS_ONLY;
                            break;
                        case 3:
                            CurrentConnStatusMsg = Language.UI_SERVER_IN_BOSS_FIGHT;
                            break;
                        case 4:
                            CurrentConnStatusMsg = Language.UI_SERVER_CANT_JOIN;
                            break;
                    }
                    break;

                // some part of the game has confirmed it is ready
                // (host) - waiting - when remaining waiting clients is 0 - unfreeze
                // (clients) - when host says it's okay to play

                case DataMessageType.UpdateAcknowledgment:
                    // On the joiner, the sender is Server, so this sets Server.Ready and ends
                    // Join's loop. On the host, it marks the joining client done.
                    sender.Ready = true;
                    sender.WaitingFor = false;
                    
                    // Waiting continues while any slot still has WaitingFor set. Otherwise the
                    // waiting state ends and every other client is told to stop waiting too.
                    bool stillWaiting = false;
                    for (int i = 0; i < Clients.Count; i++)
                    {
                        if (Clients[i] == null || !Clients[i].WaitingFor) continue;
                        stillWaiting = true;
                        break;
                    }

                    if (!stillWaiting)
                    {
                        Game.StopWaiting();

                        // needed for LAN mode, since we likely paused while waiting for level update
                        if (!Game.Running)
                        {
                            Game.Resume();
                            // If a pause menu is open, the local character stays uncontrollable
                            // after resuming.
                            if (Game.PauseMenu != null && Game.Player.Character != null) Game.Player.Character.CanControl = false;
                        }

                        List<Client> clients = GetClients(false, sender);
                        if (clients.Count > 0) SendMessageTo(CreateMessage(DataMessageType.StopWaiting), clients);
                    }

                    break;

                // player chat message
                case DataMessageType.Chat:
                    string chatMessage = msg.ReadString();
                    Console.WriteLine("Client {0}: {1}", sender, chatMessage);
                    // let the local of any client (all but local Client)
                    if(Game.HUD != null && Game.HUD.Chat != null) 
                    {
                        // The last argument tells the chat whether the sender is in the same level
                        // as this peer.
                        Game.HUD.Chat.WriteMessage(chatMessage, sender.Player, sender.Player.LevelID == Game.Level.ID);
                        Game.HUD.Chat.TogglePlayerTypingBubble(sender.ClientNo, false, true);
                    } 
                    break;

                case DataMessageType.ChatTypingIndicate:
                    if (Game.HUD != null && Game.HUD.Chat != null) Game.HUD.Chat.TogglePlayerTypingBubble(sender.ClientNo, msg.ReadBoolean(), false, false);
                    break;

                // recieving spawn command from server
                case DataMessageType.ObjectSpawn:
                    // add to backlog
                    if (Game.Started)    // need to wait till started to dispatch
                        PendingObjectSpawns.Add(NetUtils.CloneNetBuffer(msg));
                    else
                        DispatchPendingObjectSpawn(NetUtils.CloneNetBuffer(msg));
                    break;
                // recieving despawn command from server
                case DataMessageType.ObjectDespawn:
                    int id = msg.ReadInt16();
                    // Only IDs that currently hold an entity are queued; they are checked again at
                    // dispatch.
                    if (id != -1 && id < Game.Level.NetworkUpdateList.Count && Game.Level.NetworkUpdateList[id] != null) PendingObjectDespawns.Add(id);
                    break;
                // recieving event command from server
                case DataMessageType.ObjectEvent:
                    // An ObjectEvent takes an Int16 network ID, a byte event ID, and the rest of
                    // the buffer as arguments.
                    ObjectEvent objectEvent = new ObjectEvent(msg.ReadInt16(), msg.ReadByte(), msg);
                    PendingObjectEvents.Add(objectEvent);
                    break;
                // misc networked events that need executing
                case DataMessageType.MiscEvent:
                    // The misc event keeps a clone of the remaining buffer, so its arguments can
                    // be read later during Update.
                    MiscEvents.Add(new MiscEvent(Game, (MiscEventType)msg.ReadByte(), sender, NetUtils.CloneNetBuffer(msg)));
                    break;
                    

                // client initial connected information to server
                case DataMessageType.InitServerInfo:
                    // Accepted only by a non-host, and only when the host sent it.
                    if (IsHost() || sender != Server) return;

                    int clientNoCount = msg.ReadByte();
                    // Slots are read from 1, matching the host's writes. A non-zero Steam ID is
                    // placed at its exact index, and finding this peer's own ID sets Client. A
                    // zero ID appends a null, which keeps the next index aligned when no padding
                    // is needed.
                    for (int i = 1; i < clientNoCount; i++)
                    {
                        ulong steamIdVl = msg.ReadUInt64();

                        if (steamIdVl != 0)
                        {
                            CSteamID steamIdOther = new CSteamID(steamIdVl);
                            
                            Client client = AddClientAtNo(steamIdOther, i);

                            // is me?
                            if (steamIdOther == SteamUser.GetSteamID()) Client = client;
                        }
                        else Clients.Add(null);
                    }

                    // Level, level ID, mode and difficulty are read in the host's write order,
                    // undoing the +4 difficulty offset.
                    Game.SetLevel((Game.LEVEL)msg.ReadByte());
                    Game.Level.ID = msg.ReadByte();
                    Game.Level.Mode = (Levels.GameMode)msg.ReadByte();
                    Game.Difficulty = (msg.ReadByte() - 4);

                    int musId = msg.ReadByte() - 1;
                    if (musId >= 0 && musId < Assets.Music.Count) Audio.PlayMusic( Assets.Music[musId], 0, true);
                    
                    Game.OnJoinedServerInEncounter( msg.ReadBoolean() );

                    // send my save data
                    NetBuffer msgSaveData = CreateMessage(DataMessageType.PlayerSaveData);
                    // Replying with this peer's save data triggers the host's PlayerSaveData
                    // handling.
                    Game.Save.AddSaveDataToNetMessage(Game.Save.Data, msgSaveData);
                    SendMessage(msgSaveData);

                    break;

                // host: initial connection, player just sent save data
                case DataMessageType.PlayerSaveData:
                    // Host only. Owned is set to false on the received copy before the joiner is
                    // spawned.
                    if (!IsHost()) return;

                    SaveData saveData = Game.Save.GetSaveDataFromNetMessage(msg);
                    saveData.Owned = false;

                    // spawn them
                    Player spawnedClient = OnClientConnected(sender, -1, saveData);

                    // send spawn infos for all other players
                    for (int i = 0; i < Clients.Count; i++)
                    {   
                        // send info to joining player
                        NetBuffer msgPI = CreateMessage(DataMessageType.PlayerInfo);
                        msgPI.Write((Byte)i);
                        msgPI.Write(Clients[i] == sender);
                        if (Clients[i] != null)
                        {
                            // Game.Players is indexed by the same slot numbers as Clients, so
                            // Players[i] belongs to Clients[i].
                            if (Clients[i] != sender) Game.Save.AddSaveDataToNetMessage(Game.Players[i].SaveData, msgPI);
                            Game.Players[i].PackInitInfo(msgPI);
                        }
                        
                        SendMessageTo(msgPI, sender);
                    }

                    // Send reserved network IDs to new client
                    sender.ReservedNetworkIDs = new List<int>();
                    NetBuffer msgND = CreateMessage(DataMessageType.ReservedNetworkIDs);
                    // Eight reserved IDs, each written as an Int16. The joiner's
                    // ReservedNetworkIDs case reads exactly eight.
                    for (int i = 0; i < 8; i++)
                    {
                        sender.ReservedNetworkIDs.Add(Entity.GetReservedNetworkID());
                        msgND.Write((Int16)sender.ReservedNetworkIDs[i]);
                    }

                    SendMessageTo(msgND, sender);

                    // send spawn info for level objects
                    for (int i = 0; i < Game.Level.NetworkUpdateList.Count; i++)
                    {
                        if (Game.Level.NetworkUpdateList[i] == null) continue;
                        
                        NetBuffer spawnMsg = new NetBuffer();
                        Entity entity = Game.Level.NetworkUpdateList[i];
                        bool sendMessage = Spawning.AddSpawnInfoToBuffer(spawnMsg, entity, Game);
                        if (sendMessage) SendMessageTo(spawnMsg, sender);
                    }

                    // send acknowledgement to user
                    SendMessageTo(CreateMessage(DataMessageType.UpdateAcknowledgment), sender);

                    // send spawn command to other clients
                    List<Client> otherClients = GetClients(false, sender);
                    if (otherClients.Count > 0)
                    {
                        // ClientConnected layout: the slot byte, the UInt64 Steam ID, the Int16
                        // character network ID, save data, and the level ID byte. The
                        // ClientConnected reader follows the same order.
                        NetBuffer yourMSG = CreateMessage(DataMessageType.ClientConnected);
                        yourMSG.Write((byte)sender.ClientNo);
                        yourMSG.Write((UInt64)sender.SteamID);
                        yourMSG.Write((Int16)spawnedClient.Character.NetworkID);
                        Game.Save.AddSaveDataToNetMessage(spawnedClient.SaveData, yourMSG);
                        yourMSG.Write((byte)spawnedClient.LevelID);
                        SendMessageTo(yourMSG, otherClients);
                    }
                    break;

                // Host: new clients joining (inc. self)
                case DataMessageType.ClientJoining:
                    // Clients show the joining screen with the joiner's name. The host already
                    // showed it while accepting the request.
                    if (!IsHost()) Game.StartWaiting(true, 140, Language.UI_JOINING.Replace("^", msg.ReadString()), 20000);

                    break;

                // waiting for other clients - unfreeze game
                case DataMessageType.StopWaiting:
                    // Ends the waiting state and marks every known client ready.
                    Game.StopWaiting();
                    for (int i = 0; i < Clients.Count; i++)
                    {
                        if (Clients[i] != null) Clients[i].Ready = true;
                    }
                    break;

                // game player (client) data
                case DataMessageType.PlayerInfo:
                    // Only a non-host accepts player info, and only from the host.
                    if (IsHost() || sender != Server) return;

                    int playerNo = msg.ReadByte();
                    bool isMe = msg.ReadBoolean();

                    // Unknown or empty slots are skipped before anything else is read from the
                    // message.
                    if (playerNo >= Clients.Count || Clients[playerNo] == null) return;

                    // The joiner's own slot reuses local save data, since the host did not send
                    // it.
                    saveData = isMe ? Game.Save.Data : Game.Save.GetSaveDataFromNetMessage(msg);
                    if (!isMe) saveData.Owned = false;

                    // player
                    Clients[playerNo].Player = new Player(null, saveData);

                    Clients[playerNo].Player.UnpackInitInfo(msg);

                    while (Game.Players.Count <= playerNo) Game.Players.Add(null);
                    Game.Players[playerNo] = Clients[playerNo].Player;

                    // The host's own entry (slot 0) is the first PlayerInfo the host sends, and it
                    // triggers OnFullyJoinedServer.
                    if (playerNo == 0) Game.OnFullyJoinedServer();

                    break;

                // update save data
                case DataMessageType.UpdatePlayerSaveData:
                    if (sender.Player == null) return;
                    // Sub-codes: 0 buys a perk, 1 sets a perk stat, 2 sets the hat buff, and 3
                    // sets the facewear buff. The buffs are mirrored into both the save data and
                    // the player.
                    switch( msg.ReadByte() )
                    {
                        // perk purchased
                        case 0:
                            sender.Player.Perks.SetPerk(msg.ReadByte(), true);
                            break;
                        // perk stats changed
                        case 1:
                            sender.Player.Perks.SetStat(msg.ReadByte(), msg.ReadByte());
                            break;
                        // change hat
                        case 2:
                            sender.Player.SaveData.HatBuff = msg.ReadByte();
                            sender.Player.HatBuff = sender.Player.SaveData.HatBuff;
                            break;
                        // change facewear
                        case 3:
                            sender.Player.SaveData.FacewearBuff = msg.ReadByte();
                            sender.Player.FacewearBuff = sender.Player.SaveData.FacewearBuff;
                            break;
                    }
                    // Rupert characters refresh their perks after any sub-code.
                    if (sender.Player.Character is Rupert) (sender.Player.Character as Rupert).UpdatePerks();
                    break;
                    

                // start an encounter
                case DataMessageType.Battle:
					// Layout is area and type. Type 1 also carries a subtype and an entry position
					// as two Int32 values.
					int area = msg.ReadByte();
                    int type = msg.ReadByte();
                    int subType = 0;
					Vector2f playerEntry = new Vector2f();
					if (type == 1)
                    {
                        subType = msg.ReadByte();

                        // enter pos
                        playerEntry = new Vector2f(msg.ReadInt32(), msg.ReadInt32());
                    }

					if(Game.OverworldLevel != null) (Game.OverworldLevel as Levels.OverMap).Battle(area, type, subType, playerEntry);

                    // Only type 1 fades the screen; OnEnterBattleFadeEnd then shows the loading
                    // screen.
                    if (type == 1)
                    {
						Effects.ScreenFade ff = new Effects.ScreenFade(Game, 0, 3, false);
						ff.End += OnEnterBattleFadeEnd;
						Game.Layer_GUI2.AddChild(ff);
					}
                    break;

                // client joined a level      *
                case DataMessageType.ClientJoinedLevel:
                    if(IsHost())
                    {
						// Host side: the sender's LevelID is updated. If the sender is now in the
						// host's level, the host spawns its character and refreshes the HUD.
						if (sender.Player == null) return;
						// client joined one of the servers levels
                        sender.Player.LevelID = msg.ReadByte();

                        if (sender.Player.LevelID == Game.Level.ID)
                        {
                            // A client still marked as loading into this level first receives the
                            // level's spawn info, and its loading marker is cleared.
                            if( sender.Player.LoadingIntoLevelID == Game.Level.ID)
                            {
                                sender.Player.LoadingIntoLevelID = -1;
                                Game.Conn.SendLevelSpawnInfo(sender);
                            }
                            
                            // ready
                            Game.SpawnPlayer(sender.ClientNo, sender.Player.CharacterNetworkID);
                            Game.HUD.UpdatePlayerHUD(false);
                        }

                        // all players done?
                        if (Game.IsWaiting() )
                        {
                            // Waiting ends only when no player other than the sender is still
                            // loading into the current level. The host then stops waiting and
                            // tells everyone to do the same.
                            bool wait = false;
                            for (int i = 0; i < Game.Players.Count; i++)
                            {
                                if (i == sender.ClientNo || Game.Players[i] == null || Game.Players[i].LoadingIntoLevelID != Game.Level.ID) continue;
                                wait = true; break;
                            }

                            if (!wait)
                            {
                                Game.StopWaiting();
                                SendMessage(CreateMessage(DataMessageType.StopWaiting));
                            }
                        }
                    }
                    else
                    {
						// Client side: the sender's level is recorded, and a non-host sender in
						// the same level gets its character spawned here.
						sender.Player.LevelID = msg.ReadByte();

                        // if has level info (always)
                        if (sender != Server && sender.Player.LevelID == Game.Level.ID) Game.SpawnPlayer(sender.ClientNo, sender.Player.CharacterNetworkID);

                        Game.HUD.UpdatePlayerHUD(false);
                    }    
                    break;

                // change level, FADE OUT!
                case DataMessageType.ChangeLevel:
                    // Layout: level ID, LEVEL value, encounter type, fighting flag, a spawn count
                    // followed by that many Int32 pairs, and an optional pair of flags for
                    // fighting out of the church yard or pub outside.
                    if (IsHost() || sender != Server) return; 

                    ChangeLevel_ID = msg.ReadByte(); // level ID
					ChangeLevel_Level = (Game.LEVEL)msg.ReadByte(); // LEVEL.XXX
                    ChangeLevel_EncounterType = msg.ReadByte(); // Encounter.TYPE
                    ChangeLevel_Fighting = msg.ReadBoolean(); // am i fighting?

                    // load players new spawns
                    int cCount = msg.ReadByte();
                    // A count of zero leaves the spawn list null, so no teleport happens later.
                    if (cCount > 0) ChangeLevel_SpawnPos = new List<Vector2f>();
                    else ChangeLevel_SpawnPos = null;

                    for (int i = 0; i < cCount; i++) ChangeLevel_SpawnPos.Add( new Vector2f(msg.ReadInt32(), msg.ReadInt32()) );

                    if (msg.ReadBoolean())
                    {
                        // The received flag is stored inverted into the host player's progress,
                        // and only for those two levels.
                        bool add = msg.ReadBoolean();
                        // someone is going to fight out of new level
                        if (ChangeLevel_Level == Game.LEVEL.CHURCH_YARD) Game.Players[0].SaveData.Progress.FightOutOfChurch = !add;
                        else if (ChangeLevel_Level == Game.LEVEL.PUB_OUTSIDE) Game.Players[0].SaveData.Progress.FightOutOfPub = !add;
                    }

                    // Slot 0 is the host's player entry; its level and battle zone follow the
                    // host.
                    Game.Players[0].LevelID = ChangeLevel_ID;
                    if (ChangeLevel_ID != 0 && Game.Players[0].BattleZone != null) Game.Players[0].BattleZone.Used = true;

					// The actual switch waits for the fade-out to finish in OnChangeLevelFadeEnd.
					Effects.ScreenFade fade = new Effects.ScreenFade(Game, 0, 3, true);
                    fade.End += OnChangeLevelFadeEnd;
                    Game.Layer_GUI2.AddChild(fade);
                    break;

                // client confirming recieved level connection - StopWaiting
                case DataMessageType.RecievedLevelInfo:
                    Game.StopWaiting();
                    break;

                // while connecting - (client) a new client's info 
                case DataMessageType.ClientConnected:
                    // Only a non-host accepts this, and only from the host. A duplicate Steam ID
                    // is ignored.
                    if (IsHost() || sender != Server) return;

                    int clientNo = msg.ReadByte();
                    CSteamID newClientsSteamId = new CSteamID(msg.ReadUInt64());

                    // already exists O.o
                    if (Clients.Exists(c => c != null && c.SteamID == newClientsSteamId)) return;
                    Client newConnClient = AddClientAtNo(newClientsSteamId, clientNo);
                    Console.WriteLine("Client {0} Connected",clientNo);
                    // Fields are read in the host's write order: slot, Steam ID, network ID, save
                    // data, then level ID.
                    int nid = msg.ReadInt16();

                    SaveData cData = Game.Save.GetSaveDataFromNetMessage(msg);
                    cData.Owned = false;
                    Player player = OnClientConnected(newConnClient, nid, cData);
                    player.LevelID = msg.ReadByte();
                    break;

                // a client disconnected, remove
                case DataMessageType.ClientDisconnected:
                    // clientNo is reused from the ClientConnected case. Out-of-range or empty
                    // slots are ignored.
                    clientNo = msg.ReadByte();
                    Console.WriteLine("Client {0} Disconnected", clientNo);
                    if (clientNo >= Clients.Count || Clients[clientNo] == null) return;

                    // When the slot is 0, OnClientDisconnected ends the whole session through
                    // Disconnect.
                    OnClientDisconnected(Clients[clientNo]);

                    break;

                case DataMessageType.Ping:
                    SendMessageTo(CreateMessage(DataMessageType.PingBack), sender);
                    break;

                case DataMessageType.PingBack:
                    // Round trip in milliseconds of time of day. For example, sent at 1000 and
                    // answered at 1080 gives a Ping of 80.
                    Ping = (int)(DateTime.Now.TimeOfDay.TotalMilliseconds - PingSendTime);
                    PingSendTime = 0;
                    break;

                // client has finished a level, all join
                case DataMessageType.EncounterCleared:
                    // The result byte selects among cleared everything, mayhem, bridge fight and
                    // surfing, and each branch reads its own extra fields.
                    int et = msg.ReadByte();

                    // everything cleared
                    if (et == (int)EncounterClearReturn.ClearedEverything)
                    {
                        // cleared!
                        GraphicPopup clearedPopup = new GraphicPopup(Game, "gui/text/cleared.xml", 4f, true, 1f, 0.5f, 0f, 255f, 10);
                        clearedPopup.Position = new Vector2f(Game.Size.X / 2, Game.Size.Y / 2);
                        Game.Layer_GUI.AddChild(clearedPopup);

                        // level exit light
                        if (Game.Level != null)
                        {
                            // light up exists
                            if(Game.CurrentLevel != Game.LEVEL.OVERMAP) Game.Level.LightUpExits();

                            if (Game.Level is Levels.ChurchYard) (Game.Level as Levels.ChurchYard).RemoveBarricade();
                            else if (Game.Level is Levels.PubOutside) (Game.Level as Levels.PubOutside).RemoveBarricade();

                            // steam
                            if(Game.SteamworksEnabled && Game.Level.Mode == Levels.GameMode.GatlingDefence)
                            {
                                // The DEFENCE achievement is granted only when no Rupert player
                                // took damage this round.
                                bool tookDamage = false;
                                for (int i = 0; i < Game.Players.Count; i++)
                                {
                                    if (Game.Players[i] == null || !(Game.Players[i].Character is Rupert) || !(Game.Players[i].Character as Rupert).TookDamageThisRound) continue;
                                    tookDamage = true;
                                    break;
                                }

                                if (!tookDamage)
                                {
                                    SteamUserStats.SetAchievement("DEFENCE");
                                    SteamUserStats.StoreStats();
                                }
                            }
                        }
                    }
                    // clear mayhem
                    else if (et == (int)EncounterClearReturn.ClearedMayhemMinigame)
                    {
                        float cash = msg.ReadFloat();
                        List<uint> kc = new List<uint>();

                        int playerCount = msg.ReadByte();
                        // One kill count per player, read as Int16 and stored as uint.
                        for (int i = 0; i < playerCount; i++) kc.Add((uint)msg.ReadInt16());

                        MiscEvents.Add(new MiscEvent(Game, MiscEventType.MiniGameClearedMayhem, sender, kc, cash));

                        // skip heath transfer
                        if (Game.AIManager != null) Game.AIManager.SkipHealthTransferToOvermap = true;

                        // steam
                        if (Game.SteamworksEnabled && kc.Count > Game.ClientNo)
                        {
                            int st;
                            if (SteamUserStats.GetStat("minigame_mayhem", out st))
                            {
                                st = st + 1;
                                SteamUserStats.SetStat("minigame_mayhem", st);
                            }

                            uint kills = 0;
                            for (int i = 0; i < kc.Count; i++) kills += kc[i];

                            // The summed kills of all players are uploaded, and the leaderboard
                            // keeps the best score.
                            SteamUserStats.UploadLeaderboardScore(Game.SteamLeaderboard_MayhemKillsCoop, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, (int)kills, new int[0], 0);
                            Game.UpdateStatBasedLeaderboards(); 
                        }
                    }
                    // clear bridge fight
                    else if (et == (int)EncounterClearReturn.ClearedBridgeFight)
                    {
                       
                        // level exit light
                        if (Game.Level != null && Game.CurrentLevel != Game.LEVEL.OVERMAP) Game.Level.LightUpExits();

                        // cleared!
                        GraphicPopup clearedPopup = new GraphicPopup(Game, "gui/text/cleared.xml", 4f, true, 1f, 0.5f, 0f, 255f, 10);
                        clearedPopup.Position = new Vector2f(Game.Size.X / 2, Game.Size.Y / 2);
                        Game.Layer_GUI.AddChild(clearedPopup);

                        // progress
                        for (int i = 0; i < Game.Players.Count; i++)
                        {
                            if (Game.Players[i] == null) continue;
                            Game.Players[i].Progress.ClearedTowerBridge = true;
                            Game.Players[i].Progress.ClearedTowerBridgeAtDiff = Game.Difficulty;
                        }

                        // The building flag is read after the popup. It adds the full bridge
                        // achievement on top of the base one.
                        bool clientIsBuilding = msg.ReadBoolean();

                        // steam
                        if (Game.SteamworksEnabled)
                        {
                            SteamUserStats.SetAchievement("TOWER_BRIDGE_BATTLE");

                            if (clientIsBuilding) SteamUserStats.SetAchievement("TOWER_BRIDGE_BATTLE_FULL");

                            SteamUserStats.StoreStats();
                        }
                    }
                    // clear surf
                    else if (et == (int)EncounterClearReturn.ClearedSurfingMinigame)
                    {
                        // Time, distance and cash are read as Int16 values and queued as a surfing
                        // misc event.
                        short time = msg.ReadInt16();
                        short distance = msg.ReadInt16();

                        short cash = msg.ReadInt16();
                        MiscEvents.Add(new MiscEvent(Game, MiscEventType.MiniGameClearedSurfing, sender, time, distance, cash));
                    }

                    break;

                // general use - server has updated the difficulty and sends it to everyone
                case DataMessageType.ServerChangedDifficulty:
                    // Undoes the +4 offset the sender writes, and lowers the tracked minimum
                    // difficulty for this level when needed.
                    Game.Difficulty = (msg.ReadByte() - 4);
                    if (Game.Difficulty < Game.DifficutlyLowestThisLevel) Game.DifficutlyLowestThisLevel = Game.Difficulty;

                    if(Game.HUD != null) Game.HUD.Chat.WriteMessage(("^2Difficulty was changed to: " + Game.DifficultyName()), true);

                    break;    
                // time limit in gatling defence
                case DataMessageType.GetTimeLimit:
                    // Answers with this peer's treasure time limit; GetTimeLimitBack stores the
                    // reply.
                    NetBuffer getTime = CreateMessage(DataMessageType.GetTimeLimitBack);
                    getTime.Write(Game.Level.MiniGameTreasureTime);
                    SendMessageTo(getTime, sender);
                    break;

                case DataMessageType.GetTimeLimitBack:
                    Game.Level.MiniGameTreasureTime = msg.ReadFloat();
                    break;

                // recieved from server - reserved network IDs
                case DataMessageType.ReservedNetworkIDs:
                    // Only a non-host accepts reserved IDs, and only from the host.
                    if (IsHost() || sender != Server) return;

                    Client.ReservedNetworkIDs = new List<int>();

                    for (int i = 0; i < 8; i++) Client.ReservedNetworkIDs.Add(msg.ReadInt16());

					// in case any players spawned prematurely, update their NID intervals
					if (Client.Player != null && Client.Player.Character != null) Client.Player.Character.SetReservedNetworkIDs(Client.ReservedNetworkIDs);

					break;
            }
        }

        #endregion

        #region PLAYER HANDLING

        public Player OnClientConnected(Client client, int networkID = -1, SaveData saveData = null)
        {
            // saveData is dereferenced here, so callers must pass one despite the null default.
            // The new Player is stored on the client and returned.
            client.Player = Game.SpawnPlayer(client.ClientNo, networkID, saveData.CharacterName, saveData);
            Game.HUD.OnPlayerJoined( client );

			// Waiting for all clients to join in menu
            if(Game.DeathScreen != null && client.Player.Character.Health != 0)
            {
                Game.GameSpeed = 1;
                Game.Layer_GUI.RemoveChild(Game.DeathScreen);
                Game.DeathScreen = null;
            }

            // other player follow game
            if( Game.OverworldLevel != null)
            {
                // main client is back to front of this list
                for (int i = 1; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i] == null || Game.Players[i].OverMapCharacter == null) continue;
                    Player op = Game.PlayerInFront(i);
                    if (op != null) (Game.Players[i].OverMapCharacter as MapRupert).Follow(op.OverMapCharacter);
                }
            }

            // Base defence levels refresh build upgrades, and lobby data is republished with the
            // new player count.
            if (Game.Level is Levels.BaseDefenceLevel) (Game.Level as Levels.BaseDefenceLevel).UpdatedBuildUpgrades();

            UpdateLobbyData();

			return client.Player;
        }

        public void OnClientDisconnected(Client client)
        {
            // Called for every departure path: detected session loss, ClientDisconnected messages,
            // lobby leave and connect failure.
            Game.HUD.OnPlayerLeft(client);

            // am i waiting for this guy? update
            if (Game.IsWaiting())
            {
                bool shouldStopWaiting = false;

                // Waiting stops unless some player other than this peer and the leaver is still
                // loading into the current level. Clients other than the leaver are then told to
                // stop waiting as well.
                for (int i = 1; i < Game.Players.Count; i++)
                {
                    if (i == Client.ClientNo || i == client.ClientNo || Game.Players[i] == null || Game.Players[i].LoadingIntoLevelID != Game.Level.ID) continue;
                    // waiting for someone else!
                    shouldStopWaiting = true;
                    break;
                }

                if (!shouldStopWaiting)
                {
                    Game.StopWaiting();
                    // tell my clients i've stopped waiting - if i have some to tell
                    List<Client> clients = GetClients(false, client);
                    if (clients.Count > 0) SendMessageTo(CreateMessage(DataMessageType.StopWaiting), clients);
                }
            }

            // The leaver's characters are marked not to be kept alive and detached from their
            // parents. Its battle zone starts closing.
            if(client.Player != null) // create leaving remote character
            {
                client.Player.Character.KeepAlive = false;
                if (client.Player.Character.Parent != null)
                {
                    if (client.Player.Character is Rupert) (client.Player.Character as Rupert).AboutToBeRemoved();
                    client.Player.Character.Parent.RemoveChild(client.Player.Character);
                }

                if(client.Player.OverMapCharacter != null)
                {
					client.Player.OverMapCharacter.KeepAlive = false;
                    if (client.Player.OverMapCharacter.Parent != null) client.Player.OverMapCharacter.Parent.RemoveChild(client.Player.OverMapCharacter);

				}

                // remove battlezone
                if (client.Player.BattleZone != null)
                {
                    client.Player.BattleZone.ClosingAnim = true;
                    client.Player.BattleZone = null;
                }
            }

            // Slot 0 is the host, so losing it ends the whole session. Any other slot is only
            // vacated.
            if (client.ClientNo == 0) // host
            {
                Disconnect();
            }
            else
            {
                // RemoveClient nulls the slot and the matching Players entry, so the checks below
                // no longer count the leaver.
                RemoveClient( client.SteamID );

                Game.HUD.OnPlayerLeftAfter();

                // all alive player dead
                if(Game.DeathScreen == null && AllPlayersDead())
                {
                    Game.GameSpeed = 0.5f;
                    Game.DeathScreen = new DeathScreen(Game, Game.IsServer);
                    Game.Layer_GUI.AddChild(Game.DeathScreen);
                }

                // other player follow game
                if( Game.OverworldLevel != null)
                {
                    // The follow chain is rebuilt without the leaver, starting from index 0 here.
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] == null || Game.Players[i].OverMapCharacter == null) continue;
                        Player op = Game.PlayerInFront(i);
                        if (op != null) (Game.Players[i].OverMapCharacter as MapRupert).Follow(op.OverMapCharacter);
                    }
                }

                if (Game.Level is Levels.BaseDefenceLevel) (Game.Level as Levels.BaseDefenceLevel).UpdatedBuildUpgrades();

                UpdateLobbyData();
            }
        }
        #endregion

        #region GAME EVENTS

        // if all players dead
        private bool AllPlayersDead( )
        {
            // Empty slots and slots without a character are skipped, so an empty list, or one with
            // no characters, counts as all dead.
            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i] == null || Game.Players[i].Character == null || Game.Players[i].Character.IsDead()) continue;
                return false;
            }
            return true;
        }
        
        // (/host) called when joining to send spawn info for all level entities
        public void SendLevelSpawnInfo(Client client)
        {
			for (int i = 0; i < Game.Level.NetworkUpdateList.Count; i++)
			{
				// Characters with a PlayerNo other than -1 are skipped, leaving only non-player
				// entities. Only buffers that AddSpawnInfoToBuffer accepts are sent.
				if (Game.Level.NetworkUpdateList[i] == null || Game.Level.NetworkUpdateList[i] is Character && (Game.Level.NetworkUpdateList[i] as Character).PlayerNo != -1) continue;
				
				NetBuffer spawnMsg = new NetBuffer();
				Entity entity = Game.Level.NetworkUpdateList[i];
				bool sendMessage = Spawning.AddSpawnInfoToBuffer(spawnMsg, entity, Game);
				if (sendMessage) SendMessageTo(spawnMsg, client);
			}
		}


        #region ENCOUNTER EVENTS

        // Change level (not over map level)
        private void OnChangeLevelFadeEnd(object sender, EventArgs e)
        {
            // Shows a loading screen while the level changes. The ClientJoinedLevel message at the
            // end lets the host end its wait.
            Game.StartWaiting(false, 255, "loading");

            // change level
            Levels.GameMode mode = Levels.GameMode.None;

            // Five encounter types map to a game mode; any other type loads the level with mode
            // None.
            switch (ChangeLevel_EncounterType)
            {
                case (int)EncounterType.BASE_DEFENCE_FIGHT:
                    mode = Levels.GameMode.BaseDefence;
                    break;
                case (int)EncounterType.SURF_MAZE_FIGHT:
                    mode = Levels.GameMode.Surfing;
                    break;
                case (int)EncounterType.GATLING_DEFENCE_FIGHT:
                    mode = Levels.GameMode.GatlingDefence;
                    break;
                case (int)EncounterType.TREASURE_HUNT_FIGHT:
                    mode = Levels.GameMode.Treasure;
                    break;
                case (int)EncounterType.MAYHEM_FIGHT:
                    mode = Levels.GameMode.Mayhem;
                    break;
            }

            Game.ChangeLevel(ChangeLevel_Level, ChangeLevel_ID, mode, new Vector2f(), ChangeLevel_EncounterType );
            // The ID is reset to -1 once ChangeLevel has used it.
            ChangeLevel_ID = -1;

            // overmap? force player to battle
            if (ChangeLevel_Level == Game.LEVEL.OVERMAP)
            {
                // Returning to the overmap refreshes its state. Any other level is entered with
                // the fighting flag from the message.
                if (Game.OverworldLevel != null) (Game.OverworldLevel as Levels.OverMap).UpdateState();
            }
            else Game.OnJoinedServerInEncounter(ChangeLevel_Fighting);

            // load assets for encounter
            Assets.LoadAssetsForEncounter(ChangeLevel_EncounterType);

            // The encounter type is reset only after it has been used to load the encounter's
            // assets.
            ChangeLevel_EncounterType = -1;

            // teleport player to start
            if (ChangeLevel_SpawnPos != null)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Character == null) continue;
                    // Positions are indexed by player number, so the list needs an entry for every
                    // player that has a character. RemotePosition is set to match so the character
                    // does not interpolate from its old spot.
                    Game.Players[i].Character.Position = ChangeLevel_SpawnPos[i];
                    Game.Players[i].Character.RemotePosition = Game.Players[i].Character.Position;
                }
            }

            // let the host know I've loaded in
            NetBuffer msg = CreateMessage(DataMessageType.ClientJoinedLevel);
            // SendMessageToAll reaches every other non-null slot, the host included, which runs
            // the ClientJoinedLevel host branch.
            msg.Write((Byte)Game.Level.ID);
            SendMessageToAll(msg);
        }

		private void OnEnterBattleFadeEnd(object sender, EventArgs e)
		{
            // The finished fade removes itself from its parent before the loading screen starts.
            if (sender != null && (sender as Effects.ScreenFade).Parent != null) (sender as Effects.ScreenFade).Parent.RemoveChild(sender);

			Game.StartWaiting(false, 255, "loading");
		}
        #endregion

        #endregion

        #region NETWORK EVENT - THREADED BACKLOG

        // ============================
        // ONLY USED BY CLIENT REALLY TO MANAGE ENTITIES IN GAME
        // ============================
        // object / entity control events
        // ============================

        // ==============
        // object backlog - ignore all events until not waiting / game loaded etc
        public void DispatchPendingObjectEvents()
        {
            // Drained in arrival order. Each entry is removed after dispatch, and null entries are
            // skipped.
            while(PendingObjectEvents.Count > 0)
            {
                if (PendingObjectEvents[0] != null) DispatchPendingObjectEvent(PendingObjectEvents[0]);
                PendingObjectEvents.RemoveAt(0);
            }
        }

        // net object spawn
        public void DispatchPendingObjectSpawns()
        {
            while (PendingObjectSpawns.Count > 0)
            {
                // Spawns are applied in arrival order through DispatchPendingObjectSpawn, which
                // returns when no level exists.
                if(PendingObjectSpawns[0] != null) DispatchPendingObjectSpawn(PendingObjectSpawns[0]);
                PendingObjectSpawns.RemoveAt(0);
            }
        }

        // net object despawn
        public void DispatchPendingObjectDespawns()
        {
            // Without a level, the queued despawns stay until one exists.
            if (Game.Level == null) return;

            while (PendingObjectDespawns.Count > 0)
            {
                // An ID is removed only when its entity still exists and is attached to a parent.
                // Otherwise the ID is simply dropped from the queue.
                if (PendingObjectDespawns[0] < Game.Level.NetworkUpdateList.Count && Game.Level.NetworkUpdateList[PendingObjectDespawns[0]] != null && Game.Level.NetworkUpdateList[PendingObjectDespawns[0]].Parent != null)
                {
                    Game.Level.NetworkUpdateList[PendingObjectDespawns[0]]?.Parent?.RemoveChild(Game.Level.NetworkUpdateList[PendingObjectDespawns[0]]);
                    Game.Level.RemoveFromNetworkUpdateList( PendingObjectDespawns[0] );
                }
                PendingObjectDespawns.RemoveAt(0);
            }
        }


        // ============ 
        // actually apply object events
        // ============
        public void DispatchPendingObjectEvent(ObjectEvent objectEvent)
        {
            if (objectEvent == null || Game.Level == null) return;
            // Events for IDs with no entity are dropped. Exceptions thrown by the entity are
            // logged, so the rest of the queue is still processed.
            if (objectEvent.NetworkID < Game.Level.NetworkUpdateList.Count && Game.Level.NetworkUpdateList[objectEvent.NetworkID] != null)
            {
				try
				{
					Game.Level.NetworkUpdateList[objectEvent.NetworkID].OnNetworkObjectEvent(objectEvent.EventID, objectEvent.Args);
				}
				catch (Exception CrashMsg)
				{
                    Console.WriteLine("Invalid Network Object Event ({0}) on Networkd ID {1} ({2})", objectEvent.EventID, objectEvent.NetworkID, CrashMsg.Message);
				}
			}
		}

        // ============ 
        // actually apply object events
        // ============ 
        public void DispatchPendingObjectSpawn(NetBuffer msg)
        {
            // The next byte in the buffer is the spawn type that Spawning.Spawn switches on.
            if (Game.Level == null) return;
			// Networked objects are spawned using a switch statements containing their type
			Spawning.Spawn( (ObjectSpawnType)msg.ReadByte(), Game, msg );
		}
        #endregion

        #region HELPER METHODS

        public void PingServer()
        {
            // Only one ping is in flight at a time; PingBack clears the send time so the next one
            // can go.
            if (Server == null || PingSendTime != 0) return;
            PingSendTime = DateTime.Now.TimeOfDay.TotalMilliseconds;
            SendMessageTo(CreateMessage(DataMessageType.Ping), Server);
        }

        // waiting for a client ahead of my client no in some part of the client function
        public bool WaitingForEarlierClient( int clientNo )
        {
            // Checks slots 1 to clientNo - 1; the host's slot 0 is never counted. For example,
            // clientNo 3 checks slots 1 and 2.
            for( int i = 1; i < clientNo; i ++ )
            {
                if(Clients[i] != null && Clients[i].WaitingFor) return true;
            }
            return false;
        }

        // Steam Debugging
        public void DebugMessage(string msg, params Object[] extras)
        {
            // Extras are appended with a comma between them but none before the first. For
            // example, ("Failed: ", "a", "b") gives "Failed: a, b". The text goes to the console
            // and, when a chat exists, to the chat with a ^3 prefix.
            for(int i = 0; i < extras.Length; i++)
            {
                if (i >= 1) msg += ", ";

                msg += extras[i];
            }

            Console.WriteLine(msg);
            if (Game.HUD != null && Game.HUD.Chat != null) Game.HUD.Chat.WriteMessage("^3" + msg, false );
        }

        #endregion
    }
}
