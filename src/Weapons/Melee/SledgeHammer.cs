/*
 * Configures a heavy blunt melee weapon whose knockback animation is on from the start, with perks
 * that each set one stat outright.
 */
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class SledgeHammer : MeleeWeapon
    {
        public SledgeHammer(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 4750;
            HitMax = new MinMax(4);
            KnockBack = 740;
            Reach = 200;
            HeadRemoveChance = 30;
            DamageType = DamageType.BLUNT;
            KnockBackAnim = true;
            KnockBackAnimChance = 5;
            Frame = 4;
            SoundEffects_Hit = Assets.Sounds_Hit_Blunt;
        }

        /// <summary>
        /// Perk 2 keeps the animation on and raises its chance from 5 to 9, and perk 1 lifts
        /// knockback from 740 to 800; applying a perk twice adds nothing.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 0:  Damage = 5350; break;
                case 1:  KnockBack = 800; break;
                case 2:  KnockBackAnim = true; KnockBackAnimChance = 9; break;
                case 3:  HitMax = new MinMax(8); break;
            }
        }
    }
}
