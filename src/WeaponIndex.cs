namespace TALBETRA
{
    // Weapon ids as the save stores them (Weapon_SidearmID, Weapon_MeleeID, Weapon_SpecialID):
    // the ids Rupert.GetWeaponSidearm/GetWeaponMelee/GetWeaponSpecial take.
    enum WeaponIndex
    {
        // Special: no special weapon
        Pipe_Bomb = 0,
        // Sidearms: Revolver1, Revolver2, Pistol1
        Six_Shooter = 1,
        Trejon_Revolver = 2,
        M712 = 3,
        // Melee
        Machete = 7
    }
}
