// Stand-in for SFML.Net's SFML.Graphics.Texture, written from the game's callers; hands on to
// CSFML 2.5's sfTexture (csfml-graphics) through P/Invoke. Streams are read whole and passed as memory.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Unlike SFML.Net's Texture, the constructors here take no area for a file or an image, no
    /// byte array and no texture to copy. File and image textures always load whole through a fixed
    /// zero area, and only a stream can be given an area.
    /// </summary>
    public class Texture : ObjectBase
    {
        private readonly bool external;

        public Texture(uint width, uint height) : base(sfTexture_create(width, height))
        {
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("texture");
        }

        public Texture(string filename) : base(IntPtr.Zero)
        {
            IntRect area = new IntRect(0, 0, 0, 0);
            CPointer = sfTexture_createFromFile(filename, ref area);
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("texture from file " + filename);
        }

        public Texture(Stream stream) : this(stream, new IntRect(0, 0, 0, 0))
        {
        }

        public Texture(Stream stream, IntRect area) : base(IntPtr.Zero)
        {
            byte[] data = StreamHelper.ReadAll(stream);
            CPointer = sfTexture_createFromMemory(data, (UIntPtr)data.Length, ref area);
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("texture from stream");
        }

        public Texture(Image image) : base(IntPtr.Zero)
        {
            IntRect area = new IntRect(0, 0, 0, 0);
            CPointer = sfTexture_createFromImage(image.CPointer, ref area);
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("texture from image");
        }

        /// <summary>Wraps a texture owned by CSFML (e.g. a render texture's); never destroyed here.</summary>
        internal Texture(IntPtr cPointer) : base(cPointer)
        {
            external = true;
        }

        public Vector2u Size
        {
            get { return sfTexture_getSize(CPointer); }
        }

        public bool Smooth
        {
            get { return sfTexture_isSmooth(CPointer); }
            set { sfTexture_setSmooth(CPointer, value); }
        }

        public static uint MaximumSize
        {
            get { return sfTexture_getMaximumSize(); }
        }

        [ThreadStatic] private static IntPtr threadContext;

        /// <summary>
        /// Binds the texture for raw OpenGL calls; null unbinds. The GL calls that follow need a context
        /// that stays active, as SFML.Net 2.4 kept one on each thread: CSFML 2.5 only lends one for the
        /// bind itself, so a thread other than the window's (the game's loading threads) gets its own.
        /// </summary>
        public static void Bind(Texture texture)
        {
            // SFML.Net's Bind only calls sfTexture_bind. Here a thread other than the window's
            // also creates a context on its first call, and because threadContext is
            // thread-static, each such thread makes only one.
            if (threadContext == IntPtr.Zero && global::System.Threading.Thread.CurrentThread.ManagedThreadId != RenderWindow.OwnerThreadId)
                threadContext = sfContext_create();
            sfTexture_bind(texture != null ? texture.CPointer : IntPtr.Zero);
        }

        [DllImport("csfml-window", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfContext_create();

        public Image CopyToImage()
        {
            return new Image(sfTexture_copyToImage(CPointer));
        }

        /// <summary>Copies the window's current contents into the texture.</summary>
        public void Update(RenderWindow window)
        {
            sfTexture_updateFromRenderWindow(CPointer, window.CPointer, 0, 0);
        }

        protected override void Destroy(bool disposing)
        {
            // disposing is ignored here. SFML.Net's Texture, when reached from the finalizer,
            // activates its global context around sfTexture_destroy, while this stub destroys the
            // texture on whatever thread and context run it.
            if (!external)
                sfTexture_destroy(CPointer);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfTexture_create(uint width, uint height);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfTexture_createFromFile(string filename, ref IntRect area);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfTexture_createFromMemory(byte[] data, UIntPtr size, ref IntRect area);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfTexture_createFromImage(IntPtr image, ref IntRect area);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfTexture_destroy(IntPtr texture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2u sfTexture_getSize(IntPtr texture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfTexture_copyToImage(IntPtr texture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfTexture_updateFromRenderWindow(IntPtr texture, IntPtr renderWindow, uint x, uint y);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfTexture_setSmooth(IntPtr texture, bool smooth);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern bool sfTexture_isSmooth(IntPtr texture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfTexture_bind(IntPtr texture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern uint sfTexture_getMaximumSize();
    }
}
