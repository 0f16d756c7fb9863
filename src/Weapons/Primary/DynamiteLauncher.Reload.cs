/*
 * Begins a reload by resetting the arm animation values and the reload timer; an interrupt only
 * flags a shot to follow the reload, optionally syncing that over the network.
 */
using SFML.System;

namespace TALBETRA.Weapons.Primary
{
    partial class DynamiteLauncher : ProjectileWeapon
    {
        public static new SFML.System.Vector2f WeaponOffset = new SFML.System.Vector2f(-38.4f, -12f);

        public override void Reload(bool syncOverNetwork = true)
        {
            // Repeat calls during a reload are ignored, so the timers are not restarted.
            if (Reloading) return;

            base.Reload(syncOverNetwork);
            ReloadDelayCount = ReloadDelay;
            // Uses rotation 0 when there is no animation or no armback node.
            ArmRotStart = SourceObject.Model.Anim?.GetNode("armback") == null ? 0 : SourceObject.Model.Anim.GetNode("armback").Rotation;
            ArmRot = ArmRotStart;

            ArmX = 0;
            ArmXStart = 0;
            ArmScaleXTarget = 0;
            // The target rotation depends on the frame: 11 gives 0, 13 gives 25, and any other
            // frame gives 75.
            if (SourceObject.Model.CurrentFrame == 11) ArmRotTarget = 0;
            else if (SourceObject.Model.CurrentFrame == 13) ArmRotTarget = 25;
            else ArmRotTarget = 75;

            ReloadTimer = ReloadTime;
            ReloadPart = 0;
            ReloadPartLastCheck = 0;
            ReloadingAnimation = true;

            LoadSFX = false;
        }

        public override void ReloadInterrupt(bool syncOverNetwork)
        {
            ShootAfterReload = true;
            if (syncOverNetwork) NetworkObjectEvent((int)ObjectEnum.WeaponReloadInterrupt, true);
        }
    }
}
