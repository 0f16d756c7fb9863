namespace TALBETRA
{
    // Ranges of ObjectSpawnType
    static class SpawnType
    {
        // The base objects from here on are the placed defenders that a base save keeps
        // (the workbench and bell come with every base).
        public const ObjectSpawnType Base_BeginDefenders = ObjectSpawnType.Base_Block1x1;
    }
}
