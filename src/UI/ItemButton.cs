/*
 * Shows one player's stock of a shop item as a HUD slot with a background, hover overlay, icon,
 * fill bar and count text, and keeps it in step with that player's inventory. The Amount setter
 * does all the display and inventory writes and counts 1000 units per whole item. SetInUse
 * switches the item on or off for the player. Update drains the amount by the distance moved while
 * the item is on, and switches it off at zero.
 */
using System;
using System.Linq;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using TALBETRA.Display;

namespace TALBETRA.UI
{
    class ItemButton : DisplayObject
    {
        public HubShop.Item Type;
        Game Game;
        AnimatedSprite Back;
        public AnimatedSprite BackOver;
        AnimatedSprite Icon;
        TextOutlined TextAmount;
        RectangleShape BarBack;
        RectangleShape Bar;

        public DisplayObject BarContainer;
        public Components.Button Button;
        /// <summary>
        /// Raw unit count behind Amount; writing it directly skips the display and inventory
        /// updates.
        /// </summary>
        public float _Amount;
        public int PlayerNo;

        /// <summary>
        /// Amount before this Update's drain, so only a real change reaches the player's inventory.
        /// </summary>
        float AmountPrevious = 0f;

        public bool InUse = false;

        public ItemButton(Game game, HubShop.Item type, int amount = 1, int playerNo = 0)
        {
            Game = game;
            Type = type;
            PlayerNo = playerNo;
            Back = Graphics.GetAnimatedSprite(Game, "gui/hud/itemBack.xml", false, true);
            AddChild(Back, true, true);
            Back.GotoAndStop(1);

            BackOver = Graphics.GetAnimatedSprite(Game, "gui/hud/itemOver.xml", false, true);
            AddChild(BackOver, true, true);

            Icon = Graphics.GetAnimatedSprite(Game, "gui/icon/general.xml", false, true);
            Icon.Position = new Vector2f(14, 1.2f);
            // The icon frame uses the item value directly, while the player's item slots below use
            // (int)Type - 1.
            Icon.GotoAndStop((int)Type);
            AddChild(Icon, true, true);

            BarContainer = new DisplayObject();
            BarContainer.Position = new Vector2f(0, 52);
            AddChild(BarContainer, true, true);

            BarBack = new RectangleShape(new Vector2f(48, 14));
            BarBack.FillColor = new SFML.Graphics.Color(0, 0, 0, 80);
            BarContainer.AddChild(BarBack, true, true);

            Bar = new RectangleShape(new Vector2f(48, 14));
            Bar.FillColor = new SFML.Graphics.Color(0, 153, 255, 160);
            BarContainer.AddChild(Bar, true, true);

            TextAmount = new TextOutlined("", Fonts.ComicBook, 18, 2, new Vector2f(0, 3));
            AddChild(TextAmount, true, true);

            // Set last because the setter touches TextAmount, Bar, BarContainer and the player's
            // inventory, and all of them must exist first.
            Amount = amount;
        }

        public void Toggle()
        {
            // A network event is sent only when this slot belongs to the local client.
            SetInUse(!InUse, PlayerNo == Game.ClientNo);
        }

        public void SetInUse(bool value, bool sendNetworkEvent = true)
        {
            // Turning on is refused unless the current level is the overmap, church or pub;
            // turning off is always allowed.
            if (value // Only disallow setting to InUse = true during a level
                && Game.CurrentLevel != TALBETRA.Game.LEVEL.OVERMAP
                && Game.CurrentLevel != TALBETRA.Game.LEVEL.CHURCH
                && Game.CurrentLevel != TALBETRA.Game.LEVEL.PUB
            ) return;

            InUse = value;
            Game.Players[PlayerNo].SetItemInUse((int)Type - 1, InUse, sendNetworkEvent);

            // The bar stays visible while the item is in use, even on a whole-item amount such as
            // 3000, where it would otherwise be hidden.
            BarContainer.Visible = ((_Amount % 1000) != 0) || InUse;

            if (InUse)
            {
                Bar.FillColor = new SFML.Graphics.Color(0, 204, 255, 180);
                Back.SetFrame(2, 0);
            }
            else
            {
                Bar.FillColor = new SFML.Graphics.Color(0, 153, 255, 160);
                Back.SetFrame(1, 0);
            }

            if (Type == HubShop.Item.Zombie_Repellent)
            {
                if (Game.Players[PlayerNo].OverMapCharacter != null)
                {
                    if (InUse) 
                        ((Entities.Characters.MapRupert)Game.Players[PlayerNo].OverMapCharacter).ShowRepellentGas();
                    else
                        ((Entities.Characters.MapRupert)Game.Players[PlayerNo].OverMapCharacter).HideRepellentGas();
                }
            }
        }

        public void Update(int moveDistance = 0)
        {
            if (!InUse) return;

            AmountPrevious = Amount;

            if (Amount > 0 && moveDistance != 0)
            {
                // Drain is distance / 3, or distance / 12 for repellent when FacewearBuff is 11:
                // moving 30 costs 10 or 2.5 units, never going below zero.
                if (Type == HubShop.Item.Zombie_Repellent
                    && Game.Players[PlayerNo].FacewearBuff == 11)
                    Amount = Math.Max(Amount - (moveDistance / 12f), 0);
                else Amount = Math.Max(Amount - (moveDistance / 3f), 0);
 
            }

            if (Amount != AmountPrevious)
            {
                Game.Players[PlayerNo].UpdateInventory((int)Type - 1, Amount, true);

                // The setter already cleared InUse at zero; SetInUse(false) then resets the
                // colour, back frame and repellent gas and reports the change.
                if (Amount <= 0)
                    SetInUse(false);
            }
        }

        public float Amount
        {
            get { return _Amount; }
            set
            {
                _Amount = value;

                // The count shows whole items rounded up, so 2500 reads 3; at 1000 or less the
                // text is hidden.
                TextAmount.Visible = _Amount > 1000;
                if (TextAmount.Visible)
                {
                    TextAmount.DisplayedString = Math.Ceiling(_Amount / 1000f).ToString();
                    FloatRect r = TextAmount.GetLocalBounds();
                    // Right-aligns the count inside the 48-pixel slot, just above its bottom edge.
                    TextAmount.Position = new Vector2f(48 - r.Width, 48 - r.Height - 6);
                }

                if (_Amount == 0)
                {
                    InUse = false;
                    Game.Players[PlayerNo].ItemsInUse[(int)Type - 1] = false;
                }

                BarContainer.Visible = ((_Amount % 1000) != 0) || InUse;

                if (BarContainer.Visible)
                {
                    float scale = _Amount / 1000f;
                    // The bar shows the partial item: 2500 gives scale 0.5, while an exact
                    // multiple such as 3000 gives a full bar.
                    Bar.Scale = new Vector2f((scale % 1 == 0) ? 1 : scale % 1, 1);
                }

                Game.Players[PlayerNo].Inventory.SetItemAmount((int)Type - 1, _Amount);

                // Emptying the slot clears any HUD selection and rebuilds the inventory display.
                if (_Amount == 0)
                {
                    Game.HUD.Selection?.Unselect(-1);
                    Game.HUD.UpdateInventory(true);
                }
            }
        }
    }
}
