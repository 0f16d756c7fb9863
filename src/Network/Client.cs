using System.Collections.Generic;
using Steamworks;
using TALBETRA.Entities;

namespace TALBETRA.Network
{
    /// <summary>
    /// Represents a connected client in a multiplayer session.
    /// Stores Steam identity, reserved network IDs, and readiness state.
    /// </summary>
    class Client
    {
        /// <summary>
        /// The client's unique Steam ID.
        /// </summary>
        public CSteamID SteamID;

        /// <summary>
        /// The client's Steam display name, read when the client is created.
        /// </summary>
        public string SteamName;

        /// <summary>
        /// Whether this client is ready.
        /// </summary>
        public bool Ready = false;

        /// <summary>
        /// Whether this client is being waited for.
        /// </summary>
        public bool WaitingFor = false;

        /// <summary>
        /// The client's number within the session.
        /// </summary>
        public int ClientNo;

        /// <summary>
        /// The player entity associated with this client, if any.
        /// </summary>
        public Player Player;

        /// <summary>
        /// The latest P2P session state for this peer.
        /// </summary>
        public P2PSessionState_t P2PSessionState;

        /// <summary>
        /// List of network entity IDs reserved for this client.
        /// </summary>
        public List<int> ReservedNetworkIDs;

        /// <summary>
        /// Initializes a new Client with the given Steam ID and client number.
        /// </summary>
        /// <param name="SteamID">The client's Steam ID.</param>
        /// <param name="ClientNo">The client's number.</param>
        public Client(CSteamID SteamID, int ClientNo)
        {
            this.SteamID = SteamID;
            this.ClientNo = ClientNo;
            // The display name is read once here and is not updated if it changes later.
            this.SteamName = SteamFriends.GetFriendPersonaName((SteamID));
            ReservedNetworkIDs = new List<int>();
        }

        /// <summary>
        /// Releases all network entity IDs that were reserved for this client.
        /// </summary>
        public void ReleaseReservedNetworkIDs()
        {
            // A null or empty list means there is nothing to release.
            if (ReservedNetworkIDs == null || ReservedNetworkIDs.Count == 0) return;
            while(ReservedNetworkIDs.Count > 0)
            {
                // Each ID goes back to Entity before it leaves the list, and the list is always
                // empty afterwards.
                Entity.ReleaseResrevedNetworkID(ReservedNetworkIDs[0]);
                ReservedNetworkIDs.RemoveAt(0);
            }    
        }
    }
}
