/*
 * Fire and reload behaviour for a lever-action rifle. Firing while the lever is still cycling
 * queues the shot for after the pump, and a successful shot starts a new lever cycle. Reload
 * swings the arm toward a grab position, and interrupting it resets the arm and the model's arm2
 * node.
 */
using SFML.Graphics;
using SFML.System;
using System.Collections.Generic;
using TALBETRA;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Primary
{
    internal partial class LeverActionRifle : ProjectileWeapon
    {
        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            PumpTime = PumpTimeDefault;
            // A nonzero LeverRot means the lever is still moving from the previous shot.
            if (LeverRot != 0)
            {
                // Player is trying to shoot faster than reload time, shoot immediately after pump is done
                ShootAfterPump = true;
                // Shortens the pump by 0.05 and clamps the timer to it, so the queued shot comes
                // sooner.
                PumpTime -= 0.05f;
                if (PumpTimer > PumpTime)
                    PumpTimer = PumpTime;
                // A locally owned shooter stops here with -2, but a remote client's shot still
                // reaches base.Fire.
                if (!Game.Multiplayer || SourceObject.BelongsToClient == Game.ClientNo)
                    return -2;
            }
            ShootAfterPump = false;
            netID = base.Fire(pos, direction, targetPos, projInfo, netID);
            // Results of -2 or less are passed back unchanged and start no lever cycle.
            if (netID <= -2)
                return netID;
            else
            {
                // The cycle starts only when the lever is fully at rest, moving from LeverRot
                // toward LeverRotMin.
                if (LeverRot == 0 && LeverRotTarget == 0)
                {
                    PumpDelayCount = 0;

                    PumpTimer = PumpTime;
                    PumpPart = 0;

                    LeverRotStart = LeverRot;
                    LeverRotTarget = LeverRotMin;

                    StartedPump = true;
                }
                return netID;
            }
        }

        public override void Reload(bool syncOverNetwork = true)
        {
            base.Reload(syncOverNetwork);
            ArmRotStart = ArmRot;
            ArmRotTarget = CalculateArmGrabPos();
            ReloadTimer = ReloadTime;
            ReloadPart = 0;

            ReloadPartLastCheck = 0;
            ReloadingAnimation = true;
        }

        public override void ReloadInterrupt(bool syncOverNetwork)
        {
            base.ReloadInterrupt(syncOverNetwork);
            ArmRot = 0;
            ArmRotStart = 0;

            ReloadTimer = 0;
            ReloadingAnimation = false;

            // These lookups are guarded so that models without the nodes skip the visual reset.
            if (SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = 0;
            }
        }
    }
}
