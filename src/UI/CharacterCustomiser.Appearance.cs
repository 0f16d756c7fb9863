/*
 * Edits the appearance fields of SaveData (head, hair, body, body colour, gender) and refreshes
 * the preview character after each change through UpdateCharacter. Body and gender changes also
 * decide whether the colour button shows and re-link controller navigation between the buttons and
 * the colour setter. ChangeBody cycles through Bodies, which SetupBodiesList must build first from
 * the gender and unlock flags.
 */
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using SFML.Graphics;

namespace TALBETRA.UI {
	partial class CharacterCustomiser : UserInterface {

		/// <summary>
		/// Returns early without a save or head node. After showing the new head frame, the saved
		/// hair frame is applied again to the "h" child, and the hat, hatBack and facewear children
		/// are hidden.
		/// </summary>
		public void SetHead(int head) {
			if(SaveData == null || Character?.Anim?.GetNode("head") == null) { return; }
			SaveData.Head = head;
			Character.Anim.GetNode("head").GotoAndStop(SaveData.Head);
			dynamic hair = Character.Anim.GetNode("head").GetNode("h", true, 20);
			if(hair != null) {
				hair.GotoAndStop(SaveData.Hair);
			}
			Character.Anim.GetNode("head").GetNode("hat").Hide();
			Character.Anim.GetNode("head").GetNode("hatBack").Hide();
			Character.Anim.GetNode("head").GetNode("facewear").Hide();
			UpdateCharacter();
		}

		/// <summary>
		/// Only SaveData is checked here, so Character and its head node must already exist.
		/// </summary>
		public void ChangeHair(int hair) {
			if(SaveData == null) { return; }
			SaveData.Hair = hair;
			dynamic hairNode = Character.Anim.GetNode("head").GetNode("h", true, 20);
			if(hairNode != null) {
				hairNode.GotoAndStop(SaveData.Hair);
			}
			UpdateCharacter();
		}
		
		/// <summary>
		/// Steps through Bodies from the body frame currently shown and wraps at both ends. With
		/// seven entries and frame 1 at index 0, incDir -1 gives -1, which wraps to index 6, body
		/// 7. A frame not in the list counts as index 0.
		/// </summary>
		public void ChangeBody(int incDir) {
			int body = (int)Character.Anim.GetNode("body").CurrentFrame;
			int i = Bodies.IndexOf(body);
			if(i == -1) i = 0;
			i += incDir;
			if(i < 0) i = Bodies.Count-1;
			else if(i >= Bodies.Count) i = 0;
			body = Bodies[i];
			SaveData.Body = body;

			UpdateCharacter();

			ChangeBodyColour.Visible = Rupert.BodyIsColourable(body);
			ChangeBodyColour.Enabled = ChangeBodyColour.Visible;
			if(!ChangeBodyColour.Visible) {
				ColourSetter.Visible = false;
				ColourSetter.ComponentsEnabled = false;
			}
			// Down links lead to the red slider only while the colour setter is open.
			ChangeBodyRight.ComponentRight = ChangeBodyColour.Visible ? ChangeBodyColour : Button_Accept;
			if(ColourSetter.Visible) {
				ChangeBodyLeft.ComponentDown  = ColourSetter.SliderRed;
				ChangeBodyRight.ComponentDown = ColourSetter.SliderRed;
				ChangeBodyColour.ComponentDown = ColourSetter.SliderRed;
				Button_Cancel.ComponentDown = ColourSetter.InputRed;
			} else {
				ChangeBodyLeft.ComponentDown  = Button_Accept;
				ChangeBodyRight.ComponentDown = Button_Accept;
				ChangeBodyColour.ComponentDown = Button_Accept;
				Button_Cancel.ComponentDown = null;
			}
		}

		/// <summary>
		/// Adds seven base bodies from 1, or from 21 when female, then 11+i, or 31+i, for each true
		/// BodyUnlocks entry. A male save with unlocks [false, true] gives 1 to 7, then 12.
		/// </summary>
		private void SetupBodiesList() {
			Bodies = new List<int>();
			for(int i = 0; i < 7; i++) Bodies.Add((SaveData.Female?21:1)+i);
			for(int i = 0; i < SaveData.BodyUnlocks.Count; i++) {
				if(SaveData.BodyUnlocks[i]) Bodies.Add((SaveData.Female?31:11)+i);
			}
		}

		public void SetBody(int body, Color colour) {
			if(SaveData == null) { return; }
			SaveData.BodyR = colour.R;
			SaveData.BodyG = colour.G;
			SaveData.BodyB = colour.B;
			SaveData.Body = body;
			UpdateCharacter();
			UpdateColourSetterVisiblity();
		}

		/// <summary>
		/// Passing false stores the colour without redrawing.
		/// </summary>
		public void SetBodyColour(Color colour, bool updateCharacter = true) {
			SaveData.BodyR = colour.R;
			SaveData.BodyG = colour.G;
			SaveData.BodyB = colour.B;
			if(updateCharacter) UpdateCharacter();
		}

		/// <summary>
		/// Does nothing if the gender is unchanged. Otherwise it resets body and head to the start
		/// of that gender's range and rebuilds Bodies.
		/// </summary>
		public void SetGender(bool female) {
			if(SaveData == null || SaveData.Female == female) return;
			SaveData.Female = female;
			if(female) {
				SaveData.Body = 21;
				SaveData.Head = 21;
			}else {
				SaveData.Body = 1;
				SaveData.Head = 1;
			}
			SetupBodiesList();
			UpdateCharacter();
			UpdateColourSetterVisiblity();
		}

		/// <summary>
		/// The body colour comes from the list only for a colourable body and is otherwise white.
		/// </summary>
		public void RandomiseCharacter() {
			bool fem = Utils.RandomInt(0, 1) == 0;
			int body = Utils.RandomInt(1, 7) + (fem?20:0);
			Color hair = Color.White;
			if(Rupert.BodyIsColourable(body)) {
				List<Color> choices = new List<Color>() {
					new Color(226,215,183),
					new Color( 95,122,152),
					new Color(131, 96, 55),
					new Color(102, 80, 61),
					new Color(213, 99, 74),
					new Color(189,189,189),
					new Color(120,119,210),
					new Color(255,211, 88)
				};
				hair = choices[Utils.RandomInt(0, choices.Count-1)];
			}
			InputCharName.DisplayedString = Language.RandomSuvivorName(fem);
			SaveData.Female = fem;
			SaveData.Head = Utils.RandomInt(1, 10) + (fem?20:0);
			SaveData.Hair = Utils.RandomInt(1, 14);
			SaveData.Body = body;
			// Rebuilt after Female is set, since the list depends on it.
			SetupBodiesList();
			SaveData.BodyR = hair.R;
			SaveData.BodyG = hair.G;
			SaveData.BodyB = hair.B;
			UpdateCharacter();
			UpdateColourSetterVisiblity();
		}

		/// <summary>
		/// Hiding the colour button also shows and enables both gender buttons. ColourSetter may be
		/// null here.
		/// </summary>
		public void UpdateColourSetterVisiblity() {
			ChangeBodyColour.Visible = Rupert.BodyIsColourable(SaveData.Body);
			ChangeBodyColour.Enabled = ChangeBodyColour.Visible;
			if(!ChangeBodyColour.Visible) {
				if(ColourSetter != null) {
					ColourSetter.Visible = false;
					ColourSetter.ComponentsEnabled = false;
				}
				SetMale.Visible = true;
				SetMale.Enabled = true;
				SetFemale.Visible = true;
				SetFemale.Enabled = true;
			}
			ChangeBodyRight.ComponentRight = ChangeBodyColour.Visible ? ChangeBodyColour : Button_Accept;
			if(ColourSetter != null && ColourSetter.Visible) {
				SetMale.ComponentDown  = ColourSetter.SliderRed;
				SetFemale.ComponentDown = ColourSetter.SliderRed;
				Randomise.ComponentDown = ColourSetter.SliderRed;
				Button_Cancel.ComponentDown = ColourSetter.InputRed;
			} else {
				SetMale.ComponentDown  = null;
				SetFemale.ComponentDown = null;
				Randomise.ComponentDown = null;
				Button_Cancel.ComponentDown = null;
			}
		}

		public void ToggleColourSetter() {
			ColourSetter.Visible = !ColourSetter.Visible;
			ColourSetter.ComponentsEnabled = ColourSetter.Visible;
			if(ColourSetter.Visible) {
				SetMale.ComponentDown  = ColourSetter.SliderRed;
				SetFemale.ComponentDown = ColourSetter.SliderRed;
				Randomise.ComponentDown = ColourSetter.SliderRed;
				Button_Cancel.ComponentDown = ColourSetter.InputRed;
			} else {
				SetMale.ComponentDown  = null;
				SetFemale.ComponentDown = null;
				Randomise.ComponentDown = null;
				Button_Cancel.ComponentDown = null;
			}
			ChangeBodyRight.ComponentRight = ChangeBodyColour.Visible ? ChangeBodyColour : Button_Accept;
		}

		/// <summary>
		/// Highlights the current choice for the main player's joystick unless the mouse was the
		/// last input used.
		/// </summary>
		public void ToggleHairColourSetter() {
			HairColourSetter.Visible = !HairColourSetter.Visible;
			HairColourSetter.ComponentsEnabled = HairColourSetter.Visible;
			if(HairColourSetter.Visible && !Game.NavigatedUIWithMouseLast) HairColourSetter.HighlightCurrent(MainPlayerJoystickID);
		}
	}
}
