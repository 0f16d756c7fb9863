/*
 * Restores the rifle's front-arm pose after the inherited animation reset, setting the arm and
 * hand nodes only when the model contains them.
 */
using SFML.System;

namespace TALBETRA.Weapons.Primary
{
    partial class LeverActionRifle : ProjectileWeapon
    {
        public override void ResetAnimation()
        {
            base.ResetAnimation();
            if (SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                // Multiplying by the inverse texture scale converts ArmXTarget into node units; at
                // TextureScale 2, a target of 8 gives X 4.
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmXTarget * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }
            if (SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
            {
                // The same inverse scaling applies here: at TextureScale 2, the hand sits at (5,
                // -2.5).
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new Vector2f(10, -5) * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }
        }
    }
}
