/*
 * Runs a bolt-action rifle's shot and reload start by setting animation targets, timers and
 * progress counters that other code advances. Fire blocks or queues shots while the bolt is back
 * or a reload runs, and pulls the bolt after a successful base shot.
 */
using SFML.Graphics;
using SFML.System;
using System.Collections.Generic;

namespace TALBETRA.Weapons.Primary
{
    partial class BoltActionRifle : ProjectileWeapon
    {
        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // A press while the bolt cycles is queued in ShootAfterPump; only remote multiplayer
            // shots pass on.
            if (Fired || Reloading)
            {
                if (!Reloading)
                    ShootAfterPump = true;

                if (!Game.Multiplayer || SourceObject.BelongsToClient == Game.ClientNo) return -2;
            }

            ShootAfterPump = false;

            netID = base.Fire(pos, direction, targetPos, projInfo, netID: netID);

            // Results of -2 or lower mean no shot happened, so the bolt stays put.
            if (netID <= -2) return netID;

            PullBolt();
            return netID;
        }

        private void PullBolt()
        {
            PumpDelayCount = 0;

            ArmRotTarget = -15;
            // Start values let the animation blend from the current pose.
            ArmRotStart = ArmRot;

            ArmXTarget = -5;
            ArmXStart = ArmX;

            EjectedCasing = false;
            Fired = true;
            PumpTimer = PumpTime;
            PumpPart = 0;

            AnimPartLastCheck = 0;
            ReloadPart = 0;
            ReloadProgress = 0;
            AnimPartProgress = 0;
        }

        public override void Reload(bool syncOverNetwork = true)
        {
            if (Reloading) return;
            base.Reload(syncOverNetwork);

            ArmRotGrabTarget = CalculateArmGrabPos();
            ArmRotTarget = ArmRotGrabTarget;
            ArmRotStart = ArmRot;

            // The X offset scales the grab angle, e.g. -20 gives -3.
            ArmXTarget = ArmRotTarget * .15f; 
            ArmXStart = ArmX;

            ShootAfterPump = false;

            ReloadTimer = ReloadTime;
            ReloadPart = 0;
            AnimPartLastCheck = 0;
            ReloadProgress = 0;
            AnimPartProgress = 0;
            ReloadingAnimation = true;
            Fired = false;

            if (SourceObject.Model.Anim.GetNode("armfront")?.GetNode("arm2") != null)
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = 1;
        }
    }
}
