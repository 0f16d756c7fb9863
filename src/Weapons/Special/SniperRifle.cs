/*
 * Sets up a fast, high-damage sniper rifle with a shot trail, several sound and impact choices,
 * bullet-hole decals and ejected casings. The constructor holds all the stats, ApplyPerk
 * overwrites some of them, and GetProjectileModel supplies the bullet sprite. All firing and hit
 * logic comes from ProjectileWeapon.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Effects;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Weapons;
using static TALBETRA.Display.Graphics;

namespace TALBETRA.Weapons.Special
{
    class SniperRifle : ProjectileWeapon
    {

        public SniperRifle(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            //Main
            Damage = 8000;
            ProjectileSpeed = new MinMax(5500);
            KnockBack = 150;
            // The fixed gap and the soft gap are set together here, and perk 2 changes both of
            // them again.
            FireGap = 150;  SetFireGapSoft(300);
            HitMax = new MinMax(8, 12);
            Recoil = 10;
            DamageType = DamageType.SUPA_SNIPER;
            // The rifle starts with a full magazine of 20 rounds.
            AmmoMax = 20; Ammo = AmmoMax;

            //Other
            DisplayName = "Sniper Rifle";

            Frame = 3;

            Trail = new Trail(Game);
            Trail.LineColor = new Color(224, 183, 122, 124);
            Trail.Thickness = 4;
            Trail.FadeSpeed = 455;

            SoundEffects_Fire.Add("weapons/SFX_Sniper1.ogg");
            SoundEffects_Fire.Add("weapons/SFX_Sniper2.ogg");
            SoundEffects_Explosion = Assets.Sounds_Ricochet;

            SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
            // With this flag set, hits on flesh use the splat sound instead of the ricochet sound.
            ExplosionDifferentOnFlesh = true;

            ExplosionAnimations.Add(GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(GetAnimatedSpriteData("effect/impact2.xml"));

            MuzzleFlashAnimations.Add(GetAnimatedSpriteData("effect/muzzle1.xml"));
            MuzzleFlashAnimations.Add(GetAnimatedSpriteData("effect/muzzle2.xml"));
            MuzzleFlashAnimations.Add(GetAnimatedSpriteData("effect/muzzle3.xml"));

            Decal = GetAnimatedSpriteData("effect/bulletHole.xml");

            AmmoType = 3;

            EjectCasings = true;
        }

        /// <summary>
        /// Perks only overwrite values, so applying the same perk twice changes nothing more. Perk
        /// 1 raises HitMax from 8–12 to 10–14, and perk 2 shortens the gaps from 150/300 to
        /// 120/270. Any other number is ignored.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 1:
                    HitMax = new MinMax(10, 14);
                    break;
                case 2:
                    FireGap = 120;
                    SetFireGapSoft(270);
                    break;
            }
        }

        public override object GetProjectileModel()
        {
            var proj = GetAnimatedSprite(Game, "effect/bullet/rifle.xml", true, true);

            return proj;
        }

    }
}
