namespace TALBETRA
{
    /// <summary>
    /// The mini-game and base encounter types sent with a level change; the values are the
    /// OverMap encounter numbers (PORT_BASEDEFENCE_FOREST and MINIGAME_*).
    /// </summary>
    public enum EncounterType
    {
        BASE_DEFENCE_FIGHT = 17,
        GATLING_DEFENCE_FIGHT = 20,
        SURF_MAZE_FIGHT = 21,
        TREASURE_HUNT_FIGHT = 22,
        MAYHEM_FIGHT = 23
    }
}
