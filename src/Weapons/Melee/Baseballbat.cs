/*
 * Configures a blunt melee weapon whose knockback animation is on from the start, and whose perks
 * each raise one stat to a fixed value.
 */
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class BaseballBat : MeleeWeapon
    {
        public BaseballBat(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 4950;
            HitMax = new MinMax(4);
            KnockBack = 700;
            Reach = 200;
            HeadRemoveChance = 22;
            DamageType = DamageType.BLUNT;
            KnockBackAnim = true;
            KnockBackAnimChance = 4;
            Frame = 10;
            SoundEffects_Hit = Assets.Sounds_Hit_Blunt;
        }

        /// <summary>
        /// Each perk overwrites its stat rather than adding to it, so applying one twice changes
        /// nothing, and perk 2 only raises the animation chance from 4 to 8.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 0:  Damage = 5500; break;
                case 1:  KnockBack = 760; break;
                case 2:  KnockBackAnim = true; KnockBackAnimChance = 8; break;
                case 3:  HitMax = new MinMax(8); break;
            }
        }
    }
}
