/*
 * Base class for entities that carry one or two collider shapes and keep themselves out of level
 * geometry. OnAdded registers the entity with the current level's collision list and Deinit
 * removes it, with InCollisionList keeping the add and the remove paired. Each step
 * CalculateCollisions takes the dt-scaled velocity from GetActualVelocity, clamps the position to
 * the level boundaries and then to the camera edges, and calls CheckCollision for every level
 * shape. CheckCollision pushes the entity out along the separation vector, damps Velocity against
 * the surface and calls HitWall. The remaining methods answer overlap, predicted-overlap and
 * raycast queries, or attach the colliders as children so they can be drawn.
 */
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using TALBETRA;
using System;
using System.Xml.Linq;


namespace TALBETRA.Entities
{
    class CollisionEntity : Entity
    {
        /// <summary>
        /// Collision_Base alone drives boundary, camera and level collision and is placed at
        /// Position. Collision_Body is used only by the body queries and raycasts, which place it
        /// at ColPosition.
        /// </summary>
        public dynamic Collision_Base, Collision_Body;    // The actual collider of the entity itself, this should be a drawable to allow for visual debugging
        /// <summary>
        /// Velocity is expressed per unit of dt, and GetActualVelocity scales it into a single
        /// step. The collision code zeroes or damps its components when the entity is stopped.
        /// </summary>
        public Vector2f Velocity;                // The velocity the entity will travel with on its own, independant of level, etc
        /// <summary>
        /// IgnoreLevelBoundariesDown defaults to true, so the bottom level boundary is not enforced
        /// unless it is cleared. InCollisionList records registration so the entity is never added
        /// to or removed from the level list twice.
        /// </summary>
        public bool IgnoreEntityCollision = false, IgnoreLevelCollision = false, IgnoreLevelBoundaries = false, IgnoreLevelBoundariesSide = false, IgnoreLevelBoundariesDown = true, IgnoreProjectileCollision = false, IgnoreAllCollision = false, InCollisionList = false;
        /// <summary>
        /// When this is set and split screen is off, the entity is kept horizontally within the
        /// camera edges, with a 5 unit margin on each side.
        /// </summary>
        protected bool CollideWithCamera = false;
        public bool DefaultVelocityApplication = true;
        /// <summary>
        /// MoveAngle is passed to Math.Cos and Math.Sin, so it is in radians.
        /// </summary>
        public float MoveAngle = 0, MoveAngleVelocity = 0;
        public bool Moveable = true, Floating = false;


        public CollisionEntity(Game Game, object model = null) : base(Game, model, true)
        {
        }

        public override void Init()
        {
            // Repeated Init calls return early, so base initialisation runs at most once per
            // Deinit.
            if (Initialised)
                return;
            base.Init();
        }

        public override void Deinit()
        {
            if (!Initialised)
                return;
            base.Deinit();

            // The flag is cleared after the removal, so a later OnAdded can register the entity
            // again.
            if (Game.Level != null && InCollisionList)
            {
                Game.Level.RemoveFromCollisionList(this);
                InCollisionList = false;
            }

        }

        public override void OnAdded()
        {
            base.OnAdded();

            AddToCollisionList();
        }

        /// <summary>
        /// This does nothing if the entity is already listed, if there is no level, or if both
        /// colliders are null. A collider assigned after OnAdded therefore stays unregistered until
        /// this is called again.
        /// </summary>
        protected void AddToCollisionList()
        {
            // Only add to the collision list on init when we're actually in a level
            if (!InCollisionList && Game.Level != null && (Collision_Base != null || Collision_Body != null))
            {
                // If we are in a level, we should add ourselves to the collision list
                Game.Level.AddToCollisionList(this);
                InCollisionList = true;
            }
        }

        /// <summary>
        /// The steps run in a fixed order: level boundaries, then camera edges, then level shapes,
        /// and each later step sees the position already corrected by the earlier ones. The
        /// boundary tests predict one step ahead but snap the collider edge onto the boundary. For
        /// example, with Boundaries.Left 0, bounds.Left -8, X 10 and a step of -5, the test gives
        /// 10 - 8 - 5 = -3, which is at most 0. X then becomes 8 and Velocity.X becomes 0.
        /// </summary>
        protected void CalculateCollisions(float dt)
        {


            // Without a collider, or when all collision is ignored, there is nothing to calculate
            if (Collision_Base == null || IgnoreAllCollision)
                return;

            // Without a level there is nothing to collide with
            if (GetLevel() == null)
                return;

            Vector2f actualVelocity = GetActualVelocity(dt);

            //Invoke dynamic binding, because the compiler doesn't know which object types are there until runtime
            dynamic body = Collision_Base;
            // The bounds are added to X and Y below, so they act as an offset from the entity's
            // position.
            FloatRect bounds = body.GetGlobalBounds();

            if (!IgnoreLevelBoundaries)
            {
                // On the right side, a boundary width of 0 means there is no right edge, so only
                // the left edge is enforced.
                if (!IgnoreLevelBoundariesSide)
                {
                    if (X + bounds.Left + actualVelocity.X <= GetLevel().Boundaries.Left)
                    {
                        X = GetLevel().Boundaries.Left - bounds.Left;
                        Velocity.X = 0;
                    }
                    else if (GetLevel().Boundaries.Width != 0 && X + bounds.Left + bounds.Width + actualVelocity.X >= GetLevel().Boundaries.Left + GetLevel().Boundaries.Width)
                    {
                        X = GetLevel().Boundaries.Left + GetLevel().Boundaries.Width - bounds.Left - bounds.Width;
                        Velocity.X = 0;
                    }
                }
                // Whenever boundaries apply, the top edge is always checked, while the bottom edge
                // also depends on IgnoreLevelBoundariesDown.
                if (Y + bounds.Top + actualVelocity.Y <= GetLevel().Boundaries.Top)
                {
                    Y = GetLevel().Boundaries.Top - bounds.Top;
                    Velocity.Y = 0f;
                }
                else if (!IgnoreLevelBoundariesDown && Y + bounds.Top + bounds.Height + actualVelocity.Y >= GetLevel().Boundaries.Top + GetLevel().Boundaries.Height)
                {
                    Y = GetLevel().Boundaries.Top + GetLevel().Boundaries.Height - bounds.Top - bounds.Height;
                    Velocity.Y = 0f;
                }
            }

            // Finally, check for max camera bounds collision
            if (CollideWithCamera && !Game.Camera.SplitScreenEnabled)
            {
                if (X + bounds.Left + actualVelocity.X <= Game.Camera.Left - 5)
                {
                    X = Game.Camera.Left - 5 - bounds.Left;
                    Velocity.X = 0;
                }
                else if (X + bounds.Left + bounds.Width + actualVelocity.X >= Game.Camera.Right + 5)
                {
                    X = Game.Camera.Right + 5 - bounds.Left - bounds.Width;
                    Velocity.X = 0;
                }
            }
            

            // Level shapes are skipped when the step is zero, so a stationary entity that already
            // overlaps a shape is not pushed out.
            if(!IgnoreLevelCollision && GetLevel().CollisionShapes.Count != 0 && (actualVelocity.X != 0 || actualVelocity.Y != 0))
            {
                foreach (CollisionShapeInfo shape in GetLevel().CollisionShapesInfo)
                    CheckCollision(shape, actualVelocity, bounds);
                
            }
        }

        /// <summary>
        /// Both the SAT test and the position update use the dt-scaled step, while the damping uses
        /// the unscaled Velocity. On each axis where the translation vector is non-zero, the
        /// position advances by the step plus the correction. If Velocity points into the surface,
        /// it loses the share given by the normal: Velocity.X 100 with Normal.X -1 becomes 0, and
        /// with Normal.X -0.5 it becomes 50. HitWall fires once for each shape that intersects.
        /// </summary>
        public void CheckCollision(CollisionShapeInfo col, Vector2f velocity, FloatRect bounds)
        {
            //Invoke dynamic binding, because the compiler doesn't know which object types are there until runtime
            CollisionResult result = Collision.SATShapeCollision(Collision_Base, col, Position, velocity);

            // If there is an intersection..
            if (result.Intersection)
            {
                // If we are colliding on the x axis
                if (result.MTV.X != 0)
                {
                    if ((Velocity.X > 0f && result.Normal.X < 0f) || (Velocity.X < 0f && result.Normal.X > 0f))
                        Velocity.X -= Velocity.X * Math.Abs(result.Normal.X);
                    X += velocity.X + result.MTV.X;
                }

                // If we are colliding on the y axis
                if (result.MTV.Y != 0)
                {
                    if ((Velocity.Y > 0f && result.Normal.Y < 0f) || (Velocity.Y < 0f && result.Normal.Y > 0f))
                        Velocity.Y -= Velocity.Y * Math.Abs(result.Normal.Y);
                    Y += velocity.Y + result.MTV.Y;
                }

                // Allow the child entities to react to the collision
                HitWall();
            }
        }

        /// <summary>
        /// These hooks are empty by default. Subclasses override them to react, and CheckCollision
        /// calls HitWall.
        /// </summary>
        public virtual void HitEntity(CollisionEntity entity) { }
        public virtual void HitWall() { }

        /// <summary>
        /// For example, Velocity (120, -60) with dt 0.5 gives a step of (60, -30).
        /// </summary>
        public Vector2f GetActualVelocity(float dt)
        {
            return new Vector2f(Velocity.X * dt, Velocity.Y * dt);
        }

        /// <summary>
        /// This uses the instance MoveAngle. An angle of 0 gives (velocity, 0), and an angle of π/2
        /// gives roughly (0, velocity).
        /// </summary>
        public Vector2f VelocityBasedOnMoveAngle(float velocity)
        {
            return new Vector2f((float)Math.Cos(MoveAngle) * velocity, (float)Math.Sin(MoveAngle) * velocity);
        }

        public static Vector2f VelocityBasedOnMoveAngle(float velocity, float angle)
        {
            return new Vector2f((float)Math.Cos(angle) * velocity, (float)Math.Sin(angle) * velocity);
        }


        /// <summary>
        /// The overload that takes an offset tests a shifted position without moving the entity.
        /// </summary>
        public bool IsCollidingWithBase(CollisionEntity entity) { return Collision.IsPolygonsIntersecting(Collision_Base, entity.Collision_Base, Position, entity.Position); }
        public bool IsCollidingWithBase(CollisionEntity entity, Vector2f offset) { return Collision.IsPolygonsIntersecting(Collision_Base, entity.Collision_Base, Position + offset, entity.Position); }
        public bool IsCollidingWithBase(SFML.Graphics.Shape shape) { return Collision.IsPolygonsIntersecting(Collision_Base, shape, Position); }

        /// <summary>
        /// againstEntityBase selects the other entity's base instead of its body. The other
        /// collider is placed at entity.Position rather than at its ColPosition.
        /// </summary>
        public bool IsCollidingWithBody(CollisionEntity entity, bool againstEntityBase = false, Vector2f offset = new Vector2f())
        {
            return againstEntityBase 
                ? Collision.IsPolygonsIntersecting(Collision_Body, entity.Collision_Base, ColPosition + offset, entity.Position) 
                : Collision.IsPolygonsIntersecting(Collision_Body, entity.Collision_Body, ColPosition + offset, entity.Position);
        }

        public bool IsCollidingWithBody(SFML.Graphics.Shape shape) { return Collision.IsPolygonsIntersecting(Collision_Body, shape, ColPosition); }

        /// <summary>
        /// Only this entity is moved ahead by one step, and the other entity stays where it is.
        /// </summary>
        public bool WillCollideWithBase(CollisionEntity entity, float dt)
        {
            return Collision.IsPolygonsIntersecting(Collision_Base, entity.Collision_Base, Position + GetActualVelocity(dt), entity.Position);
        }

        public bool WillCollideWithBase(SFML.Graphics.Shape shape, float dt) {
             return Collision.IsPolygonsIntersecting(Collision_Base, shape, Position + GetActualVelocity(dt));
        }

        public bool WillCollideWithBody(CollisionEntity entity, float dt)
        {
            return Collision.IsPolygonsIntersecting(Collision_Body, entity.Collision_Body, ColPosition + GetActualVelocity(dt), entity.Position);
        }

        public bool WillCollideWithBody(SFML.Graphics.Shape shape, float dt) { return Collision.IsPolygonsIntersecting(Collision_Body, shape, ColPosition + GetActualVelocity(dt)); }


        
        /// <summary>
        /// offsetOrigin subtracts the collider's Origin from the placement position before the ray
        /// is tested.
        /// </summary>
        public Vector2f? RaycastAgainstBase(Vector2f point1, Vector2f point2, bool offsetOrigin = false)
        {
            return Collision.RaycastAgainstPolygon(Collision_Base, Position - (offsetOrigin ? Collision_Base.Origin : new Vector2f()), point1, point2);
        }

        public Vector2f? RaycastAgainstBody(Vector2f point1, Vector2f point2, bool offsetOrigin = false)
        {
            return Collision.RaycastAgainstPolygon(Collision_Body, ColPosition - (offsetOrigin ? Collision_Body.Origin : new Vector2f()), point1, point2);
        }

        /// <summary>
        /// A caller-supplied polygon is also placed at this entity's ColPosition.
        /// </summary>
        public Vector2f? RaycastAgainstPolygon(Shape polygon, Vector2f point1, Vector2f point2, bool offsetOrigin = false)
        {
            return Collision.RaycastAgainstPolygon(polygon, ColPosition - (offsetOrigin ? polygon.Origin : new Vector2f()), point1, point2);
        }
        

        /// <summary>
        /// When the parent is a Particle, the parent's position is added so the body is placed in
        /// world terms. The setter ignores any value assigned to it.
        /// </summary>
        public Vector2f ColPosition { 
            get
            {
                return Parent is TALBETRA.Effects.Particles.Particle
                    ? (Position + Parent.Position)
                    : (Position);
            }
            set { } 
        }
        
        /// <summary>
        /// When a flag is true, the matching collider gets a translucent fill and is added as a
        /// child, so it is drawn with the entity. When the flag is false, the collider is removed
        /// as a child. Only the base also gets a white one-unit outline.
        /// </summary>
        public void Debug_ShowCollision(bool showBase = true, bool showBody = true)
        {
            dynamic dynamicShape = Collision_Base;
            dynamic dynamicBodyShape = Collision_Body;

            if (dynamicShape == null && dynamicBodyShape == null)
                return;

            if (dynamicShape != null)
            {
                if (showBase)
                {
                    dynamicShape.FillColor = new SFML.Graphics.Color(0, 255, 0, 80);
                    (Collision_Base as Shape).OutlineColor = Color.White;
                    (Collision_Base as Shape).OutlineThickness = 1;
                    this.AddChild(Collision_Base);
                }
                else
                    this.RemoveChild(Collision_Base);
            }


            if (dynamicBodyShape != null)
            {
                if (showBody)
                {
                    dynamicBodyShape.FillColor = new SFML.Graphics.Color(180, 180, 0, 120);
                    this.AddChild(Collision_Body);
                }
                else
                    this.RemoveChild(Collision_Body);
            }
        }


    }
}
