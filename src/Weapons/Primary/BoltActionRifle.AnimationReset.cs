/*
 * Returns the rifle's arm pose to rest after an animation by detaching any attached magazine
 * object, then resetting the front arm's rotation, offset and scale and the hand's position.
 */
using SFML.Window;
using SFML.Graphics;
using SFML.System;
using Microsoft.CSharp;

namespace TALBETRA.Weapons.Primary
{
    partial class BoltActionRifle : ProjectileWeapon
    {
        public override void ResetAnimation()
        {
            // The base reset runs first, so the rifle-specific pose set below takes precedence.
            base.ResetAnimation();
            if (InsertMag != null)
            {
                if (InsertMag.Parent != null)
                {
                    // InsertMag is cleared only when it has a parent.
                    InsertMag.Parent.RemoveChild(InsertMag, false, true);
                    InsertMag = null;
                }
            }
            // Without an armfront node there is nothing to pose.
            if (!SourceObject.Model.Anim.NodeExists("armfront"))
            {
                return;
            }
            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                // The offset is scaled by the reciprocal of the texture scale, like the hand
                // position below.
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmXTarget * (1 / SourceObject.Model.Anim.Data.TextureScale);
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = 1;
            }
            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new SFML.System.Vector2f(5f, -5f) * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }
        }
    }
}
