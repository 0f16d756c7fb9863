/*
 * Configures an enemy weapon that throws fish as projectiles affected by gravity, and handles what
 * happens when a fish is cut or lands. The constructor sets the inherited projectile, trail, sound
 * and impact settings, and GetProjectileModel builds the sprite for each fish. OnProjectileCut
 * scatters fish pieces and blood, updates stats and a streak counter, and unlocks cosmetics and an
 * achievement once the streak reaches ten. Explode runs the base impact, adds blood, and resets
 * the streak when the target is a Rupert, so FishCutInARow counts the cuts made between such hits.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Enemy
{
    class FishThrower : ProjectileWeapon
    {
        /// <summary>
        /// Scale applied to every fish sprite that GetProjectileModel builds. It defaults to
        /// unscaled (1, 1).
        /// </summary>
        public Vector2f ProjectileScale = new Vector2f(1f, 1f);

        public FishThrower(Game game, Entities.Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 5000;
            ProjectileSpeed = new MinMax(2800);
            KnockBack = 400;
            IgnoreGravity = false;
            RotateBasedOnVelocity = true;
            ProjectileShadows = true;
            DamageType = DamageType.PROJECTILE;
            ProjectileHaveNetworkIDs = true;
            ProjectileCanBeRepelled = true;
            ProjectileCanBeCut = true;
            ProjectileRepelDamageMulti = 4f;
            HitMax = new MinMax(1);
            Trail = new Effects.Trail(Game);
            Trail.LineColor = new Color(255, 255, 255, 100);
            Trail.Thickness = 15;
            Trail.FadeSpeed = 400;
            SoundEffects_Fire = Assets.Sounds_Woosh;
            SoundEffects_Explosion = Assets.Sounds_Splat;
            SoundEffects_Explosion_Pitch = 0.8f;
            SoundEffects_Explosion_Volume = 1.2f;
            SoundEffects_Explosion_Flesh = new List<string> { "weapons/melee/sfx_melee_hit_1.ogg", "weapons/melee/sfx_melee_hit_big_1.ogg" };
            SoundEffects_Explosion_Flesh_Pitch = 1.35f;
            SoundEffects_Explosion_Flesh_Volume = 0.75f;
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact1.xml"));
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/impact2.xml"));
            // Flesh impacts reuse the same impact animations, so the flesh variant differs in its
            // sounds rather than its visuals.
            ExplosionAnimations_Flesh = ExplosionAnimations;
            ExplosionDifferentOnFlesh = true;
        }

        public override object GetProjectileModel()
        {
            AnimatedSprite fish = Graphics.GetAnimatedSprite(Game, "character/fisherman/fish.xml", true, true);
            // Freezes the sprite on the inherited Frame, so each fish keeps one fixed look in
            // flight instead of animating.
            fish.GotoAndStop(Frame);
            fish.SetScale(ProjectileScale);
            return fish;
        }

        public override void OnProjectileCut(Projectile proj, object hitTarget = null)
        {
            // Two halves are spawned. With the fish on frame n, the pieces use frames 2n-1 and 2n,
            // so frame 3 gives pieces 5 and 6. The ground line is read from hitTarget's Y through
            // dynamic, so hitTarget must be non-null and have a Y member, or this throws at
            // runtime.
            Particle.SpawnParticle(proj.Position, Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("character/fisherman/fishPieces.xml"), ((dynamic)hitTarget).Y, new MinMax(-40, 40), new MinMax(-1200, 0), new MinMax(-300, 300),
                    canRotate: true, fadeOnHitGround: true, showTime: 1500, modelFrame: proj.Model.CurrentFrame + (proj.Model.CurrentFrame - 1), syncOverNetwork: false, shadow: true,
                    rotation: proj.Rotation, scale: proj.Model.ScaleX * 100);
            Particle.SpawnParticle(proj.Position, Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("character/fisherman/fishPieces.xml"), ((dynamic)hitTarget).Y, new MinMax(-40, 40), new MinMax(-1200, 0), new MinMax(-300, 300),
                    canRotate: true, fadeOnHitGround: true, showTime: 1500, modelFrame: proj.Model.CurrentFrame + (proj.Model.CurrentFrame - 1) + 1, syncOverNetwork: false, shadow: true,
                    rotation: proj.Rotation, scale: proj.Model.ScaleX * 100);

            // Blood scales with the BloodAmount percentage but never drops below one chunk. For
            // example, 3 chunks at 50 gives 1.5, which is cast to 1. At 0 the floor of 1 still
            // applies.
            int amountOfParticles = Utils.RandomInt(2, 4);
            if (Game.Config.BloodAmount != 100)
                amountOfParticles = (int)Math.Max(amountOfParticles * (Game.Config.BloodAmount / 100f), 1);
            Particle.Explosion(proj.Position, amountOfParticles, Game.Layer_Objects, Game, ObjectSpawnType.Blood_Chunk, proj.Y, new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(-600, 600), 500f,
                            true, false, 0, false, true, ObjectSpawnType.Blood_Decal, false, 0f, -1, -1f, 100f, 255, 1f, true, false, null, null);

            Audio.PlayRandomSound(Assets.Sounds_Hit_Sharp, 0, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));
            Audio.PlaySound("sfx_critical_hit.wav", 0, -1, 0.6f * Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera));

            // The lifetime fish_cut stat counts only cuts made by a player-controlled Rupert, and
            // only when the current value can be read.
            if (Game.SteamworksEnabled && hitTarget is Rupert && (hitTarget as Rupert).IsPlayer())
            {
                if (Steamworks.SteamUserStats.GetStat("fish_cut", out int v))
                {
                    Steamworks.SteamUserStats.SetStat("fish_cut", v + 1);
                }
            }

            // The streak is stored on this weapon instance, so each thrower tracks its own run.
            // Explode resets it.
            FishCutInARow++;

            // Uses >= so the record is also written when the streak only ties it.
            if (FishCutInARow >= Game.Player.Stats.FishCutInARowRecord)
                Game.Player.Stats.FishCutInARowRecord = FishCutInARow;

            // The tenth consecutive cut unlocks fixed hat and facewear slots. In local multiplayer
            // this applies to every player with save data; otherwise only the main player gets
            // them. Each later cut in the same streak sets the same flags again.
            if (FishCutInARow >= 10)
            {
                if (Game.LocalMultiplayer)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] == null || Game.Players[i].SaveData == null)
                            continue;
                        Game.Players[i].SaveData.HatUnlocks[17] = true;
                        Game.Players[i].SaveData.FacewearUnlocks[13] = true;
                    }
                }
                else
                {
                    Game.Player.SaveData.HatUnlocks[17] = true;
                    Game.Player.SaveData.FacewearUnlocks[13] = true;
                }

                // StoreStats sends the achievement together with the fish_cut stat set earlier.
                if (Game.SteamworksEnabled)
                {
                    Steamworks.SteamUserStats.SetAchievement("FISH_NINJA");
                    Steamworks.SteamUserStats.StoreStats();
                }
            }
            // From the second consecutive cut onward, a green FISH counter shows the current
            // streak.
            if (FishCutInARow >= 2)
            {
                TextParticle p = new TextParticle(Game, FishCutInARow.ToString(), (hitTarget as DisplayObject).Y, -700, Utils.RandomInt(-200, 200),
                        500f, "FISH", new Color(25, 213, 0), default(Color), 35);
                p.Position = new Vector2f(proj.X, p.GroundY);
                // Lifts the text to 100 units above the projectile, measured from the particle's
                // ground line.
                p.Model.Y = -Math.Abs(p.GroundY - (proj.Y - 100f));
                Game.Layer_OtherAbove.AddChild(p, true, true);
            }

            // Picks one of two slash effects at random; the effect removes itself when its
            // animation finishes.
            AnimatedSprite slash = Graphics.GetAnimatedSprite(Game, Utils.RandomInt(0, 1) == 1 ? "effect/meleeHit1.xml" : "effect/meleeHit2.xml", true, true);
            slash.RemoveOnAnimationFinish = true;
            slash.Position = proj.Position;
            Game.Layer_OtherAbove.AddChild(slash, true, true);
        }

        public override void Explode(Projectile proj, object hitTarget)
        {
            // The base impact runs first, then extra blood is added using the same count formula
            // as a cut.
            base.Explode(proj, hitTarget);
            int amountOfParticles = Utils.RandomInt(2, 4);
            if (Game.Config.BloodAmount != 100)
                amountOfParticles = (int)Math.Max(amountOfParticles * (Game.Config.BloodAmount / 100f), 1);
            Particle.Explosion(proj.Position, amountOfParticles, Game.Layer_Objects, Game, ObjectSpawnType.Blood_Chunk, proj.Y, new MinMax(-60, 60), new MinMax(-1500, -500), new MinMax(-600, 600), 500f,
                               true, false, 0, false, true, ObjectSpawnType.Blood_Decal, false, 0f, -1, -1f, 100f, 255, 1f, true, false, null, null);
            // A fish landing on a Rupert ends the streak; hits on other targets leave it intact.
            if (hitTarget is Rupert)
                FishCutInARow = 0;
        }

        /// <summary>
        /// Consecutive-cut counter shared by OnProjectileCut, which increments it, and Explode,
        /// which resets it.
        /// </summary>
        private int FishCutInARow = 0;
    }
}
