/*
 * Sets up an automatic rifle on top of ProjectileWeapon. The constructor fixes its damage, firing,
 * ammo, trail, sound, impact and muzzle-flash settings. ApplyPerk later overrides either the fire
 * gap or the hit cap. GetProjectileModel returns the animated bullet sprite, and the fields above
 * the constructor hold reload animation state next to these settings.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Effects;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Primary
{
    partial class MondragonRifle : ProjectileWeapon
    {
        AnimatedSprite InsertMag;
        float ReloadTime = 1.0f, ReloadTimer = 0, ReloadProgress = 0;
		/// <summary>
		/// Nine step durations that add up to 0.98, just under the 1.0 ReloadTime.
		/// </summary>
		float[] ReloadAnimTimes = new float[] {0.12f, 0.08f, 0.08f, 0.06f, 0.20f,
            0.08f, 0.20f, 0.08f, 0.08f};
        int ReloadPart = 0;
        float ReloadPartProgress = 0, ReloadPartLastCheck = 0;
        bool ReloadingAnimation = false, HideMag = false;
        float ArmRot = 0, ArmRotGrabTarget = 45, ArmRotTarget = 0, ArmRotStart = 0;
        float ArmX = 0, ArmXTarget = 0, ArmXStart = 0;
        float ArmScaleX = 1f, ArmScaleXTarget = 1f, ArmScaleXStart = 1f;

        public MondragonRifle(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 1470;
            ProjectileSpeed = new MinMax(4000);
            KnockBack = 40;
            Spread = 6;
            RandomTargetPosoffset.Set(0, 50);
            DamageType = DamageType.AUTORIFLE;
            Automatic = true;
            // Perk 1 lowers this gap from 60 to 50.
            FireGap = 60;
            // Perk 2 raises the upper bound from 3 to 4.
            HitMax = new MinMax(1, 3);
            HeavyImpactChance = 6;
            Recoil = 5;
            AmmoMax = 40;
            // The magazine starts full at AmmoMax, which is 40 rounds.
            Ammo = AmmoMax;

            DisplayName = "Mondragon Rifle";
            Frame = 13;
            Trail = new Effects.Trail(Game);
            Trail.LineColor = new Color(224, 183, 122, 124);
            Trail.Thickness = 2;
            Trail.FadeSpeed = 800;
            SoundEffects_Fire.Add("weapons/SFX_MachineGun1.ogg");
            SoundEffects_Fire.Add("weapons/SFX_MachineGun2.ogg");
            SoundEffects_Explosion = Assets.Sounds_Ricochet;
            SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
            ExplosionDifferentOnFlesh = true;
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));

            Decal = Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

            AmmoType = 3;
            EjectCasings = true;
            ModifiesCharHandPos = true;
            HandPos.X = 7;
        }

        public override void ApplyPerk(int no)
        {
            // Any perk number other than 1 or 2 leaves the weapon unchanged. Each perk assigns a
            // fixed value instead of adjusting the current one, so applying the same perk twice
            // gives the same result.
            if (no == 1)
                FireGap = 50;
            else if (no == 2)
                HitMax = new MinMax(1, 4);
        }

        public override object GetProjectileModel()
        {
            return Graphics.GetAnimatedSprite(Game, "effect/bullet/common.xml", true, true);
        }
    }
}
