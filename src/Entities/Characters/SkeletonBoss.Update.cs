/*
 * Runs the skeleton boss's per-frame update. While dead, the server waits for death frame 7. It
 * then lets the first nearby living player finish the boss, adds a solid shape where the body lies
 * and broadcasts the event. While alive, it knocks back players who touch it. It wakes the hidden
 * boss once any player nears the level's right end, and turns the head toward the AI target.
 */
using System;
using System.Linq;
using TALBETRA.Entities.AI;

namespace TALBETRA.Entities.Characters
{
    internal partial class SkeletonBoss : Boss
    {
        public override void Update(float dt)
        {
            base.Update(dt);
            if (IsDead())
            {
                if (Model.CurrentFrame == 7 && Game.IsServer)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        // A player qualifies only if present, alive and visible, no more than 648
                        // left of the boss, and vertically within Y-140 to Y+120. With the boss at
                        // Y=500, a player at Y=600 passes but one at Y=630 fails.
                        if (!(Game.Players[i] == null || Game.Players[i].Character == null || Game.Players[i].Character.IsDead()) && Game.Players[i].Character.Visible && !(Game.Players[i].Character.X < X - 648f) && !(Game.Players[i].Character.Y < Y - 140f) && !(Game.Players[i].Character.Y > Y + 120f))
                        {
                            SetFinishingChar(Game.Players[i].Character);
                            // Moving off frame 7 stops this block from running again on later
                            // updates.
                            Model.SetFrame(8);
                            if (MainBoss)
                                Game.HUD.RemoveBossHealth(true, true);
                            // Adds a four-sided shape in level coordinates. Its top edge runs from
                            // X-624 to X at Y-14, and its bottom edge from X to X-578 at Y+110.
                            Game.Level.AddConvexShape(new int[]
                            {
                                    (int)X - 624,
                                        (int)Y - 14,
                                        (int)X,
                                        (int)Y - 14,
                                        (int)X,
                                        (int)Y + 110,
                                        (int)X - 578,
                                        (int)Y + 110
                            });
                            if (Game.Multiplayer)
                                NetworkObjectEvent(NET_DEATH, new object[] { (byte)i });
                            // Only the first qualifying player in list order becomes the finisher.
                            break;
                        }
                    }
                }
            }
            else
            {
                if (Visible && Retrating == 0 && !IsDead())
                {
                    for (int j = 0; j < Game.Players.Count; j++)
                    {
                        // Skips players with no character, players on model frame 4, and players
                        // leaping left faster than 100. Players not touching the boss's body are
                        // also skipped.
                        if (Game.Players[j]?.Character == null || (Game.Players[j].Character as Rupert).Model.CurrentFrame == 4 || (Game.Players[j].Character.Velocity.X < -100f && (Game.Players[j].Character as Rupert).Leaping) || !IsCollidingWithBody(Game.Players[j].Character, true, default(SFML.System.Vector2f)))
                            continue;
                        // Pushes the player hard to the left, and plays the same hit sound at two
                        // pitches.
                        Game.Players[j].Character.KnockBack(new SFML.System.Vector2f(-1500f, 0f), true, true, true);
                        Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, 1f, 0.9f);
                        Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, 1f, 1.3f);
                    }
                }
                if (Phase == 0 && !Visible && Health > 0u && Game.IsServer)
                {
                    int playerNo = 0;
                    while (playerNo < Game.Players.Count)
                    {
                        // Activation needs a player at X of at least the level width minus 1000.
                        // For a width of 8000, that means X of 7000 or more.
                        if (!(Game.Players[playerNo] == null || Game.Players[playerNo].Character == null) && !(Game.Players[playerNo].Character.X < Game.Level.Boundaries.Width - 1000f))
                        {
                            Visible = true;
                            Model.Anim.GotoAndPlay(1);
                            Phase = 1;
                            if (AI != null)
                                ((AI as SkeletonBossAI)).SpikePlayersOutOfRangeDelayTimer = 4f;
                            ActivateSkeletonSpawning();
                            NetworkObjectEvent(NET_ACTIVATE, Array.Empty<object>());
                            break;
                        }
                        playerNo++;
                    }
                }
                // On frames 2 and 6 the head keeps whatever rotation the animation gives it.
                if (Model.CurrentFrame != 2 && Model.CurrentFrame != 6)
                {
                    if (AI != null && AI.Target != null)
                    {
                        // Measures the angle from the head's position, shifted by the camera, to
                        // the target, offset by 180. It then limits the result to between -48 and
                        // 26.
                        HeadAngleTarget = Utils.LimitAngle((float)Utils.GetAngle(Model.Anim.GetNode("head").GlobalPosition() - Game.Camera.Position, AI.Target.Position) - 180f);
                        if (HeadAngleTarget > 26f)
                            HeadAngleTarget = 26f;
                        else if (HeadAngleTarget < -48f)
                            HeadAngleTarget = -48f;
                    }
                    if (HeadAngle != HeadAngleTarget)
                        HeadAngle = Utils.LinearRotateTowards(HeadAngle, HeadAngleTarget, 4f * dt, 0.002f);
                    Model.Anim.GetNode("head").Rotation = HeadAngle;
                }
            }
        }
    }
}
