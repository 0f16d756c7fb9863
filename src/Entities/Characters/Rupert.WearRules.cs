/*
 * Decides from item ids which facewear replaces the head or is hidden by a hat and which bodies
 * take colour, and whitens hat and facewear nodes when current items cannot be coloured.
 */
using SFML.Graphics;

namespace TALBETRA.Entities.Characters
{
	partial class Rupert : MeleeComboCharacter
	{
		public void ResetHatColour()
		{
			if (!HatIsColourable(CurrentHat))
			{
				// Model is treated as dynamic, so Anim and GetNode are resolved at runtime.
				dynamic model = Model;
				model.Anim.GetNode("head").GetNode("hat").SetBaseColor(Color.White);
				model.Anim.GetNode("head").GetNode("hatBack").SetBaseColor(Color.White);
			}

			if (!FacewearIsColourable(CurrentFaceWear))
			{
				dynamic model = Model;
				model.Anim.GetNode("head").GetNode("facewear").SetColor(Color.White);
			}
		}


		public static bool FacewearReplacesHead(int facewear)
		{
			switch (facewear)
			{
				case 18:
				case 20:
				case 21:
				case 22:
				case 29:
				case 30:
				case 31:
					return true;

				default:
					return false;
			}
		}

		public static bool FacewearCanBeSeen(int facewear, int hat)
		{
			// With hat 28, facewear from 18 through 23 is hidden; any facewear
			// that replaces the head is never counted as seen.
			return !FacewearReplacesHead(facewear) && (hat != 28 || (hat == 28 && (facewear < 18 || facewear > 23)));
		}

		public bool FacewearCanBeSeen() => FacewearCanBeSeen(CurrentFaceWear, CurrentHat);
		
		public static bool BodyIsColourable(int body)
		{
			switch (body)
			{
				// Only bodies 1, 11, 21 and 31 are fixed; any other id counts as colourable.
				case 1:
				case 21:
				case 31:
				case 11:
					return false;
				default:
					return true;
			}
		}
	}
}
