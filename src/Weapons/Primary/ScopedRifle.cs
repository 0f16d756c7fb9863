/*
 * Implements a five-round bolt-action rifle whose shots, bolt cycling and reloads are driven by a
 * per-frame animation state machine. A successful Fire calls PullBolt to arm a bolt cycle.
 * UpdateAnimation then waits PumpDelay, counts PumpTimer down and walks the PumpAnimTimes
 * segments, calling PumpAnimationPartChange at each boundary to pick new arm and bolt targets that
 * are interpolated in between. A reload hands over from the bolt cycle once the bolt is open, adds
 * one round per reload cycle, repeats until full or interrupted, and then finishes by closing the
 * bolt. Both animations share AnimPartLastCheck, AnimPartProgress and the arm Start/Target fields,
 * and Fired is checked before ReloadingAnimation, so the bolt cycle takes priority.
 */
using System;
using System.Collections.Generic;

namespace TALBETRA.Weapons.Primary
{
    /// <summary>
    /// Stats are set in the constructor and changed only by ApplyPerk; the remaining fields are
    /// animation state that UpdateAnimation advances each frame.
    /// </summary>
    internal class ScopedRifle : ProjectileWeapon
    {
        /// <summary>
        /// Duration of one reload cycle (one round) in the units of dt; ReloadTimer counts down
        /// from it, and ReloadProgress = 1 - ReloadTimer / ReloadTime runs from 0 to 1.
        /// </summary>
        private float ReloadTime = 0.6f;
        private float ReloadTimer = 0;
        private float ReloadProgress = 0;

        /// <summary>
        /// Fractions of ReloadProgress for each reload segment; they sum to 1.0, so the cumulative
        /// boundaries are 0.24, 0.38, 0.64, 0.68, 0.78, 0.88 and 1.0, where ReloadPart becomes 1
        /// through 7.
        /// </summary>
        private float[] ReloadAnimTimes = { 0.24f, 0.14f, 0.26f, 0.04f, 0.1f, 0.1f, 0.12f };
        private int ReloadPart = 0;
        /// <summary>
        /// Progress from 0 to 1 within the current segment of whichever animation is running, used
        /// by both arm and bolt interpolation; AnimPartLastCheck holds that segment's cumulative
        /// start and is shared by the reload and bolt animations.
        /// </summary>
        private float AnimPartProgress = 0;
        private float AnimPartLastCheck = 0;

        /// <summary>
        /// True while the reload animation owns the shared segment state; the bolt loop in
        /// UpdateAnimation stops as soon as this becomes set.
        /// </summary>
        private bool ReloadingAnimation = false;

        private float PumpTime = 0.6f;
        private float PumpTimer = 0;
        private float PumpProgress = 0;

        /// <summary>
        /// Bolt cycle segments, also summing to 1.0: boundaries 0.14, 0.22, 0.30, 0.42, 0.60, 0.72,
        /// 0.80, 0.88 and 1.0, where PumpPart becomes 1 through 9.
        /// </summary>
        private float[] PumpAnimTimes = { 0.14f, 0.08f, 0.08f, 0.12f, 0.18f, 0.12f, 0.08f, 0.08f, 0.12f };
        private int PumpPart = 0;
        private float AnimPartLastCheckPump = 0;
        /// <summary>
        /// Time accumulated since the shot; the bolt cycle only advances once this reaches
        /// PumpDelay. ShootAfterPump records a trigger press made during a cycle or reload.
        /// </summary>
        private float PumpDelayCount = 0;
        private bool ShootAfterPump = false;

        /// <summary>
        /// Current arm pose and the Start/Target pair it is interpolated between; each part change
        /// copies Target into Start before choosing a new Target.
        /// </summary>
        private float ArmRot = 0;
        private float ArmRotTarget = 0;
        private float ArmRotStart = 0;
        private float ArmX = 0;
        private float ArmXTarget = 0;
        private float ArmXStart = 0;

        /// <summary>
        /// Pause after a shot, in dt units, before the bolt animation begins; the arm pose is not
        /// updated during it.
        /// </summary>
        private float PumpDelay = 0.2f;

        /// <summary>
        /// EjectedCasing limits ejection to one casing per bolt cycle; Fired is true while a bolt
        /// cycle is pending or running.
        /// </summary>
        private bool EjectedCasing = false;
        private bool Fired = false;

        /// <summary>
        /// Bolt offset applied to the bolt nodes; -10 is the pulled-back position, and Reload
        /// checks BoltXTarget == -10 to tell whether the bolt is already open.
        /// </summary>
        private float BoltX = 0;
        private float BoltXTarget = 0;
        private float BoltXStart = 0;

        public ScopedRifle(TALBETRA.Game game, TALBETRA.Entities.Entity sourceObject) : base(game, sourceObject)
        {
            this.Damage = 18000;

            this.ProjectileSpeed = new MinMax(5000);
            this.KnockBack = 90f;
            this.ProjectileAmount = 1;
            this.ProjectileOffset = 0.5f;
            this.FireGap = 250;
            this.SetFireGapSoft(1120);
            this.HitMax = new MinMax(3, 4);
            this.Recoil = 10;

            this.DamageType = DamageType.RIFLE;

            this.ProjectilesUseHitList = false;

            // The magazine starts full; rounds are added back one per reload cycle by IncAmmo in
            // ReloadAnimationPartChange.
            this.AmmoMax = 5;
            this.Ammo = this.AmmoMax;

            this.ReloadInterruptible = true;
            this.TopOffAmmoOnReloadEnd = false;

            this.DisplayName = "Scoped Rifle";
            this.Frame = 15;

            this.Trail = new TALBETRA.Effects.Trail(this.Game);
            this.Trail.LineColor = new SFML.Graphics.Color(255, 255, 126, (byte)124);
            this.Trail.Thickness = 4.0f;
            this.Trail.FadeSpeed = 455f;

            //Audio
            this.SoundEffects_Fire.Add("weapons/SFX_Sniper1.ogg");
            this.SoundEffects_Fire.Add("weapons/SFX_Sniper2.ogg");

            this.SoundEffects_Fire_Pitch = 0.75f;
            this.SoundEffects_Fire_Volume = 1.1f;

            this.SoundEffects_Explosion = Assets.Sounds_Ricochet;
            this.SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;

            this.ExplosionDifferentOnFlesh = true;

            //Particles
            this.ExplosionAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            this.ExplosionAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

            this.MuzzleFlashAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            this.MuzzleFlashAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            this.MuzzleFlashAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));

            this.Decal = TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

            this.ModifiesCharHandPos = true;

            this.AmmoType = 3;
            this.EjectCasings = true;
            // Casings are ejected by UpdateAnimation once the arm has travelled back to -8 during
            // the bolt cycle.
            this.EjectOnFire = false;
            this.HandPos.X = 5;
        }

        /// <summary>
        /// Perk 1 raises the HitMax upper bound from 4 to 5; perk 2 shortens both fire gaps and
        /// both animation times; any other number changes nothing.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            if (no == 1)
            {
                this.HitMax = new MinMax(3, 5);
            }
            else if (no == 2)
            {
                this.FireGap = 180;
                this.SetFireGapSoft(1000);
                // Only the durations shrink; the segment fractions stay the same, so every part
                // boundary arrives proportionally earlier.
                this.ReloadTime = 0.45f;
                this.PumpTime = 0.5f;
            }
        }

        public override Object GetProjectileModel()
        {
            return TALBETRA.Display.Graphics.GetAnimatedSprite(this.Game, "effect/bullet/rifle.xml", true, true);
        }

        /// <summary>
        /// Runs only for a controllable Rupert whose model has an armfront node. Each frame it
        /// advances at most one of the bolt cycle or the reload animation, then writes the
        /// interpolated arm and bolt pose to the model nodes.
        /// </summary>
        public override void UpdateAnimation(float dt)
        {
            if (this.SourceObject is TALBETRA.Entities.Characters.Rupert && (this.SourceObject as TALBETRA.Entities.Characters.Rupert).CanControl)
            {
                if (this.SourceObject.Model.Anim.NodeExists("armfront"))
                {
                    #region pumpAnim

                    if (this.Fired && this.PumpDelayCount >= this.PumpDelay)
                    {
                        // The timer clamps at 0, so PumpProgress reaches exactly 1 and the == 1
                        // test in the loop flushes every remaining segment.
                        if (this.PumpTimer > 0)
                            this.PumpTimer = Math.Max(this.PumpTimer - dt, 0);

                        this.PumpProgress = 1 - (this.PumpTimer / this.PumpTime);

                        // Crosses every segment boundary passed this frame, so a long dt fires
                        // several part changes in order. Example: PumpProgress 0.26 with PumpPart
                        // 2 and AnimPartLastCheck 0.22 stays in segment 2, and AnimPartProgress
                        // becomes (0.26 - 0.22) / 0.08 = 0.5.
                        while (this.PumpPart < this.PumpAnimTimes.Length && (this.PumpProgress == 1 || this.PumpProgress >= this.AnimPartLastCheck + this.PumpAnimTimes[this.PumpPart]))
                        {
                            this.AnimPartLastCheck += this.PumpAnimTimes[this.PumpPart];
                            this.PumpPart++;

                            if (this.PumpPart >= this.PumpAnimTimes.Length)
                                this.AnimPartProgress = 1;

                            this.PumpAnimationPartChange();

                            // Part 6 may hand over to the reload animation, which resets
                            // AnimPartLastCheck; breaking here keeps the bolt loop from consuming
                            // the reload's fresh state.
                            if (this.ReloadingAnimation)
                                break;
                        }

                        // Skipped after a handover so the AnimPartProgress of 0 set for the reload
                        // is kept.
                        if (!this.ReloadingAnimation && this.PumpPart < this.PumpAnimTimes.Length)
                            this.AnimPartProgress = (this.PumpProgress - this.AnimPartLastCheck) / this.PumpAnimTimes[this.PumpPart];

                        //animation
                        if (!this.EjectedCasing && this.ArmX <= -8)
                        {
                            // The arm reaches -8 while moving toward the bolt-back target chosen
                            // at part 4.
                            this.EjectCasing();
                            this.EjectedCasing = true;
                        }
                    }
                    else if (this.Fired)
                        this.PumpDelayCount += dt;
                    else if (this.ReloadingAnimation && this.SourceObject.Model.Anim.NodeExists("armfront") && this.SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                    {

                        //timer
                        if (this.ReloadTimer > 0)
                            this.ReloadTimer = Math.Max(this.ReloadTimer - dt, 0);

                        // Same segment walk as the bolt cycle but without a break, because
                        // ReloadAnimationPartChange either restarts the cycle with ReloadProgress
                        // 0 or ends it at part 7, and both end the loop.
                        this.ReloadProgress = 1 - (this.ReloadTimer / this.ReloadTime);

                        while (this.ReloadPart < this.ReloadAnimTimes.Length && (this.ReloadProgress == 1 || this.ReloadProgress >= this.AnimPartLastCheck + this.ReloadAnimTimes[this.ReloadPart]))
                        {
                            this.AnimPartLastCheck += this.ReloadAnimTimes[this.ReloadPart];
                            this.ReloadPart++;

                            if (this.ReloadPart >= this.ReloadAnimTimes.Length)
                                this.AnimPartProgress = 1;

                            this.ReloadAnimationPartChange();
                        }

                        // Skipped once part 7 is reached, leaving the 0 set by the finish step.
                        if (this.ReloadPart < this.ReloadAnimTimes.Length)
                            this.AnimPartProgress = (this.ReloadProgress - this.AnimPartLastCheck) / this.ReloadAnimTimes[this.ReloadPart];
                    }

                    #endregion

                    // During the PumpDelay pause after a shot the pose stays frozen; otherwise arm
                    // and bolt move from Start to Target by AnimPartProgress.
                    if (!this.Fired || this.PumpDelayCount >= this.PumpDelay)
                    {
                        this.ArmRot = Utils.LinearRotateTowards(this.ArmRotStart, this.ArmRotTarget, this.AnimPartProgress, 0.002f);
                        this.ArmX = Utils.LinearInterpolate(this.ArmXStart, this.ArmXTarget, this.AnimPartProgress, true);

                        if (this.SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                        {
                            this.SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = this.ArmRot;
                            // Offsets are divided by the model's TextureScale to turn them into
                            // node units.
                            this.SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = this.ArmX * (1 / this.SourceObject.Model.Anim.Data.TextureScale);
                        }

                        this.BoltX = Utils.LinearInterpolate(this.BoltXStart, this.BoltXTarget, this.AnimPartProgress, true);

                        if (this.SourceObject.Model.Anim.GetNode("armfront").GetNode("special")?.GetNode("sniperRifleBoltHandle") != null)
                        {
                            // The handle moves 0.6 times as far as the bolt and flattens as the
                            // bolt opens: BoltX -10 gives ScaleY 1 - min(0.5, 0.5) = 0.5, and
                            // BoltX -1 gives 0.95.
                            this.SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("sniperRifleBoltHandle").X = this.BoltX * 0.6f * (1 / this.SourceObject.Model.Anim.Data.TextureScale);
                            this.SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("sniperRifleBoltHandle").ScaleY = 1 - Math.Min(0.5f, (0.5f * Math.Abs(this.BoltX / 10f)));
                            this.SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("sniperRifleBolt").X = this.BoltX * (1 / this.SourceObject.Model.Anim.Data.TextureScale);
                        }
                    }

                    if (this.SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
                    {
                        // The second hand is pinned to a fixed offset every frame.
                        this.SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new SFML.System.Vector2f(5, -5) * (1 / this.SourceObject.Model.Anim.Data.TextureScale);
                    }
                }
            }
        }

        /// <summary>
        /// Called with ReloadPart already advanced to the part just entered; parts 1, 3 and 5 keep
        /// the previous targets, so the arm holds still during them.
        /// </summary>
        private void ReloadAnimationPartChange()
        {
            this.ArmRotStart = this.ArmRotTarget;
            this.ArmXStart = this.ArmXTarget;

            switch (this.ReloadPart)
            {
                case 2:
                    this.ArmRotTarget = -25f;
                    this.ArmXTarget = 12;
                    break;
                case 4:
                    this.ArmRotTarget = -10;
                    this.ArmXTarget = 10;
                    // The round is added at boundary 0.68 of the cycle, together with the load
                    // sound.
                    this.IncAmmo(1);

                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(this.SourceObject.X, this.Game.Camera), 0.9f);
                    break;
                case 6:
                    this.ArmXTarget = 0;

                    // Another cycle starts while the magazine is not full and no shot is queued;
                    // resetting ReloadProgress to 0 also ends the loop in UpdateAnimation.
                    // Example: with 2 of 5 rounds, cycles run at 3, 4 and 5 rounds, and only the
                    // third goes on to part 7.
                    if (this.Ammo < this.AmmoMax && !this.ShootAfterPump)
                    {
                        this.ArmRotTarget = this.CalculateArmGrabPos();
                        this.ReloadTimer = this.ReloadTime;
                        this.ReloadPart = 0;
                        this.AnimPartLastCheck = 0;
                        this.ReloadProgress = 0;
                    }
                    else
                        this.ArmRotTarget = 0;
                    break;
                case 7: //finish reload
                    this.Reloading = false;
                    this.ReloadingAnimation = false;

                    //pump anim
                    this.ArmRotTarget = -12;
                    this.ArmXTarget = -8;
                    this.BoltXTarget = -10;
                    this.Fired = true;
                    // The bolt cycle resumes at part 4 with the bolt already open, its delay
                    // skipped and its casing marked as ejected, so only segments 4 to 8 play; they
                    // add up to 0.58, so the bolt closes at 0.58 of PumpTime.
                    this.PumpPart = 4;
                    this.AnimPartLastCheck = 0;
                    this.PumpDelayCount = this.PumpDelay;
                    this.AnimPartProgress = 0;
                    this.PumpTimer = this.PumpTime;
                    this.ReloadProgress = 0;

                    this.EjectedCasing = true;
                    break;
            }
        }

        /// <summary>
        /// Called with PumpPart already advanced; here the bolt's Start also follows its Target.
        /// Parts 1, 3 and 5 keep the previous targets.
        /// </summary>
        private void PumpAnimationPartChange()
        {
            this.ArmRotStart = this.ArmRotTarget;
            this.ArmXStart = this.ArmXTarget;
            this.BoltXStart = this.BoltXTarget;

            switch (this.PumpPart)
            {
                case 2: //close open
                    this.ArmRotTarget = -15;
                    this.ArmXTarget = 4;
                    this.BoltXTarget = -1;
                    Audio.PlaySound("weapons/BoltPull.ogg", 0, -1, 0.75f * Audio.VolumeScaleBasedOnPos(this.SourceObject.X, this.Game.Camera), 1f);
                    break;
                case 4: //bolt back
                    this.ArmRotTarget = -12;
                    this.ArmXTarget = -8;
                    this.BoltXTarget = -10;
                    this.AnimPartLastCheckPump = this.AnimPartLastCheck;
                    break;
                case 6: //bolt forward, pull in ammo
                    // With the bolt open and a reload pending, control passes to the reload
                    // animation without closing the bolt. Fired is cleared first so the reload
                    // branch runs next frame, and Reload(false) sees BoltXTarget -10 and starts
                    // the reload cycle with no network event.
                    if (this.Reloading)
                    {
                        this.Fired = false;
                        this.Reload(false);
                        this.AnimPartProgress = 0;
                    }
                    else
                    {
                        Audio.PlaySound("weapons/BoltPullReverse.ogg", 0, -1, 0.55f * Audio.VolumeScaleBasedOnPos(this.SourceObject.X, this.Game.Camera), 1.25f);

                        this.ArmRotTarget = -15;
                        this.ArmXTarget = 4;
                        this.BoltXTarget = -1;
                    }
                    break;
                case 7: //bolt forward, close weapon
                    this.ArmRotTarget = -10;
                    this.ArmXTarget = 4;
                    this.BoltXTarget = 0;
                    break;
                case 8: //arm back
                    this.ArmRotTarget = 0;
                    this.ArmXTarget = 0;
                    break;
                case 9: //end
                    this.Fired = false;

                    // A queued shot is taken only if a round is left and the owner is a player; it
                    // clears any reload state and sets the Rupert's Shoot flag.
                    if (this.ShootAfterPump && this.Ammo > 0 && (this.SourceObject as TALBETRA.Entities.Characters.Character).IsPlayer())
                    {
                        this.Reloading = false;
                        this.ReloadingAnimation = false;
                        (this.SourceObject as TALBETRA.Entities.Characters.Rupert).Shoot = true;
                    }
                    else if (this.Reloading)
                    {
                        this.Reloading = false;
                        this.ReloadingAnimation = false;
                        // A reload still pending when the bolt closes starts again; BoltXTarget is
                        // 0 at this point, so Reload reopens the bolt through PullBolt.
                        this.Reload();
                    }
                    break;
            }
        }

        /// <summary>
        /// Reapplies the stored arm pose after the base reset; X uses ArmXTarget rather than ArmX,
        /// so the arm is shown at its destination.
        /// </summary>
        public override void ResetAnimation()
        {
            base.ResetAnimation();

            if (!this.SourceObject.Model.Anim.NodeExists("armfront"))
                return;

            if (this.SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                this.SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = this.ArmRot;
                this.SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = this.ArmXTarget * (1 / this.SourceObject.Model.Anim.Data.TextureScale);
            }

            if (this.SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
            {
                this.SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Position = new SFML.System.Vector2f(5, -5) * (1 / this.SourceObject.Model.Anim.Data.TextureScale);
            }
        }

        public override int Fire(SFML.System.Vector2f pos, float direction, SFML.System.Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // While a bolt cycle or reload is under way, a press by the local owner (or any press
            // in single player) is not fired but queued through ReloadInterrupt, and -2 is
            // returned; in multiplayer, weapons owned by other clients fall through to base.Fire.
            if(this.Fired || this.Reloading)
            {
                if (!this.Game.Multiplayer || (this.SourceObject.BelongsToClient == this.Game.ClientNo))
                {
                    this.ReloadInterrupt(true);
                    return -2;
                }
            }

            int shotCode = base.Fire(pos, direction, targetPos, projInfo, netID);

            // Codes of -2 or lower are returned unchanged, and no bolt cycle starts.
            if (shotCode <= -2)
                return shotCode;

            // A successful shot consumes any queued shot and starts the bolt cycle.
            this.ShootAfterPump = false;
            this.PullBolt();

            return shotCode;
        }

        /// <summary>
        /// Arms a bolt cycle from the arm's current pose: the PumpDelay wait starts over, the
        /// casing becomes ejectable again, and all segment counters return to 0.
        /// </summary>
        private void PullBolt()
        {
            this.PumpDelayCount = 0;

            this.ArmRotTarget = -10;
            this.ArmRotStart = this.ArmRot;
            this.ArmXTarget = 4;
            this.ArmXStart = this.ArmX;
            this.EjectedCasing = false;
            this.Fired = true;
            this.PumpTimer = this.PumpTime;

            this.PumpPart = 0;
            this.AnimPartLastCheck = 0;
            this.ReloadPart = 0;
            this.ReloadProgress = 0;
            this.AnimPartProgress = 0;
        }

        /// <summary>
        /// If the bolt is not open, a bolt cycle runs first with no casing, and the switch to the
        /// reload animation happens at pump part 6; only when the bolt is already open (BoltXTarget
        /// -10) does the reload cycle start here.
        /// </summary>
        public override void Reload(bool syncOverNetwork = true)
        {
            base.Reload(syncOverNetwork);

            if (this.BoltXTarget != -10)
            {
                this.PullBolt();
                this.EjectedCasing = true; //no eject at start

                return;
            }


            this.ArmRotStart = this.ArmRot;
            this.ArmRotTarget = this.CalculateArmGrabPos();
            // The arm slides in proportion to its grab angle; for example, 45 gives an ArmXTarget
            // of 6.75.
            this.ArmXTarget = this.ArmRotTarget * 0.15f;
            this.ArmXStart = this.ArmX;

            this.ReloadTimer = this.ReloadTime;
            this.ReloadPart = 0;
            this.AnimPartLastCheck = 0;
            this.ReloadingAnimation = true;
        }

        /// <summary>
        /// Queues a shot. With ShootAfterPump set, the reload stops repeating at its next part 6,
        /// and the end of the bolt cycle fires. The event is sent only when syncOverNetwork is
        /// true.
        /// </summary>
        public override void ReloadInterrupt(bool syncOverNetwork)
        {
            if(!this.Reloading || this.Ammo >= 1)
                this.ShootAfterPump = true;

            this.ShootAfterPump = true;

            if(syncOverNetwork)
                this.NetworkObjectEvent((int)TALBETRA.Networking.NetworkUpdateType.ReloadInterrupt);
        }

        /// <summary>
        /// Computes the arm's grab angle as a 45-degree offset against the armfront node's
        /// rotation, shifted by -90 or 90 on model frames 11 and 13 for a Rupert, then passed
        /// through Utils.LimitAngle.
        /// </summary>
        private float CalculateArmGrabPos()
        {
            float a = 0f;

            if (this.SourceObject is TALBETRA.Entities.Characters.Rupert)
            {
                if (this.SourceObject.Model.CurrentFrame == 11)
                    a = -90f;
                else if (this.SourceObject.Model.CurrentFrame == 13)
                    a = 90f;
            }

            float r = Utils.LimitAngle(45f + ((float)(this.SourceObject.Model.Anim.GetNode("armfront").Rotation) * -1f) + a);

            // A limited result of exactly 0 is replaced by 45 + a, which is 45, -45 or 135, so the
            // returned angle is never 0.
            if (r == 0)
                r = 45f + a;

            return r;
        }
    }
}
