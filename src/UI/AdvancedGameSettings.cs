/*
 * Provides a modal panel of advanced gore and effects settings opened from the options menu.
 * SetupGraphics builds the panel off-screen to the right; Open sets the centre as its destination
 * and fades in a grey overlay, and Update eases both toward their targets every frame. Sliders and
 * checkboxes report through OnFunction, which writes each value into Game.Config straight away and
 * flags OptionsMenu.ChangesMade. Selecting a control slides its help text down from the top edge.
 * Close reverses the slide and fade, then re-enables the options menu's controls; the panel hides
 * itself once it is off-screen and the overlay is fully transparent.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class AdvancedGameSettings : UserInterface
    {
        DisplayObject Menu;
        AnimatedSprite Back;

        public RectangleShape Grey;
        private OptionsMenu OptionsMenu;

        Button Button_Close;
        private ControlTutorial ControlPromptClose;

        private Slider Slider_CorpseShowTime;
        private Slider Slider_GibShowTime;
        private Slider Slider_BloodIntensity;
        private Button Button_LessZombieGibs;
        private Button Button_GibShadows;
        private Button Button_BulletHoleDecals;
        private Button Button_BulletCasings;
        private TextOutlined HelpMessage;
        private Vector2f HelpMessageTarget;

        /// <summary>
        /// Function ids handed to the component helpers and routed back through OnFunction; each
        /// must be unique.
        /// </summary>
        const int CLOSE = 0;
        const int CORPSE_SHOW_TIME = 1;
        const int GIB_SHOW_TIME = 2;
        const int BLOOD_AMOUNT = 3;
        const int LESS_ZOMBIE_GIBS = 4;
        const int GIB_SHADOWS = 5;
        const int BULLET_HOLE_DECALS = 6;
        const int BULLET_CASINGS = 7;

        /// <summary>
        /// Horizontal destination for Menu; Open uses the screen centre and Close uses a point 100
        /// px past the right edge.
        /// </summary>
        private Vector2f PosDestination;
        /// <summary>
        /// Overlay alpha that Update fades toward: 100 while open, 0 when closing.
        /// </summary>
        private byte GreyAlphaTarget = 0;
        /// <summary>
        /// Set by Close so that Update can hide the panel once the exit slide and fade have
        /// finished.
        /// </summary>
        private bool Closing = false;

        public AdvancedGameSettings(Game Game, OptionsMenu optionsMenu) : base(Game)
        {
            CloseOnEsc = true;
            OptionsMenu = optionsMenu;
            Visible = false;
            ComponentsEnabled = false;
        }

        /// <summary>
        /// Reads Back's size, so SetupGraphics must already have run.
        /// </summary>
        public void Open()
        {
            PosDestination = new Vector2f((Game.Size.X - Back.Width) / 2, (Game.Size.Y - Back.Height) / 2);
            GreyAlphaTarget = 100;
            Visible = true;
            ComponentsEnabled = true;
        }

        public override void SetupGraphics(bool recreated)
        {
            base.SetupGraphics(recreated);

            // Full-screen black overlay that starts fully transparent.
            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey);

            Menu = new DisplayObject();
            AddChild(Menu);

            Back = Graphics.GetAnimatedSprite(Game, "gui/menu/hubShop/back.xml");
            Menu.AddChild(Back);

            PosDestination = new Vector2f((Game.Size.X - Back.Width) / 2, (Game.Size.Y - Back.Height) / 2);
            Menu.Position = PosDestination;

            Button_Close = AddButton("gui/button/close.xml", CLOSE, Menu);
            Button_Close.Position = new Vector2f(Back.Width - 10, Back.Height - 5);
            Menu.AddChild(Button_Close);

            // Keyboard or controller prompt placed near the bottom-right corner; its visibility
            // change toggles the close button the opposite way.
            ControlPromptClose = Game.ControlTutorials.AddPrompt(Game.Config.PlayerControls[0].Control_Cancel, new Vector2f(Back.X + (Back.Width - 30), Back.Y + (Back.Height - 30) + 5), Menu);
            ControlPromptClose.VisibleChange += OnControlPromptVisibleChange;
            // After joystick input, the close button is hidden and the prompt is used instead.
            Button_Close.Enabled = !Game.TouchedJoystickLast;
            Button_Close.Visible = Button_Close.Enabled;

            TextOutlined Text_Title = new TextOutlined(Language.UI_SET_GAME_ADV, Language.FONT == 0 ? Fonts.Grobold : Fonts.Default, 40, 5, new Vector2f(0, 2.5f));
            Text_Title.Color = new Color(225, 221, 218);
            Text_Title.OutlineColour = new Color(39, 31, 21);
            Text_Title.Position = new Vector2f((Back.Width - Text_Title.GetLocalBounds().Width) / 2, 0);
            Menu.AddChild(Text_Title);

            // Config value / 20000 gives the slider position, and the shown value is the position
            // × 20; for example, 10000 gives 0.5, which displays as "10.00" with the seconds
            // suffix.
            Slider_CorpseShowTime = AddSlider(Language.UI_SET_GAME_ADV_CORPSE_TIME, Language.UI_SET_GAME_ADV_CORPSE_TIME_HELP, CORPSE_SHOW_TIME, new Vector2f((Back.Width - 274) / 2, 140), Game.Config.CorpseShowTime / 20000f, true, 20, " "+ Language.UI_SET_GAME_ADV_SECONDS, 540);
            Slider_GibShowTime = AddSlider(Language.UI_SET_GAME_ADV_GIB_TIME, Language.UI_SET_GAME_ADV_GIB_TIME_HELP, GIB_SHOW_TIME, new Vector2f((Back.Width - 274) / 2, 260), Game.Config.ParticleShowTime / 20000f, true, 20, " " + Language.UI_SET_GAME_ADV_SECONDS, 540);
            // Blood amount maps through 200, so 100 sits at the midpoint; no number is shown.
            Slider_BloodIntensity = AddSlider(Language.UI_SET_GAME_ADV_BLOOD_AMOUNT, Language.UI_SET_GAME_ADV_BLOOD_AMOUNT_HELP, BLOOD_AMOUNT, new Vector2f((Back.Width - 274) / 2, 380), Game.Config.BloodAmount / 200f, false, 1, "", 540);

            // Checkbox rows sit at x 65, 70 px apart.
            Button_LessZombieGibs = AddCheckboxWidthLabel(Menu, Language.UI_SET_GAME_ADV_LESS_GIBS, new Vector2f(65, 460), LESS_ZOMBIE_GIBS, 540);
            Button_LessZombieGibs.Help = Language.UI_SET_GAME_ADV_LESS_GIBS_HELP;
            Button_LessZombieGibs.Checked = Game.Config.LessZombieGibs;

            Button_GibShadows = AddCheckboxWidthLabel(Menu, Language.UI_SET_GAME_ADV_GIB_SHADOWS, new Vector2f(65, 530), GIB_SHADOWS, 540);
            Button_GibShadows.Help = Language.UI_SET_GAME_ADV_GIB_SHADOWS_HELP;
            Button_GibShadows.Checked = Game.Config.GibShadows;

            Button_BulletHoleDecals = AddCheckboxWidthLabel(Menu, Language.UI_SET_GAME_ADV_BULLET_HOLE_DECALS, new Vector2f(65, 600), BULLET_HOLE_DECALS, 540);
            Button_BulletHoleDecals.Help = Language.UI_SET_GAME_ADV_BULLET_HOLE_DECALS_HELP;
            Button_BulletHoleDecals.Checked = Game.Config.BulletHoleDecals;

            Button_BulletCasings = AddCheckboxWidthLabel(Menu, Language.UI_SET_GAME_ADV_BULLET_CASINGS, new Vector2f(65, 670), BULLET_CASINGS, 540);
            Button_BulletCasings.Help = Language.UI_SET_GAME_ADV_BULLET_CASINGS_HELP;
            Button_BulletCasings.Checked = Game.Config.CasingEjecting;

            // The help line starts hidden above the top edge; ShowHelp moves its target and Update
            // slides it.
            HelpMessage = new TextOutlined("", Fonts.Default, 24, 2, new Vector2f(0, 2));
            HelpMessage.Position = new Vector2f(8, -6);
            HelpMessageTarget = new Vector2f(8, -6);
            AddChild(HelpMessage);

            // Parked beyond the right edge, with the destination matched so it stays there until
            // Open.
            Menu.X = Game.Size.X + 100;
            PosDestination = Menu.Position;

            // Navigation
            SelectionDefault = Slider_CorpseShowTime;
            
            // Up and Down links follow the on-screen order; from Close, Down wraps to the first
            // slider and Left returns to the last checkbox.
            Slider_CorpseShowTime.ComponentDown = Slider_GibShowTime;

            Slider_GibShowTime.ComponentUp = Slider_CorpseShowTime;
            Slider_GibShowTime.ComponentDown = Slider_BloodIntensity;

            Slider_BloodIntensity.ComponentUp = Slider_GibShowTime;
            Slider_BloodIntensity.ComponentDown = Button_LessZombieGibs;

            Button_LessZombieGibs.ComponentUp = Slider_BloodIntensity;
            Button_LessZombieGibs.ComponentDown = Button_GibShadows;

            Button_GibShadows.ComponentUp = Button_LessZombieGibs;
            Button_GibShadows.ComponentDown = Button_BulletHoleDecals;

            Button_BulletHoleDecals.ComponentUp = Button_GibShadows;
            Button_BulletHoleDecals.ComponentDown = Button_BulletCasings;

            Button_BulletCasings.ComponentUp = Button_BulletHoleDecals;
            Button_BulletCasings.ComponentDown = Button_Close;

            Button_Close.ComponentUp = Button_BulletCasings;
            Button_Close.ComponentLeft = Button_BulletCasings;
            Button_Close.ComponentDown = Slider_CorpseShowTime;
        }

        /// <summary>
        /// The close button is shown exactly when the prompt is not, and the null check covers
        /// events raised before the prompt is stored.
        /// </summary>
        private void OnControlPromptVisibleChange(object obj, EventArgs e)
        {
            if (ControlPromptClose == null) return;
            Button_Close.Enabled = !ControlPromptClose.Visible;
            Button_Close.Visible = Button_Close.Enabled;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if(Grey != null)
            {
                // Fades the overlay alpha toward its target each frame; the extra interpolation
                // arguments belong to Utils.
                if(Grey.FillColor.A != GreyAlphaTarget)
                    Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8*dt, true, 1, false));
            }

            if(Menu != null)
            {
                if (Menu.Position != PosDestination)
                    Menu.Position = new Vector2f(Utils.LinearInterpolate(Menu.X, PosDestination.X, 15 * dt), Menu.Y);

                // Hiding waits for both the slide past the right edge and a fully transparent
                // overlay, so the exit animation is not cut short.
                if (Closing && Menu.Position.X >= Game.Size.X && (Grey == null || Grey.FillColor.A == 0))
                    Visible = false;

                if (HelpMessage != null && HelpMessage.Position.Y != HelpMessageTarget.Y)
                    HelpMessage.Y = Utils.LinearInterpolate(HelpMessage.Y, HelpMessageTarget.Y, 10 * dt);
            }
        }

        /// <summary>
        /// Starts the exit animation rather than hiding at once, turns off this panel's input,
        /// clears the help text and selection, and hands input back to the options menu.
        /// </summary>
        public override void Close(bool esc = false)
        {
            base.Close(esc);

            GreyAlphaTarget = 0;
            PosDestination = new Vector2f(Game.Size.X + 100, Menu.Position.Y);
            Closing = true;
            ComponentsEnabled = false;

            ShowHelp("");
            Selection?.Unselect();

            if (OptionsMenu != null)
            {
                OptionsMenu.ComponentsEnabled = true;
            }
        }

        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            switch (id)
            {
                case CLOSE: Close(); break;
                case CORPSE_SHOW_TIME: 
                    // Each change goes to Game.Config immediately and marks the options menu as
                    // changed; the multipliers reverse the scaling used when the sliders were
                    // built.
                    Game.Config.CorpseShowTime = (int)(Slider_CorpseShowTime.GetValue() * 20000);
                    OptionsMenu.ChangesMade = true;
                    break;
                case GIB_SHOW_TIME:
                    Game.Config.ParticleShowTime = (int)(Slider_GibShowTime.GetValue() * 20000);
                    OptionsMenu.ChangesMade = true;
                    break;
                case BLOOD_AMOUNT:
                    Game.Config.BloodAmount = (int)(Slider_BloodIntensity.GetValue() * 200);
                    OptionsMenu.ChangesMade = true;
                    break;
                case LESS_ZOMBIE_GIBS:
                    Game.Config.LessZombieGibs = Button_LessZombieGibs.Checked;
                    OptionsMenu.ChangesMade = true;
                    break;
                case GIB_SHADOWS:
                    Game.Config.GibShadows = Button_GibShadows.Checked;
                    OptionsMenu.ChangesMade = true;
                    break;
                case BULLET_HOLE_DECALS:
                    Game.Config.BulletHoleDecals = Button_BulletHoleDecals.Checked;
                    OptionsMenu.ChangesMade = true;
                    break;
                case BULLET_CASINGS:
                    Game.Config.CasingEjecting = Button_BulletCasings.Checked;
                    OptionsMenu.ChangesMade = true;
                    break;
            }
        }

        /// <summary>
        /// Empty text returns the help line to its hidden position, while other text replaces the
        /// string and drops it into view.
        /// </summary>
        public void ShowHelp(string message)
        {
            if (HelpMessage == null || (message == "" && HelpMessageTarget.Y == -24)) return;

            if (message != "")
            {
                HelpMessage.DisplayedString = message;
                HelpMessage.Origin = new Vector2f(0, HelpMessage.GetLocalBounds().Height);
                // The origin sits at the text's bottom, so a target Y of 8 + height puts its top
                // edge 8 px down; for example, height 20 gives origin 20 and Y 28.
                HelpMessageTarget = new Vector2f(8, 8 + HelpMessage.Origin.Y);
            }
            else HelpMessageTarget = new Vector2f(8, -6);
        }

        /// <summary>
        /// Each selection change shows that control's help text, or hides the help line when
        /// nothing is selected.
        /// </summary>
        public override void OnSelectionChange(UserInterfaceComponent component)
        {
            base.OnSelectionChange(component);

            ShowHelp(Selection == null ? "" : Selection.Help);
        }

        /// <summary>
        /// Builds a labelled slider inside its own container at pos: a bar, a fill strip, three
        /// tick marks, an optional value readout and a knob. A labelLimitToWidth of 0 leaves the
        /// label unlimited.
        /// </summary>
        private Slider AddSlider(string label, string help, int id, Vector2f pos, float defaultValue = 0.5f, bool showValue = false, float valueMult = 1, string valueSuffix = "",  float labelLimitToWidth = 0)
        {
            DisplayObject Groupper = new DisplayObject();
            Groupper.Position = pos;
            Menu.AddChild(Groupper);

            AnimatedSprite Sprite_Bar = Graphics.GetAnimatedSprite(Game, "gui/component/sliderbar.xml");
            AnimatedSprite Sprite_Slider = Graphics.GetAnimatedSprite(Game, "gui/component/slider.xml", false);
            Sprite_Slider.Position = new Vector2f(0, 30);

            // The Slider is given the knob sprite and a point 10 px short of the bar's right end.
            Slider slider = new Slider(this, id, Sprite_Slider, new Vector2f(Sprite_Bar.X + Sprite_Bar.Width - 10, Sprite_Bar.Y), new Vector2f(), defaultValue);
            slider.Fill = new RectangleShape(new Vector2f(1, 10));
            slider.Fill.Position = Sprite_Bar.PositionTransformed() + new Vector2f(4, -5);
            slider.Fill.FillColor = new Color(88, 81, 73);
            // Re-applies the starting value now that Fill exists; the false argument is passed
            // through to the Slider.
            slider.SetValue(slider.GetValue(), false);

            TextOutlined sliderLabel = new TextOutlined(label, Fonts.Default, 42);
            sliderLabel.Color = new Color(117, 114, 105);
            if (labelLimitToWidth != 0) sliderLabel.LimitToWidth(labelLimitToWidth);
            // Centred across the 274 px width also used to centre each slider group in the panel.
            sliderLabel.Position = new Vector2f((274 - sliderLabel.GetLocalBounds().Width) / 2, -70);
            Groupper.AddChild(sliderLabel);

            slider.Help = help;

            if (showValue)
            {
                // Formatted with two digits on each side of the point, so 2.5 shows as "02.50".
                TextOutlined sliderValue = new TextOutlined((slider.GetValue() * valueMult).ToString("00.00") + valueSuffix, Fonts.Default, 22);
                sliderValue.Position = new Vector2f(Sprite_Bar.Width + 10, -14);
                sliderValue.Color = sliderLabel.Color;
                Groupper.AddChild(sliderValue);
                slider.ValueText = sliderValue;
                slider.ValueTextMulti = valueMult;
                slider.ValueTextSuffix = valueSuffix;
            }

            // Tick marks at the middle, quarter and three-quarter points of the bar.
            RectangleShape sliderPos1 = new RectangleShape(new Vector2f(3, 6));
            sliderPos1.Position = new Vector2f((Sprite_Bar.Width - 12) / 2, -15);
            sliderPos1.FillColor = new Color(88, 81, 73);

            RectangleShape sliderPos2 = new RectangleShape(new Vector2f(2, 3));
            sliderPos2.Position = new Vector2f((Sprite_Bar.Width - 10) / 4, -12);
            sliderPos2.FillColor = new Color(88, 81, 73);

            RectangleShape sliderPos3 = new RectangleShape(new Vector2f(2, 3));
            sliderPos3.Position = new Vector2f((Sprite_Bar.Width - 10) * 0.75f, -12);
            sliderPos3.FillColor = new Color(88, 81, 73);

            Groupper.AddChild(Sprite_Bar);
            Groupper.AddChild(sliderPos1);
            Groupper.AddChild(sliderPos2);
            Groupper.AddChild(sliderPos3);

            Groupper.AddChild(slider.Fill);

            Groupper.AddChild(Sprite_Slider);

            // Read after the group and bar are attached to Menu, so the global position includes
            // every parent offset.
            slider.Offset = Sprite_Bar.GlobalPosition();

            return slider;
        }
    }
}
