/*
 * Runs a modal panel where one player edits their character's name, head, hair and hair colour,
 * body and body colour, and gender, either for free or, when opened from a HubShop, as a paid
 * purchase. The constructor stores the player, save data, shop and price, then SetupGraphics
 * snapshots the current SaveData values as originals and builds the panel at scale zero. Update
 * fades in the backdrop and grows the panel past 1.05 before settling at 1. After Close it runs
 * the same easing in reverse and removes the panel. OnFunction dispatches events: Accept compares
 * SaveData and BodyColour against the snapshot and pushes any changes, while Close(true) writes
 * the snapshot back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using TALBETRA.UI.Components;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;

namespace TALBETRA.UI
{
    internal partial class CharacterCustomiser : UserInterface
    {
        /// <summary>
        /// Amount charged through Shop.TakeMoney on an accepted change; it is only used when Shop
        /// is set.
        /// </summary>
        private int Price = 0;
        /// <summary>
        /// Shop that opened this panel, or null for the free customiser; it decides which Accept
        /// branch runs, and it gets its components re-enabled and its reference cleared when the
        /// panel closes.
        /// </summary>
        private HubShop Shop;
        /// <summary>
        /// -1 means no player, and SetupGraphics then returns before building anything.
        /// </summary>
        public int PlayerNo = -1;

        // stuff for animations when opened & closed
        private Display.Layer Main;
        /// <summary>
        /// Main panel background; its size drives the centring of Main and the placement of most
        /// controls.
        /// </summary>
        private RectangleShape Back;
        /// <summary>
        /// Strip above the main panel (y = -70) that holds the name input box.
        /// </summary>
        private RectangleShape Back2;
        /// <summary>
        /// Full-screen backdrop whose alpha Update eases toward GreyAlphaTarget.
        /// </summary>
        private RectangleShape Grey;
        /// <summary>
        /// Set by Close; it makes Update ease faster and, once the backdrop alpha is 0 and the
        /// scale is at or below 0, remove the panel.
        /// </summary>
        private bool Closing = false;
        /// <summary>
        /// Backdrop alpha to reach while open; Close sets it to 0.
        /// </summary>
        private byte GreyAlphaTarget = 140;
        /// <summary>
        /// Opening first aims slightly past full size; Update switches this to 1 once it is
        /// reached, which gives a small overshoot-and-settle.
        /// </summary>
        private float MainScaleTarget = 1.05f;
        /// <summary>
        /// Interpolation rate for the opening scale; it becomes 25 for the settle back to 1.
        /// </summary>
        private float MainScaleSpeed = 20f;

        // buttons
        public TALBETRA.UI.Components.Button Button_Accept;
        /// <summary>
        /// Both buttons sit just right of the panel, with Accept 50 pixels above Cancel.
        /// </summary>
        public TALBETRA.UI.Components.Button Button_Cancel;

        /// <summary>
        /// Editable name; on Accept its DisplayedString is compared with SaveData.CharacterName to
        /// tell whether the name changed.
        /// </summary>
        public TALBETRA.UI.Components.InputTextBox InputCharName;

        // below this line are buttons at the bottom
        public TALBETRA.UI.Components.Button ChangeHeadLeft;
        /// <summary>
        /// Arrows are mirrored with ScaleX = -1 for the left-hand variant and share one arrow
        /// sprite.
        /// </summary>
        public TALBETRA.UI.Components.Button ChangeHeadRight;

        public TALBETRA.UI.Components.Button ChangeBodyLeft;
        public TALBETRA.UI.Components.Button ChangeBodyRight;

        /// <summary>
        /// Shown only when Rupert.BodyIsColourable reports that the current body can take a colour.
        /// </summary>
        public TALBETRA.UI.Components.Button ChangeBodyColour;
        public TALBETRA.UI.Components.Button ChangeHairColour;

        /// <summary>
        /// RGB colour picker for the body, with eight preset colours; its visibility starts as the
        /// inverse of ChangeBodyColour's.
        /// </summary>
        public TALBETRA.UI.Components.ColourSetter ColourSetter;
        /// <summary>
        /// Hair colour picker, hidden and disabled at start; a pick arrives as
        /// FuncEvent.HairColourSetter with the preset index.
        /// </summary>
        public TALBETRA.UI.Components.PresetColourSetter HairColourSetter;

        public TALBETRA.UI.Components.Button SetMale;
        public TALBETRA.UI.Components.Button SetFemale;

        public TALBETRA.UI.Components.Button Randomise;

        // sprite previews
        private AnimatedSprite Character;
        /// <summary>
        /// Character whose live Current* fields and BodyColour are written on Accept.
        /// </summary>
        public Rupert Player;
        /// <summary>
        /// Shared save record; the edit handlers change Head, Hair, Female and Body here directly,
        /// which is why Close(true) must restore them.
        /// </summary>
        public SaveData SaveData;

        // body stuff
        private Color BodyColour;

        /// <summary>
        /// Filled by SetupBodiesList on each SetupGraphics.
        /// </summary>
        private List<int> Bodies;

        // cancel changes stuff
        private int OriginalHead;
        /// <summary>
        /// Snapshot taken in SetupGraphics; Accept diffs against these values and Close(true)
        /// writes them back.
        /// </summary>
        private int OriginalHair;
        private bool OriginalGender;
        private int OriginalBody;
        public int LastUnlockedSpecialHeadMale = -1;
        public int LastUnlockedSpecialHeadFemale = -1;
        /// <summary>
        /// Comes from Player.BodyColour, or white when there is no Player.
        /// </summary>
        private Color OriginalBodyColour;

        /// <summary>
        /// Optional second overlay; Update fades it toward OverGreyAlphaTarget only when it exists.
        /// </summary>
        private RectangleShape OverGrey;

        /// <summary>
        /// Sub-editors that Close also closes, without the restore flag.
        /// </summary>
        public TALBETRA.UI.SurvivorEquipEditor SurvivorEquipEditor;
        public TALBETRA.UI.Components.SurvivorPerkEditor SurvivorPerkEditor;
        private byte OverGreyAlphaTarget = 0;

        public PlayerHUD PlayerHUD;
        public AnimatedSprite PlayerHUDBack;
        /// <summary>
        /// Y the PlayerHUD slides toward; Close sets it below the bottom edge of the screen.
        /// </summary>
        private float PlayerHUDYTarget;

        /// <summary>
        /// Raised only by the free (no shop) Accept path, after the changes are applied.
        /// </summary>
        public event EventHandler Accepted;

        /// <summary>
        /// All fields must be assigned before SetupGraphics runs at the end, since it reads
        /// PlayerNo, SaveData and Player.
        /// </summary>
        public CharacterCustomiser(Game Game, int playerNo, Rupert player, SaveData saveData, HubShop shop = null, int price = 0)
            : base(Game)
        {
            CloseOnEsc = true;

            PlayerNo = playerNo;
            Player = player;
            MainPlayerJoystickID = GetJoystickID(PlayerNo);
            // When this instance is a multiplayer client, input is attributed to local player 0
            // instead of PlayerNo.
            MainPlayerNo = (!Game.Multiplayer || Game.IsServer) ? PlayerNo : (int)0;

            this.SaveData = saveData;

            Shop = shop;
            Price = price;

            SetupGraphics(false);
        }

        /// <summary>
        /// Also called with recreated = true to rebuild, in which case the old children are cleared
        /// first. Each call takes a fresh snapshot of SaveData, so a rebuild mid-edit treats the
        /// current edits as the new originals.
        /// </summary>
        public override void SetupGraphics(bool recreated)
        {
            if (PlayerNo == -1)
                return;

            OriginalHead = SaveData.Head;
            OriginalHair = SaveData.Hair;
            OriginalGender = SaveData.Female;
            OriginalBody = SaveData.Body;
            OriginalBodyColour = Player == null ? Color.White : Player.BodyColour;

            BodyColour = OriginalBodyColour;

            SetupBodiesList();

            if (recreated)
                Clear(false);

            // if the game's already started, then make the cursor visible for keyboard players
            if (Game.Started)
            {
                // Only keyboard-style control types get the mouse cursor shown; joypad-only
                // players keep it hidden.
                if (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard)
                    Game.CursorVisible = true;
            }

            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey, true, true);

            Back = new RectangleShape(new Vector2f(308, 200));
            Back.FillColor = new Color(15, 15, 15, 200);
            Back.OutlineColor = new Color(255, 255, 255, 200);
            Back.OutlineThickness = 4f;

            Main = new TALBETRA.Display.Layer();
            // Centres the panel at full size; Update recomputes this as the scale changes.
            Main.Position = new Vector2f((Game.Size.X - Back.Size.X) / 2f, (Game.Size.Y - Back.Size.Y) / 2f);
            AddChild(Main, true, true);

            Main.AddChild(Back, true, true);

            // setup buttons
            #region Buttons

            Button_Cancel = AddButton("gui/button/simpleCross.xml", 1, Main);
            Button_Cancel.Position = new Vector2f(Back.Size.X + 2, Back.Size.Y);

            Button_Accept = AddButton("gui/button/simpleTick.xml", 2, Main);
            Button_Accept.Position = new Vector2f(Back.Size.X + 2, Back.Size.Y - 50);
            #endregion

            Back2 = new RectangleShape(new Vector2f(308, 60));
            Back2.FillColor = new Color(15, 15, 15, 200);
            Back2.OutlineColor = new Color(255, 255, 255, 200);
            Back2.OutlineThickness = 3f;
            Back2.Position = new Vector2f(0, -70);
            Main.AddChild(Back2, true, true);

            InputCharName = new InputTextBox(this, SaveData.CharacterName, Fonts.GetBestFitFont(SaveData.CharacterName), 40, Back.Size.X - 20, 0, null);
            InputCharName.Position = new Vector2f(12, -60);
            InputCharName.Name = "Player Name";
            InputCharName.Style = new UI.Components.ShapeStyle() { TextColour = SFML.Graphics.Color.White, BackColour = new Color(255, 255, 255, 40) };
            InputCharName.StyleOver = new UI.Components.ShapeStyle() { TextColour = SFML.Graphics.Color.White, BackColour = new Color(255, 255, 255, 60), BackOutlineColour = SFML.Graphics.Color.White };
            InputCharName.StyleActive = new UI.Components.ShapeStyle() { TextColour = SFML.Graphics.Color.White, BackColour = new Color(255, 255, 255, 90), BackOutlineColour = SFML.Graphics.Color.White };
            InputCharName.MaxLength = 20;
            InputCharName.UpdateStyle();
            InputCharName.TextChanged += OnCharNameChanged;
            // Hit area is the box background trimmed by 30 pixels on the right, so the right end
            // of the box does not take clicks.
            InputCharName.CustomHitRect = InputCharName.Back.GetGlobalBounds();
            InputCharName.CustomHitRect.Width -= 30f;

            // Only the main input player may click the name box.
            if (MainPlayerNo != 0)
                InputCharName.MouseEnabled = false;

            Main.AddChild(InputCharName, true, true);

            // head
            ChangeHeadLeft = AddButton("gui/button/arrow.xml", 3, Main);
            ChangeHeadLeft.ScaleX = -1f;
            ChangeHeadLeft.Position = new Vector2f(75f, 50);
            ChangeHeadLeft.HitRect = new FloatRect(-20, -20, 40, 40);

            ChangeHeadRight = AddButton("gui/button/arrow.xml", 4, Main);
            ChangeHeadRight.Position = new Vector2f(Back.Size.X - 75f, ChangeHeadLeft.Y);
            ChangeHeadRight.HitRect = new FloatRect(-20, -20, 40, 40);

            // body
            ChangeBodyLeft = AddButton("gui/button/arrow.xml", 5, Main);
            ChangeBodyLeft.ScaleX = -1f;
            ChangeBodyLeft.Position = new Vector2f(75f, Back.Size.Y / 2);

            ChangeBodyRight = AddButton("gui/button/arrow.xml", 6, Main);
            ChangeBodyRight.Position = new Vector2f(Back.Size.X - 75f, ChangeBodyLeft.Y);

            // body colour
            ChangeBodyColour = AddButton("gui/button/colour.xml", 9, Main);
            ChangeBodyColour.Position = new Vector2f(Back.Size.X - 30f, ChangeBodyRight.Y);
            // Enabled follows Visible, so a hidden colour button also cannot be navigated to or
            // clicked.
            ChangeBodyColour.Visible = Rupert.BodyIsColourable(SaveData.Body);
            ChangeBodyColour.Enabled = ChangeBodyColour.Visible;
            ChangeBodyColour.HitRect = new FloatRect(-20, -20, 40, 40);

            // hair
            ChangeHairColour = AddButton("gui/button/colour.xml", 10, Main);
            ChangeHairColour.Position = new Vector2f(Back.Size.X - 30f, 50f);
            ChangeHairColour.HitRect = new FloatRect(-20, -20, 40, 40);

            // gender
            SetMale = AddButton("gui/button/male.xml", 7, Main, 10);
            SetMale.Position = new Vector2f(Back.Size.X / 2 - 25, 200f);
            SetMale.HitRect = new FloatRect(-20, -20, 40, 40);

            SetFemale = AddButton("gui/button/female.xml", 8, Main, 11);
            SetFemale.Position = new Vector2f(Back.Size.X / 2 + 25, 200f);
            SetFemale.HitRect = new FloatRect(-20, -20, 40, 40);

            Randomise = AddButton("gui/button/random.xml", 15, Main);
            Randomise.Position = new Vector2f(Back.Size.X / 2 + 80, 200f);
            Randomise.HitRect = new FloatRect(-20, -20, 40, 40);

            // hair colour setter
            HairColourSetter = new UI.Components.PresetColourSetter(this, 12, new Vector2f((Back.Size.X - 322) / 2, -185f));
            HairColourSetter.Visible = false;
            HairColourSetter.ComponentsEnabled = false;
            Main.AddChild(HairColourSetter, true, true);

            // colour setter
            ColourSetter = new UI.Components.ColourSetter(this, 11, OriginalBodyColour);
            ColourSetter.Position = new Vector2f((Back.Size.X - 310) / 2f, 250f);
            ColourSetter.AddPresets(new Color[8] {
                new Color(226, 215, 183),
                new Color(95, 122, 152),
                new Color(131, 96, 55),
                new Color(102, 80, 61),
                new Color(213, 99, 74),
                new Color(189, 189, 189),
                new Color(120, 119, 210),
                new Color(255, 211, 88)
            });
            // Picker visibility is the opposite of the button's here; ToggleColourSetter is called
            // after the layout is built, and ComponentsEnabled follows the visibility so hidden
            // sliders do not take input.
            ColourSetter.Visible = !ChangeBodyColour.Visible;
            // we can enabled it into the component manager, meaning the buttons/inputboxes will work
            ColourSetter.ComponentsEnabled = ColourSetter.Visible;
            Main.AddChild(ColourSetter, true, true);

            // character
            Character = Graphics.GetAnimatedSprite(Game, "character/rupert/rupert.xml", true, true);
            Character.GotoAndStop(1);
            UpdateCharacter();
            // Sprite sits near the bottom centre of the panel, offset 10 pixels left.
            Character.Position = new Vector2f(Back.Size.X / 2 - 10, Back.Size.Y - 25);
            Main.AddChild(Character, true, true);

            #region Component Next & Prev
            // next
            InputCharName.ComponentRight = Button_Accept;
            InputCharName.ComponentDown = ChangeHeadLeft;
            InputCharName.ComponentUp = Button_Cancel;

            Button_Accept.ComponentDown = Button_Cancel;
            Button_Accept.ComponentLeft = Randomise;
            Button_Accept.ComponentUp = ChangeBodyRight;

            Button_Cancel.ComponentUp = Button_Accept;
            Button_Cancel.ComponentLeft = Randomise;

            ChangeHeadLeft.ComponentUp = InputCharName;
            ChangeHeadLeft.ComponentRight = ChangeHeadRight;
            ChangeHeadLeft.ComponentDown = ChangeBodyLeft;

            ChangeHeadRight.ComponentUp = InputCharName;
            ChangeHeadRight.ComponentLeft = ChangeHeadLeft;
            ChangeHeadRight.ComponentDown = ChangeBodyRight;
            ChangeHeadRight.ComponentRight = ChangeHairColour;

            ChangeBodyLeft.ComponentRight = ChangeBodyRight;
            ChangeBodyLeft.ComponentUp = ChangeHeadLeft;
            ChangeBodyLeft.ComponentDown = SetMale;

            ChangeBodyRight.ComponentLeft = ChangeBodyLeft;
            ChangeBodyRight.ComponentUp = ChangeHeadRight;
            // Skips the body colour button when it is hidden, so navigation never lands on a
            // control that cannot be seen.
            ChangeBodyRight.ComponentRight = (ChangeBodyColour.Visible ? ChangeBodyColour : Button_Accept);
            ChangeBodyRight.ComponentDown = Randomise;

            ChangeHairColour.ComponentUp = InputCharName;
            ChangeHairColour.ComponentDown = ChangeBodyColour;
            ChangeHairColour.ComponentLeft = ChangeHeadRight;
            ChangeHairColour.ComponentRight = Button_Accept;

            ChangeBodyColour.ComponentLeft = ChangeBodyRight;
            ChangeBodyColour.ComponentRight = Button_Accept;
            ChangeBodyColour.ComponentUp = ChangeHairColour;
            ChangeBodyColour.ComponentDown = Randomise;

            SetMale.ComponentRight = SetFemale;

            SetFemale.ComponentLeft = SetMale;
            SetMale.ComponentUp = ChangeBodyLeft;
            SetFemale.ComponentUp = ChangeBodyRight;
            SetFemale.ComponentRight = Randomise;

            Randomise.ComponentLeft = SetFemale;
            Randomise.ComponentRight = Button_Accept;
            Randomise.ComponentUp = ChangeBodyRight;

            // Up from the top row of the colour picker returns to the button that opens it.
            ColourSetter.SliderRed.ComponentUp = ChangeBodyColour;
            ColourSetter.InputRed.ComponentUp = ChangeBodyColour;

            // Control chosen when nothing is selected; SelectionDefaultOnlyIf limits when this
            // applies.
            SelectionDefault = ChangeHeadRight;

            #endregion

            ToggleColourSetter();
            // A controller or keyboard user gets an initial selection on ChangeBodyLeft for this
            // player's joystick; a mouse user starts with none.
            if(!Game.NavigatedUIWithMouseLast)
                ChangeBodyLeft.Select(GetJoystickID(PlayerNo));

            // Panel starts invisible at scale 0 and Update grows it toward MainScaleTarget.
            this.Main.SetScale(0f);

            // Keeps the chat from taking keystrokes while the panel is open; Close releases it.
            if (Game.HUD?.Chat != null) Game.HUD.Chat.CapturingKeyboard = true;

            // In local multiplayer only player 0 uses the mouse, so every Button child is made
            // mouse-insensitive for other players.
            if (Game.LocalMultiplayer && PlayerNo > 0)
            {
                for (int i = 0; i < Components.Count; i++)
                {
                    if (Components[i] is Button)
                        (Components[i] as Button).MouseEnabled = false;
                }
            }
        }
        /// <summary>
        /// True unless the colour picker is visible and already has a selection, so the default
        /// selection does not pull focus out of an open picker.
        /// </summary>
        protected override bool SelectionDefaultOnlyIf()
        {
            return !(ColourSetter != null && ColourSetter.Visible) || ColourSetter.Selection == null;
        }

        /// <summary>
        /// Starts the closing animation instead of removing the panel at once; Update removes it
        /// when the animation finishes. esc = true discards edits.
        /// </summary>
        public override void Close(bool esc = false)
        {
            base.Close(esc);

            if (Game.HUD?.Chat != null) Game.HUD.Chat.CapturingKeyboard = false;

            // Only the fields in the snapshot are restored; the name needs no restore because
            // SaveData.CharacterName is only written on Accept.
            if (esc)
            {
                this.SaveData.Head = OriginalHead;
                this.SaveData.Hair = OriginalHair;
                this.SaveData.Female = OriginalGender;
                this.SaveData.Body = OriginalBody;
                this.SaveData.BodyR = OriginalBodyColour.R;
                this.SaveData.BodyG = OriginalBodyColour.G;
                this.SaveData.BodyB = OriginalBodyColour.B;
            }

            SurvivorEquipEditor?.Close(false);
            SurvivorPerkEditor?.Close(false);

            // Sends the HUD below the screen, 125 pixels past the bottom edge.
            if (PlayerHUD != null) PlayerHUDYTarget = Game.Size.Y + 125;

            Closing = true;
            MainScaleTarget = 0f;
            GreyAlphaTarget = 0;
            ComponentsEnabled = false;

            // Gives input back to the shop that opened this panel.
            if (Shop != null)
                Shop.ComponentsEnabled = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Eases toward the target each frame at rate 8 * dt; the byte cast keeps the alpha in
            // the colour channel's 0–255 range.
            if (Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8 * dt));

            // Closing shrinks at rate 30 * dt, faster than the opening rate held in
            // MainScaleSpeed.
            if (Main.ScaleX != MainScaleTarget)
            {
                if (Closing)
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, 30 * dt, roundRange: 0.005f, round: true, floating: true));
                else
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, MainScaleSpeed * dt, roundRange: 0.005f, round: true, floating: true));
                // Keeps the scaled panel centred. For example, with a 1280-wide window and scale
                // 0.5, the X is (1280 - 308 * 0.5) / 2 = 563.
                Main.Position = new Vector2f((Game.Size.X - Back.Size.X * Main.ScaleX) / 2f, (Game.Size.Y - Back.Size.Y * Main.ScaleY) / 2f);
            }
            else if (MainScaleTarget == 1.05f)
            {
                // Reached the overshoot, so settle back to exactly 1 at a slightly higher rate.
                MainScaleTarget = 1;
                MainScaleSpeed = 25;
            }

            // Removal waits for both the backdrop fade and the shrink to finish. The shop's
            // reference is cleared so it can open a new customiser.
            if (Closing && Grey.FillColor.A == 0 && Main.ScaleX <= 0f)
            {
                Parent.RemoveChild(this, false, true);
                if (Shop != null) Shop.CharacterCustomiser = null;
            }

            if (PlayerHUD != null && PlayerHUD.Y != PlayerHUDYTarget)
            {
                // Slides faster while closing (20) than while opening (6), and the background
                // follows 12 pixels above.
                PlayerHUD.Y = Utils.LinearInterpolate(PlayerHUD.Y, PlayerHUDYTarget, (Closing ? 20 : 6) * dt, roundRange: 1, round: true, floating: true);
                PlayerHUDBack.Y = PlayerHUD.Y - 12;
            }

            if (OverGrey != null && OverGrey.FillColor.A != OverGreyAlphaTarget)
                OverGrey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(OverGrey.FillColor.A, OverGreyAlphaTarget, 8 * dt));
        }

        /// <summary>
        /// Handles events from this panel's controls. Edit events change SaveData or BodyColour
        /// directly, and Accept and Delete decide whether those edits are kept.
        /// </summary>
        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            switch ((FuncEvent)id)
            {
                // Delete cancels: the edits are restored from the snapshot.
                case FuncEvent.Delete: Close(true); break;
                // Both Accept branches write the new name and a best-fit font number into
                // SaveData, copy changed head, hair, body and colour onto Player, and send a
                // ChangeBody network event. The shop branch also updates Game.Players, both HUDs
                // and the price.
                case FuncEvent.Accept:
                    // update the character's stats on disk & in the system if there were any changes

                    if (SaveData.Body == 31 || SaveData.Body == 11)
                        SetBodyColour(new Color(241, 114, 29), false);

                    // Name, head, hair, gender, body and body colour count as a change. If none
                    // changed, the else branch calls Close(true), which restores the originals.
                    if (InputCharName.DisplayedString != this.SaveData.CharacterName || this.SaveData.Head != OriginalHead || this.SaveData.Hair != OriginalHair || this.SaveData.Female != OriginalGender || this.SaveData.Body != OriginalBody || this.BodyColour.R != this.OriginalBodyColour.R || this.BodyColour.G != this.OriginalBodyColour.G || this.BodyColour.B != OriginalBodyColour.B)
                    {
                        // Paid path: as well as SaveData and Player, it updates the shared
                        // Game.Players entry and the HUDs, so other views show the result.
                        if (Shop != null)
                        {

                            // buying a customiser from the hub
                            bool nameChanged = InputCharName.DisplayedString != this.SaveData.CharacterName;

                            if (nameChanged)
                            {
                                this.SaveData.CharacterName = InputCharName.DisplayedString;
                                // Font number is recomputed from the new name so that the
                                // displayed font suits its characters.
                                this.SaveData.CharacterNameFont = Fonts.GetBestFitFontNo(this.SaveData.CharacterName);

                                Game.Players[PlayerNo].Name = this.SaveData.CharacterName;
                                Game.Players[PlayerNo].NameFont = this.SaveData.CharacterNameFont;
                            }

                            if (this.SaveData.Head != OriginalHead)
                            {
                                Game.Players[PlayerNo].Head = this.SaveData.Head;
                                Player.CurrentHead = this.SaveData.Head;
                            }

                            if (this.SaveData.Hair != OriginalHair)
                            {
                                Game.Players[PlayerNo].Hair = this.SaveData.Hair;
                                Player.CurrentHair = this.SaveData.Hair;
                            }

                            if (this.SaveData.Body != OriginalBody)
                                Player.CurrentBody = this.SaveData.Body;

                            if (Player.BodyColour != BodyColour)
                                Player.BodyColour = BodyColour;

                            // update the player name to whatever is typed, only if we're in-game
                            if (Game.HUD != null && Game.HUD.Players.Count > 0 && PlayerNo < Game.HUD.Players.Count && Game.HUD.Players[PlayerNo] != null)
                            {
                                Game.HUD.Players[PlayerNo].UpdateProfile(PlayerNo);
                                Game.HUD.Players[PlayerNo].PlayerName.DisplayedString = SaveData.CharacterName;
                                Game.HUD.Players[PlayerNo].PlayerName.Font = Fonts.GetFont(SaveData.CharacterNameFont);
                            }

                            // also, if we're in the hub, everyone needs to see the player's new name
                            if (Shop != null)
                            {
                                this.Shop.PlayerHUD.UpdateProfile(PlayerNo);
                                this.Shop.PlayerHUD.PlayerName.DisplayedString = this.SaveData.CharacterName;
                                Shop.PlayerHUD.PlayerName.Font = Fonts.GetFont(SaveData.CharacterNameFont);
                            }

                            // tell all clients to update
                            if (nameChanged)
                                (Game.Players[PlayerNo].Character as Rupert).NetworkObjectEvent((int)RuPartNetworkEvents.ChangeBody, new object[] { (byte)this.SaveData.Body, this.BodyColour.R, this.BodyColour.G, this.BodyColour.B, true, this.SaveData.CharacterName, (byte)this.SaveData.Head, (byte)this.SaveData.Hair });
                            else
                                (Game.Players[PlayerNo].Character as Rupert).NetworkObjectEvent((int)RuPartNetworkEvents.ChangeBody, new object[] { (byte)this.SaveData.Body, this.BodyColour.R, this.BodyColour.G, this.BodyColour.B, false, (byte)this.SaveData.Head, (byte)this.SaveData.Hair });

                            // Charged only on this path and only when something changed; an
                            // unchanged Accept closes for free.
                            Shop.TakeMoney(Price);

                            // add 1 to the stat "boughtCustomiser" if we've got Steamworks enabled
                            int boughtCustomiser = 0;
                            // The stat is only written if reading it succeeded; the pre-increment
                            // stores the read value plus one.
                            if (TALBETRA.Game.SteamworksEnabled && Steamworks.SteamUserStats.GetStat("bought_customiser", out boughtCustomiser))
                                Steamworks.SteamUserStats.SetStat("bought_customiser", ++boughtCustomiser);
                        }
                        else
                        {
                            // normal character appearance customiser (no money involved)
                            bool nameChanged = InputCharName.DisplayedString != this.SaveData.CharacterName;
                            if (nameChanged)
                            {
                                this.SaveData.CharacterName = InputCharName.DisplayedString;
                                this.SaveData.CharacterNameFont = Fonts.GetBestFitFontNo(this.SaveData.CharacterName);
                            }

                            // Free path: only SaveData and Player are updated here, and
                            // Game.Players and the HUDs are left alone.
                            if (this.SaveData.Head != OriginalHead)
                                Player.CurrentHead = this.SaveData.Head;

                            if (this.SaveData.Hair != OriginalHair)
                                Player.CurrentHair = this.SaveData.Hair;

                            if (this.SaveData.Body != OriginalBody)
                                Player.CurrentBody = this.SaveData.Body;

                            if (Player.BodyColour != BodyColour)
                                Player.BodyColour = BodyColour;

                            if (nameChanged)
                                Player.NetworkObjectEvent((int)RuPartNetworkEvents.ChangeBody, new object[] { (byte)this.SaveData.Body, this.BodyColour.R, this.BodyColour.G, this.BodyColour.B, true, this.SaveData.CharacterName, (byte)this.SaveData.Head, (byte)this.SaveData.Hair });
                            else
                                Player.NetworkObjectEvent((int)RuPartNetworkEvents.ChangeBody, new object[] { (byte)this.SaveData.Body, this.BodyColour.R, this.BodyColour.G, this.BodyColour.B, false, (byte)this.SaveData.Head, (byte)this.SaveData.Hair });

                            // Fires before Close(false) starts the closing animation.
                            Accepted?.Invoke(this, EventArgs.Empty);
                        }
                        // Close(false) keeps the new values. Close(true) in the else branch
                        // restores the originals.
                        Close(false);
                    }
                    else
                        Close(true);
                    break;
                case FuncEvent.ChangeHeadLeft: ChangeHead(-1); break;
                case FuncEvent.ChangeHeadRight: ChangeHead(1); break;
                case FuncEvent.ChangeBodyLeft: ChangeBody(-1); break;
                case FuncEvent.ChangeBodyRight: ChangeBody(1); break;
                case FuncEvent.ToggleColourSetter: ToggleColourSetter(); break;
                case FuncEvent.ToggleHairColourSetter: ToggleHairColourSetter(); break;
                case FuncEvent.SetMale: SetGender(false); break;
                case FuncEvent.SetFemale: SetGender(true); break;
                case FuncEvent.Randomise: RandomiseCharacter(); break;
                case FuncEvent.ColourSetter:
                    // A Color argument comes from the picker and sets the body colour; anything
                    // else is passed back to the ColourSetter to handle itself.
                    if (args.Length > 0 && args[0] is Color) SetBodyColour((Color)args[0], updateCharacter: true);
                    else ColourSetter.OnFunction(id, joystickID, args);
                    break;
                case FuncEvent.HairColourSetter:
                    // args[0] is the chosen preset index, and the hair value stored is one higher,
                    // so preset 0 gives hair 1.
                    int value = (int)args[0];
                    ChangeHair(value + 1);
                    // Keeps the picker's highlighted preset in sync with the choice.
                    HairColourSetter.CurrentColourSelection = value;

                    // recoil, for controller mode
                    if (joystickID != -1 || !Game.NavigatedUIWithMouseLast) // if we're in single player, the joystickID will always be -1
                    {
                        // For controller or keyboard use the picker is toggled after a choice and
                        // focus returns to the hair colour button.
                        ToggleHairColourSetter();
                        ChangeHairColour.Select(MainPlayerJoystickID);
                    }
                    break;

                case FuncEvent.SurvivorEquipEditor:
                    break;
                case FuncEvent.SurvivorPerkEditor:
                    // fix up the player's hearts so perks work correctly
                    if (Player.HealthMax < (uint)(this.SaveData.Hearts * 20000))
                    {
                        Player.HealthMax = (uint)(this.SaveData.Hearts * 20000);
                        Player.Heal(20000);
                    }

                    // Perks are re-applied after any health change above, so they see the raised
                    // maximum.
                    Player.UpdatePerks();
                    break;
            }
        }
    }
}
