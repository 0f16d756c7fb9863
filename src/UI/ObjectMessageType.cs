namespace TALBETRA.UI
{
    // Rupert object events sent from the UI
    static class ObjectMessageType
    {
        public const int Player_ExtraHeart = Entities.Characters.Rupert.NET_INC_HEALTH_MAX;
    }
}
