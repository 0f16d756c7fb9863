/*
 * A breakable crate entity that can be pushed, hit and destroyed, and that drops pickups chosen by
 * its Type when it dies. Damage plays the destroy animation as a hit reaction, AnimationUpdate
 * returns to the still frame when that animation reaches its last frame, and OnDeath locks the
 * destroyed frame, bumps the Steam "crates" stat and calls DropItem. While alive and moving
 * sideways, Update knocks back pushable characters it overlaps. Type, Ribbon and Health travel in
 * the spawn packet and position in each regular update, and UpdateIcon must run again whenever
 * Type or Ribbon changes so the sprite matches.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Sentry;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Effects.Particles;
using Steamworks;

namespace TALBETRA.Entities.Objects
{
    class Crate : PhysicalEntity
    {
        /// <summary>
        /// Selects both the drop in DropItem and the icon frame in UpdateIcon; 0 means an empty
        /// crate that drops nothing and shows no icon.
        /// </summary>
        public int Type = 0;
        /// <summary>
        /// Passed to the findable hat and facewear lookups, and a value of 6 or more unlocks the
        /// rarer sidearm; stays -1 when the one-argument constructor is used.
        /// </summary>
        private int ZoneID = -1;
        /// <summary>
        /// Ribbon frame shown on the crate sprite; 0 hides the ribbon.
        /// </summary>
        protected int Ribbon = 0;
        /// <summary>
        /// Scales only the MONEY and MATERIALS drop counts.
        /// </summary>
        public float Multiplier = 1.0f;
        /// <summary>
        /// When nonzero, replaces the random food count of a non-Halloween HEALTH crate; the other
        /// drop types ignore it.
        /// </summary>
        public int SetAmount = 0;
        /// <summary>
        /// Wider than Collision_Base (130 against 110), so characters start being pushed slightly
        /// before the crate's base reaches theirs.
        /// </summary>
        RectangleShape PushHitRect;

        /// <summary>
        /// Values 1 to 4 are passed straight to Powerup.SetType, and 1 to 6 double as icon frames
        /// in UpdateIcon. TNT has no case in DropItem, so it drops nothing.
        /// </summary>
        public const int MACHINEGUN = 1;
        public const int SHOTGUN = 2;
        public const int RIFLE = 3;
        public const int FLAMETHROWER = 4;
        public const int HEALTH = 5;
        public const int MONEY = 6;
        public const int WEAPON_TIER1 = 7;
        public const int WEAPON_TIER2 = 8;
        public const int WEAPON_SIDEARM = 9;
        public const int WEAPON_MELEE_TIER1 = 10;
        public const int WEAPON_MELEE_TIER2 = 11;
        public const int WEAPON_MELEE_TIER3 = 12;
        public const int HAT = 13;
        public const int ZOMBIE_REPELLENT = 14;
        public const int MATERIALS = 15;
        public const int TNT = 16;

        private const int ANIM_HIT = 1;
        private const int ANIM_DESTROY = 2;

        /// <summary>
        /// Only Xmas crates of type 7 to 14 (WEAPON_TIER1 up to, not including, MATERIALS) get a
        /// ribbon. UpdateIcon runs after Type and Ribbon are set so the sprite reflects both.
        /// </summary>
        public Crate(Game game, int type = 0, int zoneID = -1) : base(game, Graphics.GetAnimatedSpriteData("object/crate/crate.xml"))
        {
            SpawnType = ObjectSpawnType.Object_Crate;
            this.Type = type;
            if (this.Type >= WEAPON_TIER1 && this.Type < MATERIALS && this.Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas)
                this.Ribbon = Utils.RandomInt(1, 3);
            this.UpdateIcon();
            this.ZoneID = zoneID;
        }

        /// <summary>
        /// Leaves Ribbon at 0 and ZoneID at -1, so the crate starts as an empty, undecorated one
        /// until Type is set, for example by UnpackUpdateSpawn.
        /// </summary>
        public Crate(Game game) : base(game, Graphics.GetAnimatedSpriteData("object/crate/crate.xml"))
        {
            SpawnType = ObjectSpawnType.Object_Crate;
            this.Type = 0;
            this.UpdateIcon();
        }

        public override void Init()
        {
            base.Init();

            // A crate that is still alive shows the first frame of the hit animation as its
            // resting pose.
            if (this.Health != 0)
            {
                this.Model.GotoAndStop(ANIM_HIT);
                this.Model.Anim.GotoAndStop(ANIM_HIT);

            }
            // Each rectangle's origin sits at its bottom centre (for example 55,30 on a 110x30
            // box), so the shapes line up with the entity's foot position.
            this.Collision_Base = new RectangleShape(new Vector2f(110, 30));
            this.Collision_Base.Origin = new Vector2f(55, 30);
            this.Collision_Body = new RectangleShape(new Vector2f(110, 90));
            this.Collision_Body.Origin = new Vector2f(55, 90);
            this.PushHitRect = new RectangleShape(new Vector2f(130, 34)); //Slightly wider detection rect to trigger push
            // An origin of 32 on a 34-high rectangle lets the push box reach 2 pixels below the
            // crate's position.
            this.PushHitRect.Origin = new Vector2f(65, 32);
            this.RemoveOnDeath = false;
            this.RemoveOnDeathAnimationEnd = true;

            this.Friction = 800.0f;

            // Registers the crate for network syncing. PackUpdateSpawn, UnpackUpdateSpawn,
            // PackUpdate and UnpackUpdate below supply its data.
            this.SyncOverNetwork(-1, true, false, false);
        }

        public override void AnimationUpdate(object sender, EventArgs e)
        {
            base.AnimationUpdate(sender, e);

            if (this.IsDead())
            {
                // Once the death animation reaches frame 14, any velocity left over is zeroed so
                // the wreck stops sliding.
                if (Model.Anim.CurrentFrame >= 14 && (Velocity.X != 0 || Velocity.Y != 0))
                {
                    Velocity = new Vector2f(0, 0);
                }
            }
            else
            { 
                //If we're using the destroyed animation, switch back to the static animation
                if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
                {
                    // Damage starts ANIM_DESTROY as a hit reaction even on a live crate. Once it
                    // reaches the final frame, this restores the still hit frame, and UpdateIcon
                    // puts the icon and ribbon back in step.
                    Model.Anim.GotoAndStop(ANIM_HIT);
                    this.UpdateIcon();
                }
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Only horizontal movement triggers pushing; a crate moving purely vertically never
            // knocks anything back.
            if (!IsDead() && Velocity.X != 0)
            {
                bool play_sound = false;
                // The hit sound plays at most once per frame, for the first overlapping character
                // that can move, however many characters are struck.
                for (int i = 0; i < Game.Level.CollisionList.Count; ++i) //Collision check on all extra hitboxes for counting as a single collision
                {
                    var e = Game.Level.CollisionList[i];
                    this.PushHitRect.Position = this.Position;
                    // Rupert and any character that ignores entity collision or cannot be pushed
                    // are skipped.
                    if (e is Character && !(e as Character).IgnoreEntityCollision && (e as Character).CanBePushed && !(e is Rupert))
                    {
                        if (!(e as CollisionEntity).IsCollidingWithBase(this.PushHitRect))
                            continue;

                        if (!play_sound && (e as Character).CanMove)
                        {
                            Audio.PlayRandomSound(Assets.Sounds_Hit_Blunt2, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera));
                            play_sound = true;
                        }

                        (e as Character).KnockBack(new Vector2f(this.Velocity.X * 2, this.Velocity.Y), true, false, true);
                    }
                }
            }
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // While the crate survives and is not burning, the destroy animation plays as a hit
            // reaction, and AnimationUpdate later winds it back. The return value is the remaining
            // Health.
            base.Damage(amount, damageType, sourceObject, hitObject);

            if (!IsDead() && !this.OnFire)
            {
                Model.Anim.GotoAndPlay(ANIM_DESTROY);
                UpdateIcon();
            }

            return Health;
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);

            // Locks the destroyed model frame and disables entity collision so characters pass
            // over the wreck.
            Model.GotoAndStop(ANIM_DESTROY);
            UpdateIcon();
            IgnoreEntityCollision = true;

            if (Game.SteamworksEnabled)
            {
                // The local stat is increased by one per destroyed crate. At 300 or more the
                // achievement is set and stored. At exactly 200 the progress toast is shown.
                if (SteamUserStats.GetStat("crates", out int num))
                {
                    num++;
                    SteamUserStats.SetStat("crates", num);
                }

                if (num >= 300)
                {
                    SteamUserStats.SetAchievement("CRATES");
                    SteamUserStats.StoreStats();
                }
                else if (num == 200)
                    SteamUserStats.IndicateAchievementProgress("CRATES", 200, 300);
            }

            // Runs after the death visuals and stat update; DropItem decides for itself whether
            // this client may spawn anything.
            DropItem();
        }

        private void DropItem()
        {
            // Empty crates drop nothing.
            if (this.Type == 0)
                return;

            // In online play only the client that owns the level spawns drops, so the pickups are
            // not duplicated on every client.
            if (Game.Multiplayer && Game.Level.BelongsToClient != Game.ClientNo)
                return;

            switch (this.Type)
            {
                case HEALTH:
                    if (this.Game.CurrentSpecialEvent == Game.SpecialEvent.Halloween)
                    {
                        // Every drop is placed 2 pixels above the crate, with the parent's
                        // position added when the crate is a child of a Particle. A negative
                        // Difficulty raises the candy roll from RandomInt(4, 8) to RandomInt(6,
                        // 12).
                        Particle.Explosion(this.Position + new Vector2f(0, -2) + (this.Parent is Particle ? this.Parent.Position : new Vector2f(0, 0)), (this.Game.Difficulty < 0 ? Utils.RandomInt(6, 12) : Utils.RandomInt(4, 8)), this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_Candy, Y, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(-400, 400), 500.0f, true, false, 0, true, false, ObjectSpawnType.Invalid, false, Utils.RandomInt(0, 359));
                    }
                    else
                    {
                        // A nonzero SetAmount fixes the food count. Otherwise the count comes from
                        // RandomInt(3, 6) when Difficulty is negative, and from RandomInt(2, 4) in
                        // other cases.
                        Particle.Explosion(this.Position + new Vector2f(0, -2) + (this.Parent is Particle ? this.Parent.Position : new Vector2f(0, 0)), (this.SetAmount == 0 ? (this.Game.Difficulty < 0 ? Utils.RandomInt(3, 6) : Utils.RandomInt(2, 4)) : this.SetAmount), this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_Food, Y, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(-400, 400), 500.0f, false, false, 0);
                    }
                    break;
                case MONEY:
                    // Adds 0.25 for each present player whose FacewearBuff is 9. With two such
                    // players, a roll of 30 and Multiplier 1, Math.Ceiling(30 * 1 * 1.5) gives 45
                    // coins.
                    float buffPwr = 1.0f;
                    for (int i = 0; i < this.Game.Players.Count; i++)
                    {
                        if (this.Game.Players[i] != null)
                        {
                            if (this.Game.Players[i].FacewearBuff == 9)
                                buffPwr += 0.25f;
                        }
                    }
                    Particle.Explosion(this.Position + new Vector2f(0, -2) + (this.Parent is Particle ? this.Parent.Position : new Vector2f(0, 0)), (int)Math.Ceiling(Utils.RandomInt(20, 40) * this.Multiplier * buffPwr), this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_Coin, Y, new MinMax(-100, 100), new MinMax(-1600, -600), new MinMax(-400, 400), 500.0f, false, false, -1);
                    break;
                case MATERIALS:
                    // Rounded up: a roll of 25 with Multiplier 1.5 gives 37.5, which becomes 38.
                    Particle.Explosion(this.Position + new Vector2f(0, -2) + (this.Parent is Particle ? this.Parent.Position : new Vector2f(0, 0)), (int)Math.Ceiling(Utils.RandomInt(25, 50) * this.Multiplier), this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_Materials, Y, new MinMax(-100, 100), new MinMax(-1600, -600), new MinMax(-400, 400), 500.0f, false, false, -1);
                    break;
                case WEAPON_TIER1:
                case WEAPON_TIER2:
                    PrimaryWeaponPickup gun = Spawning.Spawn(ObjectSpawnType.Pickup_PrimaryWeapon, Game);
                    // In local or online multiplayer the gun is picked by raw type number: tier 1
                    // adds a roll to 8 and tier 2 adds one to 11.
                    if (this.Game.LocalMultiplayer || this.Game.Multiplayer)
                    {
                        if (Type == WEAPON_TIER1)
                            gun.SetType(8 + Utils.RandomInt(0, 2), false);
                        else
                            gun.SetType(11 + Utils.RandomInt(0, 2), false);
                    }
                    else
                    {
                        List<int> spawnableGuns;
                        if (Type == WEAPON_TIER1)
                            spawnableGuns = new List<int> { Weapons.ProjectileWeapon.DOUBLE_BARREL_SHOTGUN, Weapons.ProjectileWeapon.LEVER_ACTION_RIFLE, Weapons.ProjectileWeapon.AUTOMATIC_RIFLE };
                        else
                            spawnableGuns = new List<int> { Weapons.ProjectileWeapon.PUMP_SHOTGUN, Weapons.ProjectileWeapon.BOLT_ACTION_RIFLE, Weapons.ProjectileWeapon.MONDRAGON_RIFLE };

                        // In single player the gun spawned last from any crate is removed from the
                        // list so it is not repeated. If it came from the other tier, Remove finds
                        // nothing and all three stay eligible.
                        if (this.Game.AIManager.CrateLastSpawnedGun != -1)
                            spawnableGuns.Remove(this.Game.AIManager.CrateLastSpawnedGun);

                        gun.SetType(spawnableGuns[Utils.RandomInt(0, spawnableGuns.Count - 1)], false);
                        // Stored on the shared AIManager so the next crate sees this choice.
                        this.Game.AIManager.CrateLastSpawnedGun = gun.Type;
                    }
                    gun.Position = this.Position + new Vector2f(0, -2) + (this.Parent is Particle ? this.Parent.Position : new Vector2f(0, 0));
                    this.Game.Layer_Objects.AddChild(gun);
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Pickup_PrimaryWeapon, gun);
                    break;

                case MACHINEGUN:
                case SHOTGUN:
                case RIFLE:
                case FLAMETHROWER:
                    Powerup p = Spawning.Spawn(ObjectSpawnType.Pickup_Powerup, Game);
                    p.SetType(Type);
                    p.Position = this.Position + new Vector2f(0, -2) + (this.Parent is Particle ? this.Parent.Position : new Vector2f(0, 0));
                    this.Game.Layer_Objects.AddChild(p);
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Pickup_Powerup, p);
                    break;

                case WEAPON_SIDEARM:
                    SidearmPickup si = Spawning.Spawn(ObjectSpawnType.Pickup_Sidearm, Game);
                    var layer = 0;

                    // In zones of 6 or more, a roll of 1 on RandomInt(1, 6) yields type 5.
                    // Otherwise the type comes from RandomInt(2, 4).
                    if (ZoneID >= 6 && Utils.RandomInt(1, 6) == 1)
                        layer = 5;
                    else
                        layer = Utils.RandomInt(2, 4);

                    si.SetType(layer, false);
                    si.Position = Position + new Vector2f(0, -2) + (Parent is Particle ? Parent.Position : new Vector2f(0, 0));
                    Game.Layer_Objects.AddChild(si);
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Pickup_Sidearm, si);
                    break;

                case WEAPON_MELEE_TIER1:
                case WEAPON_MELEE_TIER2:
                case WEAPON_MELEE_TIER3:
                    MeleeWeaponPickup mw = Spawning.Spawn(ObjectSpawnType.Pickup_MeleeWeapon, Game);
                    // On a heads, a local player holding melee ID 1 gets 2, and anyone else gets
                    // RandomInt(1, 2). On a tails the result is RandomInt(5, 6).
                    if (Type == WEAPON_MELEE_TIER1)
                        mw.SetType(Utils.RandomInt(0, 1) == 1 ? ((this.Game.Player != null && this.Game.Player.Weapon_MeleeID == 1) ? 2 : Utils.RandomInt(1, 2)) : Utils.RandomInt(5, 6), false);
                    else if (Type == WEAPON_MELEE_TIER2)
                        mw.SetType((Game.AIManager.CrateLastSpawnedMelee == 3 || (Game.AIManager.CrateLastSpawnedMelee != 7 && Utils.RandomInt(0, 1) != 1)) ? 7 : 3, false);
                    else if (Type == WEAPON_MELEE_TIER3)
                        mw.SetType((Game.AIManager.CrateLastSpawnedMelee == 4 || (Game.AIManager.CrateLastSpawnedMelee != 8 && Utils.RandomInt(0, 1) != 1)) ? 8 : 4, false);

                    // Stored for every melee tier, so a tier 1 drop also resets the alternation
                    // that tiers 2 and 3 rely on.
                    Game.AIManager.CrateLastSpawnedMelee = mw.Type;

                    mw.Position = Position + new Vector2f(0, -2) + (Parent is Particle ? Parent.Position : new Vector2f(0, 0));
                    Game.Layer_Objects.AddChild(mw);
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Pickup_MeleeWeapon, mw);
                    break;

                case HAT:
                    // This overwrites the crate's ZoneID with 7 before the lookups below read it.
                    if (Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && Game.CurrentLevel == Game.LEVEL.CHURCH)
                        ZoneID = 7;

                    //There is a 50:50 chance to be either one outfit or one accessory.

                    bool isHatFirst = Utils.RandomInt(0, 1) == 0;

                    // Holds the first item's ID so the second drop can avoid duplicating it.
                    int dropHat = -1;
                    if (isHatFirst)
                    {
                        dropHat = AIManager.GetFindableFacewear(false, ZoneID);
                        Particle.SpawnParticle(Position + new Vector2f(0, -2) + (Parent is Particle ? Parent.Position : new Vector2f(0, 0)), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Facewear, Y, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(-400, 400), 500F, false, false, dropHat);
                    }
                    else
                    {
                        dropHat = AIManager.GetFindableHat(false, ZoneID);
                        Particle.SpawnParticle(Position + new Vector2f(0, -2) + (Parent is Particle ? Parent.Position : new Vector2f(0, 0)), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Hat, Y, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(-400, 400), 500F, false, false, dropHat);
                    }

                    //Opulence is in player's possession.
                    bool isOpulenceActive = false;

                    for (var i = 0; i < Game.Players.Count; ++i)
                    {
                        if (Game.Players[i] == null)
                            continue;

                        if (Game.Players[i].HatBuff == 26)
                        {
                            isOpulenceActive = true; //Player has Opulence.
                            break;
                        }
                    }

                    // Without Opulence there is only one drop. With it, a second drop is skipped
                    // only when RandomInt(0, 9) returns 0.
                    if (!isOpulenceActive || Utils.RandomInt(0, 9) == 0)
                        break;

                    int secondDrop = -1;

                    // The second drop picks its category by its own coin flip. The retry loop only
                    // matters when both drops land in the same category and the first ID is not
                    // -1.
                    if (Utils.RandomInt(0, 1) == 0)
                    {
                        do
                        {
                            secondDrop = AIManager.GetFindableFacewear(false, ZoneID); //Ensure the items are not the same if one Outfit one Accessory.
                        } while (isHatFirst && secondDrop == dropHat && dropHat != -1);
                        
                        Particle.SpawnParticle(Position + new Vector2f(0, -2) + (Parent is Particle ? Parent.Position : new Vector2f(0, 0)), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Facewear, Y, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(-400, 400), 500F, false, false, secondDrop);
                    }
                    else
                    {
                        do
                        {
                            secondDrop = AIManager.GetFindableHat(false, ZoneID); //Ensure the items are not the same if one Outfit one Accessory.
                        } while (!isHatFirst && secondDrop == dropHat && dropHat != -1);
                        Particle.SpawnParticle(Position + new Vector2f(0, -2) + (Parent is Particle ? Parent.Position : new Vector2f(0, 0)), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Hat, Y, new MinMax(-100, 100), new MinMax(-1200, -400), new MinMax(-400, 400), 500F, false, false, secondDrop);
                    }
                    break;
                case ZOMBIE_REPELLENT:
                    // Uses a smaller upward launch range (-900 to -400) than the other explosions.
                    Particle.Explosion(this.Position + new Vector2f(0, -2) + (this.Parent is Particle ? this.Parent.Position : new Vector2f(0, 0)), Utils.RandomInt(1, 2), this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_ZombieRepellent, Y, new MinMax(-100, 100), new MinMax(-900, -400), new MinMax(-400, 400), 500.0f, false, false, 0);
                    break;
            }
        }
        protected void UpdateIcon()
        {
            AnimatedSprite icon = this.Model.Anim.GetNode("icon");
            if (icon != null)
            {
                // Type 0 and types from WEAPON_TIER1 upward, apart from MATERIALS, hide the icon.
                // The Visible check means repeated calls leave the override flags as they are.
                if (this.Type == 0 || (this.Type >= WEAPON_TIER1 && this.Type != MATERIALS))
                {
                    if (icon.Visible)
                    {
                        icon.VisibleOverride = true;
                        icon.Visible = false;
                    }
                }
                else
                {
                    if (!icon.Visible)
                    {
                        icon.VisibleOverride = false;
                        icon.Visible = true;
                    }

                    // Types 1 to 6 use their own value as the icon frame; MATERIALS reuses frame
                    // 7.
                    icon.GotoAndStop(this.Type == MATERIALS ? 7 : this.Type);
                }
            }

            AnimatedSprite crate = this.Model.Anim.GetNode("crate");
            if (crate != null)
            {
                if (this.Ribbon != 0)
                {
                    // The ribbon node may be absent from the sprite, so each access is
                    // null-checked before it is shown, set or hidden.
                    if (crate?.GetNode("ribbon") != null)
                        crate.GetNode("ribbon").Show();
                    if (crate?.GetNode("ribbon") != null)
                        crate.GetNode("ribbon").GotoAndStop(this.Ribbon);
                }
                else
                {
                    if (crate?.GetNode("ribbon") != null)
                        crate.GetNode("ribbon").Hide();
                }

                // Both the crate and its icon are set to take animation tinting again.
                crate.IgnoreAnimationTinting = false;
                AnimatedSprite iconSprite = this.Model.Anim.GetNode("icon");
                if (iconSprite != null)
                    iconSprite.IgnoreAnimationTinting = false;
            }
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // The fields are written in a fixed order (Type byte, Ribbon byte, Health as int), and
            // UnpackUpdateSpawn must read them in that same order. A single byte holds each of
            // them, since Type goes no higher than 16.
            buffer.Write((byte)this.Type);
            buffer.Write((byte)this.Ribbon);
            buffer.Write((int)this.Health);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // UpdateIcon has to run after both bytes are read so the icon and ribbon match the
            // sender.
            this.Type = buffer.ReadByte();
            this.Ribbon = buffer.ReadByte();
            this.UpdateIcon();

            this.Health = (uint)buffer.ReadInt32();
            // A crate that arrives already dead takes the destroyed state and jumps to one frame
            // before the end of its animation.
            if (this.Health == 0)
            {
                Model.GotoAndStop(ANIM_DESTROY);
                IgnoreEntityCollision = true;
                Model.Anim.GotoAndPlay(Model.Anim.TotalFrames - 1);
            }
        }

        public override void PackUpdate(NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            // The position is sent as 16-bit integers, so fractions are dropped and values must
            // fit in the short range.
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
        }

        public override bool UnpackUpdate(NetBuffer buffer)
        {
            // When the base unpack fails, the position is not read and false is passed back to the
            // caller.
            if (!base.UnpackUpdate(buffer))
                return false;

            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
            return true;
        }
    }
}
