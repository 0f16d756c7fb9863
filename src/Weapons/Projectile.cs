using System;
using System.Collections.Generic;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons
{
    /// <summary>
    /// A shot fired by a ProjectileWeapon. It flies with its velocity (falling under gravity unless
    /// the weapon ignores it) towards its target position, hits the physical entities it passes
    /// through (damage, knockback, up to HitMax hits) and lands when it reaches the target; the
    /// weapon decides what a hit or a landing does (OnProjectileCollision, Explode).
    /// </summary>
    class Projectile : CollisionEntity
    {
        public ProjectileWeapon Weapon;

        // Who fired it (or who repelled it last); hits and kills count for them
        public Entity SourceObject;

        public uint Damage = 0;
        public float KnockBack = 0;
        public bool KnockBackAnim = false;
        public uint HitMax = 1;
        public int HitCount = 0;
        public uint ExplosionDamage = 0;
        public float ExplosionKnockback = 0;
        public bool HeavyImpact = false;
        public byte RandomNumber = 0;

        public bool CanOnlyHitPlayers = false;
        public bool FriendlyFire = false;

        public bool Exploded = false;
        public bool HitGround = false;

        public int TimesRepelled = 0;
        public bool JustRepelled = false;

        public float StartSpeed = 0;
        public float StartRotation = 0;
        public float RotateSpeed = 0;

        public Vector2f StartPosition;
        public Vector2f TargetPosition;
        private bool HasTargetPosition = false;

        public Trail Trail;

        public string SoundEffect_Loop = "";
        private Sound LoopSound;

        // Seconds after which the projectile explodes by itself; 0 is never
        public float TimedExplosiveTime = 0;
        private float TimedExplosiveTimer = 0;

        private float LifeSpanTimer = 3;

        private Shadow Shadow;
        private Vector2f ShadowStart;

        // Hidden while a blocker on another machine decides whether it is repelled
        private bool Hidden = false;

        // Entities already hit, which the projectile passes through from then on
        private List<PhysicalEntity> HitList = new List<PhysicalEntity>();

        public Projectile(Game game, object model, ProjectileWeapon weapon, int networkID = -1) : base(game, model)
        {
            Weapon = weapon;
            SourceObject = weapon.SourceObject;
            BelongsToClient = SourceObject != null ? SourceObject.BelongsToClient : 0;

            // Networked projectiles share their id with the copies fired on the other machines
            if (weapon.ProjectileHaveNetworkIDs || networkID != -1)
                SyncOverNetwork(networkID, false, false, true);
        }

        public void SetLifeSpan(float time)
        {
            LifeSpanTimer = time;
        }

        /// <summary>
        /// Where the shot lands, and where it was fired from.
        /// </summary>
        public void SetTargetPosition(Vector2f target, Vector2f start)
        {
            TargetPosition = target;
            StartPosition = start;
            HasTargetPosition = true;
        }

        /// <summary>
        /// Gives the projectile a trail (drawn in the projectile's layer, or the one above).
        /// </summary>
        public void SetTrail(object trail)
        {
            if (Trail != null)
                Trail.Finished = true;

            Trail = trail as Trail;

            if (Trail == null)
                return;

            Trail.ShiftTrail(Position);

            // Before the projectile is added the trail goes into its layer first, so it is drawn below it
            if (Parent != null)
                Parent.AddChild(Trail, true, true);
            else if (Weapon.UseObjectLayer)
                Game.Layer_Objects.AddChild(Trail, true, true);
            else
                Game.Layer_OtherAbove.AddChild(Trail, true, true);
        }

        /// <summary>
        /// Adds a ground shadow in layer that slides along the ground from the shooter (or from
        /// where the shot is now) to the target.
        /// </summary>
        public void AddShadow(DisplayObject layer, bool startAtSource = true)
        {
            Shadow = new Shadow();
            Shadow.Alpha = 51;
            ShadowStart = startAtSource && SourceObject != null ? SourceObject.Position : Position;
            layer.AddChild(Shadow);
            UpdateShadow();
        }

        public void Hide()
        {
            Hidden = true;
            Visible = false;

            if (Shadow != null)
                Shadow.Visible = false;
        }

        public void Unhide()
        {
            Hidden = false;
            Visible = true;

            if (Shadow != null)
                Shadow.Visible = true;
        }

        public override void Init()
        {
            base.Init();

            if (SoundEffect_Loop != "" && LoopSound == null)
            {
                LoopSound = Audio.GetSound(SoundEffect_Loop);
                LoopSound.Loop = true;
                LoopSound.Volume *= Audio.VolumeScaleBasedOnPos(X, Game.Camera);
                LoopSound.Play();
            }
        }

        public override void Deinit()
        {
            base.Deinit();

            if (LoopSound != null)
            {
                LoopSound.Stop();
                LoopSound = null;
            }

            // The trail fades out on its own
            if (Trail != null)
                Trail.Finished = true;

            if (Shadow != null)
            {
                Shadow.Parent?.RemoveChild(Shadow);
                Shadow = null;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            LifeSpanTimer -= dt;
            if (LifeSpanTimer <= 0)
            {
                Remove();
                return;
            }

            if (Hidden)
                return;

            // Fuse
            if (TimedExplosiveTime > 0)
            {
                TimedExplosiveTimer += dt;
                if (TimedExplosiveTimer >= TimedExplosiveTime)
                {
                    Land();
                    return;
                }
            }

            Vector2f lastPos = Position;

            if (!Weapon.IgnoreGravity)
                Velocity.Y += Game.Gravity * Weapon.ProjectileMass * dt;

            Position += GetActualVelocity(dt);

            if (Weapon.RotateBasedOnVelocity)
                Rotation = (float)Utils.ToDegrees(Math.Atan2(Velocity.Y, Velocity.X));
            else if (RotateSpeed != 0)
                Rotate(RotateSpeed * 60 * dt);

            if (Trail != null)
                Trail.AddTrail(Position);

            UpdateShadow();

            Weapon.ProjectileUpdate(this, dt);

            if (Parent == null)
                return;

            if (HitEntities(lastPos))
                return;

            if (ReachedTarget(lastPos))
                Land();
        }

        /// <summary>
        /// Hits every physical entity the shot passed through this frame, until HitMax hits are
        /// used up; true when the projectile is gone.
        /// </summary>
        private bool HitEntities(Vector2f lastPos)
        {
            Levels.GeneralLevel level = GetLevel();
            if (level == null)
                return false;

            PhysicalEntity source = SourceObject as PhysicalEntity;

            for (int i = 0; i < level.CollisionList.Count; i++)
            {
                PhysicalEntity target = level.CollisionList[i] as PhysicalEntity;

                // What is hidden (the Wizard away, a skeleton yet to rise) is not hit; a
                // hugger is hidden only while it holds a player, drawn on him, and is hit there
                if (target == null || target == SourceObject || target.Collision_Body == null || (!target.Visible && !(target is Hugger)) ||
                    target.IgnoreProjectileCollision || target.IgnoreAllCollision || target.IsDead() || HitList.Contains(target))
                    continue;

                if (CanOnlyHitPlayers && !(target is Character && (target as Character).IsPlayer()))
                    continue;

                if (!FriendlyFire && source != null && target.Team == source.Team)
                    continue;

                // Zombies are hit limb by limb (the limb takes the damage), the SkeletonBoss on his
                // head, body and arms; everything else on its body
                if (Weapon.DamageBodyParts && target is Zombie)
                {
                    if ((target as Zombie).HitBodyPart(lastPos, Position, Damage, SourceObject, Weapon.DamageType) == null)
                        continue;
                }
                else if (Weapon.DamageBodyParts && target is SkeletonBoss)
                {
                    if ((target as SkeletonBoss).HitBodyPart(lastPos, Position, Damage, SourceObject, Weapon.DamageType) == null)
                        continue;
                }
                else if (target.RaycastAgainstBody(lastPos, Position) == null)
                    continue;

                int blocked = Weapon.HitTargetBlockingDamage(this, target);

                if (blocked > 0)
                {
                    // Another machine's player decides; the shot waits for its repel or cut
                    if (Game.Multiplayer && NetworkID != -1 && target.BelongsToClient != Game.ClientNo)
                    {
                        Hide();
                        return false;
                    }

                    Weapon.OnProjectileCollision(this, target, blocked);

                    if (JustRepelled)
                    {
                        // A repelled shot starts again and cannot hit its repeller straight away
                        JustRepelled = false;
                        HitList.Clear();
                        HitList.Add(target);
                        return false;
                    }

                    if (Parent == null)
                        return true;

                    continue;
                }

                // A teammate (hit with FriendlyFire) takes the weapon's FriendlyFireDamageMod of it
                target.Damage(source != null && target.Team == source.Team ? (uint)(Damage * Weapon.FriendlyFireDamageMod) : Damage, Weapon.DamageType, SourceObject, this);

                if (KnockBack != 0 && target is Character)
                    (target as Character).KnockBack(new Vector2f(Velocity.X < 0 ? -KnockBack : KnockBack, 0), KnockBackAnim);

                HitList.Add(target);
                HitCount += target.ProjHitCountWorth;

                Weapon.OnProjectileCollision(this, target, 0);

                if (Exploded || HitCount >= HitMax || Parent == null)
                {
                    Remove();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Whether the shot has come down on (or passed) its target position this frame.
        /// </summary>
        private bool ReachedTarget(Vector2f lastPos)
        {
            if (!HasTargetPosition)
                return false;

            bool reached;

            // A falling shot lands on the target's ground line; a straight one once it has flown
            // as far as the target
            if (!Weapon.IgnoreGravity)
                reached = Velocity.Y > 0 && Y >= TargetPosition.Y;
            else
                reached = Utils.Distance(StartPosition, Position) >= Utils.Distance(StartPosition, TargetPosition);

            if (!reached)
                return false;

            if (!Weapon.IgnoreGravity && Weapon.ExplodeOnHitGroundY)
                return true;

            if (!Weapon.ExplodeOnReachTargetPos)
                return false;

            if (Weapon.ExplodeOnReachTargetPosOnlyInLevelBounds && GetLevel() != null)
            {
                FloatRect bounds = GetLevel().Boundaries;
                if (X < bounds.Left || X > bounds.Left + bounds.Width || Y < bounds.Top || Y > bounds.Top + bounds.Height)
                    return false;
            }

            return true;
        }

        // Hits the ground: the weapon explodes it (with no target), then it goes
        private void Land()
        {
            HitGround = true;
            Weapon.OnProjectileCollision(this, null, 0);
            Remove();
        }

        private void Remove()
        {
            Parent?.RemoveChild(this);
        }

        private void UpdateShadow()
        {
            if (Shadow == null)
                return;

            // The shadow follows the ground line from the start to the target
            float groundY = Y;

            if (HasTargetPosition && TargetPosition.X != ShadowStart.X)
            {
                float t = Math.Min(Math.Max((X - ShadowStart.X) / (TargetPosition.X - ShadowStart.X), 0), 1);
                groundY = ShadowStart.Y + (TargetPosition.Y - ShadowStart.Y) * t;
            }
            else if (HasTargetPosition)
                groundY = TargetPosition.Y;

            Shadow.Position = new Vector2f(X, groundY);
            Shadow.Update(20, 6);
        }
    }
}
