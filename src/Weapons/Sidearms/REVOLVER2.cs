/*
 * Defines a heavier variant of Revolver1 on the same ProjectileWeapon base. It shares Revolver1's
 * timing, knockback, damage type, sounds, animations, decal and projectile sprite.
 */
using TALBETRA;

using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Sidearms {
	class Revolver2 : ProjectileWeapon {
		public Revolver2(Game game, Entity sourceObject) : base(game, sourceObject) {
			// Against Revolver1: damage 3000 vs 2500, speed 3800 vs 3000, recoil 16 vs 10; FireGap
			// 140 and soft gap 260 match.
			Damage = 3000;
			ProjectileSpeed = new MinMax(3800);
			KnockBack = 100f;
			Recoil = 16.0f;
			FireGap = 140;
			// As in Revolver1, BurstAmount and HeavyImpactChance keep their base values.
			SetFireGapSoft(260);

			DamageType = DamageType.REVOLVER;
			DisplayName = "Revolver 2";
			Frame = 2;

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

		/// <summary>
		/// Returns the same bullet sprite as the other three sidearms, so the two revolvers differ
		/// only in the constructor's settings.
		/// </summary>
		public override object GetProjectileModel() {
			return Graphics.GetAnimatedSprite(this.Game, "effect/bullet/common.xml", true, true);
		}
	}
}
