/*
 * Runs the Crusher's animation state machine on each animation tick. After the base update and a
 * death check, it chooses model sequences, plays sounds tied to exact animation frames, applies
 * melee damage during fixed frame windows, and throws rocks. The Angry flag splits it into two
 * sets of sequences: angry uses 5, 6, 7 and 9, and calm uses 1, 2, 3 and 4. PlaySFXThisFrame,
 * PlayedHitSound and ThrewRock persist between ticks, so a keyed sound or throw is not repeated
 * when the same animation frame lasts several ticks. The code also steers the AI through
 * FaceTarget, AttackTargetWhenInRange and CanMoveLeftAndRight.
 */
using System;

namespace TALBETRA.Entities.Characters
{
    internal partial class Crusher : Character
    {
        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            if (IsDead())
                return;

            // A locked, non-attacking sequence has reached its last frame, so movement is
            // unlocked. If that sequence was 9, the AI is re-armed to attack once the target is in
            // range.
            if (!CanMove && !Attacking && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
            {
                CanMove = true;
                if (Model.CurrentFrame == 9 && AI != null)
                    AI.AttackTargetWhenInRange = true;
            }

            if (Angry)
            {
                // While locked in sequence 5 or 9, the branches below are skipped, so the sequence
                // is not replaced by idle (6) or charge (7) before it finishes.
                if (!CanMove && (Model.CurrentFrame == 5 || Model.CurrentFrame == 9))
                {
                    if (Model.CurrentFrame == 5)
                    {
                        if (!PlaySFXThisFrame)
                        {
                            if (Model.Anim.CurrentFrame == 13)
                                Audio.PlaySound("voice/crusher/roar.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera) * 2f, 1f);
                            else if (Model.Anim.CurrentFrame == 35 || Model.Anim.CurrentFrame == 65)
                                Audio.PlaySound("weapons/melee/sfx_melee_hit_big_2.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X - (Model.Anim.CurrentFrame == 36 ? -244 : -352), this.Game.Camera) * 0.35f, Model.Anim.CurrentFrame == 65 ? 1.1f : 1.4f);
                        }
                        // Records whether this tick is a sound frame. For example, if frame 13
                        // spans two ticks, the roar plays once, and frame 14 clears the flag
                        // again.
                        PlaySFXThisFrame = (Model.Anim.CurrentFrame == 13 || Model.Anim.CurrentFrame == 35 || Model.Anim.CurrentFrame == 65);

                        if (Model.Anim.CurrentFrame == 73)
                        {
                            // The faceMask node position is local to the model. Its X is mirrored
                            // by ScaleX and added to the entity position to get the world spawn
                            // point.
                            SFML.System.Vector2f maskPosition = Model.Anim.GetNode("faceMask").PositionTransformed();
                            maskPosition = this.Position + new SFML.System.Vector2f(maskPosition.X * ScaleX, maskPosition.Y);
                            TALBETRA.Effects.Particles.Particle mask = TALBETRA.Effects.Particles.Particle.SpawnParticle(maskPosition, this.Game.Layer_Objects, this.Game, ObjectSpawnType.Character_Crusher_Mask, maskPosition.Y, new MinMax(0), new MinMax(0), new MinMax(0), 500f, false, true, -1, false, false, ObjectSpawnType.Invalid, true, -90f * ScaleX, -1, -1f, 100f, 255, 1f, true, false, null, null, false, default(SFML.System.Vector2f), 0f);
                            // Mirrors the spawned mask so it matches a left-facing crusher.
                            if (ScaleX == -1f)
                                mask.Model.ScaleX = ScaleX;
                        }
                        else if (AI != null && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                        {
                            // When sequence 5 ends, the AI resumes turning toward its target.
                            AI.FaceTarget = true;
                        }
                    }
                }
                else if (Attacking)
                {
                    // Frames 0 to 24 form the damage window, and DoAttackDamage is attempted on
                    // every tick inside it.
                    if (Model.Anim.CurrentFrame <= 24)
                    {
                        bool hit = DoAttackDamage(AttackDamageCharge, 1000, true);
                        if (hit)
                        {
                            // After a connect, the AI stops requesting attacks. PlayedHitSound
                            // keeps the pair of impact sounds from replaying on later ticks of the
                            // window.
                            if (AI != null)
                                AI.AttackTargetWhenInRange = false;
                            if (!PlayedHitSound)
                            {
                                Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera), 1f);
                                Audio.PlaySound("weapons/melee/sfx_melee_hit_big_3.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera), 1f);
                                PlayedHitSound = true;
                            }
                        }
                    }
                    else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        // At the end of the charge attack, both attack flags are cleared, the
                        // model returns to idle 6, and entity collision is restored.
                        Attack = false;
                        Attacking = false;
                        Model.SetFrame(6);
                        IgnoreEntityCollision = false;
                        if (AI != null)
                            AI.AttackTargetWhenInRange = false;
                    }
                }
                else if (IsMoving())
                {
                    Model.SetFrame(7);
                    // Entity collision is disabled during the charge, and re-enabled in the idle
                    // and attack-end paths.
                    IgnoreEntityCollision = true;

                    if (!PlaySFXThisFrame && (Model.Anim.CurrentFrame == 5 || Model.Anim.CurrentFrame == 13))
                        Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "weapons/melee/sfx_melee_hit_big_2.ogg" : "weapons/melee/sfx_melee_hit_big_3.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera) * 0.6f, Utils.RandomInt(60, 70) / 100f);
                    PlaySFXThisFrame = (Model.Anim.CurrentFrame == 5 || Model.Anim.CurrentFrame == 13);

                    // The target counts as in range within 400 units horizontally and under 200
                    // vertically. For example, X 1000 against 1350 with a Y gap of 50 passes:
                    // ChargeTargetX is stored, the attack is armed, and lateral AI movement is
                    // frozen.
                    if (AI != null && AI.Target != null && Math.Abs(this.X - AI.Target.X) <= 400 && Math.Abs(this.Y - AI.Target.Y) < 200)
                    {
                        ChargeTargetX = AI.Target.X;

                        if (AI != null)
                        {
                            AI.AttackTargetWhenInRange = true;
                            AI.CanMoveLeftAndRight = false;
                        }
                    }
                }
                else
                {
                    // Switches to idle only when not already in it, so the idle sequence is not
                    // restarted on every tick.
                    if (Model.CurrentFrame != 6)
                    {
                        Model.SetFrame(6);
                        IgnoreEntityCollision = false;
                    }
                }
            }
            else
            {
                // In the calm state, sequence 3 is a melee attack and sequence 4 is a rock throw.
                // Both run while Attacking or InThrowingRockRange is set.
                if ((Attacking || InThrowingRockRange) && (Model.CurrentFrame == 3 || Model.CurrentFrame == 4))
                {
                    if (Model.CurrentFrame == 3)
                    {
                        // Frames 47 to 50 are the damage window. The two blunt-hit sounds play
                        // only on frame 47 and only once per swing.
                        if (Model.Anim.CurrentFrame >= 47 && Model.Anim.CurrentFrame <= 50)
                        {
                            if (!PlayedHitSound && Model.Anim.CurrentFrame == 47)
                            {
                                Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera), 0.8f);
                                Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera), 1.25f);

                                PlayedHitSound = true;
                            }

                            DoAttackDamage(AttackDamage, 750, false);
                        }
                        else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                        {
                            // At the end of the swing, velocity is zeroed, movement is unlocked,
                            // and PlayedHitSound is reset for the next swing.
                            Velocity = default(SFML.System.Vector2f);
                            Attacking = false;
                            CanMove = true;
                            if (AI != null) AI.FaceTarget = true;
                            PlayedHitSound = false;
                        }
                    }
                    else if (Model.CurrentFrame == 4)
                    {
                        // The rock is released on frame 70. ThrewRock blocks a second throw if
                        // frame 70 lasts several ticks, and it is cleared when the sequence ends.
                        if (Model.Anim.CurrentFrame == 70 && !ThrewRock)
                        {
                            if (AI != null && AI.HasTarget())
                            {
                                // RockSpawnPos is a model-local offset, and its X is mirrored by
                                // ScaleX like the mask node.
                                SFML.System.Vector2f rockSpawnPosition = this.Position + new SFML.System.Vector2f(RockSpawnPos.X * ScaleX, RockSpawnPos.Y), targetPosition = AI.Target.Position;
                                // A rectangle body moves the aim up by half its height, from
                                // Position toward the body's middle. Up to 80 units of random
                                // scatter on each axis are then added.
                                if (AI.Target is CollisionEntity && (AI.Target as CollisionEntity).Collision_Body is SFML.Graphics.RectangleShape)
                                    targetPosition = targetPosition - new SFML.System.Vector2f(0, (AI.Target as CollisionEntity).Collision_Body.Size.Y / 2);
                                targetPosition += new SFML.System.Vector2f(Utils.RandomInt(-80, 80), Utils.RandomInt(-80, 80));
                                float angle = RockThrower.CalculateAngle(rockSpawnPosition, targetPosition, false);
                                int ownerNetworkId = RockThrower.Fire(rockSpawnPosition, angle, targetPosition);
                                ThrewRock = true;
                                // The server sends the angle, both positions and the network id,
                                // cast to Int16, so clients can replay the same throw.
                                if (Game.IsServer)
                                    NetworkObjectEvent(NET_THROW_ROCK, new object[] { angle, rockSpawnPosition.X, rockSpawnPosition.Y, targetPosition.X, targetPosition.Y, (Int16)ownerNetworkId });
                            }
                        }
                        else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                        {
                            ThrewRock = false;
                            Attacking = false;
                            CanMove = true;
                            // If CheckAttack does not start another attack, the model falls back
                            // to walk (2) or idle (1).
                            if (!CheckAttack())
                            {
                                if (IsMoving())
                                    Model.SetFrame(2);
                                else
                                    Model.SetFrame(1);
                            }
                            if (AI != null) AI.FaceTarget = true;
                        }
                    }
                }
                else if (IsMoving())
                {
                    Model.SetFrame(2);

                    if (!PlaySFXThisFrame && (Model.Anim.CurrentFrame == 13 || Model.Anim.CurrentFrame == 45))
                        Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "weapons/melee/sfx_melee_hit_big_2.ogg" : "weapons/melee/sfx_melee_hit_big_3.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, this.Game.Camera) * 0.15f, Utils.RandomInt(50, 60) / 100f);
                    PlaySFXThisFrame = (Model.Anim.CurrentFrame == 13 || Model.Anim.CurrentFrame == 45);
                }
                else
                {
                    // Idle also clears Attacking, so an attack flag left set outside sequences 3
                    // and 4 does not carry over.
                    Attacking = false;
                    Model.SetFrame(1);
                }
            }
        }
    }
}
