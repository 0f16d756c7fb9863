namespace TALBETRA.UI
{
    // Button ids of the options menu's controls tab
    static class ButtonAction
    {
        public const int ChangePlayerRight = OptionsMenu.CHANGE_PLAYER_RIGHT;
        public const int ChangePlayerLeft = OptionsMenu.CHANGE_PLAYER_LEFT;
    }
}
