/*
 * Defines a second burst pistol on the same ProjectileWeapon base as Pistol1, using the same
 * sounds, animations, decal and projectile sprite but its own numbers.
 */
using TALBETRA;

using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Sidearms  {
	class Pistol2 : ProjectileWeapon {
		public Pistol2(Game game, Entity sourceObject) : base(game, sourceObject) {
			// Against Pistol1: damage 2200 vs 2000, recoil 10 vs 8, FireGap 90 vs 80, BurstAmount
			// 4 vs 3, BurstGap 500 vs 320; speed and knockback match.
			Damage = 2200;
			ProjectileSpeed = new MinMax(2600);
			KnockBack = 60f;
			Recoil = 10.0f;
			FireGap = 90;
			BurstAmount = 4;
			BurstGap = 500;
			SetFireGapSoft(650);

			DamageType = DamageType.PISTOL;
			HeavyImpactChance = 0;
			DisplayName = "Burst Pistol";
			Frame = 4;

			SoundEffects_Fire.Add("weapons/SFX_Pistol1.ogg");
			SoundEffects_Fire.Add("weapons/SFX_Pistol2.ogg");
			// Only this weapon among the four sets SoundEffects_Fire_Pitch; the others leave the
			// base value in place.
			SoundEffects_Fire_Pitch = 0.8f;
			SoundEffects_Explosion = Assets.Sounds_Ricochet;
			SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
			ExplosionDifferentOnFlesh = true;
			ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
			ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));
			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));

			Decal = Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");
		}

		public override object GetProjectileModel() {
			return Graphics.GetAnimatedSprite(this.Game, "effect/bullet/common.xml", true, true);
		}
	}
}
