/*
 * Adds hugger recoloring to match an enemy on top to the base damage flash, and reports whether
 * Rupert is busy with an action.
 */
namespace TALBETRA.Entities.Characters
{
    partial class Rupert : MeleeComboCharacter
    {
        protected override void OnFlashDamage()
        {
            base.OnFlashDamage();
            if (EnemyOnTop != null)
            {
                SetHuggerColor(EnemyOnTop.Model.TintColor);
            }
        }
        public bool DoingAction()
        {
            // Any one of these conditions, including model frame 4, makes this true.
            return Attacking || Leaping || RevivingSomeone || Model.CurrentFrame == 4;
        }
    }
}
