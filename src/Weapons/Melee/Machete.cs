/*
 * Configures a sharp melee weapon that can stab, with perks that each set one stat to a fixed
 * value rather than adding to it.
 */
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class Machete : MeleeWeapon
    {
        public Machete(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 4300;
            HitMax = new MinMax(4);
            KnockBack = 500;
            Reach = 150;
            ArmRemoveChance = 20;
            HeadRemoveChance = 15;
            CanStab = true;
            DamageType = DamageType.SHARP;
            Frame = 7;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        /// <summary>
        /// Perk 3 passes 8 instead of 4 to MinMax for HitMax, and perk 0 takes damage from 4300 to
        /// 5000; other numbers do nothing.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 0:  Damage = 5000; break;
                case 1:  ArmRemoveChance = 25; break;
                case 2:  HeadRemoveChance = 20; break;
                case 3:  HitMax = new MinMax(8); break;
            }
        }
    }
}
