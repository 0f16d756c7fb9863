/*
 * Answers fixed lookups for Rupert: whether the model's current frame falls in a melee window, and
 * which hat and facewear IDs count as colourable.
 */
using System.Windows.Forms;

namespace TALBETRA.Entities.Characters
{
	partial class Rupert : MeleeComboCharacter
	{
		/// <summary>
		/// Frames 5–7 and 32–34 count, both ranges inclusive.
		/// </summary>
		private bool MeleeAttacking() => Model.CurrentFrame == 5 || Model.CurrentFrame == 6 || Model.CurrentFrame == 7 || Model.CurrentFrame >= 32 && Model.CurrentFrame <= 34;

		public static bool HatIsColourable(int hat)
		{
			switch (hat)
			{
				case 5:
				case 19:
				case 20:
				case 21:
					return true;
				default:
					return false;
			}
		}

		public static bool FacewearIsColourable(int facewear) => facewear == 8 || facewear == 20;
	}
}
