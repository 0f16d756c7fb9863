namespace TALBETRA.UI.Components
{
    static class Constraints
    {
        // Directions of UserInterface.MoveSelection (0 up, 1 down, 2 left, 3 right)
        public static class Directional
        {
            public const int MoveLeft = 2, MoveRight = 3;
        }
    }
}
