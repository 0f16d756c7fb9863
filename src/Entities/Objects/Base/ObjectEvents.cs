namespace TALBETRA.Entities.Objects.Base
{
    // BaseWeaponRack's own object events
    enum ObjectEvents
    {
        OBJEVENT_WEAPON_SWAP_STATE = 120
    }
}
