namespace TALBETRA
{
    /// <summary>
    /// What the server reports as cleared in a DataMessageType.EncounterCleared message.
    /// </summary>
    public enum EncounterClearReturn
    {
        ClearedEverything,
        ClearedMayhemMinigame,
        ClearedBridgeFight,
        ClearedSurfingMinigame
    }
}
