using System;
using System.Collections.Generic;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using Steamworks;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Levels;
using TALBETRA.Network;
using TALBETRA.UI;

namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// Spawns the enemies of a level and keeps count of them: single enemies (SpawnEnemy), a
    /// steady stream (SpawnEnemiesOverTime, StartWave) and encounters (StartEncounter). The counts
    /// and handlers are the server's; the spawns reach the clients as spawn messages. Its Update
    /// is run by the game loop with the world.
    /// </summary>
    class AIManager
    {
        Game Game;

        // --- Limits and counts ---
        public uint MaxEnemies = 30;
        public uint MinEnemies = 0;
        public uint MaxSpecialEnemies = 10;
        public int EnemyCount = 0;
        /// <summary>
        /// Special enemies alive: bosses, huggers, spitters, crushers and shrooms.
        /// </summary>
        public int SpecialEnemyCount = 0;

        /// <summary>
        /// Crates remember the last gun and melee weapon they dropped so the next one differs.
        /// </summary>
        public int CrateLastSpawnedGun = -1;
        public int CrateLastSpawnedMelee = -1;

        /// <summary>
        /// Spawning over time: chance out of 10 that a spawn is a group, of 2 up to this size.
        /// </summary>
        public int SpawnOverTimeGroupSizeMax = 1;
        public int SpawnOverTimeGroupSizeChance = 0;

        // --- Where enemies come from ---
        public bool SpawnLeft = true;
        public bool SpawnRight = true;
        public bool SpawnDown = true;
        /// <summary>
        /// Enemies appear just past the camera's edge instead of past the level's edge.
        /// </summary>
        public bool SpawnJustOffCam = false;
        /// <summary>
        /// Enemies appear at or right of this X (-1: no limit).
        /// </summary>
        public float SpawnInfrontOfX = -1;
        /// <summary>
        /// Extra places enemies come out of, used next to the sides.
        /// </summary>
        public List<SpawnArea> SpawnAreas;
        /// <summary>
        /// Enemies walking in from outside the level pass through the level's collision.
        /// </summary>
        public bool EnemiesIgnoreLevelCollision = true;
        public MinMax AIDontMoveOnYAxisUntilDistance;

        // --- Rules ---
        public bool CoinDrops = true;
        public bool ZombiesCanHaveHats = true;
        /// <summary>
        /// Mayhem: a player's death ends the round with the results instead of the death screen.
        /// </summary>
        public bool SurvivalMode = false;
        /// <summary>
        /// Kills are counted per player and shown on the HUD scores.
        /// </summary>
        public bool TrackKills = false;
        /// <summary>
        /// The fight is won once no special enemies are left (the tower bridge).
        /// </summary>
        public bool ClearEncounterOnNoMoreSpecials = false;
        public bool SkipHealthTransferToOvermap = false;

        // --- Encounters ---
        public List<Encounter> Encounters = new List<Encounter>();
        public Encounter CurrentEncounter;

        float SpawnBehindOfX = -1;
        MinMax SpawnBoundsOffset;
        int SpawnInBuildingChance = 0;

        bool Paused = false;
        bool LevelClearPending = false;
        string MusicOnClear = "";

        // What each spawned enemy counts towards
        class SpawnRecord
        {
            public bool Special;
            public Encounter Encounter;
            public EnemySpawnInfo Info;
        }
        Dictionary<Character, SpawnRecord> Spawned = new Dictionary<Character, SpawnRecord>();

        // Enemies walking in from outside the level, with the collision settings to give back
        class WalkIn
        {
            public Character Character;
            public bool IgnoreLevelCollision;
            public bool IgnoreLevelBoundaries;
            public bool IgnoreLevelBoundariesSide;
        }
        List<WalkIn> WalkIns = new List<WalkIn>();

        // A chosen place to spawn a group
        class SpawnPoint
        {
            public Vector2f Position;
            public bool OutsideLevel;
            public bool HasWalkTo;
            public Vector2f WalkTo;
            public Vector2f Velocity;
        }

        // Spawning over time
        bool SpawningOverTime = false;
        List<ObjectSpawnType> OverTimeTypes;
        List<int> OverTimeChances;
        int OverTimeAmount = -1;
        int OverTimeInterval = 0;
        int OverTimeIntervalMax = 0;
        float OverTimeTimer = 0;
        float OverTimeNext = 0;

        // Mayhem
        List<uint> Kills = new List<uint>();
        bool MayhemResultsShown = false;
        float MayhemResultsTimer = -1;

        public AIManager(Game game)
        {
            Game = game;
        }

        /// <summary>
        /// Bosses and the stronger enemies count as special.
        /// </summary>
        public static bool IsSpecial(ObjectSpawnType type)
        {
            switch (type)
            {
                case ObjectSpawnType.Character_Hugger:
                case ObjectSpawnType.Character_Spitter:
                case ObjectSpawnType.Character_Crusher:
                case ObjectSpawnType.Character_Shroom:
                case ObjectSpawnType.Character_Goliath:
                case ObjectSpawnType.Character_MacheteSlinger:
                case ObjectSpawnType.Character_Fisherman:
                case ObjectSpawnType.Character_FatBoss:
                case ObjectSpawnType.Character_Surgeon:
                case ObjectSpawnType.Character_Wizard:
                case ObjectSpawnType.Character_SkeletonBoss:
                    return true;
            }
            return false;
        }

        #region Spawning

        /// <summary>
        /// Spawns one enemy at a position through the game's spawning, counts it and sends it to
        /// the clients.
        /// </summary>
        public Character SpawnEnemy(ObjectSpawnType type, Vector2f position, bool ignoreSpawnSound = false)
        {
            Character enemy = Spawning.Spawn(type, Game) as Character;
            if (enemy == null)
                return null;
            // The server's enemies think for themselves (clients follow the server's updates)
            enemy.SetDefaultAI();

            enemy.Position = position;
            if (AIDontMoveOnYAxisUntilDistance != null && enemy.AI != null)
                enemy.AI.DontMoveOnYAxisUntilDistance = AIDontMoveOnYAxisUntilDistance.Random();

            AddEnemy(enemy, type, null, null);
            Game.Layer_Objects.AddChild(enemy);
            Spawning.SendSpawnNetworkOutgoingMessage(Game, type, enemy);

            if (!ignoreSpawnSound)
                PlaySpawnSound(enemy);

            return enemy;
        }

        /// <summary>
        /// Keeps spawning one type (amount -1: until stopped), a spawn every interval ms, or a
        /// random time between interval and intervalMax.
        /// </summary>
        public void SpawnEnemiesOverTime(ObjectSpawnType type, int amount, int interval, int intervalMax = 0)
        {
            SpawnEnemiesOverTime(new List<ObjectSpawnType>() { type }, new List<int>() { 0 }, amount, interval, intervalMax);
        }

        /// <summary>
        /// As above with several types; chances holds indices into types, one picked per spawn.
        /// </summary>
        public void SpawnEnemiesOverTime(List<ObjectSpawnType> types, List<int> chances, int amount, int interval, int intervalMax)
        {
            OverTimeTypes = types;
            OverTimeChances = chances;
            OverTimeAmount = amount;
            OverTimeInterval = interval;
            OverTimeIntervalMax = intervalMax;
            OverTimeTimer = 0;
            OverTimeNext = NextOverTimeGap();
            SpawningOverTime = true;
        }

        public void StopSpawnEnemiesOverTime()
        {
            SpawningOverTime = false;
        }

        /// <summary>
        /// Mayhem: endless zombies, a spawn every interval ms, groups up to groupSizeMax with a
        /// chance of groupChance out of 10.
        /// </summary>
        public void StartWave(int amount, int interval, int groupChance, int groupSizeMax)
        {
            SpawnOverTimeGroupSizeChance = groupChance;
            SpawnOverTimeGroupSizeMax = groupSizeMax;
            Kills = new List<uint>();
            MayhemResultsShown = false;
            SpawnEnemiesOverTime(ObjectSpawnType.Character_Zombie, amount, interval, 0);
        }

        float NextOverTimeGap()
        {
            if (OverTimeIntervalMax > OverTimeInterval)
                return Utils.RandomInt(OverTimeInterval, OverTimeIntervalMax);
            return OverTimeInterval;
        }

        void UpdateSpawnOverTime(float dt)
        {
            if (!SpawningOverTime)
                return;

            OverTimeTimer += dt * 1000f;
            if (OverTimeTimer < OverTimeNext && EnemyCount >= MinEnemies)
                return;
            if (EnemyCount >= MaxEnemies)
                return;

            OverTimeTimer = 0;
            OverTimeNext = NextOverTimeGap();

            ObjectSpawnType type;
            if (OverTimeChances != null && OverTimeChances.Count > 0)
                type = OverTimeTypes[OverTimeChances[Utils.RandomInt(0, OverTimeChances.Count - 1)]];
            else
                type = OverTimeTypes[Utils.RandomInt(0, OverTimeTypes.Count - 1)];

            int amount = 1;
            if (SpawnOverTimeGroupSizeChance > 0 && SpawnOverTimeGroupSizeMax >= 2 && Utils.RandomInt(1, 10) <= SpawnOverTimeGroupSizeChance)
                amount = Utils.RandomInt(2, SpawnOverTimeGroupSizeMax);
            amount = (int)Math.Min(amount, (long)MaxEnemies - EnemyCount);
            if (IsSpecial(type))
                amount = (int)Math.Min(amount, (long)MaxSpecialEnemies - SpecialEnemyCount);
            if (OverTimeAmount > 0)
                amount = Math.Min(amount, OverTimeAmount);
            if (amount <= 0)
                return;

            SpawnPoint point = GetSpawnPoint(null);
            for (int i = 0; i < amount; i++)
                SpawnAtPoint(type, point, null, null, i);

            if (OverTimeAmount > 0)
            {
                OverTimeAmount -= amount;
                if (OverTimeAmount <= 0)
                    SpawningOverTime = false;
            }
        }

        /// <summary>
        /// Spawns amount enemies of an encounter's entry together; returns how many came.
        /// </summary>
        public int SpawnEncounterEnemies(Encounter encounter, EnemySpawnInfo info, int amount)
        {
            bool hats = ZombiesCanHaveHats;
            ZombiesCanHaveHats = hats && encounter.ZombiesCanHaveHats;

            SpawnPoint point = GetSpawnPoint(encounter);
            int spawned = 0;
            for (int i = 0; i < amount; i++)
            {
                if (SpawnAtPoint(info.Type, point, encounter, info, i) != null)
                    spawned++;
                else
                {
                    // A type the game cannot build counts as spent, so the encounter can end
                    info.Spawned = info.Amount;
                    break;
                }
            }

            ZombiesCanHaveHats = hats;
            return spawned;
        }

        Character SpawnAtPoint(ObjectSpawnType type, SpawnPoint point, Encounter encounter, EnemySpawnInfo info, int groupIndex)
        {
            Character enemy = Spawning.Spawn(type, Game) as Character;
            if (enemy == null)
                return null;
            enemy.SetDefaultAI();

            // Special enemies have their encounter's zone's stats
            if (enemy is Hugger && encounter != null)
                (enemy as Hugger).SetDifficulty(encounter.ZoneID);
            else if (enemy is Spitter && encounter != null)
                (enemy as Spitter).SetDifficulty(encounter.ZoneID);
            else if (enemy is Crusher && encounter != null)
                (enemy as Crusher).SetDifficulty(encounter.ZoneID);

            // The group stands around the chosen point
            Vector2f pos = point.Position;
            if (groupIndex > 0)
                pos += new Vector2f(Utils.RandomInt(-60, 60), Utils.RandomInt(-40, 40));
            if (info != null && info.OverrideSpawnY)
                pos.Y = info.SpawnAtY;
            enemy.Position = pos;

            MinMax dontMoveOnY = encounter != null && encounter.AIDontMoveOnYAxisUntilDistance != null ? encounter.AIDontMoveOnYAxisUntilDistance : AIDontMoveOnYAxisUntilDistance;
            if (dontMoveOnY != null && enemy.AI != null)
                enemy.AI.DontMoveOnYAxisUntilDistance = dontMoveOnY.Random();

            // Skeletons rise out of the ground when rolled, or when they would appear on the level;
            // a shroom grows out of it when rolled, and lies dormant where it would appear
            bool rise = false, rolled = false;
            if (enemy is Skeleton && !(enemy is SpikeSkeleton) || enemy is Shroom)
            {
                if (encounter != null && encounter.SkeletonRiseChance != null && encounter.SkeletonRiseChance.Random() == 0)
                {
                    FloatRect view = Game.Camera.View();
                    FloatRect bounds = Game.Level.Boundaries;
                    float left = Math.Max(view.Left, bounds.Left) + 60;
                    float right = Math.Min(view.Left + view.Width, bounds.Width > 0 ? bounds.Left + bounds.Width : view.Left + view.Width) - 60;
                    enemy.Position = new Vector2f(Utils.RandomInt(left, Math.Max(left, right)), Utils.RandomInt(bounds.Top + 30, bounds.Top + bounds.Height - 30));
                    rise = rolled = true;
                }
                else if (!point.OutsideLevel && !point.HasWalkTo)
                    rise = true;
            }

            if (!rise && (point.OutsideLevel || point.HasWalkTo))
            {
                WalkIns.Add(new WalkIn() { Character = enemy, IgnoreLevelCollision = enemy.IgnoreLevelCollision, IgnoreLevelBoundaries = enemy.IgnoreLevelBoundaries, IgnoreLevelBoundariesSide = enemy.IgnoreLevelBoundariesSide });
                enemy.IgnoreLevelBoundariesSide = true;
                // Those from below walk straight up, before they take a target: what stands at the
                // bottom edge must not hold them
                bool fromBelow = enemy.Y > Game.Level.Boundaries.Top + Game.Level.Boundaries.Height;
                if (EnemiesIgnoreLevelCollision || point.HasWalkTo || fromBelow)
                    enemy.IgnoreLevelCollision = true;
                if (fromBelow && enemy.AI != null)
                    enemy.AI.WalkingIntoMap = true;
                // Out of a building or an upper floor: the top edge must not hold them back
                if (point.HasWalkTo && enemy.Y < Game.Level.Boundaries.Top)
                    enemy.IgnoreLevelBoundaries = true;
                if (point.HasWalkTo && enemy.AI != null)
                    enemy.AI.SetWaypoint(point.WalkTo + (enemy.Position - point.Position));
                if (point.Velocity != default(Vector2f))
                    enemy.Velocity = point.Velocity;
            }

            AddEnemy(enemy, type, encounter, info);
            Game.Layer_Objects.AddChild(enemy);

            // A boss of a wave is the fight's main boss, with its bar; the wave has the music
            if (encounter != null && enemy is Boss)
                enemy.SetAsMainBoss(BossIcon(type), false);

            if (rise && enemy is Skeleton)
                (enemy as Skeleton).StartRising(Utils.RandomInt(10, 100) / 100f, false);
            else if (rise && rolled)
                (enemy as Shroom).SetInactiveAppear();
            else if (rise)
                (enemy as Shroom).SetInactive();

            Spawning.SendSpawnNetworkOutgoingMessage(Game, type, enemy);

            if (groupIndex == 0)
                PlaySpawnSound(enemy);

            return enemy;
        }

        // The boss bar icons, as the map's boss fights use them
        static int BossIcon(ObjectSpawnType type)
        {
            switch (type)
            {
                case ObjectSpawnType.Character_MacheteSlinger: return 3;
                case ObjectSpawnType.Character_Goliath: return 6;
                case ObjectSpawnType.Character_Fisherman: return 7;
                case ObjectSpawnType.Character_FatBoss: return 8;
                case ObjectSpawnType.Character_Surgeon: return 14;
                case ObjectSpawnType.Character_Wizard: return 15;
                case ObjectSpawnType.Character_SkeletonBoss: return 17;
            }
            return 1;
        }

        void PlaySpawnSound(Character enemy)
        {
            if (enemy is Zombie && !(enemy is Skeleton) && Game.Camera != null)
                Audio.PlayRandomSound(Assets.Sounds_Blergh, 0, 0.5f * Audio.VolumeScaleBasedOnPos(enemy.X, Game.Camera), Utils.RandomInt(80, 120) / 100f);
        }

        /// <summary>
        /// Picks where the next spawn comes from: a building, a spawn area or a side (left or
        /// right past the level or camera edge, or below), with the encounter's settings when it
        /// runs on its own ones, else the manager's.
        /// </summary>
        SpawnPoint GetSpawnPoint(Encounter encounter)
        {
            bool own = encounter != null && encounter.MultiEncounterSupport;
            bool left = own ? encounter.SpawnLeft : SpawnLeft;
            bool right = own ? encounter.SpawnRight : SpawnRight;
            bool down = own ? encounter.SpawnDown : SpawnDown;
            bool justOffCam = own ? encounter.SpawnJustOffCam : SpawnJustOffCam;
            float inFrontOfX = own ? encounter.SpawnInFrontOfX : SpawnInfrontOfX;
            float behindOfX = own ? encounter.SpawnBehindOfX : SpawnBehindOfX;
            MinMax offset = (own ? encounter.SpawnBoundsOffset : SpawnBoundsOffset) ?? new MinMax(60, 200);
            int inBuildingChance = encounter != null ? encounter.SpawnInBuildingChance : SpawnInBuildingChance;

            GeneralLevel level = Game.Level;
            FloatRect bounds = level.Boundaries;
            FloatRect view = Game.Camera.View();
            // Levels without a right edge (surfing) end at the camera
            float boundsRight = bounds.Width > 0 ? bounds.Left + bounds.Width : view.Left + view.Width;
            SpawnPoint point = new SpawnPoint();

            // Out of a building's door or windows, walking out in front of it
            if (inBuildingChance > 0 && level.Buildings != null && Utils.RandomInt(1, 10) <= inBuildingChance)
            {
                List<Building> buildings = level.Buildings.FindAll(b => b != null && b.Parent != null && b.SpawnAreas != null && b.SpawnAreas.Count > 0);
                if (buildings.Count > 0)
                {
                    Building building = buildings[Utils.RandomInt(0, buildings.Count - 1)];
                    FloatRect area = building.SpawnAreas[Utils.RandomInt(0, building.SpawnAreas.Count - 1)];
                    point.Position = building.Position + RandomPointIn(area);
                    point.HasWalkTo = true;
                    point.WalkTo = new Vector2f(point.Position.X, building.Y + Utils.RandomInt(40, 120));
                    return point;
                }
            }

            // Each side counts as one choice and each spawn area as another
            List<int> sources = new List<int>();
            if (left) sources.Add(-1);
            if (right) sources.Add(-2);
            if (down) sources.Add(-3);
            if (SpawnAreas != null)
                for (int i = 0; i < SpawnAreas.Count; i++)
                    sources.Add(i);
            if (sources.Count == 0)
            {
                sources.Add(-1);
                sources.Add(-2);
            }

            int source = sources[Utils.RandomInt(0, sources.Count - 1)];
            if (source >= 0)
            {
                SpawnArea area = SpawnAreas[source];
                point.HasWalkTo = true;
                if (area.HasTarget)
                {
                    point.Position = RandomPointIn(area.Area);
                    point.WalkTo = RandomPointIn(area.Target);
                    point.Velocity = area.Velocity;
                }
                else
                {
                    point.Position = RandomPointIn(area.Area) + area.Offset;
                    point.WalkTo = point.Position + area.WalkOffset;
                }
                point.OutsideLevel = point.Position.X < bounds.Left || point.Position.X > boundsRight;
                return point;
            }

            float x, y = Utils.RandomInt(bounds.Top + 20, bounds.Top + bounds.Height - 20);
            if (source == -1)
                x = (justOffCam ? Math.Max(view.Left, bounds.Left) : bounds.Left) - offset.Random();
            else if (source == -2)
                x = (justOffCam ? Math.Min(view.Left + view.Width, boundsRight) : boundsRight) + offset.Random();
            else
            {
                x = Utils.RandomInt(Math.Max(view.Left, bounds.Left) + 40, Math.Min(view.Left + view.Width, boundsRight) - 40);
                y = bounds.Top + bounds.Height + offset.Random() / 2;
            }

            if (inFrontOfX >= 0 && x < inFrontOfX)
                x = inFrontOfX;
            if (behindOfX >= 0 && x > behindOfX)
                x = behindOfX;

            point.Position = new Vector2f(x, y);
            point.OutsideLevel = x < bounds.Left || x > boundsRight || y > bounds.Top + bounds.Height;
            return point;
        }

        static Vector2f RandomPointIn(FloatRect rect)
        {
            return new Vector2f(Utils.RandomInt(rect.Left, rect.Left + rect.Width), Utils.RandomInt(rect.Top, rect.Top + rect.Height));
        }

        // Enemies that walked in get their collision settings back
        void UpdateWalkIns()
        {
            FloatRect bounds = Game.Level.Boundaries;
            float right = bounds.Width > 0 ? bounds.Left + bounds.Width : float.MaxValue;
            for (int i = WalkIns.Count - 1; i >= 0; i--)
            {
                Character c = WalkIns[i].Character;
                bool gone = c.Parent == null || c.IsDead();
                bool inside = c.X >= bounds.Left + 40 && c.X <= right - 40 && c.Y >= bounds.Top && c.Y <= bounds.Top + bounds.Height - 10
                    && (c.AI == null || (!c.AI.WalkingIntoMap && !c.AI.HasWaypoint));
                if (!gone && !inside)
                    continue;

                c.IgnoreLevelCollision = WalkIns[i].IgnoreLevelCollision;
                c.IgnoreLevelBoundaries = WalkIns[i].IgnoreLevelBoundaries;
                c.IgnoreLevelBoundariesSide = WalkIns[i].IgnoreLevelBoundariesSide;
                WalkIns.RemoveAt(i);
            }
        }

        #endregion

        #region Counting

        void AddEnemy(Character enemy, ObjectSpawnType type, Encounter encounter, EnemySpawnInfo info)
        {
            SpawnRecord record = new SpawnRecord() { Special = IsSpecial(type), Encounter = encounter, Info = info };
            // Level set-ups spawn from their loading thread while the game updates
            lock (Spawned)
                Spawned[enemy] = record;

            EnemyCount++;
            if (record.Special)
                SpecialEnemyCount++;
            if (encounter != null)
            {
                encounter.Alive++;
                if (record.Special)
                    encounter.SpecialsAlive++;
            }
            if (info != null)
            {
                info.Spawned++;
                info.Alive++;
            }

            enemy.Removed += OnEnemyRemoved;
            enemy.Death += OnEnemyDeath;
        }

        void RemoveEnemy(Character enemy)
        {
            enemy.Removed -= OnEnemyRemoved;
            enemy.Death -= OnEnemyDeath;

            EnemyCount--;
            SpawnRecord record;
            lock (Spawned)
            {
                if (!Spawned.TryGetValue(enemy, out record))
                    return;
                Spawned.Remove(enemy);
            }

            if (record.Special)
                SpecialEnemyCount--;
            if (record.Encounter != null)
            {
                record.Encounter.Alive--;
                if (record.Special)
                    record.Encounter.SpecialsAlive--;
            }
            if (record.Info != null)
                record.Info.Alive--;
        }

        /// <summary>
        /// An enemy left the level alive (despawned or the level went away).
        /// </summary>
        public void OnEnemyRemoved(object sender, EventArgs e)
        {
            if (sender is Character)
                RemoveEnemy(sender as Character);
        }

        /// <summary>
        /// An enemy died: it stops counting, may drop coins and counts as its killer's kill.
        /// </summary>
        public void OnEnemyDeath(object sender, DeathEventArgs e)
        {
            Character enemy = sender as Character;
            if (enemy == null)
                return;

            RemoveEnemy(enemy);

            if (!Game.IsServer)
                return;

            if (CoinDrops && !(enemy is Boss))
            {
                bool moneyPerk = false;
                for (int i = 0; i < Game.Players.Count; i++)
                    if (Game.Players[i]?.SaveData != null && Game.Players[i].Perks.p2_2_2)
                        moneyPerk = true;

                // One in three, one in two with the money perk
                if (Utils.RandomInt(0, moneyPerk ? 1 : 2) == 0)
                {
                    int coins = IsSpecial(enemy.SpawnType) ? Utils.RandomInt(3, 6) : Utils.RandomInt(1, 3);
                    Particle.Explosion(enemy.Position + new Vector2f(0, -2), coins, Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Coin, enemy.Y, new MinMax(-40, 40), new MinMax(-1200, -400), new MinMax(-300, 300), 500f);
                }
            }

            if (TrackKills)
            {
                Character killer = e?.SourceObject as Character;
                if (killer != null && killer.PlayerNo >= 0)
                {
                    while (Kills.Count <= killer.PlayerNo)
                        Kills.Add(0);
                    Kills[killer.PlayerNo]++;
                    Game.HUD?.IncPlayerScore(killer.PlayerNo);
                }
            }
        }

        #endregion

        #region Encounters

        /// <summary>
        /// Starts an encounter. One without MultiEncounterSupport replaces the running ones and
        /// its settings become the manager's.
        /// </summary>
        public void StartEncounter(Encounter encounter)
        {
            if (encounter == null)
                return;

            if (!encounter.MultiEncounterSupport)
            {
                lock (Encounters)
                {
                    for (int i = 0; i < Encounters.Count; i++)
                        Encounters[i].Stop();
                    Encounters.Clear();
                }

                MaxEnemies = encounter.MaxEnemies;
                MinEnemies = encounter.MinEnemies;
                MaxSpecialEnemies = encounter.MaxSpecialEnemies;
                SpawnLeft = encounter.SpawnLeft;
                SpawnRight = encounter.SpawnRight;
                SpawnDown = encounter.SpawnDown;
                SpawnJustOffCam = encounter.SpawnJustOffCam;
                SpawnInfrontOfX = encounter.SpawnInFrontOfX;
                SpawnBehindOfX = encounter.SpawnBehindOfX;
                SpawnBoundsOffset = encounter.SpawnBoundsOffset;
                SpawnInBuildingChance = encounter.SpawnInBuildingChance;
                EnemiesIgnoreLevelCollision = encounter.EnemiesIgnoreLevelCollision;
                if (encounter.AIDontMoveOnYAxisUntilDistance != null)
                    AIDontMoveOnYAxisUntilDistance = encounter.AIDontMoveOnYAxisUntilDistance;

                // A new round for the no-damage achievement
                for (int i = 0; i < Game.Players.Count; i++)
                    if (Game.Players[i]?.Character is Rupert)
                        (Game.Players[i].Character as Rupert).TookDamageThisRound = false;
            }

            // Level set-ups start encounters from their loading thread
            lock (Encounters)
                Encounters.Add(encounter);
            CurrentEncounter = encounter;
            LevelClearPending = false;
            encounter.Start();
        }

        /// <summary>
        /// Called by an encounter that is done. Once none are left and the level is empty, the
        /// fight is won.
        /// </summary>
        public void OnEncounterCleared(Encounter encounter)
        {
            lock (Encounters)
                Encounters.Remove(encounter);
            CurrentEncounter = Encounters.Count > 0 ? Encounters[Encounters.Count - 1] : null;
            if (encounter.CustomMusicOnClear != "")
                MusicOnClear = encounter.CustomMusicOnClear;
            if (Encounters.Count == 0)
                LevelClearPending = true;
        }

        /// <summary>
        /// A random encounter for a map zone: zombies everywhere, more of them and more kinds of
        /// enemy the further the zone, scaled by difficulty and players.
        /// </summary>
        public Encounter GenerateEncounter(int zoneID)
        {
            Encounter encounter = new Encounter(Game, this, zoneID);
            encounter.CustomMusic = Utils.RandomInt(0, 1) == 0 ? Assets.Music_Battle01 : Assets.Music_Battle02;

            bool tutorial = Game.Player?.SaveData != null && Game.Player.Progress.Tutorial_Encounters < 2;
            if (tutorial)
            {
                // The first (tutorial) encounter is a handful of zombies
                encounter.MaxEnemies = 6;
                encounter.MinEnemies = 2;
                encounter.SpawnInterval = 1800;
                encounter.ForceSpawnAmount = 2;
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Zombie, Amount = Utils.RandomInt(6, 8), Max = 6, GroupChance = 2, GroupSize = new MinMax(2, 2) });
            }
            else if (zoneID <= 1)
            {
                encounter.MaxEnemies = 12;
                encounter.MinEnemies = 4;
                encounter.SpawnInterval = 1400;
                encounter.ForceSpawnAmount = 3;
                encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 1 };
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Zombie, Amount = Utils.RandomInt(14, 20), Max = 12, GroupChance = 3, GroupSize = new MinMax(2, 3) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = Utils.RandomInt(0, 3), Max = 3 });
            }
            else if (zoneID <= 3)
            {
                encounter.MaxEnemies = 18;
                encounter.MinEnemies = 6;
                encounter.SpawnInterval = 1200;
                encounter.ForceSpawnAmount = 4;
                encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 0, 1, 2 };
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Zombie, Amount = Utils.RandomInt(20, 28), Max = 16, GroupChance = 4, GroupSize = new MinMax(2, 4) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = Utils.RandomInt(3, 8), Max = 4, GroupChance = 5, GroupSize = new MinMax(2, 3) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = zoneID == 3 ? Utils.RandomInt(1, 2) : Utils.RandomInt(0, 1), Max = 1 });
            }
            else if (zoneID == 4)
            {
                encounter.MaxEnemies = 20;
                encounter.MinEnemies = 8;
                encounter.SpawnInterval = 1100;
                encounter.ForceSpawnAmount = 5;
                encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 1, 1, 2 };
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Zombie, Amount = Utils.RandomInt(24, 32), Max = 18, GroupChance = 4, GroupSize = new MinMax(2, 4) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = Utils.RandomInt(4, 10), Max = 6, GroupChance = 4, GroupSize = new MinMax(2, 3) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = Utils.RandomInt(2, 4), Max = 2 });
            }
            else if (zoneID <= 6)
            {
                encounter.MaxEnemies = 24;
                encounter.MinEnemies = 10;
                encounter.SpawnInterval = 1000;
                encounter.ForceSpawnAmount = 6;
                encounter.SpawnInBuildingChance = 3;
                encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 1, 1, 2, 3 };
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Zombie, Amount = Utils.RandomInt(28, 36), Max = 20, GroupChance = 5, GroupSize = new MinMax(2, 5) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModded, Amount = Utils.RandomInt(6, 10), Max = 6, GroupChance = 3, GroupSize = new MinMax(2, 3) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = Utils.RandomInt(1, 3), Max = 2 });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = zoneID == 6 ? ObjectSpawnType.Character_Crusher : ObjectSpawnType.Character_Hugger, Amount = Utils.RandomInt(1, 2), Max = 1 });
            }
            else
            {
                encounter.MaxEnemies = 28;
                encounter.MinEnemies = 12;
                encounter.SpawnInterval = 900;
                encounter.ForceSpawnAmount = 8;
                encounter.SkeletonRiseChance = new MinMax(0, 3);
                encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 1, 1, 2, 2, 3 };
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Zombie, Amount = Utils.RandomInt(30, 40), Max = 22, GroupChance = 5, GroupSize = new MinMax(2, 5) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModdedPlusArmour, Amount = Utils.RandomInt(8, 12), Max = 8, GroupChance = 3, GroupSize = new MinMax(2, 3) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = Utils.RandomInt(6, 10), Max = 6, GroupChance = 3, GroupSize = new MinMax(2, 3) });
                encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = Utils.RandomInt(2, 4), Max = 2 });
            }

            // Difficulty scales the amounts and groups by 0.8 or 1.2, rounded up
            if (Game.Difficulty != 0)
            {
                float multi = Game.Difficulty <= -1 ? 0.8f : 1.2f;
                for (int i = 0; i < encounter.SpawnInfo.Count; i++)
                {
                    encounter.SpawnInfo[i].Amount = (int)Math.Ceiling(encounter.SpawnInfo[i].Amount * multi);
                    encounter.SpawnInfo[i].GroupSize.Max = Math.Max(encounter.SpawnInfo[i].GroupSize.Min, (int)Math.Ceiling(encounter.SpawnInfo[i].GroupSize.Max * multi));
                }
                encounter.SpawnInterval = (uint)(encounter.SpawnInterval / multi);
            }

            // Each extra player adds half the amounts, 4 to the minimum, and cuts the interval by
            // a quarter; at most 45 at once
            if (Game.Players.Count > 1)
            {
                float multi = 1 + (Game.Players.Count - 1) * 0.5f;
                float reverseMulti = Math.Max(1 - (Game.Players.Count - 1) * 0.25f, 0.25f);
                for (int i = 0; i < encounter.SpawnInfo.Count; i++)
                {
                    encounter.SpawnInfo[i].Amount = (int)Math.Ceiling(encounter.SpawnInfo[i].Amount * multi);
                    encounter.SpawnInfo[i].Max = (int)Math.Ceiling(encounter.SpawnInfo[i].Max * multi);
                }
                encounter.MaxEnemies = (uint)Math.Min(Math.Ceiling(encounter.MaxEnemies * multi), 45);
                encounter.MinEnemies += (uint)(4 * (Game.Players.Count - 1));
                encounter.MaxSpecialEnemies += (uint)(Game.Players.Count - 1);
                encounter.SpawnInterval = (uint)Math.Ceiling(encounter.SpawnInterval * reverseMulti);
            }

            return encounter;
        }

        /// <summary>
        /// Stops the spawning over time and every encounter, without clearing them. The least
        /// number of enemies they kept goes back to none, and a pause they were in ends, for the
        /// next round to set.
        /// </summary>
        public void StopAll()
        {
            StopSpawnEnemiesOverTime();
            MinEnemies = 0;
            // A level's own spawn areas end with its fight (encounters do not set them)
            SpawnAreas = null;
            Paused = false;
            lock (Encounters)
            {
                for (int i = 0; i < Encounters.Count; i++)
                    Encounters[i].Stop();
                Encounters.Clear();
            }
            CurrentEncounter = null;
            LevelClearPending = false;
        }

        /// <summary>
        /// Spawning waits (encounters and over time); the enemies there keep going.
        /// </summary>
        public void Pause()
        {
            Paused = true;
        }

        public void Resume()
        {
            Paused = false;
        }

        /// <summary>
        /// A boss was finished off: the spawning ends, it bursts into coins and the exits open.
        /// </summary>
        public void KilledBoss(ObjectSpawnType type, Vector2f position)
        {
            if (Game.IsServer)
            {
                StopAll();
                if (CoinDrops)
                    Particle.Explosion(position + new Vector2f(0, -2), Utils.RandomInt(40, 60), Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Coin, position.Y, new MinMax(-80, 80), new MinMax(-1600, -600), new MinMax(-600, 600), 500f);
            }

            if (Game.Level != null && Game.CurrentLevel != Game.LEVEL.OVERMAP)
                Game.Level.LightUpExits();
        }

        // Everything of the fight is dead
        void OnLevelCleared()
        {
            LevelClearPending = false;

            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                OnWaveBreak();
                return;
            }

            GraphicPopup popup = new GraphicPopup(Game, "gui/text/cleared.xml", 4f, true, 1f, 0.5f, 0f, 255f, 10);
            popup.Position = new Vector2f(Game.Size.X / 2, Game.Size.Y / 2);
            Game.Layer_GUI.AddChild(popup);

            if (Game.CurrentLevel != Game.LEVEL.OVERMAP)
                Game.Level.LightUpExits();
            if (Game.Level is ChurchYard)
                (Game.Level as ChurchYard).RemoveBarricade();
            else if (Game.Level is PubOutside)
                (Game.Level as PubOutside).RemoveBarricade();

            if (Game.SteamworksEnabled && Game.Level.Mode == GameMode.GatlingDefence)
            {
                bool tookDamage = false;
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Character is Rupert && (Game.Players[i].Character as Rupert).TookDamageThisRound)
                        tookDamage = true;
                }
                if (!tookDamage)
                {
                    SteamUserStats.SetAchievement("DEFENCE");
                    SteamUserStats.StoreStats();
                }
            }

            if (Game.Multiplayer && Game.Conn != null)
            {
                NetBuffer msg = Game.Conn.CreateMessage(DataMessageType.EncounterCleared);
                msg.Write((byte)EncounterClearReturn.ClearedEverything);
                Game.Conn.SendMessage(msg, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_MAIN);
            }
        }

        // Base defence: the waves so far are beaten, until the next one starts
        void OnWaveBreak()
        {
            BaseDefenceWaveSpawner spawner = (Game.Level as BaseDefenceLevel)?.WaveSpawner;
            if (spawner == null)
                return;

            int wavesCleared = Math.Max(spawner.Wave + 1 - spawner.LastWaveBeat, 0);
            spawner.LastWaveBeat = Math.Max(spawner.LastWaveBeat, spawner.Wave + 1);
            spawner.InBattle = false;

            int music = MusicOnClear != "" ? Assets.Music.IndexOf(MusicOnClear) : -1;
            MusicOnClear = "";
            if (music >= 0 && !Game.DISABLE_ENCOUNTER_MUSIC && (Audio.Music == null || Audio.Music.Name != Assets.Music[music]))
            {
                // A next wave that keeps this wave's track goes on from where it is left
                if (Audio.Music != null && Audio.Music.Tracks.Count != 0)
                    spawner.PrevMusicPos = Audio.Music.Tracks["main"].Track.PlayingOffset.AsMilliseconds();
                Audio.PlayMusic(Assets.Music[music]);
            }
            Game.Level.LightUpExits();
            (Game.Level as BaseDefenceLevel).CleanUpDecals();

            if (wavesCleared > 0)
            {
                if (Game.Player?.SaveData?.Stats != null)
                    Game.Player.SaveData.Stats.WavesCleared += wavesCleared;
                if (Game.SteamworksEnabled && SteamUserStats.GetStat("waves_cleared", out int waves))
                {
                    waves += wavesCleared;
                    SteamUserStats.SetStat("waves_cleared", waves);
                    SteamUserStats.UploadLeaderboardScore(Game.SteamLeaderboard_WavesCleared, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, waves, new int[0], 0);
                    if (waves >= 20 && SteamUserStats.GetAchievement("BD_WAVES200", out bool achieved) && !achieved)
                    {
                        SteamUserStats.SetAchievement("BD_WAVES20");
                        if (waves >= 100)
                        {
                            SteamUserStats.SetAchievement("BD_WAVES100");
                            if (waves >= 200) SteamUserStats.SetAchievement("BD_WAVES200");
                        }
                        SteamUserStats.StoreStats();
                    }
                }
            }

            // A wave of chickens alone whose blasts hit no base object
            if (spawner.AchievTrack_Eggcellent)
            {
                spawner.AchievTrack_Eggcellent = false;
                if (Game.SteamworksEnabled)
                {
                    SteamUserStats.SetAchievement("BD_EGGCELLENT_DEFENCE");
                    SteamUserStats.StoreStats();
                }
                if (Game.Multiplayer && Game.Conn != null)
                    Game.Conn.SendNetworkMiscEvent(MiscEventType.Achievement, (byte)0);
            }

            if (Game.Multiplayer && Game.Conn != null)
                Game.Conn.SendNetworkMiscEvent(MiscEventType.DefenceWaveBreak, (byte)(music + 1), (byte)wavesCleared);

            Game.Save.SaveGames(true, true);
        }

        // The tower bridge: the bosses are down
        void OnBridgeCleared()
        {
            ClearEncounterOnNoMoreSpecials = false;
            StopAll();

            if (Game.CurrentLevel != Game.LEVEL.OVERMAP)
                Game.Level.LightUpExits();

            GraphicPopup popup = new GraphicPopup(Game, "gui/text/cleared.xml", 4f, true, 1f, 0.5f, 0f, 255f, 10);
            popup.Position = new Vector2f(Game.Size.X / 2, Game.Size.Y / 2);
            Game.Layer_GUI.AddChild(popup);

            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i]?.SaveData == null)
                    continue;
                Game.Players[i].Progress.ClearedTowerBridge = true;
                Game.Players[i].Progress.ClearedTowerBridgeAtDiff = Game.Difficulty;
            }

            if (Game.SteamworksEnabled)
            {
                SteamUserStats.SetAchievement("TOWER_BRIDGE_BATTLE");
                SteamUserStats.StoreStats();
            }

            if (Game.Multiplayer && Game.Conn != null)
            {
                NetBuffer msg = Game.Conn.CreateMessage(DataMessageType.EncounterCleared);
                msg.Write((byte)EncounterClearReturn.ClearedBridgeFight);
                msg.Write(false);
                Game.Conn.SendMessage(msg, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_MAIN);
            }
        }

        #endregion

        #region Mayhem

        /// <summary>
        /// Ends a mayhem round: spawning stops, every player is paid for their kills, the results
        /// show for 8 seconds and the players go back to the map.
        /// </summary>
        public void ShowMayhemRoundResults()
        {
            if (MayhemResultsShown)
                return;
            MayhemResultsShown = true;

            StopAll();
            TrackKills = false;
            SkipHealthTransferToOvermap = true;

            List<uint> kills = new List<uint>();
            uint totalKills = 0;
            for (int i = 0; i < Math.Max(Game.Players.Count, Kills.Count); i++)
            {
                kills.Add(i < Kills.Count ? Kills[i] : 0);
                totalKills += kills[i];
            }

            // Money per kill, a quarter more with the mayhem hat buff
            float bonus = 1f;
            for (int i = 0; i < Game.Players.Count; i++)
                if (Game.Players[i] != null && Game.Players[i].HatBuff == 27)
                    bonus = 1.25f;

            for (int i = 0; i < Game.Players.Count && i < kills.Count; i++)
            {
                if (Game.Players[i] == null)
                    continue;
                Game.Players[i].MoneyInc((int)Math.Ceiling(kills[i] * bonus));
                Game.HUD?.UpdatePlayersMoney(i);
            }
            if (Game.Player != null)
                Game.HUD?.SetMoney(Game.Player.Money);

            RoundResultsMayhem results = new RoundResultsMayhem(Game, kills, 8, bonus);
            Game.HUD?.AddTempUI(results);

            // The reward hats for 500, 1,000 and 2,000 kills in one round, single player only
            if (!Game.Multiplayer && !Game.LocalMultiplayer && Game.Player?.SaveData != null)
            {
                List<byte> unlocks = new List<byte>();
                uint[] needed = new uint[] { 500, 1000, 2000 };
                for (int i = 0; i < 3; i++)
                {
                    if (totalKills >= needed[i] && !Game.Player.SaveData.HatUnlocks[26 + i])
                    {
                        Game.Player.SaveData.HatUnlocks[26 + i] = true;
                        unlocks.Add((byte)i);
                    }
                }
                if (unlocks.Count > 0)
                    results.UnlockItems(unlocks);
            }

            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i]?.SaveData == null || Game.Players[i].Character == null || !Game.Players[i].Character.IsPlayer())
                    continue;
                if (!Game.Players[i].SaveData.HatUnlocks[(int)HatUnlocks.PithHelmet])
                {
                    Game.Players[i].SaveData.Stats.MiniGamesPlayed++;
                    if (Game.Players[i].SaveData.Stats.MiniGamesPlayed >= 10)
                    {
                        Game.Players[i].SaveData.HatUnlocks[(int)HatUnlocks.PithHelmet] = true;
                        if (Game.SteamworksEnabled)
                        {
                            SteamUserStats.SetAchievement("UNLOCK_PITHHELMET");
                            SteamUserStats.StoreStats();
                        }
                    }
                }
            }

            if (Game.SteamworksEnabled)
            {
                if (SteamUserStats.GetStat("minigame_mayhem", out int stat))
                    SteamUserStats.SetStat("minigame_mayhem", stat + 1);
                SteamUserStats.UploadLeaderboardScore((Game.Multiplayer || Game.LocalMultiplayer) ? Game.SteamLeaderboard_MayhemKillsCoop : Game.SteamLeaderboard_MayhemKills, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, (int)totalKills, new int[0], 0);
                Game.UpdateStatBasedLeaderboards();
            }

            if (Game.Multiplayer && Game.Conn != null)
            {
                NetBuffer msg = Game.Conn.CreateMessage(DataMessageType.EncounterCleared);
                msg.Write((byte)EncounterClearReturn.ClearedMayhemMinigame);
                msg.Write(bonus);
                msg.Write((byte)kills.Count);
                for (int i = 0; i < kills.Count; i++)
                    msg.Write((short)kills[i]);
                Game.Conn.SendMessage(msg, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_MAIN);
            }

            MayhemResultsTimer = 8f;
        }

        #endregion

        #region Findable hats

        /// <summary>
        /// A hat (1-based id, -1 for none) that can be found in a zone: the ones the shops sell,
        /// the dearer ones only further out. Zombies wear the cheap ones.
        /// </summary>
        public static int GetFindableHat(bool onZombie, int zoneID)
        {
            return GetFindable(HubShop.Hats, HubShop.SpecialHats, onZombie, zoneID);
        }

        public static int GetFindableFacewear(bool onZombie, int zoneID)
        {
            return GetFindable(HubShop.Facewear, HubShop.SpecialFacewear, onZombie, zoneID);
        }

        static int GetFindable(List<ItemInfo> items, List<int> special, bool onZombie, int zoneID)
        {
            if (items == null)
                return -1;

            int maxPrice = 100;
            if (onZombie)
                maxPrice = zoneID >= 3 ? 150 : 100;
            else if (zoneID >= 5)
                maxPrice = int.MaxValue;
            else if (zoneID >= 3)
                maxPrice = 200;

            List<int> pool = new List<int>();
            for (int i = 0; i < items.Count; i++)
            {
                if (!special.Contains(i + 1) && items[i].Price <= maxPrice)
                    pool.Add(i + 1);
            }
            if (pool.Count == 0)
                return -1;
            return pool[Utils.RandomInt(0, pool.Count - 1)];
        }

        #endregion

        /// <summary>
        /// Run every frame with the world (server only): spawning, encounters and the end of a
        /// fight.
        /// </summary>
        public void Update(float dt)
        {
            if (!Game.IsServer || Game.Level == null)
                return;

            UpdateWalkIns();

            if (MayhemResultsTimer > 0)
            {
                MayhemResultsTimer -= dt;
                if (MayhemResultsTimer <= 0)
                {
                    // The round is over: the next fight has the manager's own rules again
                    MaxEnemies = 30;
                    CoinDrops = ZombiesCanHaveHats = true;
                    SurvivalMode = false;
                    Game.Level.TransitionToLevel(Game.LEVEL.OVERMAP);
                }
            }

            if (TrackKills && Game.HUD != null && Game.HUD.PlayerScoresLayer == null)
                Game.HUD.ShowPlayerScores(Game.Level.Mode);

            if (ClearEncounterOnNoMoreSpecials && SpecialEnemyCount <= 0)
                OnBridgeCleared();

            if (!Paused)
            {
                UpdateSpawnOverTime(dt);

                List<Encounter> encounters;
                lock (Encounters)
                    encounters = new List<Encounter>(Encounters);
                for (int i = 0; i < encounters.Count; i++)
                    encounters[i].Update(dt);
            }

            if (LevelClearPending && Encounters.Count == 0 && EnemyCount <= 0)
                OnLevelCleared();
        }
    }
}
