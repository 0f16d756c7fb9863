/*
 * Runs once per animation tick to pick the zombie's model animation and to decide when it may
 * move. A dead zombie leaves the collision list once its death clip reaches the last frame; on the
 * server it also sends a removal event and leaves the network update list. A living zombie is held
 * in place by any non-locomotion animation until that clip ends. Otherwise it attacks, walks,
 * crawls or idles, and most paths finish by calling UpdateBodyParts.
 */
using System;
using SFML.System;

namespace TALBETRA.Entities.Characters;

internal partial class Zombie : Character
{
	public override void AnimationUpdate(object sender, EventArgs e)
	{
		base.AnimationUpdate(sender, e);
		// Culling applies only under a Layer: the model shows within 200 units past either camera
		// edge, with the negated camera X as the left edge.
		if ((object)Parent is TALBETRA.Display.Layer)
		{
			Model.Visible = X > -Game.Camera.X - 200f && X < -Game.Camera.X + Game.Camera.Width + 200f;
		}
		if (IsDead())
		{
			// Clearing InCollisionList afterwards makes this removal run only once; later ticks
			// fall through to the else branch.
			if (InCollisionList && Model.Anim.CurrentFrame == Model.Anim.TotalFrames && Game.Level != null)
			{
				Game.Level.RemoveFromCollisionList(this);
				InCollisionList = false;
				Velocity = default(Vector2f);
				if (Game.IsServer)
				{
					// The removal event carries the model frame, cast to byte, plus the X and Y
					// position.
					object[] netData = new object[3]
					{
						(byte)Model.CurrentFrame,
						X,
						Y
					};
					NetworkObjectEvent(NET_REMOVE_FROM_NETLIST, netData);
					RemoveFromNetworkUpdateList();
				}
				if (Model.Anim.Playing)
				{
					Model.Anim.Stop();
				}
			}
			else if (Model.Anim.Playing)
			{
				UpdateBodyParts();
			}
			return;
		}
		if (Model.CurrentFrame == 21)
		{
			UpdateBodyParts();
			return;
		}
		// Frames 3, 4 and ANIM_CRAWL are exempt, so looping locomotion never blocks here; other
		// clips keep CanMove false until their last frame.
		if (!CanMove && !Attacking && !(Model.CurrentFrame == 3 || Model.CurrentFrame == 4 || Model.CurrentFrame == ANIM_CRAWL))
		{
			if (Model.Anim.OnLastFrame())
			{
				CanMove = true;
				if (Model.CurrentFrame == ANIM_KNOCKDOWN || Model.CurrentFrame == 8 || Model.CurrentFrame == 8 || Model.CurrentFrame == 22)
				{
					IgnoreEntityCollision = false;
					if (AI != null)
					{
						AI.FaceTarget = true;
					}
				}
			}
			else
			{
				UpdateBodyParts();
				return;
			}
		}
		if (Attacking)
		{
			if (Model.Anim.CurrentFrame == 9)
			{
				// The melee hit fires on clip frame 9; with HandFront below 4, its pitch is
				// randomized between 0.75 and 1.40.
				if (HandFront < 4)
				{
					Melee.SoundEffect_HitPitchMulti = (float)Utils.RandomInt(75, 140) / 100f;
				}
				Melee.Attack((int)ScaleX, true, -1f, 1f, false, false, -1);
			}
			else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
			{
				Attacking = false;
				CanMove = true;
				Velocity = default(Vector2f);
				if (HasLegs())
				{
					Model.SetFrame(4);
				}
				else
				{
					Model.SetFrame(ANIM_CRAWL);
				}
			}
		}
		else if (IsTryingToMove())
		{
			if (HasLegs())
			{
				if (Running)
				{
					Model.SetFrame(4);
				}
				else
				{
					Model.SetFrame(3);
					// Within these walk frame ranges velocity is zeroed and movement is blocked,
					// giving a stop-start gait.
					if ((Model.Anim.CurrentFrame >= 17 && Model.Anim.CurrentFrame <= 28) || (Model.Anim.CurrentFrame >= 49 && Model.Anim.CurrentFrame <= 60))
					{
						Velocity = default(Vector2f);
						CanMove = false;
					}
					else
					{
						CanMove = true;
					}
				}
			}
			else
			{
				Model.SetFrame(ANIM_CRAWL);
				// If BodyParts[4] is zero the crawl jumps to frame 41, and if [3] is zero it goes
				// back to 0; returning early skips UpdateBodyParts for this tick.
				if (BodyParts[3] != 0 || BodyParts[4] != 0)
				{
					if (BodyParts[4] == 0 && Model.Anim.CurrentFrame <= 40)
					{
						Model.Anim.GotoAndPlay(41);
						return;
					}
					if (BodyParts[3] == 0 && Model.Anim.CurrentFrame >= 41)
					{
						Model.Anim.GotoAndPlay(0);
						return;
					}
				}
				if ((Model.Anim.CurrentFrame >= 30 && Model.Anim.CurrentFrame <= 40) || (Model.Anim.CurrentFrame >= 70 && Model.Anim.CurrentFrame <= 80))
				{
					Velocity = default(Vector2f);
					CanMove = false;
				}
				else
				{
					CanMove = true;
				}
			}
		}
		else if (HasLegs())
		{
			// Frame 2 is left as it is when idle; any other frame switches to frame 1.
			if (Model.CurrentFrame != 2)
			{
				Model.SetFrame(1);
			}
		}
		else
		{
			Model.SetFrame(ANIM_INCAPACITATED);
		}
		UpdateBodyParts();
	}
}
