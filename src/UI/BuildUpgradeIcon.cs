/*
 * Shows one build upgrade as a menu button: an item sprite, its name underneath, a tick once
 * owned, and an animated selection ring. The constructor builds the child tree (ring first, then
 * Base holding the sprite, the text and an optional text backing) and applies the owned look.
 * Select and Unselect only set targets and start the ring animation, while Update eases Base
 * scale, backing alpha and tick scale toward those targets each frame. SetOwn and SetCanBuy change
 * colours and alphas, and GetBuildUpgradeIconSprite maps an upgrade id to its sprite file for both
 * this icon and the popup.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class BuildUpgradeIcon : Components.Button
    {
        public BuildUpgradeInfo Info;

        private DisplayObject Base;
        private DisplayObject TextObj;
        /// <summary>
        /// Holds the id passed to the constructor; ids 0 and 15 get larger layout offsets, with the
        /// text lower, the ring bigger and the tick further out.
        /// </summary>
        public int UpgradeID = -1;
        public bool Own = false;
        public bool CanBuy = true;

        private TextBox Text;
        private RectangleShape TextBack;
        private AnimatedSprite Tick;
        private AnimatedSprite CircleSelect;

        /// <summary>
        /// SetCanBuy only changes the alpha of these lines, and it skips any line that is null.
        /// </summary>
        public Line ReqLine;
        public Line ReqLine2;
        public int Branches = 0;

        /// <summary>
        /// Each target below is only a goal; Update moves the displayed value toward it a little
        /// every frame.
        /// </summary>
        private float TickScaleTarget = 1;

        private float TextBackAlpha = 0;
        private float TextBackAlphaTarget = 0;

        private float ScaleTarget = 1;

        public BuildUpgradeIcon(BuildUpgradeMenu menu, BuildUpgradeInfo info, int buttonID, int id, bool own = false) : base(menu, buttonID, id)
        {
            Info = info;

            UpgradeID = id;
            Own = own;

            // The ring is stopped on frame 1 and hidden until Select plays it; it is added before
            // Base, so it draws behind the icon.
            CircleSelect = Graphics.GetAnimatedSprite(Game, "gui/menu/baseShop/CircleSelect.xml", true, true);
            CircleSelect.GotoAndStop(1);
            CircleSelect.Visible = false;
            CircleSelect.Looping = false;
            AddChild(CircleSelect);
            CircleSelect.SetAlpha(235);

            Base = new DisplayObject();
            AddChild(Base);

            Sprite = new DisplayObject();
            AnimatedSprite Tier = Graphics.GetAnimatedSprite(Game, "gui/menu/baseShop/item/" + GetBuildUpgradeIconSprite(id), false, true);
            Tier.SetScale(0.8f);
            Sprite.AddChild(Tier);
            Base.AddChild(Sprite);

            TextObj = new DisplayObject();
            Text = new TextBox(menu, Info.Name, BuildUpgradeMenu.DefaultFont, 52, 0, 260, 0, false);
            Text.DefaultColour = new Color(212, 237, 240);
            Text.SetColor(Text.DefaultColour);
            // A name with an explicit line break keeps its own breaks; width-based wrapping
            // applies only to single-line names.
            Text.LimitToWidth = (Info.Name.IndexOf("\n") == -1);
            Text.CenterLines = true;
            Text.CenterLinesIgnoreWidth = true;
            Text.LineHeight = Language.FONT == 1 ? 40 : 30;
            Text.UpdateText(true, true);
            Text.SetScale(0.5f);
            Text.Position = new Vector2f(0, (UpgradeID == 0 || UpgradeID == 15) ? 74 : 60);

            if (Language.FONT == 5)
            {
                Text.Y += 10;
                Text.LineHeight = 50;
            }

            TextObj.AddChild(Text);
            Base.AddChild(TextObj);
            TextObj.ScaleY = 0.8f;

            // If the ring starts at scale 1, ids 0 and 15 reach 1.2, which fails the 1.15 check
            // below, so those rings are not grown a second time.
            if (UpgradeID == 0 || UpgradeID == 15)
                CircleSelect.Scale *= 1.2f;

            if ((Language.FONT == 5 || Text.LineCount > 1) && CircleSelect.Scale.X < 1.15f)
                CircleSelect.Scale *= 1.15f;

            // The text is drawn at half scale, so the backing halves its measured size: a width of
            // 300 gives a box 160 wide, and two lines of height 30 give 30*2/2+5 = 35 high. The
            // box starts fully transparent, Update fades it in, and MoveChildToTop keeps the text
            // drawn over it.
            if (Text.ActualWidth > 240)
            {
                TextBack = new RectangleShape(new Vector2f(Text.ActualWidth / 2 + 10, Text.LineHeight * Text.LineCount / 2 + 5));
                TextBack.FillColor = new Color(0, 112, 177, 0);
                TextBack.OutlineColor = new Color(221, 244, 244, 0);
                TextBack.OutlineThickness = 2;
                TextBack.Position = Text.Position - new Vector2f(TextBack.Size.X / 2, Language.FONT == 5 ? 15 : 10);
                Base.AddChild(TextBack);
                Base.MoveChildToTop(TextObj);
            }

            // Applies the owned or unowned alphas and creates the tick when the upgrade is already
            // owned.
            SetOwn(Own);

            // The clickable area is a 120 by 120 square centred on the icon's origin.
            HitRect = new FloatRect(-60, -60, 120, 120);
        }

        /// <summary>
        /// Base is only enlarged once the ring has reached frame 11 (see Update), and moving this
        /// icon to the top of its parent draws the enlarged icon over its neighbours. The ring
        /// restarts only if it is hidden. Random flips mirror it; a vertical flip is offset by 46
        /// times the horizontal scale magnitude, for example 55.2 at scale 1.2. Flips persist
        /// between selections because the sign of the scale is kept.
        /// </summary>
        public override void Select(int joystickID = -1)
        {
            base.Select(joystickID);
            ScaleTarget = 1.25f;
            Parent?.MoveChildToTop(this);
            CircleSelect.PlayInReverse = false;
            CircleSelect.SetDefaultFrameLength();
            if (!CircleSelect.Visible)
            {
                CircleSelect.GotoAndPlay(1);
                if (Utils.RandomInt(0, 1) == 0)
                    CircleSelect.ScaleY = -CircleSelect.ScaleY;
                if (Utils.RandomInt(0, 1) == 0)
                    CircleSelect.ScaleX = -CircleSelect.ScaleX;
                CircleSelect.Y = CircleSelect.ScaleY < 0 ? 46 * Math.Abs(CircleSelect.ScaleX) : 0;
                CircleSelect.Visible = true;
            }
            TextBackAlphaTarget = 255;
        }

        /// <summary>
        /// The ring plays backward from its current frame at 120 frames per second, so an
        /// interrupted opening closes from where it stopped; Update hides the ring once it
        /// finishes. Shrinking starts at once because a target of 1 bypasses the frame check.
        /// </summary>
        public override void Unselect(int joystickID = -1)
        {
            base.Unselect(joystickID);
            ScaleTarget = 1;
            if (CircleSelect.Visible)
            {
                CircleSelect.PlayInReverse = true;
                CircleSelect.FrameLength = 1.0f / 120f;
                CircleSelect.GotoAndPlay(CircleSelect.CurrentFrame);
            }
            TextBackAlphaTarget = 0;
        }

        /// <summary>
        /// Owned icons are brighter. The tick is created only the first time the upgrade becomes
        /// owned; it starts at scale 0 and Update grows it to 1.
        /// </summary>
        public void SetOwn(bool value = true)
        {
            Own = value;
            Sprite.SetAlpha((byte)(Own ? 235 : 120));
            Text.SetAlpha((byte)(Own ? 235 : 180));

            if (Tick == null && Own == true)
            {
                Tick = Graphics.GetAnimatedSprite(Game, "gui/menu/baseShop/tick.xml", true, true);
                Tick.Position = (UpgradeID == 0 || UpgradeID == 15) ? new Vector2f(50, 50) : new Vector2f(35, 35);
                Tick.SetScale(0f);
                TickScaleTarget = 1;
                Base.AddChild(Tick);
            }
        }

        /// <summary>
        /// When value is false, the sprite, text and requirement lines are greyed and dimmed. When
        /// it is true, the colour and line alpha are restored, and SetOwn is called again so the
        /// sprite and text return to their owned or unowned alpha.
        /// </summary>
        public void SetCanBuy(bool value = true)
        {
            CanBuy = value;
            if (!CanBuy)
            {
                Sprite.SetColor(new Color(180, 180, 180));
                Sprite.SetAlpha(70);
                Text.SetAlpha(120);
                ReqLine?.SetAlpha(70);
                ReqLine2?.SetAlpha(70);
            }
            else
            {
                Sprite.SetColor(Color.White);
                ReqLine?.SetAlpha(192);
                ReqLine2?.SetAlpha(192);
                SetOwn(Own);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Growing waits until the ring has drawn in to frame 11, while shrinking toward 1 runs
            // at once.
            if (Base.ScaleX != ScaleTarget && (ScaleTarget == 1 || CircleSelect.CurrentFrame >= 11))
                Base.SetScale(Utils.LinearInterpolate(Base.ScaleX, ScaleTarget, 20 * dt, true, 0.01f));

            if (CircleSelect.Visible)
            {
                // The ring is advanced here only while it is visible and playing.
                if (CircleSelect.Playing)
                    CircleSelect.Update(dt);
                if (CircleSelect.PlayInReverse && CircleSelect.Finished)
                    CircleSelect.Visible = false;
            }

            // The eased alpha is cast to a byte, and fill and outline share it, so both fade
            // together.
            if (TextBack != null && TextBackAlpha != TextBackAlphaTarget)
            {
                TextBackAlpha = Utils.LinearInterpolate(TextBackAlpha, TextBackAlphaTarget, 25 * dt, true, 1);
                TextBack.FillColor = new Color(0, 112, 177, (byte)TextBackAlpha);
                TextBack.OutlineColor = new Color(221, 244, 244, (byte)TextBackAlpha);
            }

            if (Tick != null && Tick.ScaleX != TickScaleTarget)
                Tick.SetScale(Utils.LinearInterpolate(Tick.ScaleX, TickScaleTarget, 20 * dt, true, 0.01f));
        }

        /// <summary>
        /// Ids outside 0 to 31 fall through to the final return.
        /// </summary>
        public static string GetBuildUpgradeIconSprite(int i)
        {
            switch (i)
            {
                case 0: return "blocks.xml";
                case 1: return "cheapblocks.xml";
                case 2: return "mudFloor.xml";
                case 3: return "autoRepair.xml";
                case 4: return "weaponRacks.xml";
                case 5: return "moreMats.xml";
                case 6: return "matFinder.xml";
                case 7: return "matCol.xml";
                case 8: return "matBuyer.xml";
                case 9: return "shop.xml";
                case 10: return "foodCrate.xml";
                case 11: return "fasterReplenish.xml";
                case 12: return "tntCrate.xml";
                case 13: return "aoeHeal.xml";
                case 14: return "tntCrateEnforced.xml";
                case 15: return "survivors.xml";
                case 16: return "survivorGear.xml";
                case 17: return "survivorHealthUpgrades.xml";
                case 18: return "survivorCheaper.xml";
                case 19: return "survivorReviver.xml";
                case 20: return "dummies.xml";
                case 21: return "dummiesExplosive.xml";
                case 22: return "sidearms.xml";
                case 23: return "firearmsTier1.xml";
                case 24: return "firearmsTier2.xml";
                case 25: return "firearmsTier3.xml";
                case 26: return "meleeTier1.xml";
                case 27: return "meleeTier2.xml";
                case 28: return "meleeTier3.xml";
                case 29: return "meleeTier4.xml";
                case 30: return "survivorWeaponUpgrades.xml";
                case 31: return "survivorWeaponsCheaper.xml";
            }

            return "";
        }
    }
}
