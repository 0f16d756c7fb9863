/*
 * Configures a blunt melee weapon of modest reach and damage whose perks each overwrite one stat.
 */
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class Shovel : MeleeWeapon
    {
        public Shovel(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 3500;
            HitMax = new MinMax(3);
            KnockBack = 500;
            Reach = 160;
            HeadRemoveChance = 15;
            DamageType = DamageType.BLUNT;
            Frame = 9;
            SoundEffects_Hit = Assets.Sounds_Hit_Blunt;
        }

        /// <summary>
        /// Perk 0 takes damage from 3500 to 4000 and perk 3 passes 6 instead of 3 to MinMax; perk 2
        /// adds a knockback animation the constructor does not set.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 0:  Damage = 4000; break;
                case 1:  KnockBack = 600; break;
                case 2:  KnockBackAnim = true; KnockBackAnimChance = 5; break;
                case 3:  HitMax = new MinMax(6); break;
            }
        }
    }
}
