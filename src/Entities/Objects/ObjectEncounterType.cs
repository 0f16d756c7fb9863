namespace TALBETRA.Entities.Objects
{
    // Encounter types of OverMap.Encounter
    static class ObjectEncounterType
    {
        public const int Encounter_MapHouse = Levels.OverMap.PORT_RANDOMHOUSE;
    }

    // Battle zone types of OverMap.Encounter
    static class ObjectEncounterMapHouseType
    {
        public const int MapHouse_Normal = 1;
    }
}
