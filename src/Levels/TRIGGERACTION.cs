namespace TALBETRA.Levels
{
    /// <summary>
    /// Trigger actions of the base defence level: its two edges only take the players back to the
    /// map. The value is the 1 the other levels' exits use.
    /// </summary>
    static class TRIGGERACTION
    {
        public const int TELEPORTONLY = 1;
    }
}
