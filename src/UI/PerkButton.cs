/*
 * A shop tile for one perk, built from stacked child sprites: a coloured box, an icon, a hidden
 * bright icon with a frame glow, a price tag with text, and a hidden tick. It also stores the
 * tree, branch, item and prerequisite links for the owning PerkShop. Buy charges the shop's
 * current player and marks the perk in that player's Perks. It then tells other clients in
 * multiplayer, applies any immediate effect, sets Own and calls PerkShop.UpdatePerkButtons. The
 * Enabled and Own setters both call UpdateCanAfford, so the price colour always follows price,
 * ownership, enabled state and the player's money.
 */
using System;
using System.Linq;

using SFML.Graphics;
using SFML.System;
using SFML.Window;

using Lidgren.Network;
using Steamworks;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Network;
using TALBETRA.UI;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class PerkButton : DisplayObject
    {
        /// <summary>
        /// Backing field for Enabled. It is set directly here, so the icon tint only changes once
        /// the setter runs.
        /// </summary>
        private bool _Enabled = true;

        private bool _Own = false;

        public int PerkNo;
        public string Description;
        public string Unlock;
        public int Price;

        /// <summary>
        /// All three start at -1 and are only assigned from outside this class.
        /// </summary>
        public int Tree = -1;
        public int Branch = -1;
        public int Item = -1;

        public bool LockedTier = false;

        public float TargetY = 0f;
        public float OpenSpeed = 12f, CloseSpeed = 30f;

        /// <summary>
        /// Prerequisite buttons come from the constructor, and null means none. This class only
        /// stores them.
        /// </summary>
        public PerkButton RequiredPerk;
        public PerkButton RequiredPerk2;

        public Button Button;

        /// <summary>
        /// Buy and UpdateCanAfford reach the current player and Game through this. Buy returns
        /// early when it is null.
        /// </summary>
        private PerkShop PerkShop;

        public AnimatedSprite Back, Icon, FrameGlow, IconOver;

        private AnimatedSprite PriceTag;

        private TextOutlined PriceText;

        private AnimatedSprite Tick;

        public PerkButton(PerkShop perkShop, string icon, string backColor, string name = "", string description = "", string unlock = "", int price = 0, PerkButton requirement = null, int perkNo = 0, PerkButton requirement2 = null)
        {
            PerkShop = perkShop;

            this.Name = name;
            this.Description = description;
            this.Unlock = unlock;
            this.Price = price;
            this.RequiredPerk = requirement;
            this.RequiredPerk2 = requirement2;
            this.PerkNo = perkNo;

            // Sprite paths are built from the argument strings. For example, icon "3" loads
            // gui/menu/shop/icons/p3.xml here and the bright variant from iconsBright.
            Back = Graphics.GetAnimatedSprite(PerkShop.Game, "gui/menu/shop/box" + backColor + ".xml", true, true);
            AddChild(Back, true, true);

            Icon = Graphics.GetAnimatedSprite(PerkShop.Game, "gui/menu/shop/icons/p" + icon + ".xml", true, true);
            AddChild(Icon, true, true);

            IconOver = Graphics.GetAnimatedSprite(PerkShop.Game, "gui/menu/shop/iconsBright/p" + icon + ".xml", true, true);
            FrameGlow = Graphics.GetAnimatedSprite(PerkShop.Game, "gui/menu/shop/boxFrameGlow.xml", true, true);
            // The glow is inserted at index 0 under IconOver, so it draws behind the bright icon.
            // The pair starts with alpha 0, so only the dim icon shows until it is faded in.
            IconOver.AddChildAt(FrameGlow, 0, true);
            IconOver.SetColor(new Color(255, 255, 255, 0), true, false);
            AddChild(IconOver, true, true);

            PriceTag = Graphics.GetAnimatedSprite(PerkShop.Game, "gui/menu/shop/priceTag.xml", true, true);
            PriceTag.Position = new SFML.System.Vector2f(75f, 168f);
            // A zero price means the perk is not bought with money. The pound symbol is hidden and
            // the text shows Unlock instead of a number.
            if (price == 0)
                PriceTag.GetNode("pound").Hide();
            AddChild(PriceTag, true, true);

            PriceText = new TextOutlined(price == 0 ? unlock : price.ToString(), price == 0 ? Fonts.Default : Fonts.ComicBook, price == 0 ? 16u : 24u, 2, new Vector2f(0f, 1.5f));
            FloatRect b = PriceText.GetLocalBounds();
            // Text is shifted left of the tag by half its width for unlock text, but only a
            // quarter for prices. For example, a 40-px-wide price starts 10 px left of the tag's
            // X.
            PriceText.Position = new Vector2f(PriceTag.X - b.Width / (price == 0 ? 2 : 4), PriceTag.Y - b.Height / 2 - 1);
            PriceText.OutlineColour = new Color(25, 21, 5);
            AddChild(PriceText, true, true);

            Tick = Graphics.GetAnimatedSprite(PerkShop.Game, "gui/menu/shop/tick.xml", true, true);
            // The tick sits 20 px in from the box's bottom-right corner.
            Tick.Position = new Vector2f((float)Back.Width - 20f, (float)Back.Height - 20f);
            Tick.Visible = false;
            AddChild(Tick, true, true);
        }

        public void Buy()
        {
            // Every later step indexes Players with PlayerNo, so an out-of-range number stops
            // here.
            if (PerkShop == null || PerkShop.PlayerNo < 0 || PerkShop.PlayerNo >= PerkShop.Game.Players.Count)
                return;

            // Too little money plays a negative sound and changes nothing. Buy itself doesn't
            // check Own or Enabled.
            if (PerkShop.Game.Players[PerkShop.PlayerNo].Money < Price)
            {
                Audio.PlaySound("gui/SFX_MenuNegative.ogg", 2, 2, 0.05f, 1f);
                return;
            }

            // After deducting, the same amount is pushed to the shop HUD, the game HUD and
            // SaveData so all three agree.
            PerkShop.Game.Players[PerkShop.PlayerNo].MoneyDec(Price, true, false);

            PerkShop.PlayerHUD.SetMoney(PerkShop.Game.Players[PerkShop.PlayerNo].Money);
            if (PerkShop.Game.HUD != null)
                PerkShop.Game.HUD.UpdatePlayersMoney(PerkShop.PlayerNo);
            PerkShop.Game.Players[PerkShop.PlayerNo].SaveData.Money = PerkShop.Game.Players[PerkShop.PlayerNo].Money;

            PerkShop.Game.Players[PerkShop.PlayerNo].Perks.SetPerk(PerkNo, true);
            // Peers are only told when more than one client is connected. The message is a 0 byte
            // then PerkNo as a single byte, sent reliably.
            if (PerkShop.Game.Multiplayer && PerkShop.Game.Conn.Clients.Count > 1)
            {
                NetBuffer buffer = PerkShop.Game.Conn.CreateMessage(DataMessageType.UpdatePlayerSaveData);
                buffer.Write((byte)0);
                buffer.Write((byte)this.PerkNo);
                PerkShop.Game.Conn.SendMessageTo(buffer, PerkShop.Game.Conn.GetClients(false, PerkShop.Game.Conn.Client), Steamworks.EP2PSend.k_EP2PSendReliable, 0);
            }

            // Perks 10 and 12 each grant an extra heart. The new maximum only applies if the
            // player has a Character.
            switch (PerkNo)
            {
                case 10:
                case 12:
                    PerkShop.Game.Players[PerkShop.PlayerNo].SaveData.Hearts++;
                    if (PerkShop.Game.Players[PerkShop.PlayerNo].Character != null)
                    {
                        // Max health is hearts times 20000, computed as a long before the uint
                        // cast. For example, 4 hearts gives 80000.
                        PerkShop.Game.Players[PerkShop.PlayerNo].Character.HealthMax = (uint)(PerkShop.Game.Players[PerkShop.PlayerNo].SaveData.Hearts * 20000L);
                        // Outside the overmap, any overmap character gets the same maximum so the
                        // two stay equal.
                        if (PerkShop.Game.CurrentLevel != Game.LEVEL.OVERMAP)
                        {
                            if (PerkShop.Game.Players[PerkShop.PlayerNo].OverMapCharacter != null)
                                PerkShop.Game.Players[PerkShop.PlayerNo].OverMapCharacter.HealthMax = PerkShop.Game.Players[PerkShop.PlayerNo].Character.HealthMax;
                        }
                        if (PerkShop.Game.HUD != null)
                        {
                            PerkShop.Game.HUD.SetHealthMax(PerkShop.Game.Players[PerkShop.PlayerNo].Character.HealthMax);
                            PerkShop.Game.HUD.UpdatePlayerHUD();
                        }
                        // The new heart count is broadcast as a byte, then the character is healed
                        // by the full new maximum.
                        PerkShop.Game.Players[PerkShop.PlayerNo].Character.NetworkObjectEvent(ObjectMessageType.Player_ExtraHeart, new object[] { (byte)(PerkShop.Game.Players[PerkShop.PlayerNo].SaveData.Hearts) });
                        PerkShop.Game.Players[PerkShop.PlayerNo].Character.Heal(PerkShop.Game.Players[PerkShop.PlayerNo].Character.HealthMax, true, true);
                    }
                    break;
            }

            if (PerkShop.Game.HUD != null)
                PerkShop.Game.HUD.UpdatePlayerHUD();

            Own = true;
            Audio.PlaySound("gui/SFX_ShopBuy.ogg", 2, -1, 0.6f, 1f);

            PerkShop.UpdatePerkButtons();
            if (PerkShop.Game.HUD != null)
                PerkShop.Game.HUD.RefreshShopNotifier();

            // ALL_PERKS is set and stored only when Steam is on, the achievement is not already
            // held, and the player now owns every perk.
            if (Game.SteamworksEnabled)
            {
                bool hasAchievement = false;
                SteamUserStats.GetAchievement("ALL_PERKS", out hasAchievement);
                if (!hasAchievement && PerkShop.Game.Players[PerkShop.PlayerNo].Perks.OwnAllPerks())
                {
                    SteamUserStats.SetAchievement("ALL_PERKS");
                    SteamUserStats.StoreStats();
                }
            }
        }

        /// <summary>
        /// There are three outcomes: white when the perk is free or buyable (enabled, unowned,
        /// affordable), faded pound and text when owned, and partly transparent text otherwise. A
        /// price of 0 takes the first branch even when owned.
        /// </summary>
        public void UpdateCanAfford()
        {
            if (Price == 0 || (Enabled && !Own && PerkShop.Game.Players[PerkShop.PlayerNo].Money >= Price))
            {
                PriceText.Color = Color.White;
                return;
            }
            if (Own)
            {
                PriceTag.GetNode("pound").SetColor(new Color(255, 255, 255, 140));
                PriceText.Color = new Color(255, 255, 255, 120);
                PriceText.OutlineColour = new Color(0, 0, 0, 60);
                return;
            }
            PriceText.Color = new Color(255, 255, 255, 180);
        }

        public new bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                // A disabled perk greys the icon to (100,100,100).
                Icon.SetColor(_Enabled ? Color.White : new Color(100, 100, 100), true, false);

                UpdateCanAfford();
            }
        }
        public bool Own
        {
            get { return _Own; }
            set
            {
                _Own = value;
                // The tick is the only visual that directly tracks ownership.
                Tick.Visible = _Own;

                UpdateCanAfford();
            }
        }
    }
}
