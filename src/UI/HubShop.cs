/*
 * Runs a shop overlay in the hub: a panel that pops in over a dimmed screen, with an NPC icon, a
 * speech bubble and a column of purchasable rows, plus a player money panel that slides up from
 * the bottom. The constructor calls SetupGraphics, which picks the rows from ShopNo, the player's
 * save data and progress, and adds each one through AddShopItem. Update then eases every animated
 * value toward a target field, so opening, scrolling and closing only change targets. Pressing a
 * row reaches OnFunction, which calls ShopItem.Buy; that can call back into TakeMoney or the Open*
 * methods. The static item tables must be filled by SetupHatNames before a hat, facewear or
 * custom-item shop is built, because SetupGraphics indexes into them.
 */
using SFML.Window;
using SFML.System;
using SFML.Graphics;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Network;
using TALBETRA.UI.Components;

namespace TALBETRA.UI {
    /// <summary>
    /// Close pops any open customiser before closing itself, and the shop removes itself from its
    /// parent only after its closing animation has finished in Update.
    /// </summary>
    internal class HubShop : UserInterface {
        /// <summary>
        /// Custom-item shops cast raw bytes from ItemTypes to this enum, so each member's position
        /// sets its numeric value; inserting a member in the middle shifts every value after it.
        /// </summary>
        public enum Item {
            None,
            //left shop
            Zombie_Repellent,
            Gatling_Defence_Finder,
            Zombie_Surfing_Finder,
            Treasure_Hunt_Finder,
            Mayhem_Finder,
            Shirt,
            Hay_Bale,       //boss remain
            Chicken_Leg,    //boss remain
            Rotten_Fish,    //boss remain
            //right shop
            Mystery_Meat,   //boss remain
            Blood_Bag,      //boss remain
            BunchOfJunk,    //boss remain
            Pub_Bed,
            //customisations section
            Hat,
            Facewear,
            //dynamite
            Dynamite,
            //custom weapons
            Weapon_Primary,
            Weapon_Sidearm,
            Weapon_Melee,
            //character customiser
            Character_Customiser,
            Materials,
            Dynamite_Expander
        }
        /// <summary>
        /// Function ids passed to AddButton and dispatched in OnFunction: CLOSE closes the shop,
        /// and ITEM buys the ShopItem passed as the button's argument.
        /// </summary>
        private const int CLOSE = 0;
        private const int ITEM = 1;

        #region object references
        private Layer Main;
        private Layer MainContainer;
        private AnimatedSprite BackTop;
        private AnimatedSprite BackMid;
        private AnimatedSprite BackBot;
        private DisplayObject Menu;
        private DisplayObject Top;
        private AnimatedSprite ProfileIcon;
        private AnimatedSprite SpeechBubble;
        private RectangleShape Grey;
        private Button Button_Close;
        private Layer TextMessage;
        /// <summary>
        /// Items is added straight to this UI rather than to MainContainer, so scrolling has to
        /// move it alongside MainContainer in Update.
        /// </summary>
        private Layer Items;
        public PlayerHUD PlayerHUD;
        private AnimatedSprite PlayerHUDBack;
        /// <summary>
        /// Screen Y that Update eases PlayerHUD toward; it is set on screen when opening and below
        /// the screen by Close.
        /// </summary>
        private float PlayerHUDYTarget;
        public string DefaultMessage;
        public int Icon;
        /// <summary>
        /// ShopItems and ShopButtons are appended together in AddShopItem, so the same index gives
        /// a row and its button; the selection handlers depend on that pairing.
        /// </summary>
        public List<ShopItem> ShopItems;
        public List<Button> ShopButtons;
        public ShirtChanger ShirtChanger;
        public HatCustomiser HatCustomiser;
        public CharacterCustomiser CharacterCustomiser;
        private ControlTutorial ControlPromptClose;
        private ControlTutorial ControlPromptAccept;
        /// <summary>
        /// Parallel lists for the custom-item shop (ShopNo 11): ItemTypes[i] holds an Item value as
        /// a byte and ItemIDs[i] the zero-based index into the matching static table.
        /// </summary>
        private List<byte> ItemTypes;
        private List<byte> ItemIDs;
        #endregion

        /// <summary>
        /// Static tables shared by every shop, indexed from zero; a row built from entry i gets
        /// icon frame i + 1.
        /// </summary>
        public static List<ItemInfo> Hats;
        public static List<ItemInfo> Facewear;
        public static List<ItemInfo> WeaponsPrimary;
        public static List<ItemInfo> WeaponsSidearm;
        public static List<ItemInfo> WeaponsMelee;

        /// <summary>
        /// Must run before any shop with ShopNo 10 or 11 is built. Each table's order is what the
        /// save data's unlock arrays and the ItemIDs bytes index into, so reordering entries
        /// changes which item an index refers to.
        /// </summary>
        public static void SetupHatNames() {
            // Entries without a Price keep whatever default ItemInfo has; the custom-item shop
            // reads Price for a hat only while that hat is still locked.
            Hats = new List<ItemInfo> {
                new ItemInfo { Name = Language.UI_HAT_1, Description = Language.UI_HATBUFF_1, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_2, Description = Language.UI_HATBUFF_2, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_3, Description = Language.UI_HATBUFF_3, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_4, Description = Language.UI_HATBUFF_4, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_5, Description = Language.UI_HATBUFF_5 },
                new ItemInfo { Name = Language.UI_HAT_6, Description = Language.UI_HATBUFF_6, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_7, Description = Language.UI_HATBUFF_7 },
                new ItemInfo { Name = Language.UI_HAT_8, Description = Language.UI_HATBUFF_8 },
                new ItemInfo { Name = Language.UI_HAT_9, Description = Language.UI_HATBUFF_9, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_10, Description = Language.UI_HATBUFF_10 },
                new ItemInfo { Name = Language.UI_HAT_11, Description = Language.UI_HATBUFF_11, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_12, Description = Language.UI_HATBUFF_12, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_13, Description = Language.UI_HATBUFF_13 },
                new ItemInfo { Name = Language.UI_HAT_14, Description = Language.UI_HATBUFF_14, Price = 150 },
                new ItemInfo { Name = Language.UI_HAT_15, Description = Language.UI_HATBUFF_15, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_16, Description = Language.UI_HATBUFF_16 },
                new ItemInfo { Name = Language.UI_HAT_17, Description = Language.UI_HATBUFF_17 },
                new ItemInfo { Name = Language.UI_HAT_18, Description = Language.UI_HATBUFF_18 },
                new ItemInfo { Name = Language.UI_HAT_19, Description = Language.UI_HATBUFF_19, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_20, Description = Language.UI_HATBUFF_20, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_21, Description = Language.UI_HATBUFF_21, Price = 200 },
                new ItemInfo { Name = Language.UI_HAT_22, Description = Language.UI_HATBUFF_22, Price = 250 },
                new ItemInfo { Name = Language.UI_HAT_23, Description = Language.UI_HATBUFF_23, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_24, Description = Language.UI_HATBUFF_24 },
                new ItemInfo { Name = Language.UI_HAT_25, Description = Language.UI_HATBUFF_25 },
                new ItemInfo { Name = Language.UI_HAT_26, Description = Language.UI_HATBUFF_26, Price = 100 },
                new ItemInfo { Name = Language.UI_HAT_27, Description = Language.UI_HATBUFF_27 },
                new ItemInfo { Name = Language.UI_HAT_28, Description = Language.UI_HATBUFF_28 },
                new ItemInfo { Name = Language.UI_HAT_29, Description = Language.UI_HATBUFF_29 },
                new ItemInfo { Name = Language.UI_HAT_30, Description = Language.UI_HATBUFF_30 },
                new ItemInfo { Name = Language.UI_HAT_31, Description = Language.UI_HATBUFF_31, Price = 200 },
                new ItemInfo { Name = Language.UI_HAT_32, Description = Language.UI_HATBUFF_32, Price = 200 },
                new ItemInfo { Name = Language.UI_HAT_33, Description = Language.UI_HATBUFF_33, Price = 250 },
                new ItemInfo { Name = Language.UI_HAT_34, Description = Language.UI_HATBUFF_34, Price = 350 },
                new ItemInfo { Name = Language.UI_HAT_35, Description = Language.UI_HATBUFF_35 },
                new ItemInfo { Name = Language.UI_HAT_36, Description = Language.UI_HATBUFF_36 }
            };

            // Same layout as Hats: position i matches FacewearUnlocks[i] and icon frame i + 1.
            Facewear = new List<ItemInfo> {
                new ItemInfo { Name = Language.UI_FACEWEAR_1, Description = Language.UI_FACEWEARBUFF_1, Price = 100 },
                new ItemInfo { Name = Language.UI_FACEWEAR_2, Description = Language.UI_FACEWEARBUFF_2 },
                new ItemInfo { Name = Language.UI_FACEWEAR_3, Description = Language.UI_FACEWEARBUFF_3, Price = 100 },
                new ItemInfo { Name = Language.UI_FACEWEAR_4, Description = Language.UI_FACEWEARBUFF_4 },
                new ItemInfo { Name = Language.UI_FACEWEAR_5, Description = Language.UI_FACEWEARBUFF_5, Price = 100 },
                new ItemInfo { Name = Language.UI_FACEWEAR_6, Description = Language.UI_FACEWEARBUFF_6 },
                new ItemInfo { Name = Language.UI_FACEWEAR_7, Description = Language.UI_FACEWEARBUFF_7, Price = 100 },
                new ItemInfo { Name = Language.UI_FACEWEAR_8, Description = Language.UI_FACEWEARBUFF_8 },
                new ItemInfo { Name = Language.UI_FACEWEAR_9, Description = Language.UI_FACEWEARBUFF_9, Price = 100 },
                new ItemInfo { Name = Language.UI_FACEWEAR_10, Description = Language.UI_FACEWEARBUFF_10, Price = 100 },
                new ItemInfo { Name = Language.UI_FACEWEAR_11, Description = Language.UI_FACEWEARBUFF_11 },
                new ItemInfo { Name = Language.UI_FACEWEAR_12, Description = Language.UI_FACEWEARBUFF_12, Price = 100 },
                new ItemInfo { Name = Language.UI_FACEWEAR_13, Description = Language.UI_FACEWEARBUFF_13 },
                new ItemInfo { Name = Language.UI_FACEWEAR_14, Description = Language.UI_FACEWEARBUFF_14 },
                new ItemInfo { Name = Language.UI_FACEWEAR_15, Description = Language.UI_FACEWEARBUFF_15, Price = 200 },
                new ItemInfo { Name = Language.UI_FACEWEAR_16, Description = Language.UI_FACEWEARBUFF_16 },
                new ItemInfo { Name = Language.UI_FACEWEAR_17, Description = Language.UI_FACEWEARBUFF_17, Price = 200 },
                new ItemInfo { Name = Language.UI_FACEWEAR_18, Description = Language.UI_FACEWEARBUFF_18 },
                new ItemInfo { Name = Language.UI_FACEWEAR_19, Description = Language.UI_FACEWEARBUFF_19 },
                new ItemInfo { Name = Language.UI_FACEWEAR_20, Description = Language.UI_FACEWEARBUFF_20 },
                new ItemInfo { Name = Language.UI_FACEWEAR_21, Description = Language.UI_FACEWEARBUFF_21 },
                new ItemInfo { Name = Language.UI_FACEWEAR_22, Description = Language.UI_FACEWEARBUFF_22 },
                new ItemInfo { Name = Language.UI_FACEWEAR_23, Description = Language.UI_FACEWEARBUFF_23 },
                new ItemInfo { Name = Language.UI_FACEWEAR_24, Description = Language.UI_FACEWEARBUFF_24, Price = 150 },
                new ItemInfo { Name = Language.UI_FACEWEAR_25, Description = Language.UI_FACEWEARBUFF_25, Price = 150 },
                new ItemInfo { Name = Language.UI_FACEWEAR_26, Description = Language.UI_FACEWEARBUFF_26, Price = 200 },
                new ItemInfo { Name = Language.UI_FACEWEAR_27, Description = Language.UI_FACEWEARBUFF_27, Price = 200 },
                new ItemInfo { Name = Language.UI_FACEWEAR_28, Description = Language.UI_FACEWEARBUFF_28, Price = 200 },
                new ItemInfo { Name = Language.UI_FACEWEAR_29, Description = Language.UI_FACEWEARBUFF_29 },
                new ItemInfo { Name = Language.UI_FACEWEAR_30, Description = Language.UI_FACEWEARBUFF_30 },
                new ItemInfo { Name = Language.UI_FACEWEAR_31, Description = Language.UI_FACEWEARBUFF_31 }
            };

            // Weapon tables carry only a name and a price; the custom-item shop supplies a shared
            // description for each weapon kind.
            WeaponsPrimary = new List<ItemInfo> {
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_1, Price = 50 },
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_2, Price = 50 },
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_3, Price = 50 },
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_4, Price = 800 },
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_5, Price = 800 },
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_6, Price = 800 },
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_7, Price = 2500 },
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_8, Price = 2500 },
                new ItemInfo { Name = Language.UI_WEAPON_PRIMARY_9, Price = 2500 }
            };

            WeaponsSidearm = new List<ItemInfo> {
                new ItemInfo { Name = Language.UI_WEAPON_SIDEARM_1, Price = 0 },
                new ItemInfo { Name = Language.UI_WEAPON_SIDEARM_2, Price = 100 },
                new ItemInfo { Name = Language.UI_WEAPON_SIDEARM_3, Price = 100 },
                new ItemInfo { Name = Language.UI_WEAPON_SIDEARM_4, Price = 100 },
                new ItemInfo { Name = Language.UI_WEAPON_SIDEARM_5, Price = 1200 }
            };

            WeaponsMelee = new List<ItemInfo> {
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_1, Price = 0 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_2, Price = 40 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_3, Price = 60 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_4, Price = 200 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_5, Price = 40 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_6, Price = 60 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_7, Price = 200 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_8, Price = 500 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_9, Price = 0 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_10, Price = 600 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_11, Price = 600 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_12, Price = 1000 },
                new ItemInfo { Name = Language.UI_WEAPON_MELEE_13, Price = 1500 }
            };
        }

        /// <summary>
        /// Running height of the item column, increased by 52 per row in AddShopItem; the long shop
        /// uses it to stretch the middle paper strip.
        /// </summary>
        private float ActualHeight = 0;

        #region more stuff
        /// <summary>
        /// The pop-in first aims past full size at 1.05 at speed 18, then Update switches the
        /// target to 1 at speed 8, which gives a small overshoot before settling.
        /// </summary>
        private float MainScaleTarget = 1.05f;
        private float MainScaleSpeed = 18;
        /// <summary>
        /// Vertical squash factor that grows from 0.1 to 1 during opening and is multiplied into
        /// Main's Y scale.
        /// </summary>
        private float MainScaleY = 0.1f;

        /// <summary>
        /// Alpha out of 255 for the dimming rectangle; Close sets it to 0 so the dimming fades out.
        /// </summary>
        private byte GreyAlphaTarget = 140;

        /// <summary>
        /// Once set by Close, it speeds up the animations, blocks new selections and lets Update
        /// remove the shop once it has fully shrunk and faded.
        /// </summary>
        private bool Closing = false;

        /// <summary>
        /// Top slides from TopStartY to TopTargetY along a cosine curve as TopTargetYProgress goes
        /// from 0 to 1; Close resets the progress and start point so it slides back out from
        /// wherever it is.
        /// </summary>
        private float TopTargetY = 0;
        private float TopStartY = 0;
        private float TopTargetYProgress = 0;

        /// <summary>
        /// Target Y for MainContainer and Items; Scroll keeps it between -158 and -2650, though
        /// OnItemSelected sets it directly without those limits.
        /// </summary>
        private float ScrollTargetY = 0;

        /// <summary>
        /// Last read right-stick Y; it only changes when XInput reading is enabled, so otherwise it
        /// stays at its last value.
        /// </summary>
        private float RightStickPos = 0;
        /// <summary>
        /// Drag scrolling state: MouseDown is set by a press away from any control, and DragLastY
        /// is the mouse Y of the previous move event.
        /// </summary>
        private bool MouseDown = false;
        private float DragLastY = 0;

        /// <summary>
        /// Extra downward shift added to every row's Y position; SetupGraphics sets it to 25 for
        /// shop 0 when build upgrade bu09 is not unlocked.
        /// </summary>
        private float ItemYOffset = 0;
        #endregion

        /// <summary>
        /// -1 means no player is assigned, and SetupGraphics then builds nothing.
        /// </summary>
        public int PlayerNo = -1;

        /// <summary>
        /// Chooses which rows are built: 0, 1 and 2 are the three small hub shops, 10 is the long
        /// hat and facewear list, 11 is the custom-item list fed by ItemTypes and ItemIDs.
        /// </summary>
        public int ShopNo = 0;

        // Values of ShopNo: the hat and facewear shop is where unlocks are bought
        public enum ShopLocations
        {
            Home = 10
        }
        /// <summary>
        /// True only for ShopNo 10; turns on the stretched paper background, the sliding Top layer
        /// and all scrolling.
        /// </summary>
        private bool LongShop = false;

        /// <summary>
        /// Y that the accept prompt eases toward so it follows the selected row.
        /// </summary>
        private float ControlPromptAcceptTargetY = 0;

        /// <summary>
        /// Input is resolved to a joystick and main player number before SetupGraphics runs, so the
        /// rows it builds use that player's data.
        /// </summary>
        public HubShop(Game Game, int playerNo = 0, int profileIcon = 1, string message = "", int shopNo = 0, List<byte> itemTypes = null, List<byte> itemIDs = null) : base(Game) {
            CloseOnEsc = true;

            ShopNo = shopNo;
            PlayerNo = playerNo;

            MainPlayerJoystickID = GetJoystickID(PlayerNo);
            MainPlayerNo = GetPlayerNo(MainPlayerJoystickID);

            ItemTypes = itemTypes;
            ItemIDs = itemIDs;

            Icon = profileIcon;
            DefaultMessage = message;

            // false means nothing exists yet to clear; the overridden SetupGraphics is also called
            // with true to rebuild the shop mid game.
            SetupGraphics(false);
        }

        /// <summary>
        /// Mouse wheel and button events drive scrolling and dragging; Deinit removes the same
        /// three handlers.
        /// </summary>
        public override void Init() {
            base.Init();

            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }
        public override void Deinit() {
            base.Deinit();

            Game.Window.MouseWheelScrolled -= OnMouseWheelMoved;
            Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
            Game.Window.MouseButtonReleased -= OnMouseButtonReleased;
        }
        /// <summary>
        /// Attaches the same three mouse handlers as Init so they stay hooked to the current
        /// Game.Window.
        /// </summary>
        protected override void OnNewWindow(object sender, System.EventArgs e) {
            base.OnNewWindow(sender, e);

            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }

        /// <summary>
        /// Rebuilds the whole shop from current save data. The order matters: rows need ShopItems,
        /// Items and ItemYOffset to exist first, and the close button, navigation links and prompts
        /// need at least one row.
        /// </summary>
        public override void SetupGraphics(bool recreated) {
            if(PlayerNo == -1) return;

            //recreate the UI if this function was called mid game
            if(recreated)
                Clear(false);

            // Keyboard and keyboard-sharing players need the mouse cursor to click rows.
            if(Game.Started) {
                if(Game.Players[PlayerNo].ControlType == ControlType.Keyboard || Game.Players[PlayerNo].ControlType == ControlType.Joypad1_Keyboard)
                    Game.CursorVisible = true;
            }

            // Full-screen dimming rectangle; it starts fully transparent and Update fades it to
            // GreyAlphaTarget.
            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey);

            //create the shop things
            LongShop = ShopNo == 10;

            Menu = new DisplayObject();
            Top = new DisplayObject();

            if(LongShop) {
                BackTop = Graphics.GetAnimatedSprite(Game, "gui/menu/paperTop.xml");
                BackMid = Graphics.GetAnimatedSprite(Game, "gui/menu/paperMid.xml");
                BackBot = Graphics.GetAnimatedSprite(Game, "gui/menu/paperBot.xml");
                // The middle strip is later stretched vertically by a large factor, and turning
                // smoothing off keeps that stretch from blurring.
                BackMid.Sprite.Texture.Smooth = false;
                Menu.AddChild(BackTop);
                Menu.AddChild(BackMid);
                Menu.AddChild(BackBot);

                // Top starts above the screen at -300, centred for the 729-wide panel, and Update
                // slides it down to TopTargetY of 0.
                Top.Position = new Vector2f((Game.Size.X - 729f) / 2, -300);
                TopStartY = Top.Y;

                // In the long shop Top carries its own paper piece so the icon and speech bubble
                // above the list have a background.
                AnimatedSprite Close = Graphics.GetAnimatedSprite(Game, "gui/menu/paperBot.xml");
                Top.AddChild(Close);
            }
            else {
                BackTop = Graphics.GetAnimatedSprite(Game, "gui/menu/hubShop/back.xml");
                Menu.AddChild(BackTop);
            }
            
            MainContainer = new Layer();
            Main = new Layer();
            // Starting centre for an unscaled 729 by 739 panel; Update keeps re-centring it as the
            // scale changes, using BackTop's width.
            Main.Position = new Vector2f((Game.Size.X - 729f) / 2, (Game.Size.Y - 739f) / 2);
            MainContainer.AddChild(Main);
            AddChild(MainContainer);

            //add the menu to the displaylists
            Main.AddChild(Menu);
            
            //add the mini icon
            ProfileIcon = Graphics.GetAnimatedSprite(Game, "gui/icon/npcIcons.xml");
            // GotoAndStop(Icon) picks the NPC portrait frame from the constructor's profileIcon
            // argument.
            ProfileIcon.Position = new Vector2f(46, 38);
            ProfileIcon.GotoAndStop(Icon);

            // In the long shop the icon, bubble and text sit on Top so they slide with it instead
            // of scrolling with the list.
            if(ShopNo == 10) {
                ProfileIcon.Y = 18;
                Top.AddChild(ProfileIcon);
            }
            else
                Main.AddChild(ProfileIcon);

            //speech bubble thingy
            SpeechBubble = Graphics.GetAnimatedSprite(Game, "gui/menu/hubShop/speechBubble.xml");
            SpeechBubble.Position = new Vector2f(210, 200);
            // TextMessage only holds the lines built by SetMessage, which clears it on every call.
            TextMessage = new Layer();
            if(ShopNo == 10) {
                SpeechBubble.Y = 180;
                Top.AddChild(SpeechBubble);
                Top.AddChild(TextMessage);
            }
            else {
                Main.AddChild(SpeechBubble);
                Main.AddChild(TextMessage);
            }

            //ze message
            SetMessage(DefaultMessage);

            // Rows live in their own layer; its Y follows the same scroll target as MainContainer.
            Items = new Layer();
            AddChild(Items);

            //set the extra y offset when the dynamite fabricator thing is unlocked
            bool BuildUpgrade09 = Game.Players[PlayerNo].SaveData.BuildUpgrades.bu09;
            // Shop 0 rows move down by 25 while bu09 is not unlocked; in every other case the
            // offset stays 0.
            if(!BuildUpgrade09)
                ItemYOffset = ShopNo == 0 ? 25 : 0;

            //player hud thing
            PlayerHUDBack = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/playerInfoBack.xml");
            // Both the backing and the HUD start 125 below the bottom edge, so the HUD panel rises
            // into view.
            PlayerHUDBack.Position = new Vector2f(Game.Size.X / 2f - 178, Game.Size.Y + 125);
            AddChild(PlayerHUDBack);

            //create the player thingy
            PlayerHUD = new PlayerHUD(Game, "", 10, false, 0);
            PlayerHUD.Position = PlayerHUDBack.Position + new Vector2f(50, 10);
            PlayerHUDYTarget = Game.Size.Y - 115;

            SetPlayerNo(PlayerNo);

            AddChild(PlayerHUD);

            //move on up, time to add the shop items
            ShopItems = new List<ShopItem>();
            // ShopNo below 10 builds the hub stall rows. Shop-only items such as boss remains are
            // enabled only on the server once the matching boss is beaten, and the finder items
            // only when the matching perk is owned.
            ShopButtons = new List<Button>();

            //0 = left, 1 = right, 2 = bottom
            //left
            if(ShopNo < 10) {
                // Arguments are item id, name, description, price, icon frame and whether the row
                // can be bought; most rows here take their enabled state from perks or progress.
                AddShopItem(Item.Zombie_Repellent, Language.UI_SHOP_ZOMBIE_REPEL, Language.UI_SHOP_ZOMBIE_REPEL_DESC, 40, 1, true);
                AddShopItem(Item.Zombie_Surfing_Finder, Language.UI_SHOP_ZOMBIE_SURF, Language.UI_SHOP_ZOMBIE_SURF_DESC, 125, 2, Game.Players[PlayerNo].SaveData.Perks.p4_1);
                AddShopItem(Item.Gatling_Defence_Finder, Language.UI_SHOP_DEFENCE, Language.UI_SHOP_DEFENCE_DESC, 125, 3, Game.Players[PlayerNo].SaveData.Perks.p4_2);
                AddShopItem(Item.Treasure_Hunt_Finder, Language.UI_SHOP_TREASURE, Language.UI_SHOP_TREASURE_DESC, 150, 4, Game.Players[PlayerNo].SaveData.Perks.p4_3);
                AddShopItem(Item.Mayhem_Finder, Language.UI_SHOP_MAYHEM, Language.UI_SHOP_MAYHEM_DESC, 125, 5, Game.Players[PlayerNo].SaveData.Perks.p4_4);
                AddShopItem(Item.Shirt, Language.UI_SHOP_SHIRT, Language.UI_SHOP_SHIRT_DESC, 75, 6, true);

                if(ShopNo == 0) { //mid
                    // These checks read Game.Player, not the shop's PlayerNo, so boss progress
                    // comes from that player.
                    AddShopItem(Item.Hay_Bale, Language.UI_SHOP_BOSS1, Language.UI_SHOP_BOSS_DESC, 125, 7, Game.IsServer && Game.Player.Progress.KilledMacheteSlinger);
                    AddShopItem(Item.Chicken_Leg, Language.UI_SHOP_BOSS2, Language.UI_SHOP_BOSS_DESC, 125, 8, Game.IsServer && Game.Player.Progress.KilledFatBoss);
                    AddShopItem(Item.Rotten_Fish, Language.UI_SHOP_BOSS3, Language.UI_SHOP_BOSS_DESC, 125, 9, Game.IsServer && Game.Player.Progress.KilledFisherman);

                    //dynamite
                    if(Game.Player != null && Game.Player.SaveData.Progress.CutVines) {
                        // Before the player has ever spent money, dynamite is listed free with the
                        // extra hardcore description line; afterwards it costs 4.
                        if(Game.Players[PlayerNo].SaveData.Progress.SpentMoney)
                            AddShopItem(Item.Dynamite, Language.UI_SHOP_DYNAMITE, Language.UI_SHOP_DYNAMITE_DESC, 4, 12);
                        else
                            AddShopItem(Item.Dynamite, Language.UI_SHOP_DYNAMITE, Language.UI_SHOP_DYNAMITE_DESC + "\n" + Language.UI_SHOP_DESC_HARDCORE, 0, 12);
                    }
                }
                else if(ShopNo == 1) { //right
                    // Shop 1 also offers the pub bed and dynamite, both free until the player has
                    // spent money.
                    AddShopItem(Item.Mystery_Meat, Language.UI_SHOP_BOSS4, Language.UI_SHOP_BOSS_DESC, 125, 10, Game.IsServer && Game.Player.Progress.KilledGoliath);
                    AddShopItem(Item.Blood_Bag, Language.UI_SHOP_BOSS5, Language.UI_SHOP_BOSS_DESC, 125, 14, Game.IsServer && Game.Player.Progress.KilledSurgeon);
                    AddShopItem(Item.BunchOfJunk, Language.UI_SHOP_BOSSRUSH, Language.UI_SHOP_BOSSRUSH_DESC, 200, 15, Game.IsServer && Game.Player.Progress.ClearedTowerBridge);

                    //also pub bed
                    if(Game.Players[PlayerNo].SaveData.Progress.SpentMoney) {
                        // The bed row is hidden only when bu09 is unlocked and the bed is already
                        // bought; otherwise it is listed and can be bought only while it is still
                        // locked, its name switching to the unlocked text.
                        if(!BuildUpgrade09 || !Game.Player.Progress.UnlockedPubBed)
                            AddShopItem(Item.Pub_Bed, Game.Player.Progress.UnlockedPubBed ? Language.UI_SHOP_BED_UNLOCKED : Language.UI_SHOP_BED, Language.UI_SHOP_BED_DESC, 600, 11, !Game.Player.Progress.UnlockedPubBed);
                        
                        //dynamite
                        AddShopItem(Item.Dynamite, Language.UI_SHOP_DYNAMITE, Language.UI_SHOP_DYNAMITE_DESC, 4, 12);
                    }
                    else {
                        AddShopItem(Item.Pub_Bed, Game.Player.Progress.UnlockedPubBed ? Language.UI_SHOP_BED_UNLOCKED : Language.UI_SHOP_BED, Language.UI_SHOP_BED_DESC + "\n" + Language.UI_SHOP_DESC_HARDCORE, 0, 11, !Game.Player.Progress.UnlockedPubBed);
                        AddShopItem(Item.Dynamite, Language.UI_SHOP_DYNAMITE, Language.UI_SHOP_DYNAMITE_DESC + "\n" + Language.UI_SHOP_DESC_HARDCORE, 0, 12);
                    }
                }
                else if(ShopNo == 2) { //bottom
                    // Bottom shop sells the character customiser for 800; the custom-item shop
                    // lists it for 400.
                    AddShopItem(Item.Character_Customiser, Language.UI_SHOP_CUSTOMISER, Language.UI_SHOP_CUSTOMISER_DESC, 800, 16);
                }

                // Materials appear in every hub shop once bu09 is unlocked, except shop 1 before
                // the pub bed is unlocked. The "#" in the name is replaced with the pack size.
                if(BuildUpgrade09 && (ShopNo != 1 || Game.Player.Progress.UnlockedPubBed)) {
                    AddShopItem(Item.Materials, Language.UI_SHOP_MATERIALS.Replace("#", "10"), Language.UI_SHOP_MATERIALS_DESC, 25, 17);
                    // Shop 2 also offers a 100 pack at 250, ten times the 10 pack at 25.
                    if(ShopNo == 2)
                        AddShopItem(Item.Materials, Language.UI_SHOP_MATERIALS.Replace("#", "100"), Language.UI_SHOP_MATERIALS_DESC, 250, 17);
                }
            }
            else if(ShopNo == 10) { //hat/facewear upgrade shop
                // Every hat and then every facewear gets a row at a flat 25, enabled only when
                // that index is unlocked in the save data, so rows follow table order: 36 hats,
                // then 31 facewear.
                for(int i = 0; i < Hats.Count; i++)
                    AddShopItem(Item.Hat, Hats[i].Name, Hats[i].Description, 25, i + 1, Game.Players[PlayerNo].SaveData.HatUnlocks[i]);

                for(int i = 0; i < Facewear.Count; i++)
                    AddShopItem(Item.Facewear, Facewear[i].Name, Facewear[i].Description, 25, i + 1, Game.Players[PlayerNo].SaveData.FacewearUnlocks[i]);
            }
            else if(ShopNo == 11 && ItemTypes != null) { //custom item shop
                // Each pair of ItemTypes and ItemIDs entries gives one row. Unknown types add
                // nothing, and after the loop a zombie repellent row at 20 is always added.
                for(int i = 0; i < ItemTypes.Count; i++) {
                    byte Type = ItemIDs[i];

                    switch((Item)ItemTypes[i]) {
                        case Item.Weapon_Primary:
                            // Weapons can be bought only while locked; an unlocked weapon stays
                            // listed but disabled, with a "\n^2" line using the same line marker
                            // SetMessage parses.
                            AddShopItem(Item.Weapon_Primary, WeaponsPrimary[Type].Name, Language.UI_WEAPON_PRIMARY_DESC, WeaponsPrimary[Type].Price, Type + 1, !Game.Players[PlayerNo].SaveData.WeaponUnlocks_Primary[Type], Game.Players[PlayerNo].SaveData.WeaponUnlocks_Primary[Type] ? "\n^2" + Language.UI_SHOP_UNLOCKED : "");
                            break;
                        case Item.Weapon_Sidearm:
                            AddShopItem(Item.Weapon_Sidearm, WeaponsSidearm[Type].Name, Language.UI_WEAPON_SIDEARM_DESC, WeaponsSidearm[Type].Price, Type + 1, !Game.Players[PlayerNo].SaveData.WeaponUnlocks_Sidearm[Type], Game.Players[PlayerNo].SaveData.WeaponUnlocks_Sidearm[Type] ? "\n^2" + Language.UI_SHOP_UNLOCKED : "");
                            break;
                        case Item.Weapon_Melee:
                            AddShopItem(Item.Weapon_Melee, WeaponsMelee[Type].Name, Language.UI_WEAPON_MELEE_DESC, WeaponsMelee[Type].Price, Type + 1, !Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee[Type], Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee[Type] ? "\n^2" + Language.UI_SHOP_UNLOCKED : "");
                            break;
                        case Item.Hat:
                            // Hats and facewear stay enabled either way: a locked one costs its
                            // table price, an unlocked one costs 25 and shows the unlocked line.
                            AddShopItem(Item.Hat, Hats[Type].Name, Hats[Type].Description, Game.Players[PlayerNo].SaveData.HatUnlocks[Type] ? 25 : Hats[Type].Price, Type + 1, true, Game.Players[PlayerNo].SaveData.HatUnlocks[Type] ? "\n^2" + Language.UI_SHOP_UNLOCKED : "");
                            break;
                        case Item.Facewear:
                            AddShopItem(Item.Facewear, Facewear[Type].Name, Facewear[Type].Description, Game.Players[PlayerNo].SaveData.FacewearUnlocks[Type] ? 25 : Facewear[Type].Price, Type + 1, true, Game.Players[PlayerNo].SaveData.FacewearUnlocks[Type] ? "\n^2" + Language.UI_SHOP_UNLOCKED : "");
                            break;
                        case Item.Character_Customiser:
                            AddShopItem(Item.Character_Customiser, Language.UI_SHOP_CUSTOMISER, Language.UI_SHOP_CUSTOMISER_DESC, 400, 16);
                            break;
                        case Item.Dynamite_Expander:
                            // Uses price 500 and icon frame 13, and can be bought once, like a
                            // weapon.
                            AddShopItem(Item.Dynamite_Expander, Language.UI_SHOP_DYNAMITE_EXPANDER, Language.UI_HATBUFF_17, 500, 13, !Game.Players[PlayerNo].SaveData.Progress.UnlockedDynamiteExpander, Game.Players[PlayerNo].SaveData.Progress.UnlockedDynamiteExpander ? "\n^2" + Language.UI_SHOP_UNLOCKED : "");
                            break;
                    }
                }

                //also always zombie repellent thingy
                AddShopItem(Item.Zombie_Repellent, Language.UI_SHOP_ZOMBIE_REPEL, Language.UI_SHOP_ZOMBIE_REPEL_DESC, 20, 1, true);
            }

            // The panel starts almost invisible, and Update grows it toward MainScaleTarget for
            // the pop-in.
            Main.SetScale(0.01f);

            //close button
            Button_Close = AddButton("gui/button/close.xml", CLOSE, ShopNo == 10 ? Top : Main);
            // The close button sits 40 in from the right edge of BackTop; it goes on Top in the
            // long shop so it stays put while the list scrolls.
            Button_Close.SetScale(0.6f);
            Button_Close.Position = new Vector2f(BackTop.Width - 40, ShopNo == 10 ? 42 : 15);

            if(LongShop) {
                AddChild(Top);

                // -158 is also Scroll's upper limit, so the long list opens scrolled fully to the
                // top with both layers and the target in step.
                MainContainer.Y = -158;
                ScrollTargetY = MainContainer.Y;
                Items.Y = MainContainer.Y;

                // Stretches the middle strip so the paper covers every row. With 67 hat and
                // facewear rows ActualHeight is 67 × 52 = 3484, so ScaleY is 2854, and BackBot
                // starts 1 pixel before the strip ends so no seam shows.
                BackMid.ScaleY = ActualHeight - 630;
                BackMid.Y = BackTop.Y + 479;
                BackBot.Y = BackMid.Y + BackMid.ScaleY - 1;
            }

            // Gamepad navigation: from close, down and left go to the first row and up goes to the
            // last; the last row's down wraps to the first. These lines need at least one row to
            // exist.
            Button_Close.ComponentDown = ShopButtons[0];
            Button_Close.ComponentUp = ShopButtons[ShopButtons.Count - 1];
            Button_Close.ComponentLeft = ShopButtons[0];

            Button_Close.ComponentDown.ComponentUp = Button_Close;
            ShopButtons[ShopButtons.Count - 1].ComponentDown = ShopButtons[0]; //wrap around to the top

            // SelectionDefault is the first row, so gamepad focus starts at the top of the list.
            SelectionDefault = ShopButtons[0];

            //control tutorials
            List<int> Controls = new List<int>(Game.Config.PlayerControls[PlayerNo].Control_Cancel);
            // When a cancel or accept action has more than one binding, Return is dropped from the
            // copied list so the prompt shows another binding; the config lists themselves are not
            // changed.
            if(Controls.Count > 1)
                Controls.Remove((int)Keyboard.Key.Return);
            
            // The close prompt sits at the close button's spot and the same parent, and
            // OnControlPromptCloseVisibleChange shows only one of the two at a time.
            ControlPromptClose = Game.ControlTutorials.AddPrompt(Controls, new Vector2f(), ShopNo == 10 ? Top : Main, true, true, true, PlayerNo);
            ControlPromptClose.Position = new Vector2f(BackTop.Width - 40, ShopNo == 10 ? 35 : 15);

            Controls = new List<int>(Game.Config.PlayerControls[PlayerNo].Control_AcceptUse);
            if(Controls.Count > 1)
                Controls.Remove((int)Keyboard.Key.Return);
            // The accept prompt lives in Items so it scrolls with the rows; it stays hidden until
            // OnItemSelected shows it for a gamepad user.
            ControlPromptAccept = Game.ControlTutorials.AddPrompt(Controls, new Vector2f(), Items, true, true, true, PlayerNo);
            ControlPromptAccept.Visible = false;
            // It sits 160 to the right of the first row's price target and 25 below the row's top,
            // the same offsets OnItemSelected uses.
            ControlPromptAccept.X = ShopItems[0].X + ShopItems[0].PriceTargetX + 160;
            ControlPromptAccept.Y = ShopItems[0].Y + 25;
            ControlPromptAcceptTargetY = ControlPromptAccept.Y;

            // Keeps the close button and close prompt in step whenever the prompt's visibility
            // changes.
            ControlPromptClose.VisibleChange += OnControlPromptCloseVisibleChange;

            // The close button is shown only when the last input was not a joystick.
            Button_Close.Enabled = !Game.TouchedJoystickLast;
            Button_Close.Visible = Button_Close.Enabled;
        }
        /// <summary>
        /// Freezes the characters while the shop is open; Close later gives back CanMove and
        /// CanControl, but not the stopped movement, attack or Shoot states.
        /// </summary>
        public override void OnAdded() {
            base.OnAdded();

            //stop character actions
            if(Game.LocalMultiplayer) {
                // In local multiplayer every player's character is frozen, not just the shopper's.
                for(int i = 0; i < Game.Players.Count; i++) {
                    Game.Players[i].Character.CanMove = false;
                    Game.Players[i].Character.CanControl = false;
                    Game.Players[i].Character.StopMoving();
                    Game.Players[i].Character.StopAttacking();

                    (Game.Players[i].Character as Rupert).Shoot = false;
                }
            }
            else {
                Game.Players[PlayerNo].Character.CanMove = false;
                Game.Players[PlayerNo].Character.CanControl = false;
                Game.Players[PlayerNo].Character.StopMoving();
                Game.Players[PlayerNo].Character.StopAttacking();

                (Game.Players[PlayerNo].Character as Rupert).Shoot = false;
            }
            
            //deactivate the UI for keyboard and mouse if not local MP
            if(Game.Players[PlayerNo].ControlType != ControlType.Keyboard && Game.Players[PlayerNo].ControlType != ControlType.Joypad1_Keyboard) {
                // For a player without keyboard control, the shop stops listening to keys and
                // deinits the close button, so only that player's pad drives the shop.
                Game.Window.KeyPressed -= OnKeyPressed;
                Game.Window.KeyReleased -= OnKeyReleased;
                Button_Close.Deinit();
            }

            // In single-player games the shopper becomes the main player whose input the UI
            // accepts.
            if(!Game.Multiplayer && PlayerNo != -1)
                MainPlayerNo = PlayerNo;
        }
        /// <summary>
        /// Close has usually removed both prompts already; the null checks stop a second removal
        /// when the shop leaves its parent.
        /// </summary>
        public override void OnRemoved() {
            base.OnRemoved();

            if(ControlPromptClose != null) {
                Game.ControlTutorials.RemovePrompt(ControlPromptClose);
                ControlPromptClose = null;
            }
            if(ControlPromptAccept != null) {
                Game.ControlTutorials.RemovePrompt(ControlPromptAccept);
                ControlPromptAccept = null;
            }
        }

        //call this to scroll the shop somewhere else
        private void OnMouseWheelMoved(object sender, MouseWheelScrollEventArgs e) {
            // ComponentsEnabled is false while a customiser is open, so the wheel does not scroll
            // the list behind it.
            if(!ComponentsEnabled)
                return;

            //speed of scrolling is kinda arbitrary and not tied to the components,
            //set to whatever speed you want
            Scroll(e.Delta * 20);
        }
        /// <summary>
        /// Moves only the target, and Update eases the layers there. Positive amounts scroll toward
        /// the top. Example: from -158, +20 gives -138, which is at or above -158 and so stays
        /// -158, while -20 gives -178.
        /// </summary>
        public void Scroll(float amount) {
            if(!LongShop)
                return;

            //go up = negative y
            //values for 0,0
            if(ScrollTargetY + amount >= -158)
                ScrollTargetY = -158;
            else if(ScrollTargetY + amount <= -2650)
                ScrollTargetY = -2650;
            else
                ScrollTargetY += amount;
        }

        //the grey dragging bits for the screen
        protected override void OnMouseMoved(object sender, MouseMoveEventArgs e) {
            // Drag scrolling works only in the long shop and only while a press started away from
            // any control.
            base.OnMouseMoved(sender, e);

            if(!LongShop)
                return;

            //must be dragging with mouse
            if(MouseDown && ComponentsEnabled) {
                //must be outside of the paper
                if(Game.MousePos.X <= Game.Size.X / 2f - 325 || Game.MousePos.X >= Game.Size.X / 2f + 325)
                    Scroll(Game.MousePos.Y - DragLastY);
                // DragLastY updates on every move while the button is held, even over the paper,
                // so moving back outside never jumps by the distance moved inside.
                DragLastY = Game.MousePos.Y;
            }
        }
        /// <summary>
        /// Only presses away from controls start a drag; DragLastY is recorded once at the start of
        /// the press.
        /// </summary>
        protected virtual void OnMouseButtonPressed(object sender, MouseButtonEventArgs e = null) {
            if(!OverControl()) {
                if(!MouseDown)
                    DragLastY = Game.MousePos.Y;
                MouseDown = true;
            }
        }
        protected virtual void OnMouseButtonReleased(object sender, MouseButtonEventArgs e = null) {
            MouseDown = false;
        }

        /// <summary>
        /// Fills the money panel for one player. The name text shrinks 2 points at a time until its
        /// width is under 160, for example from size 24 to 22 to 20 until it fits.
        /// </summary>
        public void SetPlayerNo(int playerNo) {
            PlayerNo = playerNo;
            PlayerHUD.PlayerName.DisplayedString = Game.Players[PlayerNo].Name;
            PlayerHUD.PlayerName.Font = Fonts.GetFont(Game.Players[PlayerNo].NameFont);

            //i need to make the name fit
            FloatRect Rect = PlayerHUD.PlayerName.GetGlobalBounds();
            while(Rect.Width >= 160) {
                PlayerHUD.PlayerName.CharacterSize -= 2;
                Rect = PlayerHUD.PlayerName.GetGlobalBounds();
            }

            // The icon background uses frame PlayerNo + 1 in either kind of multiplayer and frame
            // 5 otherwise.
            PlayerHUD.Icon.GetNode("back").GotoAndStop(Game.LocalMultiplayer || Game.Multiplayer ? PlayerNo + 1 : 5);
            PlayerHUD.UpdateProfile(PlayerNo);

            PlayerHUD.SetMoney(Game.Players[PlayerNo].Money);

            // Materials are shown only in hub shops (ShopNo below 10) once bu09 is unlocked.
            PlayerHUD.SetMaterialsVisible(ShopNo < 10 && Game.Players[PlayerNo].SaveData.BuildUpgrades.bu09);
            PlayerHUD.SetMaterials(Game.Players[PlayerNo].Materials);
        }

        /// <summary>
        /// Builds the speech bubble text line by line. A line starting with "^" followed by a digit
        /// is styled: 1 is a 30-size light grey title, 2 a 20-size gold line, and anything else
        /// uses size 24 and the default colour.
        /// </summary>
        public void SetMessage(string message, string title = "", string submessage = "") {
            // An empty message falls back to DefaultMessage when there is no title, and to "-"
            // when a title is given.
            if(message == "")
                message = title == "" ? DefaultMessage : "-";

            TextMessage.Clear(false);

            // Only messages without their own line breaks are wrapped, at 28 characters per line.
            if(message.IndexOf('\n') == -1 && message.Length > 28)
                message = Utils.InsertNewLines(message, 28);

            // The title goes first as a "^1" line; the submessage is appended as it is, so it must
            // bring its own "\n" to start a new line.
            if(title.Length > 0)
                message = "^1" + title + "\n" + message;
            if(submessage.Length > 0)
                message = message + submessage;

            string[] Split = message.Split(new char[] { '\n' });
            // Centres the block on the bubble: with 3 lines offsetAmount is floor(1.5) + 1 = 2, so
            // the lines' steps run from -2 to 0.
            int offsetAmount = (int)System.Math.Floor(Split.Length / 2f) + 1;
            
            for(int i = 0; i < Split.Length; i++) {
                int type = 0;
                uint charSize = 24;

                // The style digit is read from the second character, then the two-character marker
                // is removed before drawing.
                if(Split[i][0] == '^') {
                    type = int.Parse(Split[i][1].ToString());
                    Split[i] = Split[i].Substring(2, Split[i].Length - 2);
                }

                if(type == 1)
                    charSize = 30;
                else if(type == 2)
                    charSize = 20;

                TextOutlined text = new TextOutlined(Split[i], Fonts.Default, charSize, 1.5f, new Vector2f(0, 2.5f));
                FloatRect rect = text.GetLocalBounds();
                // Each line is centred across a 420-wide area starting 30 into the bubble. In
                // multi-line messages lines step by 40, and each one is also pushed down by half
                // the gap between 40 and its height, plus 6 per line index and 4 more after the
                // first line when the language's CHAR_WORD_WRAP is 1.
                text.Position = SpeechBubble.Position + new Vector2f(30 + (420 - rect.Width) / 2, (-SpeechBubble.Height + (Split.Length > 1 ? 40 : rect.Height) * (i - offsetAmount)) / 2);
                if(Split.Length > 1)
                    text.Y += (40 - rect.Height) / 2 + i * 6 + (i != 0 && Language.CHAR_WORD_WRAP == 1 ? 4 : 0);

                if(type == 1)
                    text.Color = new Color(210, 210, 210);
                else if(type == 2)
                    text.Color = new Color(255, 215, 55);

                TextMessage.AddChild(text);
            }
        }

        /// <summary>
        /// Adds one row under the previous ones: Y = Main.Y + 216 + 48 × row index + ItemYOffset,
        /// so the fourth row (index 3) sits 360 below Main.Y with no offset. Each row also adds 52
        /// to ActualHeight.
        /// </summary>
        public void AddShopItem(Item id = Item.None, string name = "", string description = "", int price = 0, int icon = 0, bool enabled = true, string subDescription = "") {
            ShopItem Item = new ShopItem(Game, PlayerNo, this, id, name, description, price, icon, ShopItems.Count * 50, subDescription);
            Item.Position = new Vector2f(Main.X + 44, Main.Y + 216 + 48 * ShopItems.Count + ItemYOffset);

            // The row is its own button graphic and its own function argument, which OnFunction
            // reads back as args[0].
            Item.Button = AddButton(Item, ITEM, Item);
            Item.Button.TintOnHover = false;
            // A fixed 624 by 46 hit area covers the whole row.
            Item.Button.HitRect = new FloatRect(0, 0, 624, 46);
            Item.Button.OnSelected += OnItemSelected;
            Item.Button.OnUnselected += OnItemUnselected;
            // Links the new button below the previous one in both directions, so rows form a chain
            // in the order they were added.
            if(ShopButtons.Count != 0) {
                Item.Button.ComponentUp = ShopButtons[ShopButtons.Count - 1];
                Item.Button.ComponentUp.ComponentDown = Item.Button;
            }
            Item.Button.ComponentLeft = Button_Close;
            // A disabled row is still listed and selectable, but OnFunction will not call Buy on
            // it.
            Item.Enabled = enabled;
            Items.AddChild(Item);

            ShopItems.Add(Item);
            ShopButtons.Add(Item.Button);

            ActualHeight += 52;
        }
        #region actions
        /// <summary>
        /// Highlights the selected row. For gamepad users it moves the accept prompt beside that
        /// row. In the long shop, unless the mouse was used last, a row whose on-screen Y (Items.Y
        /// + row Y) is below Size.Y - 175 is scrolled to exactly Size.Y - 175, and one above 185 is
        /// scrolled to 228; these targets skip Scroll's limits.
        /// </summary>
        private void OnItemSelected(object sender, System.EventArgs e) {
            if(Closing)
                return;

            // The button's index in ShopButtons is also the row's index in ShopItems, because
            // AddShopItem appends both together.
            int index = ShopButtons.IndexOf(sender as Button);

            if(index == -1)
                return;
            
            ShopItems[index].Select();

            //controller tutorial button thing
            if(Game.TouchedJoystickLast) {
                ControlPromptAccept.X = ShopItems[index].X + ShopItems[index].PriceTargetX + 160;
                // If the target is still 0 the prompt jumps straight to the row; otherwise Update
                // slides it there.
                if(ControlPromptAcceptTargetY == 0)
                    ControlPromptAccept.Y = ShopItems[index].Y + 25;
                ControlPromptAcceptTargetY = ShopItems[index].Y + 25;
                ControlPromptAccept.Visible = true;
            }

            //scroll the selected shop item in plz
            if(LongShop && !Game.TouchedMouseLast) {
                //goes under
                if(Items.Y + ShopItems[index].Y > Game.Size.Y - 175)
                    ScrollTargetY = Game.Size.Y - ShopItems[index].Y - 175;
                else if(Items.Y + ShopItems[index].Y < 185)
                    ScrollTargetY = -(ShopItems[index].Y - 228);
            }
        }
        /// <summary>
        /// Unselects the row and hides the accept prompt. The prompt may already have been removed
        /// by Close, hence the null check.
        /// </summary>
        private void OnItemUnselected(object sender, System.EventArgs e) {
            int index = ShopButtons.IndexOf(sender as Button);

            if(index == -1)
                return;

            ShopItems[index].Unselect();

            //hide control prompt
            if(ControlPromptAccept != null)
                ControlPromptAccept.Visible = false;
        }
        #endregion

        /// <summary>
        /// Only the innermost open layer closes per call: with a shirt, hat or character customiser
        /// open, that closes and the shop stays. Otherwise the shop sets every animation target to
        /// its closed value, and Update removes it once finished.
        /// </summary>
        public override void Close(bool esc = false) {
            //close any open customiser first
            if(ShirtChanger != null) {
                ShirtChanger.Close(false);
                return;
            }
            else if(HatCustomiser != null) {
                HatCustomiser.Close(false);
                return;
            }
            else if(CharacterCustomiser != null) {
                CharacterCustomiser.Close(false);
                return;
            }

            base.Close(esc);

            // Shrinking to 0 scale, fading the grey to 0 and sending the HUD below the screen are
            // the conditions Update checks before removing the shop.
            MainScaleTarget = 0;
            GreyAlphaTarget = 0;
            PlayerHUDYTarget = Game.Size.Y + 125;

            // Starting from Top's current Y lets a close during the opening slide reverse smoothly
            // instead of jumping.
            TopStartY = Top.Y;
            TopTargetY = -300;
            TopTargetYProgress = 0;

            // From here on, selection events are ignored and the animations run faster.
            Closing = true;

            foreach(ShopItem Item in ShopItems)
                Item.Close();

            // The cursor is hidden only while the game is still running.
            if(Game.Running)
                Game.CursorVisible = false;

            // The game's shop reference is cleared at once, even though the closing animation
            // keeps running until Update removes the shop.
            Game.HubShop = null;

            //resume character actions
            if(Game.LocalMultiplayer) {
                // Mirrors OnAdded: in local multiplayer every character gets movement and control
                // back, otherwise only the shopper's.
                for(int i = 0; i < Game.Players.Count; i++) {
                    Game.Players[i].Character.CanMove = true;
                    (Game.Players[i].Character as Rupert).CanControl = true;
                }
            }
            else {
                Game.Players[PlayerNo].Character.CanMove = true;
                (Game.Players[PlayerNo].Character as Rupert).CanControl = true;
            }

            // Prompts are removed here so they vanish at once instead of waiting for removal;
            // OnRemoved then finds them null.
            if(ControlPromptClose != null) {
                Game.ControlTutorials.RemovePrompt(ControlPromptClose);
                ControlPromptClose = null;
            }
            if(ControlPromptAccept != null) {
                Game.ControlTutorials.RemovePrompt(ControlPromptAccept);
                ControlPromptAccept = null;
            }
        }

        /// <summary>
        /// Moves every animated value one step toward its target each frame, then removes the shop
        /// once it is closing and the panel has shrunk and faded.
        /// </summary>
        public override void Update(float dt) {
            base.Update(dt);

            //set the right stick position
            if(LongShop && Game.Players[PlayerNo] != null && Game.Players[PlayerNo].ControlType != ControlType.Keyboard) {
                // The stick is read only through XInput, using the player's JoystickId as the pad
                // index and a circular dead zone.
                if(Game.Config.XInputDotNetEnabled)
                    RightStickPos = XInputDotNetPure.GamePad.GetState((XInputDotNetPure.PlayerIndex)Game.Players[PlayerNo].JoystickId, XInputDotNetPure.GamePadDeadZone.Circular).ThumbSticks.Right.Y;

                // Past 0.4 either way the list scrolls 400 per second; at dt 0.016 that is 6.4 per
                // frame, still limited by Scroll.
                if(RightStickPos > 0.4f)
                    Scroll(400 * dt);
                else if(RightStickPos < -0.4f)
                    Scroll(-(400 * dt));
            }

            // The grey alpha eases toward its target at rate 8 per second, passed through the
            // interpolation helper with its extra arguments.
            if(Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8 * dt, true, 1));

            if(Main.ScaleX != MainScaleTarget) {
                // While closing, the panel shrinks uniformly at the faster rate 30. While opening,
                // the squash factor also rises from 0.1 to 1 at 5 per second, taking about 0.18
                // seconds, and the Y scale is scaled by it.
                if(Closing)
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, 30 * dt, true, 0.005f, true));
                else {
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, MainScaleSpeed * dt, true, 0.005f, true));

                    MainScaleY = Utils.StepTo(MainScaleY, 1, 5 * dt);
                    Main.ScaleY = Main.ScaleX * MainScaleY;
                }

                // Re-centres using the scaled panel size so the pop-in grows from the middle of
                // the screen.
                Main.Position = new Vector2f((Game.Size.X - BackTop.Width * Main.ScaleX) / 2, (Game.Size.Y - 739 * Main.ScaleY) / 2);
            }
            else if(MainScaleTarget == 1.05f) {
                // Once the overshoot scale of 1.05 is reached, the target drops to 1 at the slower
                // speed.
                MainScaleTarget = 1;
                MainScaleSpeed = 8; //back to normal :)
            }

            if(MainContainer.Y != ScrollTargetY) {
                // Both layers ease toward the same target at rate 10 so rows and background stay
                // together.
                MainContainer.Y = Utils.LinearInterpolate(MainContainer.Y, ScrollTargetY, 10 * dt, true, 1, true);
                Items.Y = Utils.LinearInterpolate(Items.Y, ScrollTargetY, 10 * dt, true, 1, true);

                // Buttons only re-check hover when the mouse moves, so while the list scrolls
                // under a still mouse, each button's move handler is called by hand.
                if(Game.TouchedMouseLast) {
                    //refresh the hover state of the buttons while scrolling
                    for(int i = 0; i < Components.Count; i++) {
                        if(Components[i] is Button)
                            (Components[i] as Button).OnMouseMoved(null, null);
                    }
                }
            }

            // All three closing conditions must hold together; Parent is checked because the shop
            // may already be detached.
            if(Closing && Grey.FillColor.A == 0 && Main.ScaleX <= 0 && Parent != null)
                Parent.RemoveChild(this);

            if(PlayerHUD.Y != PlayerHUDYTarget) {
                // The HUD moves at rate 6 when opening and 20 when closing, and its backing stays
                // 12 above it.
                PlayerHUD.Y = Utils.LinearInterpolate(PlayerHUD.Y, PlayerHUDYTarget, (Closing ? 20f : 6f) * dt, true, 1f, true);
                PlayerHUDBack.Y = PlayerHUD.Y - 12;
            }

            if(Top.Y != TopTargetY) {
                // The slide's progress eases from 0 to 1 at rate 7, doubled to 14 while closing,
                // and the cosine curve turns that into Top's position.
                TopTargetYProgress = Utils.LinearInterpolate(TopTargetYProgress, 1, (Closing ? 7f * 2f : 7) * dt, true, 0.005f, true);
                Top.Y = Utils.CosineInterpolate(TopStartY, TopTargetY, TopTargetYProgress, true, 1, true);
            }

            // Each row's background and price tag slide toward their own target X, faster while
            // closing.
            foreach(ShopItem Item in ShopItems) {
                if(Item.Back.X != Item.BackTargetX)
                    Item.Back.X = Utils.LinearInterpolate(Item.Back.X, Item.BackTargetX, (Closing ? 20f : 8f) * dt, true, 1, true);
                if(Item.PriceBack.X != Item.PriceTargetX)
                    Item.PriceBack.X = Utils.LinearInterpolate(Item.PriceBack.X, Item.PriceTargetX, (Closing ? 20f : 8f) * dt, true, 1, true);
            }

            //make the control prompt follow the last selected shop item
            if(ControlPromptAccept != null && ControlPromptAccept.Y != ControlPromptAcceptTargetY)
                ControlPromptAccept.Y = Utils.LinearInterpolate(ControlPromptAccept.Y, ControlPromptAcceptTargetY, 20 * dt, true, 1, true);
        }
        /// <summary>
        /// CLOSE closes the shop. ITEM buys the row passed as the button's argument, and only when
        /// that row is enabled.
        /// </summary>
        public override void OnFunction(int id, int joystickID = -1, object[] args = null) {
            base.OnFunction(id, joystickID, args);

            switch(id) {
                case CLOSE:
                    Close();
                    break;
            }

            if(id == ITEM) {
                ShopItem Item = args[0] as ShopItem;
                if(Item.Enabled)
                    Item.Buy();
            }
        }

        /// <summary>
        /// While the chat is taking keyboard input, no control reaches the shop, so typing does not
        /// move the selection or close it.
        /// </summary>
        protected override void OnControlUsed(object key, bool value, int joystickID = -1) {
            if(Game.HUD != null && Game.HUD.Chat.CapturingKeyboard)
                return;

            base.OnControlUsed(key, value, joystickID);
        }

        /// <summary>
        /// The close button is enabled and shown exactly when the close prompt is hidden, so the
        /// two never appear together.
        /// </summary>
        private void OnControlPromptCloseVisibleChange(object obj, System.EventArgs e) {
            if(ControlPromptClose == null)
                return;

            Button_Close.Enabled = !ControlPromptClose.Visible;
            Button_Close.Visible = Button_Close.Enabled;
        }

        public static List<int> SpecialHats = new List<int> { 5, 7, 8, 10, 13, 16, 17, 18, 24, 25, 27, 28, 29, 30, 35, 36 };
        public static List<int> SpecialFacewear = new List<int> { 2, 4, 6, 8, 11, 13, 14, 16, 18, 19, 20, 21, 22, 23, 29, 30, 31 };

        /// <summary>
        /// Takes the price from the shopper, updates the shop's money panel and the game HUD,
        /// copies the new balance into the save data, and plays the buy sound, quieter for a free
        /// item. It then re-applies the selected or unselected state of every enabled row.
        /// </summary>
        public void TakeMoney(int price) {
            if(price != 0) { //valid buy
                // A price of 0 skips all money changes and only plays the quieter sound.
                Game.Players[PlayerNo].MoneyDec(price);
                PlayerHUD.SetMoney(Game.Players[PlayerNo].Money); //don't wait

                if(Game.HUD != null)
                    Game.HUD.UpdatePlayersMoney(PlayerNo);

                //save for safety
                Game.Players[PlayerNo].SaveData.Money = Game.Players[PlayerNo].Money;

                Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, 0.6f);
            }
            else
                Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, 0.4f);

            // Disabled rows are skipped, so a row that Buy has just disabled keeps its current
            // look.
            foreach(ShopItem Item in ShopItems) {
                if(Item.Enabled) {
                    if(Item.Button.Selected)
                        Item.Select();
                    else
                        Item.Unselect();
                }
            }
        }

        /// <summary>
        /// Each Open method disables the shop's own buttons, drops the current selection and adds
        /// the customiser to the GUI layer. The field it sets is what makes Close forward to that
        /// customiser instead of closing the shop.
        /// </summary>
        public void OpenShirtChanger(int price) {
            //disable buttons
            ComponentsEnabled = false;
            Selection?.Unselect();

            ShirtChanger = new ShirtChanger(Game, this, price);
            Game.Layer_GUI.AddChild(ShirtChanger);
        }
        /// <summary>
        /// Hats and facewear share the HatCustomiser field and differ only in the final flag, false
        /// here for a hat.
        /// </summary>
        public HatCustomiser OpenHatCustomiser(int hat, int price) {
            //disable buttons
            ComponentsEnabled = false;
            Selection?.Unselect();

            HatCustomiser = new HatCustomiser(Game, this, Game.Players[PlayerNo].Character as Rupert, Game.Players[PlayerNo].SaveData, hat, price, false);
            Game.Layer_GUI.AddChild(HatCustomiser);
            return HatCustomiser;
        }
        /// <summary>
        /// Same as OpenHatCustomiser but passes true, so the customiser works on facewear; only one
        /// of the two can be referenced at a time.
        /// </summary>
        public HatCustomiser OpenFacewearCustomiser(int facewear, int price) {
            //disable buttons
            ComponentsEnabled = false;
            Selection?.Unselect();

            HatCustomiser = new HatCustomiser(Game, this, Game.Players[PlayerNo].Character as Rupert, Game.Players[PlayerNo].SaveData, facewear, price, true);
            Game.Layer_GUI.AddChild(HatCustomiser);
            return HatCustomiser;
        }
        /// <summary>
        /// Hands the customiser the shopper's number, character, save data and this shop, along
        /// with the price.
        /// </summary>
        public void OpenCharacterCustomiser(int price) {
            //disable buttons
            ComponentsEnabled = false;
            Selection?.Unselect();

            CharacterCustomiser = new CharacterCustomiser(Game, PlayerNo, Game.Players[PlayerNo].Character as Rupert, Game.Players[PlayerNo].SaveData, this, price);
            Game.Layer_GUI.AddChild(CharacterCustomiser);
        }
    }
}
