/*
 * Manages the body, body colour and back-arm pose on a character preview screen, writing choices
 * into SaveData and redrawing through UpdateCharacter. ChangeBody and ToggleColourSetter both
 * rewire the ComponentDown and ComponentRight links so navigation skips hidden controls.
 * UpdateArmBack aims and stretches the back arm toward a point on the front hand, offset per
 * weapon.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
	internal partial class ShirtChanger : UserInterface
	{
		void UpdateArmBack(Rupert Player)
		{
			// Returns early without save data, with weapon id 0, or when the front arm has no
			// hand2 node, before any node is dereferenced.
			if (SaveData == null || Player.Weapon_SpecialID == 0 || Character.Anim.GetNode("armfront", false, 10, false)?.GetNode("hand2") == null) return;

			Vector2f wpos = GetWeaponHandPos(Player.Weapon_SpecialID);
			Vector2f armBackPos = Character.Anim.GetNode("armback", false, 10, false).GlobalPosition;
			// Weapon 16 uses a fixed (6, 6) offset rather than its table entry; others use only
			// the table's X.
			Vector2f handPos = Character.Anim.GetNode("armfront", false, 10, false).GetNode("hand2").LocalToGlobal(Player.Weapon_SpecialID == 16 ? new Vector2f(6f, 6f) : new Vector2f(wpos.X, 0f));

			Character.Anim.GetNode("armback", false, 10, false).Rotation = Utils.GetAngle(armBackPos, handPos, true);

			// Stretches the arm by distance over 58, so a distance of 87 gives ScaleX 1.5.
			Character.Anim.GetNode("armback", false, 10, false).ScaleX = Utils.Distance(armBackPos, handPos) / 58;
		}

		/// <summary>
		/// Unlisted ids, including 0, get (0, 0).
		/// </summary>
		private Vector2f GetWeaponHandPos(int weapon)
		{
			switch (weapon)
			{
				case 8:
				case 10:
				case 14:
				case 12: return new Vector2f(5, 0);
				case 13: return new Vector2f(7, 0);
				case 9: return new Vector2f(10, 0);
				case 16: return new Vector2f(10, 4);
				case 15: return new Vector2f(5, -5);
				case 11: return new Vector2f(12, 0);
				case 2: return new Vector2f(8, 0);
				case 17: return new Vector2f(4, -4);
				default: return new Vector2f(0, 0);
			}
		}

		public void ChangeBody(int incDir)
		{
			int body = Character.Anim.GetNode("body", false, 10, false).CurrentFrame;
			int index = Bodies.IndexOf(body);
			// A frame missing from Bodies is treated as index 0 so stepping still works.
			if (index == -1) index = 0;

			index += incDir;

			// Wraps around: with 5 bodies, index -1 becomes 4 and index 5 becomes 0.
			if (index < 0)
			{
				index = Bodies.Count - 1;
			}
			else if (index >= Bodies.Count)
			{
				index = 0;
			}

			body = Bodies[index];

			SaveData.Body = body;

			UpdateCharacter();

			ChangeBodyColour.Visible = Rupert.BodyIsColourable(body);
			ChangeBodyColour.Enabled = ChangeBodyColour.Visible;

			// Closes the colour setter along with its button so a hidden slider cannot keep focus.
			if (!ChangeBodyColour.Visible)
			{
				ColourSetter.Visible = false;
				ColourSetter.ComponentsEnabled = false;
			}

			if (ChangeBodyColour.Visible) ChangeBodyRight.ComponentRight = ChangeBodyColour;
			else ChangeBodyRight.ComponentRight = Button_Accept;

			if (ColourSetter.Visible)
			{
				ChangeBodyLeft.ComponentDown = ColourSetter.SliderRed;
				ChangeBodyRight.ComponentDown = ColourSetter.SliderRed;
				ChangeBodyColour.ComponentDown = ColourSetter.SliderRed;
			}
			else
			{
				ChangeBodyLeft.ComponentDown = Button_Accept;
				ChangeBodyRight.ComponentDown = Button_Accept;
				ChangeBodyColour.ComponentDown = Button_Accept;
			}
		}

		public void SetBodyColour(Color colour, bool updateCharacter = true)
		{
			SaveData.BodyR = colour.R;
			SaveData.BodyG = colour.G;
			SaveData.BodyB = colour.B;

			// Passing false stores the colour without redrawing.
			if (updateCharacter) UpdateCharacter();
		}

		public void ToggleColourSetter()
		{
			ColourSetter.Visible = !ColourSetter.Visible;
			ColourSetter.ComponentsEnabled = ColourSetter.Visible;

			if (ColourSetter.Visible)
			{
				ChangeBodyLeft.ComponentDown = ColourSetter.SliderRed;
				ChangeBodyRight.ComponentDown = ColourSetter.SliderRed;
				ChangeBodyColour.ComponentDown = ColourSetter.SliderRed;
			}
			else
			{
				ChangeBodyLeft.ComponentDown = Button_Accept;
				ChangeBodyRight.ComponentDown = Button_Accept;
				ChangeBodyColour.ComponentDown = Button_Accept;
			}
		}
	}
}
