// Stand-in for SFML.Net's SFML.Graphics.Transformable, written from the game's callers (base of
// TALBETRA.Display.DisplayObject and of Sprite/Text/Shape). Position, origin, rotation and scale
// are kept here and combined into a Transform on the managed side.
using System;
using SFML.System;

namespace SFML.Graphics
{
    /// <summary>
    /// Unlike SFML.Net's Transformable, which derives from ObjectBase, this is a plain class with
    /// no native object and no Dispose. So the sprites, texts and shapes built on it cannot be
    /// disposed, and they release their CSFML objects only in their finalizers.
    /// </summary>
    public class Transformable
    {
        private Vector2f origin = new Vector2f(0, 0);
        private Vector2f position = new Vector2f(0, 0);
        private float rotation = 0;
        private Vector2f scale = new Vector2f(1, 1);
        private Transform transform;
        private Transform inverseTransform;
        private bool transformNeedUpdate = true;
        private bool inverseNeedUpdate = true;

        public Vector2f Position
        {
            get { return position; }
            set { position = value; transformNeedUpdate = true; inverseNeedUpdate = true; }
        }

        /// <summary>Rotation in degrees, kept in 0..360 like SFML.</summary>
        public float Rotation
        {
            get { return rotation; }
            set
            {
                rotation = value % 360;
                if (rotation < 0)
                    rotation += 360;
                transformNeedUpdate = true;
                inverseNeedUpdate = true;
            }
        }

        public Vector2f Scale
        {
            get { return scale; }
            set { scale = value; transformNeedUpdate = true; inverseNeedUpdate = true; }
        }

        public Vector2f Origin
        {
            get { return origin; }
            set { origin = value; transformNeedUpdate = true; inverseNeedUpdate = true; }
        }

        /// <summary>Translate(Position) * Rotate(Rotation) * Scale(Scale) * Translate(-Origin).</summary>
        public Transform Transform
        {
            get
            {
                if (transformNeedUpdate)
                {
                    transformNeedUpdate = false;

                    float angle = -rotation * 3.141592654f / 180f;
                    float cosine = (float)Math.Cos(angle);
                    float sine = (float)Math.Sin(angle);
                    float sxc = scale.X * cosine;
                    float syc = scale.Y * cosine;
                    float sxs = scale.X * sine;
                    float sys = scale.Y * sine;
                    float tx = -origin.X * sxc - origin.Y * sys + position.X;
                    float ty = origin.X * sxs - origin.Y * syc + position.Y;

                    transform = new Transform(sxc, sys, tx,
                                              -sxs, syc, ty,
                                              0f, 0f, 1f);
                }

                return transform;
            }
        }

        public Transform InverseTransform
        {
            get
            {
                if (inverseNeedUpdate)
                {
                    inverseTransform = Transform.GetInverse();
                    inverseNeedUpdate = false;
                }

                return inverseTransform;
            }
        }
    }
}
