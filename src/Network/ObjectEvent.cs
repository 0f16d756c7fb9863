using Lidgren.Network;

namespace TALBETRA.Network
{
    /// <summary>
    /// Carries an event for one networked object, with a private copy of its argument buffer.
    /// </summary>
    internal class ObjectEvent
    {
        public NetBuffer Args;
        /// <summary>
        /// -1 marks an id that has not been assigned.
        /// </summary>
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
