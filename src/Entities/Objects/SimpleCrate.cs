/*
 * A fixed crate obstacle. On surf levels it shatters when a surfing player character touches it,
 * and that character takes heavy damage. On other levels it is a damageable object that explodes
 * on death. The constructor picks a random intact frame and, on the snow level, a snow cap.
 * OnAdded then picks collision shapes by level type. Explode switches to a broken frame, spawns
 * debris and snow particles and plays a hit sound. The spawn data holds position, health and a
 * flip flag, packed and unpacked in the same order.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Objects
{
    class SimpleCrate : PhysicalEntity
    {
        private AnimatedSprite SnowTop;

        public float CenterYOffset = -21f;
        public bool CanBeHit = true;

        public SimpleCrate(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/surfing/box.xml"))
        {
            SpawnType = ObjectSpawnType.Object_SimpleCrate;

            // Frames 1 and 2 are intact looks. Explode picks frames 3 to 6, and Update treats any
            // frame above 2 as already broken.
            Model.GotoAndStop(Utils.RandomInt(1, 2));

            if (Game.CurrentLevel == Game.LEVEL.SNOW_SURF)
            {
                SnowTop = Display.Graphics.GetAnimatedSprite(Game, "object/surfing/boxSnowTop.xml", true, true);
                SnowTop.GotoAndStop(Utils.RandomInt(1, SnowTop.TotalFrames));
                AddChild(SnowTop, true);
            }

            // This quad is the body on surf levels; OnAdded replaces it on any other level.
            Collision_Body = new ConvexShape(4);
            Collision_Body.SetPoint(0, new Vector2f(-4, 0f));
            Collision_Body.SetPoint(1, new Vector2f(-42f, 48f));
            Collision_Body.SetPoint(2, new Vector2f(36, 48f));
            Collision_Body.SetPoint(3, new Vector2f(71, 0f));

            Moveable = false;
            CanBePushed = false;
            IgnoreProjectileCollision = true;
            RemoveOnDeath = false;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            if (Game.Level is SurfLevel)
                CanTakeDamage = false;
            else
            {
                // With the origin at (40, 50), the box spans x from -40 to 60 and y from -50 to 50
                // around the crate position.
                Collision_Body = new RectangleShape(new Vector2f(100, 100));
                Collision_Body.Origin = new Vector2f(40, 50);

                Collision_Base = new ConvexShape(4);
                // A mirrored sprite negates every base x coordinate, so the point at 71 becomes
                // -71.
                if (Model.ScaleX == -1)
                {
                    Collision_Base.SetPoint(0, new Vector2f(4, 0f));
                    Collision_Base.SetPoint(1, new Vector2f(42f, 48f));
                    Collision_Base.SetPoint(2, new Vector2f(-36, 48f));
                    Collision_Base.SetPoint(3, new Vector2f(-71, 0f));
                }
                else
                {
                    Collision_Base.SetPoint(0, new Vector2f(-4, 0f));
                    Collision_Base.SetPoint(1, new Vector2f(-42f, 48f));
                    Collision_Base.SetPoint(2, new Vector2f(36, 48f));
                    Collision_Base.SetPoint(3, new Vector2f(71, 0f));
                }
            }
        }

        public void Explode()
        {
            if (SnowTop != null)
            {
                // Setting the cap to null means a second Explode call skips the snow burst.
                SnowTop.Parent?.RemoveChild(SnowTop, false, true);
                SnowTop = null;

                Particle.Explosion(new Vector2f(X, Y - 82), 15f, Game.Layer_Objects, Game, Display.Graphics.GetAnimatedSpriteData("effect/snow.xml"), Y, new MinMax(-60, 60), new MinMax(-1000, -300), new MinMax(-800, 800), 500f, true, true, 0, false, false, ObjectSpawnType.Invalid, true, 0, -1, -1f, Utils.RandomInt(70, 120));
            }

            Model.GotoAndStop(Utils.RandomInt(3, 6));
            IgnoreEntityCollision = true;

            int partCount = Utils.RandomInt(40, 50);

            // When the crate sits on a Ramp, the ramp position is added so the debris spawns in
            // world coordinates.
            Particle.Explosion(Position + (Parent is Ramp ? Parent.Position : new Vector2f(0, 0)), Game.Config.LessZombieGibs ? Utils.RandomInt(20, 30) : Utils.RandomInt(40, 50), Game.Layer_Objects, Game, ObjectSpawnType.Object_CrateDebris, Y + (Parent is Ramp ? Parent.Y : 0f), new MinMax(-120, 120), new MinMax(-1250, -600), new MinMax(-600, 1000), 500f, true, true, 0, false, false, ObjectSpawnType.Invalid, Game.Config.GibShadows);

            Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera));
        }

        public override void HitEntity(CollisionEntity entity)
        {
            base.HitEntity(entity);

            // An AI character that bumps the crate is retargeted onto it, unless it already
            // targets the crate.
            if (entity is Character && (entity as Character).AI != null && !((entity as Character).AI.Target == this))
                (entity as Character).AI.SetTarget(this);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // The check stops once the crate is broken, hits are disabled, the level is not a surf
            // level or there is no player list.
            if (!CanBeHit || Model.CurrentFrame > 2 || !(Game.Level is SurfLevel) || Game.Players == null)
                return;

            for (int i = 0; i < Game.Players.Count; i++)
            {
                // Only surfing Rupert characters count, and only while off a ramp and with
                // SurfJumpVelocity at zero or above.
                if (Game.Players[i] == null || !(Game.Players[i].Character is Rupert) || !(Game.Players[i].Character as Rupert).Surfing || (Game.Players[i].Character as Rupert).OnRamp != null || (Game.Players[i].Character as Rupert).SurfJumpVelocity < 0)
                    continue;

                // A jumping Rupert clears the crate unless its model Y is -50 or greater, meaning
                // it is less than 50 units up.
                if (!(Game.Players[i].Character as Rupert).Jumping || Game.Players[i].Character.Model.Y >= -50)
                {
                    if (IsCollidingWithBody(Game.Players[i].Character, true, Parent is Ramp ? Parent.Position : new Vector2f(0, 0)))
                    {
                        Explode();
                        (Game.Players[i].Character as Rupert).Damage(2000);
                        // Explode has set a frame above 2, so later checks return early; the break
                        // stops other players from hitting it this frame too.
                        break;
                    }
                }
            }
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0) {
            base.OnDeath(sourceObject, damageType);
            Explode();
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // The write order must match the reads in UnpackUpdateSpawn.
            buffer.Write(Position.X);
            buffer.Write(Position.Y);
            buffer.Write((int)Health);
            // The flag is true for any ScaleX other than 1. Unpacking only sets -1 when it is true
            // and never resets ScaleX to 1.
            buffer.Write(Model.ScaleX != 1);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            SetPosition(buffer.ReadFloat(), buffer.ReadFloat());
            // Health travels as a signed int and is cast back to uint here.
            Health = (uint)buffer.ReadInt32();

            if (buffer.ReadBoolean())
                Model.ScaleX = -1;
        }
    }
}
