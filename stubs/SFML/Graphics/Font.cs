// Stand-in for SFML.Net's SFML.Graphics.Font, written from the game's callers; hands on to
// CSFML 2.5's sfFont (csfml-graphics) through P/Invoke. A font read from a stream keeps its bytes
// in unmanaged memory for as long as it lives, because FreeType reads them lazily.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;

namespace SFML.Graphics
{
    public class Font : ObjectBase
    {
        private IntPtr memory = IntPtr.Zero;

        public Font(string filename) : base(sfFont_createFromFile(filename))
        {
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("font from file " + filename);
        }

        public Font(Stream stream) : this(StreamHelper.ReadAll(stream))
        {
        }

        private Font(byte[] bytes) : base(IntPtr.Zero)
        {
            memory = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, memory, bytes.Length);
            CPointer = sfFont_createFromMemory(memory, (UIntPtr)bytes.Length);
            if (CPointer == IntPtr.Zero)
            {
                Marshal.FreeHGlobal(memory);
                memory = IntPtr.Zero;
                throw new LoadingFailedException("font from memory");
            }
        }

        protected override void Destroy(bool disposing)
        {
            sfFont_destroy(CPointer);
            if (memory != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(memory);
                memory = IntPtr.Zero;
            }
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfFont_createFromFile(string filename);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfFont_createFromMemory(IntPtr data, UIntPtr sizeInBytes);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfFont_destroy(IntPtr font);
    }
}
