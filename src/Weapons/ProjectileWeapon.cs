/*
 * Implements a weapon that fires projectiles: Fire checks the shot gate, ammo and reload state,
 * then spawns projectiles, plays sounds and effects, starts the fire and burst gaps, and spends
 * ammo. SpawnProjectiles spreads one shot into ProjectileAmount projectiles and hands each to
 * SpawnProjectile, which builds and configures one Projectile and adds it to a game layer.
 * CanShoot is the shared gate: the gap methods clear it and System.Timers Elapsed handlers set it
 * again once the interval passes. In multiplayer, the owning client records five values per
 * projectile in LastProjectilesShotInfo, and other clients pass that list back in so they rebuild
 * the same shot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons
{
    partial class ProjectileWeapon : Weapon
    {
        #region Weapon IDs

        /// <summary>
        /// Numeric identifiers for the weapon kinds in this class, from 8 to 17.
        /// </summary>
        public const int DOUBLE_BARREL_SHOTGUN = 8;
        public const int LEVER_ACTION_RIFLE = 9;
        public const int AUTOMATIC_RIFLE = 10;
        public const int PUMP_SHOTGUN = 11;
        public const int BOLT_ACTION_RIFLE = 12;
        public const int MONDRAGON_RIFLE = 13;
        public const int BLUNDERBUSS = 14;
        public const int SCOPED_RIFLE = 15;
        public const int TOMMY_GUN = 16;
        public const int DYNAMITE_LAUNCHER = 17;

        #endregion

        #region ProjectileWeapon-Specific Info

        /// <summary>
        /// Sampled once per projectile in SpawnProjectile and used as the length of its starting
        /// velocity.
        /// </summary>
        public MinMax ProjectileSpeed = new MinMax(1000);
        /// <summary>
        /// The number of projectiles per shot. When it is above 1, they fan out ProjectileOffset
        /// degrees apart around the aim direction; for example, 3 gives offsets -10, 0 and 10, and
        /// 4 gives -20, -10, 0 and 10.
        /// </summary>
        public uint ProjectileAmount = 1;
        public float ProjectileOffset = 10;
        public float ProjectileLifeSpan = 3;
        public float ProjectileRotateSpeed = 0;
        /// <summary>
        /// Random angle jitter in degrees, drawn as RandomInt(-Spread*10, Spread*10)/10, so a
        /// Spread of 3 gives tenths of a degree between about -3 and 3.
        /// </summary>
        public int Spread = 0;
        /// <summary>
        /// Used only when the target position is not passed in and Max is non-zero; each axis gets
        /// its own random magnitude and random sign.
        /// </summary>
        public MinMax RandomTargetPosoffset = new MinMax(0);
        public bool ExplodeOnHitGroundY = false;
        public bool ExplodeOnReachTargetPos = true;
        public bool ExplodeOnReachTargetPosOnlyInLevelBounds = true;
        public bool Automatic = false;
        /// <summary>
        /// The minimum time between shots in milliseconds, stored directly as FireGapTimer's
        /// interval; StartFireGap ignores values of 1 or less.
        /// </summary>
        public uint FireGap
        {
            get { return (uint)FireGapTimer.Interval; }
            set
            {
                FireGapTimer.Interval = value;
            }
        }
        private Timer FireGapTimer = new Timer(25);
        /// <summary>
        /// Secondary gap that sets FireSoft when it elapses; its timer exists only once
        /// SetFireGapSoft has been called with a non-zero value.
        /// </summary>
        public uint FireGapSoft = 0;
        private Timer FireGapSoftTimer;
        public bool FireSoft = false;
        /// <summary>
        /// Shots per burst, where 0 disables bursts; BurstCount counts the shots fired so far in
        /// the current burst and is reset by BurstGapEnd.
        /// </summary>
        public uint BurstAmount = 0;
        public uint BurstCount = 0;
        public uint BurstGap
        {
            get { return (uint)BurstGapTimer.Interval; }
            set
            {
                BurstGapTimer.Interval = value;
            }
        }
        /// <summary>
        /// Runs once the last shot of a burst is fired; CanShoot stays false until it elapses.
        /// </summary>
        public Timer BurstGapTimer = new Timer();
        public bool BurstShoot = false;
        public float Recoil = 0;
        public int AmmoType = 1;
        public bool EjectCasings = false;
        public bool EjectOnFire = true;
        public bool CanOnlyHitPlayers = false;
        /// <summary>
        /// Heavy-impact odds out of 10: 10 always, 0 never, otherwise a roll from 1 to 10 that must
        /// not exceed it, so 3 gives heavy impact on rolls 1 to 3. It is not applied when the
        /// source is a BaseSurvivor.
        /// </summary>
        public int HeavyImpactChance = 10;
        public bool DamageBodyParts = true;
        public bool UseObjectLayer = false;


        public bool FriendlyFire = false;
        public float FriendlyFireDamageMod = 0;



        //Projecile Info
        public bool ProjectileHaveNetworkIDs = false;
        public bool ProjectileCanBeRepelled = false;
        public bool ProjectileCanBeCut = false;
        public float ProjectileRepelDamageMulti = 1;
        public bool ProjectileRepelToSource = false;
        public MinMax ProjectileRepelToSourceRangeY = new MinMax(0);
        protected TALBETRA.Display.AnimatedSpriteData Decal;
        public TALBETRA.Effects.Trail Trail;
        public float SpreadProjectileSpawnPos = 0;
        public bool ProjectilesUseHitList = true;
        public bool ChargeShots = false;
        public float ChargeSpeed = 0;
        public float ChargeMin = 0.25f;
        public bool Charging = false;
        /// <summary>
        /// Multiplies projectile scale, damage, knockback and explosion values in SpawnProjectile
        /// when ChargeShots is set.
        /// </summary>
        public float CurrentCharge = 0;
        /// <summary>
        /// Filled on the owning client with five entries per projectile, in this order: start
        /// rotation, target X, target Y, heavy-impact flag and random number. SpawnProjectiles
        /// reads projInfo back with the same stride and order.
        /// </summary>
        public List<object> LastProjectilesShotInfo = new List<object>();
        public bool RotateBasedOnVelocity = false;
        public bool IgnoreGravity = true;
        public float ProjectileMass = 1;
        public float TimedExplosive = 0;
        public bool CanBounce = false;

        #endregion

        #region Ammo

        /// <summary>
        /// An AmmoMax of 0 means infinite ammo: Fire skips the empty check and never decrements
        /// Ammo.
        /// </summary>
        public int Ammo = 0;
        public int AmmoMax = 0;
        public int AmmoReserve = 0;
        public int AmmoReserveMax = 0;
        public bool Reloading = false;
        public bool ReloadAfterLastShot = true;
        public bool ReloadInterruptible = false;
        protected bool DefaultAmmoDec = true;
        public bool TopOffAmmoOnReloadEnd = true;


        #endregion

        #region Visual Effect Info

        //Explosion
        protected List<AnimatedSpriteData> ExplosionAnimations = new List<AnimatedSpriteData>();
        protected List<AnimatedSpriteData> ExplosionAnimations_Flesh = new List<AnimatedSpriteData>();
        protected bool ExplosionDifferentOnFlesh = false;
        protected bool ExplodeOnObjectContact = true;
        protected bool RotateExplosionAnim = true;
        public uint ExplosionDamage = 0;
        public float ExplosionKnockback = 0;
        public float ExplosionRadius = 0;
        public bool ExplosionKnockbackAnim = false;
        public bool ExplosionKnockbackIgnoreResistance = false;
        public float ExplosionDamagePlayerMulti = 0.5f;
        protected bool ExplosionCheckAnimEnd = false;
        protected float ExplosionScale = 1;
        protected bool ExplosionIgnoresTeam = false;
        protected Color ExplosionTint = Color.White;

        //MuzzleFlash
        protected List<AnimatedSpriteData> MuzzleFlashAnimations = new List<AnimatedSpriteData>();
        protected Color MuzzleFlashTint = Color.White;
        protected float MuzzleFlashScale = 1;

        //Decal
        protected MinMax DecalScale = new MinMax(50,85);


        #endregion
        #region Character-weapon interaction

        public bool ModifiesCharHandPos = false;
        public bool AlwaysAnimate = false;
        public Vector2f HandPos = new Vector2f();

        #endregion

        #region Projectile info + Hit

        public float TrailOffset = 0;
        public bool TrailAboveProj = false;
        protected Color ProjectileTint = Color.White;
        protected bool ProjectileShadows = false;
        protected bool ProjectileShadowsStartAtSource = true;

        #endregion

        #region Sound Effects

        //Fire 
        protected List<string> SoundEffects_Fire = new List<string>();
        protected List<string> SoundEffects_Explosion = new List<string>();
        protected List<string> SoundEffects_Explosion_Flesh = new List<string>();
        protected float SoundEffects_Fire_Pitch = 1f, SoundEffects_Fire_Volume = 1f, SoundEffects_Explosion_Pitch = 1f, SoundEffects_Explosion_Volume = 1f, SoundEffects_Explosion_Flesh_Pitch = 1f, SoundEffects_Explosion_Flesh_Volume = 1f;
        
        
        //Loop
        protected string SoundEffect_LoopStart = "";
        protected string SoundEffect_Loop = "";
        protected Sound LoopSoundEffect;
        protected string SoundEffect_ProjLoop = "";
        public bool SoundEffect_ProjLoopIncPitch = false;

        //Charge 
        protected string SoundEffect_Charge = "";
        Sound ChargeSoundEffect;

        #endregion

        #region Multiplayer Net IDs

        /// <summary>
        /// Message identifiers for the network events this weapon sends and receives.
        /// </summary>
        private const int NET_RELOAD = 80;
        private const int NET_RELOAD_END = 81;
        protected const int NET_RELOAD_INTERRUPT = 82;
        protected const int NET_PROJ_EXPLODE = 83;
        protected const int NET_PROJ_REPEL = 84;
        protected const int NET_SET_AMMO_RESERVE = 85;

        #endregion

        /// <summary>
        /// The shot gate checked by Fire and StartCharging; the gap methods clear it and the timer
        /// handlers set it again.
        /// </summary>
        public bool CanShoot = true;

        private float ChargeSoundEffectVolumeTarget = 0;

        /// <summary>
        /// Set when a non-automatic weapon starts its fire gap.
        /// </summary>
        public bool Shot = false;

        /// <summary>
        /// AutoReset is false, so each Start gives one Elapsed callback; the gap methods call Start
        /// again for every shot.
        /// </summary>
        public ProjectileWeapon(Game game, TALBETRA.Entities.Entity sourceObject) : base(game,sourceObject)
        {
            FireGapTimer.AutoReset = false;
            FireGapTimer.Elapsed += FireGapEnd;
            BurstGapTimer.AutoReset = false;
            BurstGapTimer.Elapsed += BurstGapEnd;
        }

        #region Firing / shooting

        /// <summary>
        /// Fires this weapon (spawns projectiles as well as muzzle flash and ejects a casing (if eq))
        /// </summary>
        /// <param name="pos">Center position of the weapon</param>
        /// <param name="direction">General direction to fire at</param>
        /// <param name="targetPos">The position to target (position of mouse)</param>
        /// <param name="projInfo">Info for each projectile being fired</param>
        /// <param name="netID">ID for network - please ignore</param>
        /// <returns>Returns an int for the network ID of the first projectile (only when a single projectile is fired)</returns>
        public virtual int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // Return codes: -2 means blocked by a gap or a reload, -3 means the magazine is empty,
            // and any other value is the projectile network ID from SpawnProjectiles.
            if (!CanShoot)
                return -2;
            
            FireSoft = false;
            // The ammo and reload checks run only in single player or for the owning client; other
            // clients replaying a remote shot skip them.
            if (!Game.Multiplayer || SourceObject.BelongsToClient == this.Game.ClientNo)
            {
                //return -3 if ammo is empty (when AmmoMax is 0, infinite ammo is selected - so skip this check)
                if (Ammo == 0 && AmmoMax != 0)
                    return -3;

                // Firing during an interruptible reload cancels the reload but still returns -2,
                // so the shot only happens on a later call.
                if (Reloading)
                {
                    if (ReloadInterruptible)
                        ReloadInterrupt(true);
                    return -2;
                }
            }

            //truncate the charge to two decimal places
            if (ChargeShots && CurrentCharge < 1)
                CurrentCharge = (int)(CurrentCharge * 100) / 100f;

            //projectiles
            netID = SpawnProjectiles(pos, direction, targetPos, projInfo, netID);

            //SFX
            if (SoundEffects_Fire.Count != 0)
                Audio.PlaySound(SoundEffects_Fire.Count == 1 ? SoundEffects_Fire[0] : 
                    SoundEffects_Fire[Utils.RandomInt(0, SoundEffects_Fire.Count - 1)],
                    4, -1, (SourceObject.BelongsToClient == Game.ClientNo ? 1 : Audio.VolumeScaleBasedOnPos(pos.X, Game.Camera)) *
                    SoundEffects_Fire_Volume, SoundEffects_Fire_Pitch);

            // The loop sound restarts if it was never created, its native handle has been
            // released, or it is no longer playing, so holding fire does not stack copies.
            if (SoundEffect_Loop.Length != 0)
            {
                if (!(LoopSoundEffect != null && LoopSoundEffect.CPointer != IntPtr.Zero) ||
                    LoopSoundEffect.Status != SoundStatus.Playing)
                    StartLoopSoundEffect();
            }
            
            //visual effects
            MuzzleFlash(pos, direction);

            //recoil
            if (SourceObject is TALBETRA.Entities.Characters.Rupert)
                (SourceObject as Rupert).AimAngleOffsetTarget = Math.Max((SourceObject as Rupert).AimAngleOffsetTarget - Recoil, -45);
            if (EjectOnFire)
                EjectCasing();

            // The fire gap must start before the burst gap. When the burst is complete,
            // StartBurstGap clears CanShoot, and FireGapEnd will not set it again because
            // BurstCount is no longer below BurstAmount.
            StartFireGap();
            StartBurstGap();

            // Subclasses can clear DefaultAmmoDec to handle ammo themselves.
            if (DefaultAmmoDec)
                if (AmmoMax != 0)
                    DecAmmo(1);

            return netID;
        }

        /// <summary>
        /// WHEN WEAPON FIRED BY CHARACTER - Called when the player lets go of the fire/attack button. Stops the loop and charge sound effects.
        /// </summary>
        public virtual void Release(bool deinit = true)
        {
            // deinit is passed on so a full release can also reset the charge sound state.
            StopLoopSoundEffect();
            StopChargeLoopSoundEffect(deinit);
        }

        /// <summary>
        /// WHEN WEAPON FIRED BY CHARACTER - Begins charging
        /// </summary>
        public virtual void StartCharging()
        {
            // Charging cannot begin while a fire or burst gap is running.
            if (!CanShoot)
                return;
            Charging = true;
            StartChargeLoopSoundEffect();
        }

        /// <summary>
        /// WHEN WEAPON FIRED BY CHARACTER - Stops charging
        /// </summary>
        /// <param name="completely">when true, will completely stop charging and set current charge to 0</param>
        public virtual void StopCharging(bool completely = false)
        {
            // A partial stop keeps CurrentCharge so charging can resume from it; completely resets
            // it to 0.
            Charging = false;
            if (completely)
                CurrentCharge = 0;
            StopChargeLoopSoundEffect(completely);
        }

        #endregion

        #region Gaps & Intervals

        /// <summary>
        /// Passing 0 only records the value. A timer that already exists keeps its old interval,
        /// and StartFireGap and StartBurstGap still restart it.
        /// </summary>
        protected void SetFireGapSoft(uint gap)
        {
            FireGapSoft = gap;
            if (FireGapSoft != 0)
            {
                if (FireGapSoftTimer == null)
                {
                    FireGapSoftTimer = new Timer(FireGapSoft);
                    FireGapSoftTimer.AutoReset = false;
                    FireGapSoftTimer.Elapsed += FireGapSoftEnd;
                }
                else
                    FireGapSoftTimer.Interval = FireGapSoft;
            }
        }

        public void StartFireGap()
        {
            // Gaps of 1 ms or less leave CanShoot untouched, so the weapon can fire again at once.
            if (FireGap <= 1)
                return;
            CanShoot = false;
            FireGapTimer.Start();
            if (!Automatic)
                Shot = true;
            // During bursts the soft timer is not restarted here; StartBurstGap restarts it when
            // the burst ends instead.
            if (FireGapSoftTimer != null && BurstAmount == 0)
            {
                FireGapSoftTimer.Stop();
                FireGapSoftTimer.Start();
            }
        }

        /// <summary>
        /// For example, with BurstAmount 3, after shots one and two BurstCount is 1 and then 2, so
        /// CanShoot comes back and BurstShoot is set. After shot three the count is 3, so CanShoot
        /// stays false until BurstGapEnd.
        /// </summary>
        public void FireGapEnd(Object source, ElapsedEventArgs e)
        {
            if (BurstAmount == 0 || BurstCount < BurstAmount)
            {
                CanShoot = true;
                if (BurstAmount != 0)
                    BurstShoot = true;
            }
        }

        private void FireGapSoftEnd(Object source, ElapsedEventArgs e)
        {
            FireSoft = true;
        }

        /// <summary>
        /// Counts the shot just fired and starts the longer pause once the burst is full.
        /// </summary>
        public void StartBurstGap()
        {
            if (BurstAmount == 0)
                return;
            BurstShoot = false;
            BurstCount++;
            if (BurstCount >= BurstAmount)
            {
                CanShoot = false;
                BurstGapTimer.Start();
                if (FireGapSoftTimer != null)
                {
                    FireGapSoftTimer.Stop();
                    FireGapSoftTimer.Start();
                }
            }
        }
        
        /// <summary>
        /// Ends the burst pause, reopening the gate and starting a new count.
        /// </summary>
        public void BurstGapEnd(Object source, ElapsedEventArgs e)
        {
            CanShoot = true;
            BurstCount = 0;
            BurstShoot = false;
            
        }


        #endregion

        #region Projectile Management

        //Spawning projectiles (when a single projectile is fired - returns its network ID)
        public int SpawnProjectiles(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            // With several projectiles no single network ID can be returned, so -1 is used.
            if (ProjectileAmount > 1)
                netID = -1;

            // The multiplayer path runs when a player character fires or when recorded projInfo is
            // replayed; anything else uses the plain loop below.
            if (Game.Multiplayer && ((SourceObject != null && (SourceObject as TALBETRA.Entities.Characters.Character).IsPlayer()) || projInfo != null))
            {
                if (projInfo == null)
                {
                    // The owning side lets each projectile roll its own values, then records them
                    // for replay.
                    LastProjectilesShotInfo.Clear();
                    for (int i = 0; i < ProjectileAmount; i++)
                    {
                        var p = (SpawnProjectile(pos, direction,
                            ProjectileAmount == 1 ? 0 : ProjectileOffset * (i - (float)Math.Floor(ProjectileAmount / 2f)), targetPos, false,
                            null, -1));
                        LastProjectilesShotInfo.Add(p.StartRotation);
                        LastProjectilesShotInfo.Add(p.TargetPosition.X);
                        LastProjectilesShotInfo.Add(p.TargetPosition.Y);
                        LastProjectilesShotInfo.Add(p.HeavyImpact);
                        LastProjectilesShotInfo.Add(p.RandomNumber);
                        if (ProjectileAmount == 1)
                            netID = p.NetworkID;

                    }
                }
                else
                {
                    // Replay reads five entries per projectile, so projInfo must hold at least
                    // ProjectileAmount*5 items of the recorded types, or the casts and indexes
                    // throw.
                    for (int i = 0; i < ProjectileAmount; i++)
                    {
                        int i2 = i * 5;
                        float pRot = (float)projInfo[i2];
                        Vector2f pTargPos = new Vector2f((float)projInfo[i2 + 1], (float)projInfo[i2 + 2]);
                        // The recorded rotation and target replace the local random spread and
                        // target offset.
                        var p = SpawnProjectile(pos, direction,
                            ProjectileAmount == 1 ? 0 : ProjectileOffset * (i - (float)Math.Floor(ProjectileAmount / 2f)), pTargPos, true,
                            pRot, netID);
                        p.HeavyImpact = (bool)projInfo[i2 + 3];
                        p.RandomNumber = (byte)projInfo[i2 + 4];
                    }
                }
            }
            else
            {
                // The path for single player and for non-player sources: no info is recorded, and
                // the ID comes back only for a single projectile.
                for (int i = 0; i < ProjectileAmount; i++)
                {
                    var p = SpawnProjectile(pos, direction,
                        ProjectileAmount == 1 ? 0 : ProjectileOffset * (i - (float)Math.Floor(ProjectileAmount / 2f)), targetPos, false, null,
                        netID);
                    if (ProjectileAmount == 1)
                        netID = p.NetworkID;
                }
            }

            return netID;
        }

        public virtual Projectile SpawnProjectile(Vector2f pos, float direction, float offset,
            Vector2f? targetPos = null,
            bool passedTargetPos = false, float? passedRot = null, int networkID = -1)
        {
            // Declared dynamic, so the property and method calls below are resolved at runtime.
            dynamic modelD = GetProjectileModel();
            dynamic projD = new Projectile(Game, modelD, this, networkID);
            float rot = 0;
            //Position

            if (passedRot == null)
            {
                // Adds the random spread to the fan offset; the sum also moves the spawn point
                // when SpreadProjectileSpawnPos is set.
                float spread = Utils.RandomInt(-Spread * 10, Spread * 10) / 10f;

                projD.StartRotation = direction + offset + spread;
                projD.Rotation = projD.StartRotation;
                // Moves the spawn point sideways, 90 degrees from the aim, by the angular offset
                // times SpreadProjectileSpawnPos.
                if (SpreadProjectileSpawnPos != 0)
                    pos = Utils.GetPointInDirection(pos, direction + 90, (offset + spread) * SpreadProjectileSpawnPos);

                rot = (float)Utils.ToRadians(projD.StartRotation);
            }
            else
            {
                // Replayed shots take the recorded rotation as is, with no fan offset or spread
                // added.
                projD.Rotation = (float)passedRot;
                projD.StartRotation = projD.Rotation;
                rot = (float)Utils.ToRadians(projD.Rotation);
            }

            projD.StartSpeed = ProjectileSpeed.Random();
            // Degrees are turned into radians for the velocity, so a rotation of 0 at speed 1000
            // gives (1000, 0), and 90 gives about (0, 1000).
            projD.Velocity = new Vector2f((float)Math.Cos(rot) * projD.StartSpeed, (float)Math.Sin(rot) * projD.StartSpeed);
            projD.SetPosition(pos);

            projD.Damage = Damage;
            projD.KnockBack = KnockBack;
            projD.KnockBackAnim = KnockBackAnim;
            projD.HitMax = (uint)HitMax.Random();
            Projectile proj = projD as Projectile;
            if (!(SourceObject is BaseSurvivor)) //chance to make gridbug heavy impact (more than gibz)
            {
                if (HeavyImpactChance == 10) //if 10, heavy impact
                    proj.HeavyImpact = true;
                else if (HeavyImpactChance != 0) //if not 0, generate one for 1-10
                    proj.HeavyImpact = (Utils.RandomInt(1, 10) <= HeavyImpactChance ? true : false);
            }

            //Explosion Stuff
            projD.ExplosionDamage = ExplosionDamage;
            projD.ExplosionKnockback = ExplosionKnockback;

            //Randomness
            projD.RandomNumber = (byte)Utils.RandomInt(0, 99);

            //projectile info
            projD.SetLifeSpan(ProjectileLifeSpan);

            // Target choice in order: a replayed target as is, then a randomly offset target,
            // then, for gravity projectiles in a fan, the target turned by the fan offset around
            // the spawn point, and otherwise the raw target.
            if (targetPos.HasValue)
            {
                if (passedTargetPos)
                    projD.SetTargetPosition(targetPos.Value, pos);
                else if (RandomTargetPosoffset.Max != 0)
                        projD.SetTargetPosition((Vector2f)targetPos + new Vector2f(
                                                                                RandomTargetPosoffset.Random(10) * (Utils.RandomInt(0, 1) == 0 ? 1 : -1),
                                                                                RandomTargetPosoffset.Random(10) * (Utils.RandomInt(0, 1) == 0 ? 1 : -1)), pos);
                else if (offset != 0 && !IgnoreGravity) //account for offsets (circle to point offset)
                        projD.SetTargetPosition(Utils.GetPointInDirection(pos, (float)Utils.GetAngle(pos, (Vector2f)targetPos, true) + offset, Utils.Distance(pos, (Vector2f)targetPos)), pos);
                else
                    projD.SetTargetPosition((Vector2f)targetPos, pos);
            }
            if (ProjectileRotateSpeed != 0)
            {
                // The spin direction is chosen at random, and the starting angle is a random 0 to
                // 359.
                projD.RotateSpeed = ProjectileRotateSpeed * (Utils.RandomInt(0, 1) == 1 ? 1 : -1);
                projD.Rotate(Utils.RandomInt(0, 359));
            }

            // The two trail branches differ only in whether the trail is attached before or after
            // the projectile is added to its layer.
            if (Trail != null && !TrailAboveProj)
                proj.SetTrail((Trail as Trail).Clone());

            proj.Model.SetColor(ProjectileTint);

            if (ProjectileShadows)
                proj.AddShadow(Game.Layer_Other, ProjectileShadowsStartAtSource);

            proj.TimedExplosiveTime = TimedExplosive;
            proj.SoundEffect_Loop = SoundEffect_ProjLoop;

            proj.CanOnlyHitPlayers = CanOnlyHitPlayers;

            proj.FriendlyFire = FriendlyFire;

            // UseObjectLayer chooses between the objects layer and the layer above.
            if (UseObjectLayer)
                Game.Layer_Objects.AddChild(proj, true, true);
            else
                Game.Layer_OtherAbove.AddChild(proj, true, true);

            if (Trail != null && TrailAboveProj)
                proj.SetTrail((Trail as Trail).Clone());

            //Charge
            if (ChargeShots)
            {
                // Scales by the charge, so a charge of 0.5 with damage 40 gives 20; the uint casts
                // drop any fraction.
                proj.SetScale(CurrentCharge);
                proj.Damage = (uint)(proj.Damage * CurrentCharge);
                proj.KnockBack = (uint)(proj.KnockBack * CurrentCharge);
                proj.ExplosionDamage = (uint)(proj.ExplosionDamage * CurrentCharge);
                proj.ExplosionKnockback = (uint)(proj.ExplosionKnockback * CurrentCharge);
            }

            return proj;
        }
        #endregion
    }
}
