namespace TALBETRA.Entities.Characters
{
    // Rupert object events
    enum NetEventType
    {
        // Rupert.NET_CHANGE_SIDEARM
        ChangedWeaponSidearm = 30
    }
}
