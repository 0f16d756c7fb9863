/*
 * Sets up a projectile weapon that fires a stick of dynamite with a burning fuse, a trail and a
 * large explosion, and adds its own launch effects around the base firing path. The constructor
 * fixes damage, explosion, ammo, sound and effect values. GetProjectileModel builds the flying
 * sprite, and ProjectileUpdate burns its fuse down each frame. Fire refuses locally owned shots
 * while reloading or while the owner's aim angle offset is positive. OnExplosionHitObj counts
 * self-hits toward a rocket-jump achievement, and OnExplosionAnimEnd leaves a scorch decal.
 */
using System;
using System.Collections.Generic;
using SFML;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons.Primary
{
    partial class DynamiteLauncher : ProjectileWeapon
    {


        /// <summary>
        /// Rocket-jump tracking state: RocketJumpDir is 0 until the first counted self-hit, then 1
        /// or -1 for the side the explosion was on; RocketJumpTicker is set to 0.5 on every counted
        /// hit.
        /// </summary>
        private bool CheckingRocketJumps = false;
        private int RocketJumps = 0;
        private int RocketJumpDir = 0;
        private float RocketJumpTicker = 0;

        public float ReloadTime = 0.65f;
        float ReloadTimer = 0f;
        float ReloadProgress = 0f;
        /// <summary>
        /// Seven per-part durations, summing to 1.02.
        /// </summary>
        private float[] ReloadAnimTimes = new float[] { 0.14f, 0.1f, 0.24f, 0.08f, 0.14f, 0.08f, 0.24f };
        int ReloadPart = 0;
        float ReloadPartProgress = 0f;
        float ReloadPartLastCheck = 0f;
        bool ReloadingAnimation = false;
        bool ShootAfterReload = false;
        public float ReloadDelay = 0.2f;
        float ReloadDelayCount = 0f;
        /// <summary>
        /// Static, so all launchers share one list; each constructor reassigns it with the same
        /// three entries.
        /// </summary>
        static List<string> Sounds_Woosh;

        /// <summary>
        /// 0.3 / 4.5, about 0.0667 per frame.
        /// </summary>
        float ReloadAnimFrameLength = 0.3f / 4.5f;


        public DynamiteLauncher(Game game, Entity sourceObject) : base(game, sourceObject)
        {

            Damage = 1000;
            ProjectileSpeed = new MinMax(4500.0f);
            KnockBack = 500f;
            ProjectileShadows = true;
            DamageType = DamageType.EXPLOSIVE;
            HitMax = new MinMax(1);
            ProjectileLifeSpan = 6f;
            Recoil = 18f;

            ExplosionDamagePlayerMulti = 0.1f;
            ExplosionDamage = 30000;
            ExplosionKnockback = 1800;
            ExplosionRadius = 170f;

            ExplosionCheckAnimEnd = true;
            ExplosionKnockbackAnim = true;
            ExplosionKnockbackIgnoreResistance = true;


            UseObjectLayer = true;



            DisplayName = "Dynamite Launcher";
            Frame = 17;

            Trail = new Effects.Trail(Game) { LineColor = new Color(255, 255, 255, 100), Thickness = 10f, FadeSpeed = 455f };

            SoundEffects_Fire = new List<string> { "misc/EXPLOSION_Short_Distorted.ogg" };

            SoundEffect_ProjLoop = "misc/fuse.ogg";
            SoundEffect_ProjLoopIncPitch = true;


            Sounds_Woosh = new List<string> { "misc/sfx_woosh_2.wav", "misc/sfx_woosh_4.wav", "misc/sfx_woosh_6.wav" };


            // SFX
            SoundEffects_Explosion = new List<string> { "misc/SFX_tntExplode.ogg" };

            // Effects
            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/explosion.xml"));
            RotateExplosionAnim = false;
            ExplosionScale = 0.65f;


            MuzzleFlashAnimations = new List<AnimatedSpriteData>
            {
                Graphics.GetAnimatedSpriteData("effect/muzzle1.xml"),
                Graphics.GetAnimatedSpriteData("effect/muzzle2.xml"),
                Graphics.GetAnimatedSpriteData("effect/muzzle3.xml")
            };
            MuzzleFlashTint = new Color(255, 200, 60, 150);
            MuzzleFlashScale = 1.4f;

            // Ammo
            AmmoType = 8;
            // Magazine of 3 starts full, with a reserve of 6 that is also its cap.
            AmmoMax = 3;
            Ammo = AmmoMax;
            AmmoReserve = 6;
            AmmoReserveMax = 6;

            TopOffAmmoOnReloadEnd = false;

            ModifiesCharHandPos = true;

            // GetAchievement returns false when the query fails, so tracking turns on only if
            // Steam answered and the achievement is still locked; players who already have it
            // never pay for the checks in OnExplosionHitObj.
            if (Game.SteamworksEnabled)
            {
                bool rocketJumpAchievementUnlocked;
                if (Steamworks.SteamUserStats.GetAchievement("BD_ROCKET_JUMP", out rocketJumpAchievementUnlocked) && !rocketJumpAchievementUnlocked)
                {
                    CheckingRocketJumps = true;
                }
            }
        }


        public override object GetProjectileModel()
        {
            // The model is held on frame 1 and turned upright, and its sparks child is registered
            // for updates separately.
            AnimatedSprite obj = Graphics.GetAnimatedSprite(Game, "object/dynamite.xml", true, true);
            obj.GotoAndStop(1);
            obj.Rotation = -90;
            AddToUpdateList(obj.GetNode("sparks"));

            return obj;
        }

        protected override void OnExplosionAnimEnd(object sender, EventArgs e)
        {
            base.OnExplosionAnimEnd(sender, e);

            AnimatedSprite decal = Graphics.GetAnimatedSprite(Game, "effect/explosionDecal.xml", true, true);
            decal.SetScale(0.65f);
            // Mirrors the decal when the explosion sprite was mirrored, so the scorch matches the
            // blast.
            if (((AnimatedSprite)sender).ScaleX < 0)
                decal.ScaleX = -decal.ScaleX;
            // Shifts the decal 2 left when unmirrored or 2 right when mirrored, and 6 down from
            // the explosion's position.
            decal.Position += new Vector2f(((DisplayObject)sender).X - (decal.ScaleX > 0 ? 2 : -2), ((DisplayObject)sender).Y + 6);

            Game.Level.AddDecal(decal);
        }

        public override void ProjectileUpdate(Projectile proj, float dt)
        {
            AnimatedSprite sparks = proj.Model.GetNode("sparks");
            AnimatedSprite fuse = proj.Model.GetNode("fuse");
            // Models without a sparks node are skipped; the fuse node is not checked.
            if (sparks == null)
                return;

            // Sparks slide down at 20 per second until Y reaches 20, while the fuse shrinks to
            // match; for example, Y = 5 gives a fuse ScaleY of 0.75.
            if (sparks.Y < 20f)
            {
                sparks.Y += 20f * dt;
                fuse.ScaleY = 1f - sparks.Y / 20f;
            }

        }

        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // Only shots owned by this client, or any shot in single player, are blocked with -2;
            // remote owners' shots still go through. A blocked shot during a reload also
            // interrupts the reload.
            if (Reloading || (SourceObject as Rupert).AimAngleOffset > 0)
            {
                if (!Game.Multiplayer || SourceObject.BelongsToClient == Game.ClientNo)
                {
                    if (Reloading)
                        ReloadInterrupt(true);
                    return -2;
                }
            }
            // Any queued shot-after-reload is dropped once a real shot is attempted.
            ShootAfterReload = false;
            int ShotCount = base.Fire(pos, direction, targetPos, projInfo, netID);
            	
            // -2 is the blocked result; any other value from the base Fire gets the launch
            // effects.
            if(ShotCount > -2)
            {
                // Fire pitch is RandomInt(80, 120) / 100. The woosh plays at half the fire volume,
                // scaled by distance from the camera, with pitch RandomInt(60, 80) / 100.
                SoundEffects_Fire_Pitch = Utils.RandomInt(80, 120)/100f;
                Audio.PlaySound(Sounds_Woosh[Utils.RandomInt(0, Sounds_Woosh.Count - 1)], 4, -1, Audio.VolumeScaleBasedOnPos(pos.X, Game.Camera) * SoundEffects_Fire_Volume * 0.5f, Utils.RandomInt(60, 80)/100f);

                // Two smoke puffs: one at the muzzle, and one 130 units behind it (direction +
                // 180) facing the other way. Each is randomly mirrored, given alpha 160 to 220,
                // and removed when its animation ends.
                AnimatedSprite as1 = Graphics.GetAnimatedSprite(Game, "effect/explosionSmoke.xml", true, true);
                as1.Position = pos;
                as1.Rotation = direction + 90f;
                as1.RemoveOnAnimationFinish = true;
                as1.SetScale(Utils.RandomInt(0, 1) == 0 ? 0.35f : -0.35f, 0.35f);
                as1.SetAlpha((byte)Utils.RandomInt(160, 220));
                Game.Layer_OtherAbove.AddChild(as1);
                AnimatedSprite as2 = Graphics.GetAnimatedSprite(Game, "effect/explosionSmoke.xml", true, true);
                as2.Position = Utils.GetPointInDirection(pos, Utils.LimitAngle(direction + 180f), 130f);
                as2.Rotation = direction - 90f;
                as2.RemoveOnAnimationFinish = true;
                as2.SetScale(Utils.RandomInt(0, 1) == 0 ? 0.35f : -0.35f, 0.35f);
                as2.SetAlpha((byte)Utils.RandomInt(160, 220));
                Game.Layer_OtherAbove.AddChild(as2);
                
                // Sets the stick's target Y scale to 0 after a shot.
                StickScaleYTarget = 0f;
            }
                
            return ShotCount;
        }

        protected override void OnExplosionHitObj(PhysicalEntity obj, Projectile proj, AnimatedSprite explosion)
        {
            base.OnExplosionHitObj(obj, proj, explosion);

            // Counts only explosions that hit the weapon's own player-controlled Rupert.
            if (CheckingRocketJumps && obj == SourceObject && SourceObject is Rupert && ((Rupert)SourceObject).IsPlayer())
            {
                // A hit from the opposite side resets the count before it is incremented. For
                // example, hits on the right, right, then left give counts of 1, 2, then 1; three
                // in a row on one side unlock the achievement.
                if (RocketJumpDir == 0)
                    RocketJumpDir = (explosion.X > obj.X ? 1 : -1);
                else if (RocketJumpDir != (explosion.X > obj.X ? 1 : -1))
                    RocketJumps = 0;
                RocketJumps++;
                RocketJumpTicker = 0.5f;

                if (RocketJumps >= 3)
                {
                    // Unlocks hat 35 for every player slot that has a player character and save
                    // data.
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] != null && Game.Players[i].Character != null && Game.Players[i].Character.IsPlayer() && Game.Players[i].SaveData != null)
                            Game.Players[i].SaveData.HatUnlocks[35] = true;
                    }

                    // StoreStats follows SetAchievement so the unlock is sent to Steam.
                    Steamworks.SteamUserStats.SetAchievement("BD_ROCKET_JUMP"); // BD_ROCKET_JUMP
                    Steamworks.SteamUserStats.StoreStats();
                }
            }
        }

        /// <summary>
        /// Current, start and target values for the arm's rotation and X, plus current and target X
        /// scale.
        /// </summary>
        float ArmRot = 0f;
        float ArmRotStart = 0f;
        float ArmRotTarget = 0f;
        float ArmX = 0;
        float ArmXStart = 0f;
        float ArmXTarget = 0f;
        float ArmScaleX = 0;
        float ArmScaleXTarget = 0;

        /// <summary>
        /// Stick Y scale starts at 1; Fire sets its target to 0.
        /// </summary>
        float StickScaleY = 1f;
        float StickScaleYTarget = 1f;

        bool LoadSFX = false;
    }
}
