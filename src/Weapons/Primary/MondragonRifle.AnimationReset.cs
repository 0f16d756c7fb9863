/*
 * Extends the base animation reset for this rifle by detaching any inserted magazine node and
 * restoring the front arm and hand nodes to fixed pose values.
 */
using SFML.System;
using SFML.Graphics;


namespace TALBETRA.Weapons.Primary
{
    partial class MondragonRifle : ProjectileWeapon
    {
        public override void ResetAnimation()
        {
            base.ResetAnimation();

            // Only a magazine still attached to a parent is detached and its reference cleared;
            // one without a parent is left as is.
            if (InsertMag != null && InsertMag.Parent != null)
            {
                InsertMag.Parent.RemoveChild(InsertMag, false, true);
                // Don't need to dispose really since it has no texture
                InsertMag = null;
            }

            // Resets position
            if (SourceObject.Model.Anim.NodeExists("armfront"))
            {
                if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                {
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                    // Dividing by the texture scale turns the target offset into node units, so a
                    // scale of 2 halves ArmXTarget.
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmXTarget * (1 / SourceObject.Model.Anim.Data.TextureScale);
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = 1;
                }
                if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new Vector2f(7f, -4f) * (1 / SourceObject.Model.Anim.Data.TextureScale);
                
            }
        }
    }
}
