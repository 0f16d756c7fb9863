/*
 * Shows a pause overlay. A menu panel slides in from above over a darkening full-screen rectangle,
 * with resume, settings and quit buttons. It adds a difficulty drop-down for single-player games
 * or the host, hardcore-eligibility notices, and a ping readout for multiplayer clients.
 * SetupGraphics builds and links everything, and Update moves each animated element a step toward
 * its target field every frame. Close only retargets those fields and sets Closing, so the menu
 * removes itself once the panel has slid down past the screen. Button presses arrive in OnFunction
 * by id, and quitting is deferred through QuitNextTick so Quit runs at the start of the following
 * Update.
 */
using System;
using System.Collections.Generic;

using SFML.System;
using SFML.Window;

using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class PauseMenu : UserInterface
    {
        /// <summary>
        /// Panel sprite; the buttons, their labels and the control prompt are attached to it, so
        /// they travel with its slide.
        /// </summary>
        AnimatedSprite Menu;
        SFML.Graphics.RectangleShape Grey;
        public TextOutlined Ping;
        ControlTutorial ControlPrompt;
        /// <summary>
        /// Where Update lerps the control prompt to, in Menu-local coordinates because the prompt
        /// is parented to Menu; OnSelectionChange moves it.
        /// </summary>
        Vector2f ControlPromptTarget;
        /// <summary>
        /// Prompt X restored whenever a button, rather than the drop-down, becomes selected.
        /// </summary>
        float ControlPromptDefaultX;

        DropDownList DropDown_Difficulty;
        /// <summary>
        /// Shared target Y for the drop-down and both hardcore texts: 40 while open, -100 once
        /// Close runs.
        /// </summary>
        float DropDown_DifficultyTargetY;

        TextOutlined HardcoreEligibility;
        TextOutlined HardcoreEligibilityWarning;

        Button Button_Resume;
        Button Button_Options;
        Button Button_Quit;
        TextOutlined Button_ResumeText;
        TextOutlined Button_OptionsText;
        TextOutlined Button_QuitText;

        /// <summary>
        /// Slide state: PosDestinationPerc eases from 0 to 1 and is mapped onto
        /// PosStartY..PosDestinationY by cosine interpolation in Update.
        /// </summary>
        float PosStartY;
        float PosDestinationY;
        float PosDestinationPerc = 0.0f;
        byte GreyAlphaTarget = 130;
        byte PingAlphaTarget = 255;

        /// <summary>
        /// Set by Close; Update detaches the menu once the panel passes below the screen.
        /// </summary>
        bool Closing = false;
        /// <summary>
        /// Set instead of calling Quit directly, so the teardown happens at the top of the next
        /// Update rather than inside input handling.
        /// </summary>
        bool QuitNextTick = false;

        /// <summary>
        /// Function ids passed to AddButton/AddDropDownList and matched in OnFunction; QUIT_ACCEPT
        /// and QUIT_CANCEL are the confirmation prompt's answers.
        /// </summary>
        const int RESUME = 0;
        const int OPTIONS = 1;
        const int QUIT = 2;

        const int QUIT_ACCEPT = 3;
        const int QUIT_CANCEL = 4;
        const int DIFFICULTY = 5;

        public PauseMenu(Game game)
            : base(game)
        {
            CloseOnEsc = true;
        }

        public override void SetupGraphics(bool recreated = false)
        {
            // On a rebuild the previous children are cleared first so nothing is added twice.
            if (recreated)
                Clear();

            Grey = new SFML.Graphics.RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            // Starts fully transparent; Update fades its alpha toward GreyAlphaTarget (130 open, 0
            // closing).
            Grey.FillColor = new SFML.Graphics.Color(0, 0, 0, 0);
            AddChild(Grey);

            Menu = Display.Graphics.GetAnimatedSprite(Game, "gui/menu/pause.xml");
            // Panel is centred horizontally and starts at Y -500, above the screen. Its
            // destination is 50 px below the vertical centre: screen height 1080 and menu height
            // 600 give (1080-600)/2+50 = 290.
            Menu.SetPosition((Game.Size.X - Menu.Width) / 2.0f, -500);
            PosDestinationY = (Game.Size.Y - Menu.Height) / 2.0f + 50;
            PosStartY = Menu.Y;
            AddChild(Menu);


            Button_Resume = AddButton("gui/button/pauseItem.xml", RESUME, Menu);
            Button_Resume.Position = new Vector2f(30, 142);

            Button_Options = AddButton("gui/button/pauseItem.xml", OPTIONS, Menu);
            Button_Options.Position = new Vector2f(30, 262);

            Button_Quit = AddButton("gui/button/pauseItem.xml", QUIT, Menu);
            Button_Quit.Position = new Vector2f(30, 382);


            Button_ResumeText = new TextOutlined(Language.UI_PAUSE_RESUME, Fonts.Default, 50);
            Button_ResumeText.Color = new SFML.Graphics.Color(120, 120, 120);
            SFML.Graphics.FloatRect bounds = Button_ResumeText.Text.GetGlobalBounds();
            // Centres the label across the menu width and inside a 90 px band starting at the
            // button's Y; a label 40 px tall on the resume button (Y 142) lands at 142+25 = 167.
            Button_ResumeText.Position = new Vector2f((Menu.Width - bounds.Width) / 2, Button_Resume.Y + (90 - bounds.Height) / 2);
            Menu.AddChild(Button_ResumeText);
            Button_Resume.OnSelected += OnButtonSelected_Resume;
            Button_Resume.OnUnselected += OnButtonUnselected_Resume;


            Button_OptionsText = new TextOutlined(Language.UI_PAUSE_SETTINGS, Fonts.Default, 50);
            Button_OptionsText.Color = new SFML.Graphics.Color(120, 120, 120);
            bounds = Button_OptionsText.Text.GetGlobalBounds();
            Button_OptionsText.Position = new Vector2f((Menu.Width - bounds.Width) / 2, Button_Options.Y + (90 - bounds.Height) / 2);
            Menu.AddChild(Button_OptionsText);
            Button_Options.OnSelected += OnButtonSelected_Options;
            Button_Options.OnUnselected += OnButtonUnselected_Options;


            Button_QuitText = new TextOutlined(Language.UI_PAUSE_QUIT, Fonts.Default, 50);
            Button_QuitText.Color = new SFML.Graphics.Color(120, 120, 120);
            // Width is limited before bounds are measured, so centring uses the shrunken size.
            Button_QuitText.LimitToWidth(565);
            bounds = Button_QuitText.Text.GetGlobalBounds();
            Button_QuitText.Position = new Vector2f((Menu.Width - bounds.Width) / 2, Button_Quit.Y + (90 - bounds.Height) / 2);
            Menu.AddChild(Button_QuitText);
            Button_Quit.OnSelected += OnButtonSelected_Quit;
            Button_Quit.OnUnselected += OnButtonUnselected_Quit;

            // Only a single-player game or the host gets the difficulty drop-down; clients leave
            // DropDown_Difficulty null.
            if (!Game.Multiplayer || Game.IsServer)
            {
                DropDown_Difficulty = AddDropDownList(DIFFICULTY, "", new List<string>() { Language.UI_DIFF_0, Language.UI_DIFF_1, Language.UI_DIFF_2, Language.UI_DIFF_3 }, 50, 35, false, default(Vector2f), null, null, true);
                DropDown_Difficulty.Position = new Vector2f(Game.UIBounds.Left + 40, -500);
                // Items map to difficulty with an offset of 2 (item 0 is difficulty -2, item 3 is
                // difficulty 1); OnFunction subtracts the same 2.
                DropDown_Difficulty.SelectItem(Game.Difficulty + 2);
                AddChild(DropDown_Difficulty);
            }
            // Assigned even without a drop-down because the hardcore texts slide to this same Y.
            DropDown_DifficultyTargetY = 40;

            // Notice appears only if the local player has progress, has not spent money, and has
            // never set a difficulty below 1; the loop then checks whether any other player has
            // spent money.
            if (Game.Player?.SaveData?.Progress != null && !Game.Player.SaveData.Progress.SpentMoney && Game.Player.SaveData.DifficultyLowestSet >= 1)
            {
                bool anyP = false;
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.SaveData?.Progress == null || !Game.Players[i].SaveData.Progress.SpentMoney)
                        continue;

                    anyP = true;
                    break;
                }

                HardcoreEligibility = new TextOutlined(Language.UI_HARDCORE_ELIG, Fonts.Default, 35, 2, new Vector2f(0, 2));
                HardcoreEligibility.Color = new SFML.Graphics.Color(255, 215, 55);
                HardcoreEligibility.Origin = new Vector2f(0, -20);
                // Sits at X 40 alone, or at 420 beside the drop-down when one exists.
                HardcoreEligibility.Position = new Vector2f(DropDown_Difficulty == null ? 40 : 420, -500);
                AddChild(HardcoreEligibility);

                if (anyP)
                {
                    HardcoreEligibilityWarning = new TextOutlined(Language.UI_HARDCORE_ELIG_WARN, Fonts.Default, 25, 2, new Vector2f(0, 2));
                    HardcoreEligibilityWarning.Color = new SFML.Graphics.Color(255, 55, 55);
                    HardcoreEligibilityWarning.Origin = new Vector2f(0, -50);
                    HardcoreEligibilityWarning.Position = new Vector2f(HardcoreEligibility.X + 2, -500);
                    AddChild(HardcoreEligibilityWarning);
                }
            }

            if (Game.Multiplayer && !Game.IsServer)
            {
                // Clients only; text starts transparent and Update fades it to PingAlphaTarget.
                Ping = new TextOutlined("0ms", Fonts.ComicBook, 34, 2, new Vector2f(0, 2));
                UpdatePing();
                Ping.Color = new SFML.Graphics.Color(255, 255, 255, 0);
                Ping.OutlineColour = new SFML.Graphics.Color(0, 0, 0, 0);
                AddChild(Ping);
            }

            // Prompt for the first player's accept control, placed 600 right and 100 down from the
            // resume button on the panel.
            ControlPrompt = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[0].Control_AcceptUse, Button_Resume.Position + new Vector2f(600, 100), Menu, limitToOne: true);
            ControlPromptTarget = ControlPrompt.Position;
            ControlPromptDefaultX = ControlPrompt.X;

            // Vertical navigation wraps: up from Resume reaches Quit and down from Quit reaches
            // Resume.
            Button_Resume.ComponentUp = Button_Quit;
            Button_Resume.ComponentDown = Button_Options;

            Button_Options.ComponentUp = Button_Resume;
            Button_Options.ComponentDown = Button_Quit;

            Button_Quit.ComponentUp = Button_Options;
            Button_Quit.ComponentDown = Button_Resume;

            // When the drop-down exists, left from any button reaches it, and right or down from
            // it returns to Resume.
            if (DropDown_Difficulty != null)
            {
                Button_Resume.ComponentLeft = DropDown_Difficulty;
                Button_Options.ComponentLeft = DropDown_Difficulty;
                Button_Quit.ComponentLeft = DropDown_Difficulty;

                DropDown_Difficulty.ComponentRight = Button_Resume;
                DropDown_Difficulty.ComponentDown = Button_Resume;
            }

            SelectionDefault = Button_Resume;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            Game.CursorVisible = true;
            // The window cursor is shown only when the last input was not a joystick;
            // CursorVisible is set regardless.
            if (!Game.TouchedJoystickLast)
                Game.Window.SetMouseCursorVisible(Game.CursorVisible);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // Releases the prompt and detaches the selection handlers; the three buttons are
            // created together, so one null check covers them.
            if (ControlPrompt != null)
            {
                Game.ControlTutorials.RemovePrompt(ControlPrompt);
                ControlPrompt = null;
            }

            if (Button_Resume != null)
            {
                Button_Resume.OnSelected -= OnButtonSelected_Resume;
                Button_Resume.OnUnselected -= OnButtonUnselected_Resume;
                Button_Options.OnSelected -= OnButtonSelected_Options;
                Button_Options.OnUnselected -= OnButtonUnselected_Options;
                Button_Quit.OnSelected -= OnButtonSelected_Quit;
                Button_Quit.OnUnselected -= OnButtonUnselected_Quit;
            }
        }

        /// <summary>
        /// Does nothing for single-player, the host, or without a connection. Otherwise it writes
        /// the latency and right-aligns it 6 px from the top-right corner, relying on SetupGraphics
        /// having created Ping under the same client condition.
        /// </summary>
        public void UpdatePing()
        {
            if (!Game.Multiplayer || Game.Conn == null || Game.IsServer)
                return;

            Ping.DisplayedString = Game.Conn.Ping.ToString() + "ms";
            SFML.Graphics.FloatRect bounds = Ping.GetLocalBounds();
            Ping.Position = new Vector2f(Game.Size.X - bounds.Width - 6, 6);
        }

        public override void Update(float dt)
        {
            // Quit detaches the menu, so the rest of this tick's update is skipped.
            if (QuitNextTick)
            {
                Quit();
                return;
            }

            base.Update(dt);

            if (Game.Multiplayer && !Game.IsServer && Ping != null && Ping.Color.A != PingAlphaTarget)
            {
                Ping.Color = new SFML.Graphics.Color(255, 255, 255, (byte)Utils.LinearInterpolate(Ping.Color.A, PingAlphaTarget, 8.0f * dt));
                // Outline alpha follows the text alpha so both fade together.
                Ping.OutlineColour = new SFML.Graphics.Color(Ping.OutlineColour.R, Ping.OutlineColour.G, Ping.OutlineColour.B, Ping.Color.A);
            }

            if (Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new SFML.Graphics.Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8.0f * dt, true, 1.0f, false));

            if (Menu.Y != PosDestinationY)
            {
                // The fraction approaches 1, and cosine interpolation turns it into a Y that eases
                // at both ends of the slide.
                PosDestinationPerc = Utils.LinearInterpolate(PosDestinationPerc, 1.0f, 6.0f * dt, roundRange: 0.005f);
                Menu.Y = Utils.CosineInterpolate(PosStartY, PosDestinationY, PosDestinationPerc, true);
            }

            // Removal triggers at screen height + 120, before the panel reaches its closing
            // destination of height + 200.
            if (Closing && Menu.Y >= Game.Size.Y + 120)
                Parent.RemoveChild(this);

            if (DropDown_Difficulty != null && DropDown_Difficulty.Y != DropDown_DifficultyTargetY)
                DropDown_Difficulty.Y = Utils.LinearInterpolate(DropDown_Difficulty.Y, DropDown_DifficultyTargetY, 20.0f * dt);

            if (HardcoreEligibility != null && HardcoreEligibility.Y != DropDown_DifficultyTargetY)
            {
                HardcoreEligibility.Y = Utils.LinearInterpolate(HardcoreEligibility.Y, DropDown_DifficultyTargetY, 20.0f * dt);
                // The warning has no animation of its own; it copies the eligibility text's Y each
                // frame.
                if (HardcoreEligibilityWarning != null)
                    HardcoreEligibilityWarning.Y = HardcoreEligibility.Y;
            }

            if (ControlPrompt != null && ControlPrompt.Position != ControlPromptTarget)
                ControlPrompt.Position = Utils.Lerp(ControlPrompt.Position, ControlPromptTarget, 20.0f * dt);
        }

        /// <summary>
        /// Closing is refused while an options menu is still attached. A reference to a detached
        /// options menu is cleared so the pause menu can close.
        /// </summary>
        public override void Close(bool esc = false)
        {
            if (Game.OptionsMenu != null)
            {
                if (Game.OptionsMenu.Parent == null)
                {
                    Game.OptionsMenu = null;
                }
                else
                {
                    return;
                }
            }

            base.Close(esc);

            // The cursor is hidden again unless a main menu is present.
            if (Game.CursorVisible && Game.MainMenu == null)
            {
                Game.CursorVisible = false;
                Game.Window.SetMouseCursorVisible(Game.CursorVisible);
            }

            // Retargets every animation for the exit: the slide restarts from the panel's current
            // Y with progress 0, and texts and drop-down head to -100.
            GreyAlphaTarget = 0;
            PingAlphaTarget = 0;
            PosDestinationY = Game.Size.Y + 200;
            PosStartY = Menu.Y;
            PosDestinationPerc = 0;
            DropDown_DifficultyTargetY = -100;

            Closing = true;
            if (ControlPrompt != null)
                ControlPrompt.Visible = false;

            // After this the game is resumed and the HUD re-enabled. Player control returns only
            // if the character exists and is visible.
            CloseOnEsc = false;
            Game.PauseMenu = null;
            Game.Resume();
            if (Game.HUD != null)
                Game.HUD.ComponentsEnabled = true;
            if (Game.Player.Character != null && Game.Player.Character.Visible)
                Game.Player.Character.CanControl = true;
        }

        public override void OnSelectionChange(UserInterfaceComponent component)
        {
            base.OnSelectionChange(component);

            if (component is Button)
            {
                // Buttons share the prompt's default X; Y sits 40 px below the button's top.
                ControlPromptTarget.X = ControlPromptDefaultX;
                ControlPromptTarget.Y = (component as Button).Y + 40;
            }
            else if (component is DropDownList)
            {
                // The drop-down is a child of this menu rather than the panel, so subtracting
                // Menu.X/Menu.Y converts to the prompt's panel-local space.
                ControlPromptTarget.X = component.X + 400 - Menu.X;
                ControlPromptTarget.Y = component.Y - Menu.Y + 37;
            }
        }

        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            switch (id)
            {
                case RESUME:
                    Close();
                    break;
                // Opens the options menu beside this one and disables this menu's components until
                // the Closed event reaches SubmenuRemoved.
                case OPTIONS:
                    Game.OptionsMenu = new OptionsMenu(Game);
                    Game.OptionsMenu.Closed += SubmenuRemoved;
                    Parent.AddChild(Game.OptionsMenu);
                    if (Selection != null)
                        Selection.Unselect();
                    ComponentsEnabled = false;
                    break;
                case QUIT:
                    // With a death screen showing, quitting skips both the prompt and the save.
                    // Otherwise a normal level asks for confirmation first: not overmap, church or
                    // pub, not base-defence mode, and not a multiplayer game with a dead local
                    // character.
                    if (Game.DeathScreen == null)
                    {
                        if (Game.CurrentLevel != Game.LEVEL.OVERMAP && Game.CurrentLevel != Game.LEVEL.CHURCH && Game.CurrentLevel != Game.LEVEL.PUB && ((Game.Level == null || Game.Level.Mode != Levels.GameMode.BaseDefence) && (!Game.Multiplayer || Game.Player?.Character == null || !Game.Player.Character.IsDead())))
                        {
                            if (Selection != null)
                                Selection.Unselect();
                            ComponentsEnabled = false;
                            AddChild(new Prompt(Game, this, QUIT_ACCEPT, QUIT_CANCEL, true, Language.UI_CONFIRM_QUIT));

                            break;
                        }
                        else if (Game.Level is Levels.BaseDefenceLevel)
                        {
                            (Game.Level as Levels.BaseDefenceLevel).SaveLevel(true);
                        }

                        // Reached for levels quitting without confirmation: a base-defence level
                        // saves itself first, then the games are saved before quitting.
                        Game.Save.SaveGames(true, false, true);
                    }
                    QuitNextTick = true;
                    break;
                // A confirmed quit goes straight to QuitNextTick, without the save call made in
                // the QUIT branch.
                case QUIT_ACCEPT:
                    QuitNextTick = true;
                    break;
                case QUIT_CANCEL:
                    ComponentsEnabled = true;
                    break;
                case DIFFICULTY:
                    // Difficulty comes from the item index minus 2. The per-level and saved lowest
                    // values only ever decrease, so a later raise never restores them; picking
                    // item 1 gives -1 and lowers a recorded 0 to -1.
                    Game.Difficulty = DropDown_Difficulty.SelectedItem - 2;
                    if (Game.Difficulty < Game.DifficutlyLowestThisLevel)
                        Game.DifficutlyLowestThisLevel = Game.Difficulty;
                    Game.Player.SaveData.Difficulty = Game.Difficulty;
                    if (Game.Difficulty < Game.Player.SaveData.DifficultyLowestSet)
                        Game.Player.SaveData.DifficultyLowestSet = Game.Difficulty;

                    if (Game.LocalMultiplayer)
                    {
                        for (int i = 0; i < Game.Players.Count; i++)
                        {
                            if (Game.Players[i] != null && Game.Players[i].SaveData != null && Game.Difficulty < Game.Players[i].SaveData.DifficultyLowestSet)
                                Game.Players[i].SaveData.DifficultyLowestSet = Game.Difficulty;
                        }
                    }

                    // Dropping below difficulty 1 makes the notice's eligibility condition false,
                    // so the eligibility text is removed.
                    if (HardcoreEligibility != null && Game.Difficulty < 1)
                    {
                        HardcoreEligibility.Parent?.RemoveChild(HardcoreEligibility);
                        HardcoreEligibility = null;
                    }

                    if (Game.Multiplayer && Game.IsServer)
                    {
                        Game.Conn.UpdateLobbyData_Difficulty();

                        Lidgren.Network.NetBuffer d = Game.Conn.CreateMessage(Network.DataMessageType.ServerChangedDifficulty);
                        // Difficulty is offset by 4 to fit an unsigned byte; -2 is sent as 2.
                        d.Write((byte)(Game.Difficulty + 4));
                        Game.Conn.SendMessage(d, Steamworks.EP2PSend.k_EP2PSendReliable);

                        if (Game.HUD != null)
                            Game.HUD.Chat.WriteMessage("^2" + Language.UI_SERVER_DIFF_CHANGE.Replace("^", Game.DifficultyName()));
                    }
                    break;
            }
        }

        void Quit()
        {
            // When the wizard has spawned AI players, index 2 is removed before index 1 so the
            // second removal still targets the original second entry.
            if (Game.CurrentLevel == Game.LEVEL.PARLIAMENT_BUILDING && Game.Level is Levels.ParliamentBuilding && (Game.Level as Levels.ParliamentBuilding).Wizard != null && (Game.Level as Levels.ParliamentBuilding).Wizard.SpawnedAIPlayers)
            {
                Game.Players.RemoveAt(2);
                Game.Players.RemoveAt(1);
            }

            // Game speed is reset, the menu detached, the game stopped, and a fresh main menu is
            // put on the GUI layer.
            Game.GameSpeed = 1;

            Parent.RemoveChild(this);
            Game.PauseMenu = null;
            Game.StopWaiting();
            Game.Stop();

            Game.MainMenu = new MainMenu(Game, true);
            Game.Layer_GUI.AddChild(Game.MainMenu);
        }

        /// <summary>
        /// Called when the options menu closes: components are re-enabled and the previous
        /// selection restored unless the mouse was the last navigation input.
        /// </summary>
        public void SubmenuRemoved(object sender, EventArgs e)
        {
            ComponentsEnabled = true;
            if (!Game.NavigatedUIWithMouseLast)
                SelectionLast.Select();
        }

        public void OnButtonSelected_Resume(object sender, EventArgs e)
        {
            Button_ResumeText.Color = SFML.Graphics.Color.White;
        }

        public void OnButtonUnselected_Resume(object sender, EventArgs e)
        {
            // Back to the grey used when the label was created.
            Button_ResumeText.Color = new SFML.Graphics.Color(120, 120, 120);
        }

        public void OnButtonSelected_Options(object sender, EventArgs e)
        {
            Button_OptionsText.Color = SFML.Graphics.Color.White;
        }

        public void OnButtonUnselected_Options(object sender, EventArgs e)
        {
            Button_OptionsText.Color = new SFML.Graphics.Color(120, 120, 120);
        }

        public void OnButtonSelected_Quit(object sender, EventArgs e)
        {
            Button_QuitText.Color = SFML.Graphics.Color.White;
        }

        public void OnButtonUnselected_Quit(object sender, EventArgs e)
        {
            Button_QuitText.Color = new SFML.Graphics.Color(120, 120, 120);
        }
    }
}
