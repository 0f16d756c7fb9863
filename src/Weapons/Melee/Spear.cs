/*
 * Sets a sharp melee weapon's stats, including AnimType and ArmRotBack, which no other melee
 * weapon here sets, and ApplyPerk replaces one stat per perk number.
 */
using SFML.Graphics;
using SFML.Window;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Network;

namespace TALBETRA.Weapons.Melee
{
    class Spear : MeleeWeapon
    {
        public Spear(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 5000;
            HitMax = new MinMax(5);
            KnockBack = 500;
            Reach = 220;
            ArmRemoveChance = 75;
            HeadRemoveChance = 45;
            CanStab = true;
            DamageType = DamageType.SHARP;
            AnimType = 2;
            ArmRotBack = 25;
            Frame = 13;
            SoundEffects_Hit = Assets.Sounds_Hit_Sharp;
        }

        public override void ApplyPerk(int no)
        {
            // Each perk assigns a fixed value: perk 1 raises ArmRemoveChance from 75 to 85 and
            // perk 3 doubles HitMax from 5 to 10, so repeating a perk has no further effect.
            if (no == 0)
            {
                Damage = 5750;
            }
            else if (no == 1)
            {
                ArmRemoveChance = 85;
            }
            else if (no == 2)
            {
                HeadRemoveChance = 60;
            }
            else if (no == 3)
            {
                HitMax = new MinMax(10);
            }
        }
    }
}
