using System;
using SFML.System;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Characters
{
    partial class Goliath : Boss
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

                if (MainBoss && Game.Level.Mode == Levels.GameMode.BaseDefence)
                    Particle.SpawnParticle(new Vector2f(X, Y), Game.Layer_Objects, Game, (object)ObjectSpawnType.Object_TreasureChest, Y, new MinMax(0), new MinMax(-1200, -1000), Utils.RandomInt(0, 1) == 0 ? new MinMax(-700, -600) : new MinMax(600, 700), 500f);
                else if (MainBoss)
                {
                    Audio.PlayMusic(Assets.Music_RoamRandom(), 0, true, true, 1f, 0.6f, true);
                    (Game.OverworldLevel as Levels.OverMap)?.Goliath?.Kill();

                    for (int p = 0; p < Game.Players.Count; p++)
                    {
                        if (Game.Players[p]?.SaveData == null) continue;

                        Game.Players[p].Progress.KilledGoliath = true;
                        Game.Players[p].Progress.KilledGoliathAtDiff = Game.DifficutlyLowestThisLevel;

                        int bossKillCount = Game.Players[p].Progress.BossKillCount();
                        Game.Players[p].Perks.p4_1 = true;
                        if (bossKillCount >= 2) Game.Players[p].Perks.p4_2 = true;
                        if (bossKillCount >= 3) Game.Players[p].Perks.p4_3 = true;
                        if (bossKillCount >= 4) Game.Players[p].Perks.p4_4 = true;
                    }

                    Game.AIManager.KilledBoss(ObjectSpawnType.Character_Goliath, Position);
                    DropHeart();
                }
            }
        }
    }
}
