/*
 * Draws a path as straight segments between successive points passed to AddTrail. Each segment is
 * a plain rectangle, an outlined group of three rectangles, or a texture sprite. Segments are
 * tracked in Pieces only when FadeSpeed is non-zero. Each Update lowers their alpha by FadeSpeed
 * per second and drops them once transparent. When Finished is set and no pieces remain, the trail
 * removes itself from its parent, which through OnRemoved deinitializes it.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Effects
{
    class Trail : Entity
    {
        public float Thickness = 2;
        public Color LineColor = Color.White;
        public Color OutlineColor = Color.White;
        public int OutlineThickness = 0;
        public float FadeSpeed = 255;
        protected Texture Texture = null;

        protected Vector2f TextureScalar;

        public bool Finished = false;
        /// <summary>
        /// (-1, -1) marks that there is no previous point. Any real point with X equal to -1 is
        /// treated the same way.
        /// </summary>
        public Vector2f PreviousPos = new Vector2f(-1, -1);

        /// <summary>
        /// Pieces holds mixed types: RectangleShape, a tuple of group and parts, or Sprite. Update
        /// tells them apart with type checks.
        /// </summary>
        List<object> Pieces = new List<object>();

        public Trail(Game game):base(game, null, true)
        {
        }

        public override void OnRemoved()
        {
            Deinit();
        }

        /// <summary>
        /// Only thickness, line colour, fade speed and texture are copied. Outline settings are
        /// left at their defaults.
        /// </summary>
        public virtual object Clone()
        {
            Trail t = new Trail(Game)
            {
                Thickness = Thickness,
                LineColor = LineColor,
                FadeSpeed = FadeSpeed
            };
            t.SetTexture(Texture);
            return t;
        }

        public void SetTexture(Texture texture)
        {
            if (texture == null)
            {
                return;
            }
            Texture = texture;
            Texture.Smooth = true;
            // The reciprocal size turns a pixel length into a scale. For example, a 32-pixel
            // texture and a 100-pixel segment give an X scale of 3.125.
            TextureScalar = new Vector2f(1.0f / Texture.Size.X, 1.0f / Texture.Size.Y);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // With FadeSpeed 0, nothing fades and AddTrail never tracks pieces, so segments stay
            // until the whole trail is removed.
            if(FadeSpeed == 0)
            {
                return;
            }
            for(int i = 0; i < Pieces.Count; i++)
            {
                // With the default 255 and dt 0.016, each piece loses about 4 alpha per frame, so
                // a fully opaque piece fades in about one second.
                float f = FadeSpeed * dt;
                if (Pieces[i] is RectangleShape)
                {
                    RectangleShape rect = (RectangleShape)Pieces[i];
                    if (rect.FillColor.A <= f)
                    {
                        RemoveChild(rect);
                        Pieces.Remove(rect);
                        // The index steps back after a removal so the next piece, which has
                        // shifted into this slot, is not skipped.
                        i--;
                    }
                    else
                    {
                        rect.FillColor = new Color(rect.FillColor.R, rect.FillColor.G, rect.FillColor.B, (byte)Math.Floor(rect.FillColor.A - f));
                    }
                }
                else if (Pieces[i] is Tuple<DisplayObject, RectangleShape[]>)
                {
                    Tuple<DisplayObject, RectangleShape[]> piece = (Tuple<DisplayObject, RectangleShape[]>)Pieces[i];
                    // The group is removed only when all three of its rectangles have faded.
                    bool faded = true;
                    foreach (RectangleShape part in piece.Item2)
                    {
                        faded &= part.FillColor.A <= f;
                        // Alpha is clamped at zero because parts in the same group can reach zero
                        // on different frames.
                        part.FillColor = new Color(part.FillColor.R, part.FillColor.G, part.FillColor.B, (byte)Math.Max(0.0, Math.Floor(part.FillColor.A - f)));
                    }
                    if (faded)
                    {
                        RemoveChild(piece.Item1);
                        Pieces.Remove(piece);
                        i--;
                    }
                }
                else
                {
                    // Any other piece is assumed to be a Sprite.
                    Sprite sprite = (Sprite)Pieces[i];
                    if (sprite.Color.A <= f)
                    {
                        RemoveChild(sprite);
                        Pieces.Remove(sprite);
                        i--;
                    }
                    else
                    {
                        sprite.Color = new Color(sprite.Color.R, sprite.Color.G, sprite.Color.B, (byte)Math.Floor(sprite.Color.A - f));
                    }
                }
            }
            if(Finished && Pieces.Count == 0 && Parent != null)
            {
                Parent.RemoveChild(this);
            }
        }

        public virtual void AddTrail(Vector2f pos)
        {
            // The first call only records the start point, and each later call draws from the
            // previous point to the new one.
            if(PreviousPos.X == -1)
            {
                PreviousPos = pos;
                return;
            }

            if (Texture == null)
            {
                if(OutlineThickness != 0)
                {
                    DisplayObject dispObj = new DisplayObject();
                    RectangleShape rect = new RectangleShape(new Vector2f(Utils.Distance(PreviousPos, pos), Thickness));
                    rect.FillColor = LineColor;
                    dispObj.AddChild(rect);

                    RectangleShape t = new RectangleShape(new Vector2f(rect.Size.X, OutlineThickness));
                    t.FillColor = OutlineColor;
                    // The outline strips sit just above and just below the main bar, inside the
                    // group's coordinates.
                    t.Position = new Vector2f(0, -OutlineThickness);
                    dispObj.AddChild(t);

                    RectangleShape b = new RectangleShape(new Vector2f(rect.Size.X, OutlineThickness));
                    b.FillColor = OutlineColor;
                    b.Position = new Vector2f(0, Thickness);
                    dispObj.AddChild(b);

                    // Centring the origin on the bar's thickness keeps the line centred on the
                    // path. The outline strips extend beyond it on both sides.
                    dispObj.Origin = new Vector2f(0, Thickness/2);
                    dispObj.Position = PreviousPos;
                    dispObj.Rotation = (float)Utils.GetAngle(PreviousPos, pos, true);
                    AddChild(dispObj);
                    if(FadeSpeed != 0)
                    {
                        Pieces.Add(new Tuple<DisplayObject, RectangleShape[]>(dispObj, new RectangleShape[] { rect, t, b }));
                    }
                }
                else
                {
                    RectangleShape rect = new RectangleShape(new Vector2f(Utils.Distance(PreviousPos, pos), Thickness));
                    rect.Origin = new Vector2f(0, Thickness/2);
                    rect.Position = PreviousPos;
                    rect.Rotation = (float)Utils.GetAngle(PreviousPos, pos, true);
                    rect.FillColor = LineColor;
                    AddChild(rect);
                    if (FadeSpeed != 0)
                    {
                        Pieces.Add(rect);
                    }
                }
            }
            else
            {
                Sprite sprite = new Sprite(Texture);
                sprite.Position = PreviousPos;
                // X is scaled to the segment length and Y to Thickness, in pixels.
                sprite.Scale = new Vector2f(TextureScalar.X * Utils.Distance(PreviousPos, pos), TextureScalar.Y * Thickness);
                sprite.Origin = new Vector2f(0, (float)Texture.Size.Y/2);
                sprite.Rotation = (float)Utils.GetAngle(PreviousPos, pos, true);
                sprite.Color = LineColor;
                AddChild(sprite);
                if (FadeSpeed != 0)
                {
                    Pieces.Add(sprite);
                }
            }
            PreviousPos = pos;
        }

        /// <summary>
        /// ShiftTrail moves the start point without drawing, so the next AddTrail starts a segment
        /// from here and leaves a gap.
        /// </summary>
        public void ShiftTrail(Vector2f pos)
        {
            PreviousPos = pos;
        }
    }
}
