/*
 * Drives the FatBoss's frame-by-frame behaviour from its animation. Each tick runs the base
 * update, then branches on whether the boss is dead. While dead and on model frame 7, set
 * sub-animation frames play the finishing-move hits and blood. At frame 110 control goes back to
 * the finishing character, and if this is the main boss, progress, perks, a heart drop and an
 * achievement are awarded. While alive, the model frame picks the tired, jump or punch behaviour,
 * whose frames fire sounds, landing effects and area damage to players and, in base-defence mode,
 * AI survivors. PlaySFXThisFrame carries over between ticks so a sound keyed to one frame is not
 * repeated while that frame persists.
 */
using System;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using System.Timers;
using TALBETRA.Display;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Characters;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using Steamworks;

namespace TALBETRA.Entities.Characters
{
    internal partial class FatBoss : Boss
  {
       /// <summary>
       /// Sender and event args are not read; all behaviour keys off Model.CurrentFrame (which
       /// animation is showing) and Model.Anim.CurrentFrame (position within it), so effects are
       /// tied to frames rather than to elapsed time.
       /// </summary>
       public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            // In the dead branch only model frame 7 has frame-driven logic, but the body node is
            // pinned to frame 4 on every dead tick.
            if (IsDead())
            {
                if (Model.CurrentFrame == 7)
                {
                    // Frame 26 is the finishing blow: a music sting, a heavy hit sound and an
                    // instant-death bleed 122 units above the boss position.
                    if (Model.Anim.CurrentFrame == 26)
                    {
                        Audio.PlaySound(Assets.Music_Boss_FinishHimHit, 1, -1, 1f, 1f);
                        Audio.PlaySound("weapons/melee/sfx_melee_hit_big_1.ogg", 0, -1, 1.2f, 1.4f);
                        Bleed(DamageType.INSTANT_DEATH, Position + new Vector2f(0f, -122f), 1f);
                    }
                    else if (Model.Anim.CurrentFrame == 110 && FinishingChar != null)
                    {
                        // At frame 110 the finishing character gets its animation restarted and
                        // its visibility, control, damage and movement back; clearing the
                        // reference stops this block and the player-node updates below from
                        // running again for the same kill.
                        FinishingChar.Model.Anim.GotoAndPlay(1);
                        FinishingChar.Visible = true;
                        FinishingChar.CanControl = true;
                        FinishingChar.CanTakeDamage = true;
                        FinishingChar.CanMove = true;
                        FinishingChar = null;

                        // In base defence the main boss instead launches a treasure chest upward
                        // (vertical speed -1200 to -1000) toward a random side (horizontal -700 to
                        // -600 or 600 to 700); the progress and achievement code below does not
                        // run in that mode.
                        if(MainBoss && Game.Level.Mode == Levels.GameMode.BaseDefence) Effects.Particles.Particle.SpawnParticle(new Vector2f(X, Y), Game.Layer_Objects, Game, (object)ObjectSpawnType.Object_TreasureChest, Y, new MinMax(0), new MinMax(-1200, -1000), Utils.RandomInt(0, 1) == 0 ? new MinMax(-700, -600) : new MinMax(600, 700), (float)500);
                        else if (MainBoss)
                        {
                            // Outside base defence the main boss switches the music to a random
                            // roaming track and, when an overworld level is loaded, shows its
                            // dead-boss marker.
                            Audio.PlayMusic(Assets.Music_RoamRandom(), 0, true, true, 1f, 0.6f, true);
                            if(Game.OverworldLevel != null) (Game.OverworldLevel as Levels.OverMap).SawMillDeadBoss.Visible = true;
                            
                            for (int p = 0; p < Game.Players.Count; p++)
                            {
                                // Players without save data are skipped, so they get neither the
                                // kill flag nor perks.
                                if (Game.Players[p]?.SaveData == null) continue;

                                Game.Players[p].Progress.KilledFatBoss = true;
                                // The kill is stored together with the lowest difficulty recorded
                                // for this level.
                                Game.Players[p].Progress.KilledFatBossAtDiff = Game.DifficutlyLowestThisLevel;
                                
                                // p4_1 is always set, and higher tiers follow the total boss kill
                                // count: with a count of 3, p4_2 and p4_3 are set too while p4_4
                                // is left as it was.
                                int bossKillCount = Game.Players[p].Progress.BossKillCount();
                                Game.Players[p].Perks.p4_1 = true;
                                if(bossKillCount >= 2) Game.Players[p].Perks.p4_2 = true;
                                if (bossKillCount >= 3) Game.Players[p].Perks.p4_3 = true;
                                if (bossKillCount >= 4) Game.Players[p].Perks.p4_4 = true;
                            }            

                            Game.AIManager.KilledBoss(ObjectSpawnType.Character_FatBoss, Position);
                            DropHeart();

                            // The achievement is only written when Steamworks is enabled, and
                            // StoreStats sends the change on to Steam.
                            if (Game.SteamworksEnabled)
                            {
                                SteamUserStats.SetAchievement("BOSS_GLUTTON");
                                SteamUserStats.StoreStats();
                            }
                        }
                    }
                    else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames) Model.Anim.GotoAndStop(Model.Anim.TotalFrames);
                    else if (Model.Anim.CurrentFrame < 110 && !(Model.Anim.CurrentFrame >= 58 && Model.Anim.CurrentFrame <= 63) && FinishingChar != null)
                    {
                        // For frames before 110, except 58 through 63, the boss animation's
                        // player-prefixed nodes are refreshed while a finishing character exists.
                        UpdatePlayerNodes("player_");

                        // From frame 94 the player_body2 node shows the finishing character's
                        // current body frame and, when it is not white, its body colour;
                        // FinishingChar is read as a Rupert here.
                        if (Model.Anim.CurrentFrame >= 94)
                        {
                            dynamic n = Model.Anim.GetNode("player_body2");
                            if (n != null) n.GotoAndStop((FinishingChar as Rupert).CurrentBody);

                            if ((FinishingChar as Rupert).BodyColour != Color.White)
                            {
                                n = Model.Anim.GetNode("player_body2");
                                if (n != null) n.SetBaseColor((FinishingChar as Rupert).BodyColour, false);
                            }
                        }
                    }

                    // Frame 98 plays a second hit and a bleed 40 units up and 10 units toward the
                    // facing side, scaled by ScaleX.
                    if (!PlaySFXThisFrame && Model.Anim.CurrentFrame == 98)
                    {
                        Audio.PlaySound("weapons/melee/sfx_melee_hit_2.ogg", 0, -1, 0.8f, 0.75f);
                        Bleed(DamageType.NONE, Position + new Vector2f(10 * ScaleX, -40), 1f);
                    }

                    // The flag is set after the check, so it is true only while the animation sits
                    // on frame 98; the sound fires on the first tick there and again only after
                    // the animation leaves and comes back.
                    PlaySFXThisFrame = Model.Anim.CurrentFrame == 98;
                }

                Model?.Anim?.GetNode("body")?.GotoAndStop(4);
            }
            else
            {
                // When an enraged or tired timer has run out and a playing animation reaches its
                // last frame, the animation stops there.
                if ((EnragedTimerRunning && EnragedTimer <= 0 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames && Model.Anim.Playing) ||
                    (TiredTimerRunning && TiredTimer <= 0 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames && Model.Anim.Playing))
                    Model.Anim.Stop();

                // Movement comes back at the end of any animation, unless the boss is tired.
                if (!CanMove && !Tired && Model.Anim.CurrentFrame == Model.Anim.TotalFrames) CanMove = true;

                if (Model.CurrentFrame == 4)
                {
                    // A random tired line plays on sub-frame 1 at 1.5 times the camera-based
                    // volume with pitch 0.9 to 1.1, deduplicated the same way as frame 98.
                    if (Model.Anim.CurrentFrame == 1 && !PlaySFXThisFrame) Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "voice/glutton/tired1.ogg" : "voice/glutton/tired2.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.5f, Utils.RandomInt(90, 110) / 100f);

                    PlaySFXThisFrame = Model.Anim.CurrentFrame == 1;
                }
                else if (Model.CurrentFrame == 3)
                {
                    // When the jump animation ends during the intro or while tired, it hands off
                    // instead of looping. Ending the intro restores normal top speed, sets
                    // acceleration to 100 times that and friction equal to acceleration, and
                    // returns to model frame 1; tired goes to model frame 4. Both cases then
                    // retarget the closest player.
                    if ((Tired || Intro) && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        if (Intro) 
                        {
                            Intro = false;
                            SpeedMax = SpeedMax_Normal;
                            Acc = SpeedMax * 100;
                            Friction = Acc;

                            Model.GotoAndStop(1);
                        }
                        else Model.SetFrame(4);

                        if(AI != null)
                        {
                            AI.TargetClosestPlayer();
                            AI.TurnToTarget();
                        }
                    }
                    else
                    {
                        // The boss can move only while airborne, strictly between frames 20 and
                        // 59, where it lands.
                        CanMove = Model.Anim.CurrentFrame > 20 && Model.Anim.CurrentFrame < 59;

                        // Frame 59 is the landing: impact sound, movement stopped and velocity
                        // zeroed.
                        if (Model.Anim.CurrentFrame == 59)
                        {
                            Audio.PlaySound("misc/boss_fat_ground_impact.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1);
                            StopMoving();
                            Velocity = new Vector2f();
                        }
                        else if (Model.Anim.CurrentFrame == 63)
                        {
                            // Frame 63 spawns a landing effect at the boss position that removes
                            // itself once its animation finishes.
                            Display.AnimatedSprite fx = Display.Graphics.GetAnimatedSprite(Game, "character/fatBoss/effectLand.xml", true, true);
                            fx.Position = Position;
                            fx.RemoveOnAnimationFinish = true;
                            Game.Layer_Objects.AddChild(fx, true, true);
                        }
                        else if (Model.Anim.CurrentFrame == 78) Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "voice/glutton/roar2.ogg" : "voice/glutton/roar3.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.3f, Utils.RandomInt(85, 100) / 100f);

                        // Frame 61 deals landing damage. Each damageable, living player within 140
                        // units vertically and 200 horizontally is knocked 1000 units away from
                        // the boss along X, with the boss's vertical velocity, then takes
                        // JumpDamage; a player 150 units left is pushed at -1000.
                        if (Model.Anim.CurrentFrame == 61)
                        {
                            for(int p = 0; p < Game.Players.Count; p++)
                            {
                                if (Game.Players[p]?.Character == null || !Game.Players[p].Character.CanTakeDamage || Game.Players[p].Character.IsDead() ||
                                Math.Abs(Position.Y - Game.Players[p].Character.Position.Y) > 140f || Math.Abs(Position.X - Game.Players[p].Character.Position.X) > 200f) continue;

                                Game.Players[p].Character.KnockBack(new Vector2f(1000 * (Game.Players[p].Character.Position.X < X ? -1 : 1), GetActualVelocity(1f).Y), true);
                                uint d = Game.Players[p].Character.Damage(JumpDamage, 0, this);
                            }

                            // In base defence the same area also hits AI survivors, with knockback
                            // only for those that are Characters, followed by a Shockwave with
                            // arguments 40000 and 65.
                            if(Game.Level.Mode == Levels.GameMode.BaseDefence) 
                            {
                                for (int s = 0; s < Game.AISurvivors.Count; s++)
                                {
                                    if (Game.AISurvivors[s] == null || !Game.AISurvivors[s].CanTakeDamage || Game.AISurvivors[s].IsDead() ||
                                    Math.Abs(Position.Y - Game.AISurvivors[s].Position.Y) > 140f || Math.Abs(Position.X - Game.AISurvivors[s].Position.X) > 200f) continue;

                                    if(Game.AISurvivors[s] is Character) (Game.AISurvivors[s] as Character).KnockBack(new Vector2f(1000 * (Game.AISurvivors[s].Position.X < X ? -1 : 1), GetActualVelocity(1f).Y), true);
                                    uint d = Game.AISurvivors[s].Damage(JumpDamage, 0, this);
                                }

                                Shockwave(new Vector2f(), 40000, 65);
                            }
                        }
                        else if (Model.Anim.CurrentFrame > 20 && Model.Anim.CurrentFrame < 59 && AI != null)
                        {
                            // On airborne frames the AI aims at the closest player and sets a
                            // waypoint on its position every tick, except during the intro;
                            // movement is allowed in both cases.
                            if (!Intro)
                            {
                                AI.TargetClosestPlayer();
                                AI.TurnToTarget();
                                if (AI.Target != null) AI.SetWaypoint(AI.Target.Position);
                            }

                            CanMove = true;
                        }
                    }
                }
                else if (!Enraged && !Tired && Attacking)
                {
                    // Punch attack: when its animation finishes, Attacking is cleared and the
                    // model goes back to frame 1.
                    if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        Attacking = false;
                        if (!Enraged) Model.SetFrame(1);
                    }
                    else if (Model.Anim.CurrentFrame == 15) Audio.PlayRandomSound(Assets.Sounds_Woosh2, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 0.8f, 0.65f);
                    else if (Model.Anim.CurrentFrame == 17)
                    {
                        // Frame 17 lands the punch. A target counts only on the side the boss
                        // faces (ScaleX 1 skips anything with smaller X), within 100 units
                        // vertically and 220 horizontally, and is knocked 1000 units in the facing
                        // direction before taking PunchDamage.
                        bool hit = false;

                        for (int p = 0; p < Game.Players.Count; p++)
                        {
                            if (Game.Players[p]?.Character == null || !Game.Players[p].Character.CanTakeDamage || Game.Players[p].Character.IsDead() ||
                            ScaleX == 1 && Game.Players[p].Character.X < X || ScaleX == -1 && Game.Players[p].Character.X > X ||
                            Math.Abs(Position.Y - Game.Players[p].Character.Position.Y) > 100f || Math.Abs(Position.X - Game.Players[p].Character.Position.X) > 220f) continue;

                            Game.Players[p].Character.KnockBack(new Vector2f(1000f * ScaleX, GetActualVelocity(0.5f).Y), true);
                            Game.Players[p].Character.Damage(PunchDamage, 0, this);
                            hit = true;
                        }

                        if(Game.Level.Mode == Levels.GameMode.BaseDefence) 
                        {
                            for (int s = 0; s < Game.AISurvivors.Count; s++)
                            {
                                if (Game.AISurvivors[s] == null || !Game.AISurvivors[s].CanTakeDamage || Game.AISurvivors[s].IsDead() ||
                                ScaleX == 1 && Game.AISurvivors[s].X < X || ScaleX == -1 && Game.AISurvivors[s].X > X ||
                                Math.Abs(Position.Y - Game.AISurvivors[s].Position.Y) > 100f || Math.Abs(Position.X - Game.AISurvivors[s].Position.X) > 220f) continue;
                                
                                if(Game.AISurvivors[s] is Character) (Game.AISurvivors[s] as Character).KnockBack(new Vector2f(1000f * ScaleX, GetActualVelocity(0.5f).Y), true);
                                Game.AISurvivors[s].Damage(PunchDamage, 0, this);
                                hit = true;
                            }
                            // A Shockwave 50 units ahead also counts as a hit when it returns
                            // true; hit decides whether one impact sound plays after all targets
                            // are processed.
                            if(Shockwave(new Vector2f(50 * ScaleX, 0), 10000, 50) && !hit) hit = true;
                        }

                        if(hit) Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "weapons/melee/sfx_melee_hit_big_2.ogg" : "weapons/melee/sfx_melee_hit_big_3.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.2f, 0.9f);
                    } 
                    else if(Model.Anim.CurrentFrame == 31) Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "voice/glutton/roar2.ogg" : "voice/glutton/roar3.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.3f, Utils.RandomInt(85, 100) / 100f); 
                }

                // While alive the body node shows CurrentBodyFrame; the null-conditional chain
                // tolerates a missing model, animation or node.
                Model?.Anim?.GetNode("body")?.GotoAndStop(CurrentBodyFrame);
            }
        }
   }
}
