/*
 * Animates the tommy gun on its holder's rig each frame. It eases the bolt offset toward its
 * target and, while the holder is a controllable Rupert with an "armfront" node, writes that
 * offset to the bolt node. During reload it advances the timer through the ReloadAnimTimes
 * segments, calling ReloadAnimationPartChange once per crossed segment, then blends the second arm
 * within the current segment. It can also hide the magazine and pins the second hand in place.
 */
using SFML.Graphics;
using System;
using System.Linq;

namespace TALBETRA.Weapons.Primary
{
    partial class TommyGun : ProjectileWeapon
    {
        public override void UpdateAnimation(float dt)
        {
            base.UpdateAnimation(dt);
            if (BoltX != BoltXTarget)
            {
                // The bolt moves 500 units per second, so a 0.016 frame step moves it 8 units.
                BoltX = Utils.StepTo(BoltX, BoltXTarget, 500 * dt);
                // Reaching 10 resets the target to 0, so a kick to 10 springs back on its own.
                if (BoltX == BoltXTarget && BoltXTarget == 10)
                    BoltXTarget = 0;
            }
            if (SourceObject is TALBETRA.Entities.Characters.Rupert && (SourceObject as TALBETRA.Entities.Characters.Rupert).CanControl && SourceObject.Model.Anim.NodeExists("armfront"))
            {
                if (SourceObject.Model.Anim.GetNode("armfront").GetNode("special")?.GetNode("tommyGunBolt") != null)
                {
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("tommyGunBolt").X = BoltX;
                }
                if (ReloadingAnimation && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special"))
                {
                    if (ReloadTimer > 0)
                        ReloadTimer = Math.Max(ReloadTimer - dt, 0);
                    // Progress runs from 0 to 1; for example, ReloadTime 2 with 0.5 left gives
                    // 0.75.
                    ReloadProgress = 1 - ReloadTimer / ReloadTime;
                    // A loop rather than an if lets one long frame cross several segments.
                    // Progress 1 forces every remaining segment to finish.
                    while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1 || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart]))
                    {
                        ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
                        ReloadPart++;
                        if (ReloadPart >= ReloadAnimTimes.Length)
                            ReloadPartProgress = 1;
                        ReloadAnimationPartChange();
                    }
                    if (ReloadPart < ReloadAnimTimes.Length)
                        ReloadPartProgress = (ReloadProgress - ReloadPartLastCheck) / ReloadAnimTimes[ReloadPart];

                    if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                    {
                        ArmRot = Utils.LinearRotateTowards(ArmRotStart, ArmRotTarget, ReloadPartProgress, 0.002f);
                        ArmX = Utils.LinearRotateTowards(ArmXStart, ArmXTarget, ReloadPartProgress, 0.002f);
                        ArmScaleX = Utils.LinearRotateTowards(ArmScaleXStart, ArmScaleXTarget, ReloadPartProgress, 0.002f);
                        SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                        SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmX;
                        SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = ArmScaleX;
                    }
                    if (HideMag && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special") && SourceObject.Model.Anim.GetNode("armfront").GetNode("special").NodeExists("tommyGunMag"))
                    {
                        dynamic mag = SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("tommyGunMag");
                        if (mag != null)
                        {
                            mag.Hide();
                        }
                    }
                }
                if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
                {
                    // The (10, 4) offset is divided by TextureScale, so a scale of 2 yields (5,
                    // 2).
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new SFML.System.Vector2f(10, 4) * (1 / SourceObject.Model.Anim.Data.TextureScale);
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Rotation = -30;
                }
            }
        }
    }
}
