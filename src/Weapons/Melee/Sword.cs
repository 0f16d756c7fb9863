/*
 * Sets a sharp melee weapon's base stats, matching Spear for Damage, HitMax, KnockBack and Reach
 * but with lower removal chances; ApplyPerk overwrites one stat per perk number.
 */
using SFML.Graphics;
using SFML.Window;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Network;

namespace TALBETRA.Weapons.Melee
{
    class Sword : MeleeWeapon
    {
        public Sword(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 5000;
            HitMax = new MinMax(5);
            KnockBack = 500;
            Reach = 220;
            ArmRemoveChance = 30;
            HeadRemoveChance = 20;
            CanStab = true;
            DamageType = DamageType.SHARP;
            Frame = 8;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        public override void ApplyPerk(int no)
        {
            // The branches assign absolute values, so perk 1 sets ArmRemoveChance from 30 to 40
            // regardless of order or repetition, and unknown perk numbers are ignored.
            if (no == 0)
            {
                Damage = 5750;
            }
            else if (no == 1)
            {
                ArmRemoveChance = 40;
            }
            else if (no == 2)
            {
                HeadRemoveChance = 25;
            }
            else if (no == 3)
            {
                HitMax = new MinMax(10);
            }
        }
    }
}
