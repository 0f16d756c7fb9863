/*
 * Sets up a rapid automatic bullet weapon entirely through inherited properties. ApplyPerk adjusts
 * two of them, and GetProjectileModel supplies the bullet sprite.
 */
using System;
using System.ComponentModel;
using System.Timers;
using SFML;
using SFML.System;
using SFML.Graphics;
using SFML.Window;

namespace TALBETRA.Weapons.Special
{
    internal class MachineGun : ProjectileWeapon
    {
        public MachineGun(Game game, TALBETRA.Entities.Entity sourceObject) : base(game, sourceObject)
        {
            this.Damage = 2000u;
            this.ProjectileSpeed = new MinMax(4000);
            this.KnockBack = 40f;
            this.Spread = 6;
            this.RandomTargetPosoffset.Set(0, 50);
            this.DamageType = DamageType.SUPA_MG;
            this.Automatic = true;
            this.FireGap = 45u;
            // Lower and upper bound passed as a MinMax; perk 2 raises only the upper bound, to 6.
            this.HitMax = new MinMax(2, 4);
            this.HeavyImpactChance = 8;
            this.Recoil = 4f;
            this.AmmoMax = 160;
            // Assigned after AmmoMax so the gun starts full at 160 rounds.
            this.Ammo = AmmoMax;
            this.DisplayName = "MachineGun";
            this.Frame = 1;
            this.Trail = new Effects.Trail(this.Game);
            this.Trail.LineColor = new Color(224, 183, 122, 124);
            this.Trail.Thickness = 2f;
            this.Trail.FadeSpeed = 800f;
            this.SoundEffects_Fire.Add("weapons/SFX_MachineGun1.ogg");
            this.SoundEffects_Fire.Add("weapons/SFX_MachineGun2.ogg");
            this.SoundEffects_Explosion = Assets.Sounds_Ricochet;
            this.SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
            this.ExplosionDifferentOnFlesh = true;
            this.ExplosionAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            this.ExplosionAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/impact2.xml"));
            this.MuzzleFlashAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            this.MuzzleFlashAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            this.MuzzleFlashAnimations.Add(Display.Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));
            this.Decal = Display.Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");
            this.AmmoType = 1;
            this.EjectCasings = true;
        }

        /// <summary>
        /// Perk 1 lowers FireGap from 45 to 40, and perk 2 widens HitMax from 2–4 to 2–6. Values
        /// are assigned, not added, so reapplying a perk changes nothing, and any other number is
        /// ignored. The base method is not called.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            if (no == 1)
            {
                FireGap = 40u;
            }
            else if (no == 2)
            {
                HitMax = new MinMax(2, 6);
            }
        }

        /// <summary>
        /// Returns the common bullet animation, unlike the flamethrower's fire sprite.
        /// </summary>
        public override Object GetProjectileModel()
        {
            return Display.Graphics.GetAnimatedSprite(this.Game, "effect/bullet/common.xml");
        }
    }
}
