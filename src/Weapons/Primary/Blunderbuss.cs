/*
 * Gives a shotgun-style primary weapon that fires its whole loaded ammo count as pellets in one
 * shot, then reloads through a timed, multi-phase animation of the front arm and gun on a Rupert
 * model. Reload starts the timer, and UpdateAnimation advances it each frame. Each time a phase
 * boundary in ReloadAnimTimes is crossed, ReloadAnimationPartChange runs: it sets new arm and gun
 * rotation targets and adds shells at phase 5. At phase 6 it loops back to phase 2 until the gun
 * is full or a shot was requested. Firing during a reload only sets ShootAfterReload through
 * ReloadInterrupt, and the queued shot is released at phase 7.
 */
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Primary
{
    class Blunderbuss : ProjectileWeapon
    {
        float ReloadTime = .65f;
        float ReloadTimer = 0f;
        float ReloadProgress = 0f;
        /// <summary>
        /// Durations of the seven reload phases as fractions of ReloadProgress. They sum to 1.0, so
        /// the final phase ends exactly when the timer runs out.
        /// </summary>
        float[] ReloadAnimTimes = new float[] { .14f, .22f, .12f, .08f, .16f, .1f, .18f };
        int ReloadPart = 0;
        float ReloadPartProgress = 0f;
        float ReloadPartLastCheck = 0f;
        bool ReloadingAnimation = false;
        bool ShootAfterReload = false;
        float ArmRot = 0f;
        float ArmRotTarget = 0f;
        float ArmRotStart = 0f;
        float ArmXTarget = 0f;
        float GunRot = 0f;
        float GunRotTarget = 0f;
        float GunRotStart = 0f;

        public Blunderbuss (Game game, Entity sourceObject) : base (game, sourceObject)
        {
            Damage = 1900;
            ProjectileSpeed = new MinMax(2150, 3600);
            KnockBack = 10f;
            ProjectileAmount = 20;
            ProjectileOffset = 0.4f;
            Spread = 30;
            RandomTargetPosoffset.Set(0, 200);
            DamageType = DamageType.SHOTGUN;
            FireGap = 600;
            HeavyImpactChance = 3;
            Recoil = 30f;
            HitMax = new MinMax(1, 2);
            SpreadProjectileSpawnPos = 0.4f;
            AmmoMax = 30;
            Ammo = 15;
            ReloadInterruptible = true;
            DefaultAmmoDec = false;
            TopOffAmmoOnReloadEnd = false; //We do this manually in the Reloading animation for shotty
            DisplayName = "Blunderbuss";
            Frame = 14;
            Trail = new Effects.Trail(Game);
            Trail.LineColor = new Color(245, 143, 0, 124);
            Trail.Thickness = 4f;
            Trail.FadeSpeed = 1800f;

            SoundEffects_Fire.Add("weapons/Blunderbuss.ogg");
            SoundEffects_Fire_Volume = .85f;
            SoundEffects_Explosion = Assets.Sounds_Ricochet;
            SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
            ExplosionDifferentOnFlesh = true;

            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));
            MuzzleFlashScale = 1.25f;
            MuzzleFlashTint = new Color(255, 197, 44);

            Decal = Graphics.GetAnimatedSpriteData(@"effect/bulletHole.xml");

            AmmoType = 7;
            EjectCasings = false;

            EjectOnFire = false;

            HandPos.X = 5f;
        }

        public override void ApplyPerk(int no)
        {
            if (no == 1)
            {//Rate of fire I
                FireGap = 500;
            }
            else if (no == 2)
            {//Ammo Increase I
                AmmoMax = 33;
                // A gun that was full at the old maximum of 30 is raised to the new maximum, so it
                // stays full.
                if (Ammo == 30)
                    Ammo = 33;
            }
        }

        public override object GetProjectileModel()
        {
            var anim = Graphics.GetAnimatedSprite(Game, @"effect/bullet/ball.xml", true, true);
            // Each pellet gets a random frame of the ball sprite and a scale of about 0.7 to 1.0.
            anim.GotoAndStop(Utils.RandomInt(1, anim.TotalFrames));
            anim.SetScale(Utils.RandomInt(70, 100) / 100f);
            return anim;
        }

        public override void UpdateAnimation(float dt)
        {
            // Only a controllable Rupert is animated, so the casts to Rupert further down rely on
            // this check.
            if (!(SourceObject is Rupert) || !(SourceObject as Rupert).CanControl)
                return;

            if (!SourceObject.Model.Anim.NodeExists ("armfront"))
                return;

            if (ReloadingAnimation && SourceObject.Model.Anim.NodeExists ("armfront") && SourceObject.Model.Anim.GetNode ("armfront").NodeExists ("arm2"))
            {
                //Update Reloading Animation
                //Check how long to keep working on the current part/progress
                if (ReloadTimer > 0)
                    ReloadTimer = System.Math.Max (ReloadTimer - dt, 0);
                // Maps the remaining timer to 0..1 progress; for example, a timer of .325 out of
                // .65 gives .5.
                ReloadProgress = 1 - (ReloadTimer / ReloadTime);

                // A loop rather than a single check, so that a long frame can cross several phase
                // boundaries at once. Progress of 1 forces every remaining phase to run. At .5
                // progress, the boundaries at .14, .36 and .48 are passed, leaving ReloadPart 3
                // and ReloadPartLastCheck .48.
                while (ReloadPart < ReloadAnimTimes.Length)
                {
                    if (ReloadProgress == 1 || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart])
                    {
                        ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
                        ReloadPart++;

                        // Pins the last phase at full progress so the final interpolation reaches
                        // its targets exactly.
                        if(ReloadPart >= ReloadAnimTimes.Length)
                            ReloadPartProgress = 1f;
                        ReloadAnimationPartChange();
                    }
                    else
                        break;
                }
                
                // Continuing the trace above, (.5 - .48) / .08 gives .25 through phase 3.
                if(ReloadPart < ReloadAnimTimes.Length)
                    ReloadPartProgress = (ReloadProgress - ReloadPartLastCheck) / ReloadAnimTimes[ReloadPart];

                //Update props according to animation
                ArmRot = Utils.LinearRotateTowards (ArmRotStart, ArmRotTarget, ReloadPartProgress, .002f);
                
                SourceObject.Model.Anim.GetNode ("armfront").GetNode ("arm2").Rotation = ArmRot;

                // Derives the arm's sideways shift from its rotation: a negative angle shifts by
                // half its size, so -28 gives 14, and a positive angle shifts by 0.15 of it.
                if (ArmRot < 0f)
                    ArmXTarget = -ArmRot / 2f;
                else
                    ArmXTarget = ArmRot * .15f;
                
                // Offsets are multiplied by the inverse of TextureScale so they stay proportional
                // to the model's texture scale.
                SourceObject.Model.Anim.GetNode ("armfront").GetNode ("arm2").X = ArmXTarget * (1 / SourceObject.Model.Anim.Data.TextureScale);

                GunRot = Utils.LinearRotateTowards (GunRotStart, GunRotTarget, ReloadPartProgress, .002f);
                SourceObject.Model.Anim.GetNode ("armfront").GetNode ("special").Rotation = GunRot;
                // The gun slides as it tilts; at -70 it moves by (-3.5, 14) before scaling.
                SourceObject.Model.Anim.GetNode ("armfront").GetNode ("special").Position = new Vector2f (GunRot * .05f, -(GunRot * .2f)) * (1 / SourceObject.Model.Anim.Data.TextureScale);
                
                //Move the front hand with the gun
                if (SourceObject.Model.Anim.GetNode ("armfront").NodeExists ("hand2")) {
                    // At GunRot 0 this gives the same (10, -5) rest offset that the idle branch
                    // below uses, so the hand does not jump when the reload ends.
                    SourceObject.Model.Anim.GetNode ("armfront").GetNode ("hand2").Position = new Vector2f (10 + GunRot * .25f, -5 - GunRot * .15f) * (1 / SourceObject.Model.Anim.Data.TextureScale);
                    SourceObject.Model.Anim.GetNode ("armfront").GetNode ("hand2").Rotation = GunRot * .75f;
                }
            }

            //Move hand in idle state
            if (!ReloadingAnimation && SourceObject.Model.Anim.GetNode ("armfront").NodeExists ("hand2"))
            {
                SourceObject.Model.Anim.GetNode ("armfront").GetNode ("hand2").Position = new Vector2f (10, -5) * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }
        }

        void ReloadAnimationPartChange()
        {
            // Each phase starts from the previous phase's targets, so the motion continues without
            // a jump.
            ArmRotStart = ArmRotTarget;
            GunRotStart = GunRotTarget;
            switch (ReloadPart)
            {
                // Phase 2 starts the arm from its actual current angle and tips the gun from 0 to
                // -70.
                case 2:
                    ArmRotStart = ArmRot;
                    GunRotStart = 0;
                    GunRotTarget = -70;
                    break;
                case 3:
                    ArmRotTarget = CalculateArmGrabPos();
                    break;
                case 4:
                    ArmRotTarget = -28f;
                    break;
                case 5:
                    // An empty gun gets 6 shells per cycle and a partly loaded one gets 3. The
                    // load sound's volume depends on the source's position relative to the camera,
                    // and its pitch is about 0.5 to 0.7.
                    IncAmmo(Ammo == 0 ? 6 : 3, true);
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, .7f * Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera), Utils.RandomInt(50, 70) / 100f);
                    break;
                case 6:
                    // To keep loading, the timer restarts at phase 2 with a new grab target.
                    // Because ArmRotStart and GunRotStart were just set to the old targets, the
                    // repeated phase 2 moves the arm from -28 to the grab angle while the gun
                    // stays at -70. If the gun is full or a shot is waiting, both return to 0
                    // instead.
                    if (Ammo < AmmoMax && !ShootAfterReload)
                    {
                        ArmRotTarget = CalculateArmGrabPos();
                        ReloadTimer = ReloadTime;
                        ReloadPart = 2;
                        ReloadPartLastCheck = 0f;
                        ReloadProgress = 0f;
                    }
                    else
                    {
                        ArmRotTarget = 0;
                        GunRotTarget = 0;
                    }
                    break;
                case 7:
                    // A shot queued during the reload is released here by setting Shoot on the
                    // Rupert.
                    if(ShootAfterReload && (SourceObject as Character).IsPlayer())
                    {
                        Reloading = false;
                        ReloadingAnimation = false;
                        (SourceObject as Rupert).Shoot = true;
                    }
                    else
                    {
                        // Only the owning client calls ReloadEnd; other clients only clear the
                        // Reloading flag.
                        if ((SourceObject as Rupert).BelongsToClient == Game.ClientNo)
                            ReloadEnd(true);
                        else
                            Reloading = false;

                        ReloadingAnimation = false;
                    }
                    (SourceObject as Rupert).CanAimWeapon = true;
                    break;
            }
        }

        public override void ResetAnimation()
        {
            // Puts the animation back at rest and restores aiming, which Reload disabled.
            base.ResetAnimation();
            ArmRot = 0;
            ArmRotStart = 0;
            GunRotStart = 0;
            ReloadTimer = 0f;
            ArmRotTarget = 0;
            GunRotTarget = 0;
            ReloadingAnimation = false;
            (SourceObject as Rupert).CanAimWeapon = true;

            AnimatedSprite arm = SourceObject.Model.Anim.GetNode ("armfront");
            if (arm == null)
                return;

            if (arm.NodeExists ("arm2", true) == true) {
                arm.GetNode ("arm2", false, 10, false).Rotation = ArmRot;
                arm.GetNode ("arm2", false, 10, false).X = ArmXTarget;
            }
            
            if (arm.NodeExists ("hand2", true) == true) {
                arm.GetNode ("hand2", false, 10, false).Position = new Vector2f (10, -5) * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }
        }

        /// <summary>
        /// While reloading, the single-player or owning side fires nothing and returns -2, so the
        /// shot waits for the reload to finish. A shot that does fire spends all remaining ammo
        /// through DecAmmo(Ammo).
        /// </summary>
        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            if (Reloading)
            {
                if (!Game.Multiplayer || SourceObject.BelongsToClient == Game.ClientNo)
                {
                    ReloadInterrupt(true);
                
                    return -2;
                }
            }

            // Clears any queued shot, since this call is the shot.
            ShootAfterReload = false;

            SoundEffects_Fire_Pitch = Utils.RandomInt(80, 110) / 100f;
            // The flash grows with the pellet count: 30 ammo gives 1.3 and 15 gives 1.1.
            MuzzleFlashScale = .9f + .4f * (Ammo / (float)30);
            // Pellet count equals the loaded ammo, so a fuller gun fires a denser blast.
            ProjectileAmount = (uint)Ammo;

            int rVal = base.Fire(pos, direction, targetPos, projInfo, netID);

            // Results of -2 or lower mean the shot did not happen, so no smoke is made and no ammo
            // is spent.
            if (rVal <= -2)
                return rVal;

            AnimatedSprite smoke = Graphics.GetAnimatedSprite(Game, @"effect/explosionSmoke.xml", true, true);
            smoke.Position = pos;
            smoke.Rotation = direction + 90;
            // Smoke size also follows the ammo count, from 0.3 up to 0.45 at 30 ammo.
            smoke.SetScale(.3f + .15f * (Ammo / (float)30));
            if (Utils.RandomInt(0, 1) == 1)
                smoke.ScaleX = -smoke.ScaleX;
            smoke.Looping = false;
            smoke.RemoveOnAnimationFinish = true;
            // Evaluates to 500 / 60 / 1000, about 0.00833.
            smoke.FrameLength = 500 / (float)60 / 1000;
            Game.Layer_OtherAbove.AddChild(smoke, true, true);

            //Decrement ammo
            DecAmmo(Ammo);

            return rVal;
        }

        public override void Reload(bool syncOverNetwork = true)
        {
            // The phase counters are reset here, and the progress values are recomputed on the
            // next UpdateAnimation. Aiming stays off until phase 7 or ResetAnimation turns it back
            // on.
            base.Reload (syncOverNetwork);
            ReloadTimer = ReloadTime;
            ReloadPart = 0;
            ReloadPartLastCheck = 0f;
            ReloadingAnimation = true;
            (SourceObject as Rupert).CanAimWeapon = false;
        }

        public override void ReloadInterrupt(bool syncOverNetwork)
        {
            // Does not stop the reload right away; it only marks a shot as wanted so phase 6 stops
            // looping and phase 7 fires. When syncing, it also sends network object event 82.
            ShootAfterReload = true;
            if (syncOverNetwork)
                NetworkObjectEvent(82, true);
        }

        /// <summary>
        /// Angle to hit when grabbing a shell
        /// </summary>
        float CalculateArmGrabPos()
        {
            // Model frames 11 and 13 shift the grab angle by -90 and +90. The angle is 45 minus
            // the armfront rotation plus that shift, passed through LimitAngle; for example, frame
            // 12 with an armfront rotation of 10 gives 35. A result of exactly 0 is replaced by 45
            // plus the shift.
            float posOffset = 0;
            if (SourceObject is Rupert)
            {
                if (SourceObject.Model.CurrentFrame == 11)
                    posOffset = -90f;
                else if (SourceObject.Model.CurrentFrame == 13)
                    posOffset = 90f;
            }

            float angle = Utils.LimitAngle(45 - SourceObject.Model.Anim.GetNode ("armfront").Rotation + posOffset);
            if (angle == 0)
                angle = 45f + posOffset;

            return angle;
        }
    }
}
