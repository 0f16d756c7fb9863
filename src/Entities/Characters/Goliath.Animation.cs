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
            // The punch lands on frame 20 on the players and AI survivors in front of him, as far as
            // GoliathAI attacks from (320 across, 142 up or down); its sound plays once a punch.
            else if (Model.CurrentFrame == ANIM_MELEE)
            {
                if (Model.Anim.CurrentFrame == 20)
                    for (int i = 0; i < Game.Players.Count + Game.AISurvivors.Count; i++)
                    {
                        PhysicalEntity t = i < Game.Players.Count ? Game.Players[i]?.Character : Game.AISurvivors[i - Game.Players.Count];
                        if (t == null || !t.CanTakeDamage || t.IsDead() || (t.X - X) * ScaleX < 0 || Math.Abs(t.X - X) > 320f || Math.Abs(t.Y - Y) > 142f) continue;
                        t.Damage(PunchDamage, 0, this);
                        if (PlayedPunchSound == 0) Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "weapons/melee/sfx_melee_hit_big_2.ogg" : "weapons/melee/sfx_melee_hit_big_3.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.2f, 0.9f);
                        PlayedPunchSound = 1;
                    }
                else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                {
                    Attacking = false;
                    Model.SetFrame(ANIM_WALK);
                }
            }
            // The meal over, the server has him spit out what he ate (Update spits it at his target)
            else if (Model.CurrentFrame == ANIM_EAT && Model.Anim.CurrentFrame == Model.Anim.TotalFrames && Game.IsServer)
            {
                CalculateObjectsToSpit(EatingChar);
                NeedsToSpitOut = true;
                StartSpitting();
            }
            // All spat out, he walks and faces his target again
            else if (Model.CurrentFrame == ANIM_SPIT && Model.Anim.CurrentFrame == Model.Anim.TotalFrames && !NeedsToSpitOut)
            {
                CanMove = true;
                if (AI != null) AI.FaceTarget = true;
                Model.SetFrame(ANIM_WALK);
            }
            // Running, he walks at RunAnimFrameLength; a step (frames 1 and 24) sends out his shockwave
            else if (Model.CurrentFrame == ANIM_WALK)
            {
                if (Running) Model.Anim.FrameLength = RunAnimFrameLength;
                if (ShockwaveOnStep != 0 && (Model.Anim.CurrentFrame == 1 || Model.Anim.CurrentFrame == 24)) Shockwave(new Vector2f());
            }
        }
    }
}
