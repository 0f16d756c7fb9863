/*
 * Damage applies base damage, then makes a living zombie with legs stagger: it stops, loses
 * velocity and takes a knockdown frame picked by the side the hit came from. OnDeath drops worn
 * items before base death handling, then picks a death frame, may play a voice and refreshes body
 * parts.
 */
namespace TALBETRA.Entities.Characters
{
    internal partial class Zombie : Character
    {
        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            base.Damage(amount, damageType, sourceObject, hitObject);

            // Fire, acid and saw never cause a stagger; projectiles do so only with HeavyImpact,
            // and explosives do so even when StumbleOnDamage is off.
            if (Health != 0 && HasLegs() && (StumbleOnDamage || damageType == DamageType.EXPLOSIVE) && damageType != DamageType.FIRE && damageType != DamageType.ACID && damageType != DamageType.SAW && (!(hitObject is TALBETRA.Weapons.Projectile) || (hitObject as TALBETRA.Weapons.Projectile).HeavyImpact))
            {
                CanMove = false;
                Attacking = false;
                StopMoving();
                Velocity = new SFML.System.Vector2f(0, 0);

                // Leaves a knockdown already playing untouched, so repeated hits do not restart
                // it.
                if (Model.CurrentFrame != ANIM_KNOCKDOWN && Model.CurrentFrame != 21)
                {
                    // Frame 9 when the hit or source entity is behind the facing; e.g. ScaleX 1, X
                    // 100, hitter at 80 gives 9.
                    if (hitObject is Entity && (ScaleX == 1 && (hitObject as Entity).X < X || ScaleX == -1 && (hitObject as Entity).X > X) || sourceObject is Entity && (ScaleX == 1 && (sourceObject as Entity).X < X || ScaleX == -1 && (sourceObject as Entity).X > X))
                        Model.SetFrame(9);
                    else
                        Model.SetFrame(8);
                }
            }

            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            DropHat(null);

            if (DropFacewearOnDeath)
                DropFacewear(null);

            base.OnDeath(sourceObject, damageType);

            IgnoreEntityCollision = true;

            // Only a legless zombie not already crippled switches to the incapacitated frame.
            if (Model.CurrentFrame == 21)
                Model.SetFrame(21);
            else if (HasLegs())
                Model.SetFrame(ANIM_DEATH1);
            else if (Model.CurrentFrame != ANIM_CRIPPLED)
                Model.SetFrame(ANIM_INCAPACITATED);

            // With BodyParts[0] zero, the voice needs a nonzero roll and its pitch draws from
            // 100–120 instead of 60–120.
            if (HasVoice && (BodyParts[0] != 0 || Utils.RandomInt(0, 4) != 0))
                Audio.PlaySound((!(BodyParts[0] != 0 && (!HasLegs() || Utils.RandomInt(0, 2) != 0)) ? "voice/zombie/Zombie_Death5.ogg" : "voice/zombie/Zombie_Death3.ogg"), 3, 10, Utils.RandomInt(40, 50) / 100.0f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), Utils.RandomInt(BodyParts[0] == 0 ? 100 : 60, 120) / 100.0f);

            UpdateBodyParts();
        }
    }
}
