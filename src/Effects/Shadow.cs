using TALBETRA.Display;
using TALBETRA;
using SFML.Graphics;
using SFML.System;
using Lidgren.Network;

namespace TALBETRA.Effects
{
    /// <summary>
    /// A black ellipse drawn as a unit-diameter circle stretched by its scale, so the scale values
    /// are the ellipse width and height in pixels. Owners call Update each frame to set the size
    /// and, optionally, the position.
    /// </summary>
    class Shadow : DisplayObject
    {
        CircleShape Shape;
        public byte Alpha
        {
            get { return Shape.FillColor.A; }
            set { Shape.FillColor = new Color(0, 0, 0, value); }
        }
        public bool RemoveNextTick = false;

        public Shadow():base()
        {
            // A radius of 0.5 gives a diameter of 1, and the origin is set to the centre so the
            // scaling grows around the given position.
            Shape = new CircleShape(0.5f);
            Shape.Origin = new Vector2f(Shape.Radius, Shape.Radius);
            Shape.FillColor = new Color(0, 0, 0, 60);
            AddChild(Shape);
            Shape.Scale = new Vector2f(1, 6);
        }

        public void Update(Vector2f pos, float width, float height = 6)
        {
            Shape.Position = pos;
            // For example, width 40 with the default height 6 gives an ellipse 40 by 6 pixels.
            Shape.Scale = new Vector2f(width, height);
        }
        public void Update(float width, float height = 6)
        {
            Shape.Scale = new Vector2f(width, height);
        }
    }
}
