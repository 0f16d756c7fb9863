/*
 * Configures a boss projectile weapon that throws a rock: very high damage, gravity-affected
 * flight that rotates with its velocity, hits on players only, and a translucent white trail.
 * Rocks can be repelled, with an 8.5 multiplier set for repel damage. They play a whoosh on firing
 * and one of two impact animations on hit.
 */
using SFML.Graphics;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Enemy
{
    // Weapon - Crusher Boss Rockthrower
    class RockThrower : ProjectileWeapon
    {
        public RockThrower(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 3000;
            ProjectileSpeed = new MinMax(2800);
            KnockBack = 400;
            IgnoreGravity = false;
            RotateBasedOnVelocity = true;
            ProjectileShadows = true;
            CanOnlyHitPlayers = true;
            DamageType = DamageType.THROWN;
            ProjectileHaveNetworkIDs = true;
            ProjectileCanBeRepelled = true;
            ProjectileRepelDamageMulti = 8.5f;

            Trail = new Trail(Game);
            Trail.LineColor = new Color(255, 255, 255, 100);
            Trail.Thickness = 20;
            Trail.FadeSpeed = 100 * 4.55f;

            SoundEffects_Fire = Assets.Sounds_Woosh;
            SoundEffects_Explosion = Assets.Sounds_Hit_Blunt2;

            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));
        }

        /// <summary>
        /// Called for each projectile; it creates a new animated sprite from the crusher rock asset
        /// every time.
        /// </summary>
        public override object GetProjectileModel()
        {
            return Graphics.GetAnimatedSprite(Game, "character/crusher/rock.xml", true, true);
        }
    }
}
