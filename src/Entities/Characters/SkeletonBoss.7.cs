using System;

namespace TALBETRA.Entities.Characters
{
    internal partial class SkeletonBoss : Boss
    {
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
        }
    }
}
