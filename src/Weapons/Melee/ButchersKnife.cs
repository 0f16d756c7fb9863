/*
 * Sets up a short-reach sharp melee weapon that can remove arms and heads, with perks that each
 * replace one base stat with a fixed higher value.
 */
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class ButchersKnife : MeleeWeapon
    {
        public ButchersKnife(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 4200;
            HitMax = new MinMax(2);
            KnockBack = 500;
            Reach = 150;
            ArmRemoveChance = 20;
            HeadRemoveChance = 15;
            DamageType = DamageType.SHARP;
            Frame = 6;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        /// <summary>
        /// Perk 1 lifts arm removal from 20 to 25 and perk 2 lifts head removal from 15 to 20; any
        /// other number leaves the weapon unchanged.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 0:  Damage = 4700; break;
                case 1:  ArmRemoveChance = 25; break;
                case 2:  HeadRemoveChance = 20; break;
                case 3:  HitMax = new MinMax(4); break;
            }
        }
    }
}
