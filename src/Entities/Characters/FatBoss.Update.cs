/*
 * Per-tick update for this boss. When dead, the server waits for frame 6 and for a living, visible
 * player to touch the body, then records that player as the finisher, jumps to frame 7 and
 * notifies the HUD and network. When alive, it counts down the enrage and tired timers, which end
 * only once the current animation reaches its last frame. It then either starts an attack on frame
 * 5 or restarts the animation from frame 3 or 1.
 */
using System.Drawing;
using System.Timers;
using SFML.System;
using SFML.Window;
using SFML.Graphics;
using Color = SFML.Graphics.Color;
using Font = SFML.Graphics.Font;
using Image = System.Drawing.Image;
using GraphicsPath = System.Drawing.Drawing2D.GraphicsPath;
using Pens = System.Drawing.Pens;
using PointF = System.Drawing.PointF;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using Color2 = System.Drawing.Color;
using TALBETRA;
using TALBETRA.Levels;


namespace TALBETRA.Entities.Characters
{
    partial class FatBoss : Boss
    {
        public override void Update(float dt)
        {
            base.Update(dt);

            if (IsDead())
            {
                // Only the server picks the finisher, so clients cannot disagree about who touched
                // the body.
                if (Model.CurrentFrame == 6 && Game.IsServer)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] != null && Game.Players[i].Character != null &&
                            !Game.Players[i].Character.IsDead() && Game.Players[i].Character.Visible)
                        {
                            if (IsCollidingWithBody(Game.Players[i].Character, false, default(Vector2f)))
                            {
                                SetFinishingChar(Game.Players[i].Character);
                                Model.SetFrame(7);

                                if (MainBoss) Game.HUD.RemoveBossHealth(true, true);
                                if (Game.Level.Mode == GameMode.BaseDefence) RemoveOnDeathAnimationEnd = true;

                                // The player's list index is sent as a byte so receivers can
                                // identify the finishing player.
                                if (Game.Multiplayer) NetworkObjectEvent(NET_DEATH, new object[]{ (byte)i});

                                // Players are checked in list order, so the first one colliding
                                // wins.
                                break;
                            }
                        }
                    }
                }
            }
            else
            {

                if (Model == null || Model.Anim == null) return;

                if (EnragedTimerRunning) {
                    EnragedTimer -= dt;
                    // The timer can drop below zero while it waits for the animation to finish, so
                    // the end is delayed rather than skipped.
                    if (EnragedTimer <= 0 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames) EnrageEnd(true);
                }

                if (TiredTimerRunning) {
                    TiredTimer -= dt;
                    if (TiredTimer <= 0 && Model.Anim.CurrentFrame == Model.Anim.TotalFrames) TiredEnd(true);
                }


                if (!Enraged && !Tired && Attack && !Attacking && Model.CurrentFrame != 3)
                {
                    // Setting Attacking and clearing CanMove stops the attack from restarting on
                    // every tick and blocks the animation-restart branch below.
                    Attacking = true;
                    CanMove = false;

                    Model.SetFrame(5);
                }
                else if (CanMove && Model.Anim.CurrentFrame == Model.Anim.TotalFrames) {
                    
                    if (Enraged) Model.SetFrame(3);
                    else Model.SetFrame(1);
                }
            }
        }
    }
}
