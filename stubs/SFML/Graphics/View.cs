// Stand-in for SFML.Net's SFML.Graphics.View, written from the game's callers; hands on to
// CSFML 2.5's sfView (csfml-graphics) through P/Invoke. A view returned by a render target wraps the
// target's own sfView and is never destroyed here.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Offers only Center and Size with two public constructors; SFML.Net's View also has a default
    /// and a center-and-size constructor, Rotation, Viewport, Reset, Move, Rotate and Zoom.
    /// </summary>
    public class View : ObjectBase
    {
        private readonly bool external;

        public View(FloatRect viewRect) : base(sfView_createFromRect(viewRect))
        {
        }

        public View(View copy) : base(sfView_copy(copy.CPointer))
        {
        }

        internal View(IntPtr cPointer) : base(cPointer)
        {
            external = true;
        }

        public Vector2f Center
        {
            get { return sfView_getCenter(CPointer); }
            set { sfView_setCenter(CPointer, value); }
        }

        public Vector2f Size
        {
            get { return sfView_getSize(CPointer); }
            set { sfView_setSize(CPointer, value); }
        }

        protected override void Destroy(bool disposing)
        {
            if (!external)
                sfView_destroy(CPointer);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfView_createFromRect(FloatRect rectangle);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfView_copy(IntPtr view);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfView_destroy(IntPtr view);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfView_setCenter(IntPtr view, Vector2f center);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2f sfView_getCenter(IntPtr view);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfView_setSize(IntPtr view, Vector2f size);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2f sfView_getSize(IntPtr view);

    }
}
