namespace TALBETRA.Entities.Objects.Base
{
    // BaseWeaponRack's own object events
    enum ObjectEvents
    {
        // Sent by a rack part's SetWeapon through its BaseWeaponRack
        OBJEVENT_WEAPON_SWAP_STATE = WeaponRack.NET_SET_WEAPON
    }
}
