/*
 * Shows a blueprint panel with details for one upgrade: its sprite, title, description, price tag
 * and an owned tick. SetID fills the panel for an upgrade id and reads ownership from the current
 * player's save data. UpdateInfo then recolours the sprite, price and tick by ownership and by
 * whether that player can afford the price. Show and Hide only set TargetY, and Update eases
 * Main's Y toward it and grows or shrinks the tick. The owning UI must be a BuildUpgradeMenu,
 * because PlayerNo is read through that cast.
 */
using System;
using SFML.Window;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class BuildUpgradePopup : UserInterfaceComponent
    {
        private DisplayObject Main;
        
        private DisplayObject Sprite;
        
        private DisplayObject TitleObj;
        private TextBox Title;

        private DisplayObject DescObj;
        private TextBox Desc;

        private AnimatedSprite PriceTag;
        private TextOutlined PriceText;

        private AnimatedSprite Tick;
        private BuildUpgradeInfo Info;

        /// <summary>
        /// Main is eased toward this Y: 0 when shown, -20 for long descriptions, and 220 at
        /// construction.
        /// </summary>
        public float TargetY = 0;

        /// <summary>
        /// Starting at -1 means the first SetID call for any real id is never skipped.
        /// </summary>
        public int UpgradeID = -1;

        public bool Own = false;

        private float TickScaleTarget = 1;

        public BuildUpgradePopup(UserInterface ui, int id = 1) : base(ui, id)
        {
            Main = new DisplayObject();
            AddChild(Main);

            // The blueprint back is added first, so everything else draws on top of it.
            AnimatedSprite Book = Graphics.GetAnimatedSprite(Game, "gui/menu/bluePrintBackSmall.xml", true, true);
            Main.AddChild(Book);

            Sprite = new DisplayObject();
            Main.AddChild(Sprite);
            Sprite.SetAlpha(235);
            Sprite.Position = new Vector2f(105, 100);

            TitleObj = new DisplayObject();
            Title = new TextBox(ui, "", BuildUpgradeMenu.DefaultFont, 78, 0, 500, 0, false);
            Title.DefaultColour = new Color(212, 237, 240);
            Title.SetColor(Title.DefaultColour);
            Title.LimitToWidth = true;
            Title.CenterLines = true;
            Title.CenterLinesIgnoreWidth = true;
            Title.LineHeight = 45;
            Title.SetScale(0.5f);
            TitleObj.AddChild(Title);
            Main.AddChild(TitleObj);
            TitleObj.ScaleY = 0.8f;
            Title.SetAlpha(235);
            Title.Position = new Vector2f(320, 22);

            DescObj = new DisplayObject();
            Desc = new TextBox(ui, "", BuildUpgradeMenu.DefaultFont, 64, 0, 525, 0, false);
            Desc.DefaultColour = new Color(212, 237, 240);
            Desc.SetColor(Desc.DefaultColour);
            // For these font settings, the description wraps at a fixed line length of 10 or 9
            // without hyphens, instead of wrapping by width.
            if (Language.FONT == 1 || Language.FONT == 5)
            {
                Desc.MaxLineLength = Language.FONT == 1 ? 10 : 9;
                Desc.AddHyphenToSplitWords = false;
            }
            else
            {
                Desc.LimitToWidth = true;
            }
            Desc.CenterLines = true;
            Desc.CenterLinesIgnoreWidth = true;
            Desc.LineHeight = 45;
            Desc.SetScale(0.5f);
            DescObj.AddChild(Desc);
            Main.AddChild(DescObj);
            DescObj.ScaleY = 0.8f;
            Desc.SetAlpha(190);
            Desc.Position = new Vector2f(320, 80);

            switch (Language.FONT)
            {
                case 1:
                    Title.LineHeight = 60;
                    Desc.LineHeight = 55;
                    break;
                case 5:
                    Title.LineHeight = 70;
                    Desc.LineHeight = 65;
                    break;
            }

            PriceTag = Graphics.GetAnimatedSprite(Game, "gui/menu/baseShop/priceTag.xml", true, true);
            Main.AddChild(PriceTag);
            PriceTag.Position = new Vector2f(320, 200);

            // The price text is centred on the tag from its measured bounds; SetID measures it
            // again, because the bounds change with the string.
            PriceText = new TextOutlined("0", Fonts.ComicBook, 24, 2f, new Vector2f(0, 1.5f));
            FloatRect Bounds = PriceText.GetLocalBounds();
            PriceText.Position = new Vector2f(-(Bounds.Width / 4) - 4, -(Bounds.Height / 2) - 1);
            PriceText.OutlineColour = new Color(25, 21, 5);
            PriceTag.AddChild(PriceText);

            // The tick stays hidden at scale 0 until UpdateInfo marks the upgrade as owned.
            Tick = Graphics.GetAnimatedSprite(Game, "gui/menu/baseShop/tick.xml", true, true);
            Tick.SetScale(0f);
            Tick.Visible = false;
            TickScaleTarget = 0f;
            Main.AddChild(Tick);

            TargetY = 220;
            Main.Y = TargetY;
        }

        /// <summary>
        /// Reselecting the same id returns early, so ownership is not read again here. A negative
        /// PlayerNo falls back to player 0. If the index is beyond the player list, Own keeps its
        /// previous value. Ownership is queried with id + 1.
        /// </summary>
        public void SetID(int id, BuildUpgradeInfo info)
        {
            if (UpgradeID == id)
                return;

            UpgradeID = id;
            Info = info;
            int p = (UI as BuildUpgradeMenu).PlayerNo;
            if (p < 0)
                p = 0;
            if (p < Game.Players.Count)
                Own = Game.Players[p].SaveData.BuildUpgrades.Own(id + 1);
            // The previous item sprite is removed before the new one is added, so only one is ever
            // shown.
            Sprite.Clear(false);
            AnimatedSprite Tier = Graphics.GetAnimatedSprite(Game, "gui/menu/baseShop/item/" + BuildUpgradeIcon.GetBuildUpgradeIconSprite(id), false, true);
            Sprite.AddChild(Tier);
            Title.DisplayedString = Info.Name;
            Title.SetAlpha(235);
            if (id == 17 && Language.LANGUAGE_NAME == "DEUTSCH")
                Title.SetScale(0.4f);
            else
                Title.SetScale(0.5f);
            
            Desc.DisplayedString = Info.Description;
            // The description sits under the title, whose height is halved by its 0.5 scale; for
            // example, an ActualHeight of 90 puts Desc at Y 73.
            Desc.Y = 28 + (Title.ActualHeight * 0.5f);
            Desc.SetAlpha(190);

            // The n0 format groups thousands for the current culture, so 12500 becomes 12,500
            // under English formatting.
            PriceText.DisplayedString = $"{Info.Price:n0}";
            FloatRect Bounds = PriceText.GetLocalBounds();
            PriceText.Position = new Vector2f(-(Bounds.Width / 4) - 3, -(Bounds.Height / 2) - 1);

            UpdateInfo(Own);
        }

        public void UpdateInfo(bool own)
        {
            Own = own;
            Sprite.SetAlpha((byte)(Own ? 235 : 100));
            
            // A description of eight or more lines moves the price tag left to x 105, and Show
            // raises the panel to -20 for the same case.
            PriceTag.X = Desc.LineCount >= 8 ? 105 : 320;
            PriceTag.GetNode("pound").SetColor(Own ? new Color(255, 255, 255, 140) : Color.White);
            PriceText.OutlineColour = Own ? new Color(0, 0, 0, 60) : Color.Black;
            
            // The tick sits at the sprite's corner, further out for ids 0 and 15 to match their
            // larger icons.
            Tick.Position = Sprite.Position + ((UpgradeID == 0 || UpgradeID == 15) ? new Vector2f(62, 62) : new Vector2f(43, 43));
            Tick.Visible = Own;
            TickScaleTarget = Own ? 1 : 0;

            int p = (UI as BuildUpgradeMenu).PlayerNo;
            if (p < 0)
                p = 0;

            // Owned prices are faded white, and unaffordable prices are reddish. Any other case is
            // plain white, including a player index beyond the list.
            if (Own || (p < Game.Players.Count && Game.Players[p].Money < Info.Price))
            {
                if (Own)
                    PriceText.Color = new Color(255, 255, 255, 120);
                else
                    PriceText.Color = new Color(255, 100, 100, 180);
            }
            else
                PriceText.Color = Color.White;
        }

        public void Show(int id, BuildUpgradeInfo info)
        {
            SetID(id, info);
            // Reads LineCount after SetID has set the new description, so the height matches the
            // shown upgrade.
            TargetY = (Desc.LineCount >= 8) ? -20 : 0;
            Visible = true;
        }

        public void Hide()
        {
            TargetY = 240;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Main.Y != TargetY)
            {
                // The panel moves 1.8 times faster when heading to 0 than when heading to any
                // other target.
                Main.Y = Utils.LinearInterpolate(Main.Y, TargetY, 10 * (TargetY == 0 ? 1.8f : 1) * dt, true);
                if (Main.Y == TargetY && TargetY == 220)
                    Visible = false;
            }

            if (Tick != null && Tick.ScaleX != TickScaleTarget)
                Tick.SetScale(Utils.LinearInterpolate(Tick.ScaleX, TickScaleTarget, 20 * dt, true, 0.01f));
        }
    }
}
