/*
 * Animates the rifle on its holder's model each frame. After a delay, it swings the lever node
 * through a two-half pump, ejecting a casing and playing a sound at the midpoint. Otherwise it
 * steps the rear arm through the timed reload phases. Both paths turn a countdown timer into 0–1
 * progress and interpolate a rotation from a start value toward a target.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Linq;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA;

namespace TALBETRA.Weapons.Primary
{
    partial class LeverActionRifle : ProjectileWeapon
    {
        #region Animation
        public override void UpdateAnimation(float dt)
        {
            // Only a controllable Rupert is animated; any other holder leaves the nodes untouched.
            if (!(SourceObject is Rupert && (SourceObject as Rupert).CanControl))
                return;

            if (!SourceObject.Model.Anim.NodeExists("armfront"))
                return;

            // Pumping runs only while the lever hasn't reached its target, the delay has elapsed,
            // and the armfront/special/lever node chain exists.
            if (LeverRot != LeverRotTarget && PumpDelayCount >= PumpDelay && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special") && SourceObject.Model.Anim.GetNode("armfront").GetNode("special").NodeExists("lever"))
            {
                // StartedPump is a one-shot flag, so the start sound plays once per cycle.
                if (StartedPump)
                {
                    Audio.PlaySound("weapons/ShotgunPumpStart.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), 1);
                    StartedPump = false;
                }


                if (PumpTimer > 0)
                    PumpTimer = Math.Max(PumpTimer - dt, 0);

                // For example, PumpTime 0.4 with PumpTimer 0.1 left gives progress 0.75.
                PumpProgress = 1 - (PumpTimer / PumpTime);

                // At halfway the lever reverses: the old target becomes the start and the target
                // becomes 0, so the second half swings it back.
                if(PumpPart == 0 && PumpProgress >= .5)
                {
                    PumpPart = 1;
                    LeverRotStart = LeverRotTarget;
                    LeverRotTarget = 0;
                    EjectCasing();
                    Audio.PlaySound("weapons/ShotgunPumpEnd.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), 1);
                }

                if(PumpPart == 1 && PumpProgress >= 1)
                {
                    // Setting the start to the target makes LeverRot equal the target, which ends
                    // this branch on the next frame.
                    LeverRotStart = LeverRotTarget;
                    if (ShootAfterPump && (SourceObject as Character).IsPlayer())
                        (SourceObject as Rupert).Shoot = true;
                }

                LeverRot = Utils.LinearInterpolate(LeverRotStart, LeverRotTarget, PumpProgress);
                SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("lever").Rotation = LeverRot;

                if (SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                {
                    // The arm follows the lever at a tenth of its rotation, and its offset is
                    // divided by the texture scale.
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = -LeverRot / 10 * (1 / SourceObject.Model.Anim.Data.TextureScale);
                    ArmRot = -(LeverRot / 10);
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                }
            }
            else if(LeverRot != LeverRotTarget && PumpDelayCount < PumpDelay)
                PumpDelayCount += dt;
            else
            {
                if (ReloadingAnimation && SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                {
                    // The reload counts as interruptible only while the arm is rotated past zero.
                    ReloadInterruptible = ArmRot > 0;
                    
                    if (ReloadTimer > 0)
                        ReloadTimer = Math.Max(ReloadTimer - dt, 0);

                    ReloadProgress = 1 - (ReloadTimer / ReloadTime);

                    // This is a loop so that one long frame can pass several phases.
                    // ReloadAnimTimes holds fractions of the total, and ReloadPartLastCheck sums
                    // the fractions already passed. With times {0.3, 0.7} and progress 0.5, the
                    // part becomes 1 and its progress is (0.5−0.3)/0.7 ≈ 0.29. Full progress
                    // forces the loop through every remaining phase.
                    while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1 || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart]))
                    {
                        ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
                        ReloadPart++;
                        if(ReloadPart >= ReloadAnimTimes.Length)
                            ReloadPartProgress = 1;
                        ReloadAnimationPartChange();
                    }

                    if (ReloadPart < ReloadAnimTimes.Length)
                        ReloadPartProgress = (ReloadProgress - ReloadPartLastCheck) / ReloadAnimTimes[ReloadPart];

                    ArmRot = Utils.LinearRotateTowards(ArmRotStart, ArmRotTarget, ReloadPartProgress);
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;

                    // A negative rotation shifts the arm by half the angle, a positive one by 15%:
                    // −20 gives 10, and 20 gives 3.
                    if (ArmRot < 0)
                        ArmXTarget = -ArmRot / 2;
                    else
                        ArmXTarget = ArmRot * 0.15f;

                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmXTarget * (1 / SourceObject.Model.Anim.Data.TextureScale);
                }
            }

            // The hand is re-pinned to a fixed offset after every update that passes the early
            // checks.
            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new Vector2f(10, -5) * (1 / SourceObject.Model.Anim.Data.TextureScale);
        }
        #endregion

    }
}
