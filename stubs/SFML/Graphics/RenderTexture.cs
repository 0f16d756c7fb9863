// Stand-in for SFML.Net's SFML.Graphics.RenderTexture, written from the game's callers; hands on to
// CSFML 2.5's sfRenderTexture (csfml-graphics) through P/Invoke.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Draws off-screen into a CSFML sfRenderTexture. The constructor wraps the native default view
    /// and texture once. A Drawable is drawn by calling back into it with the given states, and
    /// vertices are pinned and passed with the marshalled states. Display must run before Texture
    /// holds the finished frame. Unlike SFML.Net, there is no choice of depth buffer, and members
    /// such as Smooth, GenerateMipmap and SetActive are not here.
    /// </summary>
    public class RenderTexture : ObjectBase, RenderTarget, INativeTarget
    {
        private readonly View defaultView;
        private readonly Texture texture;

        public RenderTexture(uint width, uint height) : base(sfRenderTexture_create(width, height, false))
        {
            if (CPointer == IntPtr.Zero)
                throw new LoadingFailedException("render texture");
            defaultView = new View(sfRenderTexture_getDefaultView(CPointer));
            texture = new Texture(sfRenderTexture_getTexture(CPointer));
        }

        public Vector2u Size
        {
            get { return sfRenderTexture_getSize(CPointer); }
        }

        /// <summary>The texture drawn into; it belongs to the render texture.</summary>
        public Texture Texture
        {
            get { return texture; }
        }

        /// <summary>Finishes drawing; the result is then in Texture.</summary>
        public void Display()
        {
            sfRenderTexture_display(CPointer);
        }

        public View DefaultView
        {
            get { return new View(defaultView); }
        }

        /// <summary>The view in use; it wraps the render texture's own view, so copy it before keeping it.</summary>
        public View GetView()
        {
            return new View(sfRenderTexture_getView(CPointer));
        }

        public void SetView(View view)
        {
            sfRenderTexture_setView(CPointer, view.CPointer);
        }

        public Vector2f MapPixelToCoords(Vector2i point, View view)
        {
            return sfRenderTexture_mapPixelToCoords(CPointer, point, view != null ? view.CPointer : IntPtr.Zero);
        }

        public void Clear()
        {
            Clear(Color.Black);
        }

        public void Clear(Color color)
        {
            sfRenderTexture_clear(CPointer, color);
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
                sfRenderTexture_drawPrimitives(CPointer, new IntPtr(v), (UIntPtr)vertices.Length, type, ref data);
        }

        void INativeTarget.DrawSprite(IntPtr sprite, ref RenderStates.MarshalData states)
        {
            sfRenderTexture_drawSprite(CPointer, sprite, ref states);
        }

        void INativeTarget.DrawText(IntPtr text, ref RenderStates.MarshalData states)
        {
            sfRenderTexture_drawText(CPointer, text, ref states);
        }

        void INativeTarget.DrawShape(IntPtr shape, ref RenderStates.MarshalData states)
        {
            sfRenderTexture_drawShape(CPointer, shape, ref states);
        }

        protected override void Destroy(bool disposing)
        {
            // SFML.Net also disposes its default-view and texture wrappers here when disposing;
            // this stub only destroys the native render texture.
            sfRenderTexture_destroy(CPointer);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfRenderTexture_create(uint width, uint height, bool depthBuffer);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderTexture_destroy(IntPtr renderTexture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2u sfRenderTexture_getSize(IntPtr renderTexture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderTexture_display(IntPtr renderTexture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderTexture_clear(IntPtr renderTexture, Color color);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderTexture_setView(IntPtr renderTexture, IntPtr view);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfRenderTexture_getView(IntPtr renderTexture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfRenderTexture_getDefaultView(IntPtr renderTexture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2f sfRenderTexture_mapPixelToCoords(IntPtr renderTexture, Vector2i point, IntPtr view);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfRenderTexture_getTexture(IntPtr renderTexture);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderTexture_drawSprite(IntPtr renderTexture, IntPtr sprite, ref RenderStates.MarshalData states);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderTexture_drawText(IntPtr renderTexture, IntPtr text, ref RenderStates.MarshalData states);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderTexture_drawShape(IntPtr renderTexture, IntPtr shape, ref RenderStates.MarshalData states);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfRenderTexture_drawPrimitives(IntPtr renderTexture, IntPtr vertices, UIntPtr vertexCount, PrimitiveType type, ref RenderStates.MarshalData states);
    }
}
