/*
 * Implements a main-menu card, a Button subclass, that shows one save's character or a prompt to
 * create, join or pick one, and drives the flow that creates, accepts, cancels and chooses saves.
 * The State field decides what SetupGraphics builds. Each state change (NewCharacter,
 * AcceptNewCharacter, StopEditing, SetCharacter, OpenCharacterSelection) sets State and SaveData,
 * then rebuilds the card with SetupGraphics(true). Update eases position, scale, the player
 * labels, the delete cross and the dim overlay toward their target fields each frame, and detaches
 * the card once its scale reaches zero. Most methods cast UI to MainMenu and change its card list,
 * buttons and Game.Players.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Linq;
using TALBETRA.Display;
using TALBETRA.UI.Components;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.UI
{
    partial class CharacterCard : Button
    {
        /// <summary>
        /// The save this card shows. Null means there is no character yet, as on a new-character
        /// prompt or while selecting. OpenCharacterSelection and StopEditing set it back to null.
        /// </summary>
        public SaveData SaveData;
        /// <summary>
        /// Set only while State is Editing. SetupGraphics clears it on every rebuild and creates it
        /// again only for Editing.
        /// </summary>
        CharacterCardEdit CardEdit;
        /// <summary>
        /// Created when SetupGraphics builds the SelectingCharacter state. Select and Activate
        /// forward to its highlighted card.
        /// </summary>
        public CharacterCardSelector CardSelector;
        /// <summary>
        /// Registered with UI through UI.AddButton rather than as a child of the card. It exists
        /// only for Normal or Editing cards on a MainMenu outside local co-op, and its argument
        /// holds the save ID, or -1 when there is no save.
        /// </summary>
        public Button Delete;

        /// <summary>
        /// Back is the 360x600 panel that every state draws, and its size drives all other layout.
        /// Back2 is the lighter band from y 80 to 320 behind the character.
        /// </summary>
        public RectangleShape Back, Back2;
        TextOutlined CharacterName;
        AnimatedSprite Character;
        HealthHearts Hearts;

        /// <summary>
        /// Labels for the player number and control type, created lazily by ShowPlayerNo. They are
        /// detached before a rebuild clears the children so that ShowPlayerNo can re-add the same
        /// objects.
        /// </summary>
        TextOutlined Player, PlayerController;
        public CharacterCardState State = CharacterCardState.NewCharacter;
        public Color BodyColour;
        Color HatColour;
        Color FacewearColour;
        Color PlayerColor = Color.White;
        /// <summary>
        /// Index into Game.Players for AcceptNewCharacter and UpdatePlayerController. It is shown
        /// one-based in the player label.
        /// </summary>
        public int PlayerNo = 0;

        /// <summary>
        /// Targets that Update eases Position and scale toward. RemoveAnimate sets ScaleDest to 0,
        /// which makes Update remove the card.
        /// </summary>
        public Vector2f PositionDest = new Vector2f();
        public float ScaleDest = 1;

        /// <summary>
        /// Set by RemoveAnimate. When the card has shrunk to zero, Update then reports the deletion
        /// to MainMenu.OnDeletedCharacter before detaching the card.
        /// </summary>
        public bool BeingRemoved = false;

        /// <summary>
        /// Scale targets for the labels and the delete cross: 0 shrinks and hides, 1 shows.
        /// </summary>
        float PlayerScaleDest = 0;
        float PlayerControllerScaleDest = 0;
        float DeleteScaleDest = 0;
        /// <summary>
        /// Current and target alpha of the Dim overlay. Update steps DimAlpha toward the target and
        /// casts it to byte, so both should stay in 0..255.
        /// </summary>
        public float DimAlpha = 0;
        public float DimAlphaTarget = 0;

        public RectangleShape Dim;
        public SelectionIndicator RelativeIndicator;
        public bool UnlockedDodger = false;

        public int LastUnlockedSpecialHeadMale = -1;
        public int LastUnlockedSpecialHeadFemale = -1;

        /// <summary>
        /// Passes empty button text to the base class. All visuals come from SetupGraphics.
        /// </summary>
        public CharacterCard(UserInterface ui, int id, SaveData saveData, CharacterCardState startState = CharacterCardState.NewCharacter, int playerNo = 0) : base(ui, id, "")
        {
            SaveData = saveData;
            State = startState;

            // A card built with a save but the default state shows that save as a Normal card.
            if (State == CharacterCardState.NewCharacter && SaveData != null)
                State = CharacterCardState.Normal;

            PlayerNo = playerNo;
            TintOnHover = true;
            // Must be set before SetupGraphics, which returns early while Initialised is false.
            Initialised = true;

            // False because this is the first build and there are no children to clear.
            SetupGraphics(false);
        }

        public override void Deinit()
        {
            // Delete was added to UI directly, so it is removed from UI here as well.
            base.Deinit();

            if(Delete != null)
              UI.RemoveComponent(Delete);
        }

        public void UpdateID()
        {
            // Refreshes the delete cross's argument after SaveData changes, so it names the
            // current save ID, or -1 without a save.
            if (Delete != null)
                Delete.Arguments = new object[] { (SaveData != null) ? SaveData.ID : -1 };
        }

        /// <summary>
        /// Builds every child for the current State. The Normal and Editing branches read SaveData,
        /// so it must be non-null for those states.
        /// </summary>
        public void SetupGraphics(bool recreated)
        {
            if (!Initialised) return;

            // When rebuilding, the player labels are detached first so that Clear does not discard
            // them, then all other children are dropped.
            if (recreated)
            {
                if (Player != null) RemoveChild(Player, true);
                if (PlayerController != null) RemoveChild(PlayerController, true);

                Clear();
            }

            // Only the Editing block below recreates the editor.
            CardEdit = null;

            Back = new RectangleShape(new Vector2f(360, 600));
            Back.FillColor = new Color(15, 15, 15, 102);
            Back.OutlineColor = new Color(255, 255, 255, 200);
            AddChild(Back);

            // Normal and Editing share the character display. Editing skips the name text because
            // the editor supplies a name input.
            switch (State)
            {
                case CharacterCardState.Normal:
                case CharacterCardState.Editing:

                    Back2 = new RectangleShape(new Vector2f(Back.Size.X, 240));
                    Back2.Position = new Vector2f(0, 80);
                    Back2.FillColor = new Color(255, 255, 255, 51);
                    AddChild(Back2);

                    if (State != CharacterCardState.Editing)
                    {
                        // Uses the font number stored in the save, which UpdateSaveData picks with
                        // GetBestFitFontNo.
                        CharacterName = new TextOutlined(SaveData.CharacterName, Fonts.GetFont(SaveData.CharacterNameFont), 60, 3f, new Vector2f(0, 3));
                        // Shrinks and centres the name to fit the card.
                        UpdateCharacterName(SaveData.CharacterName);
                        AddChild(CharacterName);
                    }

                    // Shows the character sprite frozen on frame 1.
                    Character = Graphics.GetAnimatedSprite(Game, "character/rupert/rupert.xml");
                    Character.GotoAndStop(1);

                    HatColour = new Color(SaveData.HatR, SaveData.HatG, SaveData.HatB);
                    FacewearColour = new Color(SaveData.FacewearR, SaveData.FacewearG, SaveData.FacewearB);

                    UpdateCharacter();
                    // Centres the sprite 10 px left of the middle at y = 80 + (240 + 150) / 2 =
                    // 275.
                    Character.Position = new Vector2f(Back.Size.X / 2f - 10, Back2.Position.Y + (Back2.Size.Y + 150) / 2);
                    AddChild(Character);

                    // Placed at x = 180 - 136 = 44 and y = 80 + 240 + 50 = 370, in rows of 5
                    // hearts 68 px apart.
                    Hearts = new HealthHearts(Game, SaveData.HeartColour);
                    Hearts.Position = new Vector2f(Back.Size.X / 2f - 136, Back2.Position.Y + Back2.Size.Y + 50);
                    Hearts.HeartSizeDefault = 0.8f;
                    Hearts.HeartXGap = 68;
                    Hearts.HeartsPerLine = 5;
                    // Each heart counts as 20000 health. For example, 3 hearts gives a maximum of
                    // 60000; the product is computed in long and then cast to uint.
                    Hearts.SetHealthMax((uint)(SaveData.Hearts * 20000L));
                    Hearts.SetHealth((uint)SaveData.CurrentHealth);
                    AddChild(Hearts);


                    AnimatedSprite perkGlow = Graphics.GetAnimatedSprite(Game, "gui/icon/perkglow.xml", true);
                    perkGlow.SetScale(0.8f);
                    // The glow is scaled by 0.8, so its scaled height is subtracted to sit it 2 px
                    // above the bottom edge.
                    perkGlow.Position = new Vector2f(0, Back.Size.Y - perkGlow.Height * 0.8f - 2);
                    AddChild(perkGlow);

                    AnimatedSprite perk = Graphics.GetAnimatedSprite(Game, "gui/icon/perk.xml", true);
                    perk.Position = new Vector2f(perkGlow.X + 18, perkGlow.Y + 11);
                    AddChild(perk);

                    int rank = SaveData.Rank();

                    TextOutlined rankText = new TextOutlined(rank.ToString(), Fonts.ComicBook, 38, 3f, new Vector2f(0, 2.5f));
                    var bounds = rankText.Text.GetGlobalBounds();
                    // The rank number sits 74 px from the left, beside the perk icon, with its
                    // bottom 24 px above the card's bottom.
                    rankText.Position = new Vector2f(74, Back.Size.Y - bounds.Height - 24);
                    AddChild(rankText);

                    // "{0:n0}" adds group separators and no decimals, so 12345 becomes "12,345"
                    // under an English culture.
                    TextOutlined moneyText = new TextOutlined(string.Format("{0:n0}", SaveData.Money), Fonts.ComicBook, 38, 3f, new Vector2f(0, 2.5f));
                    bounds = moneyText.Text.GetGlobalBounds();
                    // Right-aligned 12 px from the card's right edge.
                    moneyText.Position = new Vector2f(Back.Size.X - bounds.Width - 12, Back.Size.Y - bounds.Height - 24);
                    AddChild(moneyText);

                    AnimatedSprite moneyGlow = Graphics.GetAnimatedSprite(Game, "gui/hud/yellowGlow.xml", true);
                    moneyGlow.SetScale(0.8f);
                    // The pound glow is placed 76 px left of the money text, so it follows the
                    // text's width.
                    moneyGlow.Position = new Vector2f(moneyText.X - 76, Back.Size.Y - moneyGlow.Height * 0.8f - 2);
                    AddChild(moneyGlow);

                    AnimatedSprite Pound = Graphics.GetAnimatedSprite(Game, "gui/hud/iconPound.xml", true);
                    Pound.SetScale(0.8f);
                    Pound.Position = new Vector2f(moneyGlow.X + 19, moneyGlow.Y + 10);
                    AddChild(Pound);

                    //Second Layer Items
                    if (UI is MainMenu && !(UI as MainMenu).LocalCoopMode)
                    {
                        // Starts disabled at scale 0. Select and OnDeleteSelected later set
                        // DeleteScaleDest to grow it.
                        Delete = UI.AddButton("gui/button/simpleCross.xml", 28, this, (SaveData != null) ? SaveData.ID : -1);
                        Delete.Position = new Vector2f(Back.Size.X, 0);
                        Delete.Enabled = false;
                        Delete.OnSelected += OnDeleteSelected;
                        Delete.OnUnselected += OnDeleteUnselected;

                        Delete.SetScale(0);
                        DeleteScaleDest = 0;
                    }

                    break;

                case CharacterCardState.NewCharacter:

                    // New-character prompt: one centred line of text across the card width.
                    TextBox FONT = new TextBox(UI, Language.UI_NEWCHAR, Fonts.Default, 60, 3, Back.Size.X);
                    FONT.OutlineOffset = new Vector2f(0, 3);
                    FONT.CenterLines = true;
                    FONT.Position = new Vector2f(0, Back.Size.Y / 2 - 75);
                    AddChild(FONT);

                    break;

                // Join prompt: text above, the pause binding's control graphic in the centre, and
                // text below.
                case CharacterCardState.PressButtonToJoin:
                    TextBox FONT2 = new TextBox(UI, Language.UI_PRESS, Fonts.Default, 60, 3, Back.Size.X);
                    FONT2.OutlineOffset = new Vector2f(0, 3);
                    FONT2.CenterLines = true;
                    FONT2.LimitToWidth = true;
                    FONT2.Position = new Vector2f(0, Back.Size.Y / 2 - 100);
                    AddChild(FONT2);

                    ControlGraphic cg = new ControlGraphic(Game, InputBindings.BIND_PAUSE);
                    cg.Position = new Vector2f(Back.Size.X / 2, Back.Size.Y / 2);
                    AddChild(cg);

                    TextBox FONT3 = new TextBox(UI, Language.UI_TOJOIN, Fonts.Default, 60, 3, Back.Size.X);
                    FONT3.OutlineOffset = new Vector2f(0, 3);
                    FONT3.CenterLines = true;
                    FONT3.LimitToWidth = true;
                    FONT3.Position = new Vector2f(0, Back.Size.Y / 2 + 20);
                    AddChild(FONT3);

                    // Shrinks the lower text by 2 points at a time until it fits within 5 px of
                    // the card width.
                    while (FONT3.ActualWidth > Back.Size.X - 5)
                    {
                        FONT3.CharacterSize -= 2;
                        FONT3.UpdateText(); 
                    }
                    break;

                case CharacterCardState.SelectingCharacter:

                    // Selector state: the card hosts a CharacterCardSelector for this player.
                    CardSelector = new CharacterCardSelector(Game, this, PlayerNo);
                    AddChild(CardSelector);

                    break;
            }

            if (State == CharacterCardState.Editing)
            {
                // Added after the shared display so the editor sits above it. Name edits go to
                // OnCharacterNameChanged.
                CardEdit = new CharacterCardEdit(Game, this, PlayerNo);
                AddChild(CardEdit);
                CardEdit.InputCharName.TextChanged += OnCharacterNameChanged;
            }

            if (State == CharacterCardState.Normal)
            {
                if (UI is MainMenu && (UI as MainMenu).LocalCoopMode) 
                {
                    // In local co-op, shows the BIND_WEAPON1S control hint on every Normal card
                    // except player 0's when player 0 has no joystick (JoystickId -1).
                    if (PlayerNo != 0 || Game.Players[0].JoystickId != -1)
                    {
                        ControlGraphic cgS = new ControlGraphic(Game, InputBindings.BIND_WEAPON1S);
                        AddChild(cgS);
                    }
                }
            }

            // Added after all other children with the current DimAlpha, so a rebuild keeps the dim
            // level it had.
            Dim = new RectangleShape(new Vector2f(Back.Size.X, Back.Size.Y));
            Dim.FillColor = new Color(0, 0, 0, (byte)DimAlpha);
            AddChild(Dim);
        }

        /// <summary>
        /// Has three paths: the card sits inside a CharacterCardSelector, it is a selecting card
        /// for main player 0, or it is a card on MainMenu.
        /// </summary>
        public override void Activate(int joystickID = -1)
        {
            base.Activate(joystickID);

            // Inside a selector, choosing this card sets the selector's owning card: a Normal card
            // passes its save, and a NewCharacter card starts a new one. Both pass this card's
            // screen position plus 27 px in x, so the owning card animates out from here.
            if (UI is CharacterCardSelector)
            {
                if ((UI as CharacterCardSelector).Card == null) return;

                if (State == CharacterCardState.Normal)
                {
                    (UI as CharacterCardSelector).Card?.SetCharacter(SaveData.ID, Position + ((Parent != null) ? Parent.Position : new Vector2f()) + new Vector2f(27, 0));
                }
                else if (State == CharacterCardState.NewCharacter)
                {
                    (UI as CharacterCardSelector).Card?.NewCharacter((UI as CharacterCardSelector).MainPlayerJoystickID, true, Position + ((Parent != null) ? Parent.Position : new Vector2f()) + new Vector2f(27, 0));
                }

                if ((UI as CharacterCardSelector).Card.UI is MainMenu) ((UI as CharacterCardSelector).Card.UI as MainMenu).UpdateCharacterSelecitons();
            }
            else if(State == CharacterCardState.SelectingCharacter && UI.MainPlayerNo == 0)
            {
                // A selecting card forwards activation to the card highlighted in its selector.
                CardSelector?.CurrentlySelectedCard?.Activate(joystickID);
            }
            else
            {
                // From here on, UI is cast to MainMenu.
                if (State == CharacterCardState.NewCharacter)
                { 
                    //deselect any other character card that is selected
                    if ((UI as MainMenu).SelectedCharacterCard != null)
                    {
                        (UI as MainMenu).SelectedCharacterCard.Checked = false;
                        (UI as MainMenu).SelectedCharacterCard.Unselect();
                    }

                    NewCharacter();
                }
                else if (State == CharacterCardState.Normal)
                {
                    // In local co-op only the first card, player 1's, reopens character selection.
                    if ((UI as MainMenu).LocalCoopMode)
                    {
                        if ((UI as MainMenu).CharacterCards[0] == this)
                            OpenCharacterSelection();
                    }
                    else
                    {
                        //deselect any other character card that is selected
                        if ((UI as MainMenu).SelectedCharacterCard != null)
                        {
                            (UI as MainMenu).SelectedCharacterCard.Checked = false;
                            (UI as MainMenu).SelectedCharacterCard.Unselect();
                        }

                        // Single player: this card becomes the checked selection, its save loads
                        // into player 0, and the difficulty dropdown moves to item Difficulty + 2
                        // (Difficulty 0 selects item 2).
                        Checked = true;
                        (UI as MainMenu).SelectedCharacterCard = this;

                        Back.OutlineThickness = 6f;
                        Back.OutlineColor = new Color(Back.OutlineColor.R, Back.OutlineColor.G, Back.OutlineColor.B, 200);

                        if (Game.Players.Count > 0)
                            Game.Players[0].LoadSave(SaveData, SaveData.ID);

                        (UI as MainMenu).DropDown_Difficulty.SelectItem(SaveData.Difficulty + 2);

                        // Select runs after Checked is set, so it shows the delete cross and the
                        // thicker outline.
                        Select();

                        (UI as MainMenu).UpdateLayoutForNewCharSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces this card with a fresh save and the editor. The joystick ID focuses the editor,
        /// and when animate is set, pos is where the card starts its move.
        /// </summary>
        public void NewCharacter(int joystickID = -1, bool animate = false, Vector2f pos = new Vector2f())
        {
            // Defaults to "Rupert", but uses the Steam persona name when Steamworks is enabled and
            // Steam is running.
            string name = "Rupert";

            if (Game.SteamworksEnabled && Steamworks.SteamAPI.IsSteamRunning())
                name = Steamworks.SteamFriends.GetPersonaName();

            // State must be Editing before the rebuild so that SetupGraphics creates the editor
            // for the new save.
            State = CharacterCardState.Editing;
            SaveData = Game.Save.NewGame(name);
            SetupGraphics(true);

            SaveData.CharacterName = name;

            Back.OutlineThickness = 6f;
            Back.OutlineColor = new Color(Back.OutlineColor.R, Back.OutlineColor.G, Back.OutlineColor.B, 200);

            // Outside co-op, every card is disabled while editing. AcceptNewCharacter or
            // StopEditing turns them back on.
            if (!(UI as MainMenu).LocalCoopMode)
            {
                foreach (var c in (UI as MainMenu).CharacterCards)
                {
                    c.Enabled = false;
                }
            }

            // In co-op only the first card controls the general buttons. Play stays disabled until
            // the character is accepted.
            if (!(UI as MainMenu).LocalCoopMode || (UI as MainMenu).CharacterCards[0] == this)
                (UI as MainMenu).SetGeneralButtonsEnable(false);

            (UI as MainMenu).SetPlayButtonsEnable(false);

            // Focus goes to the head-change button only when the mouse was not the last input, so
            // gamepad users can navigate straight away.
            if(!Game.TouchedMouseLast) CardEdit?.ChangeHeadRight?.Select(joystickID);

            if ((UI as MainMenu).LocalCoopMode) 
            {
                ShowPlayerNo();

                // The card ID minus 20 is the player index, so ID 21 loads into Game.Players[1].
                // IDs outside the player list load nothing.
                if (ID - 20 >= 0 && ID - 20 < Game.Players.Count)
                    Game.Players[ID - 20]?.LoadSave(SaveData, SaveData.ID);

                (UI as MainMenu).UpdateCharacterSelecitons(true);
            }
            else
            {
                //If there's no player 1 yet set the local player to this
                if (Game.Player == null)
                {
                    Game.Player = new Player(null, SaveData);
                    Game.Players.Add(Game.Player);
                    Game.Player.ControlType = ControlType.Joypad1_Keyboard;
                }

                Game.Player.LoadSave(SaveData, SaveData.ID);
            }

            // Snaps the card to pos at scale 0.8. Update then eases it back to PositionDest and
            // ScaleDest and adds the colour setter once both are reached, instead of adding it
            // here.
            if (animate)
            {
                Position = Position - Origin + pos;
                SetScale(0.8f);
            }
            else
                CardEdit?.AddColourSetter();
        }

        /// <summary>
        /// Cancels editing and deletes the unsaved save. It does nothing without a save, or in
        /// co-op when the save's ID is 0.
        /// </summary>
        public void StopEditing()
        {
            if (SaveData == null || ((UI as MainMenu).LocalCoopMode && SaveData.ID == 0)) return;

            // In co-op the card returns to character selection instead of the new-character
            // prompt.
            if ((UI as MainMenu).LocalCoopMode)
            {
                Game.Save.DeleteSave((int)SaveData.ID);
                SaveData = null;

                OpenCharacterSelection();

                Enabled = true;
            }
            else
            {
                // If this is the only card, the local player is dropped along with the deleted
                // save.
                if ((UI as MainMenu).CharacterCards.Count == 1)
                {
                    Game.Player = null;
                    Game.Players.Clear();
                }

                State = CharacterCardState.NewCharacter;
                Game.Save.DeleteSave((int)SaveData.ID);
                SaveData = null;

                if (!(UI as MainMenu).LocalCoopMode || (UI as MainMenu).CharacterCards[0] == this)
                    (UI as MainMenu).SetGeneralButtonsEnable(true);

                foreach (var c in (UI as MainMenu).CharacterCards)
                {
                    c.Enabled = true;
                }

                (UI as MainMenu).SetPlayButtonsEnable((UI as MainMenu).AllPlayersReady());

                // Activates the second-to-last card. With 3 cards that is index 1, and Math.Max
                // keeps the index at or above 0.
                if (!(UI as MainMenu).LocalCoopMode && (UI as MainMenu).CharacterCards.Count > 1)
                    (UI as MainMenu).CharacterCards[Math.Max((UI as MainMenu).CharacterCards.Count - 2, 0)].Activate();

                // Rebuilds as the new-character prompt, because State was set to NewCharacter
                // above.
                SetupGraphics(true);
                Select();
            }
        }

        /// <summary>
        /// Accepts the current character and saves it
        /// </summary>
        public void AcceptNewCharacter()
        {
            // Copies the editor's values into SaveData first, so the stored and written save hold
            // the final name and colours. This requires CardEdit, so it only works in the Editing
            // state.
            UpdateSaveData();
            Game.Save.Saves[(int)SaveData.ID] = SaveData;
            Game.Save.SaveGameToFile(SaveData);
            // Loads into the player at PlayerNo, not into ID - 20 as the other paths do.
            Game.Players[PlayerNo].LoadSave(SaveData, SaveData.ID);
            State = CharacterCardState.Normal;

            if (!(UI as MainMenu).LocalCoopMode || (UI as MainMenu).CharacterCards[0] == this)
                (UI as MainMenu).SetGeneralButtonsEnable(true);

            foreach (var c in (UI as MainMenu).CharacterCards)
            {
                c.Enabled = true;
            }

            // Rebuilds as a Normal card, which drops the editor.
            SetupGraphics(true);

            if (!(UI as MainMenu).LocalCoopMode)
            {
                // Single player: the accepted card becomes the checked selection, and a new card
                // is added for the next character.
                Activate();
                (UI as MainMenu).AddNewCharacterCard();
            }
            else
            {
                ShowPlayerNo();
            }

            (UI as MainMenu).SetPlayButtonsEnable((UI as MainMenu).AllPlayersReady());
        }

        /// <summary>
        /// Shows an existing save on this card. Out-of-range save IDs are ignored.
        /// </summary>
        public void SetCharacter(int saveID, Vector2f pos)
        {
            if (saveID < 0 || saveID >= Game.Save.Saves.Count) return;

            SaveData = Game.Save.Saves[saveID];
            State = CharacterCardState.Normal;
            SetupGraphics(true);

            ShowPlayerNo();

            // Snaps to pos at scale 0.8, and Update eases the card back to its targets.
            Position = Position - Origin + pos;
            SetScale(0.8f);

            // Loads the save into player ID - 20. Only player index 0 also sets the difficulty
            // dropdown.
            Game.Players[ID - 20].LoadSave(SaveData, SaveData.ID);

            if (ID - 20 == 0)
                (UI as MainMenu).DropDown_Difficulty.SelectItem(SaveData.Difficulty + 2);

            (UI as MainMenu).SetPlayButtonsEnable((UI as MainMenu).AllPlayersReady());

            if (!(UI as MainMenu).LocalCoopMode || (UI as MainMenu).CharacterCards[0] == this)
                (UI as MainMenu).SetGeneralButtonsEnable(true);
        }

        /// <summary>
        /// Switches to the selector, keeping the previous save's ID so the selector can open on it.
        /// </summary>
        public void OpenCharacterSelection()
        {
            int saveId = (SaveData != null) ? (int)SaveData.ID : -1;
            SaveData = null;

            State = CharacterCardState.SelectingCharacter;
            SetupGraphics(true);

            ShowPlayerNo();

            // The selector's Cards list is indexed by save ID. The previous save's card is shown
            // at full scale, selected, and the layer snapped to it.
            if(saveId != -1)
            {
                CardSelector.Cards[saveId].SetScale(1);
                CardSelector.Cards[saveId].Select(CardSelector.MainPlayerJoystickID);
                CardSelector.SnapCardLayerX();
            }

            (UI as MainMenu).UpdateCharacterSelecitons();
            (UI as MainMenu).SetPlayButtonsEnable(false);

            if (!(UI as MainMenu).LocalCoopMode || (UI as MainMenu).CharacterCards[0] == this)
                (UI as MainMenu).SetGeneralButtonsEnable(false);
        }

        /// <summary>
        /// Requires the editor. The name comes from its input, and the best-fitting font number is
        /// stored for Normal cards.
        /// </summary>
        public void UpdateSaveData()
        {
            SaveData.CharacterName = CardEdit.InputCharName.DisplayedString;
            SaveData.CharacterNameFont = Fonts.GetBestFitFontNo(SaveData.CharacterName);

            //Update some colour changes on non-customisable heads
            if (SaveData.Body == 31 || SaveData.Body == 11) //Does this body have the colour go to the head?
            {
                // These bodies have the fixed colour (241, 114, 29) applied through SetBodyColour.
                SetBodyColour(new Color(241, 114, 29));
            }
            else if (SaveData.Body == 1 || SaveData.Body == 21) //Does it have the hat/facewear remain white?
            {
                // These bodies store a white body colour whatever was picked.
                SaveData.BodyR = 255;
                SaveData.BodyG = 255;
                SaveData.BodyB = 255;
            }
        }

        public override void Select(int joystickID = -1)
        {
            base.Select(joystickID);

            // The outline is 6 px when the card is checked or not at scale 1 (for example 0.8
            // during the intro animation), otherwise 4 px. Unchecked tinted cards get alpha 100 at
            // scale 1, otherwise 180.
            Back.OutlineThickness = (Checked || ScaleX != 1) ? 6 : 4;
            if (TintOnHover && !Checked) Back.OutlineColor = new Color(Back.OutlineColor.R, Back.OutlineColor.G, Back.OutlineColor.B, (byte)((ScaleX == 1) ? 100 : 180));

            if (Delete != null)
            {
                // The cross shows only on the checked Normal card outside co-op.
                Delete.Enabled = (State == CharacterCardState.Normal && Checked && !(UI as MainMenu).LocalCoopMode);
                DeleteScaleDest = Delete.Enabled ? 1 : 0;
            }
            
            if(UI is MainMenu)
            { 
                //Shift card layer if off screen
                if (Parent == null) return;

                // Moves the card layer one step at a time while the card's right edge,
                // CardLayerTargetX + (PositionDest.X - 180 + 360) * Parent.ScaleX, lies past the
                // UI bounds. For example, PositionDest.X 1000 at scale 1 with target 0 gives 1180.
                while ((UI as MainMenu).CardLayerTargetX + (PositionDest.X - 180 + Back.Size.X) * Parent.ScaleX > Game.UIBounds.Left + Game.UIBounds.Width)
                    (UI as MainMenu).AdjustCardTargetX(1);

                // The same adjustment in the other direction, for a left edge before
                // UIBounds.Left.
                while ((UI as MainMenu).CardLayerTargetX + (PositionDest.X - 180)* Parent.ScaleX < Game.UIBounds.Left)
                    (UI as MainMenu).AdjustCardTargetX(-1);
            }
            else if (UI is CharacterCardSelector)
            {
                (UI as CharacterCardSelector).SlideTo(this);
            }

            // A selecting card also highlights the card currently chosen in its selector.
            if (UI.MainPlayerNo == 0 && State == CharacterCardState.SelectingCharacter)
                CardSelector?.CurrentlySelectedCard?.Select();
            
            RelativeIndicator?.Select();
        }

        public override void Unselect(int joystickID = -1)
        {
            base.Unselect(joystickID);

            // A checked card keeps a 4 px outline when unfocused, and other cards lose their
            // outline.
            Back.OutlineThickness = Checked ? 4 : 0;

            // The cross stays visible while focus moves from the card onto the cross itself.
            if (Delete != null && !Delete.Selected)
            {
                Delete.Enabled = false;
                DeleteScaleDest = 0;
            }

            RelativeIndicator?.Unselect();
        }

        /// <summary>
        /// Keeps the card highlighted while its delete cross has focus.
        /// </summary>
        void OnDeleteSelected(object sender, EventArgs e)
        {
            Back.OutlineThickness = Checked ? 6 : 4;
            if (TintOnHover && !Checked) Back.OutlineColor = new Color(Back.OutlineColor.R, Back.OutlineColor.G, Back.OutlineColor.B, 100);

            Delete.Enabled = true;
            DeleteScaleDest = 1;
        }
        void OnDeleteUnselected(object sender, EventArgs e)
        {
            // Hides the cross only if the card itself is not focused either.
            if (Selected) return;

            if (Delete != null)
            {
                Delete.Enabled = false;
                DeleteScaleDest = 0;
            }
        }

        /// <summary>
        /// Update shrinks the card to zero and then removes it.
        /// </summary>
        public void RemoveAnimate()
        {
            BeingRemoved = true;
            ScaleDest = 0;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Position != PositionDest)
            {
                // Moves at a rate of 15 * dt toward PositionDest.
                Position = Utils.Lerp(Position, PositionDest, 15 * dt, true);

                // An editing card that arrived by animation gets its colour setter, preset to the
                // save's body colour, once position and scale have both settled. The scale block
                // below checks the same condition.
                if(State == CharacterCardState.Editing && CardEdit.ColourSetter == null && Position == PositionDest && ScaleX == ScaleDest)
                {
                    CardEdit.AddColourSetter();
                    CardEdit.ColourSetter.SetValue(SaveData.BodyR, SaveData.BodyG, SaveData.BodyB);
                }
            }

            if (ScaleY != ScaleDest)
            {
                // Shrinking to zero runs at rate 20 and other scale changes at 15.
                SetScale(Utils.LinearInterpolate(ScaleY, ScaleDest, ((ScaleDest == 0) ? 20 : 15) * dt, true, 0.001f));

                // Once fully shrunk, a removed card reports its player index (ID - 20), then
                // detaches from its parent and the UI and stops updating this frame.
                if (ScaleDest == 0 && ScaleY == 0)
                {
                    if (BeingRemoved)
                        (UI as MainMenu).OnDeletedCharacter(ID - 20);

                    Parent.RemoveChild(this);
                    UI.RemoveComponent(this);
                    return;
                }
                else if (State == CharacterCardState.Editing && CardEdit.ColourSetter == null && Position == PositionDest && ScaleX == ScaleDest)
                {
                    CardEdit.AddColourSetter();
                    CardEdit.ColourSetter.SetValue(SaveData.BodyR, SaveData.BodyG, SaveData.BodyB);
                }
            }

            if (Character != null)
            {
                Character.Update(dt);
                UpdateArmBack();
            }

            if (CardEdit != null && CardEdit.InputCharName != null)
                CardEdit.InputCharName.Update(dt);

            // The player labels and the cross grow or shrink toward their targets, and a label is
            // hidden once it reaches 0.
            if (PlayerController != null && PlayerController.ScaleX != PlayerControllerScaleDest)
            {
                PlayerController.SetScale(Utils.LinearInterpolate(PlayerController.ScaleX, PlayerControllerScaleDest, 20 * dt, true, 0.001f));

                if (PlayerControllerScaleDest == 0 && PlayerController.ScaleX == PlayerControllerScaleDest)
                    PlayerController.Visible = false;
            }

            if (Player != null && Player.ScaleX != PlayerScaleDest)
            {
                Player.SetScale(Utils.LinearInterpolate(Player.ScaleX, PlayerScaleDest, 20 * dt, true, 0.001f));

                if (PlayerScaleDest == 0 && Player.ScaleX == PlayerScaleDest)
                    Player.Visible = false;
            }

            if (Delete != null && Delete.ScaleX != DeleteScaleDest)
                Delete.SetScale(Utils.LinearInterpolate(Delete.ScaleX, DeleteScaleDest, 24 * dt, true, 0.001f));

            if (Dim != null && DimAlpha != DimAlphaTarget)
            {
                // The dim alpha moves with a step of 1024 * dt, about 16 per frame at dt 0.016,
                // and is then written to the overlay.
                DimAlpha = Utils.StepTo(DimAlpha, DimAlphaTarget, 1024 * dt);
                Dim.FillColor = new Color(Dim.FillColor.R, Dim.FillColor.G, Dim.FillColor.B, (byte)DimAlpha);
            }
                
        }

        /// <summary>
        /// Creates the labels once. On later calls it only re-adds them after a rebuild and
        /// refreshes the controller text.
        /// </summary>
        public void ShowPlayerNo()
        {
            if (Player == null)
            {
                // "^" in the template is replaced with the one-based player number, so PlayerNo 0
                // shows 1. The label is centred 10 px below the card and grows from ScaleX 0.
                Player = new TextOutlined(Language.UI_PLAYER_NO.Replace("^", (PlayerNo + 1).ToString()), Fonts.Default, 42, 2f, new Vector2f(0, 3));
                Player.Origin = new Vector2f(Player.GetLocalBounds().Width / 2, 0);
                Player.Position = new Vector2f(Back.Size.X / 2, Back.Size.Y + 10);
                Player.ScaleX = 0;
                PlayerScaleDest = 1;

                // The placeholder text is replaced by UpdatePlayerController.
                PlayerController = new TextOutlined("Joypad4", Fonts.Default, 20, 2f, new Vector2f(0, 3));

                PlayerColor = Entities.Player.GetColor(PlayerNo + 1);
                Player.Color = PlayerColor;
                PlayerController.Color = PlayerColor;
            }

            PlayerController.Visible = PlayerController.ScaleX > 0;
            PlayerController.SetScale(PlayerControllerScaleDest);

            if (Player.Parent == null) AddChild(Player);
            if (PlayerController.Parent == null) AddChild(PlayerController);

            UpdatePlayerController();
        }

        /// <summary>
        /// When no player exists at PlayerNo, the controller label shrinks away and the outline is
        /// removed.
        /// </summary>
        public void UpdatePlayerController()
        {
            if (Game.Players.Count <= PlayerNo)
            {
                PlayerControllerScaleDest = 0;
                Back.OutlineThickness = 0;
                return;
            }

            // Shows the player's control type, centred 4 px below the player label.
            PlayerController.DisplayedString = Game.Players[PlayerNo].GetControlTypeString();
            var bounds = PlayerController.GetLocalBounds();
            PlayerController.Origin = new Vector2f(bounds.Width / 2, bounds.Height / 2);
            PlayerController.Position = new Vector2f(Back.Size.X / 2, Player.Y + Player.GetLocalBounds().Height + bounds.Height / 2 + 4);
            PlayerController.Visible = true;
            PlayerControllerScaleDest = 1;

            // The card outline takes the player's colour.
            Back.OutlineColor = PlayerColor;
            Back.OutlineThickness = 4;

            // The editor and selector are told which joystick belongs to this player, so they
            // respond to that controller.
            if(CardEdit != null)
                CardEdit.MainPlayerJoystickID = CardEdit.GetJoystickID(PlayerNo);

            if (CardSelector != null)
                CardSelector.MainPlayerJoystickID = CardSelector.GetJoystickID(PlayerNo);
               
        }

        /// <summary>
        /// Requires CharacterName, which exists only on Normal cards.
        /// </summary>
        public void UpdateCharacterName(string name)
        {
            CharacterName.DisplayedString = name;
            var bounds = CharacterName.GetLocalBounds();

            // Shrinks the text by 2 points at a time until it is narrower than 356 px (the card
            // width minus 4).
            while (bounds.Width >= Back.Size.X - 4)
            {
                CharacterName.CharacterSize -= 2;
                bounds = CharacterName.GetLocalBounds();
            }

            // Centred horizontally, and vertically within the 80 px strip above Back2. For
            // example, a width of 300 gives x = 30.
            CharacterName.Position = new Vector2f((Back.Size.X - bounds.Width) / 2, (Back2.Position.Y - bounds.Height) / 2);
        }
    }
}
