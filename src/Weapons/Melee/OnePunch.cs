/*
 * Sets up an explosive-damage melee weapon with extreme stats: a million damage, 4000 knockback
 * and very high arm and head removal chances, with no perks of its own.
 */
using TALBETRA.Entities;

namespace TALBETRA.Weapons.Melee
{
    class OnePunch : MeleeWeapon
    {
        public OnePunch(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 1000000;
            HitMax = new MinMax(50);
            KnockBack = 4000;
            Reach = 200;
            ArmRemoveChance = 75;
            HeadRemoveChance = 95;
            CanStab = true;
            DamageType = DamageType.EXPLODE;
            Frame = 0;
            SoundEffects_Hit = Assets.Sounds_Hit_Blunt;
        }
    }
}
