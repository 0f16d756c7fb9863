/*
 * Advances the Surgeon boss's animation state machine once the base class's animation update has
 * run. While dead, it moves the death clip into its loop. During the finishing sequence it fires
 * bleeding, sounds and loop-sound changes on fixed frame numbers, then hands control back to the
 * finishing character. For the main boss it also grants unlocks, perks, music, a pickup and an
 * achievement. While alive, it resolves the intro, enrage and leap clips when each reaches its
 * last frame, restoring movement, AI settings and the next model frame.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI;
using TALBETRA.Entities.Objects;
using Steamworks;

namespace TALBETRA.Entities.Characters
{
    partial class Surgeon : Boss
    {
        /// <summary>
        /// The sender and e arguments are only passed on to the base implementation.
        /// </summary>
        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            if (IsDead())
            {
                if (Model.CurrentFrame == ANIM_DEATH)
                {
                    // Clip frames are compared against TotalFrames, so the last frame is
                    // TotalFrames itself, and the swap to the death loop happens only on that
                    // frame.
                    if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        Model.SetFrame(ANIM_DEATH_LOOP);
                        // When the boss faces left (ScaleX of -1), the finishHimText node also
                        // gets a ScaleX of -1.
                        if (ScaleX == -1 && Model.CurrentFrame == ANIM_DEATH_LOOP)
                            ((AnimatedSprite)Model.Anim.GetNode("finishHimText")).ScaleX = -1;
                    }
                }
                else if (Model.CurrentFrame == ANIM_FINISH_HIM)
                {
                    // Player nodes follow the animation on every frame except the last two, and
                    // only while a finishing character is set.
                    if (Model.Anim.CurrentFrame < Model.Anim.TotalFrames - 1 && FinishingChar != null)
                        UpdatePlayerNodes("player_");

                    // Matching one exact frame makes the hit sound play a single time, unlike the
                    // per-frame sounds below.
                    if (Model.Anim.CurrentFrame == 97)
                        Audio.PlaySound(Assets.Music_Boss_FinishHimHit, 1, -1, 1f, 1f);

                    if (Model.Anim.CurrentFrame >= 97 && Model.Anim.CurrentFrame <= 102)
                    {
                        // Bleed strength fades with the distance between the boss and the camera's
                        // horizontal centre, with a floor of 0.01. For example, a camera at X 0
                        // with width 800 and a boss at X 700 gives a distance of 300, so 0.75 × (1
                        // − 0.25) = 0.5625. At a distance of 1500 the factor clamps to 0.01,
                        // giving 0.0075.
                        Bleed(DamageType.STAB, new SFML.System.Vector2f(X + 48f * ScaleX, Y - 48f),
                            0.75f * Math.Max(1f - Math.Abs(Math.Abs(Game.Camera.X) + Game.Camera.Width / 2f - X) / 1200f, 0.01f));
                        Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp, 0, 0.1f, 0.5f);
                        // The loop sound drops to pitch 0.5 on the hit frames and returns to 0.75
                        // on every other frame.
                        LoopSoundPitch = 0.5f;
                    }
                    else if (Model.Anim.CurrentFrame >= 135 && Model.Anim.CurrentFrame <= 141)
                    {
                        Bleed(DamageType.STAB, new SFML.System.Vector2f(X + 12f * ScaleX, Y - 48f),
                            0.75f * Math.Max(1f - Math.Abs(Math.Abs(Game.Camera.X) + Game.Camera.Width / 2f - X) / 1200f, 0.01f));
                        Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp, 0, 0.1f, 0.5f);
                        LoopSoundPitch = 0.5f;
                    }
                    else
                        LoopSoundPitch = 0.75f;

                    // The volume target is 0 from frame 173 on and 1 from frame 37 to 172. Earlier
                    // frames leave it unchanged.
                    if (Model.Anim.CurrentFrame >= 173)
                        LoopSoundVolumeTarget = 0f;
                    else if (Model.Anim.CurrentFrame >= 37)
                        LoopSoundVolumeTarget = 1f;

                    // This runs on the second-to-last frame. Clearing FinishingChar to null makes
                    // the hand-back happen once and also stops the player-node updates above.
                    if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames - 1 && FinishingChar != null)
                    {
                        LoopSoundVolumeTarget = 0f;
                        FinishingChar.Model.Anim.GotoAndPlay(1);
                        FinishingChar.Visible = true;
                        FinishingChar.CanControl = true;
                        FinishingChar.CanTakeDamage = true;
                        FinishingChar.CanMove = true;
                        FinishingChar = null;
                        // Rewards and world changes apply only when this Surgeon is the main boss.
                        if (MainBoss)
                        {
                            Audio.PlayMusic(Assets.Music_RoamRandom(), 0, true, true, 1f, 0.6f, true);
                            if (Game.OverworldLevel != null)
                                ((OverMap)Game.OverworldLevel).Hospital.GotoAndStop(2);
                            for (int charI = 0; charI < Game.Players.Count; charI++)
                            {
                                if (Game.Players[charI] != null && Game.Players[charI].SaveData != null)
                                {
                                    Game.Players[charI].SaveData.WeaponUnlocks_Melee[ANIM_ALT_MOVE_START] = true;
                                    Game.Players[charI].Progress.KilledSurgeon = true;
                                    Game.Players[charI].Progress.KilledSurgeonAtDiff = Game.DifficutlyLowestThisLevel;
                                    // The boss count decides how many perks are set. For example,
                                    // a count of 3 sets p4_1, p4_2 and p4_3 but not p4_4.
                                    int bosses = Game.Players[charI].Progress.BossKillCount();
                                    Game.Players[charI].Perks.p4_1 = true;
                                    if (bosses >= 2)
                                        Game.Players[charI].Perks.p4_2 = true;
                                    if (bosses >= 3)
                                        Game.Players[charI].Perks.p4_3 = true;
                                    if (bosses >= 4)
                                        Game.Players[charI].Perks.p4_4 = true;
                                }
                            }
                            Game.AIManager.KilledBoss(ObjectSpawnType.Character_Surgeon, Position);
                            DropHeart();
                            // Only the server creates the chainsaw pickup, 170 units ahead in the
                            // facing direction, and announces it to the other clients through a
                            // spawn message.
                            if (Game.IsServer)
                            {
                                Objects.Pickups.MeleeWeaponPickup pickup = new Objects.Pickups.MeleeWeaponPickup(Game);
                                pickup.SetType(WeaponMeleeTypes.ChainSaw);
                                pickup.Position = Position + new SFML.System.Vector2f(170f * ScaleX, 2f);
                                Game.Layer_Objects.AddChild(pickup, true, true);

                                Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Pickup_MeleeWeapon, pickup);
                            }
                            if (Game.SteamworksEnabled)
                            {
                                SteamUserStats.SetAchievement("BOSS_SURGEON");
                                SteamUserStats.StoreStats();
                            }
                        }
                    }
                    else if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        // Once the finishing clip reaches its final frame it is stopped there,
                        // holding the last pose.
                        Model.Anim.GotoAndStop(Model.Anim.TotalFrames);
                    }
                }

                if (Model.Anim.NodeExists("chainBoneSaw"))
                {
                    // Outside frames 40 to 172 of the finishing sequence, and in every other
                    // animation, the chain is held on frame 1.
                    if (Model.CurrentFrame != ANIM_FINISH_HIM || Model.Anim.CurrentFrame <= 39 || Model.Anim.CurrentFrame >= 173)
                    {
                        // The node is typed as dynamic, so GotoAndStop and Play are resolved at
                        // run time.
                        dynamic chain = Model.Anim.GetNode("chainBoneSaw").GetNode("chain");
                        if (chain != null)
                            chain.GotoAndStop(1);
                    }
                    else if (Model.Anim.GetNode("chainBoneSaw").Playing)
                    {
                        dynamic chain = Model.Anim.GetNode("chainBoneSaw").GetNode("chain");
                        if (chain != null)
                            chain.Play();
                    }
                }
            }
            else
            {
                // Model frames 7 and 8 are handled together, but only frame 8 reaching its end
                // restores movement and facing and stops on model frame 3.
                if (Model.CurrentFrame == 7 || Model.CurrentFrame == 8)
                {
                    if (Model.CurrentFrame == 8 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        CanMove = true;
                        if (AI != null)
                            AI.FaceTarget = true;
                        Model.GotoAndStop(3);
                    }
                }
                else if (Model.CurrentFrame == 9)
                {
                    // When the enrage clip finishes, the boss becomes angry, the AI retargets the
                    // closest player, and a littered-tools sprite is left at the boss's position
                    // with the same facing.
                    if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        CanMove = true;
                        Angry = true;
                        TurningAngry = false;
                        if (AI != null)
                        {
                            AI.FaceTarget = true;
                            AI.SearchForTarget = true;
                            AI.TargetClosestPlayer(false);
                        }
                        AnimatedSprite tools = Graphics.GetAnimatedSprite(Game, "character/surgeon/tool/litteredTools.xml", true, true);
                        tools.Position = Position;
                        tools.ScaleX = ScaleX;
                        Game.Layer_Other.AddChild(tools, true, true);

                        Model.SetFrame(ANIM_ALT_IDLE);

                        // The chainsaw loop starts at volume 0 with a target of 1, and the
                        // finishing sequence later sets that target back to 0.
                        LoopSound = Audio.PlaySound("weapons/chainsaw.ogg", 0, -1, 0f, 1f);
                        LoopSound.Loop = true;
                        LoopSoundVolumeTarget = 1f;
                    }
                }
                else if (Leap)
                {
                    // Ending the leap restores the saved speed state, entity collision and a 120
                    // by 90 attack range. Level collision is re-enabled only on the server.
                    if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        Leap = false;
                        SpeedState = SpeedStatePrev;
                        // This forces a network position snap once the leap has ended.
                        SnapNetworkPos = true;
                        if (Game.IsServer)
                            IgnoreLevelCollision = false;
                        IgnoreEntityCollision = false;
                        if (AI != null)
                            AI.AttackRange = new SFML.System.Vector2f(120, 90);
                        Model.SetFrame(G_ANIM_MOVE_STOP);
                    }
                }
            }
        }
    }
}
