/*
 * Implements a two-shell shotgun whose reload is a timed, scripted animation. Reload opens the
 * barrels and arms the animation. UpdateAnimation then waits ReloadDelay seconds, runs a
 * ReloadTime-second timer, and splits its 0–1 progress into six parts given by ReloadAnimTimes. At
 * each part boundary ReloadAnimationPartChange sets new barrel and arm targets, plays sounds and,
 * after the last part, ends the reload. The barrel, arm and hand nodes of the carrier's model are
 * posed from that progress, ResetAnimation restores them, and Fire may take an extra shell.
 */
using System;
using System.Collections.Generic;

namespace TALBETRA.Weapons.Primary
{
    class DoubleBarrelShotgun : ProjectileWeapon
    {
        /// <summary>
        /// Seconds UpdateAnimation waits after Reload before the reload timer starts; nothing is
        /// posed during this wait. Perk 1 lowers it.
        /// </summary>
        float ReloadDelay = 0.45f;
        /// <summary>
        /// Seconds for reload progress to go from 0 to 1 across all six parts.
        /// </summary>
        float ReloadTime = 0.85f;

        float ReloadTimer = 0;
        float ReloadProgress = 0;
        /// <summary>
        /// Share of ReloadProgress taken by each part. The shares add up to 1.0, so the last
        /// boundary falls at full progress. At progress 0.35 the boundaries 0.12 and 0.30 are
        /// passed but 0.56 is not, so part 2 runs at (0.35-0.30)/0.26 ≈ 0.19.
        /// </summary>
        readonly float[] ReloadAnimTimes = { 0.12f, 0.18f, 0.26f, 0.12f, 0.20f, 0.12f };
        int ReloadPart = 0;
        float ReloadPartProgress = 0;
        float ReloadPartLastCheck = 0;
        bool ReloadingAnimation = false;

        /// <summary>
        /// Within each part the barrels move from BarrelRotStart toward BarrelRotTarget. Reload
        /// sets these to 0 and BarrelRotMax, so part 0 opens the barrels.
        /// </summary>
        float BarrelRot = 0;
        float BarrelRotStart = 0;
        float BarrelRotTarget = 0;
        readonly float BarrelRotMax = 65;

        float ReloadDelayCount = 0;

        /// <summary>
        /// Stops the casings from being ejected more than once per reload.
        /// </summary>
        bool EjectedCasings = false;

        /// <summary>
        /// ArmRot keeps its value after the animation, so ResetAnimation can reapply it.
        /// </summary>
        float ArmRot = 0;
        float ArmRotatStart = 0;
        float ArmRotTarget = 0;

        public DoubleBarrelShotgun(Game game, Entities.Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 1000;
            ProjectileSpeed = new MinMax(2500, 3500);
            KnockBack = 10;
            ProjectileAmount = 16;
            ProjectileOffset = 0.5f;
            Spread = 18;
            RandomTargetPosoffset.Set(0, 100);
            DamageType = DamageType.SHOTGUN;
            FireGap = 600;
            SetFireGapSoft(750);
            HeavyImpactChance = 4;
            Recoil = 25;
            AmmoMax = 2;
            Ammo = AmmoMax;
            DisplayName = "Double Barrel Shotgun";

            Frame = 8;

            Trail = new Effects.Trail(Game);
            Trail.LineColor = new SFML.Graphics.Color(224, 183, 122, 124);
            Trail.Thickness = 2;
            Trail.FadeSpeed = 1800;

            SoundEffects_Fire.Add("weapons/SFX_Shotgun1.ogg");
            SoundEffects_Fire.Add("weapons/SFX_Shotgun2.ogg");
            SoundEffects_Explosion = Assets.Sounds_Ricochet;
            SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
            ExplosionDifferentOnFlesh = true;

            ExplosionAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

            MuzzleFlashAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            MuzzleFlashAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            MuzzleFlashAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));

            Decal = Display.Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

            ModifiesCharHandPos = true;

            AmmoType = 2;

            // Casings come out during the reload, once the barrels pass 25 degrees in
            // UpdateAnimation, not when the gun fires.
            EjectCasings = true;
            EjectOnFire = false;

            HandPos.X = 5;
        }

        /// <summary>
        /// Perk 1 shortens both fire gaps and both reload phases. Perk 2 raises the pellet count
        /// from 16 to 20. Any other number changes nothing.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            if (no == 1)
            {
                FireGap = 500;
                SetFireGapSoft(650);
                ReloadDelay = 0.35f;
                ReloadTime = 0.65f;
            }
            else if (no == 2)
            {
                ProjectileAmount = 20;
            }
        }

        public override object GetProjectileModel()
        {
            return Display.Graphics.GetAnimatedSprite(Game, "effect/bullet/shotgun.xml");
        }

        public override void UpdateAnimation(float dt)
        {
            // Runs only between Reload and the end of the last part; at other times the model
            // keeps its current pose.
            if (!ReloadingAnimation)
                return;

            //reload delay
            if (ReloadDelayCount < ReloadDelay)
            {
                ReloadDelayCount += dt;
                // When the delay runs out, the timer and part counters reset and the same frame
                // goes on to pose the model.
                if (ReloadDelayCount >= ReloadDelay)
                {
                    ReloadTimer = ReloadTime;
                    ReloadPart = 0;
                    ReloadPartLastCheck = 0;
                }
                else
                    return;
            }

            // Progress only advances while the carrier is a Rupert that can be controlled;
            // otherwise the reload stalls where it is.
            if (SourceObject is Entities.Characters.Rupert && (SourceObject as Entities.Characters.Rupert).CanControl)
            {
                //reload time
                if (ReloadTimer > 0)
                    ReloadTimer = Math.Max(ReloadTimer - dt, 0);
                // Climbs from 0 to 1 as the timer runs down to 0.
                ReloadProgress = 1 - ReloadTimer / ReloadTime;

                //reload cycles
                while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1 || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart]))
                {
                    // A long dt can pass several boundaries in one frame, so the loop steps
                    // through each one in turn. The ReloadProgress == 1 test lets the final parts
                    // finish even if the summed floats land slightly above 1.
                    ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
                    ReloadPart++;

                    // Past the last part, the part progress is pinned at 1 so the final pose is
                    // fully applied.
                    if (ReloadPart >= ReloadAnimTimes.Length)
                        ReloadPartProgress = 1;

                    ReloadAnimationPartChange();
                }
                if (ReloadPart < ReloadAnimTimes.Length)
                    ReloadPartProgress = (ReloadProgress - ReloadPartLastCheck) / ReloadAnimTimes[ReloadPart];

                //barrels
                if (!SourceObject.Model.Anim.NodeExists("armfront") || !SourceObject.Model.Anim.GetNode("armfront").NodeExists("special") || !SourceObject.Model.Anim.GetNode("armfront").GetNode("special").NodeExists("barrels"))
                    return;

                // Posing stops above unless the model has armfront/special/barrels.
                Display.AnimatedSprite barrels = SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("barrels");

                BarrelRot = Utils.LinearRotateTowards(BarrelRotStart, BarrelRotTarget, ReloadPartProgress, 0.002f);
                barrels.Rotation = BarrelRot;

                // At 25 degrees two casings are spawned at the barrels' ejectPos node. Its
                // position is converted to global coordinates and made relative to the camera.
                if (!EjectedCasings && BarrelRot >= 25)
                {
                    //eject casings
                    SFML.System.Vector2f ejectPos = barrels.LocalToGlobal(barrels.GetNode("ejectPos").Position) - this.Game.Camera.Position;

                    EjectCasing(ejectPos);
                    EjectCasing(ejectPos);

                    EjectedCasings = true;
                }

                #region Arm Animation

                //arm2
                if (SourceObject.Model.Anim.NodeExists("armfront") && SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                {
                    // Arm2 swings toward -22 in part 2 and back to 0 in part 4. Its X shifts by
                    // half the angle over the texture scale, so -22 gives 11 / TextureScale.
                    ArmRot = Utils.LinearRotateTowards(ArmRotatStart, ArmRotTarget, ReloadPartProgress, 0.002f);
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;

                    SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = -ArmRot / 2 * (1 / SourceObject.Model.Anim.Data.TextureScale);
                }

                //hand2
                if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
                {
                    // Hand2 follows the barrels. At the 65-degree maximum its Y is 8.125 /
                    // TextureScale and HandPos.Y is -8.125, which moves the muzzle flash position
                    // too.
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Rotation = BarrelRot;
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Y = BarrelRot / 8 * (1 / SourceObject.Model.Anim.Data.TextureScale);

                    //muzzle flash pos
                    HandPos.Y = -(BarrelRot / 8);
                }

                #endregion
            }
        }

        /// <summary>
        /// Called once each time ReloadPart advances, with the new index from 1 to 6. Each part
        /// starts from the previous target, so motion has no jumps. Parts 1 and 3 leave both
        /// targets as they are and hold the pose.
        /// </summary>
        void ReloadAnimationPartChange()
        {
            BarrelRotStart = BarrelRotTarget;

            ArmRotatStart = ArmRotTarget;

            switch (ReloadPart)
            {
                case 2:
                    ArmRotTarget = -22;
                    break;
                case 3:
                    Audio.PlaySound("weapons/shotgunLoadShell.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));
                    break;
                case 4:
                    ArmRotTarget = 0;
                    break;
                case 5:
                    BarrelRotTarget = 0;
                    Audio.PlaySound("weapons/shotgunClose.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));
                    break;
                case 6:
                    // Only the owning client, or any local multiplayer game, calls ReloadEnd;
                    // other clients just clear Reloading.
                    if (Game.LocalMultiplayer || (SourceObject as Entities.Characters.Rupert).BelongsToClient == Game.ClientNo)
                        ReloadEnd();
                    else
                        Reloading = false;

                    ReloadingAnimation = false;
                    break;
            }
        }

        /// <summary>
        /// Reapplies the stored arm2 angle rather than zero, and puts hand2 back to zero.
        /// </summary>
        public override void ResetAnimation()
        {
            base.ResetAnimation();

            if (!SourceObject.Model.Anim.NodeExists("armfront"))
                return;

            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").Rotation = ArmRot;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("arm2").X = -ArmRot / 2 * (1 / SourceObject.Model.Anim.Data.TextureScale);
            }

            if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
            {
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Rotation = 0;
                SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").Y = 0;
            }
        }

        public override void Reload(bool syncOverNetwork = true)
        {
            base.Reload(syncOverNetwork);

            // Every reload opens the barrels from closed to BarrelRotMax and restarts the delay;
            // the arm targets keep their last values.
            BarrelRotStart = 0;
            BarrelRotTarget = BarrelRotMax;

            ReloadDelayCount = 0;

            EjectedCasings = false;

            ReloadingAnimation = true;

            Audio.PlaySound("weapons/shotgunOpen.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));
        }

        public override int Fire(SFML.System.Vector2f pos, float direction, SFML.System.Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            netID = base.Fire(pos, direction, targetPos, projInfo, netID);

            // Results of -2 or lower from the base call are returned at once, without the extra
            // ammo step below.
            if (netID <= -2)
                return netID;

            // If exactly one shell remains after the base shot, DecAmmo(1) takes that shell as
            // well.
            if (Ammo == 1)
                DecAmmo(1);

            return netID;
        }
    }
}
