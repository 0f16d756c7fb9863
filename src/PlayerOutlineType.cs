/*
 * Lists the player outline settings: disabled or coloured per player.
 */
namespace TALBETRA
{
    // Config.PlayerOutline
    public enum PlayerOutlineType
    {
        Disabled,
        ColourByPlayer
    }
}
