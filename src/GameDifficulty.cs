namespace TALBETRA
{
    // Bands of Game.Difficulty: up to Hard counts as the easier side, from Extreme the harder one,
    // with normal in between (as Fisherman's spawn rates read them).
    static class GameDifficulty
    {
        public const int Hard = (int)Game.DIFFICULTY.EASY;
        public const int Extreme = (int)Game.DIFFICULTY.HARD;
    }
}
