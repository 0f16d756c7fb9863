// Stand-in for SFML.Net's SFML.Graphics.RenderWindow, written from the game's callers; hands on to
// CSFML 2.5's sfRenderWindow (csfml-graphics) through P/Invoke. The events come from
// SFML.Window.Window, which calls PollEvent below.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;
using SFML.Window;

namespace SFML.Graphics
{
    /// <summary>
    /// Puts a CSFML sfRenderWindow on screen and draws into it the same way as the render texture:
    /// Drawables call back with their states, and vertex arrays are pinned and sent with marshalled
    /// states. Events reach the base Window through the PollEvent override. Unlike SFML.Net's
    /// RenderWindow, it also records the creating thread in a static field and does extra work
    /// after every Display. Many SFML.Net members are not here, such as SetTitle, SetIcon,
    /// SetFramerateLimit and Capture.
    /// </summary>
    public class RenderWindow : SFML.Window.Window, RenderTarget, INativeTarget
    {
        private View defaultView;

        public RenderWindow(VideoMode mode, string title, Styles style, ContextSettings settings)
            : base(sfRenderWindow_createUnicode(mode, StringHelper.ToUtf32(title), style, ref settings))
        {
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("render window");
            defaultView = new View(sfRenderWindow_getDefaultView(CPointer));
            // Not part of SFML.Net. The field is static and set by every constructor, so with two
            // windows made on different threads, it holds the thread of the one created last.
            OwnerThreadId = global::System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>The thread whose GL context is the window's (Texture.Bind keeps one for the others).</summary>
        internal static int OwnerThreadId;

        public bool IsOpen
        {
            get { return sfRenderWindow_isOpen(CPointer); }
        }

        public void Close()
        {
            sfRenderWindow_close(CPointer);
        }

        public void Display()
        {
            sfRenderWindow_display(CPointer);
            // SFML.Net's Display only presents the frame; this stub also calls
            // ObjectBase.DestroyFinalized after it, once per displayed frame.
            ObjectBase.DestroyFinalized();
        }

        public Vector2u Size
        {
            get { return sfRenderWindow_getSize(CPointer); }
            set { sfRenderWindow_setSize(CPointer, value); }
        }

        public Vector2i Position
        {
            get { return sfRenderWindow_getPosition(CPointer); }
            set { sfRenderWindow_setPosition(CPointer, value); }
        }

        /// <summary>The settings the context was really created with.</summary>
        public ContextSettings Settings
        {
            get { return sfRenderWindow_getSettings(CPointer); }
        }

        public void SetVerticalSyncEnabled(bool enable)
        {
            sfRenderWindow_setVerticalSyncEnabled(CPointer, enable);
        }

        public void SetMouseCursorVisible(bool visible)
        {
            sfRenderWindow_setMouseCursorVisible(CPointer, visible);
        }

        protected override bool PollEvent(out Event eventToFill)
        {
            return sfRenderWindow_pollEvent(CPointer, out eventToFill);
        }

        // RenderTarget

        public View DefaultView
        {
            get { return new View(defaultView); }
        }

        /// <summary>The view in use; it wraps the window's own view, so copy it before keeping it.</summary>
        public View GetView()
        {
            return new View(sfRenderWindow_getView(CPointer));
        }

        public void SetView(View view)
        {
            sfRenderWindow_setView(CPointer, view.CPointer);
        }

        public Vector2f MapPixelToCoords(Vector2i point, View view)
        {
            return sfRenderWindow_mapPixelToCoords(CPointer, point, view != null ? view.CPointer : IntPtr.Zero);
        }

        public void Clear()
        {
            Clear(Color.Black);
        }

        public void Clear(Color color)
        {
            sfRenderWindow_clear(CPointer, color);
        }

        public void Draw(Drawable drawable)
        {
            Draw(drawable, RenderStates.Default);
        }

        public void Draw(Drawable drawable, RenderStates states)
        {
            drawable.Draw(this, states);
        }

        public unsafe void Draw(Vertex[] vertices, PrimitiveType type, RenderStates states)
        {
            RenderStates.MarshalData data = states.Marshal();
            fixed (Vertex* v = vertices)
                sfRenderWindow_drawPrimitives(CPointer, new IntPtr(v), (UIntPtr)vertices.Length, type, ref data);
        }

        void INativeTarget.DrawSprite(IntPtr sprite, ref RenderStates.MarshalData states)
        {
            sfRenderWindow_drawSprite(CPointer, sprite, ref states);
        }

        void INativeTarget.DrawText(IntPtr text, ref RenderStates.MarshalData states)
        {
            sfRenderWindow_drawText(CPointer, text, ref states);
        }

        void INativeTarget.DrawShape(IntPtr shape, ref RenderStates.MarshalData states)
        {
            sfRenderWindow_drawShape(CPointer, shape, ref states);
        }

        protected override void Destroy(bool disposing)
        {
            // SFML.Net also disposes the default-view wrapper here when disposing; this stub only
            // destroys the native window.
            sfRenderWindow_destroy(CPointer);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfRenderWindow_createUnicode(VideoMode mode, uint[] title, Styles style, ref ContextSettings settings);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_destroy(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_close(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern bool sfRenderWindow_isOpen(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern ContextSettings sfRenderWindow_getSettings(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern bool sfRenderWindow_pollEvent(IntPtr window, out Event e);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2i sfRenderWindow_getPosition(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_setPosition(IntPtr window, Vector2i position);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2u sfRenderWindow_getSize(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_setSize(IntPtr window, Vector2u size);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_setVerticalSyncEnabled(IntPtr window, bool enabled);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_setMouseCursorVisible(IntPtr window, bool show);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_display(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_clear(IntPtr window, Color color);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_setView(IntPtr window, IntPtr view);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfRenderWindow_getView(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfRenderWindow_getDefaultView(IntPtr window);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2f sfRenderWindow_mapPixelToCoords(IntPtr window, Vector2i point, IntPtr view);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_drawSprite(IntPtr window, IntPtr sprite, ref RenderStates.MarshalData states);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_drawText(IntPtr window, IntPtr text, ref RenderStates.MarshalData states);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_drawShape(IntPtr window, IntPtr shape, ref RenderStates.MarshalData states);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderWindow_drawPrimitives(IntPtr window, IntPtr vertices, UIntPtr vertexCount, PrimitiveType type, ref RenderStates.MarshalData states);
    }
}
