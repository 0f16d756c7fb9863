/*
 * Returns the rifle's animated rig to its rest pose by detaching any magazine being inserted, then
 * resetting the front arm's nodes when the model has them.
 */
namespace TALBETRA.Weapons.Primary
{
    /// <summary>
    /// Represents a projectile weapon.
    /// </summary>
    partial class AutomaticRifle : ProjectileWeapon
    {
        public override void ResetAnimation()
        {
            base.ResetAnimation();

            // A magazine without a parent keeps its InsertMag reference.
            if (InsertMag != null && InsertMag.Parent != null)
            {
                InsertMag.Parent.RemoveChild(InsertMag, false, true);
                InsertMag = null;
            }
            
            // Without "armfront" there are no child nodes to reset.
            if (!SourceObject.Model.Anim.NodeExists("armfront"))
                return;
            
            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmXTarget;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = 1;
            }
            
            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
            {
                // The offset of 5 is multiplied by the reciprocal of TextureScale, so a scale of
                // 0.5 gives X = 10.
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").X = 5 * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }
        }
    }
}
