/*
 * Applies damage to a Hugger, then picks its reaction. While it is latched onto a player,
 * accumulated damage can push it off; otherwise damage builds toward an angry state or triggers a
 * stagger.
 */
using System;
using SFML.System;

namespace TALBETRA.Entities.Characters
{
	internal partial class Hugger : Character
	{
		public override uint Damage(uint amount, uint damageType = 0u, object sourceObject = null, object hitObject = null)
		{
			if (sourceObject is BaseSurvivor)
			{
				// Survivor hits are scaled by 0.6 and rounded up, e.g. 10 becomes 6.
				amount = (uint)Math.Ceiling((float)amount * 0.6f);
			}
			base.Damage(amount, damageType, sourceObject, hitObject);
			if (OnPlayer != null)
			{
				DamageCount += amount;
				// Over 20% of HealthMax, so 101 damage against 500 HealthMax; only the server
				// decides.
				if ((float)DamageCount > (float)HealthMax * 0.2f && Game.IsServer)
				{
					DamageCount = 0u;
					if (!((object)OnPlayer as Rupert).OnHuggerGiveUp())
					{
						// The counter was already reset, so a refused give-up restarts the count.
						return Health;
					}
					ScaleX = 0f - OnPlayer.ScaleX;
					// Lands 350 units ahead of the player, facing back toward them.
					Position = new Vector2f(OnPlayer.X + 350f * OnPlayer.ScaleX, OnPlayer.Y);
					if (Game.Multiplayer && Game.IsServer)
					{
						NetworkObjectEvent(NET_PUSH_OFF);
					}
				}
			}
			else if (!IsDead())
			{
				if (Model.CurrentFrame == 7)
				{
					return Health;
				}
				if (!Angry)
				{
					DamageCount += amount;
				}
				// Counter grows only while calm; 40% of HealthMax triggers anger.
				if (!Angry && (float)DamageCount > (float)HealthMax * 0.4f)
				{
					DamageCount = 0u;
					Angry = true;
					if (Attacking)
					{
						StopAttacking();
						CanMove = true;
					}
				}
				else if (Health != 0u && Model.CurrentFrame != 4 && (Model.CurrentFrame != 6 || Model.Anim.CurrentFrame > 28) && !DamageType.CONSTANT(damageType) && OnPlayer == null && Model.CurrentFrame != 8 && (!(sourceObject is Character) || (sourceObject as Character).AI == null))
				{
					// Stagger: frame 3 leads to frame 6, others to frame 5.
					CanMove = false;
					Velocity = new Vector2f(0f, 0f);
					if (Model.CurrentFrame == 3)
					{
						Model.SetFrame(6);
						Audio.PlaySound("voice/hugger/grunt1.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), (float)Utils.RandomInt(90, 115) / 100f);
					}
					else
					{
						Model.SetFrame(5);
					}
				}
			}
			return Health;
		}
	}
}
