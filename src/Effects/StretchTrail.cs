/*
 * A trail made of one sprite that is anchored at the first point, then rotated toward and
 * stretched to reach each later point. The empty Update means it never fades and never removes
 * itself.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Effects
{
    class StretchTrail : Trail
    {
        Sprite Sprite;

        public StretchTrail(Game Game):base(Game)
        {

        }

        public override object Clone()
        {
            StretchTrail t = new StretchTrail(Game)
            {
                Thickness = Thickness,
                LineColor = LineColor,
                FadeSpeed = FadeSpeed
            };
            // The copy shares the same texture object.
            t.SetTexture(Texture);
            return t;
        }

        public override void Update(float dt)
        {
        }

        public override void AddTrail(Vector2f pos)
        {
            if(Sprite == null)
            {
                // SetTexture turns smoothing on, and this turns it off again for the shared
                // texture.
                Texture.Smooth = false;
                Sprite = new Sprite(Texture);
                // An origin Y of 18 vertically centres a texture 36 pixels tall on the path.
                Sprite.Origin = new Vector2f(0, 18);
                Sprite.Color = LineColor;
                AddChild(Sprite);
                Sprite.Position = pos;
            }
            Sprite.Rotation = (float)Utils.GetAngle(Sprite.Position, pos, true);
            // The X scale equals the distance, so a texture 1 pixel wide spans exactly from the
            // anchor to the new point.
            Sprite.Scale = new Vector2f(Utils.Distance(Sprite.Position, pos), 1);
        }
    }
}
