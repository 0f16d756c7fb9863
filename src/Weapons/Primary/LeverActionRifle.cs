/*
 * Sets up a single-shot rifle on top of ProjectileWeapon. The constructor fills in damage,
 * projectile, fire-rate, ammo, trail, sound and effect data. ApplyPerk then overrides some of
 * those values by perk number, and GetProjectileModel supplies the bullet sprite. The class is
 * partial, and the reload and lever timing fields declared here keep their state alongside these
 * settings.
 */
using System;
using SFML;
using SFML.Audio;
using SFML.Window;
using SFML.System;
using SFML.Graphics;

using TALBETRA;
using TALBETRA.Display;

namespace TALBETRA.Weapons.Primary
{
    partial class LeverActionRifle : ProjectileWeapon
    {
        float ReloadTime = 0.25f;
        float ReloadTimer = 0;
        float ReloadProgress = 0;
        /// <summary>
        /// Five phase durations that add up to exactly one second: .30 + .14 + .34 + .10 + .12 =
        /// 1.00.
        /// </summary>
        float[] ReloadAnimTimes = new float[] { .30f, .14f, 0.34f, .10f, 0.12f };
        int ReloadPart = 0;
        float ReloadPartProgress = 0;
        float ReloadPartLastCheck = 0;

        bool ReloadingAnimation = false;

        float PumpTimeDefault = .25f;
        /// <summary>
        /// Starts equal to PumpTimeDefault, but ApplyPerk changes only PumpTimeDefault. After perk
        /// 2 the two differ (0.15 versus 0.25) unless PumpTime is reassigned from the default.
        /// </summary>
        float PumpTime = .25f;
        float PumpTimer = 0;
        float PumpProgress = 0;
        int PumpPart = 0;
        float LeverRot = 0;
        float LeverRotStart = 0;
        float LeverRotTarget = 0;
        /// <summary>
        /// Lower bound for LeverRot, in the same units as ArmRot.
        /// </summary>
        float LeverRotMin = -170;

        float PumpDelayCount = 0;
        bool StartedPump = false;
        bool ShootAfterPump = false;

        float ArmRot = 0;
        float ArmRotTarget = 0;
        float ArmRotStart = 0;
        float ArmXTarget = 0;

        float PumpDelay = 0.2f;

        public LeverActionRifle(Game game, TALBETRA.Entities.Entity sourceObject) : base(game, sourceObject)
        {
            this.Damage = 6500;
            this.ProjectileSpeed = new MinMax(4500);
            this.KnockBack = 75;
            this.ProjectileAmount = 1;
            this.ProjectileOffset = 0.5f;

            // Perk 2 lowers this pair from 250/500 to 180/420, so the soft gap stays the larger of
            // the two.
            this.FireGap = 250;
            this.SetFireGapSoft(500);

            this.Recoil = 10;

            DamageType = DamageType.RIFLE;

            this.AmmoMax = 15;
            // The magazine starts full at 15 rounds.
            this.Ammo = this.AmmoMax;

            this.ReloadInterruptible = true;
            this.TopOffAmmoOnReloadEnd = false;

            DisplayName = "Lever-Action Rifle";
            Frame = 9;



            Trail = new TALBETRA.Effects.Trail(this.Game);
            Trail.LineColor = new Color(224, 183, 122, 124);
            Trail.Thickness = 4;
            Trail.FadeSpeed = 455;

            // Load sound effect
            SoundEffects_Fire.Add("weapons/SFX_Revolver1.ogg");
            SoundEffects_Fire.Add("weapons/SFX_Revolver2.ogg");
            SoundEffects_Fire.Add("weapons/SFX_Revolver3.ogg");

            SoundEffects_Explosion = TALBETRA.Assets.Sounds_Ricochet;
            SoundEffects_Explosion_Flesh = TALBETRA.Assets.Sounds_Splat;
            this.ExplosionDifferentOnFlesh = true;

            ExplosionAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

            MuzzleFlashAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            MuzzleFlashAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            MuzzleFlashAnimations.Add(TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));

            Decal = TALBETRA.Display.Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

            this.ModifiesCharHandPos = true;

            this.AmmoType = 1;

            this.EjectCasings = true;
            this.EjectOnFire = false;

            this.HandPos.X = 10;

        }

        public override void ApplyPerk(int no)
        {
            // Any perk number other than 1 or 2 leaves the weapon unchanged.
            if (no == 1)
            {
                HitMax = new MinMax(1, 2);
            }
            else if (no == 2)
            {
                // Perk 2 shortens every timing value it touches: fire gaps 250→180 and 500→420,
                // pump default 0.25→0.15, and pump delay 0.2→0.1.
                FireGap = 180;
                SetFireGapSoft(420);
                PumpTimeDefault = 0.15f;
                PumpDelay = 0.1f;
            }
        }

        public override object GetProjectileModel()
        {
            // The bullet sprite is looked up by path each time this is called, with both flags
            // passed as true.
            return TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "effect/bullet/rifle.xml", true, true);
        }
    }
}
