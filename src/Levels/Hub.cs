namespace TALBETRA.Levels
{
    static class Hub
    {
        // Shopkeeper icons of the hub shops (HubShop's profileIcon)
        public enum HubLevel
        {
            PUB = 6
        }
    }
}
