namespace TALBETRA.Entities.Objects.Pickups
{
    static class Enums
    {
        // Rupert object events sent by pickups
        public enum NetworkObjectEvents
        {
            Character_UpdateHealthPack = Characters.Rupert.NET_INC_HEALTH_MAX
        }
    }
}
