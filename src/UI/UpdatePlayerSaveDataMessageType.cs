namespace TALBETRA.UI
{
    // Second byte of a DataMessageType.UpdatePlayerSaveData message (Connection reads it)
    enum UpdatePlayerSaveDataMessageType : byte
    {
        Hat = 2,
        Facewear = 3
    }
}
