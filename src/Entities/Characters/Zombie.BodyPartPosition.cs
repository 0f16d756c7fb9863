/*
 * Finds where a zombie body part's sprite sits in world coordinates, and switches running only for
 * a zombie that has legs.
 */
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
        public Vector2f GetBodyPartPos(int bodypart)
        {
            AnimatedSprite Sprite = GetBodyPart(bodypart);
            // The sprite origin is negated before the sprite's full transform maps it into world
            // space.
            Vector2f NewOrigin = -Sprite.SpriteOrigin;
            return Sprite.FullTransform().TransformPoint(NewOrigin);
        }

        public void SetRunning(bool value)
        {
            // A legless zombie keeps its current running state, whatever value is passed.
            if (!HasLegs() || Running == value)
                return;
            Running = value;
        }
    }
}
