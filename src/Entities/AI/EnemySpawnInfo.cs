namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// One kind of enemy an encounter spawns: how many in all (Amount), how many alive at once
    /// (Max, 0: no limit of its own), and how often a spawn is a group.
    /// </summary>
    class EnemySpawnInfo
    {
        public ObjectSpawnType Type = ObjectSpawnType.Character_Zombie;
        public int Amount = 0;
        public int Max = 0;
        /// <summary>
        /// Chance out of 10 that a spawn is a group of GroupSize instead of one enemy (0: never).
        /// </summary>
        public int GroupChance = 0;
        public MinMax GroupSize = new MinMax(1, 1);
        /// <summary>
        /// When set, the enemy is placed at SpawnAtY instead of a random height.
        /// </summary>
        public bool OverrideSpawnY = false;
        public float SpawnAtY = 0;

        /// <summary>
        /// How many of this kind the encounter has spawned so far.
        /// </summary>
        public int Spawned = 0;
        /// <summary>
        /// How many of this kind spawned by the encounter are alive.
        /// </summary>
        public int Alive = 0;
    }
}
