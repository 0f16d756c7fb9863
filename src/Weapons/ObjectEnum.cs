namespace TALBETRA.Weapons
{
    // Weapon object events (ProjectileWeapon.OnNetworkObjectEvent)
    enum ObjectEnum
    {
        WeaponReloadInterrupt = 82
    }
}
