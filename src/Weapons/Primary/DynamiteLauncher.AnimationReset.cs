/*
 * Returns the launcher's arm and stick animation to a neutral pose by zeroing current, start and
 * target values and resetting the back-arm and second-hand nodes where the model has them.
 */
using SFML.System;

namespace TALBETRA.Weapons.Primary
{
    partial class DynamiteLauncher : ProjectileWeapon
    {
        public override void ResetAnimation()
        {
            base.ResetAnimation();
            
            ArmRot = 0;
            ArmX = 0;
            
            ArmRotTarget = 0;
            ArmXTarget = 0;
            ArmScaleXTarget = 0;
            ArmRotStart = 0;
            ArmXStart = 0;

            if (SourceObject.Model.Anim.GetNode("armback") != null)
            {
                SourceObject.Model.Anim.GetNode("armback").Position = new Vector2f(0, 0);
                SourceObject.Model.Anim.GetNode("armback").ScaleX = 1;
            }
            if (SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2") != null)
            {
                // Dividing by TextureScale keeps the offset constant on screen; a TextureScale of
                // 0.5 puts the hand at -50.
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new Vector2f(0, -25 * (1 / SourceObject.Model.Anim.Data.TextureScale));
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Rotation = -180;
            }

            // With no ammo, the stick is collapsed by zeroing its vertical scale and target.
            if (Ammo == 0)
            {
                StickScaleY = 0;
                StickScaleYTarget = 0;
            }
        }
    }
}
