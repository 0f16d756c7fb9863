/*
 * Builds and runs the perk shop overlay, where one player spends money on perks laid out as four
 * trees of buttons, with two tabs that open the stat-buff and hat-buff sub-menus. The constructor
 * freezes local characters and may pause the game, then SetupGraphics builds the static PerkList,
 * the buttons, the arrows and the navigation links from the player's save data. Update slides
 * every piece from below the screen to its target and fades the backdrop in. Close sets those
 * targets back off-screen, and Update removes the shop once the backdrop is clear and the back
 * panel has arrived. PerkButtons and PerkButtonsC are parallel lists that share an index with
 * PerkList, so all three must keep the same order.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI.Components;
using TALBETRA.Display;

namespace TALBETRA.UI
{
    /// <summary>
    /// Holds the position targets that Update eases toward each frame. Opening and closing only
    /// change these targets.
    /// </summary>
    class PerkShop : UserInterface
    {
        AnimatedSprite Back;
        RectangleShape Grey;
        Button Button_Close;
        DisplayObject MainLayer;
        /// <summary>
        /// Alpha the full-screen backdrop fades to while open. Close sets it to 0, and removal
        /// waits for that value.
        /// </summary>
        byte GreyAlphaTarget = 140;
        /// <summary>
        /// Resting Y of the back panel; it starts at Game.Size.Y + 20, so it slides up from below
        /// the screen.
        /// </summary>
        float BackYTarget = 3;
        float PlayerHUDYTarget;
        /// <summary>
        /// Indexed like PerkList because AddPerk appends in list order. Requirement indices look up
        /// earlier entries here.
        /// </summary>
        List<PerkButton> PerkButtons;
        /// <summary>
        /// The navigable Button for each PerkButton at the same index; OnPerkSelected maps a sender
        /// back to its perk through this list.
        /// </summary>
        List<Button> PerkButtonsC;
        /// <summary>
        /// Requirement arrows, parented to Back so they ride with it; all of them share the
        /// ArrowAlpha fade.
        /// </summary>
        List<AnimatedSprite> Arrows;
        byte ArrowAlphaTarget = 255;
        byte ArrowAlpha = 0;
        public PerkInfoHover PerkInfo;
        public PlayerHUD PlayerHUD;
        AnimatedSprite PlayerHUDBack;
        /// <summary>
        /// Set by Close; switches perk speeds to CloseSpeed and lets Update remove the shop once
        /// everything is off-screen.
        /// </summary>
        bool Closing = false;
        ControlTutorial ControlPrompt;
        public Button StatBuffShopButton;
        AnimatedSprite StatBuffShopButtonBack;
        public float StatBuffShopButtonTargetY;
        public Button HatBuffMenuButton;
        AnimatedSprite HatBuffMenuButtonBack;
        public float HatBuffMenuButtonTargetY;
        /// <summary>
        /// True when at least one tier overlay is shown. It hides the stat-buff tab and reroutes
        /// navigation around it.
        /// </summary>
        public bool TierLocked = false;
        DisplayObject LockedDimming1, LockedDimming2;
        TextOutlined LockedDimming1Text, LockedDimming2Text;
        VertexArray LockedDimmingFade, LockedDimmingBottom;
        /// <summary>
        /// Overlay Y targets: 460 and 700 put the solid dimming just above the item-2 row (TargetY
        /// 514) and the item-3 row (TargetY 754).
        /// </summary>
        float LockedDimming1YTarget = 0, LockedDimming2YTarget = 0;
        public StatBuffShop StatBuffShop;
        public HatBuffMenu HatBuffMenu;
        /// <summary>
        /// SubMenuLayer and OverMenuLayer are added after the perks and the close button, so the
        /// sub-menus and the HUD stack above them.
        /// </summary>
        DisplayObject SubMenuLayer;
        DisplayObject OverMenuLayer;

        /// <summary>
        /// Function ids passed to AddButton and handled in OnFunction.
        /// </summary>
        const int CLOSE = 0;
        const int PERK = 1;
        public const int STATBUFF = 2;
        const int STATBUFFMENU = 3;
        const int HATBUFFMENU = 4;

        /// <summary>
        /// Static and shared by every shop instance and by GetListOfNextPerks; each constructor
        /// rebuilds it.
        /// </summary>
        public static List<PerkInfo> PerkList;

        /// <summary>
        /// Index into Game.Players; -1 means no player, and the guards below bail out on it.
        /// </summary>
        public int PlayerNo = -1;

        public PerkShop(Game Game, int playerNo = 0)
            : base(Game)
        {
            // Lets Esc reach Close(true), which first closes an open sub-menu before the shop
            // itself.
            CloseOnEsc = true;

            SetupPerkList();

            PlayerNo = playerNo;

            // The joystick id comes from the player slot, and MainPlayerNo is then derived back
            // from that joystick.
            MainPlayerJoystickID = GetJoystickID(PlayerNo);
            MainPlayerNo = GetPlayerNo(MainPlayerJoystickID);

            SetupGraphics(false);


            // Preselects the default button only for joystick-style navigation, so a mouse user
            // doesn't start with a highlighted perk.
            if ((!Game.NavigatedUIWithMouseLast || Game.TouchedJoystickLast) && SelectionDefault != null)
                SelectionDefault.Select(MainPlayerJoystickID);

            // Freezes only characters this client controls; in multiplayer, characters owned by
            // other clients are skipped.
            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i] == null || Game.Players[i].Character == null || (Game.Multiplayer && Game.Players[i].Character.BelongsToClient != Game.ClientNo))
                    continue;

                Game.Players[i].Character.StopMoving();
                Game.Players[i].Character.CanControl = false;
                
                // Clears the shooting flag as well, because CanControl = false alone would not
                // clear it.
                if (Game.Players[i].Character is Rupert)
                    (Game.Players[i].Character as Rupert).Shoot = false;
            }

            // Pauses only for a single-player game or a one-player session; a shared online game
            // keeps running.
            if (!Game.Multiplayer || Game.Players.Count == 1)
                Game.Pause();
        }
        
        /// <summary>
        /// Builds the fixed catalogue of 30 perks in four trees. Each entry gives tree, branch and
        /// item (the row), an unlock text, a price, a back colour and a requirement index. Trailing
        /// numbers feed AddPerk's horizontal offset and second requirement. Requirements must point
        /// to earlier entries, because AddPerk resolves them against PerkButtons while it is still
        /// being filled. Price-0 entries can only show as owned: AddPerk enables them only when
        /// owned, and GetListOfNextPerks skips them.
        /// </summary>
        public static void SetupPerkList()
        {
            // requirements are the IDs of the perks they need an own-state to
            List<PerkInfo> perks = new List<PerkInfo>
            {
                new PerkInfo(Language.UI_PERK_1_NAME, Language.UI_PERK_1_DESC, 1, 0, 0, Language.UI_PERK_REQ1, 0, "Orange", -1, 168),
                new PerkInfo(Language.UI_PERK_2_NAME, Language.UI_PERK_2_DESC, 1, 1, 1, "", 300, "Orange", 0),
                new PerkInfo(Language.UI_PERK_3_NAME, Language.UI_PERK_3_DESC, 1, 1, 2, "", 600, "Orange", 1),
                new PerkInfo(Language.UI_PERK_4_NAME, Language.UI_PERK_4_DESC, 1, 1, 3, "", 1000, "Orange", 2),
                new PerkInfo(Language.UI_PERK_5_NAME, Language.UI_PERK_5_DESC, 1, 2, 1, "", 300, "Red", 0),
                new PerkInfo(Language.UI_PERK_6_NAME, Language.UI_PERK_6_DESC, 1, 2, 2, "", 600, "Red", 4),
                new PerkInfo(Language.UI_PERK_7_NAME, Language.UI_PERK_7_DESC, 1, 2, 3, "", 1000, "Red", 5),
                new PerkInfo(Language.UI_PERK_8_NAME, Language.UI_PERK_8_DESC, 1, 3, 1, "", 300, "Orange", 0),
                new PerkInfo(Language.UI_PERK_9_NAME, Language.UI_PERK_9_DESC, 1, 3, 2, "", 600, "Orange", 7),
                new PerkInfo(Language.UI_PERK_10_NAME, Language.UI_PERK_10_DESC, 1, 3, 3, "", 1000, "Orange", 8),

                new PerkInfo(Language.UI_PERK_11_NAME, "", 2, 0, 0, "", 100, "Blue", -1, 768),
                new PerkInfo(Language.UI_PERK_12_NAME, Language.UI_PERK_12_DESC, 2, 1, 1, "", 200, "Blue", 10, 600),
                new PerkInfo(Language.UI_PERK_13_NAME, "", 2, 1, 2, "", 500, "Blue", 11, 600),
                new PerkInfo(Language.UI_PERK_14_NAME, Language.UI_PERK_14_DESC, 2, 1, 3, "", 800, "Blue", 12, 600),
                new PerkInfo(Language.UI_PERK_15_NAME, Language.UI_PERK_15_DESC, 2, 2, 1, "", 300, "Yellow", 10, 600),
                new PerkInfo(Language.UI_PERK_16_NAME, Language.UI_PERK_16_DESC, 2, 2, 2, "", 500, "Yellow", 14, 600),
                new PerkInfo(Language.UI_PERK_17_NAME, Language.UI_PERK_17_DESC, 2, 2, 3, "", 800, "Yellow", 15, 600),
                new PerkInfo(Language.UI_PERK_18_NAME, Language.UI_PERK_18_DESC, 2, 3, 1, "", 300, "Blue", 10, 600),
                new PerkInfo(Language.UI_PERK_19_NAME, Language.UI_PERK_19_DESC, 2, 3, 2, "", 500, "Blue", 17, 600),
                new PerkInfo(Language.UI_PERK_20_NAME, Language.UI_PERK_20_DESC, 2, 3, 3, "", 800, "Blue", 18, 600),

                new PerkInfo(Language.UI_PERK_21_NAME, Language.UI_PERK_21_DESC, 3, 0, 0, "", 200, "Purple", -1, 1272),
                new PerkInfo(Language.UI_PERK_22_NAME, Language.UI_PERK_22_DESC, 3, 1, 1, "", 300, "Purple", 20, 1176),
                new PerkInfo(Language.UI_PERK_23_NAME, Language.UI_PERK_23_DESC, 3, 1, 2, "", 400, "Purple", 21, 1176),
                new PerkInfo(Language.UI_PERK_24_NAME, Language.UI_PERK_24_DESC, 3, 2, 1, "", 300, "Purple", 20, 1176),
                new PerkInfo(Language.UI_PERK_25_NAME, Language.UI_PERK_25_DESC, 3, 2, 2, "", 400, "Purple", 23, 1176),
                new PerkInfo(Language.UI_PERK_26_NAME, Language.UI_PERK_26_DESC, 3, 0, 3, "", 800, "Purple", 22, 1272, 24),

                new PerkInfo(Language.UI_PERK_27_NAME, Language.UI_PERK_27_DESC, 4, 0, 0, Language.UI_PERK_REQ2, 0, "Green", -1, 1620),
                new PerkInfo(Language.UI_PERK_28_NAME, Language.UI_PERK_27_DESC, 4, 0, 1, Language.UI_PERK_REQ3.Replace("^", Language.FULL_WIDTH_NUMBERS == 1 ? "２" : "2"), 0, "Green", 26, 1620),
                new PerkInfo(Language.UI_PERK_29_NAME, Language.UI_PERK_27_DESC, 4, 0, 2, Language.UI_PERK_REQ4 != "" ? Language.UI_PERK_REQ4 : Language.UI_PERK_REQ3.Replace("^", Language.FULL_WIDTH_NUMBERS == 1 ? "３" : "3"), 0, "Green", 27, 1620),
                new PerkInfo(Language.UI_PERK_30_NAME, Language.UI_PERK_27_DESC, 4, 0, 3, Language.UI_PERK_REQ5 != "" ? Language.UI_PERK_REQ5 : Language.UI_PERK_REQ3.Replace("^", Language.FULL_WIDTH_NUMBERS == 1 ? "４" : "4"), 0, "Green", 28, 1620),
            };

            // Replaces the static list outright, so any PerkInfo references taken from an earlier
            // build stay on the old objects.
            PerkList = perks;
        }
        
        /// <summary>
        /// Creates every visual and navigation link for the current player, and can be called again
        /// with recreated = true after a clear. The order matters: perks need MainLayer's scale and
        /// Back for their arrows, and the navigation links need all 30 buttons plus both tabs.
        /// </summary>
        public override void SetupGraphics(bool recreated)
        {
            // player doesn't exist anymore
            if (!(PlayerNo > -1 && Game.Players != null && PlayerNo < Game.Players.Count) || Game.Players[PlayerNo] == null)
                return;
            
            // A rebuild first drops the old children so the perks and arrows aren't duplicated.
            if (recreated)
                Clear(false);

            // Shows the cursor only for keyboard-driven players, and only once the game has
            // started.
            if (Game.Started && (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard))
                Game.CursorVisible = true;

            // Full-screen black rectangle that starts transparent; Update fades it toward
            // GreyAlphaTarget.
            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey);

            MainLayer = new DisplayObject();
            AddChild(MainLayer);

            Back = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/back.xml");
            Back.Position = new Vector2f(0, Game.Size.Y + 20);
            MainLayer.AddChild(Back);

            // The layout is authored for 1902 px wide. It is centred, and on narrower screens it
            // is scaled down and re-centred.
            MainLayer.Position = new Vector2f((Game.Size.X - 1902f) / 2f, 0);
            if (MainLayer.X < 0)
            {
                // Example: width 1600 gives |1600 - 1980| / 2 = 190, so the scale is 1 - 190/1600
                // = 0.88125. That makes x = (1600 - 1676.1) / 2 + 8 ≈ -30, and for height 900, y ≈
                // (900 - 951.75) / 2 ≈ -26.
                MainLayer.SetScale(1 - Math.Abs((Game.Size.X - 1980f) / 2) / Game.Size.X);
                MainLayer.Position = new Vector2f((Game.Size.X - 1902f * MainLayer.ScaleX)/2f + 8, (Game.Size.Y - 1080 * MainLayer.ScaleX) / 2f);
            }

            // Created before the perks because AddPerk sets each button's down link to
            // Button_Close.
            Button_Close = AddButton("gui/button/close.xml", CLOSE);
            // Sits 72 px in from the right of UIBounds and 65 px from the bottom, and is raised
            // another 60 when MainLayer is pushed down past 80 px.
            Button_Close.Position = new Vector2f(
                Game.UIBounds.Left + Game.UIBounds.Width - 72, 
                Game.Size.Y - 65 - (MainLayer.Y > 80 ? 60 : 0));
            
            PerkButtons = new List<PerkButton>();
            PerkButtonsC = new List<Button>();
            Arrows = new List<AnimatedSprite>();

            // Each save flag is passed in PerkList order, so the owned state at index i belongs to
            // PerkList[i].
            Perks perks = Game.Players[PlayerNo].SaveData.Perks;

            AddPerk(PerkList[0], perks.p1);
            AddPerk(PerkList[1], perks.p1_1_1);
            AddPerk(PerkList[2], perks.p1_1_2);
            AddPerk(PerkList[3], perks.p1_1_3);
            AddPerk(PerkList[4], perks.p1_2_1);
            AddPerk(PerkList[5], perks.p1_2_2);
            AddPerk(PerkList[6], perks.p1_2_3);
            AddPerk(PerkList[7], perks.p1_3_1);
            AddPerk(PerkList[8], perks.p1_3_2);
            AddPerk(PerkList[9], perks.p1_3_3);

            AddPerk(PerkList[10], perks.p2);
            AddPerk(PerkList[11], perks.p2_1_1);
            AddPerk(PerkList[12], perks.p2_1_2);
            AddPerk(PerkList[13], perks.p2_1_3);
            AddPerk(PerkList[14], perks.p2_2_1);
            AddPerk(PerkList[15], perks.p2_2_2);
            AddPerk(PerkList[16], perks.p2_2_3);
            AddPerk(PerkList[17], perks.p2_3_1);
            AddPerk(PerkList[18], perks.p2_3_2);
            AddPerk(PerkList[19], perks.p2_3_3);

            AddPerk(PerkList[20], perks.p3);
            AddPerk(PerkList[21], perks.p3_1_1);
            AddPerk(PerkList[22], perks.p3_1_2);
            AddPerk(PerkList[23], perks.p3_2_1);
            AddPerk(PerkList[24], perks.p3_2_2);
            AddPerk(PerkList[25], perks.p3_3);

            AddPerk(PerkList[26], perks.p4_1);
            AddPerk(PerkList[27], perks.p4_2);
            AddPerk(PerkList[28], perks.p4_3);
            AddPerk(PerkList[29], perks.p4_4);

            // For players after the first, copies zone progress from player 0 when this player
            // meets the kill-difficulty conditions. The bridge flag also requires the vines flag,
            // and it sets WoodWorkerLocation along with it.
            if (PlayerNo > 0 && Game.Players[0]?.Progress != null)
            {
                if(!Game.Players[PlayerNo].Progress.CutVines && Game.Players[0].Progress.CutVines && Game.Players[PlayerNo].Progress.KilledMacheteSlingerAtDiff > -5) Game.Players[PlayerNo].Progress.CutVines = true;
                if (!Game.Players[PlayerNo].Progress.RepairedBridge && Game.Players[PlayerNo].Progress.CutVines && Game.Players[0].Progress.RepairedBridge && Game.Players[PlayerNo].Progress.KilledFishermanAtDiff > -5 && Game.Players[PlayerNo].Progress.KilledFatBossAtDiff > -5)
                {
                    Game.Players[PlayerNo].Progress.RepairedBridge = true;
                    Game.Players[PlayerNo].Progress.WoodWorkerLocation = 2;
                }
            }

            // Shared gradient: transparent at the top edge, alpha 191 by y = 60, then solid down
            // to the screen bottom. Both overlays reuse these two vertex arrays.
            Color invisch = new Color(0, 0, 0, 0);
            Color edgeCol = new Color(0, 0, 0, 191);

            TierLocked = false;
            LockedDimmingFade = new VertexArray(PrimitiveType.Quads, 4);
            LockedDimmingFade[0] = new Vertex(new Vector2f(0, 0), invisch);
            LockedDimmingFade[1] = new Vertex(new Vector2f(Game.Size.X, 0), invisch);
            LockedDimmingFade[2] = new Vertex(new Vector2f(Game.Size.X, 60), edgeCol);
            LockedDimmingFade[3] = new Vertex(new Vector2f(0, 60), edgeCol);

            LockedDimmingBottom = new VertexArray(PrimitiveType.Quads, 4);
            LockedDimmingBottom[0] = new Vertex(new Vector2f(0, 60), edgeCol);
            LockedDimmingBottom[1] = new Vertex(new Vector2f(Game.Size.X, 60), edgeCol);
            LockedDimmingBottom[2] = new Vertex(new Vector2f(Game.Size.X, Game.Size.Y), edgeCol);
            LockedDimmingBottom[3] = new Vertex(new Vector2f(0, Game.Size.Y), edgeCol);



            // Without CutVines, rows with item >= 2 get a dimming overlay labelled with zone 2,
            // which slides up from Game.Size.Y to 460.
            if (!Game.Players[PlayerNo].Progress.CutVines)
            {
                LockedDimming1YTarget = 460;

                LockedDimming1 = new DisplayObject();
                LockedDimming1.AddChild(LockedDimmingFade);
                LockedDimming1.AddChild(LockedDimmingBottom);
                LockedDimming1.Y = Game.Size.Y;

                // The zone number is substituted for "^" in the localized text. Centring uses
                // Game.Size.X even though the overlay lives inside the scaled MainLayer.
                LockedDimming1Text = new TextOutlined((Language.UI_REACHZONE).Replace("^", "2"), Fonts.Default, 45, 2, new Vector2f(0, 2));
                FloatRect bounds = LockedDimming1Text.GetLocalBounds();
                LockedDimming1Text.Color = new Color(255, 255, 255, 180);
                LockedDimming1Text.OutlineColour = new Color(0, 0, 0, 180);
                LockedDimming1Text.Position = new Vector2f((Game.Size.X - bounds.Width) / 2f, 110);
                LockedDimming1.AddChild(LockedDimming1Text);

                MainLayer.AddChild(LockedDimming1);

                TierLocked = true;
            }
            // Without RepairedBridge, the item-3 row gets its own overlay, which starts 240 px
            // lower and rises to 700.
            if (!Game.Players[PlayerNo].Progress.RepairedBridge)
            {
                LockedDimming2YTarget = 700;

                LockedDimming2 = new DisplayObject();
                LockedDimming2.AddChild(LockedDimmingFade);
                LockedDimming2.AddChild(LockedDimmingBottom);
                LockedDimming2.Y = Game.Size.Y + 240;

                LockedDimming2Text = new TextOutlined((Language.UI_REACHZONE).Replace("^", "3"), Fonts.Default, 45, 2, new Vector2f(0, 2));
                FloatRect bounds = LockedDimming2Text.GetLocalBounds();
                LockedDimming2Text.Color = new Color(255, 255, 255, 180);
                LockedDimming2Text.OutlineColour = new Color(0, 0, 0, 180);
                LockedDimming2Text.Position = new Vector2f((Game.Size.X - bounds.Width) / 2f, 110);
                LockedDimming2.AddChild(LockedDimming2Text);

                MainLayer.AddChild(LockedDimming2);

                TierLocked = true;
            }

            // Keeps the close button drawn above MainLayer, which was added earlier.
            MoveChildToTop(Button_Close);

            SubMenuLayer = new DisplayObject();
            AddChild(SubMenuLayer);

            OverMenuLayer = new DisplayObject();
            AddChild(OverMenuLayer);

            StatBuffShopButtonBack = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/statBuffingTitleBack.xml");
            // Tab labelled with the upper-cased stat-buff text; its back sprite starts just below
            // the screen.
            StatBuffShopButton = AddTextButton(Language.UI_STATBUFF.ToUpper(), 46, STATBUFFMENU, StatBuffShopButtonBack, Language.FONT != 0 ? Fonts.Default : Fonts.Grobold, 5, new Vector2f(0, 3));
            (StatBuffShopButton as TextButton).TextDefaultColor = new Color(225, 221, 218);
            (StatBuffShopButton as TextButton).TextHoverColor = new Color(248, 203, 24);
            (StatBuffShopButton as TextButton).Text.OutlineColour = new Color(39, 31, 21);
            (StatBuffShopButton as TextButton).ScaleOnHover = 1f;
            StatBuffShopButton.Position = new Vector2f(0, 45);

            FloatRect bounds_impact = (StatBuffShopButton as TextButton).Text.GetLocalBounds();
            // Shrinks the label one point at a time until it fits 370 px. Reset is called after
            // each step, so the button picks up the new size.
            while (bounds_impact.Width > 370)
            {
                (StatBuffShopButton as TextButton).Text.CharacterSize -= 1;
                bounds_impact = (StatBuffShopButton as TextButton).Text.GetLocalBounds();
                (StatBuffShopButton as TextButton).Reset();
            }
            // Placed one sprite width right of centre, with the gap scaled by MainLayer.
            StatBuffShopButtonBack.Position = new Vector2f(Game.Size.X / 2f + StatBuffShopButtonBack.Width + 40f * MainLayer.ScaleX, Game.Size.Y + 2);
            // While any tier is locked, the target equals the start position, so the tab never
            // rises into view.
            StatBuffShopButtonTargetY = TierLocked ? Game.Size.Y + 2 : Game.Size.Y - 84;
            OverMenuLayer.AddChild(StatBuffShopButtonBack);

            // In local multiplayer only the first player's shop takes mouse input on the tabs.
            if (MainPlayerNo != 0 && Game.LocalMultiplayer)
            {
                StatBuffShopButton.MouseEnabled = false;
            }


            HatBuffMenuButtonBack = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/statBuffingTitleBack.xml");
            HatBuffMenuButton = AddTextButton(Language.UI_HATBUFF.ToUpper(), 46, HATBUFFMENU, HatBuffMenuButtonBack, Language.FONT != 0 ? Fonts.Default : Fonts.Grobold, 5, new Vector2f(0, 3));
            (HatBuffMenuButton as TextButton).TextDefaultColor = new Color(225, 221, 218);
            (HatBuffMenuButton as TextButton).TextHoverColor = new Color(248, 203, 24);
            (HatBuffMenuButton as TextButton).Text.OutlineColour = new Color(39, 31, 21);
            (HatBuffMenuButton as TextButton).ScaleOnHover = 1f;
            HatBuffMenuButton.Position = new Vector2f(0, 45);

            FloatRect bounds_hat = (HatBuffMenuButton as TextButton).Text.GetLocalBounds();
            while (bounds_hat.Width > 370)
            {
                (HatBuffMenuButton as TextButton).Text.CharacterSize -= 1;
                bounds_hat = (HatBuffMenuButton as TextButton).Text.GetLocalBounds();
                (HatBuffMenuButton as TextButton).Reset();
            }
            // Mirror of the stat tab, placed left of centre. It has no tier condition, so it
            // always rises.
            HatBuffMenuButtonBack.Position = new Vector2f(Game.Size.X / 2f - HatBuffMenuButtonBack.Width - 40f * MainLayer.ScaleX, Game.Size.Y + 2);
            HatBuffMenuButtonTargetY = Game.Size.Y - 84;
            OverMenuLayer.AddChild(HatBuffMenuButtonBack);

            if (MainPlayerNo != 0 && Game.LocalMultiplayer)
            {
                HatBuffMenuButton.MouseEnabled = false;
            }

            // Tree 4 is one column, so its first item links straight down to its second.
            PerkButtons[26].Button.ComponentDown = PerkButtons[27].Button;

            // Groups buttons by item row and links neighbours left and right in list order. A new
            // row is added only when Item equals rows.Count, which works because entries 0 to 3
            // have items 0, 1, 2 and 3 in that order.
            List<List<Button>> rows = new List<List<Button>>();
            for (int i = 0; i < PerkButtons.Count; i++)
            {
                if (PerkButtons[i].Item >= rows.Count)
                    rows.Add(new List<Button>());
                rows[PerkButtons[i].Item].Add(PerkButtons[i].Button);
            }
            for (int i = 0; i < rows.Count; i++)
            {
                for (int n = 0; n < rows[i].Count; n++)
                {
                    if (n < rows[i].Count - 1)
                        rows[i][n].ComponentRight = rows[i][n + 1];
                    if (n > 0)
                        rows[i][n].ComponentLeft = rows[i][n - 1];
                }
            }

            // Hand-wired links between the bottom perks, the close button and the two tabs. They
            // are rerouted when a tier is locked, so navigation skips the hidden stat tab.
            Button_Close.ComponentUp = PerkButtons[29].Button;
            Button_Close.ComponentLeft = !TierLocked ? StatBuffShopButton : PerkButtons[29].Button;
            StatBuffShopButton.ComponentRight = Button_Close;
            StatBuffShopButton.ComponentUp = PerkButtons[25].Button;
            StatBuffShopButton.ComponentLeft = HatBuffMenuButton;

            PerkButtons[16].Button.ComponentDown = !TierLocked ? StatBuffShopButton : HatBuffMenuButton;
            PerkButtons[19].Button.ComponentDown = StatBuffShopButton;
            PerkButtons[25].Button.ComponentDown = StatBuffShopButton;

            HatBuffMenuButton.ComponentRight = !TierLocked ? StatBuffShopButton : Button_Close;
            HatBuffMenuButton.ComponentUp = PerkButtons[6].Button;

            PerkButtons[3].Button.ComponentDown = HatBuffMenuButton;
            PerkButtons[6].Button.ComponentDown = HatBuffMenuButton;
            PerkButtons[9].Button.ComponentDown = HatBuffMenuButton;
            PerkButtons[13].Button.ComponentDown = HatBuffMenuButton;

            // With a tier locked, the stat tab can't be activated, and moving down from it goes to
            // the hat tab.
            if (TierLocked)
            {
                StatBuffShopButton.Enabled = false;
                StatBuffShopButton.ComponentDown = HatBuffMenuButton;
            }

            // Owning fewer than all 30 perks starts focus on the first perk; owning all of them
            // starts on the stat-buff tab.
            SelectionDefault = (perks.PerkCount() < 30) ? PerkButtons[0].Button : (Button)StatBuffShopButton;

            PlayerHUDBack = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/playerInfoBack.xml");
            // The HUD panel starts 125 px below the screen. The HUD is offset (50, 10) inside it
            // and rises to Game.Size.Y - 115.
            PlayerHUDBack.Position = new Vector2f(Game.Size.X / 2f - 178, Game.Size.Y + 125);
            OverMenuLayer.AddChild(PlayerHUDBack);

            PlayerHUD = new PlayerHUD(Game, "", 10, false, PlayerNo);
            PlayerHUD.Position = PlayerHUDBack.Position + new Vector2f(50, 10);
            PlayerHUDYTarget = Game.Size.Y - 115;
            PlayerHUD.KillStreakTracker.Visible = false;
            // Fills the HUD name, money and profile. This must run after PlayerHUD exists, since
            // SetPlayerNo returns early when it is null.
            SetPlayerNo(PlayerNo);
            OverMenuLayer.AddChild(PlayerHUD);

            PerkInfo = new PerkInfoHover(this, PlayerNo, false);
            PerkInfo.Visible = false;
            OverMenuLayer.AddChild(PerkInfo);

            // Shows the player's cancel binding at the close button, falling back to the first
            // player's controls when PlayerNo is out of range.
            ControlPrompt = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[PlayerNo != -1 && PlayerNo < Game.Config.PlayerControls.Count ? PlayerNo : 0].Control_Cancel, Button_Close.Position, this, true, true, true, PlayerNo, true);
            ControlPrompt.VisibleChange += OnControlPromptVisibleChange;
            // An open stat-buff sub-menu hides the prompt. Otherwise the close button appears only
            // when the prompt is visible, no joystick was used last, and in local multiplayer only
            // for the first player.
            if (StatBuffShop != null && StatBuffShop.Parent != null)
                ControlPrompt.Visible = false;
            else
            {
                Button_Close.Enabled = !Game.TouchedJoystickLast && ControlPrompt.Visible && (Game.LocalMultiplayer ? PlayerNo == 0 : true);
                Button_Close.Visible = Button_Close.Enabled;
            }
        }

        /// <summary>
        /// Adjusts input hooks once attached, because the control type decides whether this shop
        /// listens to the mouse and keyboard at all.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();

            if (!(PlayerNo != -1 && PlayerNo < Game.Players.Count) || Game.Players[PlayerNo] == null)
                return;

            // Players without keyboard control lose the mouse and key handlers, and the close
            // button is torn down.
            if (Game.Players[PlayerNo].ControlType != ControlType.Keyboard && Game.Players[PlayerNo].ControlType != ControlType.Joypad1_Keyboard)
            {
                Game.MouseMoved -= new EventHandler<MouseMoveEventArgs>(OnMouseMoved);
                Game.Window.KeyPressed -= new EventHandler<KeyEventArgs>(OnKeyPressed);
                Game.Window.KeyReleased -= new EventHandler<KeyEventArgs>(OnKeyReleased);
                Button_Close.Deinit();
            }
            else if (PlayerNo == 0 && (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || (Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard && !Game.TouchedJoystickLast)))
            {
                Button_Close.Enabled = true;
                Button_Close.Visible = Button_Close.Enabled;
            }
            // In single-player the shop's player becomes the main player for input routing.
            if (!Game.Multiplayer)
                if (PlayerNo != -1)
                    MainPlayerNo = PlayerNo;
        }

        /// <summary>
        /// Empties the lists so later Update or UpdatePerkButtons passes see no perks.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();

            PerkButtons.Clear();
            PerkButtonsC.Clear();
            Arrows.Clear();
        }

        /// <summary>
        /// Swaps the close button and the control prompt, so exactly one of them shows for the main
        /// player or outside local multiplayer.
        /// </summary>
        void OnControlPromptVisibleChange(object obj, EventArgs e)
        {
            if (MainPlayerNo == 0 || !Game.LocalMultiplayer)
            {
                Button_Close.Enabled = !ControlPrompt.Visible;
                Button_Close.Visible = Button_Close.Enabled;
            }
        }

        /// <summary>
        /// Returns the perks a save could buy next: priced, not owned, requirements met, and in a
        /// reached zone. Example: a save without CutVines gets nothing from item rows 2 and 3.
        /// Builds PerkList first if no shop has done so yet.
        /// </summary>
        public static List<PerkInfo> GetListOfNextPerks(SaveData save)
        {
            List<PerkInfo> nextPerks = new List<PerkInfo>();

            if (PerkList == null)
                SetupPerkList();

            for (int i = 0; i < PerkList.Count; i++)
            {
                // OwnPerk and OwnPerkRequirements take the list index, so this relies on the save
                // numbering following PerkList order.
                if (PerkList[i].Price == 0 || save.Perks.OwnPerk(i) || !save.Perks.OwnPerkRequirements(i) ||
                    (PerkList[i].Item >= 2 && !save.Progress.CutVines) ||
                    (PerkList[i].Item >= 3 && !save.Progress.RepairedBridge)
                    )
                    continue;

                nextPerks.Add(PerkList[i]);
            }

            return nextPerks;
        }

        /// <summary>
        /// Stores the slot first, then refreshes the HUD only when both the HUD and that player
        /// exist.
        /// </summary>
        public void SetPlayerNo(int playerNo)
        {
            PlayerNo = playerNo;

            if (PlayerHUD == null || PlayerNo == -1 || PlayerNo >= Game.Players.Count || Game.Players[PlayerNo] == null)
                return;

            PlayerHUD.PlayerName.DisplayedString = Game.Players[PlayerNo].Name;
            PlayerHUD.PlayerName.Font = Fonts.GetFont(Game.Players[PlayerNo].NameFont);
            FloatRect bounds = PlayerHUD.PlayerName.GetGlobalBounds();
            // Shrinks the name two points at a time until it is under 160 px wide.
            while (bounds.Width >= 160)
            {
                PlayerHUD.PlayerName.CharacterSize -= 2;
                bounds = PlayerHUD.PlayerName.GetGlobalBounds();
            }
            PlayerHUD.SetMoney(Game.Players[PlayerNo].Money);

            // The profile refresh is skipped when the icon has no "head" node.
            if (PlayerHUD.Icon == null || !PlayerHUD.Icon.NodeExists("head"))
                return;

            PlayerHUD.UpdateProfile(PlayerNo);
        }

        /// <summary>
        /// Unpacks a catalogue entry into the full overload.
        /// </summary>
        void AddPerk(PerkInfo perkInfo, bool own = false)
        {
            AddPerk(perkInfo.Name, perkInfo.Description, perkInfo.Tree, perkInfo.Branch, perkInfo.Item, perkInfo.Unlock, perkInfo.Price,
                perkInfo.BackColor, perkInfo.Requirement, perkInfo.Requirement2, perkInfo.XOffset, own);
        }
        /// <summary>
        /// Builds one perk: its sprite id, position, button, lock state, sound and navigation
        /// links, and the requirement arrows. PerkButtons.Count before the add becomes the perk's
        /// index, which is why requirements must already be present.
        /// </summary>
        void AddPerk(string name, string description, int tree, int branch, int item, string unlock = "", int price = 0, string backColor = "", int requirement = -1, int requirement2 = -1, float xOffset = 0, bool own = false)
        {
            // Sprite id from tree, branch and item, leaving out zero parts. Tree 2, branch 1, item
            // 3 gives "2-1-3", tree 4, item 2 gives "4-2", and a tree root gives just "1".
            string backID = tree + "";
            if (branch != 0)
                backID += "-" + branch;
            if (item != 0)
                backID += "-" + item;

            PerkButton perk = new PerkButton(this, backID, backColor, name, description, unlock, price, requirement == -1 ? null : PerkButtons[requirement], 
                PerkButtons.Count, requirement2 == -1 ? null : PerkButtons[requirement2]);
            // Columns are 168 px apart from x = 48; branch 0 and 1 share the first column before
            // xOffset. Example: branch 2, item 2 gives x = 216, a start of 540 + Game.Size.Y and a
            // rest at 514.
            perk.Position = new Vector2f(48 + Math.Max(branch - 1, 0) * 168 + xOffset, 60 + (item * 240) + Game.Size.Y);
            perk.TargetY = 34 + (item * 240);
            perk.Own = own;
            perk.Tree = tree;
            perk.Branch = branch;
            perk.Item = item;
            // Lower rows open more slowly and close faster, so rows arrive one after another.
            perk.OpenSpeed -= 2 * item;
            perk.CloseSpeed += 2 * item;

            MainLayer.AddChild(perk);
            PerkButtons.Add(perk);

            Button button = AddButton(perk.IconOver, PERK, perk);
            button.TintOnHover = !perk.LockedTier;
            button.TintOnHoverColor = new Color(255, 255, 255, 175);
            // The hit area is scaled with MainLayer so the clickable area matches the drawn 152 px
            // icon.
            button.HitRect = new FloatRect(0, 0, 152f * MainLayer.ScaleX, 152f * MainLayer.ScaleX);
            perk.Button = button;
            PerkButtonsC.Add(button);


            // Rows in zones not yet reached are fully disabled and marked LockedTier. That mark
            // also stops hover tint and tooltips.
            if ((!Game.Players[PlayerNo].Progress.CutVines && item >= 2) || (!Game.Players[PlayerNo].Progress.RepairedBridge && item >= 3))
            {
                perk.Enabled = false;
                perk.Button.Enabled = false;
                perk.LockedTier = true;
            }
            else
                perk.Enabled = own || ((perk.RequiredPerk == null || perk.RequiredPerk.Own || (perk.RequiredPerk2 != null && perk.RequiredPerk2.Own)) && price != 0);

            // Owned or unavailable perks get the negative sound; buyable ones get an empty one.
            if (own || !perk.Enabled)
                button.SFX_Activate = "gui/SFX_MenuNegative.ogg";
            else if (!own)
                button.SFX_Activate = "";

            if (Game.Players[PlayerNo].ControlType != ControlType.Keyboard && Game.Players[PlayerNo].ControlType != ControlType.Joypad1_Keyboard)
                button.Deinit();

            button.OnSelected += OnPerkSelected;
            button.OnUnselected += OnPerkUnselected;

            // Links up to the previous perk when it is in the same tree and branch, except for
            // roots, which are branch 0 and item 0.
            if (PerkButtons.Count > 1 && (branch != 0 || item != 0) && PerkButtons[PerkButtons.Count - 2].Branch == branch && PerkButtons[PerkButtons.Count - 2].Tree == tree)
                button.ComponentUp = PerkButtons[PerkButtons.Count - 2].Button;
            button.ComponentDown = Button_Close;

            if (perk.RequiredPerk != null)
            {
                // The parent's down link is taken by the first child, and again by a branch-2
                // child in trees 1 and 2. Trace for tree 1: root gets index 1, then index 4, and
                // index 7 leaves it unchanged.
                if (perk.RequiredPerk.Button.ComponentDown == Button_Close || ((tree == 1 || tree == 2) && (branch == 2)))
                    perk.RequiredPerk.Button.ComponentDown = button;

                if(button.ComponentUp == null)
                    button.ComponentUp = perk.RequiredPerk.Button;

                if(perk.RequiredPerk2 != null && (perk.RequiredPerk2.Button.ComponentDown == Button_Close || ((tree == 1 || tree == 2) && (branch == 2))))
                    perk.RequiredPerk2.Button.ComponentDown = button;
            }

            // One requirement draws one arrow above the perk. Two requirements draw one arrow
            // above each required perk's column. Rotation is 180 straight down, 225 when the
            // source is to the right, and -225 when it is to the left.
            if (requirement != -1)
            {
                if (requirement2 == -1)
                {
                    AnimatedSprite sprite = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/arrow.xml");
                    if (PerkButtons[requirement].X == perk.X) sprite.Rotation = 180;
                    else if (PerkButtons[requirement].X >= perk.X) sprite.Rotation = 225;
                    else if (PerkButtons[requirement].X <= perk.X) sprite.Rotation = -225; 
                    // The position uses TargetY because the arrow rides on Back, which rests near
                    // y = 3, rather than following the perk's current slide.
                    sprite.Position = new Vector2f(perk.X + 64, perk.TargetY - 32);
                    sprite.SetColor(new Color(255, 255, 255, 0));
                    Back.AddChild(sprite);
                    Arrows.Add(sprite);
                }
                else
                {
                    AnimatedSprite sprite = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/arrow.xml");
                    if (PerkButtons[requirement].X == perk.X) sprite.Rotation = 180;
                    else if (PerkButtons[requirement].X >= perk.X) sprite.Rotation = 225;
                    else if (PerkButtons[requirement].X <= perk.X) sprite.Rotation = -225;
                    sprite.Position = new Vector2f(PerkButtons[requirement].X + 64, perk.TargetY - 32);
                    sprite.SetColor(new Color(255, 255, 255, 0));
                    Back.AddChild(sprite);
                    Arrows.Add(sprite);
                    
                    AnimatedSprite sprite2 = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/arrow.xml");
                    if (PerkButtons[requirement2].X == perk.X) sprite2.Rotation = 180;
                    else if (PerkButtons[requirement2].X >= perk.X) sprite2.Rotation = 225;
                    else if (PerkButtons[requirement2].X <= perk.X) sprite2.Rotation = -225;
                    sprite2.Position = new Vector2f(PerkButtons[requirement2].X + 64, perk.TargetY - 32);
                    sprite2.SetColor(new Color(255, 255, 255, 0));
                    Back.AddChild(sprite2);
                    Arrows.Add(sprite2);
                }
            }
        }

        /// <summary>
        /// Recomputes availability from current ownership and zone flags, and sets the negative
        /// sound on owned or unavailable perks.
        /// </summary>
        public void UpdatePerkButtons()
        {
            foreach (PerkButton perk in PerkButtons)
            {
                if ((!Game.Players[PlayerNo].Progress.CutVines && perk.Item >= 2) || (!Game.Players[PlayerNo].Progress.RepairedBridge && perk.Item >= 3))
                {
                    perk.Button.Enabled = false;
                }
                else
                    perk.Enabled = perk.Own || ((perk.RequiredPerk == null || perk.RequiredPerk.Own || (perk.RequiredPerk2 != null && perk.RequiredPerk2.Own)) && perk.Price != 0);

                if (perk.Own || !perk.Enabled)
                    perk.Button.SFX_Activate = "gui/SFX_MenuNegative.ogg";
            }
        }

        /// <summary>
        /// With esc, an open sub-menu is closed and the shop stays. A direct call closes the
        /// sub-menus and the shop together.
        /// </summary>
        public override void Close(bool esc = false)
        {
            if (StatBuffShop != null && StatBuffShop.Parent != null && !StatBuffShop.Closing)
            {
                StatBuffShop.Close();
                if (esc)
                    return;
            }

            if (HatBuffMenu != null && HatBuffMenu.Parent != null && !HatBuffMenu.Closing)
            {
                HatBuffMenu.Close();
                if (esc)
                    return;
            }

            base.Close(esc);

            GreyAlphaTarget = 0;
            // Every target is pushed a screen height below, plus MainLayer's offset, so scaled
            // layouts also leave the screen.
            BackYTarget = Game.Size.Y + 20 + MainLayer.Y;
            PlayerHUDYTarget = Game.Size.Y + 125;
            foreach (PerkButton perk in PerkButtons)
                perk.TargetY += Game.Size.Y + MainLayer.Y;
            Closing = true;

            LockedDimming1YTarget = Game.Size.Y;
            LockedDimming2YTarget = Game.Size.Y + 240;
            StatBuffShopButtonTargetY = Game.Size.Y + 2;
            HatBuffMenuButtonTargetY = Game.Size.Y + 2;
            PerkInfo.Hide();
            if (ControlPrompt != null)
            {
                Game.ControlTutorials.RemovePrompt(ControlPrompt);
                ControlPrompt = null;
            }

            // Clears the game's reference now, even though removal happens later in Update.
            Game.PerkShop = null;

            // Resumes and hands control back only if no pause menu is open on top.
            if (Game.PauseMenu == null)
            {
                if (Game.HUD != null)
                    Game.HUD.ComponentsEnabled = true;
                if(Game.Started)
                    Game.CursorVisible = false;
                Game.Resume();
            }

            // On a server all locally owned characters are unfrozen, matching the constructor. A
            // client unfreezes only this player's character.
            if (Game.IsServer)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i] == null || Game.Players[i].Character == null || (Game.Multiplayer && Game.Players[i].Character.BelongsToClient != Game.ClientNo))
                        continue;

                    Game.Players[i].Character.CanControl = true;
                }
            }
            else if(PlayerNo >= 0 && PlayerNo < Game.Players.Count && Game.Players[PlayerNo]?.Character != null)
                Game.Players[PlayerNo].Character.CanControl = true;
            if (Game.CurrentLevel == Game.LEVEL.OVERMAP && Game.Level != null && (Game.Level as OverMap).PartyLeader != null)
                (Game.OverworldLevel as OverMap).PartyLeader.CanMove = true;
        }

        /// <summary>
        /// Eases every element toward its target each frame. The backdrop and back panel go first;
        /// the HUD and arrows wait for the panel to settle.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);
            
            if (Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8 * dt));
            if (Back.Y != BackYTarget)
            {
                Back.Y = Utils.LinearInterpolate(Back.Y, BackYTarget, 20 * dt);
                // The close button and its prompt track the panel, keeping the same offsets used
                // in SetupGraphics.
                Button_Close.Y = Back.Y + Game.Size.Y - 65 - (MainLayer.Y > 80 ? 60 : 0);
                if (ControlPrompt != null)
                    ControlPrompt.Position = Button_Close.Position;
            }

            // Removal needs Closing, a fully clear backdrop, and the panel exactly at its target.
            if (Closing && Grey.FillColor.A == 0 && Back.Y == BackYTarget)
            {
                Parent.RemoveChild(this);
            }
            else
            {
                //Update PlayerHUD
                if (PlayerHUD.Y != PlayerHUDYTarget && (Back.Y == BackYTarget || Closing))
                {
                    PlayerHUD.Y = Utils.LinearInterpolate(PlayerHUD.Y, PlayerHUDYTarget, (Closing ? 20 : 6) * dt);
                    PlayerHUDBack.Y = PlayerHUD.Y - 12;
                }

                //Update Tabs
                if (StatBuffShopButtonBack.Y != StatBuffShopButtonTargetY)
                    StatBuffShopButtonBack.Y = Utils.LinearInterpolate(StatBuffShopButtonBack.Y, StatBuffShopButtonTargetY, 20 * dt);
                if (HatBuffMenuButtonBack.Y != HatBuffMenuButtonTargetY)
                    HatBuffMenuButtonBack.Y = Utils.LinearInterpolate(HatBuffMenuButtonBack.Y, HatBuffMenuButtonTargetY, 20 * dt);

                //Updates for perks
                foreach (PerkButton perk in PerkButtons)
                {
                    //Update Position
                    if (perk.Y != perk.TargetY)
                        perk.Y = Utils.LinearInterpolate(perk.Y, perk.TargetY, (Closing ? perk.CloseSpeed : perk.OpenSpeed) * dt);
                }
                // The arrows fade in only after Back has settled, so they don't appear mid-slide.
                if (ArrowAlpha != ArrowAlphaTarget && Back.Y == BackYTarget)
                {
                    ArrowAlpha = (byte)Utils.LinearInterpolate(ArrowAlpha, ArrowAlphaTarget, 5 * dt);
                    foreach (AnimatedSprite arrow in Arrows)
                    {
                        arrow.SetColor(new Color(255, 255, 255, ArrowAlpha));
                    }
                }

                PerkInfo?.Update(dt);
                
                // Overlays exist only for locked tiers. They rise at speed 8 and leave at 30 on
                // close.
                if (LockedDimming1 != null && LockedDimming1.Y != LockedDimming1YTarget)
                    LockedDimming1.Y = Utils.LinearInterpolate(LockedDimming1.Y, LockedDimming1YTarget, (Closing ? 30f : 8) * dt);
                if (LockedDimming2 != null && LockedDimming2.Y != LockedDimming2YTarget)
                    LockedDimming2.Y = Utils.LinearInterpolate(LockedDimming2.Y, LockedDimming2YTarget, (Closing ? 30f : 8) * dt);
            }
        }

        /// <summary>
        /// Moves the tooltip with the mouse for keyboard players, clamped on screen. Example: with
        /// a width of 1920 and a box 400 wide, a mouse at x = 1700 puts the box at 1520.
        /// </summary>
        protected override void OnMouseMoved(object sender, MouseMoveEventArgs e)
        {
            base.OnMouseMoved(sender, e);

            if (PerkInfo.AnimatePos && Game.TouchedMouseLast && (PlayerNo != -1 && Game.Players.Count > PlayerNo) && (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard))
            {
                PerkInfo.TargetPos = new Vector2f(Game.MousePos.X + PerkInfo.Back.Size.X > Game.Size.X ? Game.Size.X - PerkInfo.Back.Size.X : Game.MousePos.X,
                    Game.MousePos.Y + PerkInfo.Back.Size.Y > Game.Size.Y ? Game.Size.Y - PerkInfo.Back.Size.Y : Game.MousePos.Y);
                PerkInfo.Position = PerkInfo.TargetPos;
            }
        }

        void OnPerkSelected(object sender, EventArgs e)
        {
            if (Closing)
                return;

            // Finds the perk by the sender's position in PerkButtonsC, which matches its
            // PerkButtons index.
            int index = PerkButtonsC.IndexOf(sender as Button);
            if (index != -1 && index < PerkButtons.Count && PlayerNo != -1 && PlayerNo < Game.Players.Count)
            {
                if (PerkButtons[index].LockedTier)
                {
                    PerkInfo.Hide();
                    return;
                }
                // Mouse users get the tooltip at the pointer. Joystick users get it at the perk's
                // scaled centre, 76 px into the icon, only after the panel settles. The buyable
                // flag requires an enabled, unowned perk and enough money.
                if (Game.TouchedMouseLast && (Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard))
                    PerkInfo.Show(new Vector2f(Game.MousePos.X + PerkInfo.Back.Size.X > Game.Size.X ? Game.Size.X - PerkInfo.Back.Size.X : Game.MousePos.X, Game.MousePos.Y), PerkButtons[index].Name, PerkButtons[index].Description, !PerkButtons[index].Own && PerkButtons[index].Enabled && Game.Players[PlayerNo].Money >= PerkButtons[index].Price, true);
                else if (Back.Y == BackYTarget)
                    PerkInfo.Show(new Vector2f((PerkButtons[index].X + 76) * MainLayer.ScaleX + MainLayer.X + PerkInfo.Back.Size.X + 10 >= Game.Size.X ? Game.Size.X - PerkInfo.Back.Size.X - 10 : (PerkButtons[index].X + 76) * MainLayer.ScaleX + MainLayer.X, (PerkButtons[index].Y + 76) * MainLayer.ScaleX + MainLayer.Y), PerkButtons[index].Name, PerkButtons[index].Description, !PerkButtons[index].Own && PerkButtons[index].Enabled && Game.Players[PlayerNo].Money >= PerkButtons[index].Price, false);
            }
        }

        void OnPerkUnselected(object sender, EventArgs e)
        {
            PerkInfo.Hide();
        }

        /// <summary>
        /// Dispatches button ids. Each sub-menu closes the other before opening, so only one stays
        /// active, and clearing the selection hands focus to the new menu.
        /// </summary>
        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);
            switch (id)
            {
                case CLOSE:
                    Close();
                    break;
                case STATBUFFMENU:
                    if (HatBuffMenu != null && !HatBuffMenu.Closing)
                        HatBuffMenu.Close();

                    // The flag tells the stat-buff shop whether the player still lacks any of the
                    // 30 perks.
                    StatBuffShop = new StatBuffShop(this, (Game.Players[PlayerNo].SaveData.Perks.PerkCount() < 30));
                    SubMenuLayer.AddChild(StatBuffShop);
                    Selection?.Unselect(joystickID);
                    break;
                case HATBUFFMENU:
                    if (StatBuffShop != null && !StatBuffShop.Closing)
                        StatBuffShop.Close();

                    HatBuffMenu = new HatBuffMenu(this);
                    SubMenuLayer.AddChild(HatBuffMenu);
                    Selection?.Unselect(joystickID);
                    break;
            }

            if (id == PERK)
            {
                // The perk arrives as args[0] from AddButton. Only unowned, enabled perks call
                // Buy.
                PerkButton perk = args[0] as PerkButton;
                if (!perk.Own && perk.Enabled)
                    perk.Buy();
            }
        }
    }
}
