namespace TALBETRA
{
    static class Items
    {
        // Indices of SaveData.WeaponUnlocks_Melee (melee weapon id - 1)
        public enum MeleeWeaponType
        {
            // Broadsword, melee id 13
            StegosaurusSword = 12
        }
    }
}
