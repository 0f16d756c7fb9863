// Stand-in for SFML.Net's SFML.Window.Mouse, written from the game's callers; hands on to
// CSFML 2.5 (csfml-window) for the desktop cursor position. Button keeps
// SFML's numeric values (0-4), because saved control bindings store them as numbers.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Window
{
    public class Mouse
    {
        public enum Button
        {
            Left,
            Right,
            Middle,
            XButton1,
            XButton2,
            ButtonCount
        }

        public enum Wheel
        {
            VerticalWheel,
            HorizontalWheel
        }

        /// <summary>Position on the desktop.</summary>
        public static Vector2i GetPosition()
        {
            return sfMouse_getPosition(IntPtr.Zero);
        }

        public static void SetPosition(Vector2i position)
        {
            sfMouse_setPosition(position, IntPtr.Zero);
        }

        [DllImport("csfml-window", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2i sfMouse_getPosition(IntPtr relativeTo);

        [DllImport("csfml-window", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfMouse_setPosition(Vector2i position, IntPtr relativeTo);
    }
}
