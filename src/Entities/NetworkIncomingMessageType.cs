namespace TALBETRA.Entities
{
    // First byte of a message built by hand: the DataMessageType Connection reads
    enum NetworkIncomingMessageType : byte
    {
        ObjectSpawn = Network.DataMessageType.ObjectSpawn
    }
}
