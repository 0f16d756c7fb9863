// Stand-in for Tao.OpenGl's Gl class, written from the game's callers (src/Display/Graphics.cs
// uploads bitmap rows into a bound SFML texture); hands on to the system's libGL through P/Invoke.
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Tao.OpenGl
{
    public static class Gl
    {
        private const string Library = "libGL.so.1";

        public const int GL_TEXTURE_2D = 0x0DE1;
        public const int GL_UNSIGNED_BYTE = 0x1401;
        public const int GL_BGRA = 0x80E1;

        /// <summary>Replaces a width x height block of the bound texture at (xoffset, yoffset).</summary>
        [DllImport(Library, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        public static extern void glTexSubImage2D(int target, int level, int xoffset, int yoffset, int width, int height, int format, int type, IntPtr pixels);

        [DllImport(Library, CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        public static extern void glFlush();
    }
}
