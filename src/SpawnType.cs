namespace TALBETRA
{
    // Ranges of ObjectSpawnType
    static class SpawnType
    {
        // The base objects from here on are the ones a base save keeps (a saved base is built
        // from its save alone, so its workbench and bell are among them).
        public const ObjectSpawnType Base_BeginDefenders = ObjectSpawnType.Base_Workbench;
    }
}
