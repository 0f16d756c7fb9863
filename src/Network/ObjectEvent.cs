/*
 * Holds an event aimed at one networked object: the object's network ID, an event ID and a private
 * copy of the argument buffer.
 */
using Lidgren.Network;

namespace TALBETRA.Network
{
    internal class ObjectEvent
    {
        // Event ids of objects that name theirs here
        public const int HuggerGiveUp = 20, HuggerNewTarget = 21, HuggerUnangry = 22;
        /// <summary>
        /// This constant has the same value as HuggerGiveUp, so an event ID only has meaning
        /// together with the object it targets.
        /// </summary>
        public const int Event_MapHouseDespawn = 20;

        public NetBuffer Args;
        public int NetworkID = -1;
        public int EventID = -1;

        public ObjectEvent(int networkID, int eventID, NetBuffer args)
        {
            NetworkID = networkID;
            EventID = eventID;
            Args = NetUtils.CloneNetBuffer(args);
        }
    }
}
