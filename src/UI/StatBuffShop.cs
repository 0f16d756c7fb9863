/*
 * A modal overlay inside the perk shop where one player spends money to raise six stats, each
 * shown as a row of twenty bars. StatBuffShop dims the screen, slides a panel down from above,
 * disables and hides the parent PerkShop's own buttons, and adds one StatBuffUI per stat, linked
 * for up/down navigation with the close button to their right. Update eases the backdrop alpha,
 * the panel and each row toward target values every frame. Close reverses those targets, and the
 * shop removes itself once it is fully faded and the panel has reached its target.
 * StatBuffUI.Activate charges the price, raises the level, refreshes the HUDs and save data, and
 * sends the new level to other networked clients.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class StatBuffShop : UserInterface
    {
        public PerkShop PerkShop;

        public AnimatedSprite Back;
        RectangleShape Grey;
        Button Button_Close;

        /// <summary>
        /// Alpha that Update eases the backdrop toward: 140 normally, 180 when the shop is locked,
        /// and 0 once Close runs.
        /// </summary>
        byte GreyAlphaTarget = 140;

        /// <summary>
        /// Y that the panel eases toward. AddStatBuff also derives row positions from it, so it
        /// must be computed before any row is added.
        /// </summary>
        public float BackYTarget = 3;

        /// <summary>
        /// Once set, further Close calls return early, rows move at CloseSpeed, and Update removes
        /// the shop when the fade and the slide have both finished.
        /// </summary>
        public bool Closing = false;
        
        private DisplayObject PromptLayer;
        private ControlTutorial ControlPromptClose;

        private List<StatBuffUI> StatBuffUIs;

        /// <summary>
        /// The index in this list is the stat number: it is paired with the save-data fields in
        /// SetupGraphics and passed to Perks.SetStat and the network message.
        /// </summary>
        public static List<StatBuffInfo> StatBuffList;

        TextOutlined LockedText;

        const int CLOSE = 0;

        /// <summary>
        /// Locked mode disables every row, draws the grey layer over the panel, and leaves only the
        /// close button selectable.
        /// </summary>
        bool GreyedOut = false;
        
        public StatBuffShop(PerkShop perkShop, bool greyOut = false) : base(perkShop.Game)
        {
            PerkShop = perkShop;

            CloseOnEsc = true;

            MainPlayerJoystickID = GetJoystickID(perkShop.PlayerNo);
            MainPlayerNo = GetPlayerNo(MainPlayerJoystickID);

            // No price is passed, so every entry uses the default 500, which matches the
            // hard-coded "500" label on the price tag.
            StatBuffList = new List<StatBuffInfo>() { 
                new StatBuffInfo(Language.UI_STATBUFF_1_NAME, Language.UI_STATBUFF_1_DESC, "s1", "Blue"),
                new StatBuffInfo(Language.UI_STATBUFF_2_NAME, Language.UI_STATBUFF_2_DESC, "s2", "Blue"),
                new StatBuffInfo(Language.UI_STATBUFF_3_NAME, Language.UI_STATBUFF_3_DESC, "s3", "Blue"),
                new StatBuffInfo(Language.UI_STATBUFF_4_NAME, Language.UI_STATBUFF_4_DESC, "s4", "Purple"),
                new StatBuffInfo(Language.UI_STATBUFF_5_NAME, Language.UI_STATBUFF_5_DESC, "s5", "Orange"),
                new StatBuffInfo(Language.UI_STATBUFF_6_NAME, Language.UI_STATBUFF_6_DESC, "s6", "Yellow")
            };

            // This must be set before SetupGraphics, because it decides the layer order and
            // whether the rows are enabled.
            GreyedOut = greyOut;
            SetupGraphics();
        }
        
        public override void SetupGraphics(bool recreated = false)
        {
            // Without a perk shop or a valid player, nothing is built.
            if (PerkShop == null || PerkShop.PlayerNo == -1)
                return;

            if (recreated)
                Clear();

            // Pushes the perk shop's two menu buttons just below the bottom edge. Close brings
            // them back to Size.Y - 84 and turns its components back on.
            PerkShop.ComponentsEnabled = false;
            PerkShop.StatBuffShopButtonTargetY = Game.Size.Y + 2f;
            PerkShop.HatBuffMenuButtonTargetY = Game.Size.Y + 2f;

            // The backdrop starts fully transparent and Update fades it in.
            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y))
            {
                FillColor = new Color(0, 0, 0, 0)
            };

            // Normally the grey layer goes in before the panel, so it darkens only what lies
            // behind. In locked mode it is added later, on top.
            if (!GreyedOut)
                AddChild(Grey);
            
            Back = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/statBuffBack.xml");
            // The panel is centred horizontally for a width of 726 and starts 900 px above the
            // screen.
            Back.Position = new Vector2f((Game.Size.X - 726) / 2f, -900);
            // Vertically centres a panel 905 px tall. For example, with a height of 1080 this
            // gives ceil(87.5) = 88.
            BackYTarget = (float)Math.Ceiling((Game.Size.Y - 905) / 2f);

            AddChild(Back);

            TextOutlined title = new TextOutlined(Language.UI_STATBUFF.ToUpper(),
                Language.FONT == 0 ? Fonts.Grobold : Fonts.Default, 48, 5, new Vector2f(0, 3));
            FloatRect titleBounds = title.GetLocalBounds();

            title.Color = new Color(225, 221, 218);
            title.OutlineColour = new Color(39, 31, 21);
            title.Position = new Vector2f(350 - titleBounds.Width / 2, 30);

            // Shrinks the title one point at a time, re-centring it on x = 350, until its right
            // edge ends before 525. For example, a width of 400 puts it at x = 150 with its edge
            // at 550, so it shrinks.
            while (title.X + titleBounds.Width >= 525)
            {
                title.CharacterSize--;
                titleBounds = title.GetLocalBounds();
                title.Position = new Vector2f(350 - titleBounds.Width / 2, 30);
            }

            Back.AddChild(title);

            AnimatedSprite priceTag = Graphics.GetAnimatedSprite(PerkShop.Game, "gui/menu/shop/priceTag.xml");
            priceTag.Position = new Vector2f(620, 77);
            Back.AddChild(priceTag);

            TextOutlined price = new TextOutlined("500", Fonts.ComicBook, 24, 2, new Vector2f(0, 1.5f));
            FloatRect priceBounds = price.GetLocalBounds();
            price.Position = new Vector2f(priceTag.X - priceBounds.Width / 4,
                priceTag.Y - priceBounds.Height / 2 - 1);
            Back.AddChild(price);
            price.OutlineColour = new Color(25, 21, 5);

            // Splits the localised price caption at its first newline. Without a newline, the
            // whole text goes on one line and the second part stays empty. The first line sits
            // above y = 40, offset by its height plus 4, and the second line sits at y = 40.
            int newLineIndex = Language.UI_STATBUFF_PRICE.IndexOf("\n");
            string textPrice1 = Language.UI_STATBUFF_PRICE.Substring(0, newLineIndex == -1 ? Language.UI_STATBUFF_PRICE.Length : newLineIndex);
            string textPrice2 = newLineIndex == -1 ? "" : Language.UI_STATBUFF_PRICE.Substring(newLineIndex + 1);

            TextOutlined textPerRank1 = new TextOutlined(textPrice1, Fonts.Default, 22, 2, new Vector2f(0, 1));
            priceBounds = textPerRank1.GetLocalBounds();
            textPerRank1.Position = new Vector2f(priceTag.X - priceBounds.Width / 2 + 1,
                40 - priceBounds.Height - 4);
            Back.AddChild(textPerRank1);
            textPerRank1.OutlineColour = new Color(25, 21, 5);

            if (textPrice2 != "")
            {
                TextOutlined textPerRank2 = new TextOutlined(textPrice2, Fonts.Default, 22, 2, new Vector2f(0, 1));
                priceBounds = textPerRank2.GetLocalBounds();
                textPerRank2.Position = new Vector2f(priceTag.X - priceBounds.Width / 2 + 1,
                    40);
                Back.AddChild(textPerRank2);
                textPerRank2.OutlineColour = new Color(25, 21, 5);
            }

            // buttons
            Button_Close = AddButton("gui/button/close.xml", CLOSE);
            Button_Close.SetScale(0.75f);
            // Anchored 10 px in from the panel's bottom-right corner. Afterwards, Update only
            // keeps its Y in step with the panel.
            Button_Close.Position = Back.Position + new Vector2f(Back.Width - 10, Back.Height - 10);

            // stat buffs
            StatBuffUIs = new List<StatBuffUI>();

            // Current levels come from save data, in the same order as StatBuffList.
            Perks perks = Game.Players[PerkShop.PlayerNo].SaveData.Perks;

            AddStatBuff(StatBuffList[0], perks.Stat_DamageResistance);
            AddStatBuff(StatBuffList[1], perks.Stat_MoveSpeed);
            AddStatBuff(StatBuffList[2], perks.Stat_LeapDistance);
            AddStatBuff(StatBuffList[3], perks.Stat_MeleeDamage);
            AddStatBuff(StatBuffList[4], perks.Stat_ProjectileDamage);
            AddStatBuff(StatBuffList[5], perks.Stat_MoneyMagnet);

            // Down from the last row leads to the close button, and up or left from the close
            // button leads back to it. Together with ComponentRight set on each row, this closes
            // the navigation loop.
            StatBuffUIs[StatBuffUIs.Count - 1].ComponentDown = Button_Close;
            Button_Close.ComponentUp = StatBuffUIs[StatBuffUIs.Count - 1];
            Button_Close.ComponentLeft = StatBuffUIs[StatBuffUIs.Count - 1];
            
            // In locked mode the rows are disabled, so focus starts on the close button.
            SelectionDefault = GreyedOut ? Button_Close : StatBuffUIs[0];

            if (GreyedOut)
            {
                GreyAlphaTarget = 180;
                
                // Added after the panel and rows so that it covers them. The close button is then
                // raised above it so it stays visible and usable.
                AddChild(Grey);
                MoveChildToTop(Button_Close);
                
                LockedText = new TextOutlined(Language.UI_STATBUFF_LOCKED,
                    Fonts.Default, 40, 2, new Vector2f(0, 2));
                FloatRect titleBounds2 = LockedText.GetLocalBounds();

                // Placed 50 px right of centre and tilted 40 degrees. Update keeps its Y following
                // the panel.
                LockedText.Position = new Vector2f((Game.Size.X - titleBounds2.Width) / 2 + 50,
                    Back.Y + Back.Height / 2 + 100);
                LockedText.Rotation = -40;

                AddChild(LockedText);
            }
            
            PromptLayer = new DisplayObject();
            AddChild(PromptLayer);

            // Shows the player's cancel-control prompt near the close button's corner. The
            // VisibleChange handler then hides the button whenever the prompt is visible.
            ControlPromptClose = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[PerkShop.PlayerNo].Control_Cancel,
                new Vector2f(Back.X + (Back.Width - 30) - 8, Back.Y + (Back.Height - 30)), PromptLayer, true,
                true, true, PerkShop.PlayerNo);
            ControlPromptClose.VisibleChange += OnControlPromptVisibleChange;

            // The clickable close button appears only when the last input was not a joystick, and
            // only for player 0 or outside local multiplayer.
            Button_Close.Enabled = !Game.TouchedJoystickLast && (PerkShop.PlayerNo == 0 || !Game.LocalMultiplayer);
            Button_Close.Visible = Button_Close.Enabled;
            
            // A default is focused unless the mouse was used last. A second local player always
            // gets focus, because their rows ignore the mouse.
            if (!Game.TouchedMouseLast || (Game.LocalMultiplayer && PerkShop.PlayerNo != 0))
                SelectionDefault.Select(MainPlayerJoystickID);
        }

        /// <summary>
        /// Keeps the close button and the cancel prompt mutually exclusive. The null check covers
        /// events that arrive after Close has cleared the prompt.
        /// </summary>
        void OnControlPromptVisibleChange(object obj, EventArgs e)
        {
            if (ControlPromptClose == null)
                return;
            
            Button_Close.Enabled = !ControlPromptClose.Visible;
            Button_Close.Visible = Button_Close.Enabled;
        }
        
        public override void Close(bool esc = false)
        {
            // Stops a second close request, such as Esc and the close button together, from
            // repeating the teardown.
            if (Closing)
                return;

            base.Close(esc);

            if (Selection != null)
                Selection.Unselect();

            PerkShop.PerkInfo.Hide();

            PerkShop.ComponentsEnabled = true;
            PerkShop.StatBuffShopButtonTargetY = Game.Size.Y - 84f;
            PerkShop.HatBuffMenuButtonTargetY = Game.Size.Y - 84f;

            // Deinitialises and drops every input component so no input reaches the rows during
            // the exit animation. StatBuffUIs still holds the rows, so Update keeps moving them.
            ComponentsEnabled = false;

            foreach (UserInterfaceComponent c in Components)
                c.Deinit();

            Components.Clear();

            // Reverses the animations: the panel heads back to -900 and the backdrop to 0, while
            // each row drops by one screen height.
            BackYTarget = -900;
            GreyAlphaTarget = 0;
            Closing = true;

            foreach (StatBuffUI ui in StatBuffUIs)
                ui.TargetY -= Game.Size.Y;

            if (ControlPromptClose != null)
            {
                Game.ControlTutorials.RemovePrompt(ControlPromptClose);
                ControlPromptClose = null;
            }
            
            // Returns focus to the perk shop's stat-buff button unless the mouse was used last.
            if (PerkShop != null && !Game.NavigatedUIWithMouseLast)
                PerkShop.StatBuffShopButton.Select(MainPlayerJoystickID);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Fades the backdrop toward its target at a rate of 6 scaled by dt.
            if (Grey.FillColor.A != GreyAlphaTarget)
                Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 6f * dt, true, 1f, false));

            if (Back.Y != BackYTarget)
            {
                // The panel moves at 20 × dt. The close button, prompt and locked text copy only
                // its Y, since X never changes.
                Back.Y = Utils.LinearInterpolate(Back.Y, BackYTarget, 20f * dt);
                Button_Close.Y = Back.Y + Back.Height - 10;

                if (ControlPromptClose != null)
                    ControlPromptClose.Y = Back.Y + (Back.Height - 30);

                if (LockedText != null)
                    LockedText.Y = Back.Y + Back.Height / 2 + 100;

            }

            // Uses exact equality, so both the fade and the slide must land precisely on their
            // targets before the shop is removed.
            if (Closing && Grey.FillColor.A == 0 && Back.Y == BackYTarget)
                Parent.RemoveChild(this);

            foreach (StatBuffUI ui in StatBuffUIs)
            {
                // Each row has its own speed, so the rows arrive in a staggered order.
                if (ui.Y != ui.TargetY)
                    ui.Y = Utils.LinearInterpolate(ui.Y, ui.TargetY, (Closing ? ui.CloseSpeed : ui.OpenSpeed) * dt);
            }
        }

        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            switch (id)
            {
                case CLOSE:
                    Close();
                    break;
            }
        }

        public override void OnSelectionChange(UserInterfaceComponent component)
        {
            base.OnSelectionChange(component);

            // The info popup describes a row, so it is hidden when focus moves to the close
            // button.
            if (component == Button_Close)
                PerkShop.PerkInfo.Hide();
        }

        /// <summary>
        /// Builds the row at index n = current count. It starts 200·n px lower than its slot minus
        /// one screen height, so it begins above the screen, and it settles at 120·n spacing. For
        /// example, row 2 targets BackYTarget + 335 and starts at BackYTarget + 495 − Size.Y.
        /// </summary>
        public void AddStatBuff(StatBuffInfo info, int level = 0)
        {
            StatBuffUI ui = new StatBuffUI(this, info, StatBuffUIs.Count, level)
            {
                Position = new Vector2f(Back.X + 50, BackYTarget + 95f + 200 * StatBuffUIs.Count - Game.Size.Y),
                TargetY = BackYTarget + 95f + 120 * StatBuffUIs.Count
            };

            // Disabled rows make Select, Unselect and Activate return at once.
            if (GreyedOut)
                ui.Enabled = false;

            // A non-primary local player's rows ignore the mouse.
            if (PerkShop.PlayerNo != 0 && Game.LocalMultiplayer)
                ui.MouseEnabled = false;
            
            // Row 0 opens at 10 and closes at 30, while row 5 opens at 20 and closes at 20, so
            // later rows open faster and close slower.
            ui.OpenSpeed += 2 * StatBuffUIs.Count;
            ui.CloseSpeed -= 2 * StatBuffUIs.Count;

            // Links this row below the previous one, in both directions.
            if (StatBuffUIs.Count != 0)
            {
                ui.ComponentUp = StatBuffUIs[StatBuffUIs.Count - 1];
                StatBuffUIs[StatBuffUIs.Count - 1].ComponentDown = ui;
            }

            ui.ComponentRight = Button_Close;

            // Added as a child for drawing, to StatBuffUIs for animation, and to Components for
            // input.
            AddChild(ui);
            StatBuffUIs.Add(ui);
            Components.Add(ui);
        }
    }

    /// <summary>
    /// One purchasable stat row: a coloured box, an icon, a bright icon with a frame glow shown
    /// while selected, the stat name, and twenty rank bars.
    /// </summary>
    class StatBuffUI : Button
    {
        public StatBuffInfo Info;
        public int Level;

        public int StatBuffNo;

        public StatBuffShop StatBuffShop;

        public AnimatedSprite Back;
        public AnimatedSprite Icon;
        public AnimatedSprite FrameGlow;
        public AnimatedSprite IconOver;

        TextOutlined TextName;

        List<AnimatedSprite> Bars;

        /// <summary>
        /// Y that the shop's Update eases this row toward.
        /// </summary>
        public float TargetY = 0;

        public float OpenSpeed = 10f;
        public float CloseSpeed = 30f;

        public StatBuffUI(StatBuffShop statBuffShop, StatBuffInfo info, int id, int level) : base(statBuffShop, 2, id)
        {
            StatBuffShop = statBuffShop;

            Info = info;
            Level = level;

            StatBuffNo = id;

            Back = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/box" + info.BackColor + "Smaller.xml");
            AddChild(Back);

            Icon = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/icons/" + info.Icon + ".xml");
            AddChild(Icon);

            IconOver = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/iconsBright/" + info.Icon + ".xml");
            FrameGlow = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/boxFrameGlowSmaller.xml");
            // The glow goes in at index 0 under the bright icon, so it shows and hides together
            // with it.
            IconOver.AddChildAt(FrameGlow, 0);
            IconOver.Visible = false;
            AddChild(IconOver);

            TextName = new TextOutlined(info.Name, Fonts.Default, 32, 2.5f, new Vector2f(0, 2));
            // Raised 5 px when CHAR_WORD_WRAP is 1.
            TextName.Position = new Vector2f(130, 6 - (Language.CHAR_WORD_WRAP == 1 ? 5 : 0));
            TextName.Color = new Color(223, 221, 216);
            TextName.OutlineColour = new Color(38, 32, 20);

            AddChild(TextName);

            Bars = new List<AnimatedSprite>();

            // Frame 3 marks an owned rank and frame 1 an empty one, while frame 2 highlights the
            // next rank on selection. For example, level 3 fills bars 0 to 2.
            for (int i = 0; i < 20; i++)
            {
                AnimatedSprite bar = Graphics.GetAnimatedSprite(Game, "gui/menu/shop/upgradeBar.xml");
                bar.Position = new Vector2f(125 + 24 * i, 40);
                bar.GotoAndStop(Level > i ? 3 : 1);
                AddChild(bar);

                Bars.Add(bar);
            }

            // Set from the row's final slot rather than its starting position. Select also uses
            // its Top to align the info popup.
            HitRect = new FloatRect(StatBuffShop.Back.X + 50,
                StatBuffShop.BackYTarget + 95f + 120 * id, 610, 115);

            // Emptied because Activate plays its own purchase or refusal sound.
            SFX_Activate = "";
        }

        public void SetLevel(int level)
        {
            Level = level;

            for (int i = 0; i < 20; i++)
                Bars[i].GotoAndStop(level > i ? 3 : 1);
        }

        public override void Select(int joystickID = -1)
        {
            if (!Enabled)
                return;

            base.Select(joystickID);

            IconOver.Visible = true;

            // Highlights the bar for the next rank to buy. A maxed row has no such bar.
            if (Level < 20 && Level > -1)
                Bars[Level].GotoAndStop(2);

            // Opens the info popup to the right of the panel. The buy flag is set only when the
            // row is below 20, enabled and affordable, and the last argument is true when the
            // popup was not already showing.
            if (StatBuffShop.PerkShop.PlayerNo >= 0 && StatBuffShop.PerkShop.PlayerNo < Game.Players.Count)
                StatBuffShop.PerkShop.PerkInfo.Show(new Vector2f(StatBuffShop.Back.X + 670, HitRect.Top), Info.Name, Info.Description,
                    Level < 20 && Enabled &&  Game.Players[StatBuffShop.PerkShop.PlayerNo].Money >= Info.PricePerRank,
                    !StatBuffShop.PerkShop.PerkInfo.Visible);
        }

        public override void Unselect(int joystickID = -1)
        {
            if (!Enabled)
                return;

            base.Unselect(joystickID);

            IconOver.Visible = false;

            if (Level < 20)
                Bars[Level].GotoAndStop(1);
        }

        public override void Activate(int joystickID = -1)
        {
            if (!Enabled)
                return;

            base.Activate(joystickID);

            // If the row is maxed or the player cannot afford it, only a refusal sound plays.
            if (Level >= 20 || Game.Players[StatBuffShop.PerkShop.PlayerNo].Money < Info.PricePerRank)
            {
                Audio.PlaySound("gui/SFX_MenuNegative.ogg", 2, 2, 0.05f);
                return;
            }
            
            // Charges the player, refreshes both money displays, raises the level, then writes the
            // money to save data and the level to the player's perks.
            Game.Players[StatBuffShop.PerkShop.PlayerNo].MoneyDec(Info.PricePerRank);

            StatBuffShop.PerkShop.PlayerHUD.SetMoney(Game.Players[StatBuffShop.PerkShop.PlayerNo].Money);

            if (Game.HUD != null)
                Game.HUD.UpdatePlayersMoney(StatBuffShop.PerkShop.PlayerNo);

            SetLevel(Level + 1);

            Game.Players[StatBuffShop.PerkShop.PlayerNo].SaveData.Money = Game.Players[StatBuffShop.PerkShop.PlayerNo].Money;
            Game.Players[StatBuffShop.PerkShop.PlayerNo].Perks.SetStat(StatBuffNo, Level);

            // Sends a byte 1, the stat number and the level to the other clients. Levels never
            // exceed 20, so they fit in a byte.
            if (Game.Multiplayer && Game.Conn.Clients.Count > 1)
            {
                Lidgren.Network.NetBuffer msg = Game.Conn.CreateMessage(Network.DataMessageType.UpdatePlayerSaveData);
                msg.Write((byte) 1);
                msg.Write((byte) StatBuffNo);
                msg.Write((byte) Level);

                Game.Conn.SendMessageTo(msg, Game.Conn.GetClients(false, Game.Conn.Client));
            }
                    
            // Rupert recomputes his perk effects after a stat changes.
            if (Game.Players[StatBuffShop.PerkShop.PlayerNo].Character is Rupert)
                (Game.Players[StatBuffShop.PerkShop.PlayerNo].Character as Rupert).UpdatePerks();

            if (Game.HUD != null)
                Game.HUD.UpdatePlayerHUD(false);

            Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, 0.6f);

            // If the pointer is still over the row, the highlight moves on to the new next bar.
            if (Over && Level < 20)
                Bars[Level].GotoAndStop(2);

            // The achievement is granted when this purchase maxes the row and MaxedOutStats
            // reports true.
            if (Game.SteamworksEnabled && Level >= 20 &&
                Game.Players[StatBuffShop.PerkShop.PlayerNo].Perks.MaxedOutStats())
            {
                Steamworks.SteamUserStats.SetAchievement("ALL_STAT_BUFFS");
                Steamworks.SteamUserStats.StoreStats();
            }
        }
    }

    /// <summary>
    /// Display and pricing data for one stat row.
    /// </summary>
    class StatBuffInfo
    {
        public string Name = "";
        public string Description = "";
        public int PricePerRank;
        public int No = -1;

        public string Icon;
        public string BackColor;

        /// <summary>
        /// The price per rank defaults to 500.
        /// </summary>
        public StatBuffInfo(string name, string description, string icon = "", string backColor = "", int pricePerRank = 500, int no = -1)
        {
            Name = name;
            Description = description;

            Icon = icon;

            PricePerRank = pricePerRank;

            BackColor = backColor;

            No = no;
        }
    }
}
