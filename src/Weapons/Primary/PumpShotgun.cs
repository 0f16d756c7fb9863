/*
 * Implements a pump-action shotgun that fires a spread of pellets, then animates a pump cycle and
 * a shell-by-shell reload on the holder's front arm. Fire either starts the pump or, if the pump
 * has not returned, holds the shot back. UpdateAnimation then advances the pump, counts the delay
 * before it, or steps the reload phases, in that priority, and writes positions into child nodes
 * of "armfront". Reload and ReloadInterrupt set up or clear the arm targets, and
 * ReloadAnimationPartChange moves between them as each phase begins. All timers are in seconds and
 * count down by dt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SFML;
using SFML.Graphics;
using SFML.System;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Primary
{
    class PumpShotgun : ProjectileWeapon
    {
        private float ReloadTime = 0.35f;
        private float ReloadTimer = 0;

        private float ReloadProgress = 0;
        /// <summary>
        /// Share of one reload cycle given to each of the five phases. They sum to 1, so the phases
        /// start at 0, 0.3, 0.44, 0.78 and 0.88 of ReloadProgress, and the cycle finishes at 1.0.
        /// </summary>
        private float[] ReloadAnimTimes = { 0.3f, 0.14f, 0.34f, 0.1f, 0.12f };
        private int ReloadPart = 0;
        private float ReloadPartProgress = 0;

        /// <summary>
        /// Cumulative progress at which the current phase began. Subtracting it from ReloadProgress
        /// gives progress within the phase.
        /// </summary>
        private float ReloadPartLastCheck = 0;

        private bool ReloadingAnimation = false;

        private float PumpTimeDefault = 0.25f;
        private float PumpTime = 0.25f;
        private float PumpTimer = 0;
        private float PumpProgress = 0;
        private int PumpPart = 0;
        private float PumpX = 0;
        private float PumpXTarget = 0;
        private float PumpXStart = 0;
        private float PumpXMin = -10f;

        private float PumpDelayCount = 0;

        private bool StartedPump = false;

        /// <summary>
        /// Set when Fire is called while the pump is still out. When the pump completes, a player
        /// holder gets Shoot raised, so the held shot goes off.
        /// </summary>
        private bool ShootAfterPump = false;

        private float ArmRot = 0;
        private float ArmRotTarget = 0;
        private float ArmRotStart = 0;

        private float ArmX = 0;
        private float ArmXTarget = 0;
        private float ArmXStart = 0;

        /// <summary>
        /// Seconds that must build up in PumpDelayCount after a shot before the pump starts moving.
        /// </summary>
        private float PumpDelay = 0.2f;

        public PumpShotgun(Game game, Entity sourceObject)
            : base(game, sourceObject)
        {
            Damage = 13 * 100;
            ProjectileSpeed = new MinMax(25 * 100, 35 * 100);
            KnockBack = 20f;
            ProjectileAmount = 10;
            ProjectileOffset = .5f;
            Spread = 15;
            RandomTargetPosoffset.Set(0, 100);
            DamageType = DamageType.SHOTGUN;

            FireGap = 320;
            SetFireGapSoft(620);

            Recoil = 20f;

            // Ammo starts full. Reloads then add it back one shell per cycle in
            // ReloadAnimationPartChange.
            AmmoMax = 6;
            Ammo = AmmoMax;
            ReloadInterruptible = true;
            TopOffAmmoOnReloadEnd = false;

            DisplayName = "Pump-Action Shotgun";

            Frame = 11;

            Trail = new TALBETRA.Effects.Trail(Game);
            Trail.LineColor = new Color(224, 183, 122, 124);
            Trail.Thickness = 2f;
            Trail.FadeSpeed = 18f * 100;

            SoundEffects_Fire.Add("weapons/SFX_Shotgun1.ogg");
            SoundEffects_Fire.Add("weapons/SFX_Shotgun2.ogg");
            SoundEffects_Explosion = Assets.Sounds_Ricochet;
            SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
            ExplosionDifferentOnFlesh = true;

            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));
            Decal = Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

            ModifiesCharHandPos = true;

            AmmoType = 2;

            EjectCasings = true;
            EjectOnFire = false;
        }

        /// <summary>
        /// Perk 1 shortens the fire gaps, the reload cycle and the delay before pumping. Perk 2
        /// raises pellets per shot from 10 to 14. Any other number changes nothing here.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            if (no == 1)
            {
                FireGap = 200;
                SetFireGapSoft(520);
                ReloadTime = 0.27f;
                PumpTimeDefault = 0.25f;
                PumpDelay = 0.1f;
            }
            else if (no == 2)
            {
                ProjectileAmount = 14;
            }
        }

        public override dynamic GetProjectileModel()
        {
            return Graphics.GetAnimatedSprite(Game, "effect/bullet/shotgun.xml", true, true);
        }

        public override void UpdateAnimation(float dt)
        {
            // Runs only for a controllable Rupert whose model has an "armfront" node. Otherwise
            // none of the timers below advance.
            if (SourceObject is Rupert && (SourceObject as Rupert).CanControl)
            {
                if (SourceObject.Model.Anim.NodeExists("armfront"))
                {
                    // A pending pump takes priority. The delay-counting and reload branches are
                    // else-branches of this one.
                    if (PumpX != PumpXTarget && PumpDelayCount >= PumpDelay && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special") && SourceObject.Model.Anim.GetNode("armfront").GetNode("special").NodeExists("pump2"))
                    {
                        if (StartedPump)
                        {
                            Audio.PlaySound("weapons/ShotgunPumpStart.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));
                            StartedPump = false;
                        }
                        if (PumpTimer > 0) PumpTimer = Math.Max(PumpTimer - dt, 0f);
                        // Example: with PumpTime 0.25 and 0.1 left on the timer, progress is 0.6.
                        PumpProgress = 1f - (PumpTimer / PumpTime);
                        // At the halfway point the pump reverses: the far target becomes the start
                        // and 0 becomes the target. The spent shell is ejected here rather than on
                        // firing, since EjectOnFire is false.
                        if (PumpPart == 0 && PumpProgress >= 0.5f)
                        {
                            PumpPart = 1;
                            PumpXStart = PumpXTarget;
                            PumpXTarget = 0;

                            EjectCasing();

                            Audio.PlaySound("weapons/ShotgunPumpEnd.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));
                        }
                        // Once complete, start and target are both 0. PumpX lands on 0, and the
                        // outer condition stops this branch from the next frame.
                        if (PumpPart == 1 && PumpProgress >= 1f)
                        {
                            PumpXStart = PumpXTarget;

                            if (ShootAfterPump && (SourceObject as Character).IsPlayer()) (SourceObject as Rupert).Shoot = true;
                        }
                        PumpX = Utils.LinearInterpolate(PumpXStart, PumpXTarget, PumpProgress);

                        // Dividing by TextureScale converts to node-local units. With a scale of
                        // 2, a PumpX of -4 gives a node X of -2.
                        SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("pump2").X = PumpX * (1 / SourceObject.Model.Anim.Data.TextureScale);
                    }
                    else if (PumpX != PumpXTarget && PumpDelayCount < PumpDelay) PumpDelayCount += dt;
                    else if (ReloadingAnimation && SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                    {
                        if (ReloadTimer > 0) ReloadTimer = Math.Max(ReloadTimer - dt, 0f);
                        // ReloadProgress runs from 0 to 1 as the timer counts down over
                        // ReloadTime.
                        ReloadProgress = 1f - (ReloadTimer / ReloadTime);

                        // A large dt can cross several phase boundaries in one frame, so the loop
                        // runs every skipped phase change in order. The ReloadProgress == 1 test
                        // makes all remaining phases run even if the summed float times end just
                        // above 1. Example: ReloadTime 0.35 with the timer at 0.25 and a 0.1 step
                        // takes progress from about 0.29 to about 0.57. That crosses 0.3 and 0.44,
                        // so phases 1 and 2 both begin in that frame.
                        while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1f || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart]))
                        {
                            ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
                            ReloadPart++;
                            // Past the last phase, pinning this to 1 lets the arm finish exactly
                            // on its target.
                            if (!(ReloadPart < ReloadAnimTimes.Length)) ReloadPartProgress = 1f;

                            ReloadAnimationPartChange();
                        }

                        // Example: progress 0.57 in phase 2 (start 0.44, length 0.34) gives about
                        // 0.38.
                        if (ReloadPart < ReloadAnimTimes.Length)
                            ReloadPartProgress = (ReloadProgress - ReloadPartLastCheck) / ReloadAnimTimes[ReloadPart];

                        ArmRot = Utils.LinearRotateTowards(ArmRotStart, ArmRotTarget, ReloadPartProgress);

                        SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;

                        ArmX = Utils.LinearInterpolate(ArmXStart, ArmXTarget, ReloadPartProgress, true, 1f);

                        SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmX * (1 / SourceObject.Model.Anim.Data.TextureScale);
                    }

                    if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
                    {
                        // The hand follows the pump at a fixed offset of 12.
                        HandPos.X = PumpX + 12;

                        SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").X = HandPos.X * (1 / SourceObject.Model.Anim.Data.TextureScale);
                    }
                }
            }
        }

        /// <summary>
        /// Called with ReloadPart already set to the phase being entered. Each call makes the
        /// previous target the new start, so the arm moves on from where the last phase left it.
        /// Phase 1 keeps the targets, so the arm holds still through it.
        /// </summary>
        private void ReloadAnimationPartChange()
        {
            ArmRotStart = ArmRotTarget;
            ArmXStart = ArmXTarget;
            switch (ReloadPart)
            {
                case 2:
                    ArmRotTarget = 3f;
                    ArmXTarget = 6;
                    break;

                case 3:
                    // Each cycle loads one shell at the start of phase 3.
                    IncAmmo(1);
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));
                    break;

                case 4:
                    // While not full, the cycle restarts from phase 0 with a fresh grab target, so
                    // shells load one per cycle until Ammo reaches AmmoMax. Resetting
                    // ReloadProgress to 0 also ends the caller's while loop. Only when full does
                    // the arm head back to 0, letting phase 5 be reached.
                    if (Ammo < AmmoMax)
                    {
                        ArmRotTarget = CalculateArmGrabPos();
                        ArmXTarget = ArmRotTarget * 0.15f;
                        ReloadTimer = ReloadTime;
                        ReloadPart = 0;
                        ReloadPartLastCheck = 0;
                        ReloadProgress = 0;
                    }
                    else
                    {
                        ArmRotTarget = 0;
                        ArmXTarget = 0;
                    }
                    break;

                case 5:
                    // Only the owning client calls ReloadEnd. Other clients just clear Reloading.
                    if ((SourceObject as Rupert).BelongsToClient == Game.ClientNo)
                        ReloadEnd(true);
                    else Reloading = false;

                    ReloadingAnimation = false;
                    break;
            }
        }

        public override void ResetAnimation()
        {
            // After the base reset, the arm and hand pose is reapplied, so a reset keeps the
            // current pump or reload pose. Arm X is taken from ArmXTarget, not ArmX.
            base.ResetAnimation();

            if (!SourceObject.Model.Anim.NodeExists("armfront")) return;

            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = ArmXTarget * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }

            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
            {
                HandPos.X = PumpX + 12;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").X = HandPos.X * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }
        }

        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // Pump time is reset on every shot. A shot during a pump shortens that pump by 0.05 s,
            // from 0.25 to 0.2. The timer is clamped so that 1 - timer/PumpTime cannot go below 0.
            PumpTime = PumpTimeDefault;

            if (PumpX != 0)
            {
                ShootAfterPump = true;

                PumpTime -= 0.05f;
                if (PumpTimer > PumpTime) PumpTimer = PumpTime;

                // In single player, or for the local owner, the shot is held back: -2 is returned
                // and base.Fire is not called. A remote holder's shot goes through at once.
                if (!Game.Multiplayer || SourceObject.BelongsToClient == Game.ClientNo) return -2;
            }
            ShootAfterPump = false;

            netID = base.Fire(pos, direction, targetPos, projInfo, netID);

            // Results of -2 or lower are passed on without starting a pump.
            if (netID <= -2) return netID;

            // A pump starts only from rest, aiming at PumpXMin once PumpDelay has passed.
            if (PumpX == 0 && PumpXTarget == 0)
            {
                PumpDelayCount = 0;
                PumpTimer = PumpTime;
                PumpPart = 0;
                PumpXStart = 0;
                PumpXTarget = PumpXMin;

                StartedPump = true;
            }

            return netID;
        }

        public override void Reload(bool syncOverNetwork = true)
        {
            base.Reload(syncOverNetwork);

            // The arm moves from its current pose to the grab angle. ArmXTarget is 0.15 of that
            // angle, so a 45-degree grab gives 6.75.
            ArmRotStart = ArmRot;
            ArmRotTarget = CalculateArmGrabPos();
            ArmXStart = ArmX;
            ArmXTarget = ArmRotTarget * 0.15f;

            ReloadTimer = ReloadTime;
            ReloadPart = 0;
            ReloadPartLastCheck = 0;

            ReloadingAnimation = true;
        }

        /// <summary>
        /// Arm state is zeroed and written to the node at once, because UpdateAnimation stops
        /// posing the arm once ReloadingAnimation is false.
        /// </summary>
        public override void ReloadInterrupt(bool syncOverNetwork = true)
        {
            base.ReloadInterrupt(syncOverNetwork);

            ArmRotStart = 0;
            ArmRot = 0;
            ArmXStart = 0;
            ArmX = 0;

            ReloadTimer = 0;

            ReloadingAnimation = false;

            if (SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = 0;
            }
        }

        /// <summary>
        /// The grab angle is 45 minus the front arm's rotation. For a Rupert it is shifted by -90
        /// on frame 11 or +90 on frame 13, then passed through LimitAngle. A result of exactly 0 is
        /// replaced by 45 plus the shift, for example -45 on frame 11.
        /// </summary>
        private float CalculateArmGrabPos()
        {
            float x = 0;
            if (SourceObject is Rupert)
            {
                if (SourceObject.Model.Anim.CurrentFrame == 11) x = -90f;
                else if (SourceObject.Model.Anim.CurrentFrame == 13) x = 90f;
            }

            float rot = Utils.LimitAngle(45 + -SourceObject.Model.Anim.GetNode("armfront").Rotation + x);
            if (rot == 0) rot = 45f + x;

            return rot;
        }
    }
}
