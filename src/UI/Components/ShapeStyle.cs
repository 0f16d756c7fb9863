/*
 * Holds text, background and outline colours plus outline thickness, defaulting to black text on
 * white with a 2 pixel black outline.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using SFML.Window;

namespace TALBETRA.UI.Components
{
    class ShapeStyle
    {
        public Color TextColour = Color.Black;
        public Color BackColour = Color.White;
        public Color BackOutlineColour = Color.Black;
        public float BackOutlineThickness = 2;
        public ShapeStyle() { }
    }
}
