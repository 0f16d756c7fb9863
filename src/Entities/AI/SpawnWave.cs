/*
 * Sets up one enemy wave that spawns from a single side: the constructor stores the icon, side and
 * time, then builds an Encounter from those values and adds a default zombie spawn entry.
 */
using SFML.Graphics;
using SFML.System;
using System.Collections.Generic;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.AI
{
    class SpawnWave
    {
        public Encounter Encounter;
        public int Icon = 0;
        public bool LeftSide = true;
        public float Time = 0.0f;
        public bool PauseTimer = false;
        public float TimeOffset = 0.0f;
        public int WaveNo = 0;
        public SpawnWave(Game game, int icon = 0, bool leftSide = true, float time = 0.0f)
        {
            Icon = icon;
            // LeftSide must be assigned before the Encounter is built, because the initializer
            // below reads this field for SpawnLeft and SpawnRight.
            LeftSide = leftSide;
            Time = time;

            // SpawnRight is the negation of SpawnLeft, so exactly one side is active; for example,
            // leftSide false gives right-only spawning.
            Encounter = new Encounter(game, game.AIManager, 5) {
                MultiEncounterSupport = true,
                SpawnDown = false,
                SpawnLeft = LeftSide,
                SpawnRight = !LeftSide,
                MaxEnemies = 80,
                MaxSpecialEnemies = 20,
                MinEnemies = 12,
                SpawnInterval = 800,
                SpawnChances = new List<int>()
                {
                  0
                }
            };

            // add default spawn
            Encounter.SpawnEverything = true;
            Encounter.SpawnInfo.Add(new EnemySpawnInfo
            {
                Type = ObjectSpawnType.Character_Zombie,
                Amount = 50,
                Max = 32,
                GroupChance = 5,
                GroupSize = new MinMax(2, 9)
            });
        }
    }
}
