/*
 * Shows a modal panel over the perk shop where one player sees their equipped hat and facewear
 * and, if a perk flag allows it, picks the buff each one grants from a scrolling list. Building
 * the panel disables the perk shop's controls. The panel then slides down while a grey overlay
 * fades in, and Update drives these animations every frame. Button presses reach OnFunction: the
 * first press on a list opens it and dims the rest, and the next press either closes it or applies
 * and broadcasts the new buff. Close works in layers: it shuts an open list first, then slides the
 * panel out and removes it once the animation ends.
 */
using SFML.Graphics;
using SFML.Window;
using System.Collections.Generic;
using System;
using TALBETRA.Display;
using TALBETRA.Network;
using TALBETRA.UI.Components;
using Lidgren.Network;

namespace TALBETRA.UI
{
    /// <summary>
    /// Owns all of its child sprites, buttons and lists, and rebuilds them through SetupGraphics
    /// when the window is recreated.
    /// </summary>
    class HatBuffMenu : UserInterface
    {
        public PerkShop PerkShop;
        public AnimatedSprite Back;
        RectangleShape Grey;
        Button Button_Close;
        RectangleShape Dim;
        ControlTutorial ControlPromptClose;
        AnimatedSprite ItemHat;
        AnimatedSprite ItemFacewear;
        AnimatedSprite Hat;
        AnimatedSprite Facewear;
        BuffList HatBuffList;
        BuffList FacewearBuffList;

        /// <summary>
        /// Y position the panel eases toward. SetupGraphics sets it to a vertically centred value,
        /// and Close sets it to -900 so the panel slides off the top.
        /// </summary>
        public float BackYTarget = 3;
        public bool Closing = false;
        /// <summary>
        /// Alpha the full-screen grey overlay fades toward: 140 while open, 0 after Close.
        /// </summary>
        byte GreyAlphaTarget = 140;
        /// <summary>
        /// Alpha of the dim layer inside the panel: 140 while either buff list is open, 0
        /// otherwise.
        /// </summary>
        byte DimAlphaTarget = 0;
        /// <summary>
        /// Function ids given to the close button and the two lists; OnFunction's switch matches
        /// them as the literals 0, 1 and 2.
        /// </summary>
        const int CLOSE = 0;
        const int HATBUFF = 1;
        const int FACEWEARBUFF = 2;

        /// <summary>
        /// Localized buff descriptions, null until SetupHatBuffDescriptions runs.
        /// </summary>
        public static List<string> HatBuffs;
        public static List<string> FacewearBuffs;

        /// <summary>
        /// Reads the Language values at the moment of the call, giving 36 hat entries and 31
        /// facewear entries. Calling it again replaces both lists with the current strings.
        /// </summary>
        public static void SetupHatBuffDescriptions()
        {
           HatBuffs = new List<string>(){
                Language.UI_HATBUFF_1, Language.UI_HATBUFF_2, Language.UI_HATBUFF_3, Language.UI_HATBUFF_4, Language.UI_HATBUFF_5, Language.UI_HATBUFF_6, Language.UI_HATBUFF_7, Language.UI_HATBUFF_8, Language.UI_HATBUFF_9,
                Language.UI_HATBUFF_10, Language.UI_HATBUFF_11, Language.UI_HATBUFF_12, Language.UI_HATBUFF_13, Language.UI_HATBUFF_14, Language.UI_HATBUFF_15, Language.UI_HATBUFF_16, Language.UI_HATBUFF_17,
                Language.UI_HATBUFF_18, Language.UI_HATBUFF_19, Language.UI_HATBUFF_20, Language.UI_HATBUFF_21, Language.UI_HATBUFF_22, Language.UI_HATBUFF_23, Language.UI_HATBUFF_24, Language.UI_HATBUFF_25,
                Language.UI_HATBUFF_26, Language.UI_HATBUFF_27, Language.UI_HATBUFF_28, Language.UI_HATBUFF_29, Language.UI_HATBUFF_30, Language.UI_HATBUFF_31, Language.UI_HATBUFF_32, Language.UI_HATBUFF_33,
                Language.UI_HATBUFF_34, Language.UI_HATBUFF_35, Language.UI_HATBUFF_36
           };

           FacewearBuffs = new List<string>(){
                Language.UI_FACEWEARBUFF_1, Language.UI_FACEWEARBUFF_2, Language.UI_FACEWEARBUFF_3, Language.UI_FACEWEARBUFF_4, Language.UI_FACEWEARBUFF_5, Language.UI_FACEWEARBUFF_6, Language.UI_FACEWEARBUFF_7,
                Language.UI_FACEWEARBUFF_8, Language.UI_FACEWEARBUFF_9, Language.UI_FACEWEARBUFF_10, Language.UI_FACEWEARBUFF_11, Language.UI_FACEWEARBUFF_12, Language.UI_FACEWEARBUFF_13, Language.UI_FACEWEARBUFF_14,
                Language.UI_FACEWEARBUFF_15, Language.UI_FACEWEARBUFF_16, Language.UI_FACEWEARBUFF_17, Language.UI_FACEWEARBUFF_18, Language.UI_FACEWEARBUFF_19, Language.UI_FACEWEARBUFF_20, Language.UI_FACEWEARBUFF_21,
                Language.UI_FACEWEARBUFF_22, Language.UI_FACEWEARBUFF_23, Language.UI_FACEWEARBUFF_24, Language.UI_FACEWEARBUFF_25, Language.UI_FACEWEARBUFF_26,
                Language.UI_FACEWEARBUFF_27, Language.UI_FACEWEARBUFF_28, Language.UI_FACEWEARBUFF_29, Language.UI_FACEWEARBUFF_30, Language.UI_FACEWEARBUFF_31
           };
        }

        /// <summary>
        /// Drag-scroll state: MouseDown is set by a press outside any control, and DragLastY holds
        /// the mouse Y of the previous drag step.
        /// </summary>
        bool MouseDown = false;
        float DragLastY = 0;

        /// <summary>
        /// Copied from a player perk flag in SetupGraphics. When false, the lists are not updated
        /// and the close button becomes the default selection.
        /// </summary>
        bool CanSetBuffs = false;

        /// <summary>
        /// Right stick vertical value. It only changes when XInput is enabled in the config, so
        /// otherwise it keeps its initial 0 and stick scrolling never triggers.
        /// </summary>
        float RightStickPos = 0;

        /// <summary>
        /// Resolves the joystick from the perk shop's player number, then derives the player number
        /// back from that joystick, and builds the graphics straight away.
        /// </summary>
        public HatBuffMenu(PerkShop perkShop) : base(perkShop.Game)
        {
            PerkShop = perkShop;
            CloseOnEsc = true;
            MainPlayerJoystickID = GetJoystickID(perkShop.PlayerNo);
            MainPlayerNo = GetPlayerNo(MainPlayerJoystickID);
            SetupGraphics(false);
        }

        /// <summary>
        /// Mouse handlers are attached here and detached in Deinit, so they only fire while the
        /// menu is active.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }

        public override void Deinit()
        {
            base.Deinit();
            Game.Window.MouseWheelScrolled -= OnMouseWheelMoved;
            Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
            Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
        }

        /// <summary>
        /// A new window starts with no subscriptions, so the mouse handlers are attached to it
        /// again.
        /// </summary>
        protected override void OnNewWindow(object sender, EventArgs e)
        {
            base.OnNewWindow(sender, e);
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }

        /// <summary>
        /// Builds the whole panel. It returns without building anything when there is no perk shop
        /// or its player number is -1.
        /// </summary>
        public override void SetupGraphics(bool recreated)
        {
            if (PerkShop == null || PerkShop.PlayerNo == -1)
                return;

            // On a rebuild the old children are cleared first so nothing is drawn twice.
            if (recreated)
                Clear(false);

            // Disables the perk shop's input and parks its two bottom buttons 2 pixels below the
            // screen; Close restores both.
            PerkShop.ComponentsEnabled = false;
            PerkShop.HatBuffMenuButtonTargetY = Game.Size.Y + 2;
            PerkShop.StatBuffShopButtonTargetY = Game.Size.Y + 2;

            // Full-screen overlay that starts fully transparent and is faded in by Update.
            Grey = new RectangleShape(new SFML.System.Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey, true, true);

            Back = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/hatBuffBack.xml", true, true);
            // Centres the 1014-wide panel horizontally and starts it 900 pixels above the top edge
            // so it slides in.
            Back.Position = new SFML.System.Vector2f((Game.Size.X - 1014f) / 2f, -900f);
            // Vertical centre for a 602-high panel, rounded up to a whole pixel; with a 1080-high
            // window, (1080 - 602) / 2 = 239.
            BackYTarget = (float)Math.Ceiling((Game.Size.Y - 602f) / 2f);
            AddChild(Back, true, true);

            var title = new TextOutlined(Language.UI_HATBUFF.ToUpper(), Language.FONT == 0 ? Fonts.Grobold : Fonts.Default, 48, 5, new SFML.System.Vector2f(0, 3));
            title.Color = new Color(225, 221, 218);
            title.OutlineColour = new Color(39, 31, 21);
            // Centres the title horizontally on x 506 of the panel.
            title.Position = new SFML.System.Vector2f(506 - title.GetLocalBounds().Width / 2, 30);
            Back.AddChild(title, true, true);

            Button_Close = AddButton("gui/button/close.xml", CLOSE, Back);
            Button_Close.SetScale(0.75f);
            // Places the close button at the panel's bottom-right corner, 10 pixels in from each
            // edge.
            Button_Close.Position = new SFML.System.Vector2f(Back.Width - 10, Back.Height - 10);

            var labelHat = new TextOutlined(Language.UI_HAT, Fonts.Default, 38, 2, new SFML.System.Vector2f(0, 2));
            labelHat.Position = new SFML.System.Vector2f(54, 105);
            Back.AddChild(labelHat, true, true);

            var labelHatBuff = new TextOutlined(Language.UI_BUFF, Fonts.Default, 38, 2, new SFML.System.Vector2f(0, 2));
            labelHatBuff.Position = new SFML.System.Vector2f(520, 105);
            Back.AddChild(labelHatBuff, true, true);

            var labelFacewear = new TextOutlined(Language.UI_FACEWEAR, Fonts.Default, 38, 2, new SFML.System.Vector2f(0, 2));
            labelFacewear.Position = new SFML.System.Vector2f(54, 310);
            Back.AddChild(labelFacewear, true, true);

            var labelFacewearBuff = new TextOutlined(Language.UI_BUFF, Fonts.Default, 38, 2, new SFML.System.Vector2f(0, 2));
            labelFacewearBuff.Position = new SFML.System.Vector2f(520, 310);
            Back.AddChild(labelFacewearBuff, true, true);

            // content
            ItemHat = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/hatBuffItemBack.xml", true, true);
            // Both item backs show frame 1.
            ItemHat.GotoAndStop(1);
            ItemHat.Position = new SFML.System.Vector2f(50, 148);
            Back.AddChild(ItemHat, true, true);
            // Vertical divider at x 120 that separates the icon from the name area to its right.
            var lineHat = new Line(new SFML.System.Vector2f(120, 8), new SFML.System.Vector2f(120, 125), 6, new Color(61, 56, 50), false);
            ItemHat.AddChild(lineHat, true, true);
            // A hat id of 0 means no hat, so the slot keeps only its back and divider.
            int hatID = Game.Players[PerkShop.PlayerNo].Hat;
            if (hatID != 0)
            {
                Hat = Graphics.GetAnimatedSprite(Game, "gui/icon/hatLarge.xml", true, true);
                // Hat ids are used directly as sprite frames but as id - 1 into HubShop.Hats, so
                // ids start at 1.
                Hat.GotoAndStop(hatID);
                Hat.Position = new SFML.System.Vector2f(62, 68);
                ItemHat.AddChild(Hat, true, true);

                var hatLabel = new TextOutlined(HubShop.Hats[hatID - 1].Name, Fonts.Default, 28, 2, new SFML.System.Vector2f(0, 1));
                var bounds = hatLabel.GetLocalBounds();
                // Names wider than 290 pixels shrink one point at a time until they fit. Each
                // label is centred in the 312-pixel area right of the divider and on y 65. For
                // example, a width of 250 gives x = 120 + (312 - 250) / 2 = 151.
                if (bounds.Width > 290)
                {
                    do
                    {
                        hatLabel.CharacterSize--;
                        bounds = hatLabel.GetLocalBounds();
                        hatLabel.Position = new SFML.System.Vector2f(120 + (312 - bounds.Width) / 2, 65 - bounds.Height / 2);
                    } while (bounds.Width > 290);
                }
                else
                    hatLabel.Position = new SFML.System.Vector2f(120 + (312 - bounds.Width) / 2, 65 - bounds.Height / 2);
                ItemHat.AddChild(hatLabel, true, true);
            }

            // Same layout as the hat slot, 205 pixels lower.
            ItemFacewear = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/hatBuffItemBack.xml", true, true);
            ItemFacewear.GotoAndStop(1);
            ItemFacewear.Position = new SFML.System.Vector2f(50, 353);
            Back.AddChild(ItemFacewear, true, true);
            var lineFacewear = new Line(new SFML.System.Vector2f(120, 8), new SFML.System.Vector2f(120, 125), 6, new Color(61, 56, 50), false);
            ItemFacewear.AddChild(lineFacewear, true, true);
            var facewearID = Game.Players[PerkShop.PlayerNo].Facewear;
            if (facewearID != 0)
            {
                Facewear = Graphics.GetAnimatedSprite(Game, "gui/icon/facewearLarge.xml", true, true);
                Facewear.GotoAndStop(facewearID);
                Facewear.Position = new SFML.System.Vector2f(62, 68f);
                ItemFacewear.AddChild(Facewear, true, true);

                var facewearLabel = new TextOutlined(HubShop.Facewear[facewearID - 1].Name, Fonts.Default, 28, 2, new SFML.System.Vector2f(0, 1));
                var bounds = facewearLabel.GetLocalBounds();
                if (bounds.Width > 290)
                {
                    do
                    {
                        facewearLabel.CharacterSize--;
                        bounds = facewearLabel.GetLocalBounds();
                        facewearLabel.Position = new SFML.System.Vector2f(120 + (312 - bounds.Width) / 2, 65 - bounds.Height / 2);
                    } while (bounds.Width > 290);
                }
                else
                    facewearLabel.Position = new SFML.System.Vector2f(120 + (312 - bounds.Width) / 2, 65 - bounds.Height / 2);
                ItemFacewear.AddChild(facewearLabel, true, true);
            }

            // The lists receive the stored buff minus one because the player's value is 1-based;
            // OnFunction stores the chosen index plus one.
            CanSetBuffs = Game.Players[PerkShop.PlayerNo].Perks.p2_2_3;
            HatBuffList = new BuffList(this, HATBUFF, false, Game.Players[PerkShop.PlayerNo].HatBuff - 1, CanSetBuffs);
            HatBuffList.Position = new SFML.System.Vector2f(515, 148);
            Back.AddChild(HatBuffList, true, true);

            FacewearBuffList = new BuffList(this, FACEWEARBUFF, true, Game.Players[PerkShop.PlayerNo].FacewearBuff - 1, CanSetBuffs);
            FacewearBuffList.Position = new SFML.System.Vector2f(515, 353);
            Back.AddChild(FacewearBuffList, true, true);

            // DIM
            Dim = new RectangleShape(new SFML.System.Vector2f(Game.Size.X, Game.Size.Y));
            Dim.FillColor = new Color(0, 0, 0, 0);
            Dim.Position = new SFML.System.Vector2f(-Back.X, -BackYTarget);
            Back.AddChild(Dim, true, true);

            // Places a cancel-control prompt near the close button's corner for this player's
            // controls.
            ControlPromptClose = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[PerkShop.PlayerNo].Control_Cancel,
                new SFML.System.Vector2f(Back.X + (Back.Width - 30) - 8, Back.Y + (Back.Height - 30)), this, true, true, true, PerkShop.PlayerNo);
            // Keeps the close button and the prompt mutually exclusive: whenever the prompt shows,
            // the button is hidden and disabled.
            ControlPromptClose.VisibleChange += OnControlPromptVisibleChange;
            // The close button is only usable when the last input was not a joystick and this is
            // not a local multiplayer session for a player other than player 0.
            Button_Close.Enabled = !Game.TouchedJoystickLast && (!Game.LocalMultiplayer || PerkShop.PlayerNo == 0);
            Button_Close.Visible = Button_Close.Enabled;

            // Navigation links must exist before a default is selected. The default is selected
            // unless the mouse was used last by a single player or by player 0.
            UpdateLayout();
            if (!Game.TouchedMouseLast || (Game.LocalMultiplayer && PerkShop.PlayerNo != 0))
                SelectionDefault.Select(MainPlayerJoystickID);
        }

        /// <summary>
        /// Links the directional navigation. Down goes from the hat list to the facewear list and
        /// then to close, right from either list goes to close, and up goes back the same way.
        /// </summary>
        public void UpdateLayout()
        {
            Button_Close.ComponentUp = FacewearBuffList.SelectedButton;
            FacewearBuffList.SelectedButton.ComponentUp = HatBuffList.SelectedButton;
            FacewearBuffList.SelectedButton.ComponentDown = Button_Close;
            FacewearBuffList.SelectedButton.ComponentRight = Button_Close;
            HatBuffList.SelectedButton.ComponentDown = FacewearBuffList.SelectedButton;
            HatBuffList.SelectedButton.ComponentRight = Button_Close;
            // Without the perk flag the lists cannot change anything, so focus starts on the close
            // button.
            SelectionDefault = CanSetBuffs ? HatBuffList.SelectedButton : Button_Close;
        }

        /// <summary>
        /// Runs when the prompt's visibility changes. It does nothing after Close has removed the
        /// prompt.
        /// </summary>
        void OnControlPromptVisibleChange(object obj, EventArgs e)
        {
            if (ControlPromptClose == null)
                return;

            Button_Close.Enabled = !ControlPromptClose.Visible;
            Button_Close.Visible = Button_Close.Enabled;
        }

        /// <summary>
        /// Each call undoes one layer. An open list closes first and re-enables the other controls;
        /// only when no list is open does the whole menu close.
        /// </summary>
        public override void Close(bool esc = false)
        {
            // Repeat calls are ignored once the closing animation has started.
            if (Closing)
                return;

            if (HatBuffList.Opened)
            {
                HatBuffList.Close();
                DimAlphaTarget = 0;
                Button_Close.Enabled = true;
                FacewearBuffList.SelectedButton.Enabled = true;
            }
            else if (FacewearBuffList.Opened)
            {
                FacewearBuffList.Close();
                DimAlphaTarget = 0;
                Button_Close.Enabled = true;
                HatBuffList.SelectedButton.Enabled = true;
            }
            else
            {
                base.Close(esc);
                PerkShop.ComponentsEnabled = true;
                PerkShop.HatBuffMenuButtonTargetY = Game.Size.Y - 84;
                // The stat shop button stays hidden while the perk shop's tier is locked.
                PerkShop.StatBuffShopButtonTargetY = PerkShop.TierLocked ? Game.Size.Y + 2 : Game.Size.Y - 84;
                // Deinitialising and clearing the components stops any further input during the
                // slide-out.
                ComponentsEnabled = false;
                foreach (var component in Components)
                    component.Deinit();
                Components.Clear();

                // Starts the slide-out and the fade-out; Update removes the menu once both have
                // finished.
                BackYTarget = -900;
                GreyAlphaTarget = 0;
                Closing = true;

                if (ControlPromptClose != null)
                {
                    Game.ControlTutorials.RemovePrompt(ControlPromptClose);
                    ControlPromptClose = null;
                }

                // Returns focus to the perk shop's hat buff button unless the mouse was used last.
                if (PerkShop != null && !Game.NavigatedUIWithMouseLast)
                    PerkShop.HatBuffMenuButton.Select(MainPlayerJoystickID);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Eases the dim alpha toward its target at a rate of 6 * dt.
            if (Dim.FillColor.A != DimAlphaTarget)
                Dim.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Dim.FillColor.A, DimAlphaTarget, 6 * dt));

            if(CanSetBuffs)
            {
                HatBuffList.Update(dt);
                FacewearBuffList.Update(dt);

                if (HatBuffList.Opened || FacewearBuffList.Opened)
                {
                    // A joystick id of -1 reads gamepad 0.
                    if (Game.Config.XInputDotNetEnabled)
                        RightStickPos = XInputDotNetPure.GamePad.GetState(MainPlayerJoystickID == -1 ? 0 : (XInputDotNetPure.PlayerIndex)MainPlayerJoystickID, XInputDotNetPure.GamePadDeadZone.Circular).ThumbSticks.Right.Y;

                    // Stick values beyond ±0.4 scroll whichever list is open at 400 units per
                    // second; at dt = 1/60 that is about 6.7 per frame, positive when the stick is
                    // pushed up.
                    if (RightStickPos > 0.4f)
                    {
                        if (HatBuffList.Opened)
                            HatBuffList.Scroll(400 * dt);
                        else
                            FacewearBuffList.Scroll(400 * dt);
                    }
                    else if (RightStickPos < -0.4f)
                    {
                        if (HatBuffList.Opened)
                            HatBuffList.Scroll(-400 * dt);
                        else
                            FacewearBuffList.Scroll(-400 * dt);
                    }
                }
            }

            // Fades the grey overlay with the extra interpolation arguments, so that Update's
            // removal check can see its alpha reach 0.
            if (Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 6 * dt, true, 1, false));

            if (Back.Y != BackYTarget)
            {
                // The panel eases at 20 * dt. The close button's Y is reset relative to the panel,
                // while the prompt is not a child of the panel and is moved to follow it.
                Back.Y = Utils.LinearInterpolate(Back.Y, BackYTarget, 20 * dt);
                Button_Close.Y = Back.Height - 10;
                if (ControlPromptClose != null)
                    ControlPromptClose.Y = Back.Y + (Back.Height - 30);
            }

            // Removes the menu from its parent only after closing began, the overlay is fully
            // transparent and the panel has reached -900.
            if (Closing && Grey.FillColor.A == 0 && Back.Y == BackYTarget)
                Parent.RemoveChild(this, false, true);
        }

        /// <summary>
        /// Ids 1 and 2 toggle: a press while a list is closed opens it, and later presses carry the
        /// clicked entry index in args[0].
        /// </summary>
        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            switch (id)
            {
                case 0:
                    Close();
                    break;
                case 1:
                    if (!HatBuffList.Opened)
                    {
                        // Moving the dim and then the list to the top draws the dim over every
                        // other panel element but keeps the open list above it.
                        Back.MoveChildToTop(Dim);
                        Back.MoveChildToTop(HatBuffList);
                        DimAlphaTarget = 140;
                        Button_Close.Enabled = false;
                        HatBuffList.Open();
                        // The other list's button is disabled so only one list can be open at a
                        // time.
                        FacewearBuffList.SelectedButton.Enabled = false;
                    }
                    else
                    {
                        int id2 = (int)args[0];

                        // An index of -1 is ignored.
                        if (id2 == -1)
                            return;

                        // Pressing the entry that is already selected closes the list without
                        // changing the buff.
                        if (id2 == HatBuffList.SelectedID)
                        {
                            HatBuffList.Close();
                            DimAlphaTarget = 0;
                            Button_Close.Enabled = true;
                            FacewearBuffList.SelectedButton.Enabled = true;
                        }
                        else
                        {
                            // The list's selection changes even for a locked entry. The buff is
                            // only applied when the player index is valid and the hat at that
                            // index is unlocked in save data.
                            HatBuffList.SetSelection(id2);

                            if (PerkShop.PlayerNo != -1 && PerkShop.PlayerNo < Game.Players.Count && Game.Players[PerkShop.PlayerNo].SaveData.HatUnlocks[id2])
                            {
                                // Stored 1-based. A Rupert character gets the value copied and
                                // recalculates its perks, so the effect applies without waiting
                                // for another refresh.
                                Game.Players[PerkShop.PlayerNo].HatBuff = id2 + 1;
                                if(Game.Players[PerkShop.PlayerNo].Character is Entities.Characters.Rupert)
                                    (Game.Players[PerkShop.PlayerNo].Character as Entities.Characters.Rupert).HatBuff = Game.Players[PerkShop.PlayerNo].HatBuff;
                                if (Game.Players[PerkShop.PlayerNo].Character is Entities.Characters.Rupert)
                                    (Game.Players[PerkShop.PlayerNo].Character as Entities.Characters.Rupert).UpdatePerks();
                                // In multiplayer with more than one client, sends a reliable
                                // message holding the Hat type and the buff as a byte to the
                                // clients returned by GetClients.
                                if(Game.Multiplayer && Game.Conn.Clients.Count > 1)
                                {
                                    NetBuffer msg = Game.Conn.CreateMessage(DataMessageType.UpdatePlayerSaveData);
                                    msg.Write((byte)UpdatePlayerSaveDataMessageType.Hat);
                                    msg.Write((byte)Game.Players[PerkShop.PlayerNo].HatBuff);
                                    Game.Conn.SendMessageTo(msg, Game.Conn.GetClients(false, Game.Conn.Client), Steamworks.EP2PSend.k_EP2PSendReliable);
                                }
                            }
                        }
                    }
                    break;
                // Mirrors the hat case for facewear, using facewear unlocks and the Facewear
                // message type.
                case 2:
                    if (!FacewearBuffList.Opened)
                    {
                        Back.MoveChildToTop(Dim);
                        Back.MoveChildToTop(FacewearBuffList);
                        DimAlphaTarget = 140;
                        Button_Close.Enabled = false;
                        FacewearBuffList.Open();
                        HatBuffList.SelectedButton.Enabled = false;
                    }
                    else
                    {
                        int id2 = (int)args[0];

                        if (id2 == FacewearBuffList.SelectedID)
                        {
                            FacewearBuffList.Close();
                            DimAlphaTarget = 0;
                            Button_Close.Enabled = true;
                            HatBuffList.SelectedButton.Enabled = true;
                        }
                        else
                        {
                            FacewearBuffList.SetSelection(id2);

                            if (PerkShop.PlayerNo != -1 && PerkShop.PlayerNo < Game.Players.Count && Game.Players[PerkShop.PlayerNo].SaveData.FacewearUnlocks[id2])
                            {
                                Game.Players[PerkShop.PlayerNo].FacewearBuff = id2 + 1;
                                if (Game.Players[PerkShop.PlayerNo].Character is Entities.Characters.Rupert)
                                    (Game.Players[PerkShop.PlayerNo].Character as Entities.Characters.Rupert).FacewearBuff = Game.Players[PerkShop.PlayerNo].FacewearBuff;
                                if (Game.Players[PerkShop.PlayerNo].Character is Entities.Characters.Rupert)
                                    (Game.Players[PerkShop.PlayerNo].Character as Entities.Characters.Rupert).UpdatePerks();
                                if (Game.Multiplayer && Game.Conn.Clients.Count > 1)
                                {
                                    NetBuffer msg = Game.Conn.CreateMessage(DataMessageType.UpdatePlayerSaveData);
                                    msg.Write((byte)UpdatePlayerSaveDataMessageType.Facewear);
                                    msg.Write((byte)Game.Players[PerkShop.PlayerNo].FacewearBuff);
                                    Game.Conn.SendMessageTo(msg, Game.Conn.GetClients(false, Game.Conn.Client), Steamworks.EP2PSend.k_EP2PSendReliable);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Ignored after Close disables components. Each wheel notch scrolls the open list by 20
        /// units.
        /// </summary>
        void OnMouseWheelMoved(object sender, MouseWheelScrollEventArgs e)
        {
            if (!ComponentsEnabled)
                return;

            if (HatBuffList.Opened)
                HatBuffList.Scroll(e.Delta * 20);
            else if (FacewearBuffList.Opened)
                FacewearBuffList.Scroll(e.Delta * 20);
        }

        /// <summary>
        /// While dragging, the open list scrolls by the mouse's vertical movement since the last
        /// event; moving from 300 to 290 calls Scroll(-10).
        /// </summary>
        protected override void OnMouseMoved(object sender, MouseMoveEventArgs e)
        {
            base.OnMouseMoved(sender, e);
            if (MouseDown)
            {
                if (HatBuffList.Opened)
                    HatBuffList.Scroll(Game.MousePos.Y - DragLastY);
                else if (FacewearBuffList.Opened)
                    FacewearBuffList.Scroll(Game.MousePos.Y - DragLastY);
                DragLastY = Game.MousePos.Y;
            }
        }

        /// <summary>
        /// A drag starts only when the press is not over a control. DragLastY is set only at the
        /// start, so repeated presses do not reset the anchor.
        /// </summary>
        protected virtual void OnMouseButtonPressed(object sender, MouseButtonEventArgs e = null)
        {
            if (!OverControl())
            {
                if (!MouseDown)
                    DragLastY = Game.MousePos.Y;
                MouseDown = true;
            }
        }

        /// <summary>
        /// Any release ends the drag.
        /// </summary>
        protected virtual void OnMouseButtonReleased(object sender, MouseButtonEventArgs e = null)
        {
            MouseDown = false;
        }
    }
}
