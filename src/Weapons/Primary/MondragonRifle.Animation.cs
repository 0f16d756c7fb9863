/*
 * Each frame, while the controllable Rupert holds this rifle, advances the reload timer, steps
 * through the reload animation parts and blends the front arm's rotation, X offset and horizontal
 * scale within the current part. ReloadAnimationPartChange runs once per crossed part boundary,
 * before the blend reads the start and target fields. During reload, mag2 is hidden when HideMag
 * is set, and hand2 is placed at a fixed offset every frame.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SFML.Window;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Primary
{
    partial class MondragonRifle : ProjectileWeapon
    {
        public override void UpdateAnimation(float dt)
        {
            // Base animation runs first, so the node changes below override it for this frame.
            base.UpdateAnimation(dt);

            if (SourceObject is Rupert && (SourceObject as Rupert).CanControl)
            {
                if (SourceObject.Model.Anim.NodeExists("armfront"))
                {
                    if (ReloadingAnimation && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special"))
                    {
                        #region reload
                        // Clamped at zero so ReloadProgress stays within 0 to 1; e.g. ReloadTime 2
                        // and ReloadTimer 0.5 give 0.75.
                        if (ReloadTimer > 0)
                            ReloadTimer = Math.Max(ReloadTimer - dt, 0);
                        ReloadProgress = 1 - ReloadTimer / ReloadTime;

                        // Can cross several parts in one frame. With times {0.3, 0.4, 0.3} and
                        // progress 0.75, parts 0 and 1 finish (LastCheck reaches 0.7) and part 2
                        // does not (needs 1.0). A progress of exactly 1 finishes every remaining
                        // part.
                        while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1 || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart]))
                        {
                            ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
                            ReloadPart++;

                            // last transition
                            if (ReloadPart >= ReloadAnimTimes.Length)
                                ReloadPartProgress = 1;

                            ReloadAnimationPartChange();
                        }
                        // Skipped after the last part so the index stays in range; continuing the
                        // example, part progress is (0.75 - 0.7) / 0.3, about 0.17.
                        if (ReloadPart < ReloadAnimTimes.Length)
                            ReloadPartProgress = (ReloadProgress - ReloadPartLastCheck) / ReloadAnimTimes[ReloadPart];

                        // Animation stuff
                        if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                        {
                            ArmRot = Utils.LinearRotateTowards(ArmRotStart, ArmRotTarget, ReloadPartProgress, 0.002f);
                            ArmX = Utils.LinearRotateTowards(ArmXStart, ArmXTarget, ReloadPartProgress, 0.002f);
                            ArmScaleX = Utils.LinearRotateTowards(ArmScaleXStart, ArmScaleXTarget, ReloadPartProgress, 0.002f);
                            SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                            SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmX * (1 / SourceObject.Model.Anim.Data.TextureScale);
                            SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = ArmScaleX;
                        }

                        #region hide/show mag
                        if (HideMag && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special") && SourceObject.Model.Anim.GetNode("armfront").GetNode("special").NodeExists("mag2"))
                        {
                            dynamic mag = SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("mag2");

                            if (mag != null)
                            {
                                mag.Hide();
                            }
                        }
                        #endregion
                        #endregion
                    }
                    #region Hand ejection position and scale
                    // Runs whether or not a reload is in progress.
                    if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
                    {
                        dynamic hand = SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2");

                        hand.Position = new Vector2f(7, -4) * (1 / SourceObject.Model.Anim.Data.TextureScale);
                    }
                    #endregion
                }
            }
        }
    }
}
