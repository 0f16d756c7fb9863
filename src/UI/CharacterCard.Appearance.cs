/*
 * Edits the look stored in SaveData for the character on this card and pushes each change to the
 * Character animation nodes, the CardEdit panel and, in local co-op on the main menu, the menu's
 * selectors. Head and hair changes set frames on the "head" node directly. Body, colour, gender
 * and randomise changes write SaveData and then call UpdateCharacter and
 * CardEdit.UpdateColourSetterVisiblity. Body frames are grouped by gender: 1–7 for male, 21–27 for
 * female, plus 31 for female when UnlockedDodger is set.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using System;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;

namespace TALBETRA.UI {
    partial class CharacterCard : Button {
        public void SetHead(int head) {
            if (SaveData?.Head == null || Character?.Anim?.GetNode("head")==null) return;
            // Heads numbered above 60 are remembered per gender, and the last line turns off the
            // hair colour setter for them.
            if (head > 60) {
                if (SaveData.Female)
                    LastUnlockedSpecialHeadFemale = head;
                else 
                    LastUnlockedSpecialHeadMale = head;
            }
            SaveData.Head = head;
            Character.Anim.GetNode("head").GotoAndStop(SaveData.Head);
            // Hair is reapplied after the head frame changes so the h child shows SaveData.Hair;
            // nothing happens if that child is not found.
            var headElem = Character.Anim.GetNode("head").GetNode("h", true, 20);
            if (headElem != null) {
                headElem.GotoAndStop(SaveData.Hair);
            }
            // Hat, hatBack and facewear are hidden after every head change.
            Character.Anim.GetNode("head").GetNode("hat").Hide();
            Character.Anim.GetNode("head").GetNode("hatBack").Hide();
            Character.Anim.GetNode("head").GetNode("facewear").Hide();
            if (UI is MainMenu && (UI as MainMenu).LocalCoopMode)
                (UI as MainMenu).UpdateSelectorsCharacterLook(SaveData.ID);
            if (CardEdit != null)
                CardEdit.SetHairColourEnable(head <= 60);
        }

        public void ChangeHair(int hair) {
            if (SaveData?.Head == null) return;
            SaveData.Hair = hair;
            var headElem = Character.Anim.GetNode("head").GetNode("h", true, 20);
            if (headElem != null) {
                headElem.GotoAndStop(SaveData.Hair);
            }
            if (UI is MainMenu && (UI as MainMenu).LocalCoopMode)
                (UI as MainMenu).UpdateSelectorsCharacterLook(SaveData.ID);
        }

        public void ChangeBody(int incDir) {
            if (SaveData?.Body == null) return;
            // The step starts from the body node's current frame, not from SaveData.Body. Female
            // with UnlockedDodger: 27+1 gives 28, which jumps to 31; 31+1 gives 32, which wraps to
            // 21; 21-1 gives 20, which goes to 31; 31-1 gives 30, which goes to 27. Otherwise
            // female wraps between 21 and 27, and male wraps between 1 and 7 (0 becomes 7, 8
            // becomes 1).
            int body = Character.Anim.GetNode("body").CurrentFrame;
            body += incDir;
            if (SaveData.Female) {
                if(UnlockedDodger) {
                    if(body==30) body = 27;
                    else if (body <= 20) body = 31;
                    else if (body > 31) body = 21;
                    else if (body > 27) body = 31;
                } else {
                    if (body <= 20) body = 27;
                    else if (body > 27) body = 21;
                }
            } else if (body <= 0) body = 7;
            else if (body > 7) body = 1;
            SaveData.Body = body;
            UpdateCharacter();
            CardEdit.UpdateColourSetterVisiblity();
        }

        public void SetBody(int body, Color colour) {
            if (SaveData?.Body == null) return;
            SaveData.BodyR = colour.R;
            SaveData.BodyG = colour.G;
            SaveData.BodyB = colour.B;
            SaveData.Body = body;
            UpdateCharacter();
            CardEdit.UpdateColourSetterVisiblity();
        }

        public void SetBodyColour(Color colour, bool updateCharacter = true) {
            if (SaveData?.Body == null) return;
            SaveData.BodyR = colour.R;
            SaveData.BodyG = colour.G;
            SaveData.BodyB = colour.B;
            if (updateCharacter)
                UpdateCharacter();
        }

        public void SetGender(bool female) {
            // Returns early when the gender is unchanged, so the body, head and name are not
            // reset.
            if (SaveData?.Female == null || SaveData.Female == female) return;
            SaveData.Female = female;
            if (female) {
                SaveData.Body = 21;
                SaveData.Head = 21;
                // The name is swapped only while it still equals the other gender's default, so a
                // name the player typed is kept.
                if (CardEdit.InputCharName.DisplayedString == "Rupert") {
                    CardEdit.InputCharName.DisplayedString = "Lucy";
                    OnCharacterNameChanged(null, null);
                }
            } else {
                SaveData.Body = 1;
                SaveData.Head = 1;
                if (CardEdit.InputCharName.DisplayedString == "Lucy") {
                    CardEdit.InputCharName.DisplayedString = "Rupert";
                    OnCharacterNameChanged(null, null);
                }
            }
            UpdateCharacter();
            CardEdit.UpdateColourSetterVisiblity();
        }

        public void RandomiseCharacter() {
            bool female = Utils.RandomInt(0, 1) == 0;
            // Female body and head numbers are the male ranges shifted by 20, the same ranges
            // ChangeBody cycles through.
            int body = (Utils.RandomInt(1, 7) + (female ? 20 : 0));
            Color bodyCol = Color.White;
            // A palette colour is picked only for bodies that Rupert.BodyIsColourable accepts;
            // other bodies stay white.
            if (Rupert.BodyIsColourable(body)) {
                List<Color> colours = new List<Color> { new Color(226, 215, 183), new Color(95, 122, 152),
                    new Color(131, 96, 55), new Color(102, 80, 61), new Color(213, 99, 74), new Color(189, 189, 189),
                    new Color(120, 119, 210), new Color(255, 211, 88)};
                bodyCol = colours[Utils.RandomInt(0, colours.Count - 1)];
            }
            CardEdit.InputCharName.DisplayedString = Language.RandomSuvivorName(female);
            SaveData.Female = female;
            SaveData.Head = Utils.RandomInt(1, 10) + (female ? 20 : 0);
            SaveData.Hair = Utils.RandomInt(1, 14);
            SaveData.Body = body;
            SaveData.BodyR = bodyCol.R;
            SaveData.BodyG = bodyCol.G;
            SaveData.BodyB = bodyCol.B;
            // Called after SaveData is filled so co-op selectors receive the new random name.
            OnCharacterNameChanged(null, null);
            UpdateCharacter();
            CardEdit.UpdateColourSetterVisiblity();
        }

        private void OnCharacterNameChanged(object sender, EventArgs e) {
            if (UI is MainMenu && (UI as MainMenu).LocalCoopMode && CardEdit?.InputCharName != null)
                (UI as MainMenu).UpdateSelectorsCharacterName(SaveData.ID, CardEdit.InputCharName.DisplayedString);
        }
        public override void OnMouseMoved(object sender, MouseMoveEventArgs e) {
            if (!MouseEnabled || Parent == null)
                return;
            Vector2f vector2f = FullPosition(true);
            // The left edge is the card centre minus half the back width, scaled by the parent and
            // padded by 6 on each side. For example, with Parent.X 50, X 100, back width 200 and
            // all scales 1, the left edge is 50 + 0 - 6 = 44 and the width is 212.
            HitRect = new FloatRect(Parent.X + (X - Back.Size.X / 2f) * Parent.ScaleX - 6f, vector2f.Y - 6f, (Back.Size.X + 12f) * ScaleX * Parent.ScaleX, (Back.Size.Y + 12f) * ScaleY * Parent.ScaleY);
            base.OnMouseMoved(sender, e);
        }
    }
}
