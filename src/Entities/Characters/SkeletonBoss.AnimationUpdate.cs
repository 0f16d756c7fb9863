using System;

namespace TALBETRA.Entities.Characters
{
    internal partial class SkeletonBoss : Boss
    {
        public override void OnAdded()
        {
            base.OnAdded();

            // His arms are drawn, stepped and hit in the level with him (and go with it), hidden
            // until he wakes.
            ArmFront.Visible = ArmBack.Visible = Visible;
            Parent.AddChild(ArmFront);
            Parent.AddChild(ArmBack);
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            // The finishing move has played: it holds its last frame and the finisher is let go,
            // as the other bosses do; the story boss's kill is kept in every player's progress.
            if (IsDead() && Model.CurrentFrame == ANIM_DEATH && Model.Anim.CurrentFrame == Model.Anim.TotalFrames && FinishingChar != null)
            {
                Model.Anim.GotoAndStop(Model.Anim.TotalFrames);
                LetFinisherGo();

                if (MainBoss && Game.Level.Mode != Levels.GameMode.BaseDefence)
                {
                    Audio.PlayMusic(Assets.Music_RoamRandom(), 0, true, true, 1f, 0.6f, true);

                    for (int p = 0; p < Game.Players.Count; p++)
                    {
                        if (Game.Players[p]?.SaveData == null) continue;

                        Game.Players[p].Progress.KilledSkeleton = true;
                        Game.Players[p].Progress.KillSkeletonAtDiff = Game.DifficutlyLowestThisLevel;
                    }

                    Game.AIManager.KilledBoss(ObjectSpawnType.Character_SkeletonBoss, Position);
                }
            }
            else if (!IsDead())
            {
                // Retract sinks him from whatever he plays; at its end he hides until the AI calls
                // Return, whose reverse play ends back on his idle.
                if (Retrating == 1 && Model.CurrentFrame != ANIM_RETRACT)
                    Model.SetFrame(ANIM_RETRACT);
                else if (Model.CurrentFrame == ANIM_RETRACT)
                {
                    if (Retrating == 1 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        Model.Anim.Stop();
                        Visible = false;
                    }
                    else if (Retrating == -1 && Model.Anim.CurrentFrame == 1)
                    {
                        Retrating = 0;
                        Model.SetFrame(ANIM_IDLE);
                    }
                }
                // The lean plays forward into the lean idle, and back to the idle once the AI
                // stops leaning him (from wherever it is, as Damage does).
                else if (Model.CurrentFrame == ANIM_LEAN)
                {
                    if (Model.Anim.CurrentFrame == (Model.Anim.PlayInReverse ? 1 : Model.Anim.TotalFrames))
                        Model.SetFrame(Model.Anim.PlayInReverse ? ANIM_IDLE : ANIM_LEAN_IDLE);
                    else
                        Model.Anim.PlayInReverse = !LeanForward;
                }
                else if (Model.CurrentFrame == ANIM_LEAN_IDLE && !LeanForward)
                {
                    Model.GotoAndStop(ANIM_LEAN);
                    Model.Anim.GotoAndPlay(Model.Anim.TotalFrames);
                }
                // Frame 20 is where the head lands.
                else if (Model.CurrentFrame == ANIM_HEAD_SMASH && Model.Anim.CurrentFrame == 20)
                    HeadSmashAttack();
                else if (Model.CurrentFrame == ANIM_IDLE || Model.CurrentFrame == ANIM_RISE && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    Model.SetFrame(SmashHead ? ANIM_HEAD_SMASH : LeanForward ? ANIM_LEAN : ANIM_IDLE);

                // His arms show and hide with him (until they have fallen off) and follow his body.
                if (!ArmFront.Dead)
                    ArmFront.Visible = Visible;
                if (!ArmBack.Dead)
                    ArmBack.Visible = Visible;
                UpdateArmPos();
            }
        }
    }
}
