/*
 * A tooltip panel with a title, a wrapped description, an optional price and a button prompt that
 * pops in and out by scaling. Show lays out the text, resizes the dark background to fit, and puts
 * the prompt on whichever side has room. It also sets a target scale and position. Hide only
 * zeroes the target scale. Update must run each frame to ease toward those targets, and it hides
 * the panel once it has shrunk away.
 */
using System;

using SFML.Graphics;
using SFML.System;

using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class PerkInfoHover : DisplayObject
    {
        public bool AnimatePos = true;
        public float DefaultScale = 1f;

        private UserInterface ParentUI;

        public RectangleShape Back;
        private RectangleShape TitleBack;
        /// <summary>
        /// Starts at 0 so the panel is created collapsed. Show raises it to DefaultScale.
        /// </summary>
        private float TargetScale = 0f;

        public Vector2f TargetPos = new Vector2f();

        private TextOutlined Title;
        private TextBox Description;

        private DisplayObject Price;
        private TextOutlined PriceText;

        private ControlTutorial ControlPrompt;

        public PerkInfoHover(UserInterface parentUI, int playerNo, bool showPrice = false)
        {
            ParentUI = parentUI;

            Back = new RectangleShape(new Vector2f(360f, 240f));
            Back.FillColor = new Color(0, 0, 0, 200);
            AddChild(Back, true, true);

            TitleBack = new RectangleShape(new Vector2f(360f, 40f));
            TitleBack.FillColor = new Color(0, 0, 0, 175);
            AddChild(TitleBack, true, true);

            Title = new TextOutlined("", Fonts.Default, 30u, 4);
            Title.Color = new Color(243, 217, 114);
            AddChild(Title, true, true);

            // The description box is 350 by 198 and starts just below the 40-px title bar.
            Description = new TextBox(ParentUI, "", Fonts.Default, 24u, 3, 350, 198, false);
            Description.Position = new Vector2f(5, 38f);
            Description.SetColor(Color.White, true, false);
            Description.OutlineOffset = new Vector2f(0f, 2f);
            Description.MaxLineLength = -1;
            Description.LimitToWidth = true;
            Description.LimitToWidthFlexible = true;
            if (Language.CHAR_WORD_WRAP == 1)
                Description.LineHeight = 28u;
            Description.CenterLines = true;
            AddChild(Description, true, true);

            // Price widgets exist only when showPrice is true. Show checks PriceText for null
            // before touching them.
            if (showPrice)
            {
                Price = new DisplayObject();
                var b = Graphics.GetAnimatedSprite(parentUI.Game, "gui/hud/iconPound.xml", false, true);
                b.Position = new Vector2f(4f, 4f);
                b.SetScale(0.6f);
                Price.AddChild(b, true, true);

                PriceText = new TextOutlined("000", Fonts.ComicBook, 28u, 2, new Vector2f(0f, 2f));
                PriceText.Position = new Vector2f(36f, 10f);
                Price.AddChild(PriceText, true, true);

                AddChild(Price, true, true);
            }

            // Uses this player's accept control, falling back to player 0's controls when playerNo
            // is -1 or out of range. The prompt starts at the panel's right edge.
            ControlPrompt = ParentUI.Game.ControlTutorials.AddPrompt(ParentUI.Game.Config.PlayerControls[(playerNo == -1 || playerNo >= ParentUI.Game.Config.PlayerControls.Count) ? 0 : playerNo].Control_AcceptUse, new Vector2f(Back.Size.X, 0f), this, true, true, true, playerNo);
            SetScale(TargetScale);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            if (ControlPrompt != null)
            {
                // The prompt is removed from the shared ControlTutorials and cleared, so a second
                // call does nothing.
                ParentUI.Game.ControlTutorials.RemovePrompt(ControlPrompt);
                ControlPrompt = null;
            }
        }

        public void Show(Vector2f position, string title, string description, bool showPrompt = true, bool setPos = false, bool animPos = true, int price = -1)
        {
            // Jump straight to the position when asked or when the panel is effectively collapsed,
            // so it doesn't slide over from its last spot.
            if (setPos || ScaleX <= 0.005f)
                Position = position;
            TargetPos = position;
            AnimatePos = animPos;

            TargetScale = DefaultScale;

            // Return to the standard 360 width in case an earlier call widened the panel.
            if (Back.Size.X != 360)
            {
                Back.Size = new Vector2f(360f, Back.Size.Y);
                TitleBack.Size = new Vector2f(360f, TitleBack.Size.Y);
                Description.Width = 350f;
            }
            Title.DisplayedString = title;
            Title.CharacterSize = 30u;
            var b = Title.GetLocalBounds();
            // The title shrinks by 2 from size 30 until it fits the width minus 4. A title that
            // overflows at 30, 28, and so on reaches 16 after seven steps. If it still overflows
            // there, the panel becomes 400 wide instead.
            while (b.Width >= Back.Size.X - 4)
            {
                if (Title.CharacterSize == 16u)
                {
                    Back.Size = new Vector2f(400f, Back.Size.Y);
                    TitleBack.Size = new Vector2f(400f, TitleBack.Size.Y);
                    Description.Width = 390f;
                    break;
                }
                Title.CharacterSize -= 2u;
                b = Title.GetLocalBounds();
            }
            Title.Position = new Vector2f((Back.Size.X - 5 - b.Width) / 2, (40f - b.Height) / 2);

            Description.X = 5;
            Description.DisplayedString = description;
            // Height is 40 for a title alone, otherwise 48 plus the laid-out text height.
            Back.Size = new Vector2f(Back.Size.X, (description == "" ? 40f : 48f + Description.ActualHeight));

            // Text that laid out wider than its box widens the panel to that width plus 14, and
            // the title and description are recentred.
            if (Description.ActualWidth > Description.Width - 4)
            {
                Back.Size = new Vector2f(Description.ActualWidth + 14, Back.Size.Y);
                TitleBack.Size = new Vector2f(Description.ActualWidth + 14, TitleBack.Size.Y);
                Title.X = (Back.Size.X - 7 - b.Width) / 2;

                Description.X = (Back.Size.X - Description.Width) / 2;
            }

            // A price adds a 42-px strip at the bottom, with the icon and number centred in it.
            if (PriceText != null && price != -1)
            {
                Back.Size = new Vector2f(Back.Size.X, Back.Size.Y + 42f);

                PriceText.DisplayedString = price.ToString();
                Price.Position = new Vector2f((Back.Size.X - 42 - PriceText.GetLocalBounds().Width) / 2, Back.Size.Y - 43);
            }

            // Acts only when the prompt's state must flip. It becomes visible only if the last
            // input was a joystick, or in local multiplayer when the prompt belongs to a player
            // other than 0.
            if (ControlPrompt.Hide == showPrompt)
            {
                ControlPrompt.Hide = !showPrompt;
                if (!showPrompt)
                    ControlPrompt.Visible = false;
                else if (!ControlPrompt.Hide && showPrompt && (ParentUI.Game.TouchedJoystickLast || (ParentUI.Game.LocalMultiplayer && ControlPrompt.PlayerNoOnly != 0)))
                    ControlPrompt.Visible = true;
            }
            // Near the right screen edge (within 20 px), the prompt moves to the panel's left
            // corner instead of its right side.
            if (X + Back.Size.X >= ParentUI.Game.Size.X - 20)
                ControlPrompt.Position = new Vector2f(0f, 0f);
            else
                ControlPrompt.Position = new Vector2f(Back.Size.X, 0f);

            // Visible is set at once, and the pop-in comes from Update scaling toward TargetScale.
            Visible = true;
        }

        public void Hide()
        {
            TargetScale = 0f;
        }

        public void Update(float dt)
        {
            if (!Visible)
                return;

            if (ScaleX != TargetScale)
            {
                // Closing eases at rate 20 and opening at 12, both scaled by dt. Below 0.005 while
                // closing, the panel turns invisible and Update stops until Show.
                SetScale(Utils.LinearInterpolate(ScaleX, TargetScale, (TargetScale == 0f ? 20 : 12) * dt));
                if (TargetScale == 0f && ScaleX <= 0.005f)
                    Visible = false;
            }

            if (Position != TargetPos)
                Position = Utils.Lerp(Position, TargetPos, 20 * dt);
        }
    }
}
