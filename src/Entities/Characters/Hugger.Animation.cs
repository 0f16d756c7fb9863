/*
 * Runs the Hugger's per-tick animation. Nothing updates while OnPlayer is set. A finished death
 * pose is frozen and the corpse fade starts. Otherwise the model frame is chosen from the running,
 * attacking, moving or idle state, and sounds and melee hits fire on set animation frames.
 */
#pragma warning disable CS1998
using System;

namespace TALBETRA.Entities.Characters
{
	partial class Hugger : Character
	{
		public override void AnimationUpdate(object sender, EventArgs e)
		{
			if (OnPlayer != null) return;
			
			base.AnimationUpdate(sender, e);
			
			if (IsDead())
			{
				if (!CorpseDisapearStarted && Parent != null && !RemoveOnDeath)
				{
					// Once death frame 6 reaches animation frame 15, both the body and the legs
					// node are held at 15 before the fade delay begins.
					if (Model.CurrentFrame == 6 && Model.Anim.CurrentFrame >= 15)
					{
						IgnoreEntityCollision = true;
						Model.Anim.GotoAndStop(15);
						Model.Anim.GetNode("legs").GotoAndStop(15);
						UpdateNodes();
						StartCorpseDisapearDelay(false);
					}
				}
			}
			else
			{
				if (!CanMove && !Attacking && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
				{
					CanMove = true;
				}

				if (Running)
				{
					if (Model.CurrentFrame != 3 && CanMove)
					{
						Model.SetFrame(3);
					}

					if (Model.CurrentFrame == 3 && Model.Anim.CurrentFrame == 25)
					{
						Audio.PlayRandomSound(Assets.Sounds_HuggerGrunt, 3, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera) * 0.75f, Utils.RandomInt(100, 110) / 100f);
					}
				}
				else if (Attacking)
				{
					if (!PlaySFXThisFrame && (Model.Anim.CurrentFrame == 5 || Model.Anim.CurrentFrame == 32))
					{
						Audio.PlayRandomSound(Assets.Sounds_HuggerAttack, 3, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera) * 0.8f, 1f);
					}

					// Remembers whether this tick was on frame 5 or 32, so each attack sound plays
					// once even if a frame repeats across ticks.
					PlaySFXThisFrame = Model.Anim.CurrentFrame == 5 || Model.Anim.CurrentFrame == 32;

					// Frames 8 and 34 land the two strikes, each with a random hit pitch of about
					// 0.80 to 1.15.
					if (Model.Anim.CurrentFrame == 8 || Model.Anim.CurrentFrame == 34)
                    {
						Melee.SoundEffect_HitPitchMulti = Utils.RandomInt(80, 115) / 100f;
						Melee.Attack((int)ScaleX, true, -1f, 1f, false, false, -1);
					}
					else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames || (IsTryingToMove() && Model.Anim.CurrentFrame == 19))
					{
						// Reached at the last frame, or at frame 19 when trying to move, so
						// movement can cut off the second strike.
						Attacking = false;
						CanMove = true;
						if (!Attack)
						{
							Model.SetFrame(1);
						}
					}
				}
				else if (IsMoving())
				{
					Model.SetFrame(2);
				}
				else
				{
                    // Idle returns to frame 1 after walking or running, or once any other
                    // animation ends.
                    if (Model.CurrentFrame == 2 || Model.CurrentFrame == 3 || Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        Model.SetFrame(1);
                    }
                }

				UpdateNodes();
			}
		}
	}
}
