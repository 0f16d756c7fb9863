using System;
using System.Collections.Generic;

namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// One fight: which enemies come (SpawnInfo, picked through SpawnChances), how fast
    /// (SpawnInterval in ms), how many at once (MinEnemies, MaxEnemies, MaxSpecialEnemies) and from
    /// where. It is run by the AI manager once StartEncounter is called, and raises Cleared when
    /// everything it had to spawn is spawned and its enemies are dead (one may be left with
    /// ClearWithOneEnemyLeft).
    /// </summary>
    class Encounter
    {
        Game Game;
        AIManager AIManager;
        /// <summary>
        /// The map zone (or fight number) the encounter was made for.
        /// </summary>
        public int ZoneID;

        public List<EnemySpawnInfo> SpawnInfo = new List<EnemySpawnInfo>();
        /// <summary>
        /// Indices into SpawnInfo; one is picked at random for each spawn, so repeating an index
        /// raises its odds. Empty means every entry has the same odds.
        /// </summary>
        public List<int> SpawnChances = new List<int>();

        public uint SpawnInterval = 1000;
        public uint MinEnemies = 0;
        public uint MaxEnemies = 30;
        public uint MaxSpecialEnemies = 10;
        /// <summary>
        /// Enemies spawned at once when the encounter starts.
        /// </summary>
        public int ForceSpawnAmount = 0;
        /// <summary>
        /// Chance out of 10 that an enemy comes out of one of the level's buildings.
        /// </summary>
        public int SpawnInBuildingChance = 0;
        public int CustomMusicStartPos = 0;

        /// <summary>
        /// Base defence: this wave runs on alongside the next one (its interval is not cut).
        /// </summary>
        public bool CoincidesWithNext = false;
        /// <summary>
        /// Spawning stops once the special enemies (bosses, huggers...) seen during the encounter
        /// are all gone.
        /// </summary>
        public bool StopOnSpecialsCleared = false;
        public bool EnemiesIgnoreLevelCollision = true;
        public bool SpawnRight = true;
        public bool SpawnLeft = true;
        public bool SpawnDown = true;
        public bool SpawnJustOffCam = false;
        /// <summary>
        /// Entries SpawnChances does not name are spawned too, once the named ones have run out.
        /// </summary>
        public bool SpawnEverything = false;
        public bool ZombiesCanHaveHats = true;
        public bool ClearWithOneEnemyLeft = false;
        /// <summary>
        /// Runs next to the other encounters instead of replacing them, with its own spawn sides.
        /// </summary>
        public bool MultiEncounterSupport = false;

        public string CustomMusic = "";
        public string CustomMusicOnClear = "";

        /// <summary>
        /// Skeletons rise and shrooms grow out of the ground near the players when a roll of this
        /// range gives 0.
        /// </summary>
        public MinMax SkeletonRiseChance;
        /// <summary>
        /// How far past the level or camera edge enemies appear.
        /// </summary>
        public MinMax SpawnBoundsOffset;
        public MinMax AIDontMoveOnYAxisUntilDistance;

        /// <summary>
        /// Enemies appear at or left of this X (-1: no limit).
        /// </summary>
        public float SpawnBehindOfX = -1;
        /// <summary>
        /// Enemies appear at or right of this X (-1: no limit).
        /// </summary>
        public float SpawnInFrontOfX = -1;

        public event EventHandler Cleared;

        /// <summary>
        /// True from StartEncounter until it is cleared or stopped.
        /// </summary>
        public bool Running = false;
        /// <summary>
        /// No more spawning; it is cleared once its enemies are dead.
        /// </summary>
        public bool Stopped = false;
        /// <summary>
        /// Enemies of this encounter alive, and how many of them are special.
        /// </summary>
        public int Alive = 0;
        public int SpecialsAlive = 0;

        float Timer = 0;
        int ForceSpawnLeft = 0;
        bool SawSpecials = false;

        public Encounter(Game game, AIManager aiManager, int zoneID)
        {
            Game = game;
            AIManager = aiManager;
            ZoneID = zoneID;
        }

        /// <summary>
        /// Cuts the spawn interval; a spawn already waiting longer than that happens next update.
        /// </summary>
        public void UpdateInterval(uint interval)
        {
            SpawnInterval = interval;
            if (Timer > interval)
                Timer = interval;
        }

        public void Start()
        {
            Running = true;
            Stopped = false;
            Timer = 0;
            Alive = 0;
            SpecialsAlive = 0;
            SawSpecials = false;
            for (int i = 0; i < SpawnInfo.Count; i++)
            {
                SpawnInfo[i].Spawned = 0;
                SpawnInfo[i].Alive = 0;
            }

            if (CustomMusic != "" && !Game.DISABLE_ENCOUNTER_MUSIC && (Audio.Music == null || Audio.Music.Name != CustomMusic))
                Audio.PlayMusic(CustomMusic, CustomMusicStartPos, true, true, 1f, 0.6f, Game.Config.KeepMusicInMemory);

            // They come with the first update, on the game's thread
            ForceSpawnLeft = ForceSpawnAmount;
        }

        public void Stop()
        {
            Running = false;
            Stopped = true;
        }

        public void Update(float dt)
        {
            if (!Running)
                return;

            if (!Stopped)
            {
                // The forced amount is counted in enemies, so groups are not rolled for it
                for (; ForceSpawnLeft > 0; ForceSpawnLeft--)
                {
                    if (!SpawnNext(false))
                    {
                        ForceSpawnLeft = 0;
                        break;
                    }
                }

                Timer += dt * 1000f;

                // Below the minimum an enemy comes every update, otherwise one spawn per interval
                if (Timer >= SpawnInterval || Alive < MinEnemies)
                {
                    if (SpawnNext(true) || Timer >= SpawnInterval)
                        Timer = 0;
                }

                if (StopOnSpecialsCleared)
                {
                    if (AIManager.SpecialEnemyCount > 0)
                        SawSpecials = true;
                    else if (SawSpecials && !SpecialsLeftToSpawn())
                        Stopped = true;
                }
            }

            if ((Stopped || AllSpawned()) && Alive <= (ClearWithOneEnemyLeft ? 1 : 0))
            {
                Running = false;
                AIManager.OnEncounterCleared(this);

                if (CustomMusicOnClear != "" && !Game.DISABLE_ENCOUNTER_MUSIC)
                    Audio.PlayMusic(CustomMusicOnClear, 0, true, true, 1f, 0.6f, Game.Config.KeepMusicInMemory);
                else if (!MultiEncounterSupport && CustomMusic != "" && !Game.DISABLE_ENCOUNTER_MUSIC && Audio.Music != null && Audio.Music.Name == CustomMusic)
                    Audio.PlayMusic(Assets.Music_GetRoam(Game.CurrentLevel), 0, true, true, 1f, 0.6f, true);

                Cleared?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Spawns one enemy, or a group when rolled, of an entry that still has some to spawn and
        /// room alive. False when nothing could spawn now.
        /// </summary>
        bool SpawnNext(bool rollGroup)
        {
            if (Alive >= MaxEnemies || AIManager.EnemyCount >= AIManager.MaxEnemies)
                return false;

            List<int> candidates = new List<int>();
            if (SpawnChances.Count == 0)
            {
                for (int i = 0; i < SpawnInfo.Count; i++)
                    if (CanSpawn(SpawnInfo[i]))
                        candidates.Add(i);
            }
            else
            {
                for (int i = 0; i < SpawnChances.Count; i++)
                    if (SpawnChances[i] >= 0 && SpawnChances[i] < SpawnInfo.Count && CanSpawn(SpawnInfo[SpawnChances[i]]))
                        candidates.Add(SpawnChances[i]);

                if (candidates.Count == 0 && SpawnEverything)
                {
                    for (int i = 0; i < SpawnInfo.Count; i++)
                        if (CanSpawn(SpawnInfo[i]))
                            candidates.Add(i);
                }
            }

            if (candidates.Count == 0)
                return false;

            EnemySpawnInfo info = SpawnInfo[candidates[Utils.RandomInt(0, candidates.Count - 1)]];

            int amount = 1;
            if (rollGroup && info.GroupChance > 0 && info.GroupSize != null && Utils.RandomInt(1, 10) <= info.GroupChance)
                amount = info.GroupSize.Random();
            amount = Math.Min(amount, info.Amount - info.Spawned);
            if (info.Max > 0)
                amount = Math.Min(amount, info.Max - info.Alive);
            amount = Math.Min(amount, (int)MaxEnemies - Alive);
            amount = (int)Math.Min(amount, (long)AIManager.MaxEnemies - AIManager.EnemyCount);
            if (AIManager.IsSpecial(info.Type))
            {
                amount = Math.Min(amount, (int)MaxSpecialEnemies - SpecialsAlive);
                amount = (int)Math.Min(amount, (long)AIManager.MaxSpecialEnemies - AIManager.SpecialEnemyCount);
            }
            if (amount <= 0)
                return false;

            return AIManager.SpawnEncounterEnemies(this, info, amount) > 0;
        }

        bool CanSpawn(EnemySpawnInfo info)
        {
            if (info.Spawned >= info.Amount)
                return false;
            if (info.Max > 0 && info.Alive >= info.Max)
                return false;
            if (AIManager.IsSpecial(info.Type) && (SpecialsAlive >= MaxSpecialEnemies || AIManager.SpecialEnemyCount >= AIManager.MaxSpecialEnemies))
                return false;
            return true;
        }

        /// <summary>
        /// Every entry this encounter spawns from (the ones SpawnChances names, or all of them) has
        /// spawned its Amount.
        /// </summary>
        bool AllSpawned()
        {
            for (int i = 0; i < SpawnInfo.Count; i++)
            {
                if (SpawnInfo[i].Spawned < SpawnInfo[i].Amount && (SpawnChances.Count == 0 || SpawnEverything || SpawnChances.Contains(i)))
                    return false;
            }
            return true;
        }

        bool SpecialsLeftToSpawn()
        {
            for (int i = 0; i < SpawnInfo.Count; i++)
            {
                if (AIManager.IsSpecial(SpawnInfo[i].Type) && SpawnInfo[i].Spawned < SpawnInfo[i].Amount && (SpawnChances.Count == 0 || SpawnEverything || SpawnChances.Contains(i)))
                    return true;
            }
            return false;
        }
    }
}
