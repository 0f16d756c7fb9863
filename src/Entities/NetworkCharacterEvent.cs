namespace TALBETRA.Entities
{
    // Object events a Player sends through its Rupert (Rupert.OnNetworkObjectEvent)
    enum NetworkCharacterEvent
    {
        Money = Characters.Rupert.NET_UPDATE_MONEY,
        Inventory = Characters.Rupert.NET_UPDATE_INVENTORY,
        ItemInUse = Characters.Rupert.NET_USE_INVENTORY_ITEM,
        Materials = Characters.Rupert.NET_UPDATE_MATERIALS,
        Unslept = Characters.Rupert.NET_SPENT_MONEY
    }
}
