namespace TALBETRA.UI
{
    // Second byte of a DataMessageType.MiscEvent message: the MiscEventType
    enum MiscEventMessage : byte
    {
        ReviveBoss = Network.MiscEventType.Boss_Revived
    }
}
