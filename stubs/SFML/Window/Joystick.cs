// Stand-in for SFML.Net's SFML.Window.Joystick, written from the game's callers. The game reads pads
// through XInput, not SFML: two UI files only name this type in a using alias
// (using Joystick = SFML.Window.Joystick;) and call none of its members, so it has none.
namespace SFML.Window
{
    public class Joystick
    {
    }
}
