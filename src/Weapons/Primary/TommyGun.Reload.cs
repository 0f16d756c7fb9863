/*
 * Reload runs the base reload, then sets the arm, timer and reload-progress fields that start the
 * reloading animation, while EjectCasing resets the bolt after the base ejection.
 */
using SFML.System;
using TALBETRA.Entities.Characters;
namespace TALBETRA.Weapons.Primary
{
	internal partial class TommyGun : ProjectileWeapon
	{
		public override void Reload(bool syncOverNetwork = true)
		{
			base.Reload(syncOverNetwork);
			float angleOffset = 0f;
			// For Rupert, model frames 11 and 13 shift the grab angle by -90 or +90 degrees.
			if (SourceObject is Rupert)
			{
				if (base.SourceObject.Model.CurrentFrame == 11)
				{
					angleOffset = -90f;
				}
				else if (base.SourceObject.Model.CurrentFrame == 13)
				{
					angleOffset = 90f;
				}
			}
			// For example, an armfront rotation of 30 with no offset gives 45 - 30 = 15 before
			// LimitAngle.
			this.ArmRotGrabTarget = Utils.LimitAngle(45 + -base.SourceObject.Model.Anim.GetNode("armfront").Rotation + angleOffset);
			// A zero result falls back to 45 plus the offset.
			if (this.ArmRotGrabTarget == 0f)
			{
				this.ArmRotGrabTarget = 45f + angleOffset;
			}
			this.ArmRotStart = this.ArmRot;
			this.ArmXStart = this.ArmX;
			this.ArmXTarget = 8f;
			this.ArmScaleXTarget = 1.2f;
			this.ReloadTimer = this.ReloadTime;
			this.ReloadPart = 0;
			this.ReloadPartLastCheck = 0f;
			this.ReloadingAnimation = true;
		}

		public override void EjectCasing(Vector2f? ejectPos = null)
		{
			base.EjectCasing(ejectPos);
			// The bolt snaps back to 0 and then heads toward 10.
			this.BoltX = 0f;
			this.BoltXTarget = 10f;
		}
	}
}
