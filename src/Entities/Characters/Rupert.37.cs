using System;
using SFML.System;
using XInputDotNetPure;
using TALBETRA.Display;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        /// <summary>
        /// Drives the character each frame after the base movement. The machine that owns it (or
        /// its AI) reads the aim, starts the evade queued by the evade key, runs the melee combo
        /// while attack is held and fires the weapon in hand while shoot is held (once a press for
        /// a weapon that is not automatic, on release for a charged one), or digs with the shovel
        /// on a shot. A surfer rides (UpdateSurfing). Every copy then settles the recoil, points
        /// the arms and head along the aim and shows the walk or idle pose.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            if (IsDead() || Model.Anim == null)
                return;

            Weapon_Melee?.Update(dt);
            Weapon.UpdateAnimation(dt);
            // Build mode's place swing (it places the object three quarters of the way through).
            BuildModeAnim?.Update(dt);

            bool owner = AI != null || (Player && (!Game.Multiplayer || BelongsToClient == Game.ClientNo));
            bool busy = Leaping || Attacking || Model.CurrentFrame == ANIM_EVADE || EnemyOnTop != null || Surfing || UsingMountedGun;

            if (Surfing)
                UpdateSurfing(dt, owner);

            // --- Aim ---
            if (owner && CanControl)
                UpdateAim(dt, !busy);

            // Recoil (Weapon.Fire lowers the target) kicks the aim up and settles back.
            AimAngleOffset = Utils.StepTo(AimAngleOffset, AimAngleOffsetTarget, 400 * dt);
            if (AimAngleOffsetTarget < 0)
                AimAngleOffsetTarget = Utils.StepTo(AimAngleOffsetTarget, 0, 100 * dt);
            AimAngleTotal = Utils.LimitAngle(AimAngle + (ScaleX > 0 ? AimAngleOffset : -AimAngleOffset));

            if (owner && CanControl)
            {
                // --- Evade ---
                if (Leap)
                {
                    Leap = false;
                    if (CanEvade && !Attacking && EnemyOnTop == null && !Surfing && !UsingMountedGun)
                        DoEvade(0, true);
                }

                // --- Melee ---
                if (Attacking)
                {
                    if (AttackAnimCheck())
                        OnAttack();
                }
                else if (Attack && CanAttack && !Leaping && Model.CurrentFrame != ANIM_EVADE && EnemyOnTop == null && !Surfing && !UsingMountedGun && Weapon_Melee != null)
                {
                    ReleaseWeapon();
                    UpcomingAttack = true;
                    OnAttack();
                }

                // --- Shovel: a shot digs the hole in front, stepping over to its side ---
                if (UsingShovel && Shoot && CanMove && !busy)
                    DigHole();
                if (Model.CurrentFrame == ANIM_DIG)
                    Position = new Vector2f(Utils.StepTo(X, DigTargetPos.X, 300 * dt), Utils.StepTo(Y, DigTargetPos.Y, 300 * dt));

                // --- Weapon ---
                if (!busy && CanAimWeapon && !InBuildMode && !UsingShovel)
                {
                    if (ThrowDynamite)
                    {
                        // The throw leaves the hand when the arm's throwing animation ends.
                        AnimatedSprite throwAnim = Model.Anim.GetNode("armfront")?.GetNode("anim");
                        if (throwAnim == null || throwAnim.OnLastFrame())
                        {
                            ShootWeapon();
                            ThrewDynamite = true;
                            ThrowDynamite = false;
                            ThrowAnimFrame = 1;
                            UpdateNodes();
                        }
                    }
                    else if (Shoot)
                    {
                        if (Weapon.ChargeShots)
                        {
                            if (!Weapon.Charging)
                            {
                                Weapon.StartCharging();
                                if (Game.Multiplayer && Weapon.Charging)
                                    NetworkObjectEvent(NET_CHARGE_WEAPON);
                            }
                        }
                        else
                        {
                            ShootWeapon();
                            if (!Weapon.Automatic)
                                Shoot = false;
                        }
                    }
                    else if (!ShootHold && Weapon.ChargeShots && Weapon.Charging)
                    {
                        if (Weapon.CurrentCharge >= Weapon.ChargeMin)
                            ShootWeapon();
                        else
                        {
                            Weapon.StopCharging(true);
                            ReleaseWeapon();
                        }
                    }
                    else if (!ShootHold && ShootingWeapon)
                        ReleaseWeapon();
                }
            }

            // --- Pose ---
            // Walking and standing switch between themselves; a finished swing goes back to them.
            bool walkPose = Model.CurrentFrame == ANIM_IDLE || Model.CurrentFrame == ANIM_FORWARD || Model.CurrentFrame == ANIM_BACKWARD;
            bool swingOver = !Attacking && CanMove && (Model.CurrentFrame == ANIM_MELEE1 || Model.CurrentFrame == ANIM_MELEE2 || Model.CurrentFrame == ANIM_MELEE3);
            if (walkPose || swingOver)
            {
                int anim = ANIM_IDLE;
                if (IsTryingToMove() && CanMove)
                {
                    // Walking towards the side faced plays forward, away from it backward.
                    if ((MoveRight && !MoveLeft && ScaleX < 0) || (MoveLeft && !MoveRight && ScaleX > 0))
                        anim = ANIM_BACKWARD;
                    else
                        anim = ANIM_FORWARD;
                }
                if (Model.CurrentFrame != anim)
                {
                    Model.SetFrame(anim);
                    UpdateNodes();
                }
            }

            if (WeaponVisible() && !busy)
            {
                AnimatedSprite armFront = Model.Anim.GetNode("armfront");
                AnimatedSprite head = Model.Anim.GetNode("head");
                // The model is mirrored when facing left, so the angle is mirrored with it.
                float localAngle = ScaleX > 0 ? AimAngleTotal : Utils.LimitAngle(-AimAngleTotal - 180);
                if (armFront != null)
                    armFront.Rotation = localAngle;
                if (head != null)
                    head.Rotation = Math.Max(-LookDownLimitHead, Math.Min(LookDownLimitHead, localAngle));
                UpdateArmBackRotation();
            }
        }

        /// <summary>
        /// Rides the surf level. The owner is carried on at the level's speed and, unless the
        /// game is online (where the camera follows), kept in view. A jump or a ramp's launch
        /// lifts the model off the board's shadow (the character stays on the ground) until
        /// gravity brings it down, which ends the ramp's boost; holding jump keeps gravity off
        /// for up to SurfJumpVelocityAddMax more. Time in the air counts for the round's coins,
        /// and on the server the board knocks down each zombie it runs into low enough to hit.
        /// </summary>
        private void UpdateSurfing(float dt, bool owner)
        {
            SurfLevel level = Game.Level as SurfLevel;
            if (level == null)
                return;

            if (owner && CanMove)
            {
                X += level.MoveSpeed * dt;
                if (!Game.Multiplayer)
                    X = Math.Max(-Game.Camera.X + 60, Math.Min(X, -Game.Camera.X + Game.Camera.Width - 60));
            }
            if (!JumpHold)
                LetGoOfJump = true;

            // A ramp carries the model itself (Ramp.Update) until it lets go
            if (OnRamp == null)
            {
                Model.Rotation = Utils.RotateTowards(Model.Rotation, 0, 80 * dt);
                if (SurfJumpVelocity != 0 || Model.Y < 0)
                {
                    Jumping = true;
                    level.TotalAirTime += dt;
                    float gravity = Game.Gravity * dt;
                    if (JumpHold && SurfJumpVelocity < 0 && SurfJumpVelocityAdd > SurfJumpVelocityAddMax)
                    {
                        SurfJumpVelocityAdd -= gravity;
                        gravity = 0;
                    }
                    SurfJumpVelocity += gravity;
                    if (Model.Y + SurfJumpVelocity * dt >= 0)
                    {
                        Model.Y = 0;
                        SurfJumpVelocity = 0;
                        Jumping = false;
                        WasOnRamp = false;
                        SurfCurrentBoost = 1;
                    }
                    else
                        Model.Y += SurfJumpVelocity * dt;
                }
            }
            SurfingShadow.Update(Position, 140 + Model.Y / 4, 30 + Model.Y / 16);

            if (!Game.IsServer || Model.Y < -50)
                return;
            for (int i = 0; i < Game.Level.CollisionList.Count; i++)
            {
                Zombie zombie = Game.Level.CollisionList[i] as Zombie;
                if (zombie != null && !zombie.IsDead() && Collision.IsPolygonsIntersecting(SurfingZombieCol, zombie.Collision_Body, Position, zombie.Position))
                    zombie.SurfingHit(this, new Vector2f(1500, 0));
            }
        }

        /// <summary>
        /// The aim angle: from the front arm to the mouse for the keyboard player, the right stick
        /// for a pad player (the last aim is kept while the stick is at rest), turned towards the
        /// target at AimAngleAISpeed for an AI (a hovering Wizard's body is Z above his ground
        /// point). The character faces the side it aims at unless an action holds its facing.
        /// </summary>
        private void UpdateAim(float dt, bool canTurn)
        {
            AimAngleLast = AimAngle;

            if (AI != null)
            {
                if (AI.HasTarget())
                    AimAngleAITarget = (float)Utils.GetAngle(Position, AI.Target.Position + new Vector2f(0, (AI.Target as Wizard)?.Z ?? 0), true);
                AimAngle = Utils.RotateTowards(AimAngle, AimAngleAITarget, AimAngleAISpeed * dt);
            }
            else if ((Game.LocalMultiplayer && PlayerNo != 0 || Game.TouchedJoystickLast) &&
                (Game.Players[PlayerNo].ControlType != ControlType.Keyboard && (Game.Players[PlayerNo].ControlType != ControlType.Joypad1_Keyboard || Game.TouchedJoystickLast)))
            {
                GamePadState state = GamePad.GetState((PlayerIndex)JoystickId(), GamePadDeadZone.Circular);
                if (state.IsConnected && (Math.Abs(state.ThumbSticks.Right.X) > 0.4f || Math.Abs(state.ThumbSticks.Right.Y) > 0.4f))
                    AimAngle = (float)Utils.ToDegrees(Math.Atan2(-state.ThumbSticks.Right.Y, state.ThumbSticks.Right.X));
            }
            else
            {
                Vector2f target = new Vector2f(Game.MousePos.X, Game.MousePos.Y) - Game.Camera.Position;
                AnimatedSprite armFront = Model.Anim.GetNode("armfront");
                Vector2f from = armFront != null ? armFront.GlobalPosition() - Game.Camera.Position : Position;
                AimAngle = (float)Utils.GetAngle(from, target, true);
            }

            if (canTurn)
                ScaleX = AimAngle > 90 || AimAngle < -90 ? -1 : 1;
        }

        /// <summary>
        /// Runs on each frame of the animation shown. A new animation (its first frame) gets the
        /// character's look on its nodes. A melee swing strikes what is in reach, each target once
        /// a swing. The evade, the knocked-back leap with its getting up, and a revive give control
        /// back when their animation ends. A hugger on him bites each time its hug comes round,
        /// and its push-off (it gave up or died) ends the hug.
        /// </summary>
        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            if (Model.Anim == null)
                return;

            if (Model.Anim.CurrentFrame == 1)
                UpdateNodes();

            bool owner = AI != null || !Game.Multiplayer || BelongsToClient == Game.ClientNo;

            // A revive ends with its animation: the revived one's owner heals it and tells the others
            if (owner && Model.CurrentFrame == ANIM_KNOCKOUT_REVIVE && Model.Anim.OnLastFrame())
                ReviveEnd();

            if (IsDead())
                return;

            // Melee swing
            if (owner && Attacking && (Model.CurrentFrame == ANIM_MELEE1 || Model.CurrentFrame == ANIM_MELEE2 || Model.CurrentFrame == ANIM_MELEE3) && Weapon_Melee != null)
                Weapon_Melee.Attack((int)ScaleX, true, -1, 1, false, true);

            // The shovel goes in half-way through the dig, once
            if (owner && Model.CurrentFrame == ANIM_DIG && !Dug && ClosestHole != null && Model.Anim.CurrentFrame >= Model.Anim.TotalFrames / 2)
            {
                Dug = true;
                ClosestHole.Dig(ScaleX, 1);
            }

            if (!Model.Anim.OnLastFrame())
                return;

            // Evade ends
            if (Model.CurrentFrame == ANIM_EVADE)
            {
                CanTakeDamage = true;
                IgnoreEntityCollision = false;
                CanMove = true;
                Model.SetFrame(ANIM_IDLE);
                UpdateNodes();
            }
            // Knocked back: get up, then stand
            else if (Model.CurrentFrame == ANIM_LEAP_BACK || Model.CurrentFrame == ANIM_LEAP_FORWARD)
            {
                if (owner)
                {
                    Model.SetFrame(Model.CurrentFrame == ANIM_LEAP_BACK ? ANIM_LEAP_BACK_STAND : ANIM_LEAP_FORWARD_STAND);
                    IgnoreEntityCollision = false;
                    UpdateNodes();
                    if (Game.Multiplayer)
                        NetworkObjectEvent(NET_LEAP_GETUP);
                }
            }
            // Up on the board (Surf), or done digging: the pose, and control back
            else if (Model.CurrentFrame == ANIM_SURF_START || Model.CurrentFrame == ANIM_DIG)
            {
                CanMove = true;
                Model.SetFrame(Surfing ? ANIM_SURF : ANIM_IDLE);
                UpdateNodes();
            }
            // A character animation (PlayCharacterAnimation) gives control back when it ends.
            else if (PlayingCharAnim)
            {
                PlayingCharAnim = false;
                CanMove = true;
                CanAttack = true;
                Model.SetFrame(ANIM_IDLE);
                UpdateNodes();
            }
            else if (Model.CurrentFrame == ANIM_LEAP_BACK_STAND || Model.CurrentFrame == ANIM_LEAP_FORWARD_STAND)
            {
                Leaping = false;
                IgnoreProjectileCollision = false;
                IgnoreEntityCollision = false;
                CanEvade = true;
                CanMove = true;
                Model.SetFrame(ANIM_IDLE);
                UpdateNodes();
            }
            // Hugged: the hugger bites the owner once each time round
            else if (owner && Model.CurrentFrame == ANIM_HUGGER_ATTACK)
                Damage((EnemyOnTop as Hugger).Melee.Damage, (EnemyOnTop as Hugger).Melee.DamageType, EnemyOnTop);
            // Pushed off (it gave up, or died on him): the hug ends and control comes back
            else if (Model.CurrentFrame == ANIM_HUGGER_PUSHOFF || Model.CurrentFrame == ANIM_HUGGER_PUSHOFF_DEATH)
            {
                (EnemyOnTop as Hugger).OnPushedOff(Model.CurrentFrame == ANIM_HUGGER_PUSHOFF_DEATH);
                EnemyOnTop = null;
                CanMove = true;
                CanBeKnockedBack = true;
                Model.SetFrame(ANIM_IDLE);
                UpdateNodes();
            }
        }
    }
}
