using System;
using System.Collections.Generic;
using Lidgren.Network;
using Steamworks;
using TALBETRA.Display;
using TALBETRA.Network;

namespace TALBETRA.Entities
{
    /// <summary>
    /// Base of every object that lives in the game: a display object with a game reference and a
    /// model, that joins the game's update list while it is added to something, and that can be
    /// kept in step over the network (a network id, spawn data, update packets and object events).
    /// </summary>
    class Entity : DisplayObject
    {
        public Game Game;

        /// <summary>
        /// What is shown: usually an AnimatedSprite (Model.Anim is its current nested animation),
        /// sometimes a plain DisplayObject; dynamic, because callers reach both through it.
        /// </summary>
        public dynamic Model;

        /// <summary>
        /// What kind of object this is when it is spawned over the network; Invalid is never sent.
        /// </summary>
        public ObjectSpawnType SpawnType = ObjectSpawnType.Invalid;

        /// <summary>
        /// ID of the level the object was put in (a particle sets it when it lays its entity down).
        /// </summary>
        public int LevelID = 0;

        /// <summary>
        /// Client number that controls this object and packs its updates; the server is 0.
        /// </summary>
        public int BelongsToClient = 0;

        /// <summary>
        /// Index in the level's NetworkUpdateList; -1 while the object is not synced.
        /// </summary>
        public int NetworkID = -1;

        /// <summary>
        /// While set, being removed from the parent does not deinit the object, so it can be added
        /// again (a spawn message for its network id then hands it back as it is).
        /// </summary>
        public bool KeepAlive = false;

        /// <summary>
        /// Whether PackUpdate/UnpackUpdate run every network tick.
        /// </summary>
        public bool NetworkSyncEachFrame = false;
        public bool NetworkSynced = false;

        public bool Initialised = false;

        /// <summary>
        /// The newest update packet received for this object; set by the network thread and
        /// unpacked by the level on the next update.
        /// </summary>
        public NetBuffer NextNetUpdate = null;

        protected bool AddToUpdateListOnInit = true;

        // Whether the server tells the clients to remove this object when it is removed here
        protected bool DespawnOverNetwork = true;

        // Level whose NetworkUpdateList holds this object
        private Levels.GeneralLevel NetworkLevel = null;

        // Whether NetworkID came from this client's reserved ids (it goes back there on deinit)
        private bool UsesReservedNetworkID = false;

        #region Network ids

        // Next id the server hands out
        private static int NextNetworkID = 0;

        // Server: ids handed to clients, which the server must not hand out itself
        private static List<int> ReservedNetworkIDs = new List<int>();

        // Client: ids the server reserved for this client's own objects
        private static List<int> ClientReservedNetworkIDs = new List<int>();

        private static int NewNetworkID()
        {
            lock (ReservedNetworkIDs)
            {
                // Ids are sent as shorts, so they wrap before short.MaxValue
                do
                {
                    if (NextNetworkID >= short.MaxValue)
                        NextNetworkID = 0;

                    NextNetworkID++;
                }
                while (ReservedNetworkIDs.Contains(NextNetworkID));

                return NextNetworkID;
            }
        }

        /// <summary>
        /// Server: reserves a network id for a client, which uses it for objects it creates itself.
        /// </summary>
        public static int GetReservedNetworkID()
        {
            int id = NewNetworkID();

            lock (ReservedNetworkIDs)
                ReservedNetworkIDs.Add(id);

            return id;
        }

        /// <summary>
        /// Server: gives back an id reserved for a client (e.g. when it disconnects).
        /// </summary>
        public static void ReleaseResrevedNetworkID(int id)
        {
            lock (ReservedNetworkIDs)
                ReservedNetworkIDs.Remove(id);
        }

        /// <summary>
        /// Client: the ids the server reserved for this client's objects.
        /// </summary>
        public void SetReservedNetworkIDs(List<int> ids)
        {
            lock (ClientReservedNetworkIDs)
            {
                ClientReservedNetworkIDs.Clear();

                if (ids != null)
                    ClientReservedNetworkIDs.AddRange(ids);
            }
        }

        #endregion

        public Entity(Game game, object model = null, bool addToUpdateList = true)
        {
            Game = game;
            AddToUpdateListOnInit = addToUpdateList;

            // Animation data is shown through a sprite of its own
            if (model is AnimatedSpriteData)
                model = new AnimatedSprite(game, (AnimatedSpriteData)model);

            if (model != null)
            {
                Model = model;
                AddChild(Model);

                if (model is AnimatedSprite)
                    ((AnimatedSprite)model).AdvFrame += AnimationUpdate;
            }
        }

        /// <summary>
        /// Called when added to a parent: joins the game's update list.
        /// </summary>
        public virtual void Init()
        {
            if (Initialised)
                return;

            Initialised = true;

            if (AddToUpdateListOnInit)
                Game.AddToUpdateList(this);
        }

        /// <summary>
        /// Called when removed from its parent: leaves the update list and the network.
        /// </summary>
        public virtual void Deinit()
        {
            if (!Initialised)
                return;

            Initialised = false;

            if (AddToUpdateListOnInit)
                Game.RemoveFromUpdateList(this);

            if (NetworkSynced)
            {
                // The server removes the clients' copies too
                if (DespawnOverNetwork && Game.Multiplayer && Game.IsServer && Game.Conn != null)
                {
                    NetBuffer msg = Game.Conn.CreateMessage(DataMessageType.ObjectDespawn);
                    msg.Write((short)NetworkID);
                    Game.Conn.SendMessage(msg, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_MAIN);
                }

                RemoveFromNetworkUpdateList();
            }

            if (UsesReservedNetworkID)
            {
                lock (ClientReservedNetworkIDs)
                    ClientReservedNetworkIDs.Add(NetworkID);

                UsesReservedNetworkID = false;
                NetworkID = -1;
            }
        }

        public override void OnAdded()
        {
            base.OnAdded();

            if (!Initialised)
                Init();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            if (!KeepAlive)
                Deinit();
        }

        /// <summary>
        /// Called every frame while the entity is in the update list.
        /// </summary>
        public virtual void Update(float dt)
        {
        }

        /// <summary>
        /// Called when the model's animation steps a frame (its AdvFrame event).
        /// </summary>
        public virtual void AnimationUpdate(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The level this entity is in: the nearest level above it, else the game's level.
        /// </summary>
        public Levels.GeneralLevel GetLevel()
        {
            DisplayObject p = Parent;

            while (p != null)
            {
                if (p is Levels.GeneralLevel)
                    return (Levels.GeneralLevel)p;

                p = p.Parent;
            }

            return Game.Level;
        }

        #region Networking

        /// <summary>
        /// Gives this entity a network id and puts it in the level's NetworkUpdateList, so spawn
        /// data, updates and object events reach its copies on the other machines. The server
        /// hands out new ids; a client uses the id it was sent, or one the server reserved for it.
        /// Calling again only changes the flags.
        /// </summary>
        public void SyncOverNetwork(int networkID = -1, bool syncEachFrame = true, bool despawnOverNetwork = true, bool useReservedNetworkID = true)
        {
            NetworkSyncEachFrame = syncEachFrame;
            DespawnOverNetwork = despawnOverNetwork;

            if (NetworkSynced)
                return;

            if (networkID == -1)
            {
                if (Game.IsServer)
                    networkID = NewNetworkID();
                else if (useReservedNetworkID)
                {
                    lock (ClientReservedNetworkIDs)
                    {
                        if (ClientReservedNetworkIDs.Count == 0)
                            return;

                        networkID = ClientReservedNetworkIDs[0];
                        ClientReservedNetworkIDs.RemoveAt(0);
                    }

                    UsesReservedNetworkID = true;
                    BelongsToClient = Game.ClientNo;
                }
                else
                    return;
            }

            NetworkID = networkID;

            NetworkLevel = Game.Level;
            if (NetworkLevel == null)
                return;

            NetworkLevel.AddToNetworkUpdateList(this);
            NetworkSynced = true;
        }

        /// <summary>
        /// Takes this entity out of the network update list; it keeps its id.
        /// </summary>
        public void RemoveFromNetworkUpdateList()
        {
            if (NetworkLevel != null && NetworkID >= 0 && NetworkID < NetworkLevel.NetworkUpdateList.Count && NetworkLevel.NetworkUpdateList[NetworkID] == this)
                NetworkLevel.RemoveFromNetworkUpdateList(NetworkID);

            NetworkLevel = null;
            NetworkSynced = false;
        }

        /// <summary>
        /// Sends an event to this object's copies on the other machines (the server sends to all
        /// clients, a client to the server); they get it in OnNetworkObjectEvent. The arguments
        /// are written in order (see NetUtils.WriteToNetBuffer).
        /// </summary>
        public void NetworkObjectEvent(int eventID, params object[] args)
        {
            if (!Game.Multiplayer || NetworkID == -1 || Game.Conn == null)
                return;

            NetBuffer msg = Game.Conn.CreateMessage(DataMessageType.ObjectEvent);
            msg.Write((short)NetworkID);
            msg.Write((byte)eventID);

            if (args != null)
            {
                for (int i = 0; i < args.Length; i++)
                    NetUtils.WriteToNetBuffer(msg, args[i]);
            }

            Game.Conn.SendMessage(msg, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
        }

        /// <summary>
        /// An event sent by NetworkObjectEvent on another machine.
        /// </summary>
        public virtual void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
        }

        /// <summary>
        /// Writes what a copy needs when it is spawned; UnpackUpdateSpawn reads it in the same order.
        /// </summary>
        public virtual void PackUpdateSpawn(NetBuffer buffer)
        {
        }

        public virtual void UnpackUpdateSpawn(NetBuffer buffer)
        {
        }

        /// <summary>
        /// Writes this tick's state; UnpackUpdate reads it in the same order.
        /// </summary>
        public virtual void PackUpdate(NetBuffer buffer)
        {
        }

        /// <summary>
        /// Reads an update packet; false when there is none, and then overrides read nothing.
        /// </summary>
        public virtual bool UnpackUpdate(NetBuffer buffer)
        {
            return buffer != null;
        }

        /// <summary>
        /// Unpacks the newest packet received for this entity, if any. Packets for an object this
        /// machine controls are dropped.
        /// </summary>
        public bool UnpackUpdate()
        {
            NetBuffer buffer = NextNetUpdate;

            if (buffer == null)
                return false;

            NextNetUpdate = null;

            if (BelongsToClient == Game.ClientNo)
                return false;

            return UnpackUpdate(buffer);
        }

        #endregion
    }
}
