/*
 * Begins the rifle's reload animation: after the base reload, it records the arm's current
 * rotation and position as start values, sets grab targets, and resets the reload timer and
 * progress counters.
 */
using Microsoft.CSharp.RuntimeBinder;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Primary
{
    partial class AutomaticRifle : ProjectileWeapon
    {  
        public override void Reload(bool syncOverNetwork = true)
        {
            base.Reload(syncOverNetwork);

            float Offset = 0;
            if (SourceObject is Rupert)
            {
                // On a Rupert source, frames 11 and 13 shift the grab angle by -90 or 90 degrees.
                if (SourceObject.Model.CurrentFrame == 11) Offset = -90;
                else if (SourceObject.Model.CurrentFrame == 13) Offset = 90;
            }

            ArmRotGrabTarget = Utils.LimitAngle(45 + -SourceObject.Model.Anim.GetNode("armfront").Rotation + Offset);
            // A limited angle of exactly zero is replaced by 45 plus the offset.
            if (ArmRotGrabTarget == 0) ArmRotGrabTarget = 45 + Offset;

            ArmRotStart = ArmRot;
            ArmXStart = ArmX;
            ArmXTarget = 4 * 2f;
            ArmScaleXTarget = 1.15f;

            ReloadTimer = ReloadTime;

            ReloadPart = 0;
            ReloadPartLastCheck = 0;
            ReloadingAnimation = true;
        }
    }
}
