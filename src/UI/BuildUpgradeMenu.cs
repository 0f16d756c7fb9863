/*
 * Runs a modal upgrade tree in which one player spends money on build upgrades.
 * SetupBuildUpgradeList defines each upgrade's name, description, price and up to two prerequisite
 * indexes. The constructor rebuilds that list, then SetupGraphics turns each entry into an icon,
 * draws prerequisite lines and maps the icons onto a controller navigation grid. Selecting an icon
 * shows its details in one of two alternating popups, and OnFunction routes purchases to
 * BuyUpgrade, which charges the player, records ownership in save data and unlocks dependents.
 * Close sets slide-out targets and hands control back, and Update animates toward those targets
 * and then detaches the menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.Window;
using SFML.Graphics;
using SFML.Audio;
using SFML.System;
using SFML.Graphics.Glsl;
using TALBETRA.UI.Components;
using TALBETRA.Network;

namespace TALBETRA.UI {
    class BuildUpgradeMenu : UserInterface {
        public static Font DefaultFont = Fonts.ToonTorrunt;

        public int PlayerNo = -1;

        bool Closing = false;

        Display.DisplayObject MainLayer;
        Display.DisplayObject OverMenuLayer;

        Display.AnimatedSprite Back;
        RectangleShape Grey;
        UI.Components.Button Button_Close;

        float PlayerHUDYTarget;
        public PlayerHUD PlayerHUD;
        Display.AnimatedSprite PlayerHUDBack;

        TALBETRA.UI.Components.ControlTutorial ControlPrompt;

        BuildUpgradePopup BuildUpgradePopup;
        BuildUpgradePopup BuildUpgradePopup2;

        /// <summary>
        /// The back sprite starts below the screen and Update slides it to this Y; Close moves the
        /// target below the screen again for the exit slide.
        /// </summary>
        float BackYTarget = -10;

        /// <summary>
        /// The dimming overlay starts fully transparent and fades to this alpha; Close sets it to
        /// 0, and reaching 0 is one of the conditions for removing the menu.
        /// </summary>
        byte GreyAlphaTarget = 140;

        List<BuildUpgradeIcon> UpgradeIcons;

        /// <summary>
        /// When true, the next selection hides BuildUpgradePopup and shows BuildUpgradePopup2, and
        /// the flag then flips, so the popup being hidden and the one being shown are always
        /// different objects.
        /// </summary>
        bool BuildUpgradePopupCurrent = true;

        /// <summary>
        /// Function IDs passed to OnFunction; UPGRADE expects the icon index in args[0].
        /// </summary>
        const int
            CLOSE = 0,
            UPGRADE = 1
            ;

        public static List<BuildUpgradeInfo> BuildUpgradeList;
        /// <summary>
        /// Requirement and Requirement2 are indexes into this same list, with -1 meaning none,
        /// while save data stores ownership at index + 1. Each prerequisite sits before its
        /// dependent, which AddBuildUpgradeIcon relies on, since it positions icons from earlier
        /// ones. Entries 0 and 15 are the two roots, and entries 9, 21 and 30 each need two parents
        /// (8 and 4, 20 and 14, 29 and 25). The NavGrid in SetupGraphics indexes up to 31, matching
        /// the 32 entries. Names and descriptions are read from Language each time the list is
        /// rebuilt.
        /// </summary>
        public static void SetupBuildUpgradeList() {
            BuildUpgradeList = new List<BuildUpgradeInfo> {
                new BuildUpgradeInfo(Language.UI_BU_1_NAME, Language.UI_BU_1_DESC, 250, -1, -1),

                new BuildUpgradeInfo(Language.UI_BU_2_NAME, Language.UI_BU_2_DESC, 1000, 0, -1),
                new BuildUpgradeInfo(Language.UI_BU_3_NAME, Language.UI_BU_3_DESC, 2500, 1, -1),
                new BuildUpgradeInfo(Language.UI_BU_4_NAME, Language.UI_BU_4_DESC, 1500, 2, -1),
                new BuildUpgradeInfo(Language.UI_BU_5_NAME, Language.UI_BU_5_DESC, 3000, 3, -1),

                new BuildUpgradeInfo(Language.UI_BU_6_NAME, Language.UI_BU_6_DESC, 400, 0, -1),
                new BuildUpgradeInfo(Language.UI_BU_7_NAME, Language.UI_BU_7_DESC, 400, 5, -1),
                new BuildUpgradeInfo(Language.UI_BU_8_NAME, Language.UI_BU_8_DESC, 800, 6, -1),
                new BuildUpgradeInfo(Language.UI_BU_9_NAME, Language.UI_BU_9_DESC, 800, 7, -1),

                new BuildUpgradeInfo(Language.UI_BU_10_NAME, Language.UI_BU_10_DESC, 4000, 8, 4),

                new BuildUpgradeInfo(Language.UI_BU_11_NAME, Language.UI_BU_11_DESC, 1250, 0, -1),
                new BuildUpgradeInfo(Language.UI_BU_12_NAME, Language.UI_BU_12_DESC, 1500, 10, -1),
                new BuildUpgradeInfo(Language.UI_BU_13_NAME, Language.UI_BU_13_DESC, 2500, 11, -1),
                new BuildUpgradeInfo(Language.UI_BU_14_NAME, Language.UI_BU_14_DESC, 3000, 12, -1),

                new BuildUpgradeInfo(Language.UI_BU_15_NAME, Language.UI_BU_15_DESC, 2500, 13, -1),

                new BuildUpgradeInfo(Language.UI_BU_16_NAME, Language.UI_BU_16_DESC, 1000, -1, -1),
                new BuildUpgradeInfo(Language.UI_BU_17_NAME, Language.UI_BU_17_DESC, 500, 15, -1),
                new BuildUpgradeInfo(Language.UI_BU_18_NAME, Language.UI_BU_18_DESC, 2000, 16, -1),
                new BuildUpgradeInfo(Language.UI_BU_19_NAME, Language.UI_BU_19_DESC, 3500, 17, -1),
                new BuildUpgradeInfo(Language.UI_BU_20_NAME, Language.UI_BU_20_DESC, 1500, 18, -1),
                new BuildUpgradeInfo(Language.UI_BU_21_NAME, Language.UI_BU_21_DESC, 2000, 19, -1),
                new BuildUpgradeInfo(Language.UI_BU_22_NAME, Language.UI_BU_22_DESC, 1000, 20, 14),

                new BuildUpgradeInfo(Language.UI_BU_23_NAME, Language.UI_BU_23_DESC, 800, 15, -1),
                new BuildUpgradeInfo(Language.UI_BU_24_NAME, Language.UI_BU_24_DESC, 2500, 22, -1),
                new BuildUpgradeInfo(Language.UI_BU_25_NAME, Language.UI_BU_25_DESC, 4000, 23, -1),
                new BuildUpgradeInfo(Language.UI_BU_26_NAME, Language.UI_BU_26_DESC, 2500, 24, -1),
                new BuildUpgradeInfo(Language.UI_BU_27_NAME, Language.UI_BU_27_DESC, 500, 15, -1),
                new BuildUpgradeInfo(Language.UI_BU_28_NAME, Language.UI_BU_28_DESC, 800, 26, -1),
                new BuildUpgradeInfo(Language.UI_BU_29_NAME, Language.UI_BU_29_DESC, 2000, 27, -1),
                new BuildUpgradeInfo(Language.UI_BU_30_NAME, Language.UI_BU_30_DESC, 3000, 28, -1),
                new BuildUpgradeInfo(Language.UI_BU_31_NAME, Language.UI_BU_31_DESC, 3000, 29, 25),

                new BuildUpgradeInfo(Language.UI_BU_32_NAME, Language.UI_BU_32_DESC, 6000, 30, -1),
            };
        }

        public BuildUpgradeMenu(Game Game, int playerNo = 0) : base(Game) {
            CloseOnEsc = true;

            if (Language.FONT_OVERRIDE != "" && Fonts.LanguageFontOverride != null) DefaultFont = Fonts.LanguageFontOverride;
            else if (Language.FONT == 5) DefaultFont = Fonts.Default;
            else DefaultFont = Fonts.ToonTorrunt;

            // The list must exist before SetupGraphics, which builds one icon per entry.
            SetupBuildUpgradeList();

            PlayerNo = playerNo;

            MainPlayerJoystickID = GetJoystickID(PlayerNo);
            MainPlayerNo = GetPlayerNo(MainPlayerJoystickID);

            SetupGraphics();

            // A default icon is highlighted only when the user last navigated with a controller; a
            // user who last used the mouse starts with nothing selected. SelectionDefault is set
            // inside SetupGraphics, so this must come after it.
            if ((!Game.NavigatedUIWithMouseLast || Game.TouchedJoystickLast) && SelectionDefault != null) SelectionDefault.Select(MainPlayerJoystickID);

            // Freezes every character controlled on this client and stops it shooting; in
            // multiplayer, characters of other clients are skipped. Close reverses this by setting
            // CanControl back to true for the same set.
            for (int i = 0; i < Game.Players.Count; i++) {
                if (Game.Players[i]?.Character == null || (Game.Multiplayer && Game.Players[i].Character.BelongsToClient != Game.ClientNo)) continue;

                Game.Players[i].Character.StopMoving();

                Game.Players[i].Character.CanControl = false;

                if (Game.Players[i].Character is Entities.Characters.Rupert) (Game.Players[i].Character as Entities.Characters.Rupert).Shoot = false;
            }

            // The game is paused only without multiplayer or when the player list holds a single
            // entry.
            if (!Game.Multiplayer || Game.Players.Count == 1) Game.Pause();
        }

        public override void SetupGraphics(bool recreated = false) {
            // An out-of-range PlayerNo or an empty player slot makes this return before anything
            // is built.
            if (!(PlayerNo > -1 && Game.Players != null && PlayerNo < Game.Players.Count) || Game.Players[PlayerNo] == null) return;
            if (recreated) Clear(false);

            if (Game.Started) {
                if (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard) Game.CursorVisible = true;
            }

            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey);

            MainLayer = new Display.DisplayObject();
            AddChild(MainLayer);

            OverMenuLayer = new Display.DisplayObject();
            AddChild(OverMenuLayer);

            Back = Display.Graphics.GetAnimatedSprite(Game, "gui/menu/bluePrintBack.xml", true);
            Back.Position = new Vector2f(8, Game.Size.Y + 20);
            MainLayer.AddChild(Back);

            // Centres the layer on the back sprite. If the sprite is wider than the screen, X
            // comes out negative and the layer is scaled down by the overflow ratio and pinned 20
            // px from the top; e.g. width 1600 on a 1280 screen gives X = -160, scale 1 - 160/1280
            // = 0.875.
            MainLayer.Position = new Vector2f((Game.Size.X - Back.Width) / 2, (Game.Size.Y - Back.Height) / 2);

            if (MainLayer.X < 0) {
                MainLayer.SetScale(1 - System.Math.Abs(MainLayer.X) / Game.Size.X);
                MainLayer.Position = new Vector2f((Game.Size.X - Back.Width * MainLayer.ScaleX) / 2, 20);
            }
            
            Button_Close = AddButton("gui/button/close.xml", CLOSE);
            // Only the X set here persists; Update rewrites Y from Back.Y on each frame while the
            // back is sliding.
            Button_Close.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 72, Game.Size.Y - 65);

            UpgradeIcons = new List<BuildUpgradeIcon>();
            // Icons must be added in list order, because each icon's position and prerequisite
            // lines are taken from icons added before it.
            for (int i = 0; i < BuildUpgradeList.Count; i++) AddBuildUpgradeIcon(i);

            // Both popups share one position; OnUpgradeSelected alternates between them.
            BuildUpgradePopup = new BuildUpgradePopup(this, 1);
            BuildUpgradePopup.Position = new Vector2f(Game.UIBounds.Left + 12, Game.Size.Y - 220);
            AddChild(BuildUpgradePopup);

            BuildUpgradePopup2 = new BuildUpgradePopup(this, 1);
            BuildUpgradePopup2.Position = new Vector2f(Game.UIBounds.Left + 12, Game.Size.Y - 220);
            AddChild(BuildUpgradePopup2);

            PlayerHUDBack = Display.Graphics.GetAnimatedSprite(Game, "gui/menu/shop/playerInfoBack.xml", true);
            // Starts below the screen and uses a smaller horizontal offset when the screen is
            // narrower than the back sprite; Update later keeps it 12 px above the HUD.
            PlayerHUDBack.Position = new Vector2f(Game.Size.X / 2 + (Game.Size.X < Back.Width ? 178 : 356), Game.Size.Y + 125);
            OverMenuLayer.AddChild(PlayerHUDBack);

            PlayerHUD = new PlayerHUD(Game, "", 10, false, PlayerNo);
            PlayerHUD.Position = PlayerHUDBack.Position + new Vector2f(50, 10);
            PlayerHUDYTarget = Game.Size.Y - 115;
            PlayerHUD.KillStreakTracker.Visible = false;

            // Fills the HUD's name, money, materials and profile for this player before the HUD is
            // shown.
            SetPlayerNo(PlayerNo);

            OverMenuLayer.AddChild(PlayerHUD);

            // The prompt uses this player's cancel binding, falling back to the first player's
            // controls when PlayerNo has no entry.
            ControlPrompt = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[PlayerNo != -1 && PlayerNo < Game.Config.PlayerControls.Count ? PlayerNo : 0].Control_Cancel, new Vector2f(Back.Width - 30 - 8, Back.Height - 30), layer: this, limitToOne: true, playerNoOnly: PlayerNo);
            ControlPrompt.VisibleChange += OnControlPromptVisibleChange;
            ControlPrompt.Visible = false;

            // Each cell is a controller navigation slot; repeated entries let one component span
            // several cells, such as the two root icons spanning three rows and Close covering the
            // bottom row and right column, while null cells are empty.
            NavGrid = new UI.Components.UserInterfaceComponent[,] {
                { UpgradeIcons[0], UpgradeIcons[1], UpgradeIcons[2], UpgradeIcons[3], UpgradeIcons[4], UpgradeIcons[9], null, null },
                { UpgradeIcons[0], UpgradeIcons[5], UpgradeIcons[6], UpgradeIcons[7], UpgradeIcons[8], UpgradeIcons[9], null, null },
                { UpgradeIcons[0], UpgradeIcons[10], UpgradeIcons[11], UpgradeIcons[12], UpgradeIcons[13], UpgradeIcons[14], UpgradeIcons[21], Button_Close },
                { UpgradeIcons[15], UpgradeIcons[16], UpgradeIcons[17], UpgradeIcons[18], UpgradeIcons[19], UpgradeIcons[20], UpgradeIcons[21], Button_Close },
                { UpgradeIcons[15], UpgradeIcons[22], UpgradeIcons[23], UpgradeIcons[24], UpgradeIcons[25], UpgradeIcons[30], UpgradeIcons[31], Button_Close },
                { UpgradeIcons[15], UpgradeIcons[26], UpgradeIcons[27], UpgradeIcons[28], UpgradeIcons[29], UpgradeIcons[30], UpgradeIcons[31], Button_Close },
                { null, Button_Close, Button_Close, Button_Close, Button_Close, Button_Close, Button_Close, null }
            };
            NavGridPosDefault = new Vector2i(0, 1);
            InitNavGrid();

            // These set the root icons to cells (0, 1) and (0, 4) of the grid, overriding whatever
            // position InitNavGrid gave them for their multi-row spans.
            UpgradeIcons[0].NavGridPos = new Vector2i(0, 1);
            UpgradeIcons[15].NavGridPos = new Vector2i(0, 4);

            SelectionDefault = UpgradeIcons.Count == 0 ? Button_Close : UpgradeIcons[0];
        }

        /// <summary>
        /// The Close button is hidden and disabled while the cancel prompt is visible, but only for
        /// the first local player or outside local multiplayer.
        /// </summary>
        void OnControlPromptVisibleChange(object obj, EventArgs e) {
            if (MainPlayerNo == 0 || !Game.LocalMultiplayer) {
                Button_Close.Enabled = !ControlPrompt.Visible;
                Button_Close.Visible = Button_Close.Enabled;
            }
        }

        public override void OnFunction(int id, int joystickID = -1, object[] args = null) {
            base.OnFunction(id, joystickID, args);

            switch (id) {
                case CLOSE:
                    Close();
                    break;
                case UPGRADE:
                    BuyUpgrade((int)args[0]);
                    break;
            }
        }

        /// <summary>
        /// Returns silently when the upgrade is already owned or still locked, and plays a negative
        /// sound without charging when the player cannot afford it. Otherwise it deducts the price,
        /// refreshes both money displays and writes the money and the ownership flag (at id + 1)
        /// into save data.
        /// </summary>
        void BuyUpgrade(int id) {
            if (UpgradeIcons[id].Own) return;
            if (!UpgradeIcons[id].CanBuy) return;

            if (Game.Players[PlayerNo].Money < BuildUpgradeList[id].Price) {
                Audio.PlaySound("gui/SFX_MenuNegative.ogg", 2, 2, 0.05f, 1f);
                return;
            }

            Game.Players[PlayerNo].MoneyDec(BuildUpgradeList[id].Price);

            PlayerHUD.SetMoney(Game.Players[PlayerNo].Money);

            if (Game.HUD != null) Game.HUD.UpdatePlayersMoney(PlayerNo);

            Game.Players[PlayerNo].SaveData.Money = Game.Players[PlayerNo].Money;
            Game.Players[PlayerNo].SaveData.BuildUpgrades.Set(id + 1, true);

            // OwnAll(0) and OwnAll(1) check the two upgrade trees; each achievement is set and
            // stored once, only if it is not already reported as achieved.
            if (Game.SteamworksEnabled) {
                Steamworks.SteamUserStats.GetAchievement("BD_UNLOCK_BUILD_TREE", out bool achieved);
                if (!achieved && Game.Players[PlayerNo].SaveData.BuildUpgrades.OwnAll(0)) {
                    Steamworks.SteamUserStats.SetAchievement("BD_UNLOCK_BUILD_TREE");
                    Steamworks.SteamUserStats.StoreStats();
                }

                Steamworks.SteamUserStats.GetAchievement("BD_UNLOCK_SURVIVOR_TREE", out achieved);
                if (!achieved && Game.Players[PlayerNo].SaveData.BuildUpgrades.OwnAll(1)) {
                    Steamworks.SteamUserStats.SetAchievement("BD_UNLOCK_SURVIVOR_TREE");
                    Steamworks.SteamUserStats.StoreStats();
                }
            }

            // Buying either root upgrade (index 0 or 15) shows the base defence help.
            if (id == 0 || id == 15) Game.HUD.ShowBaseDefenceHelp();
            // Once either the bu01 or the bu21 flag is set, this player's build mode may build
            // more than one object, provided the HUD has a build mode entry for them.
            if (Game.HUD.BuildMode.Count > PlayerNo && Game.HUD.BuildMode[PlayerNo] != null && (Game.Players[PlayerNo].SaveData.BuildUpgrades.bu01 || Game.Players[PlayerNo].SaveData.BuildUpgrades.bu21)) Game.HUD.BuildMode[PlayerNo].CanBuildMoreThanOneObject = true;

            UpgradeIcons[id].SetOwn();
            BuildUpgradePopup?.UpdateInfo(true);
            BuildUpgradePopup2?.UpdateInfo(true);

            // Unlocks dependents of the upgrade just bought. An icon becomes buyable only when all
            // of its requirements are owned; e.g. buying 4 while 8 is already owned makes entry 9
            // buyable, but buying 4 alone leaves it locked.
            for (int i = 0; i < UpgradeIcons.Count; i++) {
                if (BuildUpgradeList[i].Requirement != id && BuildUpgradeList[i].Requirement2 != id) continue;
                if (Game.Players[PlayerNo].SaveData.BuildUpgrades.Own(BuildUpgradeList[i].Requirement + 1) && (BuildUpgradeList[i].Requirement2 == -1 || Game.Players[PlayerNo].SaveData.BuildUpgrades.Own(BuildUpgradeList[i].Requirement2 + 1))) UpgradeIcons[i].SetCanBuy();
            }

            if (Game.Level is Levels.BaseDefenceLevel) (Game.Level as Levels.BaseDefenceLevel).UpdatedBuildUpgrades();

            Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, 0.6f, 1f);
        }

        public void SetPlayerNo(int playerNo) {
            PlayerNo = playerNo;
            if (!(PlayerHUD != null && PlayerNo != -1 && PlayerNo < Game.Players.Count) || Game.Players[PlayerNo] == null) return;

            PlayerHUD.PlayerName.DisplayedString = Game.Players[PlayerNo].Name;
            PlayerHUD.PlayerName.Font = Fonts.GetFont(Game.Players[PlayerNo].NameFont);
            SFML.Graphics.FloatRect bounds = PlayerHUD.PlayerName.GetGlobalBounds();
            // Shrinks the name by 2 font sizes per step until its width is under 160 px.
            while (bounds.Width >= 160) {
                PlayerHUD.PlayerName.CharacterSize -= 2;
                bounds = PlayerHUD.PlayerName.GetGlobalBounds();
            }

            PlayerHUD.SetMoney(Game.Players[PlayerNo].Money);
            PlayerHUD.SetMaterials(Game.Players[PlayerNo].Materials);

            // Without an icon that has a "head" node, the profile update is skipped.
            if (PlayerHUD.Icon == null || !PlayerHUD.Icon.NodeExists("head")) return;

            PlayerHUD.UpdateProfile(PlayerNo);
        }

        public override void Close(bool esc = false) {
            // Control listeners are removed first, so no input reaches the menu while it slides
            // out.
            DeinitControlEventListeners();

            base.Close(esc);

            GreyAlphaTarget = 0;

            BackYTarget = Game.Size.Y + 40;
            PlayerHUDYTarget = Game.Size.Y + 125;

            // Update reads this flag to speed up the HUD slide and to remove the menu once the
            // exit animation finishes.
            Closing = true;

            BuildUpgradePopup.Hide();
            BuildUpgradePopup2.Hide();

            if (ControlPrompt != null) {
                Game.ControlTutorials.RemovePrompt(ControlPrompt);
                ControlPrompt = null;
            }

            // The game's menu reference is cleared immediately, even though the menu stays in the
            // display tree until Update detaches it.
            Game.BuildUpgradeMenu = null;

            if (Game.HUD != null) Game.HUD.ComponentsEnabled = true;

            Game.CursorVisible = false;

            Game.Resume();

            // Gives control back to the same set of characters that the constructor froze.
            for (int i = 0; i < Game.Players.Count; i++) {
                if (Game.Players[i]?.Character == null || (Game.Multiplayer && Game.Players[i].Character.BelongsToClient != Game.ClientNo)) continue;

                Game.Players[i].Character.CanControl = true;
            }
        }

        public override void Update(float dt) {
            base.Update(dt);

            // Fades the overlay alpha toward its target at rate 8 * dt, converted back to a byte
            // for the colour.
            if (Grey.FillColor.A != GreyAlphaTarget) Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8 * dt, true, 1f, false));

            // While the back slides, the Close button and the cancel prompt follow it; at the
            // opening target of -10, Close sits at Game.Size.Y - 75.
            if (Back.Y != BackYTarget) {
                Back.Y = Utils.LinearInterpolate(Back.Y, BackYTarget, 20 * dt);
                Button_Close.Y = Back.Y + Game.Size.Y - 65;

                if (ControlPrompt != null) ControlPrompt.Y = Back.Y + (Back.Height - 30);
            }

            // The menu detaches itself only when closing, fully faded, and with the back at its
            // off-screen target.
            if (Closing && Grey.FillColor.A == 0 && Back.Y == BackYTarget) {
                Parent.RemoveChild(this);
            } else {
                // On opening, the HUD starts rising only after the back has arrived; when closing
                // it moves at once and faster (20 against 6).
                if (PlayerHUD.Y != PlayerHUDYTarget && (Back.Y == BackYTarget || Closing)) {
                    PlayerHUD.Y = Utils.LinearInterpolate(PlayerHUD.Y, PlayerHUDYTarget, (Closing ? 20 : 6) * dt);
                    PlayerHUDBack.Y = PlayerHUD.Y - 12;
                }

                if (BuildUpgradePopup.Visible) BuildUpgradePopup.Update(dt);
                if (BuildUpgradePopup2.Visible) BuildUpgradePopup2.Update(dt);
            }
        }

        /// <summary>
        /// Root icons 0 and 15 have fixed positions. First-tier children of a root stack at x 520,
        /// 145 px apart, using the root's Branches counter (children 1, 5 and 10 of root 0 land at
        /// y 90, 235 and 380). Other icons sit 200 px right of the previous icon, and two-parent
        /// icons also 72.5 px higher; e.g. icon 4 is at (1120, 90) and icon 8 at (1120, 235), so
        /// icon 9 lands at (1320, 162.5), midway between its parents.
        /// </summary>
        void AddBuildUpgradeIcon(int i) {
            var ui = new BuildUpgradeIcon(this, BuildUpgradeList[i], 1, i, Game.Players[PlayerNo].SaveData.BuildUpgrades.Own(i + 1));
            var info = BuildUpgradeList[i];

            if (i == 0) ui.Position = new Vector2f(240, 235);
            else if (i == 15) ui.Position = new Vector2f(240, 670);
            else if (info.Requirement == 0) ui.Position = new Vector2f(520, 90 + (145 * UpgradeIcons[0].Branches++));
            else if (info.Requirement == 15) ui.Position = new Vector2f(520, 525 + (145 * UpgradeIcons[15].Branches++));
            else if (info.Requirement2 == -1) ui.Position = UpgradeIcons[i - 1].Position + new Vector2f(200, 0);
            else ui.Position = UpgradeIcons[i - 1].Position + new Vector2f(200, -72.5f);

            if (info.Requirement != -1) {
                float reqY = 0;
                // A single-parent line starts 20 px toward the child when the rows differ; e.g.
                // icon 1 at y 90 under root 0 at y 235 gives -20. Lines from the roots start 122
                // px right of the root and others 80 px right of the parent; the first line of a
                // two-parent icon ends 15 px lower than usual.
                if (info.Requirement2 == -1 && ui.Y != UpgradeIcons[info.Requirement].Y) reqY = ui.Y < UpgradeIcons[info.Requirement].Y ? -20 : 20;
                var reqLine = new Display.Line(UpgradeIcons[info.Requirement].Position + new Vector2f((info.Requirement == 0 || info.Requirement == 15) ? 122 : 80, reqY), ui.Position - new Vector2f(80, info.Requirement2 == -1 ? 0 : -15), 1.5f, new Color(221, 244, 244, 192));
                Back.AddChild(reqLine);
                ui.ReqLine = reqLine;
            }

            // The second prerequisite line ends 15 px above the icon's left side, so the two lines
            // into a two-parent icon arrive apart.
            if (info.Requirement2 != -1) {
                var reqLine = new Display.Line(UpgradeIcons[info.Requirement2].Position + new Vector2f(80, 0), ui.Position - new Vector2f(80, 15), 1.5f, new Color(221, 244, 244, 192));
                Back.AddChild(reqLine);
                ui.ReqLine2 = reqLine;
            }

            Back.AddChild(ui);
            UpgradeIcons.Add(ui);

            // Registering the icon as a component lets the base UserInterface handle it.
            Components.Add(ui);

            ui.OnSelected += OnUpgradeSelected;
            ui.OnUnselected += OnUpgradeUnselected;

            // Locks the icon when the first requirement exists and is not owned, or when the
            // second exists and is not owned; ownership is looked up at index + 1.
            if (!(info.Requirement == -1 || Game.Players[PlayerNo].SaveData.BuildUpgrades.Own(info.Requirement + 1)) || info.Requirement2 != -1 && !Game.Players[PlayerNo].SaveData.BuildUpgrades.Own(info.Requirement2 + 1)) ui.SetCanBuy(false);

            // Mouse events are removed unless the player uses a keyboard control type.
            if (!(Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard)) ui.RemoveMouseEvents();
        }

        /// <summary>
        /// Moves the outgoing popup to the top of its parent before hiding it and shows the other
        /// one with the newly selected icon's details; a selection that is not an upgrade icon
        /// hides both.
        /// </summary>
        void OnUpgradeSelected(object sender, EventArgs e) {
            if (Selection is BuildUpgradeIcon) {
                if (BuildUpgradePopupCurrent) {
                    BuildUpgradePopup.Parent.MoveChildToTop(BuildUpgradePopup);
                    BuildUpgradePopup.Hide();
                    BuildUpgradePopup2.Show((Selection as BuildUpgradeIcon).UpgradeID, (Selection as BuildUpgradeIcon).Info);
                } else {
                    BuildUpgradePopup2.Parent.MoveChildToTop(BuildUpgradePopup2);
                    BuildUpgradePopup2.Hide();
                    BuildUpgradePopup.Show((Selection as BuildUpgradeIcon).UpgradeID, (Selection as BuildUpgradeIcon).Info);
                }

                BuildUpgradePopupCurrent = !BuildUpgradePopupCurrent;
            } else {
                BuildUpgradePopup.Hide();
                BuildUpgradePopup2.Hide();
            }
        }
        void OnUpgradeUnselected(object sender, EventArgs e) {
            BuildUpgradePopup.Hide();
            BuildUpgradePopup2.Hide();
        }
    }

    /// <summary>
    /// Holds one upgrade's display strings, its price and up to two prerequisite indexes into
    /// BuildUpgradeMenu.BuildUpgradeList, where -1 means none.
    /// </summary>
    class BuildUpgradeInfo {
        public string Name = "";
        public string Description = "";
        public int Price = 0;
        public int Requirement = -1;
        public int Requirement2 = -1;
        public float XOffset = 0;

        public BuildUpgradeInfo(string name, string description, int price = 0, int requirement = -1, int requirement2 = -1) {
            Name = name;
            Description = description;
            Price = price;
            Requirement = requirement;
            Requirement2 = requirement2;
        }
    }
}
