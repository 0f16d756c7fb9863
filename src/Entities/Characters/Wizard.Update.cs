/*
 * Advances the Wizard boss by one frame of dt seconds. Coin rain, the exit-light delay and the
 * clear timer run first, whether or not the wizard is visible. Everything else runs only while it
 * is visible: the corpse fade, a state machine driven by Teleporting and Model.CurrentFrame
 * (hover, landing, finishing), the teleport-in, the gas fade, arm aiming from joypad, mouse,
 * network or AI, server-side acid and rock rain, and hand-blast charging and firing. TargetPos and
 * ArmFrontAngle are set by the aiming code and then read later in the frame when a blast is fired,
 * so the aiming block has to run before the firing blocks.
 */
using SFML.System;
using System;
using System.Linq;

using TALBETRA.Display;
using XInputDotNetPure;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    partial class Wizard : Boss
    {
        //==============================================================
        public override void Update(float dt)
        {

            //Raining coins
            if (RainCoins > 0)
            {
                // Each time the delay runs out, one coin is spawned and RainCoins drops by one. A
                // new random delay of a few hundredths of a second is drawn each time, so a roll
                // of 5 gives 0.05 s. This field is also counted down by the acid and rock rain
                // further down.
                RainingDelay -= dt;
                if (RainingDelay <= 0)
                {
                    RainingDelay = Utils.RandomInt(1, 10) / 100f;
                    SpawnCoinRain();
                    RainCoins--;
                }
            }

            // The delay counts down only while it is above zero. Setting it to exactly 0 on expiry
            // keeps this block from firing again, so exits light up and
            // ParliamentBuilding.CanLeave is set just once.
            if (ExitLevelDelay > 0)
            {
                ExitLevelDelay -= dt;
                if (ExitLevelDelay <= 0)
                {
                    ExitLevelDelay = 0;
                    Game.Level.LightUpExits();
                    if (Game.Level is ParliamentBuilding) (Game.Level as ParliamentBuilding).CanLeave = true;
                }
            }

            // The clear timer adds up frame time only between its start and stop flags. It keeps
            // counting even while the wizard is hidden.
            if (ClearTimerStarted && !ClearTimerStopped)
                ClearTimer += dt;

            // Nothing below this point runs while the wizard is invisible, including the
            // hand-blast animation and the AI firing.
            if (Visible)
            {
                //Update entity
                base.Update(dt);
        
                //Corpse fade
                if (IsDead() && Model.CurrentFrame == 6)
                {
                    // The fade starts only after death frame 6 has played to its last animation
                    // frame. Alpha then drops by CorpseFadeSpeed per second and is clamped at 0.
                    if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                    {
                        CorpseFadeAlpha -= CorpseFadeSpeed * dt;
                        if (CorpseFadeAlpha < 0) CorpseFadeAlpha = 0;
                        if (CorpseFadeAlpha > 0) Model.SetAlpha((byte)CorpseFadeAlpha);
                    }
                }
                //Teleport handling
                else
                {
                    //Teleport gap
                    if (TeleportGapTimer > 0)
                    {
                        // Counts the gap timer down to zero and clamps it there. It is not read
                        // anywhere in this method.
                        TeleportGapTimer -= dt;
                        if (TeleportGapTimer <= 0)
                            TeleportGapTimer = 0;
                    }

                    // In teleport state -1, model frames 3 and up cover landing and finishing, and
                    // lower frames cover hovering movement.
                    if (Teleporting == -1)
                    {
                        if (Model.CurrentFrame >= 3)
                        {
                            //Finishing handling
                            if (Model.CurrentFrame == 4)
                            {
                                // Only the server picks who gets finished, and only once frame 4's
                                // animation has reached its last frame. Players are scanned in
                                // list order, and the first one that is live, visible and touching
                                // the body is chosen; the break stops the scan there. Their list
                                // index is sent over the network as a byte.
                                if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames && Game.IsServer)
                                {
                                    int i = 0;
                                    while (i < Game.Players.Count)
                                    {
                                        if (Game.Players[i] != null && Game.Players[i].Character != null && !Game.Players[i].Character.IsDead() && Game.Players[i].Character.Visible && IsCollidingWithBody(Game.Players[i].Character))
                                        {
                                            SetFinishingChar(Game.Players[i].Character);

                                            // Frame 6 is the death frame that the corpse-fade
                                            // block watches for. It is chosen when PlayerLost is
                                            // set or the level is in BaseDefence mode; otherwise
                                            // frame 5 plays the unmasking instead.
                                            if (PlayerLost || Game.Level.Mode == GameMode.BaseDefence)
                                            {
                                                Model.SetFrame(6);
                                                Model.Anim.FrameLength = 0.0333333355f;

                                                //Final Sprite
                                                Model.Anim.GetNode("glow").FrameLength = 0.0333333355f;
                                                // Entity collision is switched off so the finishing
                                                // sequence is not pushed around by other bodies.
                                                IgnoreEntityCollision = true;
                                                UpdatePlayerNodes("p_");

                                                if (MainBoss)
                                                    Game.HUD.RemoveBossHealth(true, true);

                                                //Helptext
                                                if (FinishHimText != null)
                                                {
                                                    // Detaches the help text from its parent if it has
                                                    // one. Setting the field to null stops a later pass
                                                    // from removing it again.
                                                    FinishHimText.Parent?.RemoveChild(FinishHimText);
                                                    FinishHimText = null;
                                                }

                                                //Network
                                                if (Game.Multiplayer) NetworkObjectEvent(NET_DEATH, new object[] { (byte)i });
                                            }
                                            else
                                            {
                                                Model.SetFrame(5);
                                                Model.Anim.FrameLength = 0.02f;
                                                UpdatePlayerNodes("p_");
                                                ShowWhoIsBehindTheHood();

                                                //Network
                                                if (Game.Multiplayer) NetworkObjectEvent(NET_UNMASK, new object[] { (byte)i });
                                            }

                                            break;
                                        }

                                        i++;
                                    }
                                }
                            }

                            //Landing
                            else if (ZTarget == 0 && Z < 0)
                            {
                                // Negative Z is height above the ground. Gravity builds up
                                // ZVelocity until Z reaches 0, then Z is clamped and the model
                                // stops on frame 4. That lets the finishing check above run on
                                // later frames, once that frame's animation is complete.
                                ZVelocity += Game.Gravity * dt;
                                Z += ZVelocity * dt;
                                if (Z >= 0)
                                {
                                    Z = 0;
                                    ZVelocity = 0;
                                    Model.GotoAndStop(4);
                                    Audio.PlaySound("weapons/melee/sfx_melee_hit_1.ogg");
                                    Bleed(DamageType.HEAVY_IMPACT, Position);
                                }
                            }
                        }

                        //Movement handling
                        else
                        {
                            if (Z != ZTarget)
                            {
                                // ZTargetPerc moves from 0 toward 1 at a rate of 2*dt. Z is
                                // cosine-eased from ZStart toward ZTarget by that fraction, so the
                                // climb or drop speeds up and then slows down.
                                ZTargetPerc = Utils.LinearInterpolate(ZTargetPerc, 1, 2 * dt, true, 0.005f, true);
                                Z = Utils.CosineInterpolate(ZStart, ZTarget, ZTargetPerc, true);


                                if (PlayerControlling || Intro)
                                {
                                    // A gas-launch puff is spawned only after Z has moved more
                                    // than 75 units since the last puff, or when none has been
                                    // spawned yet (a value of 0). It also needs Z to be more than
                                    // 70 units from its target. For example, Z = -50 heading to
                                    // -300 with no earlier puff spawns one, 20 units below the
                                    // wizard's current height.
                                    if ((GreenGasUpLastAt == 0 || Math.Abs(GreenGasUpLastAt - Z) > 75) && Math.Abs(Z - ZTarget) > 70)
                                    {
                                        AnimatedSprite gl = Graphics.GetAnimatedSprite(Game, "effect/greenGasLaunch.xml");
                                        gl.RemoveOnAnimationFinish = true;
                                        gl.Position = new Vector2f(X, Y + Z + 20);
                                        GreenGasUpLastAt = Z;
                                        Game.Layer_OtherAbove.AddChild(gl);
                                    }
                                }
                            }
                            // On arrival, a wizard at -300 always heads back to -200. Otherwise
                            // only a non-player wizard is sent to -300, so the AI bobs between the
                            // two heights while a player-controlled one stays where it is. ZStart
                            // and ZTargetPerc are reset so the next ease begins from the current
                            // height.
                            if (Z == ZTarget)
                            {
                                //Change up/down
                                if (ZTarget == -300) ZTarget = -200;
                                else
                                {
                                    if (!PlayerControlling) ZTarget = -300;
                                }

                                ZStart = Z;
                                ZTargetPerc = 0;
                            }

                            // The intro ends once Z is within 10 units of its target. The puff
                            // marker is reset and movement is enabled.
                            if (Intro && Math.Abs(Z - ZTarget) <= 10)
                            {
                                Intro = false;
                                GreenGasUpLastAt = 0;
                                CanMove = true;
                            }
                        }
                    }

                    //Teleport down
                    else if (Teleporting == 1 && TeleportTimer != 0)
                    {
                        // The TeleportTimer != 0 check, together with clamping to 0 here, makes
                        // the arrival run only once. It stops motion, shows the model, sets the
                        // gas target to 255 so the effects block fades the emitters in, and
                        // restarts every green-gas bit as a loop.
                        TeleportTimer -= dt;
                        if (TeleportTimer <= 0)
                        {
                            TeleportTimer = 0;
                            Velocity = new Vector2f(0, 0);
                            CanMove = false;
                            Model.Anim.Play();
                            Model.Visible = true;
                            GasEmitterAlphaTarget = 255;
                            foreach (GreenGas f in GreenGasBits)
                            {
                                f.Loop = true;
                                f.Visible = true;
                                f.Model.Anim.Play();
                                f.Model.Anim.SetDefaultFrameLength();
                            }

                            Audio.PlaySound("misc/PoofReverse.ogg", 0, volume: Audio.VolumeScaleBasedOnPos(X, Game.Camera));
                        }
                    }
                }

                //Effects
                if (GasEmitterAlpha != GasEmitterAlphaTarget)
                {
                    // Alpha moves toward its target at 1000 units per second, so a fade from 0 to
                    // 255 takes about a quarter of a second. The shadow is scaled so that full gas
                    // alpha 255 gives a shadow alpha of 60.
                    GasEmitterAlpha = Utils.StepTo(GasEmitterAlpha, GasEmitterAlphaTarget, 1000f * dt);
                    GasTop.SetAlpha((byte)GasEmitterAlpha);
                    GasBot.SetAlpha((byte)GasEmitterAlpha);
                    Shadow.Alpha = (byte)(60 * (GasEmitterAlpha / 255));
                }

                //Arm rotation and controls
                if (!IsDead() && Model.Anim.GetNode("armfront")?.GetNode("projSpawnPos") != null)
                {
                    // Both hand positions have the camera position subtracted, which puts them in
                    // the same frame as TargetPos and the camera-relative bounds used below.
                    HandPos = Model.Anim.GetNode("armfront").LocalToGlobal(Model.Anim.GetNode("armfront").GetNode("projSpawnPos").Position) - Game.Camera.Position;
                    HandBackPos = Model.Anim.GetNode("armback").LocalToGlobal(Model.Anim.GetNode("armback").GetNode("projSpawnPos").Position) - Game.Camera.Position;

                    //Player controlling
                    if (PlayerControlling)
                    {
                        // Local input drives the wizard in single-player, or when this client's
                        // number matches PlayerNo. Other clients take the synced angle in the else
                        // branch.
                        if (!Game.Multiplayer || PlayerNo == Game.ClientNo)
                        {
                            //Joypad aiming
                            if ((Game.LocalMultiplayer && PlayerNo != 0 || Game.TouchedJoystickLast) &&
                                    (Game.Players[PlayerNo].ControlType != ControlType.Keyboard && (Game.Players[PlayerNo].ControlType != ControlType.Joypad1_Keyboard || Game.TouchedJoystickLast)))
                            {
                                //Back Arm
                                GamePadState state = GamePad.GetState((XInputDotNetPure.PlayerIndex)JoystickId(), GamePadDeadZone.Circular);
                                // The stick has to pass 0.4 on either axis before the aim changes.
                                // Below that, AimAngleLast holds the previous angle, so the arm
                                // keeps pointing where it was when the stick is released. Y is
                                // negated, so stick (1,0) gives 0° and stick straight up (0,1)
                                // gives -90°.
                                if (Math.Abs(state.ThumbSticks.Right.X) > 0.4f || Math.Abs(state.ThumbSticks.Right.Y) > 0.4f)
                                    AimAngleLast = (float)Utils.ToDegrees(Math.Atan2(-state.ThumbSticks.Right.Y, state.ThumbSticks.Right.X));

                                ArmFrontAngle = AimAngleLast;
                                // Angles beyond ±90° point left, so the model is mirrored to face
                                // that way.
                                Model.ScaleX = ArmFrontAngle > 90 || ArmFrontAngle < -90 ? -1 : 1; //X scale change

                                //Back back
                                TargetPos = Utils.GetPointInDirection(HandPos, ArmFrontAngle, 500);
                                if (TargetPos.X > -Game.Camera.X + Game.Camera.Width - 60)
                                    TargetPos.X = -Game.Camera.X + Game.Camera.Width - 60;
                                else if (TargetPos.X < -Game.Camera.X + 60)
                                    TargetPos.X = -Game.Camera.X + 60;
                                if (TargetPos.Y > -Game.Camera.Y + Game.Camera.Height - 60)
                                    TargetPos.Y = -Game.Camera.Y + Game.Camera.Height - 60;
                                else if (TargetPos.Y < -Game.Camera.Y + 60)
                                    TargetPos.Y = -Game.Camera.Y + 60;

                                //Back back
                                if (ChargingSpellBlastGreen)
                                {
                                    // While the green blast charges, the back arm turns toward the
                                    // target at 360° per second and the blast's aim follows it.
                                    // Otherwise the arm returns to 80°.
                                    ArmBackAngle = Utils.RotateTowards(ArmBackAngle, (float)Utils.GetAngle(HandBackPos, TargetPos), 360 * dt);
                                    SpellBlastGreen.UpdateAim(HandBackPos, TargetPos);
                                }
                                else
                                    ArmBackAngle = Utils.RotateTowards(ArmBackAngle, 80, 360 * dt);

                                //Front back
                                TargetPos = Utils.GetPointInDirection(HandPos, ArmFrontAngle, 2000);
                                // TargetPos is recomputed 2000 units out and clamped the same way.
                                // This is the value later passed to HandBlast.Fire.
                                if (TargetPos.X > -Game.Camera.X + Game.Camera.Width - 60)
                                    TargetPos.X = -Game.Camera.X + Game.Camera.Width - 60;
                                else if (TargetPos.X < -Game.Camera.X + 60)
                                    TargetPos.X = -Game.Camera.X + 60;
                                if (TargetPos.Y > -Game.Camera.Y + Game.Camera.Height - 60)
                                    TargetPos.Y = -Game.Camera.Y + Game.Camera.Height - 60;
                                else if (TargetPos.Y < -Game.Camera.Y + 60)
                                    TargetPos.Y = -Game.Camera.Y + 60;
                            }

                            //Keyboard Aiming
                            else
                            {
                                //Point gunz
                                TargetPos = new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Game.Camera.Position;

                                //Point arm - front
                                Model.ScaleX = TargetPos.X < X ? -1 : 1; //X scale change
                                // With the mouse, the front arm takes the exact angle from the arm
                                // node to the cursor with no smoothing. Facing is chosen by which
                                // side of X the cursor lies on.
                                ArmFrontAngle = (float)Utils.GetAngle(Model.Anim.GetNode("armfront").GlobalPosition() - Game.Camera.Position, TargetPos);

                                //Point arm - back
                                if (ChargingSpellBlastGreen)
                                {
                                    ArmBackAngle = Utils.RotateTowards(ArmBackAngle, (float)Utils.GetAngle(Model.Anim.GetNode("armback").GlobalPosition() - Game.Camera.Position, TargetPos), 360 * dt);
                                    SpellBlastGreen.UpdateAim(HandBackPos, TargetPos);
                                }
                                else
                                    ArmBackAngle = Utils.RotateTowards(ArmBackAngle, 80, 360 * dt);
                            }

                            //Sync TargetArmAngle for other players
                            ArmFrontAngleTarget = ArmFrontAngle;
                        }

                        //Sync
                        else
                        {
                            //Set this instantly on other players
                            ArmFrontAngle = ArmFrontAngleTarget;

                            //Back aiming
                            if (ChargingSpellBlastGreen)
                            {
                                // On remote copies the front angle is copied straight from the
                                // synced target. The back arm aims at whatever TargetPos was last
                                // set to.
                                ArmBackAngle = Utils.RotateTowards(ArmBackAngle, (float)Utils.GetAngle(Model.Anim.GetNode("armback").GlobalPosition() - Game.Camera.Position, TargetPos), 360 * dt);
                                SpellBlastGreen.UpdateAim(HandBackPos, TargetPos);
                            }
                            else
                                ArmBackAngle = Utils.RotateTowards(ArmBackAngle, 80, 360 * dt);
                        }

                        // Storing the final angle lets the joypad branch hold this aim on frames
                        // where the stick is idle.
                        AimAngleLast = ArmFrontAngle;
                    
                        // When facing left, the angle is mirrored so the head turns the same way
                        // as the arm; for example, -160° becomes -(-160)-180 = -20°. The result is
                        // then clamped to the range -45° to 52°.
                        HeadRotation = Model.ScaleX == 1 ? ArmFrontAngle : Utils.LimitAngle(-ArmFrontAngle - 180);
                        if (HeadRotation <= -45)
                            HeadRotation = -45;
                        else if (HeadRotation >= 52)
                            HeadRotation = 52;
                        Model.Anim.GetNode("head").Rotation = HeadRotation;
                    }

                    //AI
                    else
                    {
                        //Target player - point arm
                        if (AI != null && AI.HasTarget())
                        {
                            //Face the target
                            if ((Model.ScaleX > 0 && AI.Target.X < X) || (Model.ScaleX < 0 && AI.Target.X > X))
                                Model.ScaleX = -Model.ScaleX;
                            // The AI arm turns toward the target at 180° per second, half the back
                            // arm's rate. With no target, it keeps turning toward the last target
                            // angle it was given.
                            ArmFrontAngleTarget = (float)Utils.GetAngle(HandPos, AI.Target.Position);

                            //Point player
                            TargetPos = AI.Target.Position;
                        }

                        //Rotate towards arm target
                        ArmFrontAngle = Utils.RotateTowards(ArmFrontAngle, ArmFrontAngleTarget, 180 * dt);

                        //Back aiming
                        if (ChargingSpellBlastGreen)
                        {
                            // The AI uses the blast's current EndPos as the aim point, rather than
                            // a player position.
                            ArmBackAngle = Utils.RotateTowards(ArmBackAngle, (float)Utils.GetAngle(HandBackPos, SpellBlastGreen.EndPos), 360 * dt);
                            SpellBlastGreen.UpdateAim(HandBackPos, SpellBlastGreen.EndPos);
                        }
                        else
                            ArmBackAngle = Utils.RotateTowards(ArmBackAngle, 80, 360 * dt);
                    }

                    //Set arm rotation
                    if (Model.ScaleX == 1)
                    {
                        // An aim angle of 0° is pointing right, and the node rotation is offset by
                        // -90°. When mirrored, the angle is negated and the offset becomes +90°.
                        // So aiming at 0° facing right and at 180° facing left both give a node
                        // rotation of -90°.
                        Model.Anim.GetNode("armfront").Rotation = ArmFrontAngle - 90;
                        Model.Anim.GetNode("armback").Rotation = ArmBackAngle - 90;
                    }
                    else
                    {
                        Model.Anim.GetNode("armfront").Rotation = -ArmFrontAngle + 90;
                        Model.Anim.GetNode("armback").Rotation = -ArmBackAngle + 90;
                    }
                }

                //Green smoke
                if (Game.IsServer)
                {
                    //Smoke rain
                    if (SpellTimer > 0)
                    {
                        // When the spell timer runs out in phase 1, acid rain stops, which lets
                        // the else-if below start rock rain if RainingRocks is set.
                        SpellTimer -= dt;
                        if (SpellTimer <= 0)
                        {
                            SpellTimer = 0;

                            //Continue - rocks
                            if (Phase == 1)
                                RainingAcid = false;
                        }
                    }
                    // Acid takes priority over rocks. Acid drops come a few hundredths of a second
                    // apart, while rocks come between 0.4 and 1.0 seconds apart, for example a
                    // roll of 70 gives 0.7 s. Both share the RainingDelay countdown with the coin
                    // rain at the top.
                    if (RainingAcid || RainingRocks)
                    {
                        if (RainingAcid)
                        {
                            RainingDelay -= dt;
                            if (RainingDelay <= 0)
                            {
                                RainingDelay = Utils.RandomInt(1, 10) / 100f;

                                SpawnAcid();
                            }
                        }
                        else if (RainingRocks)
                        {
                            RainingDelay -= dt;
                            if (RainingDelay <= 0)
                            {
                                RainingDelay = Utils.RandomInt(40, 100) / 100f;

                                SpawnRock();
                            }
                        }
                    }
                }

                //Shield scale handling
                if (Shield.ScaleX != ShieldScaleTarget)
                    Shield.SetScale(Utils.LinearInterpolate(Shield.ScaleX, ShieldScaleTarget, 4f * dt, true, 0.01f));

                //Spell Blast handling
                if (AI == null && IsPlayer())
                {
                    //Charge
                    if (HoldingFire)
                    {
                        // Holding fire starts one charge when the wizard is not teleporting, not
                        // already charging, and able to shoot. The network event lets other
                        // clients show the same charge.
                        if (Teleporting == -1 && !HandBlast.Charging && HandBlast.CanShoot)
                        {
                            HandBlast.StartCharging();

                            //Network
                            NetworkObjectEvent(NET_CHARGE_BLAST, new object[] { });
                        }
                    }

                    //Fire
                    else if (HandBlast.Charging)
                    {
                        // Releasing fire shoots only if the charge reached ChargeMin; otherwise
                        // the charge is dropped. The fire event sends the charge position, angle
                        // and target so other clients can replay the same shot.
                        if (HandBlast.CurrentCharge >= HandBlast.ChargeMin)
                        {
                            HandBlast.Fire(HandBlast.ChargePos, ArmFrontAngle, TargetPos);
                            HandBlast.StopCharging(true);

                            //Network
                            NetworkObjectEvent(NET_FIRE_BLAST, new object[] { HandBlast.ChargePos.X, HandBlast.ChargePos.Y, ArmFrontAngle, TargetPos.X, TargetPos.Y });
                        }
                        else
                        {
                            HandBlast.StopCharging(false);

                            //Network
                            NetworkObjectEvent(NET_RELEASE_BLAST, new object[] { });
                        }
                    }
                }

                //Hand Blast update
                HandBlast.UpdateAnimation(dt);

                //AI - fire
                if (AI != null && AI.HasTarget())
                {
                    // The AI fires as soon as the charge reaches its minimum. It starts a new
                    // charge only when it is not teleporting or in the intro and is able to shoot.
                    if (HandBlast.CurrentCharge >= HandBlast.ChargeMin)
                    {
                        HandBlast.Fire(HandBlast.ChargePos, ArmFrontAngle, AI.Target.Position);
                        HandBlast.StopCharging(true);

                        //Network
                        NetworkObjectEvent(NET_FIRE_BLAST, new object[] { HandBlast.ChargePos.X, HandBlast.ChargePos.Y, ArmFrontAngle, AI.Target.Position.X, AI.Target.Position.Y });
                    }
                    else if (Teleporting == -1 && !Intro && Visible && !HandBlast.Charging && HandBlast.CanShoot)
                    {
                        HandBlast.StartCharging();

                        //Network
                        NetworkObjectEvent(NET_CHARGE_BLAST, new object[] { });
                    }
                }

                //Green Blast charge sound
                if (ChargingSpellBlastGreen && SpellChargeSound != null && SpellBlastGreen?.Charge != null) SpellChargeSound.Volume = Audio.GetVolumeIncMaster(0) * (0.4f + SpellBlastGreen.Charge.ScaleX);

                //Update control player position for HUD
                if (PlayerControlling && ControllingPlayer != null) ControllingPlayer.Position = Position;
            }
        }
        //==============================================================
    }
}
