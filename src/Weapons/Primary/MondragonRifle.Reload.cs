/*
 * Begins a rifle reload after the base reload, aiming the arm toward a grab angle, offset and
 * scale, and resetting the timer and progress fields that drive the reload animation.
 */
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Primary
{
    partial class MondragonRifle : ProjectileWeapon
    {
        public override void Reload(bool syncOverNetwork = true)
        {
            base.Reload(syncOverNetwork);

            float angle = 0;
            // Rupert sources shift the grab angle by -90 on frame 11 or by 90 on frame 13.
            if(SourceObject is Rupert)
            {
                if(SourceObject.Model.CurrentFrame == 11)
                {
                    angle = -90;
                }
                else
                {
                    if (SourceObject.Model.CurrentFrame == 13)
                        angle = 90;
                }
            }
            ArmRotGrabTarget = Utils.LimitAngle(45 + -SourceObject.Model.Anim.GetNode("armfront").Rotation + angle);
            // A limited result of exactly 0 falls back to 45 plus that shift.
            if (ArmRotGrabTarget == 0)
                ArmRotGrabTarget = 45 + angle;

            ArmRotStart = ArmRot;
            ArmXStart = ArmX;
            ArmXTarget = 8;
            ArmScaleXTarget = 1.15f;

            // The timer restarts at the full reload time, and the progress counters restart at
            // zero.
            ReloadTimer = ReloadTime;
            ReloadPart = 0;
            ReloadPartLastCheck = 0;
            ReloadingAnimation = true;
        }
    }
}
