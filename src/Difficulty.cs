namespace TALBETRA
{
    // Game.Difficulty values (an int from -2, very easy, to 1, hard; see Game.DIFFICULTY).
    static class Difficulty
    {
        public const int Normal = (int)Game.DIFFICULTY.MEDIUM;
        public const int Medium = (int)Game.DIFFICULTY.MEDIUM;
    }
}
