/*
 * Defines a projectile sidearm. The constructor fills the inherited ProjectileWeapon settings with
 * fixed values for damage, speed, timing, burst, damage type, sounds, impact and muzzle animations
 * and a bullet-hole decal. GetProjectileModel supplies the projectile sprite.
 */
using TALBETRA;

using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Weapons;

namespace TALBETRA.Weapons.Sidearms {
	class Pistol1 : ProjectileWeapon {
		public Pistol1(Game game, Entity sourceObject) : base(game, sourceObject) {
			Damage = 2000;
			ProjectileSpeed = new MinMax(2600);
			KnockBack = 60f;
			Recoil = 8.0f;
			FireGap = 80;
			BurstAmount = 3;
			BurstGap = 320;
			// The soft fire gap, 520, is set through a method instead of a property; Pistol2 uses
			// 650 here.
			SetFireGapSoft(520);

			DamageType = DamageType.PISTOL;
			HeavyImpactChance = 0;
			DisplayName = "Quick Burst Pistol";
			Frame = 3;

			SoundEffects_Fire.Add("weapons/SFX_Pistol1.ogg");
			SoundEffects_Fire.Add("weapons/SFX_Pistol2.ogg");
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
		/// Loads the sprite from the bullet file shared by all four sidearms, passing the game and
		/// two true flags, and returns it typed as object.
		/// </summary>
		public override object GetProjectileModel() {
			return Graphics.GetAnimatedSprite(this.Game, "effect/bullet/common.xml", true, true);
		}
	}
}
