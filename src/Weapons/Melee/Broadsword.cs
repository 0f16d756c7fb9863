/*
 * Sets a sharp melee weapon's base stats in the constructor, and ApplyPerk overwrites one stat per
 * perk number.
 */
using SFML.Graphics;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class Broadsword : MeleeWeapon
    {
        public Broadsword(Game game, Entity sourceObject)
            : base(game, sourceObject)
        {
            Damage = 6000;
            HitMax = new MinMax(8);
            KnockBack = 600;
            Reach = 235;
            ArmRemoveChance = 40;
            HeadRemoveChance = 25;
            CanStab = true;
            DamageType = DamageType.SHARP;
            Frame = 13;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        public override void ApplyPerk(int no)
        {
            // Each branch assigns a fixed value, so repeating a perk changes nothing and numbers
            // outside 0 to 3 leave the stats alone; for example, perk 0 takes Damage from 6000 to
            // 6500.
            if (no == 0)
            {
                Damage = 6500;
            }
            else if (no == 1)
            {
                ArmRemoveChance = 50;
            }
            else if (no == 2)
            {
                HeadRemoveChance = 32;
            }
            else if (no == 3)
            {
                HitMax = new MinMax(15);
            }
        }
    }
}
