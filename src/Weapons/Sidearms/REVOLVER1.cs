/*
 * Defines a revolver on the ProjectileWeapon base. The constructor sets its numbers, the REVOLVER
 * damage type, three fire sounds, the shared impact and muzzle animations and the decal.
 * GetProjectileModel returns the shared bullet sprite.
 */
using TALBETRA;

using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Sidearms {
	class Revolver1 : ProjectileWeapon {
		public Revolver1(Game game, Entity sourceObject) : base(game, sourceObject) {
			Damage = 2500;
			ProjectileSpeed = new MinMax(3000);
			KnockBack = 100f;
			Recoil = 10.0f;
			// Unlike the pistols, this constructor does not set BurstAmount, BurstGap or
			// HeavyImpactChance, so whatever the base class holds stays in effect.
			FireGap = 140;
			SetFireGapSoft(260);

			DamageType = DamageType.REVOLVER;
			// Frame 1; the other sidearms use 2, 3 and 4, so each has its own frame number.
			DisplayName = "Revolver 1";
			Frame = 1;

			SoundEffects_Fire.Add("weapons/SFX_Revolver1.ogg");
			SoundEffects_Fire.Add("weapons/SFX_Revolver2.ogg");
			SoundEffects_Fire.Add("weapons/SFX_Revolver3.ogg");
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
