// Stand-in for SFML.Net's SFML.Graphics.Image, written from the game's callers; hands on to
// CSFML 2.5's sfImage (csfml-graphics) through P/Invoke.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Wraps a CSFML sfImage built either from a Color grid indexed [x, y] or from row-by-row RGBA
    /// bytes, and reads back its size, one pixel, or a copy of all pixels; unlike SFML.Net's Image,
    /// it cannot load from a file or stream, set pixels, flip or save.
    /// </summary>
    public class Image : ObjectBase
    {
        /// <summary>Pixels indexed [x, y]: width is the first dimension, height the second.</summary>
        public Image(Color[,] pixels) : base(IntPtr.Zero)
        {
            uint width = (uint)pixels.GetLength(0);
            uint height = (uint)pixels.GetLength(1);
            byte[] rgba = new byte[width * height * 4];
            for (uint y = 0; y < height; y++)
            {
                for (uint x = 0; x < width; x++)
                {
                    Color c = pixels[x, y];
                    uint i = (y * width + x) * 4;
                    rgba[i] = c.R;
                    rgba[i + 1] = c.G;
                    rgba[i + 2] = c.B;
                    rgba[i + 3] = c.A;
                }
            }

            CPointer = sfImage_createFromPixels(width, height, rgba);
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("image from pixels");
        }

        /// <summary>RGBA bytes, row by row.</summary>
        public Image(uint width, uint height, byte[] pixels) : base(sfImage_createFromPixels(width, height, pixels))
        {
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("image from pixels");
        }

        internal Image(IntPtr cPointer) : base(cPointer)
        {
        }

        public Vector2u Size
        {
            get { return sfImage_getSize(CPointer); }
        }

        public Color GetPixel(uint x, uint y)
        {
            return sfImage_getPixel(CPointer, x, y);
        }

        /// <summary>A copy of the RGBA bytes, row by row.</summary>
        public byte[] Pixels
        {
            get
            {
                Vector2u size = Size;
                byte[] pixels = new byte[size.X * size.Y * 4];
                if (pixels.Length > 0)
                    Marshal.Copy(sfImage_getPixelsPtr(CPointer), pixels, 0, pixels.Length);
                return pixels;
            }
        }

        protected override void Destroy(bool disposing)
        {
            sfImage_destroy(CPointer);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfImage_createFromPixels(uint width, uint height, byte[] pixels);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfImage_destroy(IntPtr image);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2u sfImage_getSize(IntPtr image);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Color sfImage_getPixel(IntPtr image, uint x, uint y);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfImage_getPixelsPtr(IntPtr image);

    }
}
