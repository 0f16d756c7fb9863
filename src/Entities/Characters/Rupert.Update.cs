using System;
using SFML.System;
using XInputDotNetPure;
using TALBETRA.Display;
using TALBETRA.Levels;
using TALBETRA.Weapons.Sidearms;
using TALBETRA.Weapons.Special;

namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        /// <summary>
        /// Drives the character each frame after the base movement. The machine that owns it (or
        /// its AI) reads the aim, leaps or rolls on the evade key, runs the melee combo (or a leap
        /// attack) or raises a held weapon while attack is held and fires the weapon in hand, or
        /// stabs with the held one, while shoot is held (once a press for
        /// a weapon that is not automatic, on release for a charged one), or digs with the shovel
        /// on a shot. A surfer rides (UpdateSurfing). Every copy then settles the recoil, points
        /// the arms and head along the aim and shows the walk or idle pose. Then the timed parts:
        /// Heal Dance, maggots biting, the kill streak running out, the idle think, the spitter
        /// mask shutting, and the aim line laid. A downed one shows who can revive him.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            if (IsDead())
                UpdateRevivePrompt();
            if (IsDead() || Model.Anim == null)
                return;

            // The food crate's aura heals him again 2 seconds after its last heal (FoodCrate)
            JustHealed += dt;

            Weapon_Melee?.Update(dt);
            Weapon.UpdateAnimation(dt);
            // Build mode's place swing (it places the object three quarters of the way through).
            BuildModeAnim?.Update(dt);

            bool owner = AI != null || (Player && (!Game.Multiplayer || BelongsToClient == Game.ClientNo));
            // A hugged character still fires the weapon in hand (at the hugger over him, HuggerPounce)
            bool handBusy = Leaping || Attacking || Model.CurrentFrame == ANIM_EVADE || Surfing || UsingMountedGun;
            bool busy = handBusy || EnemyOnTop != null;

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
                // A tap leaps the way that is held (up and down too), and a tap while leaping
                // rolls. Attack at a leap's start or under way makes it a leap attack: a stab
                // with a weapon that can stab, else a smash, or the claws' swipe. A weapon held
                // in the arm (AnimType 2) is no swung weapon and leaps plainly.
                bool swings = Weapon_WerewolfClaws != null || Weapon_Melee?.AnimType == 1;
                bool leapAttack = Attack && swings && (Model.CurrentFrame == ANIM_LEAP_FORWARD || Model.CurrentFrame == ANIM_LEAP_BACK);
                if ((Leap || leapAttack) && CanEvade && !Attacking && EnemyOnTop == null && !Surfing && !UsingMountedGun)
                {
                    if (Leap && Leaping)
                        DoEvade(0, true);
                    else
                    {
                        int dir = MoveRight && !MoveLeft ? 1 : MoveLeft && !MoveRight ? -1 : 0;
                        bool back = dir == 0 ? Model.CurrentFrame == ANIM_LEAP_BACK : dir == -ScaleX;
                        int frame = back ? ANIM_LEAP_BACK : ANIM_LEAP_FORWARD;
                        if (Attack && Weapon_WerewolfClaws != null)
                            frame = back ? ANIM_CLAW_LEAP_BACK : ANIM_CLAW_LEAP_FORWARD;
                        else if (Attack && swings)
                            frame = (back ? ANIM_LEAP_BACK_STAB : ANIM_LEAP_FORWARD_STAB) + (Weapon_Melee.CanStab ? 0 : 1);
                        (Weapon_WerewolfClaws ?? Weapon_Melee)?.ClearHitEntities();
                        DoLeap(dir, frame, MoveUp, MoveDown);
                        NetworkObjectEvent(NET_LEAP, (byte)(dir + 1), (byte)frame, MoveUp, MoveDown);
                    }
                }
                Leap = false;

                // --- Melee ---
                if (Attacking)
                {
                    if (AttackAnimCheck())
                        OnAttack();
                }
                else if (Attack && CanAttack && !Leaping && Model.CurrentFrame != ANIM_EVADE && EnemyOnTop == null && !Surfing && !UsingMountedGun && swings)
                {
                    ReleaseWeapon();
                    UpcomingAttack = true;
                    OnAttack();
                }

                // --- Held weapon (AnimType 2, the chain saw) ---
                // Attack raises it into the front arm (its frame 13) in place of the gun in hand,
                // letting go lowers it again; a shot stabs with it (ShootWeapon).
                bool held = CurrentWeapon == 13 || CurrentWeapon == 14;
                if (Attack && !held && CanAttack && !busy && Weapon_WerewolfClaws == null && Weapon_Melee?.AnimType == 2)
                {
                    ReleaseWeapon();
                    LastWeapon = CurrentWeapon;
                    CurrentWeapon = 13;
                    ToggleAimline(false);
                    UpdateNodes();
                }
                else if (!Attack && held)
                {
                    CurrentWeapon = LastWeapon;
                    ToggleAimline(true);
                    UpdateNodes();
                }

                // --- Shovel: a shot digs the hole in front, stepping over to its side ---
                if (UsingShovel && Shoot && CanMove && !busy)
                    DigHole();
                if (Model.CurrentFrame == ANIM_DIG)
                    Position = new Vector2f(Utils.StepTo(X, DigTargetPos.X, 300 * dt), Utils.StepTo(Y, DigTargetPos.Y, 300 * dt));

                // --- Weapon ---
                if (!handBusy && CanAimWeapon && !InBuildMode && !UsingShovel && !WeaponStab)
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

            // A stab ends with the arm's stab animation, where the owner's strikes what is in reach.
            if (WeaponStab && (Model.Anim.GetNode("armfront")?.GetNode("wepAnim")?.OnLastFrame() ?? true))
            {
                if (owner)
                    Weapon_Melee.Attack((int)ScaleX);
                WeaponStab = false;
                WeaponStabAnimFrame = 1;
            }

            // The chain saw runs while held. The owner's cuts what is in reach, and again 0.03 s
            // after each cut (as the Surgeon's); its sound follows the aim, the stab and the cutting.
            if (Weapon_Melee is Weapons.Melee.ChainBoneSaw saw)
            {
                if (CurrentWeapon == 13 || CurrentWeapon == 14)
                {
                    saw.DamageTimer -= dt;
                    if (owner && !busy && saw.DamageTimer <= 0 && saw.Attack((int)ScaleX))
                        saw.DamageTimer = 0.03f;
                    saw.UpdateLoopSound(dt, AimAngleTotal, WeaponStabAnimFrame, saw.DamageTimer > 0);
                }
                else
                    saw.StopLoopSound();
            }

            // --- Pose ---
            // Walking and standing switch between themselves; a finished swing or claw swipe goes
            // back to them.
            bool walkPose = Model.CurrentFrame == ANIM_IDLE || Model.CurrentFrame == ANIM_FORWARD || Model.CurrentFrame == ANIM_BACKWARD;
            bool swingOver = !Attacking && CanMove && MeleeAttacking();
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

            if (HealOnMoveDirChange)
                UpdateHealDance(dt, owner);

            // Maggots on him bite, each for 200 a second, until a roll sheds them. The server
            // hurts, as fire does.
            if (MaggotCount > 0 && Game.IsServer && (MaggotDamageTimer += dt) >= 1)
            {
                MaggotDamageTimer -= 1;
                Damage((uint)(200 * MaggotCount), DamageType.MAGGOT);
            }

            // Each kill of the streak counts for 5 seconds; the HUD shrinks its skull as it runs
            // out.
            int streak = KillStreakTracker.Count;
            for (int i = 0; i < KillStreakTracker.Count; i++)
                KillStreakTracker[i] -= dt;
            KillStreakTracker.RemoveAll(time => time <= 0);
            if (KillStreakTracker.Count != streak)
                Game.HUD.UpdateKillStreakTracker(PlayerNo, KillStreakTracker.Count);

            // Standing idle for 10 seconds he thinks, until he moves or acts; the owner tells the
            // others.
            if (owner)
            {
                ThinkTimer = (Model.CurrentFrame == ANIM_IDLE || Model.CurrentFrame == ANIM_THINK) && !IsTryingToMove() && !Shoot && !ShootHold && !Attack ? ThinkTimer + dt : 0;
                if (StartThinking != ThinkTimer >= 10)
                {
                    StartThinking = !StartThinking;
                    if (Game.Multiplayer)
                        NetworkObjectEvent(NET_THINK, StartThinking);
                }
            }
            if ((Model.CurrentFrame == ANIM_IDLE && StartThinking) || (Model.CurrentFrame == ANIM_THINK && !StartThinking))
            {
                Model.SetFrame(StartThinking ? ANIM_THINK : ANIM_IDLE);
                UpdateNodes();
            }

            // The spitter mask (AcidSpit opens it to charge and spit) shuts half a second after.
            if (CurrentFacewearAnimFrame != 1 && !Weapon.Charging && (FacewearAnimResetCounter += dt) >= 0.5f)
            {
                FacewearAnimResetCounter = 0;
                CurrentFacewearAnimFrame = 1;
                UpdateNodes();
            }

            if (AimLineVisible)
                UpdateAimLine();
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
        /// Heal Dance (perk 12), on from the start of a fight (the constructor) until full health
        /// (Heal) or death, glowing on his hearts. Each change of the way the owner moves that
        /// comes within half a second of the last heals him (at most every HeadBopHealDelay);
        /// 10 seconds in, the dance is over.
        /// </summary>
        private void UpdateHealDance(float dt, bool owner)
        {
            if (HealOnMoveDirChangeTimer == 0)
            {
                if (Game.Player.Character == this)
                    Game.HUD?.ShowHealPerkEffect();
                Game.HUD?.UpdatePlayerHUD();
            }
            HealOnMoveDirChangeTimer += dt;
            LastMoveTime += dt;
            HeadBopHealDelay -= dt;

            Vector2i moveDir = new Vector2i(MoveRight ? 1 : MoveLeft ? -1 : 0, MoveDown ? 1 : MoveUp ? -1 : 0);
            if (owner && moveDir != LastMoveDir && moveDir != new Vector2i())
            {
                // (-1,-1): no way moved yet this fight
                if (LastMoveDir != new Vector2i(-1, -1) && LastMoveTime < 0.5f && HeadBopHealDelay <= 0)
                {
                    Heal(HealthMax / 50);
                    HeadBopHealDelay = 0.2f;
                }
                LastMoveDir = moveDir;
                LastMoveTime = 0;
            }

            if (HealOnMoveDirChangeTimer >= 10 && HealOnMoveDirChange)
            {
                HealOnMoveDirChange = false;
                if (Game.Player.Character == this)
                    Game.HUD?.HideHealPerkEffect();
                Game.HUD?.UpdatePlayerHUD();
            }
        }

        /// <summary>
        /// Over a downed player (or, with the Base Defence upgrade bu20, a downed survivor) the
        /// Use buttons of the first two living players here within reach, who revive him with it
        /// (Controls).
        /// </summary>
        private void UpdateRevivePrompt()
        {
            int found1 = -1, found2 = -1;
            for (int i = 0; i < Game.Players.Count; i++)
            {
                // As Controls revives: a player of this machine, alive and free to move, within
                // 100 of him lying knocked out
                Rupert reviver = Game.Players[i]?.Character as Rupert;
                if (reviver == null || reviver == this || reviver.AI != null || reviver.IsDead() || !reviver.CanMove || !reviver.Visible || (Game.Multiplayer && i != Game.ClientNo) ||
                    Model.CurrentFrame != ANIM_KNOCKOUT || !Visible || Game.Level.Mode == GameMode.Surfing || Utils.Distance(Position, reviver.Position) > 100 ||
                    (Game.AISurvivors.Contains(this) && !(Game.Level.Mode == GameMode.BaseDefence && (reviver.GetPlayer()?.SaveData?.BuildUpgrades?.bu20 ?? false))))
                    continue;
                if (found1 == -1)
                    found1 = i;
                else if (found2 == -1)
                    found2 = i;
            }
            SetControlPrompt(found1, found2);
        }

        /// <summary>
        /// Lays the aim line (the Aim Line option, ToggleAimline) from the muzzle of the weapon in
        /// hand along the aim, as far as ShootWeapon aims: 2200, or 400 for what is thrown or
        /// sprayed. What falls shows instead the curve it flies to that point (AimCurve), laid
        /// again when the muzzle or the aim moves. Hidden with the weapon.
        /// </summary>
        private void UpdateAimLine()
        {
            dynamic muzzle = Model.Anim.GetNode("armfront")?.GetNode(CurrentWeaponNodeName)?.GetNode(CurrentWeapon == 3 ? "throwable" : "projSpawnPos");
            bool shown = muzzle != null && WeaponVisible() && !UsingMountedGun;
            AimLine.Visible = shown && Weapon.IgnoreGravity;
            AimCurve.Visible = shown && !Weapon.IgnoreGravity;
            if (!shown)
                return;

            Vector2f tip = muzzle.GlobalPosition() - Game.Camera.Position;
            Vector2f target = Utils.GetPointInDirection(tip, AimAngleTotal, CurrentWeapon == 3 || Weapon is Flamethrower || Weapon is AcidSpit ? 400 : 2200);
            if (Weapon.IgnoreGravity)
            {
                AimLine.Position = tip;
                AimLine.EndPoint = target;
                return;
            }
            if (tip == TipLastPos && AimAngle == AimAngleLast)
                return;
            TipLastPos = tip;

            // The projectile's flight (Projectile.Update) at the angle the weapon fires it at
            double angle = Utils.ToRadians(Weapon.CalculateAngle(tip, target));
            Vector2f velocity = new Vector2f((float)Math.Cos(angle), (float)Math.Sin(angle)) * Weapon.ProjectileSpeed.Max;
            AimCurve.Clear(false);
            AimCurve.ShiftTrail(tip);
            for (Vector2f pos = tip; velocity.Y <= 0 || pos.Y < target.Y; AimCurve.AddTrail(pos))
            {
                velocity.Y += Game.Gravity * Weapon.ProjectileMass / 60;
                pos += velocity / 60;
            }
        }

        /// <summary>
        /// Runs on each frame of the animation shown. A new animation (its first frame) gets the
        /// character's look on its nodes. A melee swing strikes what is in reach, each target once
        /// a swing. The evade, the leap with its getting up, and a revive give control back when
        /// their animation ends. A hugger on him bites each time its hug comes round,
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

            // Melee swing or leap attack, with the claws in theirs
            if (owner && Attacking && (MeleeAttacking() || (Model.CurrentFrame >= ANIM_LEAP_FORWARD_STAB && Model.CurrentFrame <= ANIM_LEAP_BACK_SMASH) || Model.CurrentFrame == ANIM_CLAW_LEAP_FORWARD || Model.CurrentFrame == ANIM_CLAW_LEAP_BACK))
                (Model.CurrentFrame >= ANIM_CLAW_IDLE ? Weapon_WerewolfClaws : Weapon_Melee)?.Attack((int)ScaleX, true, -1, 1, false, true);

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
                (AI as TALBETRA.Entities.AI.BaseSurvivorAI)?.OnEvadeEnd();
            }
            // A leap (a leap attack, or knocked back): get up, then stand
            else if (Model.CurrentFrame == ANIM_LEAP_BACK || Model.CurrentFrame == ANIM_LEAP_FORWARD || (Model.CurrentFrame >= ANIM_LEAP_FORWARD_STAB && Model.CurrentFrame <= ANIM_LEAP_BACK_SMASH) || Model.CurrentFrame == ANIM_CLAW_LEAP_FORWARD || Model.CurrentFrame == ANIM_CLAW_LEAP_BACK)
            {
                if (owner)
                {
                    bool back = Model.CurrentFrame == ANIM_LEAP_BACK || Model.CurrentFrame == ANIM_LEAP_BACK_STAB || Model.CurrentFrame == ANIM_LEAP_BACK_SMASH || Model.CurrentFrame == ANIM_CLAW_LEAP_BACK;
                    Model.SetFrame(back ? ANIM_LEAP_BACK_STAND : ANIM_LEAP_FORWARD_STAND);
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
                Attacking = false;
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
