
namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        /// <summary>
        /// Checks if the assigned weapon should be visible
        /// </summary>
        /// <returns>A boolean, true if the weapon should be visible, false if not</returns>
        public bool WeaponVisible() => !(MeleeAttacking() || Model.CurrentFrame == 4 || UsingShovel || InBuildMode || Model.CurrentFrame >= 24 && Model.CurrentFrame <= 27 || Model.CurrentFrame == 28 || Model.CurrentFrame == 35 || Model.CurrentFrame == 36);
    }
}
