/*
 * Configures a throwable explosive weapon on top of ProjectileWeapon, with a toggle that turns the
 * bouncing, fused dynamite into snowballs that burst on contact. The constructor sets the dynamite
 * defaults, and the Snowballs setter rewrites only the settings that differ between the two modes.
 * Per-frame updates burn down the fuse graphic, and explosions leave a floor decal or, for
 * snowballs, scatter snow particles. Repels and cuts update player statistics and send a network
 * event.
 */
using SFML.System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;

namespace TALBETRA.Weapons
{
    class DynamiteThrower : ProjectileWeapon
    {
        /// <summary>
        /// Each assignment rewrites six fields together; setting it back to false restores the
        /// constructor's values, such as HitMax 3 to 6 and a 1.2 second timer.
        /// </summary>
        public bool Snowballs
        {
            get => _Snowballs;
            set
            {
                _Snowballs = value;
                ExplodeOnObjectContact = _Snowballs;
                ExplodeOnReachTargetPos = _Snowballs;
                CanBounce = !_Snowballs;
                SoundEffect_ProjLoop = _Snowballs ? "" : "misc/fuse.ogg";
                HitMax = _Snowballs ? new MinMax(1) : new MinMax(3, 6);
                TimedExplosive = _Snowballs ? 0 : 1.2F;
            }
        }
        bool _Snowballs = false;

        public DynamiteThrower(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 500;
            ProjectileSpeed = new MinMax(3000);
            KnockBack = 500;
            IgnoreGravity = false;
            ProjectileRotateSpeed = 10;
            ProjectileShadows = true;
            DamageType = DamageType.THROWN;
            UseObjectLayer = true;
            ExplodeOnObjectContact = false;
            HitMax = new MinMax(3, 6);
            ProjectileLifeSpan = 6;
            FriendlyFire = true;
            ProjectileHaveNetworkIDs = true;
            ProjectileCanBeRepelled = true;
            ProjectileCanBeCut = true;
            ProjectileRepelDamageMulti = 2;
            ExplosionDamage = 30000;
            ExplosionKnockback = 1800;
            ExplosionRadius = 190;
            ExplosionCheckAnimEnd = true;
            TimedExplosive = 1.2f; 
            CanBounce = true;
            ExplodeOnReachTargetPos = false;
            Trail = new Trail(Game);
            Trail.LineColor = new SFML.Graphics.Color(255, 255, 255, 100);
            Trail.Thickness = 10;
            Trail.FadeSpeed = 455;
            SoundEffects_Fire = Assets.Sounds_Woosh;
            SoundEffect_ProjLoop = "misc/fuse.ogg";
            SoundEffect_ProjLoopIncPitch = true;
            SoundEffects_Explosion = new List<string>() { "misc/SFX_tntExplode.ogg" };
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/explosion.xml"));
            ExplosionScale = 0.65f;
            RotateExplosionAnim = false;
            AmmoType = 5;
            AmmoMax = 6;
            // Starts with no ammo and does not reload after the last shot.
            Ammo = 0;
            ReloadAfterLastShot = false;
        }

        public override object GetProjectileModel()
        {
            AnimatedSprite dynamite = Graphics.GetAnimatedSprite(Game, "object/dynamite.xml", true, true);
            // Dynamite shows frame 1 and puts its sparks node on the update list so it animates;
            // snowballs show frame 2 and leave the sparks node off that list.
            if (!Snowballs)
            {
                dynamite.GotoAndStop(1);
                dynamite.GetNode("sparks").AddToUpdateList();
            }
            else
                dynamite.GotoAndStop(2);

            return dynamite;
        }
        protected override void OnExplosionAnimEnd(object sender, System.EventArgs e)
        {
            base.OnExplosionAnimEnd(sender, e);

            AnimatedSprite decal = Graphics.GetAnimatedSprite(Game, "effect/explosionDecal.xml", true, true);
            decal.SetScale(0.65f);
            // The decal is mirrored to match a flipped explosion animation. It is then moved 2
            // units against its facing and 6 units down from the explosion's position, added to
            // the decal's own starting position.
            if ((sender as AnimatedSprite).ScaleX < 0)
                decal.ScaleX = -decal.ScaleX;
            decal.Position += new Vector2f(((sender as DisplayObject).X - (decal.ScaleX > 0 ? 2 : -2)), (sender as DisplayObject).Y + 6);
            Game.Level.AddDecal(decal);
        }

        public override void ProjectileUpdate(Projectile proj, float dt)
        {
            if (Snowballs)
                return;

            // Models without a sparks node are left unchanged below.
            AnimatedSprite sparks = proj.Model.GetNode("sparks");
            AnimatedSprite fuse = proj.Model.GetNode("fuse");
            if (sparks == null) { return; }

            // The sparks slide down 20 units per second until Y reaches 20, while the fuse shrinks
            // to match: at sparks.Y 10 the fuse ScaleY is 0.5, and at 20 it is 0.
            if (sparks.Y < 20)
            {
                sparks.Y += 20 * dt;
                fuse.ScaleY = 1.0f - (sparks.Y / 20);
            }
        }
        public override void OnProjectileRepel(Projectile proj = null, object hitTarget = null)
        {
            base.OnProjectileRepel(proj, hitTarget);
            if (proj == null)
                return;

            // Uses >= so a tie rewrites the same value; the record only ever rises.
            if (proj.TimesRepelled >= Game.Player.Stats.DynamitePingPongRecord)
                Game.Player.Stats.DynamitePingPongRecord = proj.TimesRepelled;

            // Seven or more repels of one projectile unlock the achievement, only when Steamworks
            // is enabled; StoreStats commits it.
            if (proj.TimesRepelled >= 7)
            {
                if (Game.SteamworksEnabled)
                {
                    Steamworks.SteamUserStats.SetAchievement("PING_PONG_BOOM");
                    Steamworks.SteamUserStats.StoreStats();
                }
            }
        }

        public override void OnProjectileCut(Projectile proj, dynamic hitTarget = null)
        {
            // Only a player-controlled Rupert sends event 83, with both network IDs cast to short;
            // -1 stands in when the target is not an Entity.
            if (hitTarget is Entities.Characters.Rupert && (hitTarget as Entities.Characters.Rupert).IsPlayer())
                NetworkObjectEvent(83, false, (short)proj.NetworkID, (short)(hitTarget is Entity ? (hitTarget as Entity).NetworkID : -1));

            Explode(proj, hitTarget);
            // The projectile is exploded first, then detached from its parent if it has one.
            proj.Parent?.RemoveChild(proj, false, true);
        }

        public override void Explode(Projectile proj, dynamic hitTarget)
        {
            // The base explosion always runs. Snowballs also throw 10 snow particles from 82 units
            // above the projectile, which land at the target's Y or 30 units below the projectile
            // when there is no target.
            base.Explode(proj, (object)hitTarget);
            if (!Snowballs)
                return;
            else
                Particle.Explosion(new Vector2f(proj.X, proj.Y - 82), 10, Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("effect/snow.xml"),
                    hitTarget != null ? hitTarget.Y : proj.Y + 30, new MinMax(-60, 60), new MinMax(-1000, -300), new MinMax(-800, 800), syncOverNetwork: false, canRotate: true, modelFrame: 0, fadeOnHitGround: true, shadow: true, scale: Utils.RandomInt(50, 100), gravityMod: 0.6f, canBounce: false);
        }
    }
}
