/*
 * Builds and runs the editing overlay shown on a character card, where one player sets the
 * character's name, head, body, body colour, hair colour and gender, or randomises them, then
 * accepts or cancels. SetupGraphics creates the name box, buttons and hair colour picker,
 * positions them relative to the card's backgrounds, and wires up which control each controller
 * direction moves to. Button presses come back through OnFunction as FuncEvent ids and are turned
 * into calls on the owning CharacterCard. The two toggle methods and UpdateColourSetterVisiblity
 * keep control visibility, enabled state and navigation links consistent while a colour picker is
 * open. Typing certain names into the name box also changes the card directly.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class CharacterCardEdit : UserInterface
    {
        /// <summary>
        /// Card being edited; it is also set as Parent, and most positions below are measured from
        /// its Back and Back2 shapes.
        /// </summary>
        public CharacterCard Card;
        public InputTextBox InputCharName;
        Button Accept;
        Button Delete;
        public Button ChangeHeadLeft;
        public Button ChangeHeadRight;
        public Button ChangeBodyLeft;
        public Button ChangeBodyRight;
        public Button ChangeBodyColour;
        public Button ChangeHairColour;
        /// <summary>
        /// Stays null until AddColourSetter is called, and SetupGraphics resets it to null, so body
        /// colour editing does nothing until it is added again after a rebuild.
        /// </summary>
        public ColourSetter ColourSetter;
        /// <summary>
        /// Recreated on every SetupGraphics call and starts hidden.
        /// </summary>
        public PresetColourSetter HairColourSetter;
        public Button SetMale;
        public Button SetFemale;
        public Button Randomise;
        /// <summary>
        /// SetupGraphics returns early until the constructor sets this, so any call made before
        /// Card and the player fields are assigned does nothing.
        /// </summary>
        private bool Initialised = false;
        public CharacterCardEdit(Game Game, CharacterCard card, int playerNo = 0) : base(Game)
        {
            Card = card;
            Parent = card;
            MainPlayerNo = playerNo;
            // If the player number has no joystick (-1) but the main menu has one, the main menu's
            // joystick is used, so controller selection and highlighting still have a device to
            // target.
            MainPlayerJoystickID = GetJoystickID(playerNo);
            if (MainPlayerJoystickID == -1 && Game.MainMenu.MainPlayerJoystickID != -1)
                MainPlayerJoystickID = Game.MainMenu.MainPlayerJoystickID;
            Initialised = true;
            // Explicit first build with recreated false, made once the fields it reads are in
            // place.
            SetupGraphics(false);
        }
        public override void SetupGraphics(bool recreated)
        {
            if (!Initialised) return;
            base.SetupGraphics(recreated);
            // On a rebuild, existing content is cleared first before every control is created
            // again.
            if (recreated) Clear(false);
            ColourSetter = null;
            HairColourSetter = null;
            string s = Card.SaveData.CharacterName;
            InputCharName = new InputTextBox(this, s, Fonts.Default, 40, Card.Back.Size.X - 20, 0, null);
            // Centres the box vertically in the strip above Back2, e.g. Back2 at y 100 and a box
            // 40 high gives y (100 - 40) / 2 = 30.
            InputCharName.Position = new Vector2f(10, (Card.Back2.Position.Y - InputCharName.Height) / 2);
            InputCharName.Name = "Player Name";
            InputCharName.Style = new ShapeStyle() { TextColour = Color.White, BackColour = new Color(255, 255, 255, 40) };
            InputCharName.StyleOver = new ShapeStyle() { TextColour = Color.White, BackColour = new Color(255, 255, 255, 60), BackOutlineColour = Color.White };
            InputCharName.StyleActive = new ShapeStyle() { TextColour = Color.White, BackColour = new Color(255, 255, 255, 90), BackOutlineColour = Color.White };
            InputCharName.MaxLength = 20;
            InputCharName.UpdateStyle();
            InputCharName.TextChanged += OnCharNameChanged;
            // The box runs from x 10 to Back.Size.X - 10, while the Delete and Accept hit areas
            // start 30 pixels left of the card's right edge, so trimming 30 pixels off the right
            // of the box's hit area keeps a click there from also landing in the name box.
            InputCharName.CustomHitRect = InputCharName.Back.GetGlobalBounds();
            InputCharName.CustomHitRect.Width -= 30;
            // Only player 0 edits with the mouse; other players' name boxes and, further down, all
            // their buttons ignore it.
            if (MainPlayerNo != 0) InputCharName.MouseEnabled = false;
            AddChild(InputCharName, true, true);
            ChangeHeadLeft = AddButton("gui/button/arrow.xml", (int)FuncEvent.ChangeHeadLeft, this);
            // Mirrors the shared arrow graphic so it points left; the same is done for
            // ChangeBodyLeft.
            ChangeHeadLeft.ScaleX = -1;
            ChangeHeadLeft.Position = new Vector2f(90, 150);
            // Every small button gets a 40 by 40 hit area centred on its position.
            ChangeHeadLeft.HitRect = new FloatRect(-20, -20, 40, 40);
            ChangeHeadRight = AddButton("gui/button/arrow.xml", (int)FuncEvent.ChangeHeadRight, this);
            ChangeHeadRight.Position = new Vector2f(Card.Back.Size.X - 75, ChangeHeadLeft.Y);
            ChangeHeadRight.HitRect = new FloatRect(-20, -20, 40, 40);
            ChangeBodyLeft = AddButton("gui/button/arrow.xml", (int)FuncEvent.ChangeBodyLeft, this);
            ChangeBodyLeft.ScaleX = -1;
            ChangeBodyLeft.Position = new Vector2f(90, 205);
            ChangeBodyLeft.HitRect = new FloatRect(-20, -20, 40, 40);
            ChangeBodyRight = AddButton("gui/button/arrow.xml", (int)FuncEvent.ChangeBodyRight, this);
            ChangeBodyRight.Position = new Vector2f(Card.Back.Size.X - 75, ChangeBodyLeft.Y);
            ChangeBodyRight.HitRect = new FloatRect(-20, -20, 40, 40);
            ChangeBodyColour = AddButton("gui/button/colour.xml", (int)FuncEvent.ToggleColourSetter, this);
            ChangeBodyColour.Position = new Vector2f(Card.Back.Size.X - 30, ChangeBodyLeft.Y);
            // The body colour button starts hidden and disabled when the body value is 1;
            // UpdateColourSetterVisiblity later decides this with Rupert.BodyIsColourable instead.
            ChangeBodyColour.Visible = Card.SaveData.Body != 1;
            ChangeBodyColour.Enabled = ChangeBodyColour.Visible;
            ChangeBodyColour.HitRect = new FloatRect(-20, -20, 40, 40);
            ChangeHairColour = AddButton("gui/button/colour.xml", (int)FuncEvent.ToggleHairColourSetter, this);
            ChangeHairColour.Position = new Vector2f(Card.Back.Size.X - 30, ChangeHeadLeft.Y);
            ChangeHairColour.HitRect = new FloatRect(-20, -20, 40, 40);
            SetMale = AddButton("gui/button/male.xml", (int)FuncEvent.SetMale, this, 10);
            SetMale.Position = new Vector2f(Card.Back.Size.X / 2 - 25, 315);
            SetMale.HitRect = new FloatRect(-20, -20, 40, 40);
            SetFemale = AddButton("gui/button/female.xml", (int)FuncEvent.SetFemale, this, 11);
            SetFemale.Position = new Vector2f(Card.Back.Size.X / 2 + 25, 315);
            SetFemale.HitRect = new FloatRect(-20, -20, 40, 40);
            Randomise = AddButton("gui/button/random.xml", (int)FuncEvent.Randomise, this);
            Randomise.Position = new Vector2f(Card.Back.Size.X / 2 + 80, 315);
            Randomise.HitRect = new FloatRect(-20, -20, 40, 40);
            // Centres the 322-pixel-wide picker on the card, e.g. a 400-pixel card gives x (400 -
            // 322) / 2 = 39.
            HairColourSetter = new PresetColourSetter(this, (int)FuncEvent.HairColourSetter, new Vector2f((Card.Back.Size.X - (322)) / 2, 30));
            HairColourSetter.Visible = false;
            // Hidden and with its components disabled, so it cannot be clicked or selected until
            // ToggleHairColourSetter opens it.
            HairColourSetter.ComponentsEnabled = false;
            Accept = AddButton("gui/button/simpleTick.xml", (int)FuncEvent.Accept, this);
            Accept.Position = new Vector2f(Card.Back.Size.X, 60);
            Accept.SFX_Activate = "";
            // Accept and Delete sit on the card's right edge with larger 60 by 60 hit areas.
            Accept.HitRect = new FloatRect(-30, -30, 60, 60);
            Delete = AddButton("gui/button/simpleCross.xml", (int)FuncEvent.Delete, this);
            Delete.Position = new Vector2f(Card.Back.Size.X, 0);
            Delete.SFX_Activate = "";
            Delete.HitRect = new FloatRect(-30, -30, 60, 60);
            if (HairColourSetter != null) AddChild(HairColourSetter, true, true);
            // Goes through every component added so far and turns off mouse input on each Button
            // for players other than 0.
            if (MainPlayerNo != 0)
            {
                for (int iComponent = 0; iComponent < Components.Count; iComponent++)
                {
                    if (Components[iComponent] is Button)
                        ((Button)Components[iComponent]).MouseEnabled = false;
                }
            }
            // Controller navigation graph: each link names the control selected when that
            // direction is pressed; the bottom row and the colour links are rewired later by
            // ToggleColourSetter and UpdateColourSetterVisiblity.
            InputCharName.ComponentRight = Accept;
            InputCharName.ComponentDown = ChangeHeadLeft;
            InputCharName.ComponentUp = Delete;
            Delete.ComponentLeft = InputCharName;
            Delete.ComponentDown = Accept;
            Accept.ComponentLeft = InputCharName;
            Accept.ComponentUp = Delete;
            Accept.ComponentDown = ChangeHeadRight;
            ChangeHeadLeft.ComponentUp = InputCharName;
            ChangeHeadLeft.ComponentRight = ChangeHeadRight;
            ChangeHeadLeft.ComponentDown = ChangeBodyLeft;
            ChangeHeadRight.ComponentUp = InputCharName;
            ChangeHeadRight.ComponentLeft = ChangeHeadLeft;
            ChangeHeadRight.ComponentDown = ChangeBodyRight;
            ChangeHeadRight.ComponentRight = ChangeHairColour;
            ChangeBodyLeft.ComponentRight = ChangeBodyRight;
            ChangeBodyLeft.ComponentUp = ChangeHeadLeft;
            ChangeBodyRight.ComponentLeft = ChangeBodyLeft;
            ChangeBodyRight.ComponentUp = ChangeHeadRight;
            ChangeBodyRight.ComponentRight = Accept;
            ChangeHairColour.ComponentUp = Accept;
            ChangeHairColour.ComponentDown = ChangeBodyColour;
            ChangeHairColour.ComponentLeft = ChangeHeadRight;
            ChangeHairColour.ComponentRight = Accept;
            ChangeBodyColour.ComponentLeft = ChangeBodyRight;
            ChangeBodyColour.ComponentRight = Accept;
            ChangeBodyColour.ComponentUp = ChangeHairColour;
            SetMale.ComponentRight = SetFemale;
            SetFemale.ComponentLeft = SetMale;
            SetMale.ComponentUp = ChangeBodyLeft;
            SetFemale.ComponentUp = ChangeBodyRight;
            SetFemale.ComponentRight = Randomise;
            ChangeBodyLeft.ComponentDown = SetMale;
            ChangeBodyRight.ComponentDown = Randomise;
            Randomise.ComponentUp = ChangeBodyRight;
            Randomise.ComponentLeft = SetFemale;
            // Controller focus starts on the right head arrow.
            SelectionDefault = ChangeHeadRight;
        }
        protected override bool SelectionDefaultOnlyIf()
        {
            // Default selection may be used when no body colour picker is open, or when one is
            // open but nothing inside it is selected, so focus is not pulled away from a control
            // in the picker.
            return !(ColourSetter != null && ColourSetter.Visible) || ColourSetter.Selection == null;
        }
        public void AddColourSetter()
        {
            // Centres the 310-pixel-wide picker on the card at y 250, level with the bottom button
            // row, which ToggleColourSetter hides while the picker is shown.
            ColourSetter = new ColourSetter(this, (int)FuncEvent.ColourSetter, Color.White) { Position = new Vector2f((Card.Back.Size.X - (310)) / 2, 250) };
            ColourSetter.AddPresets(new Color[]
            {
                new Color(226, 215, 183),
                new Color(95, 122, 152),
                new Color(131, 96, 55),
                new Color(102, 80, 61),
                new Color(213, 99, 74),
                new Color(189, 189, 189),
                new Color(120, 119, 210),
                new Color(255, 211, 88)
            });
            ColourSetter.Visible = false;
            ColourSetter.ComponentsEnabled = false;
            AddChild(ColourSetter, true, true);
            // Pressing up from the red slider or red input returns focus to the body colour
            // button.
            ColourSetter.SliderRed.ComponentUp = ChangeBodyColour;
            ColourSetter.InputRed.ComponentUp = ChangeBodyColour;
        }
        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            // The base handler runs for every event, but the card-specific actions below only run
            // for input from the player who owns this editor.
            base.OnFunction(id, joystickID, args);
            if (GetPlayerNo(joystickID) != MainPlayerNo) return;
            switch ((FuncEvent)id)
            {
                case FuncEvent.Accept:
                    {
                        Card.AcceptNewCharacter();
                        break;
                    }
                case FuncEvent.Delete:
                    {
                        Card.StopEditing();
                        break;
                    }
                case FuncEvent.ChangeHeadLeft:
                    {
                        Card.ChangeHead(-1);
                        break;
                    }
                case FuncEvent.ChangeHeadRight:
                    {
                        Card.ChangeHead(1);
                        break;
                    }
                case FuncEvent.ChangeBodyLeft:
                    {
                        Card.ChangeBody(-1);
                        break;
                    }
                case FuncEvent.ChangeBodyRight:
                    {
                        Card.ChangeBody(1);
                        break;
                    }
                case FuncEvent.ToggleColourSetter:
                    {
                        ToggleColourSetter();
                        break;
                    }
                case FuncEvent.ToggleHairColourSetter:
                    {
                        ToggleHairColourSetter();
                        break;
                    }
                case FuncEvent.SetMale:
                    {
                        Card.SetGender(false);
                        break;
                    }
                case FuncEvent.SetFemale:
                    {
                        Card.SetGender(true);
                        break;
                    }
                case FuncEvent.Randomise:
                    {
                        Card.RandomiseCharacter();
                        break;
                    }
                case FuncEvent.ColourSetter:
                    {
                        // A Color as the first argument is a finished pick and goes to the card as
                        // the body colour; any other arguments are passed back to the picker.
                        if (args.Length > 0 && args[0] is Color)
                            Card.SetBodyColour((Color)args[0], true);
                        else
                            ColourSetter.OnFunction(id, joystickID, args);
                        break;
                    }
                case FuncEvent.HairColourSetter:
                    {
                        // The first argument is the chosen preset index and the hair value is one
                        // higher, e.g. preset 2 gives ChangeHair(3).
                        int colourNo = (int)args[0];
                        Card.ChangeHair(colourNo + 1);
                        HairColourSetter.CurrentColourSelection = colourNo;
                        // With a controller, or when the mouse was not the last input, the picker
                        // closes and focus returns to the hair colour button; a mouse pick leaves
                        // it open.
                        if (joystickID != -1 || !Game.NavigatedUIWithMouseLast)
                        {
                            ToggleHairColourSetter();
                            ChangeHairColour.Select(MainPlayerJoystickID);
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Matches the body colour button to whether the current body can be coloured, and repairs
        /// the navigation links that depend on it.
        /// </summary>
        public void UpdateColourSetterVisiblity()
        {
            // Does nothing when there is no card or no save data to read the body from.
            if (Card?.SaveData == null) return;
            ChangeBodyColour.Visible = Rupert.BodyIsColourable(Card.SaveData.Body);
            ChangeBodyColour.Enabled = ChangeBodyColour.Visible;
            // When the body cannot be coloured, the picker is closed and the bottom row it covered
            // is shown and enabled again.
            if (!ChangeBodyColour.Visible)
            {
                if (ColourSetter != null)
                {
                    ColourSetter.Visible = false;
                    ColourSetter.ComponentsEnabled = false;
                }
                SetMale.Visible = true;
                SetMale.Enabled = true;
                SetFemale.Visible = true;
                SetFemale.Enabled = true;
                Randomise.Visible = true;
                Randomise.Enabled = true;
            }
            // Right from the right body arrow goes to the colour button when it is shown,
            // otherwise to Accept.
            if (ChangeBodyColour.Visible)
                ChangeBodyRight.ComponentRight = ChangeBodyColour;
            else
                ChangeBodyRight.ComponentRight = Accept;
            // Down from the body row leads into the picker when it is open, otherwise to the
            // bottom row.
            if (ColourSetter != null && ColourSetter.Visible)
            {
                ChangeBodyLeft.ComponentDown = ColourSetter.SliderRed;
                ChangeBodyRight.ComponentDown = ColourSetter.SliderRed;
                ChangeBodyColour.ComponentDown = ColourSetter.SliderRed;
            }
            else
            {
                ChangeBodyLeft.ComponentDown = SetMale;
                ChangeBodyRight.ComponentDown = SetFemale;
                ChangeBodyColour.ComponentDown = Randomise;
            }
        }
        /// <summary>
        /// Opens or closes the body colour picker, swapping it with the gender and randomise
        /// buttons it shares space with.
        /// </summary>
        public void ToggleColourSetter()
        {
            // Nothing to toggle until AddColourSetter has created the picker.
            if (ColourSetter == null) return;
            ColourSetter.Visible = !ColourSetter.Visible;
            ColourSetter.ComponentsEnabled = ColourSetter.Visible;
            // While open, the bottom row is hidden and disabled and down from the body row goes to
            // the red slider; closing restores the row and its links.
            if (ColourSetter.Visible)
            {
                ChangeBodyLeft.ComponentDown = ColourSetter.SliderRed;
                ChangeBodyRight.ComponentDown = ColourSetter.SliderRed;
                ChangeBodyColour.ComponentDown = ColourSetter.SliderRed;
                SetMale.Visible = false;
                SetMale.Enabled = false;
                SetFemale.Visible = false;
                SetFemale.Enabled = false;
                Randomise.Visible = false;
                Randomise.Enabled = false;
            }
            else
            {
                ChangeBodyLeft.ComponentDown = SetMale;
                ChangeBodyRight.ComponentDown = SetFemale;
                ChangeBodyColour.ComponentDown = Randomise;
                SetMale.Visible = true;
                SetMale.Enabled = true;
                SetFemale.Visible = true;
                SetFemale.Enabled = true;
                Randomise.Visible = true;
                Randomise.Enabled = true;
            }
        }
        /// <summary>
        /// Opens or closes the hair colour picker, whose components are enabled only while it is
        /// visible.
        /// </summary>
        public void ToggleHairColourSetter()
        {
            HairColourSetter.Visible = !HairColourSetter.Visible;
            HairColourSetter.ComponentsEnabled = HairColourSetter.Visible;
            if (HairColourSetter.Visible)
            {
                // Without the mouse as the last input, the current hair colour is highlighted for
                // the editing player's joystick so the controller starts on it.
                if (!Game.NavigatedUIWithMouseLast)
                    HairColourSetter.HighlightCurrent(MainPlayerJoystickID);
                // The picker sits near the top of the card, so the name box and Accept are
                // disabled while it is open and enabled again when it closes.
                InputCharName.Enabled = false;
                Accept.Enabled = false;
            }
            else
            {
                InputCharName.Enabled = true;
                Accept.Enabled = true;
            }
        }
        /// <summary>
        /// Shows or hides the hair colour button together with its enabled state.
        /// </summary>
        public void SetHairColourEnable(bool enable)
        {
            // No change needed when the button already has the requested state, so an open picker
            // is not toggled needlessly.
            if (ChangeHairColour.Enabled == enable) return;
            ChangeHairColour.Enabled = enable;
            ChangeHairColour.Visible = enable;
            // Disabling while the hair picker is open closes it, which also enables the name box
            // and Accept again.
            if (!enable && HairColourSetter.Visible)
                ToggleHairColourSetter();
        }
        /// <summary>
        /// Checks the typed name against a fixed list of special names and, on a match, applies a
        /// set gender and head to the card.
        /// </summary>
        private void OnCharNameChanged(object source, TextChangedEventArgs e)
        {
            // Quick exit for names under 7 characters before trimming and lowercasing.
            if (InputCharName.DisplayedString.Length < 7) return;
            string toTest = InputCharName.DisplayedString.Trim().ToLowerInvariant();
            // Checked again after trimming, since surrounding spaces can shrink the name, e.g. 9
            // displayed characters with a space at each end leave 7.
            if (toTest.Length < 7) return;
            switch (toTest)
            {
                case "grumparin":
                    Card.SetGender(false);
                    Card.SetHead(61);
                    break;
                case "grumpdan":
                    Card.SetGender(false);
                    Card.SetHead(62);
                    break;
                case "grumpross":
                    Card.SetGender(false);
                    Card.SetHead(63);
                    break;
                case "grumpbarry":
                    Card.SetGender(false);
                    Card.SetHead(64);
                    break;
                case "grumpbrian":
                    Card.SetGender(false);
                    Card.SetHead(65);
                    break;
                case "cmdrholly":
                    Card.SetGender(true);
                    Card.SetHead(66);
                    break;
                case "kkgsuzy":
                    Card.SetGender(true);
                    Card.SetHead(67);
                    break;
                // Besides gender and head, this name sets UnlockedDodger, body 31 with a fixed
                // colour, and the first body unlock flag in the save data.
                case "dexbonus":
                    Card.UnlockedDodger = true;
                    Card.SetGender(true);
                    Card.SetHead(68);
                    Card.SetBody(31, new Color(241,114,29));
                    Card.SaveData.BodyUnlocks[0] = true;
                    break;
                case "jessecox":
                    Card.SetGender(false);
                    Card.SetHead(69);
                    break;
                case "totalbiscuit":
                    Card.SetGender(false);
                    Card.SetHead(70);
                    break;
                case "markiplier":
                    Card.SetGender(false);
                    Card.SetHead(71);
                    break;
                case "pewdiepie":
                    Card.SetGender(false);
                    Card.SetHead(72);
                    break;
                case "jacksepticeye":
                    Card.SetGender(false);
                    Card.SetHead(73);
                    break;
                case "projared":
                    Card.SetGender(false);
                    Card.SetHead(74);
                    break;
                case "completionist":
                    Card.SetGender(false);
                    Card.SetHead(75);
                    break;
                case "finishist":
                    Card.SetGender(false);
                    Card.SetHead(76);
                    break;
                // Any name not in the list leaves the card as it is.
                default:
                    return;
            }
        }
    }
}
