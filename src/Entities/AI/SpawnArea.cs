using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// A place enemies come out of (a doorway, an upper floor, a level exit). An enemy appears at
    /// a random point of Area and walks on before it joins the fight: to a random point of Target,
    /// pushed off with Velocity, or, for an exit, from Area moved by Offset to there plus
    /// WalkOffset.
    /// </summary>
    class SpawnArea
    {
        public FloatRect Area;
        public bool HasTarget = false;
        public FloatRect Target;
        public Vector2f Velocity;
        public Vector2f Offset;
        public Vector2f WalkOffset;

        public SpawnArea(FloatRect area, FloatRect target, Vector2f velocity)
        {
            Area = area;
            Target = target;
            HasTarget = true;
            Velocity = velocity;
        }

        public SpawnArea(FloatRect area, Vector2f offset, Vector2f walkOffset)
        {
            Area = area;
            Offset = offset;
            WalkOffset = walkOffset;
        }
    }
}
