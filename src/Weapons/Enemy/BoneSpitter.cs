/*
 * Sets up a thrown projectile weapon whose sprite depends on a public selector. The constructor
 * fills in the ProjectileWeapon settings, the trail, the impact sound and two impact animations.
 * GetProjectileModel reads CurrentSpitObject on each call to choose between the skull, rib and
 * bone sprites.
 */
using SFML.Graphics;
using SFML.Window;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Network;

namespace TALBETRA.Weapons.Enemy
{
    class BoneSpitter : ProjectileWeapon
    {
        /// <summary>
        /// This field is read on every GetProjectileModel call, so setting it changes the sprite
        /// returned by later calls.
        /// </summary>
        public SpitObjects CurrentSpitObject = SpitObjects.Bone;

        public BoneSpitter(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 1000;
            ProjectileSpeed = new MinMax(3500);
            KnockBack = 80;
            IgnoreGravity = false;
            RotateBasedOnVelocity = true;
            ProjectileShadows = true;
            DamageType = DamageType.THROWN;
            ProjectileHaveNetworkIDs = true;
            ProjectileCanBeRepelled = true;
            ProjectileRepelDamageMulti = 10;

            Trail = new TALBETRA.Effects.Trail(Game);
            // The trail is white with alpha 80 out of 255, so it is drawn partly see-through.
            Trail.LineColor = new Color(255, 255, 255, 80);
            Trail.Thickness = 4;
            Trail.FadeSpeed = 455;

            SoundEffects_Explosion = Assets.Sounds_Hit_Blunt2;
            SoundEffects_Explosion_Volume = 0.7f;
            SoundEffects_Explosion_Pitch = 1.2f;

            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));
        }

        public override object GetProjectileModel()
        {
            // None and Bone both fall through to the final branch, so both get the bone sprite.
            if (CurrentSpitObject == SpitObjects.Skull)
                return Graphics.GetAnimatedSprite(Game, "effect/goreSkull.xml", true, true);
            else if (CurrentSpitObject == SpitObjects.Rib)
                return Graphics.GetAnimatedSprite(Game, "effect/goreRib.xml", true, true);
            else
                return Graphics.GetAnimatedSprite(Game, "effect/goreBone.xml", true, true);
        }

        public enum SpitObjects
        {
            None,
            Bone,
            Rib,
            Skull,
        }
    }
}
