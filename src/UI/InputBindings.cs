namespace TALBETRA.UI
{
    // Input codes as ControlGraphic shows them (joypad buttons are 200 + button)
    static class InputBindings
    {
        // JOY7: start
        public const int BIND_PAUSE = 207;
        // JOYB
        public const int BIND_WEAPON1S = 201;
    }
}
