/*
 * Schedules the enemy waves of a base defence level on one clock: each SpawnWave holds an absolute
 * start time, and Update advances CurrentTime by the frame delta and hands every due wave's
 * Encounter to the AI manager in queue order. The first 100 waves are scripted in SetupWaves, and
 * GenerateWaves then appends further cycles, built mostly at random by GenerateSetOfWaves,
 * whenever the queue's last wave is 300 or fewer time units ahead. The constructor rebuilds the
 * queue from saved progress, AddWave stamps every wave's time and number, and PrevCustomMusic
 * carries a battle track from one wave to the next.
 */
using System;
using System.Collections.Generic;
using TALBETRA.UI;
using System.Linq;

namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// The time base AddWave sums onto is the static WaveTotalTime, so every instance shares it,
    /// and constructing a second spawner zeroes it for any spawner that already exists.
    /// </summary>
    class BaseDefenceWaveSpawner
    {
        /// <summary>
        /// Pending waves in creation order. AddWave only appends at a growing cumulative time, so
        /// with non-negative offsets the list stays sorted by Time; Update starts and removes waves
        /// from the front, which makes index 0 the next wave to start.
        /// </summary>
        public List<SpawnWave> Waves;

        Game Game;

        /// <summary>
        /// Running sum of every offset passed to AddWave, which is the absolute start time of the
        /// last wave created. The constructor and SetupWaves zero it before a fresh build, while
        /// GenerateWaves keeps adding onto whatever total SetupWaves or an earlier call left.
        /// </summary>
        private static float WaveTotalTime = 0;
        /// <summary>
        /// Count of waves created so far, handed out as the next WaveNo. SetupWaves leaves it at
        /// 100 when started from zero, and GenerateWaves and GenerateSetOfWaves derive the position
        /// in the current 100-wave cycle and the difficulty stage from it.
        /// </summary>
        private int WaveTotalCount = 0;

        /// <summary>
        /// Flattened triples of icon, whole-number time offset and side flag (1 for left), appended
        /// for each wave numbered 100 or more as it starts. The layout is the one
        /// GenerateSetOfWaves reads from its preset argument, three entries per wave.
        /// </summary>
        public List<int> ActiveWavesInfo = new List<int>();

        /// <summary>
        /// At load it is read as a count: a value of n means the waves with WaveNo 0 to n-1 are
        /// behind the player. Once Update starts a wave it holds that wave's zero-based WaveNo
        /// instead.
        /// </summary>
        public int Wave = 0;
        /// <summary>
        /// The saved count at load; the constructor passes LastWaveBeat - 1, the WaveNo of the last
        /// wave reached, to the wave bar.
        /// </summary>
        public int LastWaveBeat = 0;
        /// <summary>
        /// The wave clock. It is compared directly with SpawnWave.Time, so the dt passed to Update
        /// must be in the same units as the wave offsets, which the scripted comments call seconds.
        /// </summary>
        public float CurrentTime = 0;
        /// <summary>
        /// Start time of the most recently started wave, or of the last beaten wave right after a
        /// load.
        /// </summary>
        public float CurrentWaveStartTime = 0;

        /// <summary>
        /// Set by RingBell and cleared when the next wave starts; while it is set Update multiplies
        /// dt by SpeedUpMulti.
        /// </summary>
        bool SpeedUp = false;
        float SpeedUpMulti = 1;

        public DefenceWaveBar WaveBar;

        /// <summary>
        /// While true Update does not advance the clock. It is set when a wave flagged
        /// SpawnWave.PauseTimer starts (the boss waves) and cleared once the AI manager reports no
        /// encounters and no special enemies.
        /// </summary>
        public bool PauseTimer = false;

        /// <summary>
        /// Wave type codes stored in SpawnWave.Icon and in the saved triples. GenerateSetOfWaves
        /// treats 1 to 3 and 10 to 13 as ordinary waves, draws its rare waves from 4 to 9, and 14
        /// to 19 mark the boss waves.
        /// </summary>
        const byte ICON_ZOMBIE = 1;
        const byte ICON_ZOMBIES = 2;
        const byte ICON_MORE_ZOMBIES = 3;
        const byte ICON_WEREWOLF = 4;
        const byte ICON_CRUSHER = 5;
        const byte ICON_SPITTER = 6;
        const byte ICON_SHROOM = 7;
        const byte ICON_CHICKEN = 8;
        const byte ICON_BAT = 9;
        const byte ICON_SKELETON = 10;
        const byte ICON_SKELETONS = 11;
        const byte ICON_MODZOMBIE = 12;
        const byte ICON_MODZOMBIES = 13;
        public const byte ICON_BOSS_MACHETE_SLINGER = 14;
        const byte ICON_BOSS_FISHERMAN = 15;
        const byte ICON_BOSS_GLUTTON = 16;
        const byte ICON_BOSS_GOLIATH = 17;
        const byte ICON_BOSS_WIZARD = 18;
        const byte ICON_BOSS_SKELETON_BOSS = 19;

        /// <summary>
        /// Custom music of the last started wave that had one of its own; Update gives it to any
        /// wave whose CustomMusic is empty.
        /// </summary>
        string PrevCustomMusic = "";
        /// <summary>
        /// Start position handed to a wave that inherits PrevCustomMusic; this class only reads it.
        /// </summary>
        public int PrevMusicPos = 0;

        /// <summary>
        /// Set by Update each time a wave starts.
        /// </summary>
        public bool InBattle = false;
        /// <summary>
        /// Set by Update when a wave starts whose only spawn entry is the zombie chicken type.
        /// </summary>
        public bool AchievTrack_Eggcellent = false;
        
        /// <summary>
        /// Rebuilds the wave queue from the first saved base. The saved wave count decides whether
        /// the scripted list is trimmed (below 100) or the generated cycles are resumed from the
        /// saved triples, and a saved Time of -10 means resume ten time units before the next wave.
        /// Afterwards the bar, the level exits and the music are prepared.
        /// </summary>
        public BaseDefenceWaveSpawner(Game game)
        {
            Game = game;

            WaveBar = Game.HUD.DefenceWaveBar;

            // The AI caps are applied before any wave can be handed to the AI manager.
            SetDefaultAIManagerSettings();

            Waves = new List<SpawnWave>();

            // Both counters restart at zero so AddWave numbers and times the rebuilt queue from
            // the beginning; the reset matters because WaveTotalTime is static.
            WaveTotalTime = 0;
            WaveTotalCount = 0;

            // Saved Time is relative: below wave 100 it is added to the start of the last beaten
            // wave, from 100 on it becomes CurrentTime itself, measured from the rebuilt queue's
            // zero.
            float setTime = 0;
            if (Game.Player?.SaveData?.Bases != null && Game.Player.SaveData.Bases.Count > 0)
            {
                // A saved wave of zero leaves Wave and LastWaveBeat at 0, so the scripted list is
                // kept whole.
                if (Game.Player.SaveData.Bases[0].Wave != 0)
                {
                    Wave = (int)Game.Player.SaveData.Bases[0].Wave;
                    LastWaveBeat = Wave;
                }
                    // Time is read even when the saved wave is 0, so a base that never beat a wave
                    // can still resume at its saved clock.
                    setTime = Game.Player.SaveData.Bases[0].Time;
            }

            // Below 100 the saved count indexes the scripted list directly, since SetupWaves
            // numbers its waves 0 to 99.
            if (Wave < 100)
            {
                SetupWaves();
                // With no wave beaten the saved Time is used as the clock, except that -10 gives
                // 290, ten before the first scripted wave at 300.
                if (Wave > 0)
                {
                    // Scans the beaten waves for a non-empty CustomMusic so PrevCustomMusic holds
                    // a track that the next wave without music of its own can inherit.
                    for (int i = Wave - 1; i >= 0; i--)
                    {
                        if (Waves[i].Encounter.CustomMusic != "")
                            PrevCustomMusic = Waves[i].Encounter.CustomMusic;
                    }
                    // Example: a saved Wave of 5 and Time of 40 give CurrentTime = 885 + 40 = 925,
                    // since the fifth scripted wave, WaveNo 4, starts at 300 + 30 + 45 + 480 + 30
                    // = 885.
                    CurrentTime = Waves[Wave - 1].Time + setTime;
                    // The last beaten wave's start becomes the current wave start, matching what
                    // Update would have set when it began.
                    CurrentWaveStartTime = Waves[Wave - 1].Time;
                    // Drops the beaten waves, so the queue's first entry is the wave whose WaveNo
                    // equals the saved count.
                    Waves.RemoveRange(0, Wave);
                    // The clock is never resumed at or past the next wave's start: with Time 50 in
                    // the example above, 935 passes the chicken wave at 930, so the clock is set
                    // to 920, the same result a saved -10 gives.
                    if (Waves.Count > 0 && (setTime == -10 || CurrentTime >= Waves[0].Time))
                        CurrentTime = Waves[0].Time - 10;
                }
                else
                    CurrentTime = setTime == -10 ? Waves[0].Time - 10 : setTime;
                // Tops up with the first generated cycle if the scripted queue's final wave, the
                // wizard at 15688, is within 300 of the resumed clock.
                if (Waves[Waves.Count - 1].Time - CurrentTime <= 300)
                    GenerateWaves();
            }
            else
            {
                // From wave 100 on the scripted list is skipped: numbering resumes at the saved
                // count and WaveTotalTime, zeroed above, restarts the times at 0.
                WaveTotalCount = Wave;
                // Here the saved Time is the clock itself, or the -10 sentinel handled below.
                CurrentTime = setTime;
                // The saved triples rebuild the waves that were running. A copy is passed because
                // GenerateSetOfWaves removes triples as it reads them; for example a saved Wave of
                // 125 with three triples recreates WaveNo 125 to 127 at offsets summed from 0.
                if (Game.Player.SaveData.Bases[0].WaveInfo.Count > 0)
                    GenerateSetOfWaves(0, false, new List<int>(Game.Player.SaveData.Bases[0].WaveInfo));
                // GenerateWaves continues from WaveTotalCount; in the example it sees position 28
                // in the cycle and adds 19 - 8 = 11 random waves, 128 to 138, before the fisherman
                // boss at 139.
                GenerateWaves();
                // The -10 sentinel can only be resolved once the queue has a first wave to measure
                // from.
                if (CurrentTime == -10)
                    CurrentTime = Waves[0].Time - 10;
                // One generated cycle may still end within 300 of the clock, in which case a
                // second is appended.
                if (Waves[Waves.Count - 1].Time - CurrentTime <= 300)
                    GenerateWaves();
            }

            // Shows the last beaten wave on the bar; LastWaveBeat - 1 is the WaveNo of that wave.
            if (LastWaveBeat > 0)
                WaveBar?.WaveChange(LastWaveBeat - 1, CurrentTime);

            Game.Level.LightUpExits();

            // The level's roam music starts at load unless encounter music is disabled, in which
            // case any playing music is stopped.
            if (!Game.DISABLE_ENCOUNTER_MUSIC) Audio.PlayMusic(Assets.Music_GetRoam(Game.CurrentLevel), 0, true, true, 1f, 0.6f, Game.Config.KeepMusicInMemory);
            else Audio.StopMusic(true);
            // With preloading on, the track the next wave will play is loaded up front: its own
            // CustomMusic, or otherwise the PrevCustomMusic it would inherit in Update.
            if (!Game.DISABLE_ENCOUNTER_MUSIC && Game.Config.BaseDefenceMusicPreloading)
            {
                if (Waves.Count > 0 && Waves[0].Encounter.CustomMusic != "")
                    Audio.GetSoundBuffer(Waves[0].Encounter.CustomMusic, true, true);
                else if (PrevCustomMusic != "")
                    Audio.GetSoundBuffer(PrevCustomMusic, true, true);
            }
        }

        /// <summary>
        /// Spawn caps and behaviour flags the AI manager uses while waves run; it does nothing when
        /// Game.AIManager is null.
        /// </summary>
        public void SetDefaultAIManagerSettings()
        {
            if (Game.AIManager == null)
                return;
            // 80 enemies overall with at most 20 special ones; GenerateSetOfWaves also caps each
            // scaled spawn entry's Max at 80.
            Game.AIManager.MaxEnemies = 80;
            Game.AIManager.MaxSpecialEnemies = 20;
            Game.AIManager.SpawnDown = false;
            Game.AIManager.ZombiesCanHaveHats = true;
            Game.AIManager.EnemiesIgnoreLevelCollision = false;
            Game.AIManager.CoinDrops = true;
            Game.AIManager.AIDontMoveOnYAxisUntilDistance = new MinMax(100, 600);
        }

        /// <summary>
        /// Appends one wave whose absolute start is the previous wave's start plus time, so offsets
        /// chain: AddWave(…, 300) followed by AddWave(…, 30) start at 300 and 330, and an offset of
        /// 0 starts two waves on the same tick. WaveNo takes the current WaveTotalCount before it
        /// is incremented, so numbers follow creation order.
        /// </summary>
        private SpawnWave AddWave(int icon, bool leftSide, float time)
        {
            WaveTotalTime += time;
            SpawnWave wave = new SpawnWave(Game, icon, leftSide, WaveTotalTime);
            // TimeOffset keeps the gap itself; Update saves it in ActiveWavesInfo so a resumed
            // game can rebuild the relative timing of generated waves.
            wave.TimeOffset = time;
            wave.WaveNo = WaveTotalCount;
            Waves.Add(wave);
            WaveTotalCount++;
            return wave;
        }

        /// <summary>
        /// Per-frame driver: it advances the clock unless paused, then starts every wave whose Time
        /// has been reached, in queue order, topping up the queue and preloading music after each
        /// start.
        /// </summary>
        public void Update(float dt)
        {
            // With an empty queue or while the death screen is shown the method returns before the
            // clock moves, so time stands still in both cases.
            if (Waves.Count == 0 || Game.DeathScreen != null)
                return;

            // A paused clock resumes on the first frame the AI manager has no encounters and no
            // special enemies left, and that same frame goes on to advance the clock and start due
            // waves.
            if (PauseTimer)
            {
                if (Game.AIManager.Encounters.Count == 0 && Game.AIManager.SpecialEnemyCount == 0)
                {
                    PauseTimer = false;
                    WaveBar?.TimerUnpause();
                }
                else
                    return;
            }
                
            // After RingBell, dt is scaled by the time that was left to the next wave; see
            // RingBell for the numbers.
            if (SpeedUp)
                CurrentTime += dt * SpeedUpMulti;
            else
                CurrentTime += dt;

            // A while loop rather than an if, so several waves due in one frame all start in that
            // frame: pairs with an offset of 0, a large dt, or a bell speed-up that overshoots.
            while (Waves.Count > 0 && CurrentTime >= Waves[0].Time)
            {
                if (Game.AIManager.Encounters != null)
                {
                    // Running encounters not flagged CoincidesWithNext have their spawn interval
                    // lowered to the smaller of 100 and the new encounter's interval;
                    // CoincidesWithNext encounters keep theirs. Example: a running interval of
                    // 1200 drops to 100 when a wave with interval 2000 starts.
                    uint intervalSmallest = Math.Min(100, Waves[0].Encounter.SpawnInterval);
                    for (int i = 0; i < Game.AIManager.Encounters.Count; i++)
                    {
                        if (!Game.AIManager.Encounters[i].CoincidesWithNext && Game.AIManager.Encounters[i].SpawnInterval > intervalSmallest)
                            Game.AIManager.Encounters[i].UpdateInterval(intervalSmallest);
                    }
                }

                // The progress flag is set as soon as any wave starts.
                if (!Game.Player.SaveData.Progress.ClearedInitBase)
                    Game.Player.SaveData.Progress.ClearedInitBase = true;

                // From here Wave holds the started wave's WaveNo rather than the loaded count.
                Wave = Waves[0].WaveNo;
                CurrentWaveStartTime = Waves[0].Time;

                // Only raises the pause; waves already due this frame still start, and the clock
                // stops from the next Update call on.
                if (Waves[0].PauseTimer)
                    PauseTimer = true;

                // A wave with no music of its own takes over the previous track and its start
                // position, so the waves of one generated set share the song chosen by their first
                // wave; a wave with its own track becomes the new PrevCustomMusic.
                if (Waves[0].Encounter.CustomMusic == "")
                {
                    Waves[0].Encounter.CustomMusic = PrevCustomMusic;
                    Waves[0].Encounter.CustomMusicStartPos = PrevMusicPos;
                }
                else
                    PrevCustomMusic = Waves[0].Encounter.CustomMusic;

                // The music fields are filled before the encounter is handed to the AI manager.
                Game.AIManager.StartEncounter(Waves[0].Encounter);
                // Only waves numbered 100 and above are recorded, because the constructor rebuilds
                // the scripted ones from the wave count alone.
                if (Wave >= 100)
                {
                    ActiveWavesInfo.Add(Waves[0].Icon);
                    ActiveWavesInfo.Add((int)Waves[0].TimeOffset);
                    ActiveWavesInfo.Add(Waves[0].LeftSide ? 1 : 0);
                }

                // Only a wave whose single spawn entry is the zombie chicken sets the flag; mixed
                // waves do not.
                if (Waves[0].Encounter.SpawnInfo.Count == 1 && Waves[0].Encounter.SpawnInfo[0].Type == ObjectSpawnType.Character_ZombieChicken)
                {
                    AchievTrack_Eggcellent = true;
                }

                // The started wave is removed only now, so Waves[0] refers to it in every step
                // above.
                Waves.RemoveAt(0);
                // Any bell speed-up ends once the awaited wave starts.
                SpeedUp = false;
                SpeedUpMulti = 1;
                InBattle = true;
                // The bar gets the started WaveNo, the clock, the position of the current track in
                // Assets.Music and the pause state.
                WaveBar?.WaveChange(Wave, CurrentTime, Assets.Music.IndexOf(PrevCustomMusic), PauseTimer, true);

                // Refills when the queue runs dry or its final wave is within 300 of the clock. In
                // the scripted list the wizard at 15688 is the last wave, so the first generated
                // cycle is appended the moment it starts.
                if (Waves.Count == 0 || Waves[Waves.Count - 1].Time - CurrentTime <= 300)
                    GenerateWaves();

                // The next wave's tracks are prepared as soon as the current one starts, leaving
                // the whole gap for loading.
                if (Waves.Count > 0)
                    PreloadEncounterMusic(Waves[0].Encounter);
            }
        }

        /// <summary>
        /// Preloads the start and clear tracks of an encounter when they are set and not already in
        /// memory; does nothing when preloading is off in the config.
        /// </summary>
        private void PreloadEncounterMusic(Encounter encounter)
        {
            if (!Game.Config.BaseDefenceMusicPreloading) return;
            if (encounter.CustomMusic != "" && !Audio.SoundIsInMemory(encounter.CustomMusic))
                Audio.PreloadSoundBuffer(encounter.CustomMusic, true);
            if (encounter.CustomMusicOnClear != "" && !Audio.SoundIsInMemory(encounter.CustomMusicOnClear))
                Audio.PreloadSoundBuffer(encounter.CustomMusicOnClear, true);
        }

        /// <summary>
        /// Lets the player call the next wave early, but only when waves remain and no enemies or
        /// special enemies are alive.
        /// </summary>
        public void RingBell()
        {
            if (Waves.Count == 0 || Game.AIManager.EnemyCount > 0 || Game.AIManager.SpecialEnemyCount > 0)
                return;

            SpeedUp = true;

            // The multiplier equals the time left, so the remaining wait shrinks to about one unit
            // of dt: with 120 left, CurrentTime gains 120 per unit of dt and the wave starts once
            // dt has summed to 1.
            SpeedUpMulti = Waves[0].Time - CurrentTime;

            WaveBar.SpeedChange(SpeedUp, SpeedUpMulti, true);
        }

        /// <summary>
        /// True when the next wave starts within timeDiff (28 by default) of the clock, including a
        /// wave already due; false with an empty queue.
        /// </summary>
        public bool WaveSoon(float timeDiff = 28)
        {
            if (Waves.Count == 0)
                return false;

            return (Waves[0].Time - CurrentTime) <= timeDiff;
        }

        //Waves 0-100
        //Boss at 19, 39, 59, 79

        private void GenerateWaves()
        {
            // Appends waves from the current position in a 100-wave cycle up to its end. From
            // position 0 it adds 18 random waves, a bat wave at 18, the machete boss at 19, 19
            // random waves before each of the fisherman (39) and glutton (59), the Goliath pair at
            // 79 and 80, 18 random waves and the wizard at 99, 100 waves in all. The position is
            // computed once, before any wave is added.
            int waveInCycle = WaveTotalCount % 100;
            // The boss side flips every 100 waves: 100 to 199 give 1.x, so true, while 200 to 299
            // give 2.x % 2 = 0.x, so false; each boss uses this value or its opposite.
            bool leftSide = (float)WaveTotalCount / 100 % 2 >= 1;

            // Each size argument subtracts how far into its stretch the cycle already is, so a
            // mid-cycle resume fills only the rest; the flag gives the first set a long opening
            // break only when the stretch is entered at its start.
            if (waveInCycle < 18)
                GenerateSetOfWaves(18 - waveInCycle, waveInCycle == 0);

            // Repeats the scripted bat wave WaveNo 18 and leads into the boss; its
            // CoincidesWithNext keeps Update from lowering its spawn interval when the boss starts
            // 45 later.
            if (waveInCycle <= 18)
            {
                SpawnWave wave = AddWave(ICON_BAT, !leftSide, 600);
                wave.Encounter.CustomMusic = Assets.Music_Battle01;
                wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = 100, Max = 60, GroupChance = 7, GroupSize = new MinMax(2, 4) } };
                wave.Encounter.ForceSpawnAmount = 20;
                wave.Encounter.MinEnemies = 30;
                wave.Encounter.SpawnInterval = 2000;
                wave.Encounter.CoincidesWithNext = true;
            }

            if (waveInCycle <= 19)
            {
                // The machete boss starts 45 after the bat wave. PauseTimer freezes the clock
                // until the AI manager is clear again, and CustomMusicOnClear names the track for
                // after it is cleared.
                SpawnWave wave = AddWave(ICON_BOSS_MACHETE_SLINGER, !leftSide, 45);
                wave.Encounter.CustomMusic = Assets.Music_Boss;
                wave.Encounter.CustomMusicOnClear = Assets.Music_Roam2;
                wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_MacheteSlinger, Amount = 1 } };
                wave.PauseTimer = true;
            }

            // At position 20 or below this adds the full 19 waves with an opening break; at
            // position 28 it adds 19 - 8 = 11 and no break.
            if (waveInCycle < 39) GenerateSetOfWaves(19 - (waveInCycle > 20 ? waveInCycle - 20 : 0), waveInCycle <= 20);

            if (waveInCycle <= 39)
            {
                // The fisherman spawns at half the level's height through OverrideSpawnY, as do
                // the glutton and the wizard.
                SpawnWave wave = AddWave(ICON_BOSS_FISHERMAN, leftSide, 600);
                wave.Encounter.CustomMusic = Assets.Music_Fisherman;
                wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Fisherman, Amount = 1, OverrideSpawnY = true, SpawnAtY = (Game.Level.Boundaries.Top + (Game.Level.Boundaries.Height / 2f)) } };
                wave.PauseTimer = true;
            }

            // Same pattern for the stretch before the glutton, positions 40 to 58.
            if (waveInCycle < 59) GenerateSetOfWaves(19 - (waveInCycle > 40 ? waveInCycle - 40 : 0), waveInCycle <= 40);

            if (waveInCycle <= 59)
            {
                SpawnWave wave = AddWave(ICON_BOSS_GLUTTON, leftSide, 600);
                wave.Encounter.CustomMusic = Assets.Music_Glutton;
                wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_FatBoss, Amount = 1, OverrideSpawnY = true, SpawnAtY = (Game.Level.Boundaries.Top + (Game.Level.Boundaries.Height / 2f)) } };
                wave.PauseTimer = true;
            }

            // Same pattern for the stretch before the Goliath, positions 60 to 78.
            if (waveInCycle < 79) GenerateSetOfWaves(19 - (waveInCycle > 60 ? waveInCycle - 60 : 0), waveInCycle <= 60);

            if (waveInCycle <= 79)
            {
                SpawnWave wave;
                // The Goliath wave mixes the default zombie entry at index 0 with a Goliath at
                // index 1 through SpawnChances {0, 1} and is flagged StopOnSpecialsCleared. A
                // zombie wave follows 12 later and carries the PauseTimer, so the clock stops only
                // once both have started.
                wave = AddWave(ICON_BOSS_GOLIATH, !leftSide, 600);
                wave.Encounter.CustomMusic = Assets.Music_Goliath;
                wave.Encounter.SpawnChances = new List<int>() { 0, 1 };
                wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Goliath, Amount = 1 });
                wave.Encounter.SpawnInterval = 2500;
                wave.Encounter.MinEnemies = 8;
                wave.Encounter.ForceSpawnAmount = 8;
                wave.Encounter.SpawnInfo[0].Amount = 300;
                wave.Encounter.SpawnInfo[0].Max = 32;
                wave.Encounter.SpawnInfo[0].Amount = 300;
                wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 8);
                wave.Encounter.SpawnInfo[0].GroupChance = 9;
                wave.Encounter.StopOnSpecialsCleared = true;
                wave.Encounter.CoincidesWithNext = true;

                // The companion has its own WaveNo, which is why the last stretch below is one
                // wave shorter than the others.
                wave = AddWave(ICON_ZOMBIES, leftSide, 12);
                wave.Encounter.MinEnemies = 8;
                wave.Encounter.SpawnInterval = 2500;
                wave.Encounter.SpawnInfo[0].Amount = 300;
                wave.Encounter.SpawnInfo[0].Max = 32;
                wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 8);
                wave.Encounter.SpawnInfo[0].GroupChance = 9;
                wave.Encounter.StopOnSpecialsCleared = true;
                wave.PauseTimer = true;
            }

            // The last stretch is 18 waves from position 81, ending at 98 just before the wizard.
            if (waveInCycle < 99) GenerateSetOfWaves(18 - (waveInCycle > 81 ? waveInCycle - 81 : 0), waveInCycle <= 81);

            {
                // The wizard has no CustomMusic, so Update gives it the previous track; when the
                // call began at a cycle start it closes the cycle and leaves WaveTotalCount at the
                // next multiple of 100.
                SpawnWave wave = AddWave(ICON_BOSS_WIZARD, !leftSide, 600);
                wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Wizard, Amount = 1, OverrideSpawnY = true, SpawnAtY = (Game.Level.Boundaries.Top + (Game.Level.Boundaries.Height / 2f)) } };
                wave.PauseTimer = true;
                wave.Encounter.CustomMusicOnClear = Assets.Music_Roam3;
            }
        }

        /// <summary>
        /// Generate waves for Rounds 100+
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="breakAtStart"></param>
        /// <param name="preset"></param>
        private void GenerateSetOfWaves(int amount = 0, bool breakAtStart = false, List<int> preset = null)
        {
            // Difficulty stage from the count before this call adds anything: 0 for the first
            // generated cycle at 100, 0.5 at 150, 1 at 200. Every wave of one call shares it.
            float scalingStage = (WaveTotalCount - 100) / 100f;
            //We multiply count, max and interval with these
            float linearScaling = 1 + Math.Min((scalingStage / 8), 1);

            // linearScaling above runs from 1 at stage 0 up to its ceiling of 2, reached at stage
            // 8 (count 900); stage 2 gives 1.25. Rare waves are drawn evenly from these six types.
            List<byte> rareWaveCandidates = new List<byte>() { ICON_WEREWOLF, ICON_CRUSHER, ICON_SPITTER, ICON_SHROOM, ICON_CHICKEN, ICON_BAT };
            // Weighted pool for ordinary waves: each icon appears as many times as its weight, so
            // a uniform index picks icons in proportion. At stage 0 it holds 4 single zombie, 12
            // zombies, 5 more zombies, 3 skeleton, 5 skeletons, 4 mod zombie and 1 mod zombies, 34
            // entries.
            List<byte> rareWaveIncremental = new List<byte>();
            // The single-zombie weight falls from 4 to 2 at stage 0.5 and to 1 from stage 1 on.
            int rareWaveChanceScaling = 4;
            if (scalingStage >= 0.5f)
                rareWaveChanceScaling = 2;
            if (scalingStage >= 1f)
                rareWaveChanceScaling = 1;
            for (int i = 0; i < rareWaveChanceScaling; i++)
                rareWaveIncremental.Add(ICON_ZOMBIE);

            for (int i = 0; i < 12; i++)
                rareWaveIncremental.Add(ICON_ZOMBIES);

            // From stage 1 the big horde gains one weight and the lone skeleton loses one.
            int mzWeight = scalingStage >= 1f ? 6 : 5;
            for (int i = 0; i < mzWeight; i++)
                rareWaveIncremental.Add(ICON_MORE_ZOMBIES);

            int mzsWeight = scalingStage >= 1f ? 2 : 3;
            for (int i = 0; i < mzsWeight; i++)
                rareWaveIncremental.Add(ICON_SKELETON);

            // Math.Round rounds halves to even by default, so stage 0.5 adds 0 and stage 1.5 adds
            // 2 to each of these three weights.
            int sWeight = 5 + (int)Math.Round(scalingStage);
            for (int i = 0; i < sWeight; i++)
                rareWaveIncremental.Add(ICON_SKELETONS);

            int skWeight = 4 + (int)Math.Round(scalingStage);
            for (int i = 0; i < skWeight; i++)
                rareWaveIncremental.Add(ICON_MODZOMBIE);

            int skWeight2 = 1 + (int)Math.Round(scalingStage);
            for (int i = 0; i < skWeight2; i++)
                rareWaveIncremental.Add(ICON_MODZOMBIES);

            // Number of rare waves in a row; exactly one changes the odds of the next draw.
            int currentForceRareWaveSpawn = 0;
            bool customMusicAdded = false;
            // Side of the last wave created, flipped by the draws below; it starts as true.
            bool repeatWaveSide = true;

            //Create amount of wave sets
            if (preset != null) amount = preset.Count / 3;
            // Each pass builds one set; the set's first wave gets a longer gap and its own battle
            // track, and the rest inherit that track in Update.
            while (amount > 0)
            {
                int waveSetCount = 0;

                if (preset == null)
                {
                    //Create set of waves that repeat n amount of times on the same side 
                    waveSetCount = Math.Min(Utils.RandomInt(2, 5), amount);
                    // The set size is a draw with bounds 2 and 5, cut to what is left; if that
                    // would leave exactly one wave, the set takes it too: with 5 left and a draw
                    // of 4 the set takes all 5.
                    if (amount - waveSetCount == 1)
                        waveSetCount++;

                    amount -= waveSetCount;
                }
                else
                {
                    // A preset is rebuilt as a single set holding all of its triples.
                    waveSetCount = amount;
                    amount = 0;
                }

                for (int i = 0; i < waveSetCount; i++)
                {
                    bool isBaseWave = true;

                    int waveId = 0;
                    int waveTimeOffset = 0;

                    // Random path; the Count check also sends an exhausted preset here.
                    if (preset == null || preset.Count < 3)
                    {
                        // Right after one rare wave, a base wave needs RandomInt(0, 2) to return
                        // 0, so another rare wave becomes more likely; otherwise the wave is base
                        // unless RandomInt(0, 9) returns 0.
                        if (currentForceRareWaveSpawn == 1)
                            isBaseWave = Utils.RandomInt(0, 2) == 0;
                        else
                            isBaseWave = Utils.RandomInt(0, 9) != 0;
                        //if new wave has a chance of being a rare wave, generate rare one
                        if (!isBaseWave && Waves.Count > 0 && Waves[Waves.Count - 1].Icon == ICON_CHICKEN && customMusicAdded && Utils.RandomInt(0, 2) != 0)
                            waveId = ICON_CHICKEN;
                        else
                            waveId = isBaseWave ? rareWaveIncremental[Utils.RandomInt(0, rareWaveIncremental.Count - 1)] : rareWaveCandidates[Utils.RandomInt(0, rareWaveCandidates.Count - 1)];


                        //Wave timings
                        if (breakAtStart)
                        {
                            // The opening break after entering a stretch is a multiple of 60 drawn
                            // with bounds 8 and 15, far longer than gaps inside a set; clearing
                            // breakAtStart limits it to the call's first wave.
                            waveTimeOffset = Utils.RandomInt(8, 15) * 60;
                            breakAtStart = false;
                        }
                        else if (i == 0)
                            waveTimeOffset = Utils.RandomInt(6, 10) * 60;
                        else
                        {
                            // Waves after the first in a set get offsets drawn in the tens,
                            // against the multiples of 60 used for first waves.
                            if (customMusicAdded && Waves.Count > 0 && Waves[Waves.Count - 1].Icon == waveId)
                                waveTimeOffset = Utils.RandomInt(0, 2) == 0 ? 0 : Utils.RandomInt(5, 30);
                            else if (customMusicAdded)
                                waveTimeOffset = Utils.RandomInt(0, 9) == 0 ? 0 : Utils.RandomInt(8, 60);
                            else
                                waveTimeOffset = Utils.RandomInt(20, 80);
                        }

                        //Left or right side
                        if ((i == 0 && Utils.RandomInt(0, 1) == 0) || (i != 0 && Utils.RandomInt(0, 9) != 0))
                            repeatWaveSide = !repeatWaveSide;
                    }
                    else
                    {
                        // A preset triple is icon, offset and side, where 1 means left; it is
                        // consumed from the front of the list.
                        waveId = preset[0];
                        waveTimeOffset = preset[1];
                        repeatWaveSide = (preset[2] == 1);

                        preset.RemoveRange(0, 3);

                        // With no draw to go by, base status comes from the icon: 1 to 3 and 10 to
                        // 13 are base, the same icons as the weighted pool.
                        isBaseWave = waveId <= ICON_MORE_ZOMBIES || (waveId >= ICON_SKELETON && waveId <= ICON_MODZOMBIES);
                    }

                    // Only icon, offset and side come from a preset; all stats below are drawn
                    // afresh, so a resumed wave can differ in size from the one that was saved.
                    SpawnWave wave = AddWave(waveId, repeatWaveSide, waveTimeOffset);

                    //Assign music to wave set
                    if (i == 0)
                    {
                        // The set's first wave picks its track: Mayhem is possible when a base big
                        // horde or mod-zombie pair opens a set of two or more, otherwise Battle01
                        // or Battle02 by coin.
                        if (isBaseWave && waveSetCount >= 2 && (waveId == ICON_MORE_ZOMBIES || waveId == ICON_MODZOMBIES) && Utils.RandomInt(0, 2) == 0)
                            wave.Encounter.CustomMusic = Assets.Music_Mayhem;
                        else
                            wave.Encounter.CustomMusic = Utils.RandomInt(0, 1) == 0 ? Assets.Music_Battle01 : Assets.Music_Battle02;
                    }

                    // Per-type stats drawn over fixed ranges; most cases retune the SpawnInfo[0]
                    // entry a new SpawnWave already holds, while others replace the whole list.
                    switch (waveId)
                    {
                        case ICON_ZOMBIE:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(600, 1800);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(8, 14);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(0, 6);
                            wave.Encounter.SpawnInfo[0].Amount = Utils.RandomInt(45, 65);
                            wave.Encounter.SpawnInfo[0].Max = Utils.RandomInt(15, 35);
                            wave.Encounter.SpawnInfo[0].GroupSize.Max = Utils.RandomInt(4, 8);
                            wave.Encounter.SpawnInfo[0].GroupChance = Utils.RandomInt(4, 7);
                            break;
                        case ICON_ZOMBIES:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(500, 1500);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(10, 18);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(0, 6);
                            wave.Encounter.SpawnInfo[0].Amount = Utils.RandomInt(70, 110);
                            wave.Encounter.SpawnInfo[0].Max = Utils.RandomInt(25, 50);
                            wave.Encounter.SpawnInfo[0].GroupSize.Max = Utils.RandomInt(6, 14);
                            wave.Encounter.SpawnInfo[0].GroupChance = Utils.RandomInt(4, 7);
                            break;
                        case ICON_MORE_ZOMBIES:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(400, 1200);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(15, 25);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(0, 6);
                            wave.Encounter.SpawnInfo[0].Amount = Utils.RandomInt(125, 200);
                            wave.Encounter.SpawnInfo[0].Max = Utils.RandomInt(45, 80);
                            wave.Encounter.SpawnInfo[0].GroupSize.Max = Utils.RandomInt(6, 14);
                            wave.Encounter.SpawnInfo[0].GroupChance = Utils.RandomInt(8, 9);
                            break;
                        // Skeleton waves replace the default entry with a small skeleton pack and
                        // draw an upper bound for SkeletonRiseChance.
                        case ICON_SKELETON:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(800, 2500);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(3, 5);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(2, 5);
                            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = Utils.RandomInt(18, 32), Max = Utils.RandomInt(10, 16), GroupChance = Utils.RandomInt(2, 3),GroupSize = new MinMax(2,3) } };
                            wave.Encounter.SkeletonRiseChance = new MinMax(0, Utils.RandomInt(1, 3));
                            break;
                        case ICON_SKELETONS:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(800, 2500);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(4, 10);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(2, 5);
                            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = Utils.RandomInt(40, 60), Max = Utils.RandomInt(28, 40), GroupChance = Utils.RandomInt(3, 4), GroupSize = new MinMax(2, 3) } };
                            wave.Encounter.SkeletonRiseChance = new MinMax(0, Utils.RandomInt(3, 9));
                            break;
                        // The armoured entry is added after the default one; a coin either keeps
                        // both with SpawnChances naming entry 0 twice and entry 1 once, or removes
                        // the default so only armoured zombies remain, now at index 0.
                        case ICON_MODZOMBIE:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(1000, 3000);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(4, 7);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(0, 2);
                            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModdedPlusArmour, Amount = Utils.RandomInt(15, 30), Max = Utils.RandomInt(8, 15), GroupSize = new MinMax(2, 3), GroupChance = Utils.RandomInt(3, 6) });
                            if (Utils.RandomInt(0, 1) == 0)
                                wave.Encounter.SpawnChances = new List<int>() { 0, 0, 1 };
                            else
                                wave.Encounter.SpawnInfo.RemoveAt(0);
                            break;
                        case ICON_MODZOMBIES:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(1500, 3000);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(5, 8);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(0, 2);
                            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModdedPlusArmour, Amount = Utils.RandomInt(40, 60), Max = Utils.RandomInt(12, 35), GroupSize = new MinMax(2,5), GroupChance = Utils.RandomInt(6, 8) });
                            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 1 };
                            break;
                        // A hugger entry is added; the set's first wave and most later ones keep
                        // the default entry as a large horde with groups of at least 5 and
                        // SpawnChances naming it four times to the huggers' once, otherwise only
                        // huggers remain.
                        case ICON_WEREWOLF:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(2500, 6000);
                            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = Utils.RandomInt(3, 8), Max = Utils.RandomInt(2, 4) });
                            if (i == 0 || Utils.RandomInt(0, 5) != 0)
                            {
                                wave.Encounter.SpawnInfo[0].Amount = Utils.RandomInt(15, 30);
                                wave.Encounter.SpawnInfo[0].Max = Utils.RandomInt(15, 30);
                                wave.Encounter.SpawnInfo[0].GroupChance = Utils.RandomInt(7, 8);
                                wave.Encounter.SpawnInfo[0].GroupSize.Min = 5;
                                wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 1 };
                                wave.Encounter.MinEnemies = (uint)Utils.RandomInt(2, 4);
                            }
                            else
                            {
                                wave.Encounter.SpawnInfo.RemoveAt(0);
                                wave.Encounter.MinEnemies = (uint)Utils.RandomInt(1, 2);
                            }
                            break;
                        // The default horde is kept alongside the crushers, which SpawnChances
                        // names once for every five horde entries; no ForceSpawnAmount is set
                        // here.
                        case ICON_CRUSHER:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(2000, 5000);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(1, 3);
                            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Crusher, Amount = Utils.RandomInt(2, 6), Max = Utils.RandomInt(1, 3) });
                            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 1 };
                            wave.Encounter.SpawnInfo[0].Amount = Utils.RandomInt(20, 40);
                            wave.Encounter.SpawnInfo[0].Max = Utils.RandomInt(8, 25);
                            wave.Encounter.SpawnInfo[0].GroupSize.Max = Utils.RandomInt(5, 7);
                            wave.Encounter.SpawnInfo[0].GroupChance = Utils.RandomInt(3, 9);
                            break;
                        // Spitter, shroom, chicken and bat waves replace the default entry with a
                        // single entry of their own type.
                        case ICON_SPITTER:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(1000, 5000);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(1, 3);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(2, 4);
                            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = Utils.RandomInt(4, 16), Max = Utils.RandomInt(4, 10) } };
                            break;
                        case ICON_SHROOM:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(1000, 5000);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(2, 6);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(2, 4);
                            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = Utils.RandomInt(6, 25), Max = Utils.RandomInt(4, 18), GroupChance = Utils.RandomInt(3, 5),GroupSize = new MinMax(2, Utils.RandomInt(2, 4)) } };
                            break;
                        case ICON_CHICKEN:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(600, 2000);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(5, 12);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(4, 8);
                            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = Utils.RandomInt(30, 65), Max = Utils.RandomInt(8, 14) } };
                            break;
                        case ICON_BAT:
                            wave.Encounter.SpawnInterval = (uint)Utils.RandomInt(1000, 3000);
                            wave.Encounter.MinEnemies = (uint)Utils.RandomInt(8, 30);
                            wave.Encounter.ForceSpawnAmount = Utils.RandomInt(8, 20);
                            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = Utils.RandomInt(30, 100), Max = Utils.RandomInt(10, 60), GroupChance = Utils.RandomInt(6, 8), GroupSize = new MinMax(2, Utils.RandomInt(3, 6)) } };
                            break;
                    }

                    // Scaling is skipped at stage 0, the first generated cycle.
                    if (scalingStage > 0)
                    {
                        // The subtraction runs in float, so the unsigned interval cannot wrap: at
                        // stage 2, 1000 * 0.5 = 500 comes off, 1500 becomes 1000, and 600 would
                        // become 100 but is held at 300. Intervals of 300 or less are left alone.
                        if (wave.Encounter.SpawnInterval > 300) wave.Encounter.SpawnInterval = (uint)Math.Max(wave.Encounter.SpawnInterval - (1000 * (scalingStage / 4)), 300);

                        for (int j = 0; j < wave.Encounter.SpawnInfo.Count; j++)
                        {
                            // For example, an Amount of 100 at a multiplier of 1.25 becomes 125.
                            // Max is scaled from its own value in the same way and capped at 80.
                            wave.Encounter.SpawnInfo[j].Amount = (int)Math.Ceiling(wave.Encounter.SpawnInfo[j].Amount * linearScaling);
                            wave.Encounter.SpawnInfo[j].Max = (int)Math.Min(Math.Ceiling(wave.Encounter.SpawnInfo[j].Max * linearScaling), 80);
                        }

                        // Werewolf and crusher waves keep their drawn MinEnemies and
                        // ForceSpawnAmount; for the others MinEnemies is capped at 70 and
                        // ForceSpawnAmount at 50, so a MinEnemies of 18 at 1.25 becomes 23.
                        if (waveId != ICON_WEREWOLF && waveId != ICON_CRUSHER)
                        {
                            wave.Encounter.MinEnemies = (uint)Math.Min(Math.Ceiling((float)wave.Encounter.MinEnemies * linearScaling), 70);
                            wave.Encounter.ForceSpawnAmount = (int)Math.Min(Math.Ceiling(wave.Encounter.ForceSpawnAmount * linearScaling), 50);
                        }
                    }

                    // The wave gets CoincidesWithNext unless RandomInt(0, 3) returns 0; Update
                    // then leaves this encounter's spawn interval alone when the next wave starts.
                    if (!customMusicAdded && Utils.RandomInt(0, 3) != 0)
                    {
                        wave.Encounter.CoincidesWithNext = true;
                        customMusicAdded = true;
                    }
                    customMusicAdded = false;

                    // The streak counter is read by the next wave's base or rare draw.
                    if (isBaseWave)
                        currentForceRareWaveSpawn = 0;
                    else
                        currentForceRareWaveSpawn++;

                }
            }
        }

        /// <summary>
        /// Builds the 100 scripted waves, WaveNo 0 to 99, with fixed stats, sides and gaps,
        /// starting times from zero. It resets the list and WaveTotalTime but not WaveTotalCount,
        /// so the numbering depends on the constructor having zeroed it first.
        /// </summary>
        private void SetupWaves()
        {
            Waves = new List<SpawnWave>();

            WaveTotalTime = 0;

            //Wave 1
            SpawnWave wave = AddWave(ICON_ZOMBIE, true, 300);
            // The first wave starts at 300; its Battle01 track is inherited by the following waves
            // until one sets its own.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;

            //Wave 2
            //30 seconds later
            wave = AddWave(ICON_ZOMBIES, false, 30);
            // Wave 2 at 330 retunes the default zombie entry rather than replacing it, as most
            // zombie waves here do.
            wave.Encounter.MinEnemies = 12;
            wave.Encounter.SpawnInterval = 500;
            wave.Encounter.SpawnInfo[0].Amount = 80;
            wave.Encounter.SpawnInfo[0].Max = 50;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 14;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;

            //Wave 3
            //45 seconds later
            //Werewolf...
            //Push1
            wave = AddWave(ICON_WEREWOLF, true, 45);
            // Wave 3 at 375 adds a hugger entry; SpawnChances names the default entry seven times
            // to the huggers' once.
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 3, Max = 2 });
            wave.Encounter.SpawnInterval = 3500;

            //Wave 4
            //480 seconds
            wave = AddWave(ICON_ZOMBIES, true, 480);
            // Wave 4 at 855 after a gap of 480; its CoincidesWithNext keeps its spawn interval
            // when wave 5 starts.
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 500;
            wave.Encounter.SpawnInfo[0].Amount = 100;
            wave.Encounter.SpawnInfo[0].Max = 60;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 14;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 5
            //30 seconds later
            wave = AddWave(ICON_ZOMBIE, false, 30);
            // Wave 5 at 885; a save that beat five waves resumes relative to this start.
            wave.Encounter.MinEnemies = 5;
            wave.Encounter.SpawnInterval = 500;
            wave.Encounter.SpawnInfo[0].Amount = 50;
            wave.Encounter.SpawnInfo[0].Max = 25;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 5;

            //Wave 6
            //45 seconds later
            //Chickens
            wave = AddWave(ICON_CHICKEN, true, 45);
            // Wave 6 at 930 sets Battle01 again, which then passes to the following waves.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 30, Max = 12 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 1000;

            //Wave 7
            //300 seconds later
            //Werewolf...
            //Push2
            wave = AddWave(ICON_WEREWOLF, false, 300);
            // Wave 7 at 1230.
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 5, Max = 3 });
            wave.Encounter.SpawnInfo[0].Amount = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 6;
            wave.Encounter.SpawnInfo[0].GroupChance = 3;

            //Wave 8
            //60 seconds later
            //Huge horde
            //Push3
            wave = AddWave(ICON_MORE_ZOMBIES, true, 60);
            // Wave 8 at 1290 switches to the Mayhem track.
            wave.Encounter.CustomMusic = Assets.Music_Mayhem;
            wave.Encounter.MinEnemies = 25;
            wave.Encounter.SpawnInterval = 500;
            wave.Encounter.SpawnInfo[0].Amount = 180;
            wave.Encounter.SpawnInfo[0].Max = 80;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 14);
            wave.Encounter.SpawnInfo[0].GroupChance = 9;

            //Wave 9
            //70 seconds later
            wave = AddWave(ICON_ZOMBIES, false, 70);
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 800;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 14;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;
            // Wave 9 at 1360 is flagged CoincidesWithNext, and wave 10 has offset 0, so both start
            // at 1360 in the same frame.
            wave.Encounter.CoincidesWithNext = true;

            //Wave 10
            wave = AddWave(ICON_ZOMBIES, true, 0);
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 800;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 14;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;

            //Wave 11
            //480 seconds later
            wave = AddWave(ICON_ZOMBIE, true, 480);
            // Wave 11 at 1840 after a gap of 480.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SpawnInfo[0].Amount = 50;
            wave.Encounter.SpawnInfo[0].Max = 50;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;

            //Wave 12
            //30 seconds later
            //Chickens...
            wave = AddWave(ICON_CHICKEN, true, 30);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 50, Max = 10 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 1200;
            // Waves 12 and 13 are both at 1870; each has only the chicken entry, so either sets
            // the achievement flag.
            wave.Encounter.CoincidesWithNext = true;

            //Wave 13
            wave = AddWave(ICON_CHICKEN, false, 0);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 50, Max = 10 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 1200;

            //Wave 14
            //45 seconds later
            //zombs again...
            wave = AddWave(ICON_ZOMBIE, false, 45);
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SpawnInfo[0].Amount = 40;
            wave.Encounter.SpawnInfo[0].Max = 50;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            // Wave 14 at 1915, followed by huggers 20 later at 1935.
            wave.Encounter.CoincidesWithNext = true;

            //Wave 15 - huggers
            //20 more seconds
            wave = AddWave(ICON_WEREWOLF, false, 20);
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 2, Max = 2 });
            wave.Encounter.SpawnInfo[0].Amount = 20;

            //Wave 16
            //480 seconds later
            wave = AddWave(ICON_ZOMBIES, true, 480);
            // Wave 16 at 2415 with Battle02, and wave 17 also at 2415 through offset 0.
            wave.Encounter.CustomMusic = Assets.Music_Battle02;
            wave.Encounter.MinEnemies = 30;
            wave.Encounter.SpawnInterval = 600;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 50;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 17
            wave = AddWave(ICON_ZOMBIE, false, 0);
            wave.Encounter.MinEnemies = 8;
            wave.Encounter.SpawnInterval = 1200;
            wave.Encounter.SpawnInfo[0].Amount = 40;
            wave.Encounter.SpawnInfo[0].Max = 20;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 5;
            wave.Encounter.SpawnInfo[0].GroupChance = 5;

            //Wave 18
            //Ramp up starting points wave 1
            //40 seconds later
            wave = AddWave(ICON_BAT, false, 40);
            // Wave 18 at 2455.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = 50, Max = 30, GroupChance = 7, GroupSize = new MinMax(2, 4) } };
            wave.Encounter.ForceSpawnAmount = 15;
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 2000;

            //Wave 19
            //Ramp up starting points wave 2
            //600 seconds later
            wave = AddWave(ICON_BAT, true, 600);
            // Wave 19 at 3055 is WaveNo 18, the bat wave GenerateWaves repeats at position 18 of
            // each cycle.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = 100, Max = 60, GroupChance = 7, GroupSize = new MinMax(2, 4) } };
            wave.Encounter.ForceSpawnAmount = 20;
            wave.Encounter.MinEnemies = 30;
            wave.Encounter.SpawnInterval = 2000;
            wave.Encounter.CoincidesWithNext = true;


            //Wave 20
            //Boss 1
            //45 seconds later
            wave = AddWave(ICON_BOSS_MACHETE_SLINGER, true, 45);
            // Boss 1 at 3100 is WaveNo 19; its PauseTimer freezes the clock until the AI manager
            // is clear, and Roam2 is named for after it is cleared.
            wave.Encounter.CustomMusic = Assets.Music_Boss;
            wave.Encounter.CustomMusicOnClear = Assets.Music_Roam2;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_MacheteSlinger, Amount = 1 } };
            wave.PauseTimer = true;

            //Wave 21
            //600 seconds later
            wave = AddWave(ICON_ZOMBIES, false, 600);
            // Wave 21 at 3700 after a gap of 600.
            wave.Encounter.CustomMusic = Assets.Music_Battle02;
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 600;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 22
            //20 seconds later
            wave = AddWave(ICON_CRUSHER, true, 20);
            // Wave 22 at 3720 keeps only crushers because the list is replaced.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Crusher, Amount = 3, Max = 2 } };
            wave.Encounter.SpawnInterval = 4000;

            //Wave 23
            wave = AddWave(ICON_ZOMBIE, false, 30);
            wave.Encounter.MinEnemies = 10;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SpawnInfo[0].Amount = 40;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 6;
            wave.Encounter.SpawnInfo[0].GroupChance = 5;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 24
            wave = AddWave(ICON_CRUSHER, false, 300);
            // Wave 24 at 4050.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Crusher, Amount = 3, Max = 2 } };
            wave.Encounter.SpawnInterval = 2000;

            //Wave 25
            //50 seconds later
            wave = AddWave(ICON_SHROOM, true, 50);
            // Wave 25 at 4100.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = 8, Max = 3, GroupChance = 4, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.ForceSpawnAmount = 2;
            wave.Encounter.SpawnInterval = 5000;

            //Wave 26
            wave = AddWave(ICON_ZOMBIES, false, 50);
            wave.Encounter.MinEnemies = 22;
            wave.Encounter.SpawnInterval = 800;
            wave.Encounter.SpawnInfo[0].Amount = 80;
            wave.Encounter.SpawnInfo[0].Max = 55;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 27 
            wave = AddWave(ICON_WEREWOLF, false, 20);
            // Wave 27 at 4170.
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 3, Max = 3 });
            wave.Encounter.SpawnInfo[0].Amount = 30;
            wave.Encounter.SpawnInfo[0].Max = 55;

            //Wave 28
            //60 seconds later
            wave = AddWave(ICON_BAT, true, 60);
            // Waves 28 and 29 form a bat pair, both at 4230.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = 50, Max = 40, GroupChance = 7, GroupSize = new MinMax(2, 4) } };
            wave.Encounter.ForceSpawnAmount = 20;
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 2000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 29
            wave = AddWave(ICON_BAT, false, 0);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = 50, Max = 40, GroupChance = 7, GroupSize = new MinMax(2, 4) } };
            wave.Encounter.ForceSpawnAmount = 20;
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 2000;

            //Wave 30 - crushers
            //480 secs later
            wave = AddWave(ICON_CRUSHER, true, 480);
            // Wave 30 at 4710 mixes the horde and crushers, the horde named four times to the
            // crushers' once.
            wave.Encounter.CustomMusic = Assets.Music_Battle02;
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Crusher, Amount = 4, Max = 2 });
            wave.Encounter.SpawnInfo[0].Amount = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 6;
            wave.Encounter.SpawnInfo[0].GroupChance = 3;
            wave.Encounter.SpawnInfo[0].Max = 25;
            wave.Encounter.SpawnInterval = 2000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 31
            wave = AddWave(ICON_ZOMBIES, false, 5);
            // Wave 31 follows only 5 later, at 4715.
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SpawnInfo[0].Amount = 80;
            wave.Encounter.SpawnInfo[0].Max = 45;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;

            //Wave 32
            wave = AddWave(ICON_ZOMBIES, true, 60);
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 800;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 60;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 10;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 33
            wave = AddWave(ICON_CHICKEN, true, 25);
            // Wave 33 at 4800.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 60, Max = 12 } };
            wave.Encounter.ForceSpawnAmount = 6;
            wave.Encounter.SpawnInterval = 2000;

            //Wave 34 - shrooms
            wave = AddWave(ICON_SHROOM, false, 80);
            // Wave 34 at 4880 and wave 35 at 4892.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = 16, Max = 16, GroupChance = 6, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.ForceSpawnAmount = 3;
            wave.Encounter.SpawnInterval = 4000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 35
            wave = AddWave(ICON_SHROOM, true, 12);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = 5, Max = 5, GroupChance = 6, GroupSize = new MinMax(2) } };
            wave.Encounter.ForceSpawnAmount = 3;
            wave.Encounter.SpawnInterval = 4000;

            //Wave 36
            //480 seconds later
            wave = AddWave(ICON_MORE_ZOMBIES, true, 480);
            // Wave 36 at 5372.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.MinEnemies = 25;
            wave.Encounter.SpawnInterval = 500;
            wave.Encounter.SpawnInfo[0].Amount = 180;
            wave.Encounter.SpawnInfo[0].Max = 80;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 14);
            wave.Encounter.SpawnInfo[0].GroupChance = 8;

            //Wave 37
            wave = AddWave(ICON_CRUSHER, false, 75);
            // Wave 37 at 5447.
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Crusher, Amount = 6, Max = 3 });
            wave.Encounter.SpawnInfo[0].Amount = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 6;
            wave.Encounter.SpawnInfo[0].GroupChance = 3;
            wave.Encounter.SpawnInfo[0].Max = 25;
            wave.Encounter.SpawnInterval = 2000;

            //Wave 38
            //50 seconds later
            wave = AddWave(ICON_ZOMBIES, true, 50);
            // Wave 38 at 5497.
            wave.Encounter.MinEnemies = 8;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SpawnInfo[0].Amount = 100;
            wave.Encounter.SpawnInfo[0].Max = 60;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 12;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 39
            //Chicken
            wave = AddWave(ICON_CHICKEN, false, 20);
            // Wave 39 at 5517.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 45, Max = 12 } };
            wave.Encounter.ForceSpawnAmount = 5;
            wave.Encounter.SpawnInterval = 1200;

            //Wave 40
            //Boss 2
            wave = AddWave(ICON_BOSS_FISHERMAN, false, 480);
            // Boss 2 at 5997 is WaveNo 39 and pauses the clock like the other bosses.
            wave.Encounter.CustomMusic = Assets.Music_Fisherman;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Fisherman, Amount = 1, OverrideSpawnY = true, SpawnAtY = (Game.Level.Boundaries.Top + (Game.Level.Boundaries.Height / 2f)) } };
            wave.PauseTimer = true;

            //Wave 41
            wave = AddWave(ICON_ZOMBIES, true, 600);
            // Wave 41 at 6597 after a gap of 600.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 600;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;

            //Wave 42
            wave = AddWave(ICON_ZOMBIE, true, 40);
            wave.Encounter.MinEnemies = 10;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SpawnInfo[0].Amount = 50;
            wave.Encounter.SpawnInfo[0].Max = 35;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 6;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 43
            wave = AddWave(ICON_SPITTER, false, 18);
            // Wave 43 at 6655.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = 4, Max = 4 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 1000;

            //Wave 44
            //90 seconds later
            wave = AddWave(ICON_ZOMBIES, false, 90);
            wave.Encounter.MinEnemies = 25;
            wave.Encounter.SpawnInterval = 900;
            wave.Encounter.SpawnInfo[0].Amount = 100;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;

            //Wave 45
            wave = AddWave(ICON_SPITTER, true, 480);
            // Wave 45 at 7225, with wave 46 only 6 later at 7231.
            wave.Encounter.CustomMusic = Assets.Music_Battle02;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = 6, Max = 6 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 46
            wave = AddWave(ICON_SPITTER, false, 6);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = 6, Max = 6 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 1000;

            //Wave 47
            //25 seconds later
            wave = AddWave(ICON_ZOMBIES, false, 25);
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 1200;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 48
            //12 seconds later
            wave = AddWave(ICON_ZOMBIES, true, 12);
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 1200;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;

            //Wave 49
            //45 seconds later
            //huggers
            wave = AddWave(ICON_WEREWOLF, false, 45);
            // Wave 49 at 7313 holds only huggers because the list is replaced.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 6, Max = 6 } };
            wave.Encounter.SpawnInterval = 6000;

            //Wave 50
            //600 seconds later
            wave = AddWave(ICON_MORE_ZOMBIES, false, 600);
            // Wave 50 at 7913 with Mayhem.
            wave.Encounter.CustomMusic = Assets.Music_Mayhem;
            wave.Encounter.MinEnemies = 25;
            wave.Encounter.SpawnInterval = 500;
            wave.Encounter.SpawnInfo[0].Amount = 180;
            wave.Encounter.SpawnInfo[0].Max = 75;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 14);
            wave.Encounter.SpawnInfo[0].GroupChance = 9;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 51 - spitter push for base coming from right side
            //15 seconds later
            wave = AddWave(ICON_SPITTER, false, 15);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = 8, Max = 5 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 4000;

            //Wave 52
            //100 seconds later
            wave = AddWave(ICON_MORE_ZOMBIES, true, 100);
            // Wave 52 at 8028.
            wave.Encounter.MinEnemies = 25;
            wave.Encounter.SpawnInterval = 500;
            wave.Encounter.SpawnInfo[0].Amount = 180;
            wave.Encounter.SpawnInfo[0].Max = 70;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 14);
            wave.Encounter.SpawnInfo[0].GroupChance = 9;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 53 - crusher push after zombie push
            wave = AddWave(ICON_CRUSHER, false, 20);
            // Wave 53 at 8048.
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Crusher, Amount = 5, Max = 2 });
            wave.Encounter.SpawnInfo[0].Amount = 25;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 5;
            wave.Encounter.SpawnInfo[0].GroupChance = 3;
            wave.Encounter.SpawnInfo[0].Max = 8;
            wave.Encounter.SpawnInterval = 2500;

            //Wave 54
            //480 seconds later
            wave = AddWave(ICON_ZOMBIES, true, 480);
            // Wave 54 at 8528.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 800;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 14;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 55 - bats
            //15 seconds later
            wave = AddWave(ICON_BAT, true, 15);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = 60, Max = 35, GroupChance = 7, GroupSize = new MinMax(2, 4) } };
            wave.Encounter.ForceSpawnAmount = 20;
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 2000;

            //Wave 56
            wave = AddWave(ICON_SPITTER, false, 60);
            // Wave 56 at 8603.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = 10, Max = 6 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 2000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 57
            wave = AddWave(ICON_WEREWOLF, true, 15);
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 3, Max = 3 });
            wave.Encounter.SpawnInterval = 3500;

            //Wave 58
            //90 seconds later
            wave = AddWave(ICON_ZOMBIES, false, 90);
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 14;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 59 - shrooms
            //12 seconds later
            wave = AddWave(ICON_SHROOM, false, 12);
            // Wave 59 at 8720.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = 14, Max = 6, GroupChance = 4, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.ForceSpawnAmount = 2;
            wave.Encounter.SpawnInterval = 4000;

            //Wave 60
            //Boss 3
            //720 seconds later
            wave = AddWave(ICON_BOSS_GLUTTON, false, 720);
            // Boss 3 at 9440 is WaveNo 59, 720 after wave 59.
            wave.Encounter.CustomMusic = Assets.Music_Glutton;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_FatBoss, Amount = 1, OverrideSpawnY = true, SpawnAtY = (Game.Level.Boundaries.Top + (Game.Level.Boundaries.Height / 2f)) } };
            wave.PauseTimer = true;

            //Wave 61
            wave = AddWave(ICON_ZOMBIES, true, 600);
            // Wave 61 at 10040.
            wave.Encounter.CustomMusic = Assets.Music_Battle02;
            wave.Encounter.MinEnemies = 20;
            wave.Encounter.SpawnInterval = 600;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 62 - chickens
            wave = AddWave(ICON_CHICKEN, false, 35);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 60, Max = 12 } };
            wave.Encounter.ForceSpawnAmount = 5;
            wave.Encounter.SpawnInterval = 1200;

            //Wave 63 - skeleton rise
            wave = AddWave(ICON_SKELETONS, true, 40);
            // Wave 63 at 10115 is a skeleton wave with a SkeletonRiseChance range.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = 45, Max = 25, GroupChance = 4, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.MinEnemies = 3;
            wave.Encounter.ForceSpawnAmount = 3;
            wave.Encounter.SpawnInterval = 1500;
            wave.Encounter.CoincidesWithNext = true;
            wave.Encounter.SkeletonRiseChance = new MinMax(0, 1);

            //Wave 64 
            wave = AddWave(ICON_SKELETON, false, 15);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = 25, Max = 12, GroupChance = 2, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.MinEnemies = 3;
            wave.Encounter.ForceSpawnAmount = 5;
            wave.Encounter.SpawnInterval = 1500;
            wave.Encounter.SkeletonRiseChance = new MinMax(0, 1);

            //Wave 65 - zombies
            wave = AddWave(ICON_ZOMBIE, true, 20);
            wave.Encounter.MinEnemies = 10;
            wave.Encounter.SpawnInterval = 800;
            wave.Encounter.SpawnInfo[0].Amount = 50;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;

            //Wave 66 - spitters
            //480 seconds later
            wave = AddWave(ICON_SPITTER, true, 480);
            // Wave 66 at 10630.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = 16, Max = 8 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 3000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 67
            wave = AddWave(ICON_SKELETONS, false, 8);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = 50, Max = 40, GroupChance = 3, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.MinEnemies = 3;
            wave.Encounter.ForceSpawnAmount = 5;
            wave.Encounter.SpawnInterval = 1500;
            wave.Encounter.SkeletonRiseChance = new MinMax(1);

            //Wave 68
            wave = AddWave(ICON_CRUSHER, false, 40);
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Crusher, Amount = 5, Max = 3 });
            wave.Encounter.SpawnInfo[0].Amount = 25;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 5;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;
            wave.Encounter.SpawnInfo[0].Max = 8;
            wave.Encounter.SpawnInterval = 3000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 69
            //35 seconds later
            wave = AddWave(ICON_ZOMBIES, true, 35);
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 900;
            wave.Encounter.SpawnInfo[0].Amount = 85;
            wave.Encounter.SpawnInfo[0].Max = 60;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;

            //Wave 70
            wave = AddWave(ICON_SHROOM, false, 600);
            // Wave 70 at 11313 with Mayhem; wave 71 starts at the same time.
            wave.Encounter.CustomMusic = Assets.Music_Mayhem;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = 18, Max = 10, GroupChance = 7, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.ForceSpawnAmount = 3;
            wave.Encounter.SpawnInterval = 4000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 71
            wave = AddWave(ICON_SHROOM, true, 0);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = 18, Max = 10, GroupChance = 7, GroupSize = new MinMax(2) } };
            wave.Encounter.ForceSpawnAmount = 3;
            wave.Encounter.SpawnInterval = 4000;

            //Wave 72
            //60 seconds later
            wave = AddWave(ICON_MORE_ZOMBIES, true, 60);
            // Wave 72 at 11373.
            wave.Encounter.MinEnemies = 25;
            wave.Encounter.SpawnInterval = 500;
            wave.Encounter.SpawnInfo[0].Amount = 180;
            wave.Encounter.SpawnInfo[0].Max = 60;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 14);
            wave.Encounter.SpawnInfo[0].GroupChance = 9;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 73
            //25 seconds later
            wave = AddWave(ICON_BAT, false, 25);
            // Wave 73 at 11398 mixes the default horde with bats.
            wave.Encounter.SpawnChances = new List<int>() { 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Bat, Amount = 90, Max = 40, GroupChance = 7, GroupSize = new MinMax(2, 4) });
            wave.Encounter.SpawnInterval = 2000;

            //Wave 74
            //25 seconds later - huggers
            wave = AddWave(ICON_WEREWOLF, false, 25);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 5, Max = 3 } };
            wave.Encounter.SpawnInterval = 6000;

            //Wave 75
            //480 seconds later
            wave = AddWave(ICON_SKELETONS, true, 480);
            // Waves 75 and 76 both start at 11903.
            wave.Encounter.CustomMusic = Assets.Music_Battle02;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = 40, Max = 30, GroupChance = 3, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.MinEnemies = 6;
            wave.Encounter.ForceSpawnAmount = 3;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.CoincidesWithNext = true;
            wave.Encounter.SkeletonRiseChance = new MinMax(1);

            //Wave 76 
            wave = AddWave(ICON_SKELETONS, false, 0);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = 40, Max = 30, GroupChance = 3, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.MinEnemies = 6;
            wave.Encounter.ForceSpawnAmount = 3;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SkeletonRiseChance = new MinMax(1);

            //Wave 77
            //40 seconds later
            //Quicker than usual
            wave = AddWave(ICON_SPITTER, false, 40);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = 12, Max = 8 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 2500;

            //Wave 78
            //35 seconds later
            wave = AddWave(ICON_CHICKEN, true, 35);
            // Waves 78 and 79 at 11978 and 11993.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 80, Max = 10 } };
            wave.Encounter.ForceSpawnAmount = 5;
            wave.Encounter.SpawnInterval = 1500;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 79 
            wave = AddWave(ICON_CHICKEN, false, 15);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 80, Max = 12 } };
            wave.Encounter.ForceSpawnAmount = 5;
            wave.Encounter.SpawnInterval = 1000;

            //Wave 80
            //Boss 4
            //720 seconds later
            wave = AddWave(ICON_BOSS_GOLIATH, true, 720);
            // Boss 4 at 12713 is WaveNo 79, built the same way as in GenerateWaves.
            wave.Encounter.CustomMusic = Assets.Music_Goliath;
            wave.Encounter.SpawnChances = new List<int>() { 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Goliath, Amount = 1 });
            wave.Encounter.SpawnInterval = 2500;
            wave.Encounter.MinEnemies = 8;
            wave.Encounter.ForceSpawnAmount = 8;
            wave.Encounter.SpawnInfo[0].Amount = 300;
            wave.Encounter.SpawnInfo[0].Max = 32;
            wave.Encounter.SpawnInfo[0].Amount = 300;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 8);
            wave.Encounter.SpawnInfo[0].GroupChance = 9;
            wave.Encounter.StopOnSpecialsCleared = true;
            wave.Encounter.CoincidesWithNext = true;

            // This unlabelled wave is WaveNo 80 at 12725, so from here the Wave labels stop
            // matching WaveNo + 1: label 81 is WaveNo 81.
            wave = AddWave(ICON_ZOMBIES, false, 12);
            wave.Encounter.MinEnemies = 8;
            wave.Encounter.SpawnInterval = 2500;
            wave.Encounter.SpawnInfo[0].Amount = 300;
            wave.Encounter.SpawnInfo[0].Max = 32;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 8);
            wave.Encounter.SpawnInfo[0].GroupChance = 9;
            wave.Encounter.StopOnSpecialsCleared = true;
            wave.PauseTimer = true;

            //Wave 81
            //600 seconds later
            wave = AddWave(ICON_MORE_ZOMBIES, true, 600);
            // Wave 81 at 13325.
            wave.Encounter.CustomMusic = Assets.Music_Mayhem;
            wave.Encounter.MinEnemies = 25;
            wave.Encounter.SpawnInterval = 600;
            wave.Encounter.SpawnInfo[0].Amount = 180;
            wave.Encounter.SpawnInfo[0].Max = 65;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 14);
            wave.Encounter.SpawnInfo[0].GroupChance = 9;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 82
            //8 seconds later
            wave = AddWave(ICON_ZOMBIE, false, 8);
            wave.Encounter.MinEnemies = 8;
            wave.Encounter.SpawnInterval = 800;
            wave.Encounter.SpawnInfo[0].Amount = 60;
            wave.Encounter.SpawnInfo[0].Max = 20;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 8;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;

            //Wave 83 - mzs
            //50 seconds later
            wave = AddWave(ICON_MODZOMBIE, false, 50);
            // Wave 83 turns the default entry into armoured zombies instead of adding an entry.
            wave.Encounter.SpawnInfo[0].Type = ObjectSpawnType.Character_ZombieModdedPlusArmour;
            wave.Encounter.MinEnemies = 6;
            wave.Encounter.SpawnInterval = 2500;
            wave.Encounter.SpawnInfo[0].Amount = 20;
            wave.Encounter.SpawnInfo[0].Max = 10;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 4;
            wave.Encounter.SpawnInfo[0].GroupChance = 6;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 84 
            wave = AddWave(ICON_SPITTER, false, 15);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Spitter, Amount = 8, Max = 6 } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 3000;

            //Wave 85- mzs push
            wave = AddWave(ICON_MODZOMBIES, true, 480);
            // Wave 85 at 13878.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModdedPlusArmour, Amount = 60, Max = 35, GroupSize = new MinMax(2, 5), GroupChance = 8 });
            wave.Encounter.MinEnemies = 8;
            wave.Encounter.SpawnInterval = 2500;


            //Wave 86
            wave = AddWave(ICON_CRUSHER, false, 40);
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Crusher, Amount = 5, Max = 3 });
            wave.Encounter.SpawnInfo[0].Amount = 30;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 5;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;
            wave.Encounter.SpawnInfo[0].Max = 25;
            wave.Encounter.SpawnInterval = 3000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 87 - skeletons
            wave = AddWave(ICON_SKELETON, true, 18);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = 30, Max = 16, GroupChance = 3, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.MinEnemies = 3;
            wave.Encounter.ForceSpawnAmount = 5;
            wave.Encounter.SpawnInterval = 1500;
            wave.Encounter.SkeletonRiseChance = new MinMax(0, 7);

            //Wave 88
            //300 seconds later
            //huggers
            wave = AddWave(ICON_WEREWOLF, true, 300);
            // Wave 88 at 14236.
            wave.Encounter.CustomMusic = Assets.Music_Battle02;
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 0, 0, 0, 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 8, Max = 4 });
            wave.Encounter.SpawnInterval = 3000;
            wave.Encounter.CoincidesWithNext = true;


            //Wave 89
            //20 seconds later
            wave = AddWave(ICON_SHROOM, true, 20);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = 16, Max = 10, GroupChance = 6, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.ForceSpawnAmount = 4;
            wave.Encounter.SpawnInterval = 2000;

            //Wave 90
            wave = AddWave(ICON_MODZOMBIES, false, 60);
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModdedPlusArmour, Amount = 65, Max = 40, GroupSize = new MinMax(2, 4), GroupChance = 6 });
            wave.Encounter.MinEnemies = 12;
            wave.Encounter.SpawnInterval = 3000;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 91
            wave = AddWave(ICON_ZOMBIES, true, 30);
            wave.Encounter.MinEnemies = 15;
            wave.Encounter.SpawnInterval = 1000;
            wave.Encounter.SpawnInfo[0].Amount = 90;
            wave.Encounter.SpawnInfo[0].Max = 40;
            wave.Encounter.SpawnInfo[0].GroupSize.Max = 14;
            wave.Encounter.SpawnInfo[0].GroupChance = 7;

            //Wave 92
            wave = AddWave(ICON_MORE_ZOMBIES, false, 480);
            // Wave 92 at 14826.
            wave.Encounter.CustomMusic = Assets.Music_Mayhem;
            wave.Encounter.MinEnemies = 25;
            wave.Encounter.SpawnInterval = 800;
            wave.Encounter.SpawnInfo[0].Amount = 180;
            wave.Encounter.SpawnInfo[0].Max = 70;
            wave.Encounter.SpawnInfo[0].GroupSize = new MinMax(2, 14);
            wave.Encounter.SpawnInfo[0].GroupChance = 9;
            wave.Encounter.CoincidesWithNext = true;

            //Wave 93
            wave = AddWave(ICON_MODZOMBIE, false, 35);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModdedPlusArmour, Amount = 30, Max = 10, GroupSize = new MinMax(2, 3), GroupChance = 4 } };
            wave.Encounter.MinEnemies = 5;
            wave.Encounter.SpawnInterval = 3000;

            //Wave 94
            wave = AddWave(ICON_MODZOMBIE, true, 30);
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModdedPlusArmour, Amount = 30, Max = 18, GroupSize = new MinMax(2, 3), GroupChance = 6 });
            wave.Encounter.MinEnemies = 7;
            wave.Encounter.SpawnInterval = 1500;

            //Wave 95
            //40 seconds later
            wave = AddWave(ICON_CHICKEN, false, 40);
            // Wave 95 at 14931 with an interval of 380.
            wave.Encounter.CustomMusic = Assets.Music_Battle01;
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 60, Max = 12 } };
            wave.Encounter.ForceSpawnAmount = 7;
            wave.Encounter.SpawnInterval = 380;
            wave.Encounter.CoincidesWithNext = true;

            // A second unlabelled wave, WaveNo 96, also at 14931; after it each label is one below
            // WaveNo, so label 98 is WaveNo 99.
            wave = AddWave(ICON_CHICKEN, true, 0);
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 60, Max = 12 } };
            wave.Encounter.ForceSpawnAmount = 7;
            wave.Encounter.SpawnInterval = 380;

            //Wave 96
            //25 seconds later
            wave = AddWave(ICON_SKELETONS, false, 25);
            // Wave 96 at 14956.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Skeleton, Amount = 60, Max = 35, GroupChance = 4, GroupSize = new MinMax(2, 3) } };
            wave.Encounter.MinEnemies = 10;
            wave.Encounter.ForceSpawnAmount = 5;
            wave.Encounter.SpawnInterval = 1500;
            wave.Encounter.CoincidesWithNext = true;
            wave.Encounter.SkeletonRiseChance = new MinMax(0, 9);

            //Wave 97
            //12 seconds later - mz push 4 - tanky
            wave = AddWave(ICON_MODZOMBIES, true, 12);
            wave.Encounter.SpawnChances = new List<int>() { 0, 0, 1 };
            wave.Encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieModdedPlusArmour, Amount = 65, Max = 40, GroupSize = new MinMax(2, 4), GroupChance = 5 });
            // The default entry's Amount is raised to 110 alongside the armoured entry.
            wave.Encounter.SpawnInfo[0].Amount = 110;
            wave.Encounter.MinEnemies = 12;
            wave.Encounter.SpawnInterval = 2000;

            //Wave 98 - boss 6
            //720 seconds later
            wave = AddWave(ICON_BOSS_WIZARD, true, 720);
            // The wizard at 15688 is WaveNo 99 and the last scripted wave. With no CustomMusic it
            // inherits the previous track in Update, and when it starts the queue is empty, so
            // Update calls GenerateWaves.
            wave.Encounter.SpawnInfo = new List<EnemySpawnInfo>() { new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Wizard, Amount = 1, OverrideSpawnY = true, SpawnAtY = (Game.Level.Boundaries.Top + (Game.Level.Boundaries.Height / 2f)) } };
            wave.PauseTimer = true;
            wave.Encounter.CustomMusicOnClear = Assets.Music_Roam3;
        }
    }
}
