/*
 * Sets up a single-projectile rifle on top of ProjectileWeapon. The constructor fixes its damage,
 * fire gaps, ten-round magazine, trail, sounds, impact, muzzle and decal animations, and casing
 * and hand settings. It also preloads a bolt sound and a clip animation. ApplyPerk adjusts a few
 * of these values afterwards. The fields hold reload, pump and arm-pose animation state as timers,
 * progress values and per-part duration tables.
 */
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Primary
{
    partial class BoltActionRifle : ProjectileWeapon
    {
        AnimatedSprite InsertMag;

        float ReloadTime = 0.55f;
        float ReloadTimer = 0.0f;
        float ReloadProgress = 0.0f;
        /// <summary>
        /// The six reload part durations add up to exactly 1.0 (0.26+0.14+0.13+0.14+0.18+0.15), and
        /// ReloadPart indexes into them.
        /// </summary>
        float[] ReloadAnimTimes = { 0.26f, 0.14f, 0.13f, 0.14f, 0.18f, 0.15f };
        int ReloadPart = 0;
        float AnimPartProgress = 0.0f;
        float AnimPartLastCheck = 0.0f;

        bool ReloadingAnimation = false;

        float PumpTime = 0.35f;
        float PumpTimer = 0.0f;
        float PumpProgress = 0.0f;
        /// <summary>
        /// The seven pump part durations also add up to 1.0 (0.20+0.08+0.22+0.1+0.18+0.08+0.14),
        /// and PumpPart indexes into them.
        /// </summary>
        float[] PumpAnimTimes = { 0.20f, 0.08f, 0.22f, 0.1f, 0.18f, 0.08f, 0.14f };
        int PumpPart = 0;
        float PumpDelayCount = 0.0f;
        bool ShootAfterPump = false;

        float ArmRot = 0.0f;
        float ArmRotTarget = 0.0f;
        float ArmRotStart = 0.0f;

        float ArmX = 0.0f;
        float ArmXTarget = 0.0f;
        float ArmXStart = 0.0f;

        bool EjectedCasing = false;
        bool Fired = false;

        float ArmRotGrabTarget = 45.0f;
        float PumpDelay = 0.2f;

        /// <summary>
        /// These are two points between 0 and 1 for the magazine-insert sounds; InsertMagSFXPoint
        /// indexes the next one.
        /// </summary>
        float[] InsertMagSFXPoints = { 0.45f, 0.75f };
        int InsertMagSFXPoint = 0;

        public BoltActionRifle(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            // Damage.
            Damage = 7500;

            // Set speeds?
            ProjectileSpeed = new MinMax(5000);
            KnockBack = 90f;

            // Our weapon attributes.
            ProjectileAmount = 1;
            ProjectileOffset = 0.5f;
            FireGap = 200;
            // FireGap and the soft gap are set as a pair; perk 2 lowers them together to 160 and
            // 600.
            SetFireGapSoft(660);
            Recoil = 15.0f;
            HitMax = new MinMax(1, 3);
            DamageType = DamageType.RIFLE;

            // Ammo
            AmmoMax = 10;
            // The magazine starts full, at AmmoMax of 10.
            Ammo = AmmoMax;
            ReloadInterruptible = true;
            TopOffAmmoOnReloadEnd = false;

            // Gun.
            DisplayName = "Bolt-Action Rifle";
            Frame = 12;


            // Get trail.
            Trail = new Trail(Game);
            Trail.LineColor = new Color(224, 183, 122, 124);
            Trail.Thickness = 4;
            Trail.FadeSpeed = 455.0f;


            // Set sound effects.
            SoundEffects_Fire.Add("weapons/SFX_Sniper1.ogg");
            SoundEffects_Fire.Add("weapons/SFX_Sniper2.ogg");

            // Sound effects
            SoundEffects_Explosion = Assets.Sounds_Ricochet;

            // Flesh
            SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
            ExplosionDifferentOnFlesh = true;

            // Animations.
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));

            Decal = Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

            // Load a special one off sound.
            Audio.GetSoundBuffer("weapons/BoltPull.ogg", false, true);

            // Load clip animation.
            Graphics.GetAnimatedSpriteData("object/leeEnfieldClip.xml");

            // We change hand position.
            ModifiesCharHandPos = true;

            // AMMO TYPE.
            AmmoType = 3;

            // CASINGS.
            EjectCasings = true;
            // Casings are enabled, but they are not ejected at the moment of firing.
            EjectOnFire = false;

            // Carry.
            HandPos.X = 5.0f;
        }

        /// <summary>
        /// Perk 1 raises HitMax from 1–3 to 2–4. Perk 2 shortens both fire gaps, PumpTime from 0.35
        /// to 0.25 and PumpDelay from 0.2 to 0.15. Any other number changes nothing. Each branch
        /// assigns fixed values, so repeating a call gives the same result.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            if(no == 1)
            {
                HitMax = new MinMax(2, 4);
            }
            else if(no == 2)
            {
                FireGap = 160;
                SetFireGapSoft(600);
                PumpTime = 0.25f;
                PumpDelay = 0.15f;
            }
        }

        /// <summary>
        /// The projectile is drawn with the rifle bullet animated sprite.
        /// </summary>
        public override object GetProjectileModel()
        {
            // Return animated sprite.
            return Graphics.GetAnimatedSprite(Game, "effect/bullet/rifle.xml", true, true);
        }
    }
}
