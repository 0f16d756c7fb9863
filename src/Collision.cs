using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA
{
    /// <summary>
    /// Static helpers with no state. CheckCollisions changes entity positions and velocities in
    /// place, and everything else is a pure test.
    /// </summary>
    class Collision
    {
        public static void CheckCollisions(Game Game, List<CollisionEntity> collisionList, float dt)
        {
            for (int e1 = 0; e1 < collisionList.Count; e1++)
            {
                if (collisionList[e1] == null)
                    continue;

                CollisionEntity entity1 = collisionList[e1];
                if (entity1.IgnoreEntityCollision == true || entity1.Collision_Base == null)
                    continue;

                SFML.System.Vector2f v1 = entity1.GetActualVelocity(dt); // Used later

                // Starting at e1 + 1 visits each unordered pair once, so HitEntity fires once per
                // side per pair. Null entries and entities without a Collision_Base are skipped,
                // not removed.
                for (int e2 = e1 + 1; e2 < collisionList.Count; e2++)
                {
                    if (collisionList[e2] == null)
                        continue;

                    CollisionEntity entity2 = collisionList[e2];
                    if (entity2.IgnoreEntityCollision == true || entity1 == entity2 || entity2.Collision_Base == null)
                        continue;
                    else if ((entity1.Floating != entity2.Floating) || (entity1.Moveable == false && entity2.Moveable == false))
                        continue; // Only consider collisions between entities that are both floating or both grounded, and only if at least one of them is moveable

                    SFML.System.Vector2f v2 = entity2.GetActualVelocity(dt); // Used later

                    // Ignore collisions where the entities are already moving away from each other
                    if (((entity1.X < entity2.X && entity1.Velocity.X < 0 && entity2.Velocity.X > 0) ||
                        (entity1.X > entity2.X && entity1.Velocity.X > 0 && entity2.Velocity.X < 0)) &&
                        ((entity1.Y < entity2.Y && entity1.Velocity.Y < 0 && entity2.Velocity.Y > 0) ||
                        (entity1.Y > entity2.Y && entity1.Velocity.Y > 0 && entity2.Velocity.Y < 0)))
                        continue;

                    // Collision_Base Broadphase Test (AABB)
                    if (entity1.Collision_Base is SFML.Graphics.RectangleShape && entity2.Collision_Base is SFML.Graphics.RectangleShape)
                        if (Math.Abs(entity1.Position.X - entity2.Position.X) > entity1.Collision_Base.Size.X - entity1.Collision_Base.Origin.X + entity2.Collision_Base.Size.X - entity2.Collision_Base.Origin.X + Math.Abs(v1.X) + Math.Abs(v2.X) &&
                            Math.Abs(entity1.Position.Y - entity2.Position.Y) > entity1.Collision_Base.Size.Y - entity1.Collision_Base.Origin.Y + entity2.Collision_Base.Size.Y - entity2.Collision_Base.Origin.Y + Math.Abs(v1.Y) + Math.Abs(v2.Y))
                            continue; // AABB test failed

                    // Both shapes are tested where they will be after this step's movement
                    // (position plus the velocity from GetActualVelocity), so a hit is caught
                    // before the entities actually overlap. The MTV returned points from entity2
                    // towards entity1, which is why entity1 adds it and entity2 subtracts it
                    // below.
                    CollisionResult res = SATShapeCollision(entity1.Collision_Base, entity2.Collision_Base, entity1.Position + v1, entity2.Position + v2);

                    if (res.Intersection)
                    {
                        entity1.HitEntity(entity2);
                        entity2.HitEntity(entity1);
                        if (res.MTV.X != 0)
                        {
                            // Velocity is zeroed only when an entity is heading towards the other
                            // one. Sliding away, or moving along the other axis, is kept.
                            if (entity1.Moveable && ((entity1.Velocity.X > 0 && entity2.X > entity1.X) || (entity1.Velocity.X < 0 && entity2.X < entity1.X)))
                                entity1.Velocity.X = 0;
                            if (entity2.Moveable && ((entity2.Velocity.X > 0 && entity1.X > entity2.X) || (entity2.Velocity.X < 0 && entity1.X < entity2.X)))
                                entity2.Velocity.X = 0;

                            // Only one entity is moved per axis. If entity1 has no horizontal
                            // step, the still-moveable entity2 is pushed out. Otherwise entity1
                            // takes its own step plus the MTV, so its position is placed directly
                            // instead of relying on a later velocity update.
                            if (entity2.Moveable && v1.X == 0)
                                entity2.X -= res.MTV.X; // If entity1 isnt moving, entity2 gets the MTV
                            else if (entity1.Moveable) // Been the one that moved, the MTV value is included
                                entity1.X += v1.X + res.MTV.X;
                        }
                        if (res.MTV.Y != 0)
                        {
                            if (entity1.Moveable && ((entity1.Velocity.Y > 0 && entity2.Y > entity1.Y) || (entity1.Velocity.Y < 0 && entity2.Y < entity1.Y)))
                                entity1.Velocity.Y = 0;
                            if (entity2.Moveable && ((entity2.Velocity.Y > 0 && entity1.Y > entity2.Y) || (entity2.Velocity.Y < 0 && entity1.Y < entity2.Y)))
                                entity2.Velocity.Y = 0;

                            if (entity2.Moveable && v1.Y == 0)
                                entity2.Y -= res.MTV.Y; // If entity1 isnt moving, entity2 gets the MTV
                            else if (entity1.Moveable) // Been the one that moved, the MTV value is included
                                entity1.Y += v1.Y + res.MTV.Y;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if two polygons intersect
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="aOffset"></param>
        /// <param name="bOffset"></param>
        /// <returns></returns>
        public static bool IsPolygonsIntersecting(SFML.Graphics.Shape a, SFML.Graphics.Shape b, SFML.System.Vector2f aOffset = default(SFML.System.Vector2f), SFML.System.Vector2f bOffset = default(SFML.System.Vector2f))
        {
            if (a == null || b == null)
                return false;
            
            // Every edge of both shapes is tried as an axis, and both whole shapes are projected
            // onto each one. Points go through each shape's Transform plus its offset. The normals
            // are not normalised, which is fine here because only the order of values on one axis
            // is compared.
            SFML.Graphics.Shape[] Shape = new SFML.Graphics.Shape[] { a, b };
            SFML.System.Vector2f[] Offset = new SFML.System.Vector2f[] { aOffset, bOffset };

            for (int ShapeNum = 0; ShapeNum < Shape.Length; ShapeNum++)
            {
                SFML.Graphics.Shape shape = Shape[ShapeNum];
                SFML.System.Vector2f offset = Offset[ShapeNum];

                // Loop through the points of the polygon
                for (uint i = 0; i < shape.GetPointCount(); i++)
                {
                    // Get the normal of the current edge
                    uint j = (i + 1) % shape.GetPointCount();
                    SFML.System.Vector2f p1 = shape.GetPoint(i);
                    p1 = shape.Transform.TransformPoint(p1);
                    p1 += offset;
                    SFML.System.Vector2f p2 = shape.GetPoint(j);
                    p2 = shape.Transform.TransformPoint(p2);
                    p2 += offset;
                    SFML.System.Vector2f normal = new SFML.System.Vector2f(p2.Y - p1.Y, p1.X - p2.X);

                    // Project the vertices of both polygons onto the normal
                    double? min1 = null;
                    double? max1 = null;
                    for (uint k = 0; k < a.GetPointCount(); k++)
                    {
                        SFML.System.Vector2f p = a.GetPoint(k);
                        p = a.Transform.TransformPoint(p);
                        p += aOffset;
                        float projection = normal.X * p.X + normal.Y * p.Y;
                        if (min1 == null || projection < min1)
                            min1 = projection;
                        if (max1 == null || projection > max1)
                            max1 = projection;
                    }
                    double? min2 = null;
                    double? max2 = null;
                    for (uint k = 0; k < b.GetPointCount(); k++)
                    {
                        SFML.System.Vector2f p = b.GetPoint(k);
                        p = b.Transform.TransformPoint(p);
                        p += bOffset;
                        float projection = normal.X * p.X + normal.Y * p.Y;
                        if (min2 == null || projection < min2)
                            min2 = projection;
                        if (max2 == null || projection > max2)
                            max2 = projection;
                    }

                    // Check if the two polygons overlap
                    if (max1 < min2 || max2 < min1)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the closest collision point between a ray and a polygon, returning the intersection vector (as a vector) or null if there isnt one
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="polygonOffset"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="ignoreHorizontalLines"></param>
        /// <param name="ignoreVerticalLines"></param>
        /// <returns></returns>
        public static SFML.System.Vector2f? RaycastAgainstPolygon(SFML.Graphics.Shape polygon, SFML.System.Vector2f polygonOffset, SFML.System.Vector2f point1, SFML.System.Vector2f point2, bool ignoreHorizontalLines = false, bool ignoreVerticalLines = false)
        {
            if (polygon == null)
                return null;

            List<SFML.System.Vector2f> results = new List<SFML.System.Vector2f>();

            // Loop through every pair of points that form a line on the shape
            for (uint i = 0; i < polygon.GetPointCount(); i++)
            {
                SFML.System.Vector2f pt1 = polygon.GetPoint(i);
                pt1 = polygon.Transform.TransformPoint(pt1);
                pt1 += polygonOffset;

                SFML.System.Vector2f pt2 = polygon.GetPoint(i + 1 == polygon.GetPointCount() ? 0 : i + 1);
                pt2 = polygon.Transform.TransformPoint(pt2);
                pt2 += polygonOffset;

                // The filters drop axis-aligned edges before testing. This lets callers cast
                // against only the walls or only the floors of a shape.
                if ((ignoreHorizontalLines && Utils.IsHorizontal(pt1, pt2)) || (ignoreVerticalLines && Utils.IsVertical(pt1, pt2)))
                    continue;

                // Check if the ray intersects the current line
                object result = LineIntersectLine(pt1, pt2, point1, point2);
                // A null Vector2f? boxes to null, so only real hits pass this test.
                if (result is SFML.System.Vector2f)
                    results.Add((SFML.System.Vector2f)result);
            }

            if (results.Count == 1)
                return results[0];
            else if (results.Count > 0)
            {
                // Hits are sorted by distance from point1, the ray start, so the nearest edge hit
                // is returned.
                results.Sort((a, b) => Utils.Distance(point1, a).CompareTo(Utils.Distance(point1, b)));
                return results[0];
            }
            return null;
        }

        /// <summary>
        /// Checks if a points is located inside the given polygon
        /// 
        /// Using raycasting method
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool InPolygon(SFML.Graphics.Shape polygon, SFML.System.Vector2f point)
        {
            if (polygon == null)
                return false;
            bool result = false;

            uint polygonLength = polygon.GetPointCount();
            // j trails i by one, wrapping to the last vertex on the first pass. Each edge that
            // crosses the point's horizontal line, to its right, toggles result, so an odd number
            // of crossings means inside. Vertices are read untransformed, so the point must be in
            // the shape's local coordinates. With zero points the loop body never runs.
            for (uint i = 0, j = polygonLength - 1; i < polygonLength; j = i++)
            {
                // Account for vertices existing on a y-position where the point exists within the x-position of a straight line between the 2 vertices
                if (((polygon.GetPoint(i).Y >= point.Y) != (polygon.GetPoint(j).Y >= point.Y)) &&
                                (point.X <= (polygon.GetPoint(j).X - polygon.GetPoint(i).X) * (point.Y - polygon.GetPoint(i).Y) / (polygon.GetPoint(j).Y - polygon.GetPoint(i).Y) + polygon.GetPoint(i).X))
                {
                    result = !result;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the closest collision point between a ray and a DisplayObject, returning the intersection vector (as a vector) or null if there isnt one
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="ignoreHorizontalLines"></param>
        /// <param name="ignoreVerticalLines"></param>
        /// <returns></returns>
        public static SFML.System.Vector2f? RaycastAgainstDisplayObject(DisplayObject obj, SFML.System.Vector2f point1, SFML.System.Vector2f point2, bool ignoreHorizontalLines = false, bool ignoreVerticalLines = false)
        {
            if (obj == null)
                return null;

            List<SFML.System.Vector2f> results = new List<SFML.System.Vector2f>();

            SFML.System.Vector2f[] points = new SFML.System.Vector2f[] { new SFML.System.Vector2f(), new SFML.System.Vector2f(obj.Width, 0), new SFML.System.Vector2f(obj.Width, obj.Height), new SFML.System.Vector2f(0, obj.Height) };
            SFML.Graphics.Transform transform = obj.FullTransform();

            // Get normalised transform if needs be
            if (obj is AnimatedSprite && (obj as AnimatedSprite).Data.TextureScale != 1)
            {
                float scale = 1 / (obj as AnimatedSprite).Data.TextureScale;
                transform.Scale(scale, scale);
            }

            // Get the origin of the sprite, which is required if the sprite spriteoffset is not 0,0
            SFML.System.Vector2f origin = new SFML.System.Vector2f();
            if (obj is AnimatedSprite)
                origin = ((AnimatedSprite)obj).SpriteOrigin;

            // Loop through every pair of points that form a line on the sprite
            for (uint i = 0; i < 4; i++)
            {
                // Corners are shifted by SpriteOrigin before transforming, so the quad lines up
                // with the sprite as it is drawn.
                SFML.System.Vector2f pt1 = points[i] - origin; 
                pt1 = transform.TransformPoint(pt1);

                SFML.System.Vector2f pt2 = points[i == 3 ? 0 : i + 1] - origin;
                pt2 = transform.TransformPoint(pt2);

                if ((ignoreHorizontalLines && Utils.IsHorizontal(pt1, pt2)) || (ignoreVerticalLines && Utils.IsVertical(pt1, pt2)))
                    continue;

                // Check if the ray intersects the current line
                object result = LineIntersectLine(pt1, pt2, point1, point2);
                if (result is SFML.System.Vector2f)
                    results.Add((SFML.System.Vector2f)result);
            }

            if (results.Count == 1)
                return results[0];
            else if (results.Count > 0)
            {
                results.Sort((a, b) => Utils.Distance(point1, a).CompareTo(Utils.Distance(point1, b)));
                return results[0];
            }
            return null;
        }

        /// <summary>
        /// Returns true if the point is inside the bounds given
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool InBounds(SFML.Graphics.FloatRect bounds, SFML.System.Vector2f point)
        {
            // All four edges are inclusive, so a point exactly on the border counts as inside.
            return point.X >= bounds.Left && point.Y >= bounds.Top && point.X <= bounds.Left + bounds.Width && point.Y <= bounds.Top + bounds.Height;
        }

        /// <summary>
        /// Get the first intersection point between a line and the edges of a FloatRect (checking left, right, top, then bottom), or null if there is none
        /// </summary>
        /// <param name="bounds"></param>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <returns></returns>
        public static object RaycastAgainstBounds(SFML.Graphics.FloatRect bounds, SFML.System.Vector2f point1, SFML.System.Vector2f point2)
        {
            object resTop = LineIntersectLine(point1, point2, new SFML.System.Vector2f(bounds.Left, bounds.Top), new SFML.System.Vector2f(bounds.Left + bounds.Width, bounds.Top));
            object resBottom = LineIntersectLine(point1, point2, new SFML.System.Vector2f(bounds.Left, bounds.Top + bounds.Height), new SFML.System.Vector2f(bounds.Left + bounds.Width, bounds.Top + bounds.Height));
            object resLeft = LineIntersectLine(point1, point2, new SFML.System.Vector2f(bounds.Left, bounds.Top), new SFML.System.Vector2f(bounds.Left, bounds.Top + bounds.Height));
            object resRight = LineIntersectLine(point1, point2, new SFML.System.Vector2f(bounds.Left + bounds.Width, bounds.Top), new SFML.System.Vector2f(bounds.Left + bounds.Width, bounds.Top + bounds.Height));

            // Every edge is tested, but the result is chosen by edge order (left, right, top,
            // bottom), not by distance from point1. A ray that crosses two edges returns whichever
            // comes first in that order.
            if (resLeft is SFML.System.Vector2f) return resLeft;
            else if (resRight is SFML.System.Vector2f) return resRight;
            else if (resTop is SFML.System.Vector2f) return resTop;
            else if (resBottom is SFML.System.Vector2f) return resBottom;

            return null;
        }

        /// <summary>
        /// Returns true if the point is inside the circle given
        /// </summary>
        /// <param name="circleCenter"></param>
        /// <param name="radius"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool InCircle(SFML.System.Vector2f circleCenter, float radius, SFML.System.Vector2f point)
        {
            // The test is strict, so a point exactly on the circle is outside. The CircleShape
            // overload passes Position as the centre, which matches the real centre only when the
            // origin is at the centre.
            return Utils.Distance(circleCenter, point) < radius;
        }

        /// <summary>
        /// Overload of InCircle
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool InCircle(SFML.Graphics.CircleShape circle, SFML.System.Vector2f point)
        {
            return InCircle(circle.Position, circle.Radius, point);
        }

        /// <summary>
        /// Checks if two circles intersect
        /// </summary>
        /// <param name="circle1Center"></param>
        /// <param name="circle1Radius"></param>
        /// <param name="circle2Center"></param>
        /// <param name="circle2Radius"></param>
        /// <returns></returns>
        public static bool CircleCircleCollision(SFML.System.Vector2f circle1Center, float circle1Radius, SFML.System.Vector2f circle2Center, float circle2Radius)
        {
            // Get the distance between the two circles
            float totalRadius = circle1Radius + circle2Radius;
            float dx = circle1Center.X - circle2Center.X;
            float dy = circle1Center.Y - circle2Center.Y;

            // the circles intersect if their distance is less than or equal to their combined radii
            return (dx * dx + dy * dy <= totalRadius * totalRadius);
        }

        /// <summary>
        /// Overload of CircleCircleCollision
        /// </summary>
        /// <param name="circle1"></param>
        /// <param name="circle2"></param>
        /// <returns></returns>
        public static bool CircleCircleCollision(SFML.Graphics.CircleShape circle1, SFML.Graphics.CircleShape circle2)
        {
            return CircleCircleCollision(circle1.Position, circle1.Radius, circle2.Position, circle2.Radius);
        }

        /// <summary>
        /// Checks if a circle intersects a rectangle
        /// </summary>
        /// <param name="circleCenter"></param>
        /// <param name="circleRadius"></param>
        /// <param name="rect"></param>
        /// <param name="rectOffset"></param>
        /// <returns></returns>
        public static bool CircleRectangleCollision(SFML.System.Vector2f circleCenter, float circleRadius, SFML.Graphics.RectangleShape rect, SFML.System.Vector2f rectOffset = default(SFML.System.Vector2f))
        {
            if (rect == null)
                return false;

            // Get the corners of the rectangle
            SFML.System.Vector2f corner1 = new SFML.System.Vector2f(rect.Position.X + rectOffset.X - rect.Origin.X, rect.Position.Y + rectOffset.Y - rect.Origin.Y);
            SFML.System.Vector2f center = new SFML.System.Vector2f(corner1.X + rect.Size.X / 2, corner1.Y + rect.Size.Y / 2);

            // Rotate the circle center around the rectangle center by the rectangle rotation
            SFML.System.Vector2f testPoint;
            testPoint = default(SFML.System.Vector2f);
            // The circle centre is rotated around the rectangle centre, so the axis-aligned clamp
            // below can stand in for the rotated rectangle.
            testPoint.X = ((float)Math.Cos(rect.Rotation * Math.PI / 180.0) * (circleCenter.X - center.X)) - ((float)Math.Sin(rect.Rotation * Math.PI / 180.0) * (circleCenter.Y - center.Y)) + center.X;
            testPoint.Y = ((float)Math.Sin(rect.Rotation * Math.PI / 180.0) * (circleCenter.X - center.X)) + ((float)Math.Cos(rect.Rotation * Math.PI / 180.0) * (circleCenter.Y - center.Y)) + center.Y;

            // Clamp the center of the circle to the rectangle
            SFML.System.Vector2f closest;
            closest = default(SFML.System.Vector2f);
            // Clamping gives the rectangle point nearest the centre. When the centre is inside,
            // closest equals testPoint, so the distance is 0 and the result is true for any
            // positive radius.
            if (testPoint.X < corner1.X)
                closest.X = corner1.X;
            else if (testPoint.X > corner1.X + rect.Size.X)
                closest.X = corner1.X + rect.Size.X;
            else
                closest.X = testPoint.X;

            if (testPoint.Y < corner1.Y)
                closest.Y = corner1.Y;
            else if (testPoint.Y > corner1.Y + rect.Size.Y)
                closest.Y = corner1.Y + rect.Size.Y;
            else
                closest.Y = testPoint.Y;

            // circle bounds check
            return (Utils.Distance(testPoint, closest) < circleRadius);
        }

        /// <summary>
        /// Overload of CircleRectangleCollision
        /// </summary>
        /// <param name="circle"></param>
        /// <param name="rect"></param>
        /// <param name="rectOffset"></param>
        /// <returns></returns>
        public static bool CircleRectangleCollision(SFML.Graphics.CircleShape circle, SFML.Graphics.RectangleShape rect, SFML.System.Vector2f rectOffset = default(SFML.System.Vector2f))
        {
            return CircleRectangleCollision(circle.Position, circle.Radius, rect, rectOffset);
        }

        /// <summary>
        /// Checks if a polygon intersects a circle, not full accurate, since it only checks the circle center and the polygon vertices
        /// </summary>
        /// <param name="circleCenter"></param>
        /// <param name="circleRadius"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static bool PolygonIntersectsCircle(SFML.System.Vector2f circleCenter, float circleRadius, SFML.Graphics.ConvexShape shape)
        {
            // Only the centre and the vertices are checked, in the shape's local coordinates. A
            // circle that crosses only the middle of an edge is not detected.
            if (InPolygon(shape, circleCenter))
                return true;

            for (uint p = 0; p < shape.GetPointCount(); p++)
            {
                if (Utils.Distance(circleCenter, shape.GetPoint(p)) < circleRadius)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if a convex shape intersects a circle, as accurately as possible
        /// </summary>
        /// <param name="circleCenter"></param>
        /// <param name="circleRadius"></param>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static bool PolygonIntersectsCircleAccurate(SFML.System.Vector2f circleCenter, float circleRadius, SFML.Graphics.ConvexShape shape)
        {
            float c2 = circleRadius * circleRadius;
            SFML.System.Vector2f p0p1;
            SFML.System.Vector2f p0p2;
            SFML.System.Vector2f p1Point = shape.GetPoint(shape.GetPointCount() - 1);

            float v2min = float.MaxValue;  // some large number
            bool intersects = false;
            bool farthestVectorEdgeIntercepts = false;
            int nearestVertex = -1; // Start with invalid vertex number.

            for (uint i = 0; i < shape.GetPointCount(); ++i)
            {
                // circle_center expressed with Polygon_(i-1) as origin.
                p0p1 = circleCenter - p1Point;

                // test if center is inside circle, if so we have intersection
                float v2 = Utils.Vector2fLengthSquared(p0p1) - c2;
                // A vertex inside the circle is enough, even when the circle is outside the
                // polygon.
                if (v2 <= 0.0f) return true;

                // point expressed with Polygon_(i-l) as origin.
                SFML.System.Vector2f point = shape.GetPoint(i);
                p0p2 = point - p1Point;

                float point1LengthSquared = Utils.Vector2fLengthSquared(p0p2);

                bool vectorEdgeIntercepts = false;

                // point_1 is a null vector so skip.
                if (point1LengthSquared != 0.0f)
                {
                    // project p0p1 onto p0p2, the distance along vector p0p2 where we
                    // hit = dot(p0p1,p0p2)/squared_length(p0p2) (i.e., p0p1 dot p0p2 = |p0p1| * |p0p2| *
                    // cos(angle between them))
                    float t = Utils.Vector2fDotProduct(p0p2, p0p1);

                    // intercept could be past vector p1p2 so we truncate it
                    if (t >= 0.0f && t <= point1LengthSquared)
                    {
                        // get intercept point of ball on face
                        SFML.System.Vector2f n = p1Point + (t / point1LengthSquared) * p0p2; // Point on shape that is clostest to the circle

                        // check to see if intercept point is internal to circle
                        p0p1 = n - circleCenter;
                        if (Utils.Vector2fLengthSquared(p0p1) <= c2)
                        {
                            return true;
                        }

                        // if point on circle is on the top or bottom of the circle... 
                        if (p0p2.X > 0.0f)
                        {
                            if (p0p1.Y > 0.0f) return false; // point is above circle under question (ie, no intersect above it)
                        }
                        else if (p0p2.X < 0.0f)
                        {
                            if (p0p1.Y < 0.0f) return false; // point is under circle under question (ie, no intersect above it)
                        }
                        // ... or left or right, then only an possible intersection of vertical axis
                        else if (p0p2.Y > 0.0f)
                        {
                            if (p0p1.X < 0.0f) return false; // point is left the circle (ie, no intersect extremly left)
                        }
                        else if (p0p1.X > 0.0f) return false; // point is right the circle (ie, no intersect extremly right)

                        vectorEdgeIntercepts = true;
                    } // else projection not on circle so not counted
                }     // else point1 null vector so skip

                // Build the nearest point list. Only linked vectors placed in the list.
                if (v2 < v2min)
                {
                    // closest point so far
                    v2min = v2;
                    // v2 for index i is the squared distance to vertex i-1. The flag combines the
                    // edge arriving at that vertex (intersects, from the previous pass) with the
                    // edge leaving it (this pass). A miss on both edges next to the nearest vertex
                    // means no contact.
                    farthestVectorEdgeIntercepts = vectorEdgeIntercepts | intersects;
                    nearestVertex = (int)i; // points to vector arriving at the nearest point
                }

                // all in local coordinates
                p1Point = point; // next point is this point
                intersects = vectorEdgeIntercepts;
            }

            // Edge i runs from vertex i-1 to vertex i, and v2 is measured at vertex i-1. So
            // nearestVertex == 0 means the last vertex is the nearest one. Its arriving edge (the
            // last edge) is only known after the loop, in intersects, so it is ORed in here
            // instead of inside the loop.
            if (nearestVertex == 0) return farthestVectorEdgeIntercepts | intersects;
            else return farthestVectorEdgeIntercepts;
        }

        /// <summary>
        /// Checks if a point intersects an ellipse
        /// </summary>
        /// <param name="EllipseTopLeft"></param>
        /// <param name="EllipseSize"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static bool InEllipse(SFML.System.Vector2f EllipseTopLeft, SFML.System.Vector2f EllipseSize, SFML.System.Vector2f point)
        {
            SFML.System.Vector2f center = new SFML.System.Vector2f(EllipseTopLeft.X + EllipseSize.X / 2, EllipseTopLeft.Y + EllipseSize.Y / 2);
            double semimajor_axis = EllipseSize.X / 2, semiminor_axis = EllipseSize.Y / 2;
            // A zero or negative size means there is no ellipse to be inside.
            if (semimajor_axis <= 0 || semiminor_axis <= 0)
                return false;

            SFML.System.Vector2f p = new SFML.System.Vector2f(point.X - center.X, point.Y - center.Y);
            // This is the standard ellipse inequality about the centre. Example: top-left (0, 0),
            // size (10, 4), point (9, 2) gives 16/25 + 0 <= 1, so it is inside.
            return (p.X * p.X) / (semimajor_axis * semimajor_axis) + (p.Y * p.Y) / (semiminor_axis * semiminor_axis) <= 1;
        }

        /// <summary>
        /// Returns true if and where two lines intersect using the parametric equation of a line as a reference
        /// </summary>
        /// <param name="A"></param>
        /// <param name="B"></param>
        /// <param name="E"></param>
        /// <param name="F"></param>
        /// <param name="AsSegments"></param>
        /// <returns></returns>
        public static SFML.System.Vector2f? LineIntersectLine(SFML.System.Vector2f A, SFML.System.Vector2f B, SFML.System.Vector2f E, SFML.System.Vector2f F, bool AsSegments = true)
        {
            float a1 = B.Y - A.Y;
            float b1 = A.X - B.X;
            float c1 = B.X * A.Y - A.X * B.Y;
            float a2 = F.Y - E.Y;
            float b2 = E.X - F.X;
            float c2 = F.X * E.Y - E.X * F.Y;
            // The lines are written as a*x + b*y + c = 0 and solved by Cramer's rule. For example,
            // (0,0)-(2,2) crossed with (0,2)-(2,0) gives (1, 1).
            float denom = a1 * b2 - a2 * b1;

            // A zero denominator means the lines are parallel or coincident, so there is no single
            // intersection point.
            if (denom == 0)
                return null;

            float x = b1 * c2 - b2 * c1;
            float y = a2 * c1 - a1 * c2;

            SFML.System.Vector2f result;
            result = default(SFML.System.Vector2f);
            result.X = x / denom;
            result.Y = y / denom;

            if (AsSegments)
            {
                // Each product is non-positive when the point lies between the two end
                // coordinates. Math.Floor lets products in (0, 1) through, which gives about one
                // unit of tolerance at segment ends and on axis-aligned segments where float error
                // leaves a tiny positive product. Example: A.X = B.X = 10 and result.X = 10.0001
                // gives about 1e-8, which floors to 0 and is accepted.
                if (Math.Floor((result.X - A.X) * (result.X - B.X)) > 0 ||
                    Math.Floor((result.Y - A.Y) * (result.Y - B.Y)) > 0 ||
                    Math.Floor((result.X - E.X) * (result.X - F.X)) > 0 ||
                    Math.Floor((result.Y - E.Y) * (result.Y - F.Y)) > 0)
                    return null;
            }

            return result;
        }

        /// <summary>
        /// Finds the center of the bounds of a shape
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static SFML.System.Vector2f GetShapeCenter(SFML.Graphics.Shape shape, SFML.System.Vector2f offset = default(SFML.System.Vector2f))
        {
            // Global bounds include the shape's transform, while the SAT projections use only the
            // origin and offset. The two agree only for unscaled, unrotated shapes.
            var bounds = shape.GetGlobalBounds();
            return new SFML.System.Vector2f(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2) + offset;
        }

        /// <summary>
        /// Calculates the center (centroid) of a convex shape
        /// </summary>
        /// <param name="shape"></param>
        /// <returns></returns>
        public static SFML.System.Vector2f CalculateConvexShapeCenter(SFML.Graphics.ConvexShape shape)
        {
            SFML.System.Vector2f centerpoint;
            centerpoint = default(SFML.System.Vector2f);

            float area = 0;
            float f = 0.0f;

            /*
             * Determine area of a polygon and its centroid
             */
            float x0 = 0.0f; // Current vertex X
            float y0 = 0.0f; // Current vertex Y
            float x1 = 0.0f; // Next vertex X
            float y1 = 0.0f; // Next vertex Y
            // This shoelace sum covers edges 0..n-2, and the closing edge from the last point back
            // to point 0 is added after the loop. With a zero-point shape, GetPointCount() - 1
            // wraps around as uint. With zero area, the final division yields infinity or NaN, not
            // an exception.
            for (uint i = 0; i < shape.GetPointCount() - 1; i++)
            {
                x0 = shape.GetPoint(i).X;
                y0 = shape.GetPoint(i).Y;
                x1 = shape.GetPoint(i + 1).X;
                y1 = shape.GetPoint(i + 1).Y;
                // For the formal equation see: http://en.wikipedia.org/wiki/Centroid
                f = x0 * y1 - x1 * y0; // The area portion
                area += f;
                centerpoint.X += (x0 + x1) * f;
                centerpoint.Y += (y0 + y1) * f;
            }

            x0 = shape.GetPoint(shape.GetPointCount() - 1).X;
            y0 = shape.GetPoint(shape.GetPointCount() - 1).Y;
            x1 = shape.GetPoint(0).X;
            y1 = shape.GetPoint(0).Y;
            f = x0 * y1 - x1 * y0; // The area portion
            area += f;
            centerpoint.X += (x0 + x1) * f;
            centerpoint.Y += (y0 + y1) * f;

            // The signed area is halved here. The centroid divides by 6 * area, so the winding
            // direction cancels out. Example: a unit square gives a centre of (0.5, 0.5).
            area *= 0.5f;
            centerpoint.X /= (6.0f * area);
            centerpoint.Y /= (6.0f * area);

            return centerpoint;
        }

        /// <summary>
        /// Returns the normals of the edges of a shape within an optional offset
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static List<SFML.System.Vector2f> GetShapeNormals(SFML.Graphics.Shape shape, SFML.System.Vector2f offset = default(SFML.System.Vector2f))
        {
            List<SFML.System.Vector2f> results = new List<SFML.System.Vector2f>();

            uint pointCount = shape.GetPointCount();
            for (uint p = 0; p < pointCount; p++)
            {
                // Only the origin and the offset are applied, never the shape's rotation or scale.
                // Normals and projections therefore match the shape only while it is unrotated and
                // unscaled. The offset does not change a normal's direction; it is applied for
                // symmetry with GetShapeAxisProjection.
                SFML.System.Vector2f p1 = (shape.GetPoint(p) + offset) - shape.Origin;
                SFML.System.Vector2f p2 = (shape.GetPoint(p + 1 >= pointCount ? 0 : p + 1) + offset) - shape.Origin;

                SFML.System.Vector2f normal = Utils.NormaliseVector2f(p1 - p2);
                // This rotates the normalised edge direction by 90 degrees, so every normal has
                // unit length and projections along it are in world units. An edge whose two
                // points coincide has no direction; its result depends on Utils.NormaliseVector2f.
                results.Add(new SFML.System.Vector2f(-normal.Y, normal.X));
            }
            return results;
        }

        /// <summary>
        /// Gets the highest and lowest intervals of the shape
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="axis"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        public static Interval GetShapeAxisProjection(SFML.Graphics.Shape shape, SFML.System.Vector2f axis, SFML.System.Vector2f offset = default(SFML.System.Vector2f))
        {
            // Starting min and max from point 0 lets the loop use else-if. A value can never be
            // both below min and above max. Example: projections 3, -1, 5 give the interval (-1,
            // 5).
            float min = Utils.Vector2fDotProduct(axis, shape.GetPoint(0) + offset - shape.Origin);
            float max = min;
            for (uint p = 1; p < shape.GetPointCount(); p++)
            {
                float projection = Utils.Vector2fDotProduct(axis, (shape.GetPoint(p) + offset - shape.Origin));
                if (projection < min)
                    min = projection;
                else if (projection > max)
                    max = projection;
            }

            Interval result = new Interval(min, max);
            return result;
        }

        /// <summary>
        /// Performs collision between 2 *convex* shapes using the SAT (Separating Axis Theorem)
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="aOffset"></param>
        /// <param name="bOffset"></param>
        /// <returns></returns>
        public static CollisionResult SATShapeCollision(SFML.Graphics.Shape a, SFML.Graphics.Shape b, SFML.System.Vector2f aOffset = default(SFML.System.Vector2f), SFML.System.Vector2f bOffset = default(SFML.System.Vector2f))
        {
            float shortestDistance = float.MaxValue;
            int shortestDistance_vertex = -1;

            List<SFML.System.Vector2f> normals = GetShapeNormals(a, aOffset);
            normals.AddRange(GetShapeNormals(b, bOffset));

            for (int n = 0; n < normals.Count; n++)
            {
                Interval aResult = GetShapeAxisProjection(a, normals[n], aOffset);
                Interval bResult = GetShapeAxisProjection(b, normals[n], bOffset);

                // If intervals do not overlap, then the 2 shapes cannot be overlapping
                if (!aResult.Overlaps(bResult))
                    return new CollisionResult();

                // This is the penetration depth along this axis. The smallest one across all axes
                // becomes the MTV length.
                float distance = Math.Abs(aResult.GetOverlap(bResult)); // Overlap = M.T.V for that axis

                // Update what normal is the shortest overlap so far
                if (distance < shortestDistance)
                {
                    shortestDistance = distance;
                    shortestDistance_vertex = n;
                }
            }

            // This is false only when no normals were produced, such as with zero-point shapes.
            // Otherwise the axis with the smallest overlap is always chosen.
            if (shortestDistance_vertex > -1 && shortestDistance_vertex < normals.Count)
            {
                SFML.System.Vector2f d = GetShapeCenter(a, aOffset) - GetShapeCenter(b, bOffset);
                // d points from b's bounds centre to a's. The normal is flipped when it faces the
                // other way, so the MTV always pushes a away from b. Example: a at x = 10, b at x
                // = 0, normal (-1, 0) gives a negative dot, so the MTV becomes (+overlap, 0).
                if (Utils.Vector2fDotProduct(d, normals[shortestDistance_vertex]) < 0.0f)
                    return new CollisionResult() { Intersection = true, MTV = -normals[shortestDistance_vertex] * shortestDistance, Normal = -normals[shortestDistance_vertex] };
                else
                    return new CollisionResult() { Intersection = true, MTV = normals[shortestDistance_vertex] * shortestDistance, Normal = normals[shortestDistance_vertex] };
            }

            return new CollisionResult() { Intersection = false };
        }

        /// <summary>
        /// Overload of SATShapeCollision for a static object that can have collision_shapeinfo info stored to it
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="aOffset"></param>
        /// <param name="aVelocity"></param>
        /// <returns></returns>
        public static CollisionResult SATShapeCollision(SFML.Graphics.Shape a, CollisionShapeInfo b, SFML.System.Vector2f aOffset = default(SFML.System.Vector2f), SFML.System.Vector2f aVelocity = default(SFML.System.Vector2f))
        {
            float shortestDistance = float.MaxValue;
            float shortestDistanceBeforeMoving = float.MaxValue;
            int shortestDistance_vertex = -1;

            // Shape a is tested at its moved position, while b's normals, shape and centre are
            // taken as stored, without any offset. b's Normals must therefore already be in the
            // same space as a's points with aOffset added.
            List<SFML.System.Vector2f> normals = GetShapeNormals(a, aOffset + aVelocity);
            normals.AddRange(b.Normals);

            for (int n = 0; n < normals.Count; n++)
            {
                Interval aResult = GetShapeAxisProjection(a, normals[n], aOffset + aVelocity);
                Interval bResult = GetShapeAxisProjection(b.Shape, normals[n]);

                // If intervals do not overlap, then the 2 shapes cannot be overlapping
                if (!aResult.Overlaps(bResult))
                    return new CollisionResult();

                // Update what normal is the shortest overlap so far, judged by the overlap before moving
                Interval aResult2 = GetShapeAxisProjection(a, normals[n], aOffset);
                float distance2 = Math.Abs(aResult2.GetOverlap(bResult));
                // Of equal ones a later axis is taken, unless the one chosen only touches after the
                // step (a body sliding along a face it touches isn't stopped).
                if (distance2 < shortestDistanceBeforeMoving || (distance2 == shortestDistanceBeforeMoving && shortestDistance > 0))
                {
                    shortestDistanceBeforeMoving = distance2;
                    // The axis is chosen by the overlap before moving (distance2), but the stored
                    // depth is the overlap after moving. This keeps a shape that only just entered
                    // from being pushed along an axis it was already deep in before the step.
                    shortestDistance = Math.Abs(aResult.GetOverlap(bResult)); // Overlap = M.T.V for that axis
                    shortestDistance_vertex = n;
                }
            }

            if (shortestDistance_vertex > -1 && shortestDistance_vertex < normals.Count)
            {
                SFML.System.Vector2f d = GetShapeCenter(a, aOffset + aVelocity) - b.Center;
                if (Utils.Vector2fDotProduct(d, normals[shortestDistance_vertex]) < 0.0f)
                    return new CollisionResult() { Intersection = true, MTV = -normals[shortestDistance_vertex] * shortestDistance, Normal = -normals[shortestDistance_vertex] };
                else
                    return new CollisionResult() { Intersection = true, MTV = normals[shortestDistance_vertex] * shortestDistance, Normal = normals[shortestDistance_vertex] };
            }

            return new CollisionResult() { Intersection = false };
        }
    }
}
