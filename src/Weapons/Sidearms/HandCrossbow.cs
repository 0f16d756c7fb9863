/*
 * Single-shot crossbow sidearm whose reload and firing are shown by moving parts of the wielder's
 * arm model rather than by one canned animation. Fire hides the loaded bolt and winds the wire up.
 * Reload arms a short delay and then a timer. Each frame UpdateAnimation turns the elapsed reload
 * time into stages of ReloadAnimTimes, and ReloadAnimationPartChange runs at each stage boundary
 * to attach a bolt sprite, start the wire wind-down and finish the reload. The wind-down's end
 * shows the real bolt again and drops the sprite. Hits with no target leave a fading bolt, and
 * friendly hits can trade the shooter's health for a teammate's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.System;
using SFML.Graphics;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities;
using TALBETRA.Effects;
using TALBETRA;

namespace TALBETRA.Weapons.Sidearms
{
    class HandCrossbow : ProjectileWeapon
    {
        /// <summary>
        /// Only exists from reload stage 2 until the wire finishes winding down or ResetAnimation
        /// runs; it is parented to the "armback" node.
        /// </summary>
        private AnimatedSprite Bolt; //The gun's bolt, used to trick the user into thinking theres a projectile when firing

        private string SoundEffects_Reload = "weapons/crossbow_reload.ogg";

        public bool HealAllies = false; //Well idk maybe in coop, if he takes too much damage (friendly fire applicable)

        public float ReloadTime = 0.5f; //How long until end of reload
        private float ReloadTimer = 0f;

        private float ReloadProgress = 0f; //From 0 to 1, how close to finishing (internal)

        /// <summary>
        /// Cumulative boundaries are 0.24, 0.34, 0.58, 0.66, 0.80, 0.88 and 1.02, so with the
        /// default 0.5 s ReloadTime stage 2 starts 0.17 s after the delay. The total exceeds 1, so
        /// the last boundary is only crossed through the ReloadProgress == 1 test in
        /// UpdateAnimation.
        /// </summary>
        private float[] ReloadAnimTimes = new float[] { 0.24f, 0.1f, 0.24f, 0.08f, 0.14f, 0.08f, 0.14f }; //The percentage of the animation that reloading should take out of ReloadTime (Sets from frame 0 to 1, 1 to 2, etc...)
        private int ReloadPart = 0; //Which part of the above array we're at
        private float ReloadPartProgress = 0f; //Where we're at in the ReloadAnimTimes part

        private float ReloadPartLastCheck = 0f; //So we know when to proceed in the array, takes last times added in the array and adds them

        private bool ReloadingAnimation = false; //Don't use in place of Reloading boolean most of the time

        private float WireFrame = 1f; //The frame of the wire being wound up
        private float WirePlaying = 0f; //1 while winding up, -1 while winding down, 0 when idle

        public float ReloadDelay = 0.25f; //The delay the weapon sits in place before actually reloading
        private float ReloadDelayCount = 0f; //Countdown

        private float ReloadAnimFrameLength = 1f / 15f;

        private float ArmRot = 0f;

        private float ArmRotStart = 0f;
        private float ArmRotTarget = 0f;

        private float ArmX = 0f;
        private float ArmXStart = 0f;
        private float ArmXTarget = 0f;

        /// <summary>
        /// While true, UpdateAnimation re-hides the model's bolt every frame, so it stays hidden
        /// until the wind-down completes.
        /// </summary>
        private bool HideBolt = false; //Used to trick the user that there's a projectile

        public HandCrossbow(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 10000;
            ProjectileSpeed = new MinMax(3500);
            KnockBack = 600; //Hand crossbow has more "umble" to it. Stops damage knockback to a point without stopping explosives

            Recoil = 8;
            FireGap = 850;

            Automatic = true;

            DamageType = DamageType.HAND_CROSSBOW;

            IgnoreGravity = false;

            RotateBasedOnVelocity = true;

            ProjectileMass = 0.1f;
            ProjectileLifeSpan = 6f;

            // With one round, every shot empties the weapon and needs the full reload sequence.
            AmmoMax = 1;
            Ammo = AmmoMax;

            Frame = 5;

            Trail = new Trail(Game);
            Trail.LineColor = new Color(255, 255, 255, 100);
            Trail.Thickness = 2;
            Trail.FadeSpeed = 1800; //Gives you a full thing, rather than a slight one like shotgun, way faster bullet

            TrailOffset = -37f; //How far back the trail is "offset" from the origin of the projectile (Changes origin the projectile faces)

            Decal = Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

            ModifiesCharHandPos = true;

            AmmoType = 6;

            EjectOnFire = false;

            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

            SoundEffects_Explosion = new List<string>
            {
                "weapons/arrow_hit_01.ogg",
                "weapons/arrow_hit_02.ogg",
                "weapons/arrow_hit_03.ogg"
            };

            SoundEffects_Explosion_Volume = 0.6f;

            ExplosionScale = 0.75f;

            SoundEffects_Fire = new List<string>
            {
                "weapons/crossbow_fire_01.ogg",
                "weapons/crossbow_fire_02.ogg",
                "weapons/crossbow_fire_03.ogg"
            };

            SoundEffects_Fire_Volume = 0.6f;
        }

        public override object GetProjectileModel()
        {
            // Same sprite that ReloadAnimationPartChange attaches to the arm as the fake loaded
            // bolt.
            return Graphics.GetAnimatedSprite(Game, "effect/bullet/crossbowBoltSmall.xml");
        }

        public void SetHealAllies(bool val)
        {
            HealAllies = val;
            // Friendly fire is tied to healing so bolts can reach teammates at all;
            // OnProjectileCollision then decides whether the hit heals.
            FriendlyFire = HealAllies;
        }

        public override void UpdateAnimation(float dt)
        {
            // Only a controllable Rupert whose model has an "armfront" node is animated; later
            // lines use that node without null checks.
            if (SourceObject as Rupert == null || !(SourceObject as Rupert).CanControl || !SourceObject.Model.Anim.NodeExists("armfront"))
                return;

            if (ReloadingAnimation)
            {
                if (ReloadDelayCount > 0f)
                {
                    ReloadDelayCount -= dt;

                    // When the delay runs out, the start angle is re-read from the current aim, so
                    // the arm starts its swing from where the player aims now.
                    if (ReloadDelayCount <= 0f)
                    {
                        ReloadDelayCount = 0f;

                        if (SourceObject.ScaleX == 1)
                            ArmXStart = (SourceObject as Rupert).AimAngle;
                        else
                            ArmXStart = Utils.LimitAngle(-(SourceObject as Rupert).AimAngle - 180f);

                        ArmRotStart = ArmXStart;
                        ArmRot = ArmRotStart;
                    }
                }
                if (ReloadDelayCount <= 0f)
                {
                    if (ReloadTimer > 0f)
                        ReloadTimer = Math.Max(ReloadTimer - dt, 0f);

                    // Progress runs from 0 to 1 as ReloadTimer counts down to zero after the
                    // delay.
                    ReloadProgress = 1f - (ReloadTimer / ReloadTime);

                    // A while loop, not an if, so a long frame that skips several boundaries still
                    // fires ReloadAnimationPartChange once for each stage, in order.
                    while (ReloadPart < ReloadAnimTimes.Length && (ReloadProgress == 1 || ReloadProgress >= ReloadPartLastCheck + ReloadAnimTimes[ReloadPart]))
                    {
                        ReloadPartLastCheck += ReloadAnimTimes[ReloadPart];
                        ReloadPart++;
                        if (!(ReloadPart < ReloadAnimTimes.Length))
                            ReloadPartProgress = 1;

                        ReloadAnimationPartChange();
                    }

                    // Progress within the current stage, e.g. overall 0.45 in stage 2 (starting at
                    // 0.34, length 0.24) gives about 0.46.
                    if (ReloadPart < ReloadAnimTimes.Length)
                        ReloadPartProgress = (ReloadProgress - ReloadPartLastCheck) / ReloadAnimTimes[ReloadPart];

                    // From stage 2 on, the target keeps following the live aim angle, 8 degrees
                    // below it until stage 6.
                    if (ReloadPart >= 2)
                    {
                        if (SourceObject.ScaleX == 1)
                            ArmRotTarget = (SourceObject as Rupert).AimAngle - (ReloadPart >= 6 ? 0 : 8);
                        else
                            ArmRotTarget = Utils.LimitAngle(-(SourceObject as Rupert).AimAngle - 180f) - (ReloadPart >= 6 ? 0 : 8);
                    }

                    // Each stage blends from its Start value, set at the last boundary, towards
                    // its target using the stage's progress.
                    if (ArmRot != ArmRotTarget)
                        ArmRot = Utils.LinearRotateTowards(ArmRotStart, ArmRotTarget, ReloadPartProgress, 0.002f);
                    if (ArmX != ArmXTarget)
                        ArmX = Utils.LinearRotateTowards(ArmXStart, ArmXTarget, ReloadPartProgress, 0.002f);

                    if (SourceObject.Model.Anim.GetNode("armback") != null)
                    {
                        SourceObject.Model.Anim.GetNode("armback").Rotation = ArmRot;
                        // ArmX moves the back arm outward along its own rotation and stretches it;
                        // ArmX 18 gives ScaleX 1.2.
                        SourceObject.Model.Anim.GetNode("armback").Position = Utils.GetPointInDirection(new Vector2f(0, 0), ArmRot, ArmX);
                        SourceObject.Model.Anim.GetNode("armback").ScaleX = 1 + (ArmX / 90);
                    }
                }
            }

            if (WirePlaying == 1) //Wind Up
            {
                // At 48 frames per second, winding from frame 1 to 6 takes about 0.1 s.
                if (WireFrame <= 5)
                    WireFrame += 48 * dt;

                if (WireFrame >= 6)
                {
                    WireFrame = 6;

                    WirePlaying = 0;
                }
            }
            else if (WirePlaying == -1) //Wind Down
            {
                // At 30 frames per second, frame 6 back to 1 takes about 0.17 s.
                if (WireFrame > 1)
                    WireFrame -= 30 * dt; //Needs to go BELOW 1 ( 0.1... ) so it doesn't look like it glitches on `wire`'s armfront/armback animation

                if (WireFrame <= 1)
                {
                    WirePlaying = 0;
                    WireFrame = 1;

                    // Reaching the end of the wind-down also ends the reload, in addition to stage
                    // 7.
                    ReloadEnd();

                    HideBolt = false;

                    SourceObject.Model.Anim.GetNode("armfront").GetNode("sidearm")?.GetNode("crossbowBolt")?.Show();

                    if (Bolt != null && Bolt.Parent != null)
                    {
                        Bolt.Parent.RemoveChild(Bolt);
                        Bolt = null;
                    }
                }
            }

            var wire2 = SourceObject.Model.Anim.GetNode("armfront").GetNode("sidearm")?.GetNode("wire");

            if (wire2 != null)
            {
                // Fractional frames are rounded up, so 1.2 still shows frame 2.
                wire2.GotoAndStop((int)Math.Ceiling(WireFrame));
            }


            if (HideBolt)
            {
                var wire = SourceObject.Model.Anim.GetNode("armfront").GetNode("sidearm");

                if (wire == null)
                    return;

                var bolt = wire.GetNode("crossbowBolt");

                if (bolt == null)
                    return;

                bolt.Hide();
            }
        }

        void ReloadAnimationPartChange()
        {
            // Each stage starts from the previous stage's target. Stage 1 has no case, so its
            // start equals its target and the arm holds still.
            ArmRotStart = ArmRotTarget;
            ArmXStart = ArmXTarget;

            switch (ReloadPart)
            {
                case 2: //Insert bolt
                    if (SourceObject.ScaleX == 1)
                        ArmRotTarget = (SourceObject as Rupert).AimAngle - 8;
                    else
                        ArmRotTarget = Utils.LimitAngle(-(SourceObject as Rupert).AimAngle - 180f) - 8;

                    ArmXTarget = 18;

                    Bolt = Graphics.GetAnimatedSprite(Game, "effect/bullet/crossbowBoltSmall.xml");
                    Bolt.Position = new Vector2f(85, -5);
                    SourceObject.Model.Anim.GetNode("armback").AddChild(Bolt, true, false);
                    break;
                case 4: //Wind down wire
                    if (SourceObject.Model.Anim.GetNode("armfront")?.GetNode("sidearm")?.GetNode("wire") != null)
                    {
                        SourceObject.Model.Anim.GetNode("armfront").GetNode("sidearm").GetNode("wire").FrameLength = ReloadAnimFrameLength;
                    }

                    // UpdateAnimation counts WireFrame down from here and runs the wind-down
                    // ending.
                    WirePlaying = -1;

                    // Volume is scaled by the wielder's X position relative to the camera.
                    Audio.PlaySound(SoundEffects_Reload, 0, -1, 0.2f * Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));

                    ArmXTarget = 0;
                    break;
                case 6: //Pull Back slightly
                    if (SourceObject.ScaleX == 1)
                        ArmRotTarget = (SourceObject as Rupert).AimAngle;
                    else
                        ArmRotTarget = Utils.LimitAngle(-(SourceObject as Rupert).AimAngle - 180f);

                    ArmXTarget = 0;
                    break;
                case 7: //Complete the reload
                    // For a character owned by another client in networked play, only the
                    // Reloading flag is cleared rather than calling ReloadEnd.
                    if (!Game.LocalMultiplayer && (SourceObject as Rupert).BelongsToClient != Game.ClientNo)
                        Reloading = false;
                    else
                        ReloadEnd();

                    // Stops the stage logic in UpdateAnimation. The wire wind-down can still be
                    // running.
                    ReloadingAnimation = false;
                    break;
            }
        }

        /// <summary>
        /// Removes the fake bolt and returns the back arm to its rest pose. The wire is redrawn at
        /// its current frame, not reset to 1.
        /// </summary>
        public override void ResetAnimation()
        {
            base.ResetAnimation();

            if (Bolt != null && Bolt.Parent != null)
            {
                Bolt.Parent.RemoveChild(Bolt);
                Bolt = null;
            }

            ArmRot = 0;
            ArmX = 0;

            ArmRotTarget = 0;
            ArmXTarget = 0;

            ArmRotStart = 0;
            ArmXStart = 0;

            if (SourceObject.Model.Anim.GetNode("armback") != null)
            {
                SourceObject.Model.Anim.GetNode("armback").Position = new SFML.System.Vector2f(0, 0);
                SourceObject.Model.Anim.GetNode("armback").ScaleX = 1;

                var wire = SourceObject.Model.Anim.GetNode("armfront").GetNode("sidearm")?.GetNode("wire");

                if (wire != null)
                {
                    wire.GotoAndStop((int)Math.Ceiling(WireFrame));
                }
            }
        }

        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // A base result above -2 is treated as a shot, and the returned id is passed back to
            // the caller.
            if ((netID = base.Fire(pos, direction, targetPos, projInfo, netID)) > -2)
            {
                WirePlaying = 1;

                var sidearm = SourceObject.Model.Anim.GetNode("armfront").GetNode("sidearm");

                if (sidearm != null)
                {
                    var bolt = sidearm.GetNode("crossbowBolt");

                    if (bolt != null)
                        bolt.Hide();
                }

                HideBolt = true;
            }
            return netID;
        }

        public override void Reload(bool syncOverNetwork = true)
        {
            // Ignoring repeat calls keeps a reload in progress from restarting its timer and stage
            // state.
            if (Reloading)
                return;

            base.Reload(syncOverNetwork);

            // UpdateAnimation holds the timer and stages until this countdown reaches zero.
            ReloadDelayCount = ReloadDelay;

            //Rupert Changes

            if (SourceObject.ScaleX == 1)
                ArmXStart = (SourceObject as Rupert).AimAngle;
            else
                ArmXStart = Utils.LimitAngle(-(SourceObject as Rupert).AimAngle - 180f);

            // ArmXStart briefly holds the aim angle to seed the rotation, then is set back to 0,
            // because the arm's offset always starts from rest.
            ArmRotStart = ArmXStart;
            ArmRot = ArmRotStart;
            ArmX = 0;
            ArmXStart = 0;

            // The first swing target depends on the wielder's model frame: 0 for frame 11, 25 for
            // frame 13, 75 otherwise. It is used for stages 0 and 1 until stage 2 retargets to the
            // aim.
            if (SourceObject.Model.CurrentFrame == 11) //If rupert is aiming down and the weapon is the handcrossbow
                ArmRotTarget = 0;
            else if (SourceObject.Model.CurrentFrame == 13)
                ArmRotTarget = 25;
            else
                ArmRotTarget = 75;

            // Stage counters are cleared here because the ones from a previous reload are left at
            // their last values.
            ReloadTimer = ReloadTime;
            ReloadPart = 0;
            ReloadPartLastCheck = 0;
            ReloadingAnimation = true;
        }

        public override void OnProjectileCollision(Projectile proj, object hitTarget = null, int blocked = 0)
        {
            if (hitTarget == null)
            {
                // ParticleShowTime is divided by 1000, so it is treated as milliseconds and the
                // fade takes seconds.
                var fadeEffect = new FadeObject(Game, Graphics.GetAnimatedSprite(Game, "effect/bullet/crossbowBoltSmallIn.xml"), Game.Config.ParticleShowTime / 1000f);
                fadeEffect.Rotation = proj.Rotation;
                fadeEffect.Position = proj.Position;
                Game.Layer_Objects.AddChild(fadeEffect);
            }

            // Healing needs a hurt teammate other than the shooter and a shooter with at least
            // 40000 health. The 20000 cost then can never take the shooter below 20000.
            if (HealAllies && hitTarget is Character && (hitTarget as Character).Team == ((Character)SourceObject).Team && ((Character)SourceObject).Health >= 40000 && hitTarget != SourceObject && (hitTarget as Character).Health < (hitTarget as Character).HealthMax)
            {
                (hitTarget as Character).Heal(20000, true, true);
                (SourceObject as Character).Damage(20000, DamageType.SELF_INFLICTED);
            }

            // The base handling always runs afterwards, whether or not the hit healed.
            base.OnProjectileCollision(proj, hitTarget, blocked);
        }
    }
}
