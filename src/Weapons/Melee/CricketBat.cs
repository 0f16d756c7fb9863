/*
 * Sets a blunt melee weapon's base stats, which ApplyPerk can later overwrite one at a time by
 * perk number.
 */
using SFML.Graphics;
using SFML.Window;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Network;

namespace TALBETRA.Weapons.Melee
{
    class CricketBat : MeleeWeapon
    {
        public CricketBat(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 3300;
            HitMax = new MinMax(4);
            KnockBack = 620;
            Reach = 180;
            HeadRemoveChance = 8;
            DamageType = DamageType.BLUNT;
            Frame = 1;
            SoundEffects_Hit = Assets.Sounds_Hit_Blunt;
        }

        public override void ApplyPerk(int no)
        {
            // Perks set fixed values: perk 1 lifts KnockBack from 620 to 680, perk 3 takes HitMax
            // from 4 to 8, and perk 2 turns on KnockBackAnim, which the constructor does not set,
            // with a chance of 5.
            if (no == 0)
            {
                Damage = 3450;
            }
            else if (no == 1)
            {
                KnockBack = 680;
            }
            else if (no == 2)
            {
                KnockBackAnim = true;
                KnockBackAnimChance = 5;
            }
            else if (no == 3)
            {
                HitMax = new MinMax(8);
            }
        }
    }
}
