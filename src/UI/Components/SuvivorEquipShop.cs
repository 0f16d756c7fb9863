/*
 * Shows a scrollable shop list over a CharacterCustomiser, filled by shopType with hats, facewear
 * or one of three weapon lists, and equips what the player buys. The constructor adds rows through
 * AddShopItem, sizes the paper background from the height they accumulate, links the buttons into
 * a wrap-around navigation loop, adds control prompts and disables the customiser's components
 * until Close re-enables them. Clicks reach OnFunction, which calls ShopItem.Buy; the item's
 * Bought event reaches OnBoughtItem, which writes the choice to the customiser's SaveData, applies
 * it to the player and closes the shop. Update runs the scale-in/scale-out animation, slides row
 * parts, eases scrolling and removes the shop once its scale reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SFML.Window;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.UI.Components
{
    #region Survivor Equip Shop UI
    class SuvivorEquipShop : UserInterface
    {
        #region Properties & Fields

        //Shop stuff
        CharacterCustomiser CharEditor;
        /// <summary>
        /// Indexes Game.Players and the per-player control config throughout.
        /// </summary>
        public int PlayerNo;
        public List<ShopItem> ShopItems;
        /// <summary>
        /// Grows by 52 per added row; sets the background height in the constructor and the lowest
        /// scroll limit in Scroll.
        /// </summary>
        float ActualHeight = 0;
        /// <summary>
        /// Once set, selection and purchase handlers ignore input and slide animations speed up.
        /// </summary>
        public bool Closing = false;

        //Display
        Display.DisplayObject Main;
        /// <summary>
        /// Child of Main, so the background and close button scale with Main's open/close
        /// animation.
        /// </summary>
        Display.DisplayObject Main2;
        /// <summary>
        /// A direct child of this rather than of Main, so rows do not scale; while scrolling its Y
        /// follows Main.Y - 100.
        /// </summary>
        Display.DisplayObject ItemsLayer;
        /// <summary>
        /// Its Width places the close button and the close prompt.
        /// </summary>
        Display.AnimatedSprite BackTop;

        //Customise hat
        public HatCustomiser HatCustomiser; //sub window to replace both shop and character customiser windows
        public PlayerHUD PlayerHUD;

        //Open/Close animations
        float MainScaleY = 0.1f;
        /// <summary>
        /// Starts at 1.05 so the opening overshoots; Update switches it to 1 once reached, and
        /// Close sets it to 0.
        /// </summary>
        float MainScaleTarget = 1.05f;
        float MainScaleSpeed = 18.0f;

        //Scroll
        float ScrollTargetY = 0;
        /// <summary>
        /// Mouse Y at the previous drag step, used to turn drags into scroll deltas.
        /// </summary>
        float DragLastY = 0;
        bool MouseDown = false;
        /// <summary>
        /// Only shop types 0 and 1 scroll; for the others wheel, drag and selection scrolling do
        /// nothing.
        /// </summary>
        bool CanScroll = false;

        //Buttons
        Button Button_Close;
        ControlTutorial ControlPromptClose;
        ControlTutorial ControlPromptAccept;
        /// <summary>
        /// The accept prompt eases its Y toward this in Update as the selection moves between rows.
        /// </summary>
        float ControlPromptAcceptTargetY = 0;
        #endregion

        #region Methods
        public SuvivorEquipShop(Game game, CharacterCustomiser charEditor, int playerNo, int shopType)
            : base(game)
        {
            CharEditor = charEditor;
            PlayerNo = playerNo;
            ShopItems = new List<ShopItem>();
            // Resolves the joystick bound to this player, then the main player number from that
            // joystick.
            MainPlayerJoystickID = GetJoystickID(playerNo);
            MainPlayerNo = GetPlayerNo(MainPlayerJoystickID);
            CloseOnEsc = true;
            PlayerHUD = CharEditor.PlayerHUD;

            //Setup shop ui
            Main = new Display.DisplayObject();
            AddChild(Main);
            // Centres a 720x800 area, e.g. on 1920x1080 Main sits at (600, 140).
            Main.Position = new Vector2f((this.Game.Size.X - 720.0f) / 2, (this.Game.Size.Y - 800.0f) / 2);
            // Matching the current Y means no scroll happens at open.
            ScrollTargetY = Main.Y;

            Main2 = new Display.DisplayObject();
            Main.AddChild(Main2);

            //Setup display
            ItemsLayer = new Display.DisplayObject();
            AddChild(ItemsLayer);

            //Add shop items based of shop type, first add hats
            var ba = Game.Players[playerNo].SaveData.BuildUpgrades;
            // When ba.bu32 is set every row below is priced at 0.
            switch (shopType)
            {
                //Hats
                case 0:
                    // Row 0 is icon 0 with no name, enabled only while the player wears a hat.
                    AddShopItem(id: HubShop.Item.Hat, name: "", price: 0, icon: 0, enabled: CharEditor.Player.CurrentHat != 0);
                    // Hat i gets icon i + 1 and is enabled only when unlocked and not the hat
                    // currently worn, so the worn one cannot be bought again.
                    for (int i = 0; i < HubShop.Hats.Count; i++)
                        AddShopItem(
                            HubShop.Item.Hat,
                            HubShop.Hats[i].Name,
                            "",
                            (ba.bu32 ? 0 : 25),
                            i + 1,
                            (Game.Players[PlayerNo].SaveData.HatUnlocks[i]
                            && CharEditor.Player.CurrentHat != i + 1)
                        );
                    break;
                case 1:
                    AddShopItem(HubShop.Item.Facewear, name: "", price: 0, icon: 0, enabled: CharEditor.Player.CurrentFaceWear != 0);
                    for (int i = 0; i < HubShop.Facewear.Count; i++)
                        AddShopItem(HubShop.Item.Facewear, HubShop.Facewear[i].Name, "", (ba.bu32 ? 0 : 25), i + 1, (Game.Players[PlayerNo].SaveData.FacewearUnlocks[i] && CharEditor.Player.CurrentFaceWear != i + 1));
                    break;

                //Weapons
                case 2:
                    // Row count is 3 by default, 6 with ba.bu25, or the whole primary list with
                    // ba.bu26, which is checked first.
                    int len3 = 3; //hacky way to count as I've changed the order of the weapons
                    if (ba.bu26) len3 = HubShop.WeaponsPrimary.Count;
                    else if (ba.bu25) len3 = 6;
                    for (int i = 0; i < len3; i++)
                        AddShopItem(HubShop.Item.Weapon_Primary, HubShop.WeaponsPrimary[i].Name, "", (ba.bu32 ? 0 : (int)(HubShop.WeaponsPrimary[i].Price / 2.0f)), i + 1, (Game.Players[PlayerNo].SaveData.WeaponUnlocks_Primary[i] && CharEditor.Player.Weapon_SpecialID != i + 8));
                    break;
                case 3:
                    // Melee indices 0, 1, 4 and 5 are always offered; ba.bu28, ba.bu29 and ba.bu30
                    // append more, so rows follow this list's order rather than index order.
                    List<int> weaponsUnlocked = new List<int>() { 0, 1, 4, 5 };
                    if (ba.bu28)
                    {
                        weaponsUnlocked.Add(6);
                        weaponsUnlocked.Add(2);
                    }
                    if (ba.bu29)
                    {
                        weaponsUnlocked.Add(7);
                        weaponsUnlocked.Add(3);
                    }
                    if (ba.bu30)
                    {
                        weaponsUnlocked.Add(9);
                        weaponsUnlocked.Add(10);
                        weaponsUnlocked.Add(11);
                        weaponsUnlocked.Add(12);
                    }
                    for (int i = 0; i < weaponsUnlocked.Count; i++)
                    {
                        int si = weaponsUnlocked[i];
                        // Icon is si + 1 to match the melee ID compared against Weapon_MeleeID;
                        // melee keeps full price.
                        AddShopItem(HubShop.Item.Weapon_Melee, HubShop.WeaponsMelee[si].Name, "", (ba.bu32 ? 0 : HubShop.WeaponsMelee[si].Price), si + 1, (Game.Players[PlayerNo].SaveData.WeaponUnlocks_Melee[si] && CharEditor.Player.Weapon_MeleeID != si + 1));
                    }
                    break;
                case 4:
                    // Every sidearm is listed at half price, disabled when already equipped or
                    // locked.
                    for (int i = 0; i < HubShop.WeaponsSidearm.Count; i++)
                    {
                        AddShopItem(HubShop.Item.Weapon_Sidearm, HubShop.WeaponsSidearm[i].Name, "", (ba.bu32 ? 0 : (int)(HubShop.WeaponsSidearm[i].Price / 2.0f)), i + 1, (Game.Players[PlayerNo].SaveData.WeaponUnlocks_Sidearm[i] && CharEditor.Player.Weapon_SidearmID != i + 1));
                    }
                    break;
            }

            //Setup if can scroll
            CanScroll = (shopType == 0 || shopType == 1);

            //Add items bg
            float itemAreaHeight = ActualHeight - 630.0f;
            // Tall lists get a three-part paper whose middle stretches to ActualHeight - 630, e.g.
            // 15 rows give 780 - 630 = 150 px; 12 rows give -6 and use the single fixed back.
            if (itemAreaHeight > 1.0f)
            {
                BackTop = Display.Graphics.GetAnimatedSprite(Game, "gui/menu/paperTop.xml", true, true);
                Display.AnimatedSprite BackMid = Display.Graphics.GetAnimatedSprite(Game, "gui/menu/paperMid.xml", true, true);
                Display.AnimatedSprite backBot = Display.Graphics.GetAnimatedSprite(Game, "gui/menu/paperBot.xml", true, true);
                BackMid.Sprite.Texture.Smooth = false;
                Main2.AddChild(BackTop);
                Main2.AddChild(BackMid);
                Main2.AddChild(backBot);

                // The middle sprite is stretched by its Y scale to the extra height, and the
                // bottom piece starts 1 px before its end so the two overlap.
                BackMid.ScaleY = itemAreaHeight;
                BackMid.Y = BackTop.Y + 479;
                backBot.Y = BackMid.Y + BackMid.ScaleY - 1;
                // Matches the offset Update keeps while scrolling.
                ItemsLayer.Y = Main.Y - 100;
            }
            else
            {
                BackTop = Display.Graphics.GetAnimatedSprite(Game, "gui/menu/hubShop/back.xml", true, true);
                Main2.AddChild(BackTop);
                // Centres the rows in a 770 px area, e.g. 10 rows (520) start at Y 125.
                ItemsLayer.Y = (770 - ActualHeight) / 2;
            }
            //Setup close button
            Button_Close = AddButton("gui/button/close.xml", 1, Main2);
            Button_Close.SetScale(0.6f);
            Button_Close.Position = new Vector2f(BackTop.Width - 20, 12);
            // Indexing ShopItems[0] and the last item needs at least one row; together these links
            // make the close button and rows a wrap-around loop.
            Button_Close.ComponentDown = ShopItems[0].Button;
            Button_Close.ComponentUp = ShopItems[ShopItems.Count - 1].Button;
            Button_Close.ComponentLeft = ShopItems[0].Button;
            Button_Close.ComponentDown.ComponentUp = Button_Close;
            ShopItems[ShopItems.Count - 1].Button.ComponentDown = ShopItems[0].Button;
            SelectionDefault = ShopItems[0].Button;

            //Setup shop ui help returning
            List<int> keys = new List<int>(Game.Config.PlayerControls[PlayerNo].Control_Cancel);
            // Key code 58 is dropped from the prompt only when another key is also bound, so the
            // prompt never ends up empty.
            if (keys.Count > 1) keys.Remove(58);
            ControlPromptClose = Game.ControlTutorials.AddPrompt(keys, new Vector2f(), Main2, true, true, true, PlayerNo, true, "", Language.UI_FRONTEND_BACK);
            ControlPromptClose.Position = new Vector2f(BackTop.Width - 40f, 35f);

            //Setup accept
            keys = new List<int>(Game.Config.PlayerControls[PlayerNo].Control_AcceptUse);
            if (keys.Count > 1) keys.Remove(58);
            ControlPromptAccept = Game.ControlTutorials.AddPrompt(keys, new Vector2f(), ItemsLayer, true, true, true, PlayerNo, true, "", Language.UI_FRONTEND_ACCEPT);
            ControlPromptAccept.Visible = false;
            // Placed 160 px right of the first row's price target; OnItemSelected moves it to
            // later rows.
            ControlPromptAccept.X = ShopItems[0].X + ShopItems[0].PriceTargetX + 160;
            ControlPromptAccept.Y = ShopItems[0].Y + 25;
            ControlPromptAcceptTargetY = ControlPromptAccept.Y;

            //Events
            ControlPromptClose.VisibleChange += OnControlPromptCloseVisibleChange;
            // The close button starts enabled only for player 0 or single player, and not when a
            // joystick was used last; OnControlPromptCloseVisibleChange keeps it in step
            // afterwards.
            Button_Close.Enabled = (PlayerNo == 0 || !Game.LocalMultiplayer) && !Game.TouchedJoystickLast;
            Button_Close.Visible = Button_Close.Enabled;

            // The customiser and both colour setters stay disabled until Close restores them.
            CharEditor.ComponentsEnabled = false;
            CharEditor.ColourSetter.ComponentsEnabled = false;
            CharEditor.HairColourSetter.ComponentsEnabled = false;
        }
        public override void OnAdded()
        {
            base.OnAdded();

            // Handlers are attached to the window here and detached in OnRemoved, so none stay
            // attached after removal.
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }
        public override void OnRemoved()
        {
            base.OnRemoved();

            Game.Window.MouseWheelScrolled -= OnMouseWheelMoved;
            Game.Window.MouseButtonPressed -= OnMouseButtonPressed;
            Game.Window.MouseButtonReleased -= OnMouseButtonReleased;

            // Prompts live in the shared ControlTutorials list, so they are removed from it and
            // nulled; later handlers check for null.
            if (ControlPromptClose != null)
            {
                Game.ControlTutorials.RemovePrompt(ControlPromptClose);
                ControlPromptClose = null;
            }
            if (ControlPromptAccept != null)
            {
                Game.ControlTutorials.RemovePrompt(ControlPromptAccept);
                ControlPromptAccept = null;
            }
        }
        protected override void OnNewWindow(object sender, EventArgs e)
        {
            base.OnNewWindow(sender, e);

            // Re-attaches the mouse handlers to the current Game.Window.
            Game.Window.MouseWheelScrolled += OnMouseWheelMoved;
            Game.Window.MouseButtonPressed += OnMouseButtonPressed;
            Game.Window.MouseButtonReleased += OnMouseButtonReleased;
        }
        public override void Close(bool esc = false)
        {
            base.Close(esc);

            Closing = true;
            // Update shrinks Main toward 0 and removes the shop when it gets there.
            MainScaleTarget = 0;

            foreach (var i in ShopItems) i.Close();
            CharEditor.ComponentsEnabled = true;
            // Colour setters get input back only when they are visible.
            CharEditor.ColourSetter.ComponentsEnabled = CharEditor.ColourSetter.Visible;
            CharEditor.HairColourSetter.ComponentsEnabled = CharEditor.HairColourSetter.Visible;
            CharEditor.ToggleOverGrey(false);
        }
        public override void Update(float dt)
        {
            base.Update(dt);

            //Open/close animation
            if (Main.ScaleX != MainScaleTarget)
            {
                // Closing eases only the scale, at 30 per second of dt; opening eases at
                // MainScaleSpeed while MainScaleY steps from 0.1 toward 1 at 5 per second, so
                // after 0.1 s the Y scale is 0.6 times the X scale.
                if (Closing)
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, 30 * dt, true, 0.005f));
                else
                {
                    Main.SetScale(Utils.LinearInterpolate(Main.ScaleX, MainScaleTarget, MainScaleSpeed * dt, true, 0.005f));
                    MainScaleY = Utils.StepTo(MainScaleY, 1, 5.0f * dt);
                    Main.ScaleY = Main.ScaleX * MainScaleY;
                }

                // Recentres Main for its scaled size and resets ScrollTargetY so scrolling does
                // not fight the animation.
                Main.Position = new Vector2f((this.Game.Size.X - 720.0f * Main.ScaleX) / 2, (this.Game.Size.Y - 800.0f * Main.ScaleY) / 2);
                ScrollTargetY = Main.Y;
            }
            else if (MainScaleTarget == 1.05f)
            {
                // After the 1.05 overshoot is reached, Main settles back to 1 at a slower speed of
                // 8.
                MainScaleTarget = 1;
                MainScaleSpeed = 8;
            }
            // Removal waits until ScaleX is exactly 0, and the return skips the rest of that
            // frame.
            if (Closing && Main.ScaleX == 0)
            {
                Parent?.RemoveChild(this);
                HatCustomiser = null;
                return;
            }

            //Go through items move items
            foreach (var i in ShopItems)
            {
                // Row backgrounds and price tags slide toward their targets, faster while closing.
                if (i.Back.X != i.BackTargetX)
                    i.Back.X = Utils.LinearInterpolate(i.Back.X, i.BackTargetX, (Closing ? 20 : 8) * dt);

                if (i.PriceBack.X != i.PriceTargetX)
                    i.PriceBack.X = Utils.LinearInterpolate(i.PriceBack.X, i.PriceTargetX, (Closing ? 20 : 8) * dt);
            }

            //Move the main component
            if (Main.Y != ScrollTargetY && CanScroll)
            {
                // Rows follow Main with the same 100 px offset set in the constructor.
                Main.Y = Utils.LinearInterpolate(Main.Y, ScrollTargetY, 10 * dt);
                ItemsLayer.Y = Main.Y - 100;

                // Rows move under a still mouse, so each button re-runs its hover check.
                if (Game.TouchedMouseLast)
                {
                    for (int i = 0; i < Components.Count; i++)
                        if (Components[i] is Button) (Components[i] as Button).OnMouseMoved(null, null);
                }
            }

            //Move control prompts
            if (ControlPromptAccept != null)
            {
                if (ControlPromptAccept.Y != ControlPromptAcceptTargetY)
                    ControlPromptAccept.Y = Utils.LinearInterpolate(ControlPromptAccept.Y, ControlPromptAcceptTargetY, 20 * dt);
            }
        }

        /// <summary>
        /// Adds a new shop item to the menu
        /// </summary>
        public void AddShopItem(HubShop.Item id = HubShop.Item.None, string name = "", string description = "", int price = 0, int icon = 0, bool enabled = true, string subDescription = "")
        {
            // animOffset staggers each row's animation by 50 per earlier row.
            ShopItem newItem = new ShopItem(Game, PlayerNo, this, id: id, name: name, description: description, price: price, icon: icon, animOffset: ShopItems.Count * 50, subDescription: subDescription, buyingForSurvivor: true);
            // Rows are 48 px apart, e.g. the fourth (Count 3) sits at Main.Y + 184, while
            // ActualHeight grows by 52 per row.
            newItem.Position = new Vector2f(Main.X + 44, Main.Y + 40 + (48 * ShopItems.Count));
            // Function id 2 routes clicks to OnFunction's buy branch.
            newItem.Button = AddButton(newItem, 2, newItem, ShopItems.Count);
            newItem.Button.TintOnHover = false;
            // Hit area covers the whole 624x46 row, not just its graphic.
            newItem.Button.HitRect = new FloatRect(0, 0, 624, 46);
            newItem.Button.OnSelected += OnItemSelected;
            newItem.Button.OnUnselected += OnItemUnselected;
            if (Game.LocalMultiplayer && PlayerNo > 0) newItem.Button.MouseEnabled = false;
            // Each new row links up to the previous one and back, forming the chain the close
            // button later closes into a loop.
            if (ShopItems.Count > 0)
            {
                newItem.Button.ComponentUp = ShopItems[ShopItems.Count - 1].Button; //link buttons
                newItem.Button.ComponentUp.ComponentDown = newItem.Button;
            }
            newItem.Enabled = enabled;
            newItem.Bought += OnBoughtItem;
            ItemsLayer.AddChild(newItem);
            ShopItems.Add(newItem);
            ActualHeight += 52;
        }

        /// <summary>
        /// Function for buttons, do not call directly
        /// </summary>
        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            // While a hat customiser is open, any button function only closes it.
            if (HatCustomiser != null)
            {
                HatCustomiser.Close(false);
                return;
            }

            base.OnFunction(id, joystickID, args);

            if (id == 1) //shop ui close button
                Close(false);
            else if (id == 2) //shop item click
            {
                // args[0] must be the clicked ShopItem; disabled rows (locked or already equipped)
                // ignore the click.
                ShopItem curItem = args[0] as ShopItem;
                if (curItem.Enabled) curItem.Buy();
            }
        }
        private void OnBoughtItem(object sender, ButtonEventArgs e)
        {
            // Ignores purchases while closing, without a player, or when args[0] is not the int
            // chosen index.
            if (Closing || CharEditor?.Player == null || e.Args == null || !(e.Args[0] is int)) return;

            //Equip bought item
            switch ((HubShop.Item)e.ID)
            {
                case HubShop.Item.Hat:
                    // SaveData and the live player are both updated so the choice persists and
                    // shows at once.
                    CharEditor.SaveData.Hat = (int)e.Args[0];
                    CharEditor.Player.ChangeHat((int)e.Args[0], true);
                    break;
                case HubShop.Item.Facewear:
                    CharEditor.SaveData.Facewear = (int)e.Args[0];
                    CharEditor.Player.ChangeFacewear((int)e.Args[0], true);
                    break;
                case HubShop.Item.Weapon_Primary:
                    CharEditor.SaveData.Weapon_SpecialID = (int)e.Args[0];
                    CharEditor.Player.ChangeSpecialWeapon((int)e.Args[0], true, true);
                    break;
                case HubShop.Item.Weapon_Sidearm:
                    CharEditor.SaveData.Weapon_SidearmID = (int)e.Args[0];
                    CharEditor.Player.ChangeSidearm((int)e.Args[0], true);
                    // After a sidearm change, ToggleWeapon runs when a special weapon is set.
                    if (CharEditor.SaveData.Weapon_SpecialID > 0) CharEditor.Player.ToggleWeapon();
                    break;
                case HubShop.Item.Weapon_Melee:
                    CharEditor.SaveData.Weapon_MeleeID = (int)e.Args[0];
                    CharEditor.Player.ChangeMeleeWeapon((int)e.Args[0], true);
                    break;
            }
            // Any purchase checks the survivor upgrade achievement in a base defence level, then
            // closes the shop.
            if (Game.Level is Levels.BaseDefenceLevel) ((Game.Level as Levels.BaseDefenceLevel)).CheckSurvivorUpgradeAchiev();
            Close(false);
        }
        public void TakeMoney(int price)
        {
            // Free items cost nothing and play no sound.
            if (price == 0) return;
            // Money is reduced, the customiser's HUD and any game HUD refreshed, then the new
            // total copied into save data.
            Game.Players[PlayerNo].MoneyDec(price, true, false);
            CharEditor.PlayerHUD.SetMoney(Game.Players[PlayerNo].Money);
            if (Game.HUD != null) Game.HUD.UpdatePlayersMoney(PlayerNo);
            Game.Players[PlayerNo].SaveData.Money = Game.Players[PlayerNo].Money;
            Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, (price == 0 ? 0.2f : 0.4f));
        }

        /// <summary>
        /// Opens a new menu to customise the hat further (when a hat is clicked)
        /// </summary>
        public HatCustomiser OpenHatCustomiser(int hat, int price)
        {
            // Stored in HatCustomiser so OnFunction can close it; Update clears the field when the
            // shop is removed.
            ComponentsEnabled = false;
            Selection?.Unselect(-1);
            HatCustomiser = new HatCustomiser(Game, this, CharEditor.Player, CharEditor.SaveData, hat, price, false);
            Game.Layer_GUI.AddChild(HatCustomiser, true, true);
            return HatCustomiser;
        }
        public HatCustomiser OpenFacewearCustomiser(int facewear, int price)
        {
            ComponentsEnabled = false;
            Selection?.Unselect(-1);
            // Same as OpenHatCustomiser except the final true makes it a facewear customiser.
            HatCustomiser = new HatCustomiser(Game, this, CharEditor.Player, CharEditor.SaveData, facewear, price, true);
            Game.Layer_GUI.AddChild(HatCustomiser, true, true);
            return HatCustomiser;
        }

        /// <summary>
        /// Called when an item is selected with the menu selection system
        /// </summary>
        void OnItemSelected(object sender, ButtonEventArgs e)
        {
            if (Closing) return;
            // e.Args[1] is the row index; -1 means no row.
            int id = (int)e.Args[1];
            if (id == -1) return;
            ShopItems[id].Select();
            // The accept prompt shows only for joystick use or for non-first local players.
            if (Game.LocalMultiplayer && PlayerNo > 0 || Game.TouchedJoystickLast)
            {
                ControlPromptAccept.X = ShopItems[id].X + ShopItems[id].PriceTargetX + 160;
                // When the target is still 0 the prompt jumps straight to the row instead of
                // easing from elsewhere.
                if (ControlPromptAcceptTargetY == 0) ControlPromptAccept.Y = ShopItems[id].Y + 25;
                ControlPromptAcceptTargetY = ShopItems[id].Y + 25;
                ControlPromptAccept.Visible = true;
            }
            if (PlayerNo == 0 && CanScroll && !Game.TouchedMouseLast)
            {
                // For player 0 without the mouse, rows that go past Size.Y - 175 or above 208 on
                // screen are scrolled into view, e.g. with Size.Y 1080 a row at screen Y 950 sets
                // ScrollTargetY to 976 minus its Y.
                if (ItemsLayer.Y + ShopItems[id].Y > Game.Size.Y - 175) ScrollTargetY = Game.Size.Y - ShopItems[id].Y - 104;
                else if (ItemsLayer.Y + ShopItems[id].Y < 208) ScrollTargetY = -(ShopItems[id].Y - 104);
            }
        }

        /// <summary>
        /// Called when an item is unselected with the menu selection system
        /// </summary>
        void OnItemUnselected(object sender, ButtonEventArgs e)
        {
            int id = (int)e.Args[1];
            if (id == -1) return;
            ShopItems[id].Unselect();
            if (ControlPromptAccept != null) ControlPromptAccept.Visible = false;
        }

        /// <summary>
        /// Called when the control prompt for Closing gets change visibility, used to hide the close button when just using controls
        /// </summary>
        void OnControlPromptCloseVisibleChange(object obj, EventArgs e)
        {
            if (ControlPromptClose == null) return;
            // The close button shows only while the close prompt is hidden.
            Button_Close.Enabled = !ControlPromptClose.Visible;
            Button_Close.Visible = Button_Close.Enabled;
        }


        /// <summary>
        /// When the mouse is scrolled
        /// </summary>
        void OnMouseWheelMoved(object sender, MouseWheelScrollEventArgs e)
        {
            if (!ComponentsEnabled) return;
            // One wheel notch scrolls 20 px.
            Scroll(e.Delta * 20);
        }

        /// <summary>
        /// Handle scrolling
        /// </summary>
        public void Scroll(float amount)
        {
            if (!CanScroll) return;
            // ScrollTargetY is clamped between Size.Y - 100 - ActualHeight and the centred top
            // (Size.Y - 800) / 2, e.g. with Size.Y 1080 and ActualHeight 1040 the range is -60 to
            // 140.
            if (ScrollTargetY + amount >= (Game.Size.Y - 800.0f) / 2) ScrollTargetY = (Game.Size.Y - 800.0f) / 2;
            else if (ScrollTargetY + amount <= -ActualHeight + (float)Game.Size.Y - 100)
                ScrollTargetY = -ActualHeight + (float)Game.Size.Y - 100;
            else ScrollTargetY += amount;
        }
        protected override void OnMouseMoved(object sender, MouseMoveEventArgs e)
        {
            base.OnMouseMoved(sender, e);
            if (!CanScroll) return;

            if (MouseDown && ComponentsEnabled)
            {
                // Dragging scrolls only when the cursor is over 325 px from the screen centre,
                // outside the row area, so drags on rows do not scroll.
                if (Game.MousePos.X <= Game.Size.X / 2f - 325f || Game.MousePos.X >= Game.Size.X / 2f + 325f)
                    Scroll(Game.MousePos.Y - DragLastY);
                DragLastY = Game.MousePos.Y;
            }
        }
        protected virtual void OnMouseButtonPressed(object sender, MouseButtonEventArgs e = null)
        {
            // A press starts a drag only when not over a control; DragLastY is set only at the
            // start of the drag.
            if (!OverControl())
            {
                if (!MouseDown)
                    DragLastY = Game.MousePos.Y;
                MouseDown = true;
            }
        }
        protected virtual void OnMouseButtonReleased(object sender, MouseButtonEventArgs e = null)
        {
            MouseDown = false;
        }

        #endregion
    }
    #endregion
}
