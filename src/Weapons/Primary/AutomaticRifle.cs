/*
 * Sets up an automatic projectile weapon. The constructor writes its damage, spread, fire rate,
 * ammo, trail look, sounds and impact and muzzle animations into the fields inherited from
 * ProjectileWeapon. ApplyPerk later overwrites one of those values for perk 1 or 2, and
 * GetProjectileModel supplies the sprite for a fired projectile. The reload-timing and arm-pose
 * fields are declared here for use by the rest of the partial class.
 */
using SFML.Graphics;
using SFML.Window;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Primary
{
    partial class AutomaticRifle : ProjectileWeapon
    {
        private AnimatedSprite InsertMag;
        /// <summary>
        /// Times in this class are written as milliseconds divided by 1000, so they are held in
        /// seconds; 900f / 1000f gives 0.9.
        /// </summary>
        private float ReloadTime = 900f / 1000f;
        private float ReloadTimer = 0f;
        private float ReloadProgress = 0f;
        /// <summary>
        /// Nine reload animation step durations in seconds, from 0.06 up to 0.2 each.
        /// </summary>
        private float[] ReloadAnimTimes = new float[]{
            120f / 1000f,
            80f / 1000f,
            80f / 1000f,
            60f / 1000f,
            200f / 1000f,
            80f / 1000f,
            200f / 1000f,
            80f / 1000f,
            80f / 1000f
        };
        private int ReloadPart = 0;
        private float ReloadPartProgress = 0f;
        private float ReloadPartLastCheck = 0f;
        private bool ReloadingAnimation = false;
        private bool HideMag = false;

        /// <summary>
        /// The arm rotation, X offset and X scale each come as a current value, a target and a
        /// start value.
        /// </summary>
        private float ArmRot = 0f;
        private float ArmRotTarget = 0f;
        private float ArmRotStart = 0f;
        private float ArmX = 0f;
        private float ArmXTarget = 0f;
        private float ArmXStart = 0f;

        private float ArmRotGrabTarget = 45f;
        private float ArmScaleX = 1f;
        private float ArmScaleXTarget = 1f;
        private float ArmScaleXStart = 1f;

        /// <summary>
        /// Only assignments to inherited settings, so order matters just where one value reads
        /// another.
        /// </summary>
        public AutomaticRifle(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 1365;
            ProjectileSpeed = new MinMax(2800);
            KnockBack = 40f;
            Spread = 5;
            RandomTargetPosoffset.Set(0, 50);
            DamageType = DamageType.AUTORIFLE;
            Automatic = true;
            FireGap = 100;
            HitMax = new MinMax(1, 3);
            HeavyImpactChance = 4;
            Recoil = 5f;
            AmmoMax = 20;
            // Assigned after AmmoMax so the weapon starts with a full magazine of 20.
            Ammo = AmmoMax;
            DisplayName = "Automatic Rifle";
            Frame = 10;
            Trail = new Trail(Game);
            Trail.LineColor = new Color(224, 183, 122, 124);
            Trail.Thickness = 2f;
            Trail.FadeSpeed = 800f;

            // SFX
            this.SoundEffects_Fire.Add("weapons/SFX_MachineGun1.ogg");
            this.SoundEffects_Fire.Add("weapons/SFX_MachineGun2.ogg");
            SoundEffects_Explosion = Assets.Sounds_Ricochet;
            SoundEffects_Explosion_Flesh = Assets.Sounds_Splat;
            ExplosionDifferentOnFlesh = true;

            // Impact Animations
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));

            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"));
            MuzzleFlashAnimations.Add(Graphics.GetAnimatedSpriteData("effect/muzzle3.xml"));

            Decal = Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");
            AmmoType = 1;

            EjectCasings = true;

            ModifiesCharHandPos = true;
            HandPos.X = 5;
        }

        /// <summary>
        /// Perk numbers other than 1 and 2 change nothing. Each case overwrites a value rather than
        /// adding to it, so applying the same perk twice gives the same result.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no) {
                case 1:
                    // Reduce fire gap from 100ms to 80ms
                    FireGap = 80;
                    break;
                case 2:
                    // Increase Hit Max from 3 to 4
                    HitMax = new MinMax(1, 4);
                    break;
            }
        }

        /// <summary>
        /// Each call requests a sprite from Graphics for the common bullet animation.
        /// </summary>
        public override object GetProjectileModel()
        {
            return Graphics.GetAnimatedSprite(Game, "effect/bullet/common.xml", true, true);
        }
    }
}
