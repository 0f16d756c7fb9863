/*
 * Sets up a spit weapon that fires three charged projectiles and leaves an acid puddle wherever
 * each one bursts. The constructor sets the stats and effects, and the overrides add behaviour
 * tied to the owner's face animation. StartCharging and Fire cast SourceObject to Rupert, so any
 * other kind of owner throws an InvalidCastException. Explode hands the splash effects to the base
 * class and then adds a damaging puddle to the scene.
 */
using SFML.Graphics;
using SFML.System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using static TALBETRA.Display.Graphics;

namespace TALBETRA.Weapons.Sidearms
{
    class AcidSpit : ProjectileWeapon
    {

        public AcidSpit(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            //Main
            Damage = 650;
            ProjectileSpeed = new MinMax(2500);
            KnockBack = 0;
            IgnoreGravity = false;
            RotateBasedOnVelocity = true;
            ProjectileShadows = true;
            FireGap = 1200;
            DamageType = DamageType.PROJECTILE;
            HeavyImpactChance = 0;
            ProjectileAmount = 3;
            ProjectileOffset = 8;


            //Other
            DisplayName = "Acid Spit";

            Frame = 0;

            ExplodeOnReachTargetPosOnlyInLevelBounds = true;
            ExplodeOnHitGroundY = true;

            DamageBodyParts = false;

            ProjectileLifeSpan = 4f;

            ChargeShots = true;

            SoundEffects_Fire.Add("voice/zombie/Zombie_Death4.ogg");
            SoundEffects_Explosion = Assets.Sounds_Splat2;
            SoundEffects_Explosion_Pitch = 1.5f;

            ExplosionAnimations.Add(GetAnimatedSpriteData("effect/spitSplash.xml"));
            ExplosionTint = new Color(200, 200, 255);

            MuzzleFlashAnimations.Add(GetAnimatedSpriteData("effect/spitSplash.xml"));
            MuzzleFlashScale = 0.7f;
            MuzzleFlashTint = new Color(200, 200, 255);
        }

        public override void StartCharging()
        {
            base.StartCharging();
            // If the base class says the weapon cannot shoot, nothing else runs, so the charge and
            // the face frame stay as they were.
            if (!CanShoot) return;

            CurrentCharge = 1;

            ((Rupert)SourceObject).CurrentFacewearAnimFrame = 2;
        }

        public override object GetProjectileModel()
        {
            var proj = GetAnimatedSprite(Game, "effect/spit.xml", true, true); proj.Rotation = -90;
            proj.SetBaseColor(new Color(200, 200, 255, 200), true, false);

            return proj;
        }

        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // The pitch is picked again before every shot, from 0.8 up to about 1.0, so repeated
            // spits sound a little different.
            SoundEffects_Fire_Pitch = Utils.RandomInt(80, 100) / 100f;
            ((Rupert)SourceObject).CurrentFacewearAnimFrame = 3;

            // The mask is found by node names through dynamic lookup. The null check skips the
            // animation step when the head has no spitterMask node.
            if (((Rupert)SourceObject).CurrentFaceWear == 30) //Acid mask
            {
                object ent = ((dynamic)((Rupert)SourceObject).Model).Anim.GetNode("head").GetNode("spitterMask");
                if (ent != null) ((dynamic)ent).GotoAndStop(3);
            }

            return base.Fire(pos, direction, targetPos, projInfo, netID);
        }

        public override void Explode(Projectile proj, dynamic hitTarget)
        {
            base.Explode(proj, (object)hitTarget);

            // RandomNumber sets the puddle size: 2 or less gives size 2, 3 to 5 gives size 3, and
            // anything higher keeps size 1. For example, 4 gives size 3, and because 4 is even and
            // not zero the second flag is true. A value of 0 gives size 2 with the flag false.
            int size = 1;
            if (proj.RandomNumber <= 2) size = 2;
            else if (proj.RandomNumber <= 5) size = 3;

            var acidPuddle = new AcidPuddle(Game, size, proj.RandomNumber != 0 && proj.RandomNumber % 2 == 0);
            acidPuddle.SourceObject = SourceObject;

            acidPuddle.Damage = 160;

            // The puddle goes on the hit entity's position when there is a target, and otherwise
            // where the projectile burst.
            acidPuddle.Position = hitTarget != null ? (hitTarget as Entity).Position : proj.Position;

            Game.Layer_Other.AddChild(acidPuddle);
        }

        protected override void MuzzleFlash(Vector2f pos, float direction)
        {
            // Only the first muzzle animation is used. It is placed 20 units along the firing
            // direction, turned 90 degrees from it, plays once and removes itself.
            var anim = new AnimatedSprite(Game, MuzzleFlashAnimations[0], true) { Position = Utils.GetPointInDirection(pos, direction, 20), Rotation = direction + 90, Looping = false, RemoveOnAnimationFinish = true };
            anim.SetScale(MuzzleFlashScale);
            anim.SetColor(MuzzleFlashTint, true, false);

            Game.Layer_OtherAbove.AddChild(anim);
        }
    }
}
