/*
 * Runs the Fisherman boss's per-tick logic. After the base update it fades the corpse's Barrow
 * and, while dead, only checks for a finishing touch before returning early. When alive it either
 * starts an enraged attack or, in normal mode, blows nearby players and starts a fish throw with a
 * random type and facing. The Attacking and CanMove flags are shared with the animation code, and
 * a one-time repel tutorial runs last.
 */
using System;
using TALBETRA.Display;
using SFML.Graphics;
using SFML.System;
using TALBETRA.UI.Components;

namespace TALBETRA.Entities.Characters
{
    partial class Fisherman : Boss
    {
        public override void Update(float dt)
        {
            // The base update runs first, so the death check and frame checks below see this
            // tick's state.
            base.Update(dt);

            // The fade applies only while CorpseFadeAlpha is positive, and the value is cast to a
            // byte when passed on.
            if (CorpseFading && Barrow != null && CorpseFadeAlpha > 0) Barrow.SetAlpha((byte)CorpseFadeAlpha, true);

            if (IsDead())
            {
                // As the other bosses: on the finish-him frame the server lets the first living,
                // visible player who touches him finish him, as event 20 does on clients.
                if (Model.CurrentFrame == ANIM_FINISH_HIM && Game.IsServer)
                    for (int i = 0; i < Game.Players.Count; i++)
                        if (Game.Players[i]?.Character != null && !Game.Players[i].Character.IsDead() && Game.Players[i].Character.Visible && IsCollidingWithBody(Game.Players[i].Character))
                        {
                            // The finisher's player index is sent as a single byte.
                            if (Game.Multiplayer) NetworkObjectEvent(NET_DEATH, (byte)i);
                            SetFinishingChar(Game.Players[i].Character);
                            if (MainBoss) Game.HUD.RemoveBossHealth(true, true);
                            if (Game.Level.Mode == Levels.GameMode.BaseDefence) RemoveOnDeathAnimationEnd = true;
                            Model.SetFrame(ANIM_DEATH);
                            // The puff sound is stopped only while its native handle is set and it
                            // is playing, and the reference is dropped either way.
                            if (SoundPuff != null && SoundPuff.CPointer != IntPtr.Zero && SoundPuff.Status == SFML.Audio.SoundStatus.Playing) SoundPuff.Stop();
                            SoundPuff = null;
                            // Leaving the loop here means only the first matching player becomes
                            // the finisher.
                            break;
                        }
                // A dead boss skips all attack and tutorial logic.
                return;
            }

            if (Enraged)
            {
                // Setting Attacking stops this from restarting every tick, and frame 5 also blocks
                // a new attack.
                if (Attack && !Attacking && Model.CurrentFrame != 5)
                {
                    Model.SetFrame(7);
                    Attacking = true;
                    CanMove = false;
                    // Zeroing velocity and turning off network interpolation hold him in place
                    // during the attack.
                    Velocity = new Vector2f();
                    InterpolateNetworkPos = false;
                }
            }
            else
            {
                if (Model.CurrentFrame != 3)
                {
                    for (int _p = 0; _p < Game.Players.Count; _p++)
                    {
                        // Players more than 500 away horizontally or 800 vertically are skipped,
                        // so a player 600 to the side gets no blow.
                        if (Game.Players[_p] == null || Game.Players[_p].Character == null || Math.Abs(Game.Players[_p].Character.X - X) > 500 || Math.Abs(Game.Players[_p].Character.Y - Y) > 800) continue;

                        Blow(Game.Players[_p].Character);
                    }
                }

                if (Attack && !Attacking && Model.CurrentFrame != 4 && Model.CurrentFrame != 3)
                {
                    Attacking = true;
                    CanMove = false;
                    StopMoving();
                    // The fish type and a scale of 1 or -1 are rolled fresh for each throw, and
                    // ThrewFish is reset for it.
                    CurrentFishType = Utils.RandomInt(1, 4);
                    CurrentFishScale = Utils.RandomInt(0, 1) == 1 ? 1 : -1;
                    ThrewFish = false;
                    Model.SetFrame(2);
                    if (FastThrowing) Model.Anim.FrameLength = FastThrowingFrameLength;
                    else Model.Anim.SetDefaultFrameLength();
                }
            }

            // A TutorialTimer of -1 marks the prompt as done; otherwise it accumulates dt until it
            // reaches 6.
            if (MainBoss && TutorialTimer != -1)
            {
                TutorialTimer += dt;
                if (TutorialTimer >= 6)
                {
                    TutorialTimer = -1;
                    ControlTutorial _ct = Game.ControlTutorials.AddTutorial(Game.Config.PlayerControls[0].Control_Attack, Language.UI_TUT_PROJ_REPEL, default(Vector2f), null, false, true, 0);
                    _ct.Position = new Vector2f(Game.Size.X / 2f, Game.Size.Y - 100);
                    Game.ControlTutorials.RemoveTutorialMessagesIn(14);
                    // In local multiplayer every player's save is marked; otherwise only the main
                    // player's save is.
                    if (Game.LocalMultiplayer)
                    {
                        for (int j = 0; j < Game.Players.Count; j++) Game.Players[j].SaveData.Progress.Tutorial_ProjRepel = true;
                    }
                    else Game.Player.SaveData.Progress.Tutorial_ProjRepel = true;
                }
            }
        }
    }
}
