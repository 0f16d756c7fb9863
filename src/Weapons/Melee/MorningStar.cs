/*
 * Builds a blunt melee weapon whose constructor does not set a knockback animation; its perks each
 * set one stat to a fixed value.
 */
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class MorningStar : MeleeWeapon
    {
        public MorningStar(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 4200;
            HitMax = new MinMax(4);
            KnockBack = 550;
            Reach = 160;
            HeadRemoveChance = 18;
            DamageType = DamageType.BLUNT;
            Frame = 3;
            SoundEffects_Hit = Assets.Sounds_Hit_Blunt;
        }

        /// <summary>
        /// Perk 2 turns the knockback animation on with chance 5. Perks replace values outright, so
        /// repeating one has no extra effect.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 0:  Damage = 4800; break;
                case 1:  KnockBack = 700; break;
                case 2:  KnockBackAnim = true; KnockBackAnimChance = 5; break;
                case 3:  HitMax = new MinMax(8); break;
            }
        }
    }
}
