/*
 * Sets the stats of a sharp melee weapon whose Reach of 140 is the shortest of these melee
 * weapons, and ApplyPerk then overwrites a single stat per perk number.
 */
using SFML.Graphics;
using SFML.Window;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Network;

namespace TALBETRA.Weapons.Melee
{
    class KitchenKnife : MeleeWeapon
    {
        public KitchenKnife(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 3800;
            HitMax = new MinMax(3);
            KnockBack = 300;
            Reach = 140;
            ArmRemoveChance = 10;
            CanStab = true;
            DamageType = DamageType.SHARP;
            Frame = 5;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        public override void ApplyPerk(int no)
        {
            // Perk 2 sets HeadRemoveChance to 4 although the constructor never assigns it, so
            // without the perk it keeps the value inherited from MeleeWeapon; the other perks
            // replace constructor values, for example Damage goes from 3800 to 4400.
            if (no == 0)
            {
                Damage = 4400;
            }
            else if (no == 1)
            {
                ArmRemoveChance = 15;
            }
            else if (no == 2)
            {
                HeadRemoveChance = 4;
            }
            else if (no == 3)
            {
                HitMax = new MinMax(6);
            }
        }
    }
}
