/*
 * Runs the per-frame update for the MacheteSlinger boss. It advances its timers and picks an
 * animation frame from its action flags. While dead, the server waits for death frame 6. If a
 * live, visible player then touches the body, it records that player with SetFinishingChar, moves
 * to frame 7 and informs the HUD, the level mode and the network. While alive, the flee and sit
 * countdowns run first. Then bat spewing (frame 4) takes priority over attacking (3), walking (2)
 * and standing (1).
 */
using System;
using System.Drawing;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    partial class MacheteSlinger : Boss
    {
        #region Methods

        #region Update

        public override void Update(float dt)
        {
            base.Update(dt);

            if (IsDead())
            {
                // The finisher check runs only on the server and only while the death animation
                // sits on frame 6.
                if (Model.CurrentFrame == 6 && Game.IsServer)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                        if (Game.Players[i] != null && Game.Players[i].Character != null &&
                            !Game.Players[i].Character.IsDead() && Game.Players[i].Character.Visible &&
                            IsCollidingWithBody(Game.Players[i].Character))
                        {
                            SetFinishingChar(Game.Players[i].Character);
                            Model.SetFrame(7);

                            if (MainBoss)
                                Game.HUD.RemoveBossHealth(true, true);

                            if (Game.Level.Mode == GameMode.BaseDefence)
                                RemoveOnDeathAnimationEnd = true;

                            // The player's list index is sent in NET_DEATH so the finisher can be
                            // identified by index.
                            if (Game.Multiplayer)
                                NetworkObjectEvent(NET_DEATH, (byte)i);

                            // Only the first matching player in list order finishes the boss, and
                            // frame 7 keeps the frame-6 check from running again.
                            break;
                        }
                }
            }
            else
            {
                // Flee timer
                if (FleeTimerRunning)
                {
                    // A countdown that crosses zero ends in the same update; for example, 0.05
                    // left with dt 0.1 gives -0.05 and calls the end method.
                    FleeTimer -= dt;
                    if (FleeTimer <= 0) FleeTimerEnd();
                }

                // Sit timer
                if (SitTimerRunning)
                {
                    SitTimer -= dt;
                    if (SitTimer <= 0) SitTimerEnd();
                }

                #region Actions

                // Spewing bats
                if (SpewBats && Model.CurrentFrame != 4)
                {
                    // The frame != 4 guard keeps the spew setup from rerunning every update, and
                    // entering it stops all movement, fleeing and running.
                    Model.SetFrame(4);
                    CanMove = false;
                    Fleeing = false;
                    Running = false;
                }
                // Sitting
                else if (SitTimerRunning && Game.AIManager.EnemyCount == 1) SitTimerEnd();

                // While frame 4 is showing, attacking, walking and standing are all skipped.
                if (Model.CurrentFrame != 4)
                {
                    // Attacking
                    if (Attack && !SpewBats)
                    {
                        // The attack setup, its sound and the AI's per-update attack check start
                        // only on the transition into Attacking.
                        if (!Attacking)
                        {
                            Attacking = true;
                            CanMove = false;
                            Model.SetFrame(3);
                            if (AI != null) AI.AttackCheckOnUpdate = true;
                            Audio.PlayRandomSound(Assets.Sounds_Woosh, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera));
                        }
                    }
                    // Walking
                    else if (IsMoving())
                    {
                        Model.SetFrame(2);

                        if (Running)
                        {
                            // The speed switch applies only when the length actually changes, and
                            // the body and legs node are kept in step.
                            if (Model.Anim.FrameLength != RunAnimFrameLength)
                            {
                                Model.Anim.FrameLength = RunAnimFrameLength;
                                Model.Anim.GetNode("legs").FrameLength = RunAnimFrameLength;
                            }
                        }
                        else
                        {
                            if (Model.Anim.FrameLength == RunAnimFrameLength)
                            {
                                Model.Anim.SetDefaultFrameLength();
                                Model.Anim.GetNode("legs").SetDefaultFrameLength();
                            }
                        }

                        // Step sounds
                        if (Model.Anim.CurrentFrame == 1 || Model.Anim.CurrentFrame == 25)
                        {
                            // PlaySFXThisFrame remembers whether the previous update was already
                            // on step frame 1 or 25. As a result, one step sound plays on entering
                            // those frames. It is pitched randomly between 1.40 and 1.50 at 12% of
                            // the position-based volume.
                            if (!PlaySFXThisFrame)
                                Audio.PlaySound(Utils.RandomInt(0, 1) == 1 ? "weapons/melee/sfx_melee_hit_big_2.ogg" :
                                    "weapons/melee/sfx_melee_hit_big_3.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) *
                                    0.12f, Utils.RandomInt(140, 150) / 100f);
                        }
                        PlaySFXThisFrame = Model.Anim.CurrentFrame == 1 || Model.Anim.CurrentFrame == 25;
                    }
                    // Standing still
                    else
                    {
                        // The model returns to idle frame 1 from walking frame 2, or once the
                        // current animation reaches its last frame.
                        if (Model.CurrentFrame == 2 || Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                            Model.SetFrame(1);
                    }
                }

                #endregion

                #region Evasion tutorial

                // A timer value of -1 marks the evade tutorial as done. Otherwise it accumulates
                // dt until 5, then shows the prompt centred 100 units above the bottom edge.
                if (MainBoss && !(Game.EvadeTutorialTimer == -1))
                {
                    Game.EvadeTutorialTimer += dt;
                    if (Game.EvadeTutorialTimer >= 5)
                    {
                        Game.EvadeTutorialTimer = -1;
                        var tutorial = Game.ControlTutorials.AddTutorial(Game.Config.PlayerControls[0]
                            .Control_Evade, Language.UI_TUT_DODGE, new Vector2f());
                        tutorial.Position = new Vector2f(Game.Size.X / 2f, Game.Size.Y - 100);
                        // Evade progress is counted for each local player in local multiplayer,
                        // otherwise only for the single player.
                        Game.ControlTutorials.RemoveTutorialMessagesIn(12);

                        // Completed tutorial
                        if (Game.LocalMultiplayer)
                            for (int i = 0; i < Game.Players.Count; i++)
                                Game.Players[i].SaveData.Progress.Tutorial_Evade++;
                        else
                            Game.Player.SaveData.Progress.Tutorial_Evade++;
                    }
                }

                #endregion
            }
        }

        #endregion

        #endregion
    }
}
