namespace TALBETRA.Networking
{
    // Weapon object events (ProjectileWeapon.OnNetworkObjectEvent)
    enum NetworkUpdateType
    {
        ReloadInterrupt = 82
    }
}
