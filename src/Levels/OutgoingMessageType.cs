namespace TALBETRA.Levels
{
    // First byte of a message built by hand: the DataMessageType Connection reads
    enum OutgoingMessageType : byte
    {
        Object_RemoveRemote = Network.DataMessageType.ObjectDespawn,
        // followed by EncounterClearReturn.ClearedSurfingMinigame (3) and the three results
        MiniGame_SurfAndDestroy_RoundResults = Network.DataMessageType.EncounterCleared
    }
}
