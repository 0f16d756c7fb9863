// Stand-in for SFML.Net's SFML.Graphics.Text, written from the game's callers; hands on to
// CSFML 2.5's sfText (csfml-graphics) through P/Invoke. Position/rotation/scale/origin live in the
// managed Transformable; Draw is public so that DisplayObject can draw texts through dynamic.
using System;
using System.Runtime.InteropServices;
using System.Security;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Unlike SFML.Net's Text, this one has no constructor taking just a string and a font, and no
    /// copy constructor. A text made with the default constructor has an empty string, no font and
    /// CSFML's own character size until those properties are set.
    /// </summary>
    public class Text : Transformable, Drawable
    {
        private IntPtr cPointer;
        private Font font;
        private string displayedString = "";

        public Text()
        {
            cPointer = sfText_create();
        }

        public Text(string str, Font font, uint characterSize) : this()
        {
            DisplayedString = str;
            Font = font;
            CharacterSize = characterSize;
        }

        ~Text()
        {
            if (cPointer != IntPtr.Zero)
                sfText_destroy(cPointer);
        }

        public string DisplayedString
        {
            get { return displayedString; }
            set
            {
                displayedString = value ?? "";
                sfText_setUnicodeString(cPointer, StringHelper.ToUtf32(displayedString));
            }
        }

        public Font Font
        {
            get { return font; }
            set
            {
                font = value;
                // CSFML takes no null font (it warns); a text without one draws nothing either way
                if (value != null)
                    sfText_setFont(cPointer, value.CPointer);
            }
        }

        public uint CharacterSize
        {
            get { return sfText_getCharacterSize(cPointer); }
            set { sfText_setCharacterSize(cPointer, value); }
        }

        public Color FillColor
        {
            get { return sfText_getFillColor(cPointer); }
            set { sfText_setFillColor(cPointer, value); }
        }

        public Color OutlineColor
        {
            get { return sfText_getOutlineColor(cPointer); }
            set { sfText_setOutlineColor(cPointer, value); }
        }

        public float OutlineThickness
        {
            get { return sfText_getOutlineThickness(cPointer); }
            set { sfText_setOutlineThickness(cPointer, value); }
        }

        /// <summary>Position of the index-th character, with this text's transform applied.</summary>
        public Vector2f FindCharacterPos(uint index)
        {
            return Transform.TransformPoint(sfText_findCharacterPos(cPointer, (UIntPtr)index));
        }

        public FloatRect GetLocalBounds()
        {
            return sfText_getLocalBounds(cPointer);
        }

        public FloatRect GetGlobalBounds()
        {
            return Transform.TransformRect(GetLocalBounds());
        }

        public void Draw(RenderTarget target, RenderStates states)
        {
            states.Transform *= Transform;
            RenderStates.MarshalData data = states.Marshal();
            ((INativeTarget)target).DrawText(cPointer, ref data);
        }

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern IntPtr sfText_create();

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfText_destroy(IntPtr text);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfText_setUnicodeString(IntPtr text, uint[] str);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfText_setFont(IntPtr text, IntPtr font);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfText_setCharacterSize(IntPtr text, uint size);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern uint sfText_getCharacterSize(IntPtr text);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfText_setFillColor(IntPtr text, Color color);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Color sfText_getFillColor(IntPtr text);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfText_setOutlineColor(IntPtr text, Color color);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Color sfText_getOutlineColor(IntPtr text);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern void sfText_setOutlineThickness(IntPtr text, float thickness);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern float sfText_getOutlineThickness(IntPtr text);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern Vector2f sfText_findCharacterPos(IntPtr text, UIntPtr index);

        [DllImport("csfml-graphics", CallingConvention = CallingConvention.Cdecl), SuppressUnmanagedCodeSecurity]
        static extern FloatRect sfText_getLocalBounds(IntPtr text);
    }
}
