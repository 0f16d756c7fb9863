/*
 * Decides whether a Rupert target blocks a projectile with its melee weapon. It returns 0 for no
 * block, 1 when the weapon counts as blunt, or 2 when a cuttable projectile meets a non-blunt
 * weapon. The result depends on the projectile's repel and cut flags, the weapon's damage type and
 * knock-back flag, and the target's model and animation frames.
 */
using System.Windows.Forms;

using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Weapons
{
    internal partial class ProjectileWeapon : Weapon
    {
        /// <summary>
        /// A null hitTarget fails the Rupert check, so the method returns 0.
        /// </summary>
        public virtual int HitTargetBlockingDamage(Projectile proj, object hitTarget = null)
        {
            // return 0 if projectile cannot be guarded against.
            if (ProjectileCanBeRepelled && hitTarget is Rupert)
            {
                Rupert targetCharacter = hitTarget as Rupert;
                var compareBlunt = (targetCharacter.Weapon_Melee != null) && targetCharacter.Weapon_Melee.DamageType == DamageType.BLUNT;

                // When the projectile cannot be cut, a non-blunt weapon with KnockBackAnim counts
                // as blunt, so it can still block and yields 1 instead of being rejected below.
                if (!ProjectileCanBeCut && !compareBlunt && targetCharacter.Weapon_Melee != null && targetCharacter.Weapon_Melee.KnockBackAnim)
                    compareBlunt = true;

                // Because && binds tighter than ||, this returns 0 when there is no melee weapon,
                // or when the projectile cannot be cut and the weapon is not treated as blunt.
                if (targetCharacter.Weapon_Melee == null || !ProjectileCanBeCut && compareBlunt == false)
                    return 0;
                else
                {
                    // Each case returns a block only while the animation frame is inside its
                    // window. For example, case 7 at animation frame 22 with a blunt weapon
                    // returns 1, but frame 27 breaks out to return 0.
                    switch ((int)targetCharacter.Model.CurrentFrame)
                    {
                        case 5:
                            if (targetCharacter.Model.Anim.CurrentFrame <= 11)
                                return compareBlunt ? 1 : 2;
                            break;

                        case 6:
                            if (targetCharacter.Model.Anim.CurrentFrame <= 17)
                                return compareBlunt ? 1 : 2;
                            break;

                        case 7:
                            if (targetCharacter.Model.Anim.CurrentFrame >= 20 && targetCharacter.Model.Anim.CurrentFrame <= 26)
                                return compareBlunt ? 1 : 2;
                            break;

                        case 24:
                        case 26:
                            if (targetCharacter.Model.Anim.CurrentFrame <= 15)
                                return compareBlunt ? 1 : 2;
                            break;

                        case 25:
                        case 27:
                            if (targetCharacter.Model.Anim.CurrentFrame <= 12)
                                return compareBlunt ? 1 : 2;
                            break;
                    } // end switch
                    return 0;
                }
            }
            else
                return 0;
        }
    }
}
