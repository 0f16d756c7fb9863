/*
 * Configures an automatic projectile weapon entirely through inherited settings assigned in its
 * constructor: damage, speed, spread, trail look, sounds, impact and muzzle-flash animations, and
 * casing ejection. Two overrides then supply a freshly scaled bullet sprite and a casing ejection
 * point, which exists only while the firing entity is a Rupert with a mounted gun.
 */
using System;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Weapons;
using TALBETRA.Entities.Characters;
using SFML.System;

namespace TALBETRA.Weapons
{
    class GatlingMachineGun : ProjectileWeapon
    {
		#region Constructor
		public GatlingMachineGun(Game game, Entity sourceObject) : base(game, sourceObject)
		{
			Damage = 2500;
			ProjectileSpeed = new MinMax(3000);
			KnockBack = 35f;
			Spread = 6;
			RandomTargetPosoffset.Set(0, 50);
			DamageType = DamageType.GATLING;
			HeavyImpactChance = 4;

			Automatic = true;

			HitMax = new MinMax(1, 5);

			DisplayName = "GatlingMachineGun";
			Frame = 1;

			Trail = new Trail(Game);
			Trail.LineColor = new SFML.Graphics.Color(140, 140, 140, 160);
			Trail.Thickness = 3.0f;
			Trail.FadeSpeed = 600.0f;

			SoundEffects_Fire.Add("weapons/gatlingGun.ogg");
			SoundEffects_Explosion = Assets.Sounds_Ricochet;
			SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
			ExplosionDifferentOnFlesh = true;
			ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
			ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));
			
			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));	
			MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));
			MuzzleFlashTint = new SFML.Graphics.Color(255, 255, 255, 190);

			AmmoType = 1;

			EjectCasings = true;
		}
		#endregion

		public override object GetProjectileModel()
		{
			// A new sprite is built on every call and scaled to 0.7.
			AnimatedSprite temp = Graphics.GetAnimatedSprite(Game, "effect/bullet/common.xml", true, true);
			temp.SetScale(0.7f);
			return temp;
		}

        public override Nullable<Vector2f> GetEjectPos()
        {
			// The type test runs first so the cast is non-null before MountedGun is read.
			if (SourceObject is Rupert && (SourceObject as Rupert).MountedGun != null)
			{
				// ejectPos is placed relative to the main node, so main's LocalToGlobal gives
				// world coordinates, and subtracting the camera position makes them
				// camera-relative, e.g. world (500,300) with camera at (400,200) gives (100,100).
				return (SourceObject as Rupert).MountedGun.Model.GetNode("main").LocalToGlobal((SourceObject as Rupert).MountedGun.Model.GetNode("main").GetNode("ejectPos").Position) - Game.Camera.Position;
			}
			else
			{
				// Any other source, including a Rupert without a mounted gun, gets no eject
				// position.
				return null;
			}
		}
    }
}
