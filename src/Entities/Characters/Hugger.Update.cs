/*
 * Runs the Hugger's per-frame update. While it is latched onto a victim it does nothing, and once
 * dead it holds its death frame. Otherwise it eases its scale back to 1. While running, the server
 * checks at one run frame for a nearby human player's character, and in base defence mode an AI
 * survivor, to pounce on. A pounce hides the Hugger, enlarges its collision body, calls the
 * victim's HuggerPounce and broadcasts NET_POUNCE_PLAYER. When not running, an Attack request
 * starts the attack animation.
 */
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    // A monster that pounces onto survivors
    internal partial class Hugger : Character
    {
        public override void Update(float dt)
        {
            // OnPlayer is set by a pounce below, and nothing in this method clears it, so a
            // latched Hugger skips even the base update.
            if (OnPlayer != null) return;
            base.Update(dt);

            if (IsDead())
            {
                // Frames 6 and 8 both count as already dying, so SetFrame and the grunt fire once
                // rather than every frame. The pitch is RandomInt(90, 115) / 120, so a roll of 90
                // gives 0.75 and 115 gives about 0.96.
                if (Model.CurrentFrame != 6 && Model.CurrentFrame != 8)
                {
                    Model.SetFrame(6);
                    Audio.PlaySound("voice/hugger/grunt1.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), (float)Utils.RandomInt(90, 115) / 120f);
                }
            }
            else
            {
                // Moves ScaleX toward 1 at a rate of 15 * dt, so at dt = 0.016 the step factor is
                // 0.24.
                if (Antlers && Model.ScaleX != 1)
                    Model.SetScale(Utils.LinearInterpolate(Model.ScaleX, 1, 15f * dt, true, 0.01f));

                if (Running)
                {
                    // Only the server picks pounce targets and clients learn of them through the
                    // network event. Checking only on frame 3 limits the test to one pose of the
                    // run cycle.
                    if (Game.IsServer && CanMove && Model.CurrentFrame == 3)
                    {
                        // ec is true when the last in-range target was busy carrying an enemy or
                        // reviving someone, and a successful pounce resets it. It decides the
                        // calming step at the end.
                        bool ec = false;

                        for (int i = 0; i < Game.Players.Count; i++)
                        {
                            if (Game.Players[i] == null || Game.Players[i].Character == null || Game.Players[i].Character.IsDead()) continue;
                            // Together with the next check, a target must lie within 60
                            // horizontally and 40 vertically, a 120 by 80 box centred on the
                            // Hugger.
                            if (Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) > 40) continue;

                            if (Math.Abs(Position.X - Game.Players[i].Character.Position.X) <= 60)
                            {
                                if ((Game.Players[i].Character as Rupert).EnemyOnTop != null || (Game.Players[i].Character as Rupert).RevivingSomeone)
                                {
                                    ec = true;
                                }
                                else
                                {
                                    ec = false;

                                    OnPlayer = Game.Players[i].Character;
                                    CanMove = false;
                                    Visible = false;
                                    // The origin (80, 150) centres the 160-wide box horizontally
                                    // and puts its anchor 5 above the bottom edge.
                                    Collision_Body = new RectangleShape(new Vector2f(160, 155));
                                    Collision_Body.Origin = new Vector2f(80, 150);
                                    Model.SetFrame(1);
                                    StopMoving();
                                    CanBeKnockedBack = false;
                                    DamageCount = 0;
                                    float volume = Audio.VolumeScaleBasedOnPos(X, Game.Camera);
                                    Audio.PlaySound("weapons/melee/sfx_melee_hit_1.ogg", 0, -1, volume);
                                    Audio.PlaySound("weapons/melee/sfx_melee_hit_2.ogg", 0, -1, volume);

                                    (OnPlayer as Rupert).HuggerPounce(this);
                                    // The flag true means the byte index refers to Game.Players;
                                    // the AI branch sends false for Game.AISurvivors.
                                    NetworkObjectEvent(NET_POUNCE_PLAYER, new object[] { true, (byte)i });
                                    break;
                                }
                            }
                        }
                        // AI survivors are searched only in base defence mode, and only when no
                        // player was grabbed.
                        if (Game.Level.Mode == GameMode.BaseDefence && OnPlayer == null)
                        {
                            for (int i = 0; i < Game.AISurvivors.Count; i++)
                            {
                                if (Game.AISurvivors[i] is Rupert == false || Game.AISurvivors[i].IsDead()) continue;
                                if (Math.Abs(Position.Y - Game.AISurvivors[i].Position.Y) > 40) continue;

                                if (Math.Abs(Position.X - Game.AISurvivors[i].Position.X) <= 60)
                                {
                                    if ((Game.AISurvivors[i] as Rupert).EnemyOnTop != null || (Game.AISurvivors[i] as Rupert).RevivingSomeone)
                                    {
                                        ec = true;
                                    }
                                    else
                                    {
                                        ec = false;

                                        OnPlayer = Game.AISurvivors[i];
                                        CanMove = false;
                                        Visible = false;
                                        Collision_Body = new RectangleShape(new Vector2f(160, 155));
                                        Collision_Body.Origin = new Vector2f(80, 150);
                                        Model.SetFrame(1);
                                        StopMoving();
                                        CanBeKnockedBack = false;
                                        DamageCount = 0;
                                        float volume = Audio.VolumeScaleBasedOnPos(X, Game.Camera);
                                        Audio.PlaySound("weapons/melee/sfx_melee_hit_1.ogg", 0, -1, volume);
                                        Audio.PlaySound("weapons/melee/sfx_melee_hit_2.ogg", 0, -1, volume);

                                        (OnPlayer as Rupert).HuggerPounce(this);
                                        NetworkObjectEvent(NET_POUNCE_PLAYER, new object[] { false, (byte)i });
                                        break;
                                    }
                                }
                            }
                        }

                        // A busy target in range makes an angry Hugger give up its charge.
                        // NET_STOP_RUNNING lets other peers see this.
                        if (Angry && ec)
                        {
                            Angry = false;
                            NetworkObjectEvent(NET_STOP_RUNNING);
                        }
                    }
                }
                else if (Attack && !Attacking)
                {
                    // The Attacking flag keeps this branch from restarting the attack on the
                    // following frames.
                    CanMove = false;
                    Attacking = true;
                    Model.SetFrame(4);
                }
            }
        }
    }
}
