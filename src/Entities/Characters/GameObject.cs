namespace TALBETRA.Entities.Characters
{
    static class GameObject
    {
        // BaseSurvivor object events besides its NET_* ones
        public enum NetworkEvent_Type
        {
            Revive = 105,
            UpdateHealth = 106
        }
    }
}
