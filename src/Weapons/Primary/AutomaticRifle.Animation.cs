/*
 * Animates the front arm of a controllable Rupert while it reloads the automatic rifle. Each
 * frame, a reload timer counts down and the overall progress is split into parts using
 * ReloadAnimTimes. Each time a part boundary is crossed, ReloadAnimationPartChange is called, and
 * the arm2 node's rotation, X and ScaleX are interpolated by the current part's progress.
 */
using System;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Primary
{
	partial class AutomaticRifle : ProjectileWeapon
	{
		public override void UpdateAnimation(float dt)
		{
			base.UpdateAnimation(dt);

			if (!(SourceObject is TALBETRA.Entities.Characters.Rupert) || !(SourceObject as TALBETRA.Entities.Characters.Rupert).CanControl)
				return;

			if (!SourceObject.Model.Anim.NodeExists("armfront"))
				return;

			if (ReloadingAnimation && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special"))
			{
				if (ReloadTimer > 0)
					ReloadTimer = Math.Max(ReloadTimer - dt, 0f);

				// Progress rises from 0 to 1 as the timer drains; for example, a ReloadTime of 2
				// with 0.5 left gives 0.75.
				ReloadProgress = 1 - ReloadTimer / ReloadTime;

				// One long frame can pass several parts, and reaching progress 1 moves through
				// every remaining part.
				while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1 || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart]))
				{
					ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
					ReloadPart++;
					if (ReloadPart >= ReloadAnimTimes.Length)
						ReloadPartProgress = 1f;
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
					// ArmX is divided by the texture scale, so it is given in units before
					// scaling.
					SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmX * (1 / SourceObject.Model.Anim.Data.TextureScale);
					SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").ScaleX = ArmScaleX;
				}

				if (HideMag && SourceObject.Model.Anim.GetNode("armfront").GetNode("special").NodeExists("mag"))
					SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("mag")?.Hide();
			}

			// This applies to every frame, whether or not a reload is running.
			if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
				SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").X = 5 * (1 / SourceObject.Model.Anim.Data.TextureScale);
		}
	}
}
