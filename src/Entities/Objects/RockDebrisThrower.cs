/*
 * A projectile weapon that fires randomised boulder sprites with a flame attached, setting damage,
 * trail and impact effects in its constructor. On collision it runs the base handling, sets any
 * physical target on fire and, when the source is a Wizard, spawns fire at the projectile.
 */
using SFML.Graphics;
using SFML.System;

using TALBETRA.Weapons;
using TALBETRA.Display;

using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;

using TALBETRA.Effects;

namespace TALBETRA.Entities.Objects
{
    class RockDebrisThrower : ProjectileWeapon
    {
        public RockDebrisThrower(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 2000;
            ProjectileSpeed = new MinMax(2200, 2200);
            KnockBack = 200;
            IgnoreGravity = false;
            RotateBasedOnVelocity = true;
            DamageType = DamageType.PROJECTILE;
            ProjectileHaveNetworkIDs = true;
            ProjectileCanBeRepelled = true;
            ProjectileRepelDamageMulti = 8.5f;

            FireGap = 1;

            Trail = new Trail(game);
            Trail.LineColor = new Color(255, 255, 255, 124);
            Trail.Thickness = 14;
            Trail.SetTexture(Graphics.GetTexture("effect/trail.png"));

            this.SoundEffects_Explosion = Assets.Sounds_Hit_Blunt2;
            this.SoundEffects_Explosion_Volume = 0.6f;

            this.ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            this.ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));
            Decal = Graphics.GetAnimatedSpriteData("effect/explosionDecal.xml");
            DecalScale = new MinMax(10, 20);

        }

        /// <summary>
        /// Each call builds a new sprite, so every thrown rock can differ in frame, scale and flip.
        /// </summary>
        public override object GetProjectileModel()
        {            
            AnimatedSprite AS = Graphics.GetAnimatedSprite(Game, "object/boulderRocks.xml");
            AS.GotoAndStop(Utils.RandomInt(1, AS.TotalFrames));
            AS.SetScale(Utils.RandomInt(60, 100) / 100f);

            // SX records the horizontal flip so the flame below follows it: SX 1 places the flame
            // at (-20, 0) rotated -90, while SX -1 places it at (20, 0) rotated 90.
            float SX = Utils.RandomInt(0, 1) == 1 ? -1 : 1;
            if (SX == -1) AS.ScaleX = -AS.ScaleX;

            if(Utils.RandomInt(0, 1) == 1)
                AS.ScaleY = -AS.ScaleY;

            AnimatedSprite AS2 = Graphics.GetAnimatedSprite(Game, "effect/flame1.xml");
            AS2.Position = new Vector2f(-20 * SX, 0);
            AS2.Rotation = -90 * SX;
            AS2.SetScale(Utils.RandomInt(30, 40) / 100f);
            if (Utils.RandomInt(0, 1) == 1)
                AS2.ScaleX = -AS2.ScaleX;
            AS2.SetBaseColor(new Color(255, 225, 255, (byte)Utils.RandomInt(160, 220)));
            AS.AddChildAt(AS2, 0);

            return AS;
        }

        public override void OnProjectileCollision(Projectile proj, dynamic hitTarget = null, int blocked = 0)
        {
            // The base collision handling runs first, before any fire is added.
            base.OnProjectileCollision(proj, (object)hitTarget, blocked);


            // Pos only decides whether fire is spawned; the spawn itself uses the projectile
            // position.
            Vector2f Pos = proj.Position;

            if (hitTarget != null)
            {
                if (hitTarget is PhysicalEntity)
                    hitTarget.SetOnFire(true, 5000, SourceObject);

                // With a hit target, the target's position plus one unit in Y replaces the
                // projectile position for the boundary test.
                Pos = new Vector2f(hitTarget.X, hitTarget.Y + 1);
            }

            // A position with Y smaller than the level's top boundary ends the method, so no fire
            // is spawned there.
            if (Pos.Y < Game.Level.Boundaries.Top)
                return;

            if (!(SourceObject is Wizard))
                return;

             (SourceObject as Wizard).SpawnFire(proj.Position, 20, 40);
        }
    }
}
