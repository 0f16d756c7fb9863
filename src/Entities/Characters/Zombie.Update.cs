/*
 * Runs the zombie's per-frame logic. After the base update, it applies any decapitation or
 * crippling queued for this frame, then stops early while dead or mid-animation. Otherwise it
 * starts a random attack when Attack is set and turns the aim angle toward the AI target, rotating
 * arms and head during certain frames. Each queued flag is cleared once applied, so it acts only
 * once.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Window;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
        public override void Update(float dt)
        {
            base.Update(dt);

            // A nonzero NextFrameDecap holds the frame to switch to; damaging by the full Health
            // kills the zombie before the head slot is cleared.
            if (NextFrameDecap != 0)
            {
                Damage(Health, 0, null, null);
                BodyParts[0] = 0;
                Model.SetFrame(NextFrameDecap);
                UpdateBodyParts();
                NextFrameDecap = 0;
            }

            if (NextFrameCripple)
            {
                // Crippling stops walking, lowers speed values and drops entity collision; AI
                // facing is turned off only when an AI exists.
                BodyParts[2] = 0;
                CanMove = false;
                SpeedMax = 100;
                Acc = 400;
                Friction = 600;
                IgnoreEntityCollision = true;
                if (AI != null) AI.LookAtTargetEnabled = false;
                if (Model.CurrentFrame == 21)
                {
                    // Reset anim if lost legs while transitioning to crawling
                    Model.SetFrame(21);
                    LegColor = Color.White;
                }
                else
                    Model.SetFrame(ANIM_CRIPPLED);
                UpdateBodyParts();
                NextFrameCripple = false;
            }

            // Returns while dead, in frame 21, or when the zombie cannot move, is not attacking
            // and has an animation other than frames 3, 4 or crawl still playing.
            if (IsDead() || Model.CurrentFrame == 21 ||
                (!CanMove && !Attacking && !Model.Anim.OnLastFrame() &&
                 !(Model.CurrentFrame == 3 || Model.CurrentFrame == 4 || Model.CurrentFrame == ANIM_CRAWL)))
                return;

            if (Attack && !Attacking)
            {
                Attacking = true;
                CanMove = false;
                
                // RandomInt(0, 2) feeds a three-way branch where 0 and 1 pick frames 5 and 6 and
                // any other value picks 7; legless zombies always use the crawl attack.
                var act = Utils.RandomInt(0, 2);
                if (HasVoice)
                    Audio.PlaySound("voice/zombie/Zombie_Death2.ogg", 3, 10, Utils.RandomInt(35, 50) / 100f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), Utils.RandomInt(55, 120) / 100f);
                if (!HasLegs())
                    Model.SetFrame(ANIM_CRAWL_ATTACK);
                else if (act == 0) // Lunge
                    Model.SetFrame(5);
                else if (act == 1) // Vomit
                    Model.SetFrame(6);
                else
                    Model.SetFrame(7);
                
            }

            if (AI != null)
            {
                if (AI.Target != null)
                {
                    // A zero AimAngleTarget means no aim yet, so AimAngle is first set from the
                    // facing side.
                    if (AimAngleTarget == 0)
                        AimAngle = ScaleX > 0 ? 0 : 180;

                    AimAngleTarget = (float)Utils.GetAngle(Position, AI.Target.Position, true);

                    // Angles strictly between 45 and 135 degrees from horizontal snap to the
                    // nearest diagonal: -60 becomes -45 and -100 becomes -135, while exactly ±90
                    // is left unchanged.
                    if (AimAngleTarget < -45 && AimAngleTarget > -90)
                        AimAngleTarget = -45;
                    else if (AimAngleTarget > -135 && AimAngleTarget < -90)
                        AimAngleTarget = -135;
                    else if (AimAngleTarget > 45 && AimAngleTarget < 90)
                        AimAngleTarget = 45;
                    else if (AimAngleTarget < 135 && AimAngleTarget > 90)
                        AimAngleTarget = 135;
                }
                else if (AI.HasWaypoint)
                    AimAngleTarget = ScaleX == 1 ? 0 : 180;
                else if (AimAngleTarget != 0)
                    AimAngleTarget = 0;
            }

            if (AimAngleTarget != 0)
            {
                // During frames 5 to 7 the turn rate is double ArmRotateSpeed, scaled by dt.
                AimAngle = Utils.LinearRotateTowards(AimAngle, AimAngleTarget, (Model.CurrentFrame >= 5 && Model.CurrentFrame <= 7 ? ArmRotateSpeed*2 : ArmRotateSpeed) * dt, 0.002f);
            }

            if (AimAngleTarget != 0 && (Model.CurrentFrame == 4 || (Model.CurrentFrame >= 5 && Model.CurrentFrame <= 7))) {
                if (AimArmsAtTarget) {
                    // When ScaleX is not 1 the angle is mirrored as -angle - 180, so 30 becomes
                    // -210.
                    Model.Anim.GetNode("armfront").Rotation = ScaleX == 1 ? AimAngle : -AimAngle - 180;
                    Model.Anim.GetNode("armback").Rotation = ScaleX == 1 ? AimAngle : -AimAngle - 180;
                }
                // The head uses AimAngleTarget directly rather than the smoothed AimAngle.
                Model.Anim.GetNode("head").Rotation = ScaleX == 1 ? AimAngleTarget : -AimAngleTarget - 180;
            }
        }
    }
}
