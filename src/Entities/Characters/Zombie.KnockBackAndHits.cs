/*
 * Handles a zombie's reactions to being knocked back, struck while surfing, and colliding with
 * entities or walls. KnockBack runs the base behaviour and may then put the zombie into a
 * knockdown pose, which SurfingHit relies on before dealing damage and updating surf-level
 * scoring. HasLegs gates the knockdown.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Levels;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Entities.Objects;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
        public override void KnockBack(Vector2f amount, bool knockBackAnim = true, bool ignoreKnockBackMultiplier = false, bool syncOverNetwork = true)
        {
            base.KnockBack(amount, knockBackAnim, ignoreKnockBackMultiplier, true);

            // The knockdown pose is skipped for dead or legless zombies, those already on the
            // crippled frame, and those that cannot be knocked back.
            if (knockBackAnim && !IsDead() && HasLegs() && Model.CurrentFrame != ANIM_CRIPPLED && CanBeKnockedBack)
            {
                Attacking = false;
                CanMove = false;
                StopMoving();
                // Facing comes from the sign of the velocity after the base knockback: an X
                // velocity of -3 gives ScaleX 1.
                ScaleX = Velocity.X < 0 ? 1 : -1;
                IgnoreEntityCollision = true;
                if (AI != null)
                    AI.FaceTarget = false;
                Model.SetFrame(ANIM_KNOCKDOWN);
            }
        }

        public void SurfingHit(Entity player, Vector2f knockBack, bool syncOverNetwork = true)
        {
            if (IsDead())
                return;
            IgnoreLevelBoundaries = false;
            KnockBack(knockBack, true, false, true);
            // HealthMax is passed as the damage amount.
            Damage(HealthMax, 0, player);
            Audio.PlaySound("weapons/melee/sfx_melee_hit_big_2.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1f);
            // Hit count and score only change while the surf level has not ended; the player is
            // assumed to be a Rupert.
            if (Game.Level is SurfLevel && !(Game.Level as SurfLevel).Ended)
            {
                (Game.Level as SurfLevel).TotalZombieHits++;
                Game.HUD.IncPlayerScore((player as Rupert).PlayerNo, 1, false);
            }
            if (syncOverNetwork)
                NetworkObjectEvent(NET_SURFING_HIT, new object[] { (short)player.NetworkID, knockBack.X, knockBack.Y });
        }

        public override void HitEntity(CollisionEntity entity)
        {
            base.HitEntity(entity);
            // In Normal mode, hitting a crate or TNT crate clears the Y-axis movement restriction.
            if (AI != null && AI.DontMoveOnYAxisUntilDistance != 0 && Game.Level.Mode == GameMode.Normal && (entity is Crate || entity is TNTCrate))
            {
                AI.DontMoveOnYAxisUntilDistance = 0;
            }
        }

        public override void HitWall()
        {
            base.HitWall();
            if (AI != null && Game.Level.Mode == GameMode.BaseDefence && AI.Target is BaseObject) //Helps to stops the rapid see-sawing where the enemy can't decide which way to kick
                AI.AttackingWall = 1;
        }

        public bool HasLegs()
        {
            // A zero in BodyParts slot 2 counts as having no legs.
            return BodyParts[2] != 0;
        }
    }
}
