namespace TALBETRA
{
    // Melee weapon ids (Rupert.GetWeaponMelee, MeleeWeaponPickup.SetType)
    static class WeaponMeleeTypes
    {
        // ChainBoneSaw
        public const int ChainSaw = 12;
    }
}
