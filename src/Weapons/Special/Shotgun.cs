/*
 * Models a pump-action spread weapon whose pump must finish its cycle before the next local shot.
 * Fire starts a pump after each accepted shot by aiming the pump offset at PumpXMin.
 * UpdateAnimation then moves the pump back and forth over PumpTime, ejecting a casing halfway
 * through. A shot attempted mid-pump is turned down for the local owner and queued through
 * ShootAfterPump. The pump fields are the state these two methods share.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Special 
{
    class Shotgun : ProjectileWeapon
    {
        /// <summary>
        /// Full pump duration in seconds; Fire restores PumpTime to this before each attempt.
        /// </summary>
        float PumpTimeDefault = 0.15f;

        float PumpTime = 0.15f;
        float PumpTimer = 0;
        float PumpProgress = 0;
        int PumpPart = 0;

        float PumpX = 0;
        float PumpXTarget = 0;
        float PumpXStart = 0;
        /// <summary>
        /// Farthest backward pump offset: the first half of the pump moves from 0 to here, the
        /// second half moves back to 0.
        /// </summary>
        float PumpXMin = -13;

        /// <summary>
        /// Seconds waited since the pump was started; the pump only moves once this reaches
        /// PumpDelay.
        /// </summary>
        float PumpDelayCount = 0;
        bool StartedPump = false;

        /// <summary>
        /// Set when a shot was requested mid-pump so that a player's Rupert fires again when the
        /// pump completes.
        /// </summary>
        bool ShootAfterPump = false;

        float PumpDelay = 0.2f;


        public Shotgun(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 1350;
            ProjectileSpeed = new MinMax(2500, 3500);
            KnockBack = 40;
            ProjectileAmount = 12;
            ProjectileOffset = 0.5f;
            Spread = 15;
            RandomTargetPosoffset.Set(0, 100);
            DamageType = DamageType.SUPA_SHOTGUN;
            HeavyImpactChance = 5;
            FireGap = 200;
            SetFireGapSoft(375);
            Recoil = 20;

            HitMax = new MinMax(1, 2);

            AmmoMax = 40;
            Ammo = AmmoMax;

            DisplayName = "Shotgun";

            Frame = 2;

            Trail = new Trail(Game);
            Trail.LineColor = new SFML.Graphics.Color(224, 183, 122, 124);
            Trail.Thickness = 2;
            Trail.FadeSpeed = 1800;

            SoundEffects_Fire.Add("weapons/SFX_Shotgun1.ogg");
            SoundEffects_Fire.Add("weapons/SFX_Shotgun2.ogg");

            SoundEffects_Explosion = TALBETRA.Assets.Sounds_Ricochet;
            SoundEffects_Explosion_Flesh = TALBETRA.Assets.Sounds_Splat;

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
        /// Perk 1 shortens both fire gaps and the pre-pump delay; perk 2 raises the pellet count
        /// from 12 to 14.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            if (no == 1)
            {
                FireGap = 175;
                SetFireGapSoft(350);

                PumpDelay = 0.15f;
            }
            else if (no == 2)
            {
                ProjectileAmount = 14;
            }
        }

        public override object GetProjectileModel()
        {
            return Graphics.GetAnimatedSprite(Game, "effect/bullet/shotgun.xml");
        }

        /// <summary>
        /// Only Rupert models with an armfront/special/pump node chain are animated; other sources
        /// keep the pump state unchanged here.
        /// </summary>
        public override void UpdateAnimation(float dt)
        {
            if (SourceObject is Rupert)          
            {
                if (PumpX != PumpXTarget && PumpDelayCount >= PumpDelay
                    && SourceObject.Model.Anim.NodeExists("armfront")
                    && SourceObject.Model.Anim.GetNode("armfront").NodeExists("special")
                    && SourceObject.Model.Anim.GetNode("armfront").GetNode("special").NodeExists("pump"))
                {
                    if (StartedPump)
                    {
                        Audio.PlaySound("weapons/ShotgunPump.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));

                        StartedPump = false;
                    }


                    if (PumpTimer > 0)
                        PumpTimer = Math.Max(PumpTimer - dt, 0);


                    // Progress runs from 0 to 1 as the timer drains. With PumpTime 0.15, after
                    // 0.075 s the timer is 0.075 and progress is 0.5.
                    PumpProgress = 1 - (PumpTimer / PumpTime);

                    // Halfway point: the pump now returns from its back position to 0, and the
                    // casing is ejected here because EjectOnFire is false.
                    if (PumpPart == 0 && PumpProgress >= 0.5f)
                    {
                        PumpPart = 1;

                        PumpXStart = PumpXTarget;
                        PumpXTarget = 0;

                        EjectCasing();

                        Audio.PlaySound("weapons/ShotgunPumpEnd.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));
                    }

                    // At completion both ends are 0, so the interpolation yields 0 and the PumpX
                    // != PumpXTarget check stops further updates.
                    if (PumpPart == 1 && PumpProgress >= 1)
                    {
                        PumpXStart = 0;
                        PumpXTarget = 0;
                        
                        if (ShootAfterPump && (SourceObject as Character).IsPlayer())
                            (SourceObject as Rupert).Shoot = true;
                    }

                    PumpX = Utils.LinearInterpolate(PumpXStart, PumpXTarget, PumpProgress);

                    // The pump offset is divided by the texture scale to turn it into node units.
                    SourceObject.Model.Anim.GetNode("armfront").GetNode("special").GetNode("pump").X = PumpX * (1 / SourceObject.Model.Anim.Data.TextureScale);
                }
                else if (PumpX != PumpXTarget && PumpDelayCount < 0.2f)
                    PumpDelayCount += dt;

                if (SourceObject.Model.Anim.GetNode("armfront").NodeExists("hand2"))
                {
                    // Keeps the supporting hand 8 units ahead of the pump so it follows the pump's
                    // movement.
                    HandPos.X = PumpX + 8;

                    SourceObject.Model.Anim.GetNode("armfront").GetNode("hand2").X = HandPos.X * (1 / SourceObject.Model.Anim.Data.TextureScale);
                }
            }
        }


        /// <summary>
        /// Returns -2 to turn the shot down while pumping; otherwise returns whatever base.Fire
        /// produced.
        /// </summary>
        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<Object> projInfo = null, int netID = -1)
        {
            PumpTime = PumpTimeDefault;

            if (PumpX != 0)
            {
                ShootAfterPump = true;
                // A queued shot speeds up the rest of the pump: PumpTime drops to 0.05 and the
                // timer is capped to match.
                PumpTime -= 0.1f;

                if (PumpTimer > PumpTime)
                    PumpTimer = PumpTime;

                // Only local shots are blocked; a remote client's shot still goes through so
                // networked fire is not dropped.
                if (!Game.Multiplayer || SourceObject.BelongsToClient == Game.ClientNo)
                    return -2;
            }

            ShootAfterPump = false;

            netID = base.Fire(pos, direction, targetPos, projInfo, netID);

            // A pump starts only after a shot that base.Fire did not turn down, and only if the
            // pump is fully at rest.
            if (netID > -2)
            {
                if (PumpX == 0 && PumpXTarget == 0)
                {
                    PumpDelayCount = 0;
                    PumpTimer = PumpTime;

                    PumpPart = 0;
                    PumpXStart = 0;
                    PumpXTarget = PumpXMin;

                    StartedPump = true;
                }
            }

            return netID;
            
        }       

    }
}
