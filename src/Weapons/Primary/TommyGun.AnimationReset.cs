/*
 * Restores the tommy gun's resting pose: after the base reset it detaches any inserted magazine
 * node, then, if the model has "armfront", sets "arm2" from the stored arm values and "hand2" to a
 * fixed grip.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA;

namespace TALBETRA.Weapons.Primary
{
	internal partial class TommyGun : ProjectileWeapon
	{
		public override void ResetAnimation()
		{
			base.ResetAnimation();
			if (this.InsertMag != null && this.InsertMag.Parent != null)
			{
				this.InsertMag.Parent.RemoveChild(this.InsertMag, false, true);
				// Clearing the field lets a repeated reset skip removal.
				this.InsertMag = null;
			}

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
				// The (10, 4) offset is divided by TextureScale, so a scale of 2 gives (5, 2).
				SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new Vector2f(10f, 4f) * (1 / SourceObject.Model.Anim.Data.TextureScale);
				SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Rotation = -30;
			}
		}
	}
}
