/*
 * Sets up an automatic projectile weapon by filling in fields inherited from ProjectileWeapon:
 * damage, fire rate, ammo, bullet trail, sounds, impact, muzzle and decal animations. ApplyPerk
 * later overwrites individual stats, and GetProjectileModel supplies the bullet sprite. The
 * reload, arm and bolt fields are declared here for the class's other partial parts.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Audio;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Primary
{
    partial class TommyGun : ProjectileWeapon
    {
		AnimatedSprite InsertMag;

		float ReloadTime = 1.2f;
		float ReloadTimer = 0;
		float ReloadProgress = 0;
		/// <summary>
		/// Nine durations that add up to 0.98, slightly less than ReloadTime of 1.2.
		/// </summary>
		float[] ReloadAnimTimes = new float[9] { 0.12f, 0.08f, 0.08f, 0.06f, 0.2f, 0.08f, 0.2f, 0.08f, 0.08f };
		int ReloadPart = 0;
		float ReloadPartProgress = 0;
		float ReloadPartLastCheck = 0;

		bool ReloadingAnimation = false;
		bool HideMag = false;

		float ArmRot = 0;
		float ArmRotTarget = 0;
		float ArmRotStart = 0;
		float ArmX = 0;
		float ArmXTarget = 0;
		float ArmXStart = 0;

		float ArmRotGrabTarget = 45;
		float ArmScaleX = 1;
		float ArmScaleXTarget = 1;
		float ArmScaleXStart = 1;

		float BoltX = 0;
		float BoltXTarget = 0;

		public TommyGun(Game game, Entity sourceObject) : base(game, sourceObject)
        {
			Damage = 1200;
			ProjectileSpeed = new MinMax(3400);
			KnockBack = 20;
			Spread = 10;
			RandomTargetPosoffset.Set(0, 50);

			DamageType = DamageType.AUTORIFLE;
			Automatic = true;
			FireGap = 54;

			HitMax = new MinMax(1, 3);
			HeavyImpactChance = 2;
			Recoil = 6;
			AmmoMax = 60;
			// Ammo is copied from AmmoMax, so AmmoMax must be assigned first for the weapon to
			// start with a full 60 rounds.
			Ammo = AmmoMax;

			DisplayName = "Tommy Gun";
			Frame = 16;

			Trail = new Trail(Game);
			Trail.LineColor = new Color(224, 183, 122, 124);
			Trail.Thickness = 2;
			Trail.FadeSpeed = 800;

			SoundEffects_Fire.Add("weapons/Tommy.ogg");
			SoundEffects_Fire_Volume = 0.75f;
			SoundEffects_Explosion = Assets.Sounds_Ricochet;
			SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
			ExplosionDifferentOnFlesh = true;

			ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
			ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));

			Decal = Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

			AmmoType = 1;

			EjectCasings = true;
			ModifiesCharHandPos = true;
			HandPos = new Vector2f(6, 6);
		}

        public override void ApplyPerk(int no)
        {
			// Perks overwrite the constructor values instead of adding to them. Perk 1 lowers
			// FireGap from 54 to 48, perk 2 raises the HitMax upper bound from 3 to 4, and any
			// other number changes nothing.
			if (no == 1)
            {
				FireGap = 48;
            }
			else if (no == 2)
            {
				HitMax = new MinMax(1, 4);
            }
        }

        public override object GetProjectileModel()
        {
			return Graphics.GetAnimatedSprite(this.Game, "effect/bullet/common.xml", true, true);
		}
    }
}
