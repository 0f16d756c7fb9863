/*
 * Computes a shape's center and normals once, in the constructor, through Collision helpers called
 * with a zero vector; later changes to the shape are not picked up.
 */
using SFML.Graphics;
using SFML.System;
using System.Collections.Generic;

namespace TALBETRA
{
    internal class CollisionShapeInfo
    {
        public Vector2f Center;
        public List<Vector2f> Normals;
        public Shape Shape;

        public CollisionShapeInfo(Shape shape)
        {
            Shape = shape;
            Center = Collision.GetShapeCenter(shape, new Vector2f());
            Normals = Collision.GetShapeNormals(shape, new Vector2f());
        }
    }
}
