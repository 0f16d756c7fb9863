/*
 * Implements two world objects. One is a dynamite crate that refills a character's dynamite and
 * shows a one-time tutorial. The other is a treasure chest that, once destroyed, releases coins
 * and materials a few at a time and may also drop an unlockable item. Init gives the chest one
 * health point, so one hit triggers OnDeath. OnDeath sets the reward counters and raises Emptying,
 * and Update then drains those counters on a 0.02s timer while lowering the gold sprite. When the
 * chest is carried inside a Particle it starts shrunken, ignores damage and skips the emptying
 * logic.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;

namespace TALBETRA.Entities.Objects
{
    /// <summary>
    /// Pickup-style interactable with no sprite data of its own; all its behaviour happens in
    /// Activate.
    /// </summary>
    internal class TNTCrateInteractable : Interactable
    {
        public TNTCrateInteractable(Game game)
            : base(game, null)
        {
            // Other entities can pass through the crate instead of being blocked by it.
            this.IgnoreEntityCollision = true;
        }

        public override void Activate(object obj = null)
        {
            base.Activate(obj);

            // Only a Rupert that can move and whose dynamite is below its maximum gets a refill.
            // It receives 2 sticks, and the second argument is true only while its current weapon
            // index equals 3.
            if (obj is Rupert && (obj as Rupert).CanMove && (obj as Rupert).Weapon_Dynamite.Ammo < (obj as Rupert).Weapon_Dynamite.AmmoMax)
            {
                (obj as Rupert).Weapon_Dynamite.IncAmmo(2, (obj as Rupert).CurrentWeapon == 3);
                (obj as Rupert).PlayCharacterAnimation(29, true);

                // Show tutorial
                if (!this.Game.Player.Progress.Tutorial_Dynamite)
                {
                    // The tutorial is created at one position and then moved to the horizontal
                    // centre, 100 pixels above the bottom; for example, a 1920-wide game puts it
                    // at x 960.
                    ControlTutorial controlTutorial = this.Game.ControlTutorials.AddTutorial(this.Game.Config.PlayerControls[0].Control_Select_Throwable, Language.UI_TUT_DYNAMITE, new Vector2f(100, this.Game.Size.Y - 100));
                    controlTutorial.Position = new Vector2f(this.Game.Size.X / 2f, this.Game.Size.Y - 100);

                    // Called right after the new tutorial is added, so the removal countdown
                    // applies to the message just shown.
                    this.Game.ControlTutorials.RemoveTutorialMessagesIn(12);
                    

                    // In local multiplayer the flag is set in every player's save, so no one sees
                    // the tutorial again. Otherwise only the main player's save is marked.
                    if (this.Game.LocalMultiplayer)
                    {
                        for (byte i = 0; i < this.Game.Players.Count; i++)
                            this.Game.Players[i].SaveData.Progress.Tutorial_Dynamite = true;
                    }
                    else
                        this.Game.Player.SaveData.Progress.Tutorial_Dynamite = true;
                }
            }
        }
    }

    /// <summary>
    /// Breakable chest whose death starts a timed release of coin and material pickups, plus a
    /// level- or mode-specific bonus drop.
    /// </summary>
    internal class TreasureChest : PhysicalEntity
    {
        /// <summary>
        /// The shadow is created in OnAdded and removed in OnRemoved; UpdateShadow does nothing
        /// while this is null.
        /// </summary>
        private Shadow Shadow = null;
        /// <summary>
        /// GroundY and ActualX are recomputed every frame in UpdateShadow and only used there.
        /// </summary>
        private float GroundY = 0;
        private float ActualX = 0;

        // Rewards
        public int Money = 750;
        public int Materials = 0;

        // Give primary ?
        public int DropPrimaryWeapon = -1;

        // Anim
        private int MoneyStart = 750;
        /// <summary>
        /// MoneyStart is the denominator of the gold-height ratio, so it must be reset whenever
        /// Money is reset (see SetMoney and OnDeath). MaterialsStart is only assigned.
        /// </summary>
        private int MaterialsStart = 0;
        /// <summary>
        /// Set by OnDeath and by network unpacking; cleared once Money and Materials both reach
        /// zero.
        /// </summary>
        private bool Emptying = false;
        /// <summary>
        /// Gold sprite Y offset: 0 when the chest is full, 19 when it is empty. Gold.Y is eased
        /// toward this value each frame.
        /// </summary>
        private float GoldTargetY = 0;
        /// <summary>
        /// Accumulates frame time; each whole 0.02s spent in the spit loop releases one coin and
        /// one material.
        /// </summary>
        private float SpitTimer = 0;
        private AnimatedSprite Gold;
        private AnimatedSprite Top;

        /// <summary>
        /// The gold and lid nodes are looked up once here and reused by Update and OnDeath.
        /// </summary>
        public TreasureChest(Game Game) : base(Game,Graphics.GetAnimatedSpriteData("object/treasureChest/main.xml"))
        {
            SpawnType = ObjectSpawnType.Object_TreasureChest;

            // Gold offset
            Gold = Model.GetNode("gold");
            Top = Model.GetNode("top");
        }

        public override void Init()
        {
            base.Init();

            // The base box is 130x20, centred horizontally, with 15 of its 20 pixels above the
            // entity's position. The body box is 130x80 with 75 pixels above it.
            Collision_Base = new RectangleShape(new Vector2f(130, 20));
            Collision_Base.Origin = new Vector2f(65, 15);

            Collision_Body = new RectangleShape(new Vector2f(130, 80));
            Collision_Body.Origin = new Vector2f(65, 75);

            // One health point means any damage that reaches base.Damage kills the chest.
            // RemoveOnDeath is false so the chest stays in the scene to play its emptying
            // animation.
            HealthMax = 1;
            Health = HealthMax;
            RemoveOnDeath = false;

            // --------------------------------------------------------------------------
            // Properties
            // --------------------------------------------------------------------------
            Moveable = false;
            Friction = 800.0f;

            // --------------------------------------------------------------------------
            // Sync Options
            // --------------------------------------------------------------------------
            SyncOverNetwork();
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // The shadow goes on Layer_Other rather than on the chest itself, so OnRemoved must
            // detach it explicitly.
            AddShadow(this.Game.Layer_Other);

            // A chest spawned inside a particle starts at 5% scale; Update then grows it back
            // toward 1.
            if (Parent is Particle)
                SetScale(0.05f);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            RemoveShadow();
        }

        /// <summary>
        /// Passed to Particle.Explosion as a callback, so every coin the chest spits out is flagged
        /// for automatic collection.
        /// </summary>
        private static void CoinForceAutoCollect(Particle particle)
        {
            if (particle.Model is Pickups.Coin)
                ((Pickups.Coin)particle.Model).ForceAutoCollect();
        }

        /// <summary>
        /// Same as CoinForceAutoCollect, but for material pickups.
        /// </summary>
        private static void MatForceAutoCollect(Particle particle)
        {
            if (particle.Model is Pickups.Materials)
                ((Pickups.Materials)particle.Model).ForceAutoCollect();
        }

        public override void Update(float dt)
        {
            // Deathcam and death fadeout
            if (CorpseDisapearStarted)
            {
                // Once the corpse fade has started, the chest stops colliding and only the base
                // update runs. Shadow, scale and spitting are all skipped.
                IgnoreEntityCollision = true;
                base.Update(dt);
                return;
            }

            // Update shadow
            UpdateShadow();

            // Restore scale
            if (ScaleX != 1)
                SetScale(Utils.LinearInterpolate(ScaleX, 1, 10 * dt, true, 0.05f, true));

            // Ignore animation logic in particle
            if (Parent is Particle)
                return;

            // Treasure spitting effect
            if (Emptying == true)
            {
                // Spit out a coin or material every 0.02s
                while (SpitTimer >= 0.02f)
                {
                    // Each 0.02s step spends one coin and one material while any remain. Pickups
                    // are spawned only on the server, but clients decrement the counters too, so
                    // the gold height stays in step.
                    if (Money > 0)
                    {
                        Money--;

                        if (this.Game.IsServer)
                            Particle.Explosion(new Vector2f(X, Y - 60), 1f, this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_Coin, Y, new MinMax(-20, 120), new MinMax(-1600, -600), new MinMax(-400, 400), 500, false, false, -1, true, false, ObjectSpawnType.Invalid, false, 0, -1, -1, 100, 255, 1, true, false, null, CoinForceAutoCollect);
                    }

                    if (Materials > 0)
                    {
                        Materials--;

                        // Make sure when loading a particle explosion that the object is auto collected.
                        if (this.Game.IsServer)
                            Particle.Explosion(new Vector2f(X, Y - 60), 1f, this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_Materials, Y, new MinMax(-20, 120), new MinMax(-1600, -600), new MinMax(-400, 400), 500, false, false, -1, true, false, ObjectSpawnType.Invalid, false, 0, -1, -1, 100, 255, 1, true, false, null, MatForceAutoCollect);
                    }

                    // SpitTimer is only increased after this loop, so no pickups come out on the
                    // first frame of emptying. With dt 0.05, the next frame runs two steps and
                    // carries 0.01 forward. At 50 coins per second, 750 coins take 15 seconds.
                    SpitTimer -= 0.02f;
                }

                // End spitting effect
                if (Money == 0 && Materials == 0)
                {
                    // The chest stops emptying here. In other modes the chest and the empty gold
                    // sprite stay in place.
                    Emptying = false;

                    // In base defence we want to disapear the gold as well
                    if (this.Game.Level.Mode == TALBETRA.Levels.GameMode.BaseDefence)
                    {
                        Gold.Visible = false;
                        StartCorpseDisapearDelay(true);
                    }
                }

                // Update gold height
                GoldTargetY = 19f - 19f * ((float)Money / (float)MoneyStart);

                // Increase particle spit tiemr
                SpitTimer += dt;
            }

            // Update gold height (smooth animation)
            if (Gold.Y != GoldTargetY)
                Gold.Y = Utils.LinearInterpolate(Gold.Y, GoldTargetY, 10 * dt, true, 1f, true);

            // Update physical entity
            base.Update(dt);
        }

        /// <summary>
        /// A chest inside a particle cannot be damaged; it returns its current health unchanged.
        /// </summary>
        public override uint Damage(uint amount, uint damageType = 0u, object sourceObject = null, object hitObject = null)
        {
            if (Parent is Particle)
                return Health;
            else
                return base.Damage(amount, damageType, sourceObject, hitObject);
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0u)
        {
            // The base handler runs first, so the chest's death state is in place before the
            // rewards below are set.
            base.OnDeath(sourceObject, damageType);

            // Hide model
            Model.GetNode("top").Hide();

            // Particle containing lid
            Particle.SpawnParticle(Top.GlobalPosition() - this.Game.Camera.Position, this.Game.Layer_Objects, this.Game, Graphics.GetAnimatedSpriteData("object/treasureChest/top.xml"), Y - 2, new MinMax(0), new MinMax(-1600, -800), new MinMax(0), 500, false, true, -1, false, false, ObjectSpawnType.Invalid, false, 0, -1, -1, 100, 255, 1, true, false, null, null, false, new Vector2f(), 0);

            // Spawn particle which contains coins and materials, also a special drop PRIMARY or SIDEARM!
            if (this.Game.CurrentLevel == Game.LEVEL.FOREST_GRAVE)
            {
                // Forest grave overrides the reward to 450 coins plus 25% for each step of
                // difficulty. For example, difficulty 1 gives 450 + 450 * 0.5 = 675.
                Money = 450;

                if (this.Game.DifficutlyLowestThisLevel >= 0)
                    Money += (int)(Money * (0.25f * (this.Game.DifficutlyLowestThisLevel + 1)));

                MoneyStart = Money;

                // Emptying is raised here because the empty-pool return below exits before the
                // assignment at the end of the method.
                Emptying = true;

                // The skeleton weapon roll uses only the main player's save and happens at most
                // once per save, guarded by GotWeaponSkeleton.
                if (this.Game.Player?.SaveData != null && !this.Game.Player.Progress.GotWeaponSkeleton)
                {
                    System.Collections.Generic.List<int> weaponPool = new System.Collections.Generic.List<int>();

                    // Primary unlock slots 6, 7 and 8 correspond to weapon ids 14, 15 and 16. The
                    // unlock below writes back at weapon - 8.
                    if (!this.Game.Player.SaveData.WeaponUnlocks_Primary[6])
                        weaponPool.Add(14);

                    if (!this.Game.Player.SaveData.WeaponUnlocks_Primary[7])
                        weaponPool.Add(15);

                    if (!this.Game.Player.SaveData.WeaponUnlocks_Primary[8])
                        weaponPool.Add(16);

                    if (weaponPool.Count == 0)
                        return;

                    int weapon = weaponPool[Utils.RandomInt(0, weaponPool.Count - 1)];

                    // Spawn weapon
                    Entities.Objects.Pickups.PrimaryWeaponPickup primaryWeaponPickup = new Pickups.PrimaryWeaponPickup(this.Game, weapon);

                    // The pickup is spawned and the weapon is unlocked in the save at the same
                    // moment, without waiting for the pickup to be collected.
                    Particle.SpawnParticle(Position, this.Game.Layer_Objects, this.Game, primaryWeaponPickup, Y, new MinMax(0), new MinMax(-1000, -800), new MinMax(-500, -200), 500, false, false, -1, false, false, ObjectSpawnType.Invalid, true, 0, -1, -1, 100, 255, 1, true, false, null, null, false, new Vector2f(), 0);

                    // Unlock weapon for current save data
                    this.Game.Player.SaveData.WeaponUnlocks_Primary[weapon - 8] = true;
                    this.Game.Player.Progress.GotWeaponSkeleton = true;
                }
            }
            else if (this.Game.Level.Mode == TALBETRA.Levels.GameMode.BaseDefence)
            {
                // Base defence guarantees at least 800 coins and a fixed 400 materials. Both start
                // values are reset so the gold height starts from full.
                if (Money < 800)
                    Money = 800; // Always atleast 800 coins

                Materials = 400;

                MoneyStart = Money;
                MaterialsStart = Materials;

                // Try and drop a random locked item
                if (this.Game.IsServer)
                {
                    // Players are tried in order, and the loop stops at the first one for whom
                    // SpawnRandomLockedItem drops something, so each chest yields at most one
                    // item. Empty player slots or slots without save data are skipped.
                    if (DropPrimaryWeapon == -1)
                    {
                        int i;
                        for (i = 0; i < this.Game.Players.Count; i++)
                        {
                            if (this.Game.Players[i] == null || this.Game.Players[i].SaveData == null) continue;
                            if (SpawnRandomLockedItem(i))
                                break;
                        }
                    }
                    else
                    {
                        // A preset DropPrimaryWeapon bypasses the random pool and spawns that
                        // weapon id directly.
                        Particle.SpawnParticle(Position, this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_PrimaryWeapon, Y, new MinMax(0), new MinMax(-1000, -800), new MinMax(-500, -200), 500, false, false, DropPrimaryWeapon, true, false, ObjectSpawnType.Invalid, true, 0, -1, -1, 100, 255, 1, true, false, null, null, false, new Vector2f(), 0);
                    }
                }
            }
            else if (this.Game.Level.Mode == TALBETRA.Levels.GameMode.Treasure)
            {
                // Steamworks achievement
                if (Game.SteamworksEnabled)
                {
                    int currentProgress;
                    // The treasure counter is incremented only when the current stat can be read.
                    // The achievement is set and stats are stored either way.
                    if (Steamworks.SteamUserStats.GetStat("treasure_found", out currentProgress))
                        Steamworks.SteamUserStats.SetStat("treasure_found", ++currentProgress);
                    Steamworks.SteamUserStats.SetAchievement("UNLOCK_TALLERTOPHAT");
                    Steamworks.SteamUserStats.StoreStats();
                }

                // Drop tophat
                if (this.Game.IsServer)
                {
                    // Hat id 8 is spawned here. It matches unlock slot 7 below, following the same
                    // +1 offset used by SpawnRandomLockedItem.
                    Particle.SpawnParticle(new Vector2f(X, Y + 1), this.Game.Layer_Objects, this.Game, ObjectSpawnType.Pickup_Hat, Y, new MinMax(0, 120), new MinMax(-1200, -400), new MinMax(-400, 400), 500, false, false, 8, true, false, ObjectSpawnType.Invalid, false, 0, -1, -1, 100, 255, 1, true, false, null, null, false, new Vector2f(), 0);
                }

                // Unlock tophat for for all players who can actually equip it
                for(int i = 0; i < this.Game.Players.Count; i++)
                {
                    // Only slots holding a player-controlled character with save data receive the
                    // unlock.
                    if (this.Game.Players[i] != null && this.Game.Players[i].Character != null && this.Game.Players[i].Character.IsPlayer() && this.Game.Players[i].SaveData != null)
                        this.Game.Players[i].SaveData.HatUnlocks[7] = true;
                }
            }

            // Start emptying chest
            Emptying = true;
        }

        /// <summary>
        /// Collects every still-locked item for one player, picks a category with weights, then
        /// picks an item from it. Returns false when nothing is locked, which lets the caller move
        /// on to the next player.
        /// </summary>
        private bool SpawnRandomLockedItem(int playerNo)
        {
            // Gather valid items in a pool
            System.Collections.Generic.List<int> hatPool = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> facewearPool = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> primaryPool = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> sidearmPool = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> meleePool = new System.Collections.Generic.List<int>();

            // Hats
            for (int i = 0; i < UI.HubShop.Hats.Count; i++)
            {
                // Pool entries are 0-based unlock indices, while SpecialHats is checked with i +
                // 1. Spawned hat ids are therefore 1-based, and special hats never drop.
                if (!this.Game.Players[playerNo].SaveData.HatUnlocks[i] && !UI.HubShop.SpecialHats.Contains(i + 1))
                    hatPool.Add(i);
            }

            // Facewear
            for (int i = 0; i < UI.HubShop.Facewear.Count; i++)
            {
                if (!this.Game.Players[playerNo].SaveData.FacewearUnlocks[i] && !UI.HubShop.SpecialFacewear.Contains(i + 1))
                    facewearPool.Add(i);
            }

            // Weapons
            for (int i = 0; i < this.Game.Players[playerNo].SaveData.WeaponUnlocks_Primary.Count; i++)
            {
                // Primary index 9 never drops. Spawned primary ids are the index plus 8.
                if (!this.Game.Players[playerNo].SaveData.WeaponUnlocks_Primary[i] && i != 9)
                    primaryPool.Add(i);
            }

            // Sidearm index 0 is skipped by starting the loop at 1.
            for (int i = 1; i < this.Game.Players[playerNo].SaveData.WeaponUnlocks_Sidearm.Count; i++)
            {
                if (!this.Game.Players[playerNo].SaveData.WeaponUnlocks_Sidearm[i])
                    sidearmPool.Add(i);
            }

            // Melee indices 1 to 7 are checked, regardless of the list's length, and index 6 is
            // excluded.
            for (int i = 1; i < 8; i++)
            {
                if (!this.Game.Players[playerNo].SaveData.WeaponUnlocks_Melee[i] && i != 6)
                    meleePool.Add(i);
            }

            // Create a pool of pools, higher chance to drop hats
            System.Collections.Generic.List<int> allPools = new System.Collections.Generic.List<int>();

            // With all five pools non-empty there are 16 entries: hats 6, facewear 6, melee 2,
            // primary 1 and sidearm 1. A hat is picked with probability 6/16.
            if (hatPool.Count > 0)
            {
                for (int i = 0; i < 6; i++)
                    allPools.Add(0);
            }

            if (facewearPool.Count > 0)
            {
                for (int i = 0; i < 6; i++)
                    allPools.Add(1);
            }

            if (primaryPool.Count > 0)
                allPools.Add(2);

            if (sidearmPool.Count > 0)
                allPools.Add(3);

            if (meleePool.Count > 0)
            {
                allPools.Add(4);
                allPools.Add(4); // 2x chance double
            }

            // All stuff unlocked, no need to drop
            if (allPools.Count == 0)
                return false;

            // Defaults
            ObjectSpawnType objectSpawnType = ObjectSpawnType.Pickup_Hat;
            // itemIndex stays -1 only if the chosen entry matched no case. The check below then
            // aborts without spawning anything.
            int itemIndex = -1;

            // Actually pick a random item and spawn the particle
            switch (allPools[Utils.RandomInt(0, allPools.Count - 1)])
            {
                case 0: // hat
                    objectSpawnType = ObjectSpawnType.Pickup_Hat;
                    // The +1 turns the 0-based unlock index back into the 1-based item id that the
                    // pickup expects.
                    itemIndex = 1 + hatPool[Utils.RandomInt(0, hatPool.Count - 1)];
                    break;

                case 1: // facewear
                    objectSpawnType = ObjectSpawnType.Pickup_Facewear;
                    itemIndex = 1 + facewearPool[Utils.RandomInt(0, facewearPool.Count - 1)];
                    break;

                case 2: // primary weapon
                    objectSpawnType = ObjectSpawnType.Pickup_PrimaryWeapon;
                    // Primary ids are offset by 8, matching the weapon - 8 mapping used in
                    // OnDeath.
                    itemIndex = 8 + primaryPool[Utils.RandomInt(0, primaryPool.Count - 1)];
                    break;

                case 3: // sidearm weapon
                    objectSpawnType = ObjectSpawnType.Pickup_Sidearm;
                    itemIndex = 1 + sidearmPool[Utils.RandomInt(0, sidearmPool.Count - 1)];
                    break;

                case 4: // melee weapon
                    objectSpawnType = ObjectSpawnType.Pickup_MeleeWeapon;
                    itemIndex = 1 + meleePool[Utils.RandomInt(0, meleePool.Count - 1)];
                    break;
            }

            if (itemIndex == -1)
                return false;

            Particle.SpawnParticle(Position, this.Game.Layer_Objects, this.Game, objectSpawnType, Y, new MinMax(0), new MinMax(-1000, -800), new MinMax(-500, -200), 500, false, false, itemIndex, true, false, ObjectSpawnType.Invalid, true, 0, -1, -1, 100, 255, 1, true, false, null, null, false, new Vector2f(), 0);
            return true;
        }

        /// <summary>
        /// Both values are set together so the gold sprite is drawn full for the new amount.
        /// </summary>
        public void SetMoney(int amount)
        {
            Money = amount;
            MoneyStart = amount;
        }

        /// <summary>
        /// Update shadow if set
        /// </summary>
        private void UpdateShadow()
        {
            // The shadow is skipped entirely until AddShadow has run.
            if (Shadow == null)
                return;

            float shadowVariation = 0;
            if (Parent is Particle)
            {
                // While carried, the shadow stays on the particle's ground line and grows with
                // height. For example, 200 pixels up adds 10 to both sizes, giving 165x40.
                GroundY = (Parent as Particle).GroundY;
                shadowVariation = Math.Abs(GroundY - Parent.Y) * 0.05f;
                ActualX = Parent.X;
            }
            else
            {
                ActualX = X;
                GroundY = Y;
            }

            Vector2f size = new Vector2f(155, 30);
            Shadow.Update(new Vector2f(ActualX, GroundY), size.X + shadowVariation, size.Y + shadowVariation);
        }

        /// <summary>
        /// Attach a shadow to this object
        /// </summary>
        /// <param name="layer">Layer to draw shadow</param>
        public void AddShadow(DisplayObject layer)
        {
            Shadow = new Shadow();
            Shadow.Alpha = 51;
            // The shadow is added to the given layer, not to the chest, so its lifetime is managed
            // by AddShadow and RemoveShadow.
            layer.AddChild(Shadow, true, true);
        }

        /// <summary>
        /// Removes the attached shadow
        /// </summary>
        public void RemoveShadow()
        {
            if (Shadow == null)
                return;

            // The shadow is detached only if it is still attached. Nulling the field afterwards
            // makes UpdateShadow a no-op.
            if (Shadow.Parent != null)
                Shadow.Parent.RemoveChild(Shadow, false, true);

            Shadow = null;
        }

        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // The write order must match UnpackUpdateSpawn exactly. Money and MoneyStart travel as
            // signed 16-bit values.
            buffer.Write((ushort)Health);
            buffer.Write(Emptying);
            buffer.Write((short)Money);
            buffer.Write((short)MoneyStart);
        }

        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            Health = buffer.ReadUInt16();
            Emptying = buffer.ReadBoolean();
            Money = buffer.ReadInt16();
            MoneyStart = buffer.ReadInt16();
            // The gold target is recomputed from the received values, so a joining client sees the
            // gold at the right level.
            GoldTargetY = 19f - 19f * (Money / (float)MoneyStart);

            // A chest that is already dead arrives with its lid hidden, matching what OnDeath does
            // locally.
            if (IsDead())
                Model.GetNode("top").Hide();
        }

        public override void PackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            // The position is sent as whole 16-bit numbers, so any fractional part is truncated.
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
        }

        public override bool UnpackUpdate(Lidgren.Network.NetBuffer buffer)
        {
            // If the base update fails, the position fields are not read.
            if (!base.UnpackUpdate(buffer)) return false;
            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
            return true;
        }
    }
}
