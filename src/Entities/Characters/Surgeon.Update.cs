/*
 * Runs the surgeon boss's per-tick logic. It fades and pitches the looping sound by distance from
 * the camera centre. It moves the body between movement animation states and lets each arm aim,
 * stab or saw at players. It also turns the head toward the target. Once the boss is dead it only
 * lets the server hand the kill to a touching player. Sound pitch set by the saw check is read
 * back at the top of the next tick, so the steps depend on running in this order.
 */
using System;
using System.Linq;
using TALBETRA.Display;
using SFML.System;

namespace TALBETRA.Entities.Characters
{
	partial class Surgeon : Boss
	{
		public override void Update(float dt)
		{
			base.Update(dt);
			if (LoopSound != null)
			{
				// Loudness scales with distance from the screen centre: 600 px away gives 1 -
				// 600/1200 = 0.5, and 1200 px or more is held at the 0.01 floor.
				LoopSoundVolume = Utils.StepTo(LoopSoundVolume, LoopSoundVolumeTarget, 2 * dt);
				LoopSound.Volume = Audio.GetVolumeIncMaster(0) * LoopSoundVolume * Math.Max(1 - Math.Abs(Math.Abs(Game.Camera.X) + Game.Camera.Width / 2f - X) / 1200, 0.01f);
				LoopSoundPitchTarget = Audio.Pitch * LoopSoundPitch;
				LoopSound.Pitch = Utils.StepTo(LoopSound.Pitch, LoopSoundPitchTarget, 3 * dt);
			}

			if (IsDead())
			{
				// Only the server decides the finisher, and only while the death loop plays; the
				// first living, visible player whose body overlaps gets it, and break stops any
				// second player from also being chosen.
				if (Model.CurrentFrame == ANIM_DEATH_LOOP && Game.IsServer)
				{
					for (int i = 0; i < Game.Players.Count; i++)
					{
						if (Game.Players[i] != null && Game.Players[i].Character != null && !Game.Players[i].Character.IsDead() && Game.Players[i].Character.Visible)
						{
							if (IsCollidingWithBody(Game.Players[i].Character))
							{
								SetFinishingChar(Game.Players[i].Character);
								Model.SetFrame(ANIM_FINISH_HIM);
								if (MainBoss)
									Game.HUD.RemoveBossHealth(true, true);
								if (Game.Multiplayer)
									NetworkObjectEvent(NET_DEATH, (byte)i);
								break;
							}
						}
					}
				}
				
				return;
			}

			// Model frames 7, 8 and 9 keep their own animation, so movement, stop and idle
			// switching is skipped for them.
			if (!(Model.CurrentFrame == 7 || Model.CurrentFrame == 8 || Model.CurrentFrame == 9))
			{
				if (Leap)
				{
					// Without movement input, a leap still before its inner frame 32 jumps ahead
					// to frame 32.
					if (Model.CurrentFrame == G_ANIM_LEAP && Model.Anim.CurrentFrame < 32 && !(MoveLeft || MoveRight || MoveDown || MoveUp))
					{
						Model.Anim.SetFrame(32);
					}
				}
				else if (MoveLeft || MoveRight || MoveDown || MoveUp)
				{
					if (Model.CurrentFrame == G_ANIM_MOVE_START && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
					{
						Model.SetFrame(G_ANIM_MOVE);
					}
					else if (Model.CurrentFrame != G_ANIM_MOVE)
					{
						CanMove = false;
						Model.SetFrame(G_ANIM_MOVE_START);
					}
				}
				else
				{
					if (Model.CurrentFrame == G_ANIM_MOVE || Model.CurrentFrame == G_ANIM_MOVE_START)
					{
						// A stop from model frame 3 between inner frame 24 and one before the last
						// uses the second stop animation; otherwise the stop waits for the cycle's
						// last frame or frame 1, and until then the move animation keeps playing.
						if (Model.CurrentFrame == 3 && Model.Anim.CurrentFrame >= 24 && Model.Anim.CurrentFrame <= Model.Anim.TotalFrames - 1)
						{
							Model.SetFrame(G_ANIM_MOVE_STOP2);
						}
						else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames || Model.Anim.CurrentFrame == 1)
						{
							Model.SetFrame(G_ANIM_MOVE_STOP);
						}
					}
					else if (Model.CurrentFrame == G_ANIM_MOVE_STOP || Model.CurrentFrame == G_ANIM_MOVE_STOP2)
					{
						if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
							Model.SetFrame(G_ANIM_IDLE);
					}
					else
					{
						Model.SetFrame(G_ANIM_IDLE);
					}

					// A pending turn to anger only starts from model frame 1; it halts movement
					// and target facing and switches to frame 9.
					if (TurnAngry && Model.CurrentFrame == 1)
					{
						StopMoving();
						CanMove = false;
						TurnAngry = false;
						if (AI != null)
							AI.FaceTarget = false;
						Model.SetFrame(9);
					}
				}
			}

			if (Model.CurrentFrame == G_ANIM_MOVE || Model.CurrentFrame == G_ANIM_LEAP)
			{
				// Movement is allowed only in the middle of these animations: not in inner frames
				// 1–2, nor from 24 in the move cycle or from 35 in the leap.
				CanMove = !(Model.Anim.CurrentFrame <= 2 || (Model.CurrentFrame == G_ANIM_MOVE && Model.Anim.CurrentFrame >= 24) || (Model.CurrentFrame == G_ANIM_LEAP && Model.Anim.CurrentFrame >= 35));
			}

			if (!Attack)
				TimeSinceLastAttack += dt;

			if (AI != null)
			{
				HasTarget = AI.HasTarget();

				if (AI.Target != null)
					TargetPos = AI.Target.Position;
			}

			foreach (SurgeonArm arm in Arms)
			{
				// The node looked up depends on Angry, so the arm drives a different sprite in
				// each mode.
				AnimatedSprite anim = Model.Anim.GetNode(arm.Name, Angry);

				if (Model.CurrentFrame == 7)
				{
					if (arm.Rotation == arm.TargetRotation)
					{
						if (anim.Playing)
						{
							// In frame 7 each arm picks a new random target angle only after
							// reaching the previous one, so the swings chain one after another.
							arm.TargetRotation = Utils.RandomInt(5, 30) * (Utils.RandomInt(0, 1) == 1 ? 1 : -1);
							arm.RotateSpeed = Utils.RandomInt(45, 120);
						}
						else
						{
							arm.TargetRotation = Utils.RandomInt(10, 60) * (Utils.RandomInt(0, 1) == 1 ? 1 : -1);
							arm.RotateSpeed = Utils.RandomInt(180, 270);

							if (Math.Abs(arm.RotateSpeed - arm.TargetRotation) >= 60)
							{
								Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp, 0, 0.3f * Math.Max(1 - Math.Abs(Math.Abs(Game.Camera.X) + Game.Camera.Width / 2f - X) / 1200, 0.01f));
								Bleed(DamageType.STAB, new Vector2f(X - 60, Y + 40), 0.75f * Math.Max(1 - Math.Abs(Math.Abs(Game.Camera.X) + Game.Camera.Width / 2f - X) / 1200, 0.01f));
							}
						}
					}
				}
				else
				{
					if (Model.CurrentFrame == 8)
						arm.TargetRotation = 0;
					else
					{
						if (Model.CurrentFrame >= 9)
						{
							// In frames after 9, arm number 2 swings between -12 and 12 degrees at
							// 300 degrees per second; every other arm returns to 0.
							if (Model.CurrentFrame != 9 && arm.No == 2)
							{
								arm.RotateSpeed = 300;
								if (arm.Rotation == arm.TargetRotation)
									arm.TargetRotation = arm.TargetRotation == -12 ? 12 : -12;
							}
							else
							{
								arm.TargetRotation = 0;
							}
						}
						else
						{
							// Arms aim at a target only within 320 px horizontally and 200
							// vertically; when mirrored the angle is negated and shifted, so 30
							// becomes -210.
							if (HasTarget && Math.Abs(X - TargetPos.X) <= 320 && Math.Abs(Y - TargetPos.Y) <= 200)
							{
								if (ScaleX == 1)
									arm.TargetRotation = (float)Utils.GetAngle(Position, TargetPos, true);
								else
									arm.TargetRotation = -(float)Utils.GetAngle(Position, TargetPos, true) - 180;
							}
							else
							{
								arm.TargetRotation = arm.DefaultRotation;
							}
						}
					}
				}
				
				// Rotation advances before the null check, so arms without a sprite node still
				// track their targets.
				arm.Rotation = Utils.RotateTowards(arm.Rotation, arm.TargetRotation, arm.RotateSpeed * dt);

                if (anim == null)
                    continue;

                if (!Angry)
				{
					if (anim.Playing && Model.CurrentFrame != 7)
					{
						// arm.Frame still holds last tick's frame here, so a wrap back to frame 1
						// mid-attack resumes from the frame after it.
						if (anim.CurrentFrame == 1)
						{
							if (!Attack || arm.Frame == 20)
							{
								anim.GotoAndStop(1);

								if (arm.AttackTimer <= 0)
									arm.AttackTimer = ArmAttackgap.Random(1) / 100f;
							}
							else
							{
								anim.SetFrame(arm.Frame + 1, 0);
							}
						}
					}

					if (Attack)
					{
						if (!anim.Playing)
						{
							if (arm.AttackTimer > 0)
								arm.AttackTimer -= dt;

							if (arm.AttackTimer <= 0)
							{
								anim.GotoAndPlay(1);
								TimeSinceLastAttack = 0;
							}
						}
					}

					arm.Frame = anim.CurrentFrame;

					anim.Rotation = arm.Rotation;

					// Inner frame 9 is the stab frame: before model frame 7 it damages players,
					// otherwise it plays only the hit sound and blood.
					if (arm.Frame == 9)
					{
						if (Model.CurrentFrame < 7)
						{
							for (int i = 0; i < Game.Players.Count; i++)
							{
								if (Game.Players[i] != null && Game.Players[i].Character != null && Game.Players[i].Character.CanTakeDamage)
								{
									// Only players on the side the boss faces, or level with it,
									// are tested.
									if (!((ScaleX == 1 && Game.Players[i].Character.X < X) || (ScaleX == -1 && Game.Players[i].Character.X > X)))
									{
										// The hit test casts a ray along the arm from local x 60
										// to the arm's range, each end offset by the camera
										// position; a Vector2f result is the hit point.
										var check = Collision.RaycastAgainstPolygon(Game.Players[i].Character.Collision_Body, Game.Players[i].Character.Position, anim.LocalToGlobal(new Vector2f(60, 0))- Game.Camera.Position, anim.LocalToGlobal(new Vector2f(arm.Range, 0))- Game.Camera.Position);

										if (check is Vector2f)
										{
											Game.Players[i].Character.Damage(StabDamage, DamageType.STAB, this, (Vector2f)check);
											Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp, 0);
										}
									}
								}
							}
							TimeSinceLastAttack = 0;
						}
						else
						{
							Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp, 0, 0.3f * Math.Max(1 - Math.Abs(Math.Abs(Game.Camera.X) + Game.Camera.Width / 2f - X) / 1200, 0.01f));
							Bleed(DamageType.STAB, new Vector2f(X - 60, Y + 40), 0.75f * Math.Max(1 - Math.Abs(Math.Abs(Game.Camera.X) + Game.Camera.Width / 2f - X) / 1200, 0.01f));
						}
					}
				}
				else
				{
					if (Model.CurrentFrame != 9)
					{
						anim.Rotation = arm.Rotation;
						AnimatedSprite chainBoneSaw = Model.Anim.GetNode("chainBoneSaw");
						// This runs once per arm each tick, so with several arms the timer falls
						// by dt for each one.
						ChainSawDMGTimer -= dt;
						if (ChainSawDMGTimer <= 0 && chainBoneSaw != null)
						{
							bool hitSomething = false;
							for (int i = 0; i < Game.Players.Count; i++)
							{
								if (Game.Players[i] != null && Game.Players[i].Character != null && Game.Players[i].Character.CanTakeDamage)
								{
									if (!((ScaleX == 1 && Game.Players[i].Character.X < X) || (ScaleX == -1 && Game.Players[i].Character.X > X)))
									{
										var check = Collision.RaycastAgainstPolygon(Game.Players[i].Character.Collision_Body, Game.Players[i].Character.Position, chainBoneSaw.LocalToGlobal(new Vector2f(30, 0))- Game.Camera.Position, chainBoneSaw.LocalToGlobal(new Vector2f(108, 0))- Game.Camera.Position);

										if (check is Vector2f)
										{
											Game.Players[i].Character.Damage(ChainsawDamage, DamageType.SAW, this, (Vector2f)check);
											hitSomething = true;
											TimeSinceLastAttack = 0;
											// After a hit the saw waits 0.03 s before testing
											// again; without a hit the timer stays expired and the
											// test repeats every tick.
											ChainSawDMGTimer = 0.03f;
										}
									}
								}
							}
							if (hitSomething)
								Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp, 0, 0.1f, 0.5f);
							LoopSoundPitch = hitSomething ? 0.5f : 0.75f;
						}
					}
				}
			}

			// The head follows the target only before model frame 7 and otherwise turns back to 0,
			// at up to 360 degrees per second.
			if (Model.CurrentFrame < 7 && HasTarget)
			{
				if (ScaleX == 1)
					HeadRotationTarget = (float)Utils.GetAngle(Position, TargetPos, true);
				else
					HeadRotationTarget = -(float)Utils.GetAngle(Position, TargetPos, true) - 180;
			}
			else
			{
				HeadRotationTarget = 0;
			}
			HeadRotation = Utils.RotateTowards(HeadRotation, HeadRotationTarget, 360 * dt);
			if (Model.CurrentFrame != 9)
				Model.Anim.GetNode("head").Rotation = HeadRotation;
		}
	}
}
