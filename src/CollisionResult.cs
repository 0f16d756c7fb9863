/*
 * Plain data record for a collision test: an intersection flag and two vectors.
 */
using SFML.System;

namespace TALBETRA
{
    internal class CollisionResult
    {
        public bool Intersection = false;
        public Vector2f MTV; // minimum translation vector
        public Vector2f Normal;
    }
}
