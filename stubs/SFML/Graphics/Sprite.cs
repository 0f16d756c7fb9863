// Stand-in for SFML.Net's SFML.Graphics.Sprite, written from the game's callers; hands on to
// CSFML 2.5's sfSprite (csfml-graphics) through P/Invoke. Position/rotation/scale/origin live in the
// managed Transformable and reach CSFML through the RenderStates transform. Draw is public so that
// DisplayObject can draw sprites through dynamic.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Unlike SFML.Net's Sprite, this one has no constructor that takes a texture rect or copies
    /// another sprite. A rect other than the one CSFML picks when Texture is first set has to be
    /// given through TextureRect afterwards.
    /// </summary>
    public class Sprite : Transformable, Drawable
    {
        private IntPtr cPointer;
        private Texture texture;

        public Sprite()
        {
            cPointer = sfSprite_create();
        }

        public Sprite(Texture texture) : this()
        {
            Texture = texture;
        }

        ~Sprite()
        {
            if (cPointer != IntPtr.Zero)
                sfSprite_destroy(cPointer);
        }

        public Color Color
        {
            get { return sfSprite_getColor(cPointer); }
            set { sfSprite_setColor(cPointer, value); }
        }

        /// <summary>Setting a texture on a sprite with no texture rect yet makes the rect the whole texture.</summary>
        public Texture Texture
        {
            get { return texture; }
            set
            {
                texture = value;
                sfSprite_setTexture(cPointer, value != null ? value.CPointer : IntPtr.Zero, false);
            }
        }

        public IntRect TextureRect
        {
            get { return sfSprite_getTextureRect(cPointer); }
            set { sfSprite_setTextureRect(cPointer, value); }
        }

        public FloatRect GetLocalBounds()
        {
            return sfSprite_getLocalBounds(cPointer);
        }

        public FloatRect GetGlobalBounds()
        {
            return Transform.TransformRect(GetLocalBounds());
        }

        public void Draw(RenderTarget target, RenderStates states)
        {
            states.Transform *= Transform;
            RenderStates.MarshalData data = states.Marshal();
            ((INativeTarget)target).DrawSprite(cPointer, ref data);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfSprite_create();

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSprite_destroy(IntPtr sprite);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSprite_setColor(IntPtr sprite, Color color);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Color sfSprite_getColor(IntPtr sprite);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSprite_setTexture(IntPtr sprite, IntPtr texture, bool resetRect);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfSprite_setTextureRect(IntPtr sprite, IntRect rectangle);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntRect sfSprite_getTextureRect(IntPtr sprite);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern FloatRect sfSprite_getLocalBounds(IntPtr sprite);
    }
}
