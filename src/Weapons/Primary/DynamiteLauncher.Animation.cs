/*
 * Runs the per-frame animation of the dynamite launcher held by a controllable Rupert. It counts
 * down the rocket-jump window, eases the launcher stick's scale and drives a reload animation
 * split into parts that moves the back arm and pushes the character's aim offset. Reload progress
 * comes from ReloadTimer against ReloadTime. Each boundary crossed in ReloadAnimTimes advances
 * ReloadPart and calls ReloadAnimationPartChange. Once reloading ends, the aim offset steps back
 * to zero, a queued shot fires when it gets there, and the second hand is shown or hidden.
 */
using System;
using SFML.Window;
using SFML.System;
using SFML.Graphics;
using Lidgren.Network;
using static TALBETRA.Utils;

namespace TALBETRA.Weapons.Primary
{
    partial class DynamiteLauncher : ProjectileWeapon
    {
        public override void UpdateAnimation(float dt)
        {
            base.UpdateAnimation(dt);

            if (CheckingRocketJumps && RocketJumpTicker > 0)
            {
                // If the ticker would reach or pass zero this frame, the jump count and direction
                // are cleared together with it.
                if (RocketJumpTicker - dt <= 0)
                {
                    RocketJumpTicker = 0;
                    RocketJumps = 0;
                    RocketJumpDir = 0;
                }
                else RocketJumpTicker -= dt;
            }
            // Everything below casts SourceObject to Rupert and reads the armfront node, and this
            // return keeps both valid.
            if (!(SourceObject is Entities.Characters.Rupert && (SourceObject as Entities.Characters.Rupert).CanControl) || !SourceObject.Model.Anim.NodeExists("armfront")) return;
            if (StickScaleY != StickScaleYTarget)
            {
                StickScaleY = LinearInterpolate(StickScaleY, StickScaleYTarget, 10f * dt, true, 0.01f, true);
                // While LoadSFX is true the close sound does not play again, so it sounds once as
                // the stick shrinks to 0.2.
                if (!LoadSFX && StickScaleY <= .2f) { Audio.PlaySound("weapons/shotgunClose.ogg", 0, -1, 1.25f * Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), RandomInt(50, 60) / 100f); LoadSFX = true; };
            }
            SourceObject.Model.Anim.GetNode("armfront").GetNode("special")?.GetNode("launcher")?.GetNode("stick")?.SetScale(1, StickScaleY);

            if (ReloadingAnimation)
            {
                if (ReloadDelayCount > 0)
                {
                    ReloadDelayCount -= dt;
                    if (ReloadDelayCount <= 0)
                    {
                        ReloadDelayCount = 0;
                        // The ternary's result is thrown away and only its assignment to ArmXStart
                        // matters. When the character faces left, the aim angle is mirrored first.
                        _ = SourceObject.ScaleX == 1 ? ArmXStart = (SourceObject as Entities.Characters.Rupert).AimAngle : ArmXStart = LimitAngle(-(SourceObject as Entities.Characters.Rupert).AimAngle - 180);
                        ArmRotStart = ArmXStart;
                        ArmRot = ArmRotStart;
                    }
                }
                // When the delay runs out above, this block also runs in the same frame.
                if (ReloadDelayCount <= 0)
                {
                    if (ReloadTimer > 0) ReloadTimer = Math.Max(ReloadTimer - dt, 0);

                    ReloadProgress = 1 - (ReloadTimer / ReloadTime);

                    // Several parts can close in one frame. If the parts are 0.2 and 0.3 and
                    // progress jumps from 0.1 to 0.6, ReloadPart goes up by two and
                    // ReloadPartLastCheck becomes 0.5. At progress 1, every remaining part is
                    // closed, so each change callback still runs.
                    while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1 || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart]))
                    {
                        ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
                        ReloadPart++;
                        if (ReloadPart >= ReloadAnimTimes.Length) ReloadPartProgress = 1;
                        ReloadAnimationPartChange();
                    }
                    // This gives progress within the current part. At 0.6 with a last check of 0.5
                    // and a part length of 0.25, the result is 0.4.
                    if (ReloadPart < ReloadAnimTimes.Length) ReloadPartProgress = (ReloadProgress - ReloadPartLastCheck) / ReloadAnimTimes[ReloadPart];

                    if (ReloadPart < 6 && !(SourceObject.Model.Anim.CurrentFrame == 11 || SourceObject.Model.Anim.CurrentFrame == 13))
                    {
                        // Facing right with an aim of 50, the offset target is 70 - 30 = 40. Below
                        // 20 it stays at 70.
                        if ((SourceObject as Entities.Characters.Rupert).ScaleX > 0) (SourceObject as Entities.Characters.Rupert).AimAngleOffsetTarget = (SourceObject as Entities.Characters.Rupert).AimAngle >= 20 ? 70 - ((SourceObject as Entities.Characters.Rupert).AimAngle - 20) : 70;
                        else if ((SourceObject as Entities.Characters.Rupert).ScaleX < 0) (SourceObject as Entities.Characters.Rupert).AimAngleOffsetTarget = (SourceObject as Entities.Characters.Rupert).AimAngle > 0 && (SourceObject as Entities.Characters.Rupert).AimAngle <= 160 ? 70 - Math.Abs((SourceObject as Entities.Characters.Rupert).AimAngle - 160) : 70;
                    }

                    // From part 6 on, the back arm points 12 degrees below the total aim. Parts 2
                    // to 5 use 90 degrees below.
                    if (ReloadPart >= 6) ArmRotTarget = SourceObject.ScaleX > 0 ? LimitAngle((SourceObject as Entities.Characters.Rupert).AimAngleTotal - 12) : LimitAngle(-(SourceObject as Entities.Characters.Rupert).AimAngleTotal - 180 - 12);
                    else if (ReloadPart >= 2) ArmRotTarget = SourceObject.ScaleX > 0 ? LimitAngle((SourceObject as Entities.Characters.Rupert).AimAngleTotal - (ReloadPart >= 6 ? 82 : 90)) : LimitAngle(LimitAngle(-(SourceObject as Entities.Characters.Rupert).AimAngleTotal - 180) - (ReloadPart >= 6 ? 82 : 90));

                    // Rotation and reach follow part progress from the start values captured when
                    // the delay ended. Scale instead eases each frame.
                    if (ArmRot != ArmRotTarget) ArmRot = LinearRotateTowards(ArmRotStart, ArmRotTarget, ReloadPartProgress, 0.002f);
                    if (ArmX != ArmXTarget) ArmX = LinearRotateTowards(ArmXStart, ArmXTarget, ReloadPartProgress, 0.002f);
                    if (ArmScaleX != ArmScaleXTarget) ArmScaleX = LinearInterpolate(ArmScaleX, ArmScaleXTarget, 10f * dt, true, 0.001f, true);

                    if (SourceObject.Model.Anim.GetNode("armback") != null)
                    {
                        SourceObject.Model.Anim.GetNode("armback").Rotation = ArmRot;
                        SourceObject.Model.Anim.GetNode("armback").Position = GetPointInDirection(new Vector2f(), ArmRot, ArmX);
                        SourceObject.Model.Anim.GetNode("armback").ScaleX = ArmScaleX;
                    }
                }
            }

            // The offset decays at 200 degrees per second, so an offset of 70 takes 0.35 s.
            if ((!ReloadingAnimation || ReloadPart >= 6) && (SourceObject as Entities.Characters.Rupert).AimAngleOffset != 0) (SourceObject as Entities.Characters.Rupert).AimAngleOffset = StepTo((SourceObject as Entities.Characters.Rupert).AimAngleOffset, 0, 200f * dt);
            // Only the owning client, or any player in local multiplayer, fires the queued shot,
            // and only after the offset is back to zero.
            if (!ReloadingAnimation && ShootAfterReload && (Game.LocalMultiplayer || (SourceObject as Entities.Characters.Rupert).BelongsToClient == Game.ClientNo) && (SourceObject as Entities.Characters.Rupert).AimAngleOffset == 0) (SourceObject as Entities.Characters.Rupert).Shoot = true;

            if (SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2") != null)
            {
                if ((!ReloadingAnimation || ReloadDelayCount > 0) && (SourceObject as Entities.Characters.Rupert).AimAngleOffset <= 0)
                {
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Show();
                    // The hand's offset is divided by the texture scale so that it stays the same
                    // size on screen.
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new Vector2f(0, -25 * (1 / SourceObject.Model.Anim.Data.TextureScale));
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Rotation = -180;
                }
                else SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Hide();
            }
        }
    }
}
