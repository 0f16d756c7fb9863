/*
 * Runs the options screen: a panel that slides up over a darkening backdrop and holds four tabs
 * (game, display, audio, controls) plus an advanced game settings panel. SetupGraphics builds
 * every widget and fills it from Game.Config. ShowTab and SetLayout open one tab at a time and
 * rewire keyboard and controller navigation for it. Each widget reports through OnFunction, which
 * writes most settings straight into Game.Config. Resolution and display mode are read from the
 * widgets only when Save commits, which may rebuild the window. ChangesMade gates the accept
 * button, and closing with unsaved changes raises a prompt whose answer comes back through
 * OnFunction as ACCEPT_CLOSE or CLOSE.
 */
using SFML.Audio;
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.UI.Components;

namespace TALBETRA.UI
{
    class OptionsMenu : UserInterface
    {
        /// <summary>
        /// Width of the panel. It is used to centre the panel horizontally, to right-align
        /// dropdowns at BackWidth - width - 80, and to place the cancel button at the panel's right
        /// edge.
        /// </summary>
        float BackWidth = 1200f;

        /// <summary>
        /// The panel sprite. Tabs, the title and the accept and cancel buttons are its children, so
        /// changing Menu.Y in Update slides all of them together.
        /// </summary>
        AnimatedSprite Menu;
        /// <summary>
        /// Full-screen black rectangle behind the panel. Its alpha is eased toward GreyAlphaTarget
        /// every Update.
        /// </summary>
        RectangleShape Grey;

        OptionsSubMenu Tab_Game;
        OptionsSubMenu Tab_Display;
        OptionsSubMenu Tab_Audio;
        ControlBindings Tab_Controls;
        public AdvancedGameSettings AdvGameSettings;
        /// <summary>
        /// The open tab. Null means no tab is open. ShowTab closes the tab instead of reopening it
        /// when it is asked for the tab that is already open.
        /// </summary>
        OptionsSubMenu CurrentTab = null;

        Button Button_Accept;
        Button Button_Cancel;

        Button Button_GameTab;
        Button Button_DisplayTab;
        Button Button_AudioTab;
        Button Button_ControlsTab;

        /// <summary>
        /// Index order matters: UpdateSettings and the DISPLAY_ASPECT_RATIO case treat 0 as 16:9, 1
        /// as 16:10, 2 as 4:3 and 3 as Custom, which swaps the resolution dropdown for a free text
        /// box.
        /// </summary>
        List<string> AspectRatios = new List<string>() { "16:9", "16:10", "4:3", "Custom" };
        /// <summary>
        /// Entries must keep the exact "W x H" form. UpdateSettings matches them against a string
        /// built the same way from Game.Config.Resolution, and Save strips the spaces and splits on
        /// 'x'. Each list is in ascending order, so its last entry is the largest.
        /// </summary>
        List<string> Resolutions_4_3 = new List<string>() { "640 x 480", "720 x 576", "800 x 600", "1024 x 768", "1152 x 864", "1280 x 960", "1280 x 1024", "1600 x 1200" };
        List<string> Resolutions_16_9 = new List<string>() { "1176 x 664", "1280 x 720", "1360 x 768", "1366 x 768", "1600 x 900", "1920 x 1080", "2048 x 1152", "2560 x 1440", "3840 x 2160" };
        List<string> Resolutions_16_10 = new List<string>() { "720 x 480", "1280 x 768", "1280 x 800", "1440 x 900", "1600 x 1024", "1680 x 1050", "1920 x 1200", "2560 x 1600" };
        /// <summary>
        /// The selected index is stored as-is in Game.Config.Fullscreen. Index 2 disables the
        /// aspect ratio and resolution dropdowns and forces the desktop resolution.
        /// </summary>
        List<string> DisplayModes = new List<string>() { Language.UI_SET_DISPLAY_MODE_W, Language.UI_SET_DISPLAY_MODE_FS, Language.UI_SET_DISPLAY_MODE_FSW };
        /// <summary>
        /// Entries are parsed with int.Parse when picked. SetupGraphics appends the configured
        /// level if it is not already listed, so its index can always be found.
        /// </summary>
        List<string> AALevels = new List<string>() { "0", "2", "4", "6", "8", "12" };

        DropDownList Display_AspectRatio;
        DropDownList Display_Resolution;
        InputTextBox Display_ResolutionCustom;
        DropDownList Display_DisplayMode;
        DropDownList Display_AA;
        Slider Display_FrameRateCap;
        Button Display_VSync;
        Button Display_HighResSprites;

        Slider Audio_Master;
        Slider Audio_Sound;
        Slider Audio_Music;
        Slider Audio_UI;
        Slider Audio_Voice;

        Button Button_ResetControls;

        DropDownList Game_Crosshair;
        DropDownList Game_AimLine;
        Button Game_JoyVibrateOnDamage;
        Button Game_AimLineCoopColours;
        Button Game_SkipTitle;
        Button Game_PreloadAssets;
        Button Game_ShowPingOnHUD;
        public Button Game_AdvancedGameSettings;

        /// <summary>
        /// Help line for the selected component. ShowHelp moves HelpMessageTarget, and Update eases
        /// the text's Y toward it.
        /// </summary>
        TextOutlined HelpMessage;
        Vector2f HelpMessageTarget;

        /// <summary>
        /// Where Update eases the panel to: Y 0 while open, Game.Size.Y + 100 once Close has
        /// started.
        /// </summary>
        Vector2f PosDestination;

        SFML.Graphics.Color GeneralTextColour = new SFML.Graphics.Color(117, 114, 105);
        /// <summary>
        /// Backdrop alpha: 100 while open. Close sets it to 0 so the backdrop fades out as the
        /// panel leaves.
        /// </summary>
        byte GreyAlphaTarget = 100;
        /// <summary>
        /// Set by Close. Once set, Update removes the menu from its parent after the panel has
        /// moved more than 20 px below the screen.
        /// </summary>
        bool Closing = false;

        bool _ChangesMade = false;
        /// <summary>
        /// Besides storing the flag, the setter dims the accept button to alpha 120 and disables it
        /// when false, and shows it at full alpha and enabled when true. The null check lets the
        /// flag be set before SetupGraphics has created the button.
        /// </summary>
        public bool ChangesMade
        {
            get => _ChangesMade;
            set
            {
                _ChangesMade = value;
                if (Button_Accept != null)
                {
                    Button_Accept.Sprite.SetColor(new SFML.Graphics.Color(255, 255, 255, (_ChangesMade ? byte.MaxValue : (byte)120)), true, false);
                    Button_Accept.Enabled = _ChangesMade;
                }
            }
        }
        /// <summary>
        /// Starts true. The prompt's CLOSE answer clears it, so the next Close skips the prompt and
        /// calls Game.Config.Load() instead of asking again.
        /// </summary>
        bool PromptChanges = true;

        #region CONSTANTS
        /// <summary>
        /// Function ids that components pass to OnFunction. OnFunction sends any id of 50 or more
        /// to the bindings tab before the switch runs, so every value here has to stay below 50.
        /// ACCEPT_CLOSE and CLOSE are the two answers of the save-changes prompt.
        /// </summary>
        const int CANCEL = 0,
            ACCEPT = 1,
            TAB_GAME = 2,
            TAB_DISPLAY = 3,
            TAB_AUDIO = 4,
            TAB_CONTROLS = 5,

            ACCEPT_CLOSE = 6,
            CLOSE = 7,

            DISPLAY_ASPECT_RATIO = 10,
            DISPLAY_RESOLUTION = 11,
            DISPLAY_DISPLAY_MODE = 12,
            DISPLAY_AA = 13,
            DISPLAY_VSYNC = 14,
            DISPLAY_FRAME_RATE_CAP = 15,
            DISPLAY_HIGH_RES_SPRITES = 16,

            AUDIO_MASTER = 20,
            AUDIO_SOUND = 21,
            AUDIO_MUSIC = 22,
            AUDIO_UI = 23,
            AUDIO_VOICE = 24,

            RESET_CONTROLS = 30,

            GAME_JOY_ANALOG_EVADE = 40,
            GAME_JOY_VIBRATE_ON_DAMAGE = 41,
            GAME_CROSSHAIR = 42,
            GAME_AIMLINE = 43,
            GAME_AIMLINE_COOPCOLOURS = 44,
            GAME_SKIP_TITLE = 45,
            GAME_PRELOADING = 46,
            GAME_SHOW_PING_ON_HUD = 47,
            GAME_ADVANCED_GAME_SETTINGS = 48;
        /// <summary>
        /// Public, unlike the other ids, and kept in the same below-50 range. OnFunction cycles the
        /// bindings tab's player number through 0 to 3 for them.
        /// </summary>
        public const int CHANGE_PLAYER_RIGHT = 31,
            CHANGE_PLAYER_LEFT = 32;
        #endregion
        /// <summary>
        /// Only sets the Esc behaviour. All graphics and widgets are built later in SetupGraphics.
        /// </summary>
        public OptionsMenu(Game game) : base(game)
        {
            CloseOnEsc = true;
        }
        /// <summary>
        /// The five audio sliders are deinitialised and then nulled. The null check on Audio_Master
        /// skips them if setup never ran or Deinit already ran. Nulling them also makes later
        /// UpdateSettings calls skip the audio block.
        /// </summary>
        public override void Deinit()
        {
            base.Deinit();
            if (Audio_Master != null)
            {
                Audio_Master.Deinit();
                Audio_Sound.Deinit();
                Audio_Music.Deinit();
                Audio_UI.Deinit();
                Audio_Voice.Deinit();

                Audio_Master = null;
                Audio_Sound = null;
                Audio_Music = null;
                Audio_UI = null;
                Audio_Voice = null;
            }
            if (Tab_Game != null)
                Tab_Game.Deinit();
            if (Tab_Display != null)
                Tab_Display.Deinit();
            if (Tab_Audio != null)
                Tab_Audio.Deinit();
            if (Tab_Controls != null)
                Tab_Controls.Deinit();
        }
        /// <summary>
        /// Clears the game's reference when this menu leaves the display tree, so Game.OptionsMenu
        /// never points at a removed menu.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();
            if (Game.OptionsMenu != null)
                Game.OptionsMenu = null;
        }
        /// <summary>
        /// recreated is true when the menu is rebuilt rather than opened. In that case the old
        /// children are cleared, the panel starts in place at Y 0, and the display tab opens
        /// instantly. Otherwise the panel starts 100 px below the screen and slides up.
        /// </summary>
        public override void SetupGraphics(bool recreated)
        {
            if (recreated) Clear(false);

            // Starts fully transparent. Update fades it in toward GreyAlphaTarget.
            Grey = new RectangleShape(new Vector2f(Game.Size.X, Game.Size.Y));
            Grey.FillColor = new Color(0, 0, 0, 0);
            AddChild(Grey, true, true);

            Menu = Graphics.GetAnimatedSprite(Game, "gui/menu/options/main.xml", true, true);

            // The int cast covers the whole difference before the integer halving. With a
            // 1921-wide window: (int)(1921 - 1200) = 721, and 721 / 2 = 360.
            Menu.Position = new Vector2f((int)(Game.Size.X - BackWidth) / 2, recreated ? 0 : Game.Size.Y + 100);

            PosDestination = new Vector2f(Menu.X, 0);

            AddChild(Menu, true, true);

            // The title font depends on Language.FONT. The title is centred across 1224 px rather
            // than BackWidth.
            TextOutlined text = new TextOutlined(Language.UI_SET.ToUpper(), Language.FONT == 0 ? Fonts.Grobold : Fonts.Default, 80, 5, new Vector2f(0, 3));
            text.Color = new Color(225, 221, 218);
            text.OutlineColour = new Color(39, 31, 21);
            text.Position = new Vector2f((1224 - text.GetLocalBounds().Width) / 2, 20);
            Menu.AddChild(text, true, true);

            // The four tab bodies sit stacked at Y 680, 780, 880 and 980 inside the panel. ShowTab
            // slides the chosen one up to Y 150, and RetractToDefaultPos sends it back.
            Tab_Game = new OptionsSubMenu(this, "game", new Vector2f(0, 680));
            Menu.AddChild(Tab_Game, true, true);

            Tab_Display = new OptionsSubMenu(this, "display", new Vector2f(0, 780));
            Menu.AddChild(Tab_Display, true, true);

            Tab_Audio = new OptionsSubMenu(this, "audio", new Vector2f(0, 880));
            Menu.AddChild(Tab_Audio, true, true);

            Tab_Controls = new ControlBindings(this, this, new Vector2f(0, 980));
            Menu.AddChild(Tab_Controls, true, true);

            // Every tab starts inert. ShowTab enables the components of only the tab it opens.
            Tab_Game.ComponentsEnabled = false;
            Tab_Display.ComponentsEnabled = false;
            Tab_Audio.ComponentsEnabled = false;
            Tab_Controls.ComponentsEnabled = false;

            float labelMaxWidth = 1000;

            // The cancel button sits near the bottom of the panel's right edge. Accept sits 130 px
            // above it, and the reset-controls button 320 px above accept.
            Button_Cancel = AddButton("gui/button/close.xml", CANCEL, Menu);
            Button_Cancel.Position = new Vector2f(BackWidth, Game.Size.Y - 85);

            Button_Accept = AddButton("gui/button/tick.xml", ACCEPT, Menu);
            Button_Accept.Position = Button_Cancel.Position - new Vector2f(0, 130);

            Button_GameTab = AddButton(Tab_Game.Title, TAB_GAME);
            Button_DisplayTab = AddButton(Tab_Display.Title, TAB_DISPLAY);
            Button_AudioTab = AddButton(Tab_Audio.Title, TAB_AUDIO);
            Button_ControlsTab = AddButton(Tab_Controls.Title, TAB_CONTROLS);

            // The same pair of handlers serves all four header buttons. They recolour the header
            // label yellow while selected and pale while not.
            Button_GameTab.OnSelected += TabButtonOnSelected;
            Button_GameTab.OnUnselected += TabButtonOnUnselected;
            Button_DisplayTab.OnSelected += TabButtonOnSelected;
            Button_DisplayTab.OnUnselected += TabButtonOnUnselected;
            Button_AudioTab.OnSelected += TabButtonOnSelected;
            Button_AudioTab.OnUnselected += TabButtonOnUnselected;
            Button_ControlsTab.OnSelected += TabButtonOnSelected;
            Button_ControlsTab.OnUnselected += TabButtonOnUnselected;

            // The hit area is widened to 1100 × 95 px and starts 20 px above the button, so
            // clicking anywhere along a header row selects it.
            Button_GameTab.HitRect = new FloatRect(0, -20, BackWidth - 100, 95);
            Button_DisplayTab.HitRect = new FloatRect(0, -20, BackWidth - 100, 95);
            Button_AudioTab.HitRect = new FloatRect(0, -20, BackWidth - 100, 95);
            Button_ControlsTab.HitRect = new FloatRect(0, -20, BackWidth - 100, 95);

            // The game-tab checkboxes run down x 125 in 60 px steps from y 320 to 560. Each takes
            // its initial state from Game.Config, and its Help text is shown by ShowHelp when it
            // gets the selection.
            Game_AimLineCoopColours = AddCheckboxWidthLabel(Tab_Game, Language.UI_SET_GAME_AIMLINE_COLOURS, new SFML.System.Vector2f(125, 320), GAME_AIMLINE_COOPCOLOURS, labelMaxWidth);
            Game_AimLineCoopColours.Checked = Game.Config.AimLineCoopColours;
            Game_AimLineCoopColours.Help = Language.UI_SET_GAME_AIMLINE_COLOURS_HELP;

            Game_JoyVibrateOnDamage = AddCheckboxWidthLabel(Tab_Game, Language.UI_SET_GAME_JOY_VIBRATE, new SFML.System.Vector2f(125, 380), GAME_JOY_VIBRATE_ON_DAMAGE, labelMaxWidth);
            Game_JoyVibrateOnDamage.Checked = Game.Config.JoyVibrateOnDamage;
            Game_JoyVibrateOnDamage.Help = Language.UI_SET_GAME_JOY_VIBRATE_HELP;

            Game_SkipTitle = AddCheckboxWidthLabel(Tab_Game, Language.UI_SET_GAME_SKIP_TITLE, new SFML.System.Vector2f(125, 440), GAME_SKIP_TITLE, labelMaxWidth);
            Game_SkipTitle.Checked = Game.Config.SkipTitleScreen;
            Game_SkipTitle.Help = Language.UI_SET_GAME_SKIP_TITLE_HELP;

            Game_PreloadAssets = AddCheckboxWidthLabel(Tab_Game, Language.UI_SET_GAME_PRELOAD_ASSETS, new SFML.System.Vector2f(125, 500), GAME_PRELOADING, labelMaxWidth);
            Game_PreloadAssets.Checked = Game.Config.PreloadGameAssets;
            Game_PreloadAssets.Help = Language.UI_SET_GAME_PRELOAD_ASSETS_HELP;

            Game_ShowPingOnHUD = AddCheckboxWidthLabel(Tab_Game, Language.UI_SET_GAME_SHOW_PING, new SFML.System.Vector2f(125, 560), GAME_SHOW_PING_ON_HUD, labelMaxWidth);
            Game_ShowPingOnHUD.Checked = Game.Config.ShowPingOnHud;
            Game_ShowPingOnHUD.Help = Language.UI_SET_GAME_SHOW_PING_HELP;

            // The casts below assume AddTextButton returns a TextButton. The text keeps scale 1 on
            // hover and changes only colour.
            Game_AdvancedGameSettings = AddTextButton(Language.UI_SET_GAME_ADV, 32, GAME_ADVANCED_GAME_SETTINGS, Tab_Game, Fonts.Default, 3f);
            (Game_AdvancedGameSettings as TextButton).ScaleOnHover = 1f;
            (Game_AdvancedGameSettings as TextButton).TextDefaultColor = new SFML.Graphics.Color(225, 221, 218);
            (Game_AdvancedGameSettings as TextButton).TextHoverColor = new SFML.Graphics.Color(248, 203, 24);
            (Game_AdvancedGameSettings as TextButton).Text.OutlineColour = new SFML.Graphics.Color(39, 31, 21);
            // The left edge is 1160 minus half the text width, which centres the text on x 1160
            // whatever its length.
            Game_AdvancedGameSettings.Position = new Vector2f(580 * 2 - (Game_AdvancedGameSettings as TextButton).Text.GetLocalBounds().Width / 2, 600);

            // A crosshair is stored as its list index. SelectItem takes Game.Config.Crosshair
            // directly, and OnFunction writes SelectedItem back.
            Game_Crosshair = AddDropDownList(GAME_CROSSHAIR, Language.UI_SET_GAME_CROSSHAIR, new List<string>() { Language.UI_SET_GAME_CROSSHAIR_1, Language.UI_SET_GAME_CROSSHAIR_2, Language.UI_SET_GAME_CROSSHAIR_3 }, 30);
            Game_Crosshair.SetPosition(100, 160);
            Game_Crosshair.SelectItem(Game.Config.Crosshair);
            Tab_Game.AddChild(Game_Crosshair, true, true);

            Game_AimLine = AddDropDownList(GAME_AIMLINE, Language.UI_SET_GAME_AIMLINE, new List<string>() { Language.UI_SET_GAME_AIMLINE_1, Language.UI_SET_GAME_AIMLINE_2, Language.UI_SET_GAME_AIMLINE_3 }, 30);
            Game_AimLine.SetPosition(BackWidth - Game_AimLine.Main.Width - 80, 160);
            Game_AimLine.SelectItem(Game.Config.AimLine);
            Tab_Game.AddChild(Game_AimLine, true, true);

            // This checkbox is disabled and faded to alpha 40 once Game.Started is true. Save only
            // clears cached graphics and rebuilds the window for a new graphic pack while the game
            // has not started.
            Display_HighResSprites = AddCheckboxWidthLabel(Tab_Display, Language.UI_SET_DISPLAY_GRAPHIC_PACK, new SFML.System.Vector2f(125, 660), DISPLAY_HIGH_RES_SPRITES, 450f);
            Display_HighResSprites.Checked = Game.Config.GraphicPack == 1;
            Display_HighResSprites.Help = Language.UI_SET_DISPLAY_GRAPHIC_PACK_HELP;
            Display_HighResSprites.Enabled = !Game.Started;
            if (Game.Started)
                Display_HighResSprites.SetAlpha(40, true);

            Display_VSync = AddCheckboxWidthLabel(Tab_Display, Language.UI_SET_DISPLAY_VS, new SFML.System.Vector2f(125, 560), DISPLAY_VSYNC, 450f);
            Display_VSync.Checked = Game.Config.VSync;

            // The slider holds a 0–1 fraction mapped onto 30–300 FPS: value = (FPSLimit - 30) /
            // 270, shown as 30 + value × 270 with format "0". The snap marks work out to 60, 120,
            // 144, 165, 180 and 240 FPS; for example, 0.42222223 × 270 + 30 = 144.
            Display_FrameRateCap = AddSlider(Tab_Display, Language.UI_SET_DISPLAY_FRAMERATECAP, "", DISPLAY_FRAME_RATE_CAP, new Vector2f(BackWidth - 450, 580), ((Game.Config.FPSLimit - 30) / 270f), true, 270f, "", "0", 30, true, new float[] { 30 / 270f, 90 / 270f, 0.42222223f, 0.5f, 0.5555556f, 210 / 270f }, false, "", 400f);
            Display_FrameRateCap.SnapToMidPoints = false;
            // One increment is 1/270 of the range, so each step moves the cap by one FPS.
            Display_FrameRateCap.IncAmount = 1f / 270f;
            // Typing in the value box drives the slider through FrameRateCap_TextChanged.
            // FrameRateCap_TextDeselected clamps short or empty input when focus leaves the box.
            Display_FrameRateCap.ValueInputText.TextChanged += FrameRateCap_TextChanged;
            Display_FrameRateCap.ValueInputText.Deselected += FrameRateCap_TextDeselected;
            Display_FrameRateCap.ValueInputText.RestrictToNumbers = true;

            // An AA level missing from the list is appended, so the IndexOf below cannot return
            // -1. For example, a configured level of 16 adds "16" as the last entry.
            if (AALevels.IndexOf(Game.Config.AALevel.ToString()) == -1) AALevels.Add(Game.Config.AALevel.ToString());
            Display_AA = AddDropDownList(DISPLAY_AA, Language.UI_SET_DISPLAY_AA, AALevels, 30, 0, true, new Vector2f(), Fonts.ComicBook, Fonts.Default);
            Display_AA.SetPosition(BackWidth - Display_AA.Main.Width - 80, 360);
            Display_AA.SelectItem(AALevels.IndexOf(Game.Config.AALevel.ToString()));
            Tab_Display.AddChild(Display_AA, true, true);

            Display_DisplayMode = AddDropDownList(DISPLAY_DISPLAY_MODE, Language.UI_SET_DISPLAY_MODE, DisplayModes, 30);
            Display_DisplayMode.SetPosition(100, 360);
            // The display mode is stored as an index, so the config value selects the item
            // directly.
            Display_DisplayMode.SelectItem(Game.Config.Fullscreen);
            Tab_Display.AddChild(Display_DisplayMode, true, true);

            Display_AspectRatio = AddDropDownList(DISPLAY_ASPECT_RATIO, Language.UI_SET_DISPLAY_ASPECT, AspectRatios, 45, 0, true, new SFML.System.Vector2f(), Fonts.ComicBook, Fonts.Default);
            Display_AspectRatio.SetPosition(100, 160);
            Tab_Display.AddChild(Display_AspectRatio, true, true);

            // Starts with the 16:9 list. UpdateSettings later swaps in the list that matches the
            // configured resolution.
            Display_Resolution = AddDropDownList(DISPLAY_RESOLUTION, null, Resolutions_16_9, 45, 0, true, new SFML.System.Vector2f(), Fonts.ComicBook, Fonts.Default);
            Display_Resolution.SetPosition(BackWidth - Display_Resolution.Main.Width - 80, 160);
            Tab_Display.AddChild(Display_Resolution, true, true);

            // Free text box for the Custom aspect ratio. It has the dropdown's width and sits 30
            // px below the dropdown's position, and only one of the two is visible at a time. Its
            // initial text is replaced by the configured resolution a few lines below.
            Display_ResolutionCustom = new InputTextBox(this, Resolutions_16_9[0], Fonts.ComicBook, 45, Display_Resolution.Main.Width, 0);
            Display_ResolutionCustom.Position = Display_Resolution.Position + new Vector2f(0, 30);
            Display_ResolutionCustom.Name = Language.UI_SET_DISPLAY_RES;
            Display_ResolutionCustom.MaxLength = 80;
            Display_ResolutionCustom.Style = new ShapeStyle
            {
                TextColour = new SFML.Graphics.Color(117, 114, 105),
                BackColour = new SFML.Graphics.Color(255, 248, 219),
                BackOutlineColour = new SFML.Graphics.Color(88, 81, 73),
                BackOutlineThickness = 4
            };
            Display_ResolutionCustom.StyleOver = new ShapeStyle
            {
                TextColour = new SFML.Graphics.Color(117, 114, 105),
                BackColour = new SFML.Graphics.Color(220, 214, 189),
                BackOutlineColour = new SFML.Graphics.Color(40, 37, 33),
                BackOutlineThickness = 4
            };
            Display_ResolutionCustom.StyleActive = new ShapeStyle
            {
                TextColour = new SFML.Graphics.Color(117, 114, 105),
                BackColour = new SFML.Graphics.Color(255, 252, 244),
                BackOutlineColour = new SFML.Graphics.Color(40, 37, 33),
                BackOutlineThickness = 4
            };
            Display_ResolutionCustom.DisplayedString = Game.Config.Resolution.X + " x " + Game.Config.Resolution.Y;
            // OnInput plays a typing sound and flags unsaved changes for every character typed.
            Display_ResolutionCustom.TextChanged += OnInput;
            // Added to Components by hand as well as to the tab's display tree, because it is
            // built directly and not through an Add helper.
            Components.Add(Display_ResolutionCustom);
            Tab_Display.AddChild(Display_ResolutionCustom, true, true);

            TextOutlined displayResLabel = new TextOutlined(Language.UI_SET_DISPLAY_RES, Fonts.Default, 50, 0, new SFML.System.Vector2f());
            displayResLabel.Color = GeneralTextColour;
            FloatRect temp = displayResLabel.Text.GetGlobalBounds();
            // One label serves both the dropdown and the text box because they share an x
            // position. It is centred over the dropdown's width and sits 12 px above it.
            displayResLabel.Position = Display_Resolution.Position + new Vector2f((Display_Resolution.Main.Width - temp.Width) / 2, -temp.Height - 12);
            Tab_Display.AddChild(displayResLabel, true, true);

            // Volumes are stored as 0–100 and shown as 0–1 fractions. Each slider gets the default
            // quarter marks and a speaker or music icon on both ends. Master is centred on its own
            // row, with the other four in a two-column grid below it.
            Audio_Master = AddSlider(Tab_Audio, Language.UI_SET_AUDIO_MASTER, "", AUDIO_MASTER, new Vector2f(475.5f, 200), Game.Config.MasterVolume / 100f, false, 1f, "", "00.00", 0f, false, null, true, "gui/icon/sound.xml");
            Audio_Sound = AddSlider(Tab_Audio, Language.UI_SET_AUDIO_GENERAL, "", AUDIO_SOUND, new Vector2f(200, 400), Game.Config.SoundVolume / 100f, false, 1f, "", "00.00", 0f, false, null, true, "gui/icon/sound.xml");
            Audio_Music = AddSlider(Tab_Audio, Language.UI_SET_AUDIO_MUSIC, "", AUDIO_MUSIC, new Vector2f(751, 400), Game.Config.MusicVolume / 100f, false, 1f, "", "00.00", 0f, false, null, true, "gui/icon/music.xml");
            Audio_Voice = AddSlider(Tab_Audio, Language.UI_SET_AUDIO_VOICE, "", AUDIO_VOICE, new Vector2f(200, 600), Game.Config.VoiceVolume / 100f, false, 1f, "", "00.00", 0f, false, null, true, "gui/icon/sound.xml");
            Audio_UI = AddSlider(Tab_Audio, Language.UI_SET_AUDIO_UI, "", AUDIO_UI, new Vector2f(751, 600), Game.Config.UIVolume / 100f, false, 1f, "", "00.00", 0f, false, null, true, "gui/icon/sound.xml");

            // The reset button is a child of the controls tab, so it slides in and out with that
            // tab.
            AnimatedSprite btnReset = Graphics.GetAnimatedSprite(Game, "gui/button/reset.xml", false, true);
            btnReset.Position = Button_Accept.Position - new Vector2f(0, 320);
            Tab_Controls.AddChild(btnReset, true, true);
            Button_ResetControls = AddButton(btnReset, RESET_CONTROLS);

            // Cancel is the initial default selection. SetLayout replaces it whenever a tab layout
            // is applied.
            SelectionDefault = Button_Cancel;

            // The advanced settings panel is built now but opened only from the
            // GAME_ADVANCED_GAME_SETTINGS case. Its selection is cleared here so nothing in it
            // stays selected before then.
            AdvGameSettings = new AdvancedGameSettings(Game, this);
            if (AdvGameSettings.Selection != null)
                AdvGameSettings.Selection.Unselect();
            AddChild(AdvGameSettings, true, true);

            // Set only now that Button_Accept exists, so the setter also dims and disables it.
            ChangesMade = false;

            // The widgets are synced from config before a tab opens. A rebuilt menu reopens the
            // display tab without sliding it in.
            UpdateSettings();
            ShowTab(recreated ? Tab_Display : Tab_Game, recreated);

            // Created after ShowTab on purpose. SetLayout may select a component, and ShowHelp
            // returns early while HelpMessage is still null. The rest position at Y -6 keeps the
            // text above the screen.
            HelpMessage = new TextOutlined("", Fonts.Default, 24u, 2f, new Vector2f(0f, 2f));
            HelpMessage.Position = new Vector2f(Game.UIBounds.Left + 8f, -6f);
            HelpMessageTarget = new Vector2f(Game.UIBounds.Left + 8f, -6f);
            AddChild(HelpMessage, true, true);
        }
        /// <summary>
        /// Sets the up, down, left and right neighbours used for keyboard and controller
        /// navigation. Links stay on components between calls, so the first block resets the links
        /// shared by every layout. The display block and the switch then override what each layout
        /// needs. Normal, used when no tab is open, gets only the shared links.
        /// </summary>
        void SetLayout(OptionsMenuLayout layout)
        {
            Button_Accept.ComponentDown = Button_Cancel;
            Button_Cancel.ComponentUp = Button_Accept;

            Button_GameTab.ComponentDown = Button_DisplayTab;
            Button_DisplayTab.ComponentUp = Button_GameTab;
            Button_DisplayTab.ComponentDown = Button_AudioTab;
            Button_AudioTab.ComponentUp = Button_DisplayTab;
            Button_AudioTab.ComponentDown = Button_ControlsTab;
            Button_ControlsTab.ComponentUp = Button_AudioTab;
            Button_GameTab.ComponentRight = Button_Cancel;
            Button_DisplayTab.ComponentRight = Button_Cancel;
            Button_AudioTab.ComponentRight = Button_Cancel;
            Button_ControlsTab.ComponentRight = Button_Cancel;
            // With no tab open the controls header is the bottom of the list. The Controls layout
            // points it at the player selector instead.
            Button_ControlsTab.ComponentDown = null;

            // require to flip these round when navigating multiple times into sub menu
            if (layout == OptionsMenuLayout.Display || layout == OptionsMenuLayout.DisplayCustomRes)
            {
                Button_Accept.ComponentLeft = Button_DisplayTab;
                Button_Cancel.ComponentLeft = Button_DisplayTab;
                Button_DisplayTab.ComponentDown = Display_AspectRatio;
                Display_AspectRatio.ComponentUp = Button_DisplayTab;
                Display_AspectRatio.ComponentDown = Display_DisplayMode;
                Display_DisplayMode.ComponentUp = Display_AspectRatio;
                Display_DisplayMode.ComponentDown = Display_VSync;
                Display_DisplayMode.ComponentRight = Display_AA;
                Display_AA.ComponentUp = Display_AspectRatio;
                Display_AA.ComponentDown = Display_FrameRateCap;
                Display_AA.ComponentLeft = Display_DisplayMode;
                Display_VSync.ComponentUp = Display_DisplayMode;
                Display_VSync.ComponentRight = Display_FrameRateCap;
                Display_VSync.ComponentDown = Display_HighResSprites;
                Display_HighResSprites.ComponentUp = Display_VSync;
                Display_HighResSprites.ComponentDown = Button_AudioTab;
                Display_HighResSprites.ComponentRight = Display_FrameRateCap;
                Display_FrameRateCap.ComponentUp = Display_AA;
                Display_FrameRateCap.ComponentDown = Button_AudioTab;
                Display_FrameRateCap.ComponentLeft = Display_VSync;
                Display_FrameRateCap.ComponentRight = Display_FrameRateCap.ValueInputText;
                Display_FrameRateCap.ValueInputText.ComponentLeft = Display_FrameRateCap;
                Display_FrameRateCap.ValueInputText.ComponentUp = Display_AA;
                Display_FrameRateCap.ValueInputText.ComponentDown = Button_AudioTab;
                Button_AudioTab.ComponentUp = Display_HighResSprites;
                SelectionDefault = Button_DisplayTab;
            }

            // Normal has no case, so SelectionDefault keeps whatever the previous layout set,
            // which is that tab's header button after a tab is closed.
            switch (layout)
            {
                case OptionsMenuLayout.Game:
                    Button_Cancel.ComponentLeft = Button_GameTab;
                    Button_Accept.ComponentLeft = Button_GameTab;
                    Button_GameTab.ComponentDown = Game_Crosshair;
                    Game_Crosshair.ComponentUp = Button_GameTab;
                    Game_Crosshair.ComponentDown = Game_AimLineCoopColours;
                    Game_Crosshair.ComponentRight = Game_AimLine;
                    Game_AimLine.ComponentUp = Button_GameTab;
                    Game_AimLine.ComponentLeft = Game_Crosshair;
                    Game_AimLine.ComponentRight = Button_Cancel;
                    Game_AimLine.ComponentDown = Game_AimLineCoopColours;
                    Game_AimLineCoopColours.ComponentUp = Game_Crosshair;
                    Game_AimLineCoopColours.ComponentDown = Game_JoyVibrateOnDamage;
                    Game_JoyVibrateOnDamage.ComponentUp = Game_AimLineCoopColours;
                    Game_JoyVibrateOnDamage.ComponentDown = Game_SkipTitle;
                    Game_JoyVibrateOnDamage.ComponentRight = Button_Cancel;
                    Game_SkipTitle.ComponentUp = Game_JoyVibrateOnDamage;
                    Game_SkipTitle.ComponentDown = Game_PreloadAssets;
                    Game_SkipTitle.ComponentRight = Button_Cancel;
                    Game_PreloadAssets.ComponentUp = Game_SkipTitle;
                    Game_PreloadAssets.ComponentDown = Game_ShowPingOnHUD;
                    Game_PreloadAssets.ComponentRight = Button_Cancel;
                    Game_ShowPingOnHUD.ComponentUp = Game_PreloadAssets;
                    Game_ShowPingOnHUD.ComponentDown = Game_AdvancedGameSettings;
                    Game_ShowPingOnHUD.ComponentRight = Game_AdvancedGameSettings;
                    Game_AdvancedGameSettings.ComponentUp = Game_ShowPingOnHUD;
                    Game_AdvancedGameSettings.ComponentRight = Button_Cancel;
                    Game_AdvancedGameSettings.ComponentLeft = Game_ShowPingOnHUD;
                    Game_AdvancedGameSettings.ComponentDown = Button_DisplayTab;
                    Button_DisplayTab.ComponentUp = Game_AdvancedGameSettings;
                    SelectionDefault = Button_GameTab;
                    break;
                case OptionsMenuLayout.Display:
                    // The resolution dropdown is the right-hand neighbour of the aspect ratio
                    // dropdown. It also becomes the AA dropdown's up-link, replacing the aspect
                    // ratio link set above.
                    Display_AspectRatio.ComponentRight = Display_Resolution;
                    Display_Resolution.ComponentLeft = Display_AspectRatio;
                    Display_Resolution.ComponentDown = Display_AA;
                    Display_Resolution.ComponentRight = Button_Cancel;
                    Display_Resolution.ComponentUp = Button_DisplayTab;
                    Display_AA.ComponentUp = Display_Resolution;
                    Display_AA.ComponentRight = Button_Cancel;
                    break;
                case OptionsMenuLayout.DisplayCustomRes:
                    // Same wiring as the Display case, except that the custom text box takes the
                    // dropdown's place because the dropdown is hidden.
                    Display_AspectRatio.ComponentRight = Display_ResolutionCustom;
                    Display_ResolutionCustom.ComponentLeft = Display_AspectRatio;
                    Display_ResolutionCustom.ComponentDown = Display_AA;
                    Display_ResolutionCustom.ComponentRight = Button_Cancel;
                    Display_ResolutionCustom.ComponentUp = Button_DisplayTab;
                    Display_AA.ComponentUp = Display_ResolutionCustom;
                    break;
                case OptionsMenuLayout.Audio:
                    Button_Cancel.ComponentLeft = Button_AudioTab;
                    Button_Accept.ComponentLeft = Button_AudioTab;
                    Button_AudioTab.ComponentDown = Audio_Master;
                    // Down from either bottom audio slider lands on the controls header, and up
                    // from that header lands on the voice slider.
                    Button_ControlsTab.ComponentUp = Audio_Voice;
                    Audio_Master.ComponentUp = Button_AudioTab;
                    Audio_Master.ComponentDown = Audio_Sound;
                    Audio_Master.ComponentLeft = Audio_Music;
                    Audio_Master.ComponentRight = Audio_Music;
                    Audio_Music.ComponentUp = Audio_Master;
                    Audio_Music.ComponentDown = Audio_UI;
                    Audio_Music.ComponentLeft = Audio_Sound;
                    Audio_Sound.ComponentUp = Audio_Master;
                    Audio_Sound.ComponentDown = Audio_Voice;
                    Audio_Sound.ComponentRight = Audio_Music;
                    Audio_Voice.ComponentUp = Audio_Sound;
                    Audio_Voice.ComponentRight = Audio_UI;
                    Audio_Voice.ComponentDown = Button_ControlsTab;
                    Audio_UI.ComponentUp = Audio_Music;
                    Audio_UI.ComponentDown = Button_ControlsTab;
                    Audio_UI.ComponentLeft = Audio_Voice;
                    SelectionDefault = Button_AudioTab;
                    break;
                case OptionsMenuLayout.Controls:
                    Button_Cancel.ComponentLeft = Button_ControlsTab;
                    Button_Accept.ComponentLeft = Button_ControlsTab;
                    Button_Accept.ComponentUp = Button_ResetControls;
                    Button_ResetControls.ComponentDown = Button_Accept;
                    Button_ResetControls.ComponentUp = Button_ControlsTab;
                    Button_ResetControls.ComponentLeft = Button_ControlsTab;
                    Button_ControlsTab.ComponentDown = Tab_Controls.ChangePlayerLeft;
                    Tab_Controls.ChangePlayerLeft.ComponentUp = Button_ControlsTab;
                    Tab_Controls.ChangePlayerLeft.ComponentRight = Tab_Controls.ChangePlayerRight;
                    Tab_Controls.ChangePlayerRight.ComponentUp = Button_ControlsTab;
                    Tab_Controls.ChangePlayerRight.ComponentLeft = Tab_Controls.ChangePlayerLeft;
                    Tab_Controls.ChangePlayerRight.ComponentRight = Button_ResetControls;
                    // Binding rows may contain null gaps. A null neighbour is stepped over by
                    // linking to the entry two away, and the last row's down-link wraps to the
                    // first. For example, with rows [A, null, C], A.Down is C, C.Up is A and
                    // C.Down wraps back to A.
                    if (Tab_Controls.Bindings.Count > 0)
                    {
                        Tab_Controls.ChangePlayerLeft.ComponentDown = Tab_Controls.Bindings[0];
                        Tab_Controls.ChangePlayerRight.ComponentDown = Tab_Controls.Bindings[0];
                        for (int i = 0; i < Tab_Controls.Bindings.Count; i++)
                        {
                            if (Tab_Controls.Bindings[i] == null) continue;

                            Tab_Controls.Bindings[i].ComponentRight = Button_Cancel;

                            if (i == 0)
                                Tab_Controls.Bindings[i].ComponentUp = Tab_Controls.ChangePlayerLeft;
                            else
                            {
                                if (Tab_Controls.Bindings[i - 1] == null)
                                    Tab_Controls.Bindings[i].ComponentUp = Tab_Controls.Bindings[i - 2];
                                else
                                    Tab_Controls.Bindings[i].ComponentUp = Tab_Controls.Bindings[i - 1];
                            }
                            if (i == Tab_Controls.Bindings.Count - 1)
                                Tab_Controls.Bindings[i].ComponentDown = Tab_Controls.Bindings[0];
                            else
                            {
                                if (Tab_Controls.Bindings[i + 1] == null)
                                    Tab_Controls.Bindings[i].ComponentDown = Tab_Controls.Bindings[i + 2];
                                else
                                    Tab_Controls.Bindings[i].ComponentDown = Tab_Controls.Bindings[i + 1];
                            }
                        }
                    }
                    else
                    {
                        // With no binding rows, the same wiring is applied to the Plus button of
                        // each control graphic, using the same null skipping and wrap-around.
                        Tab_Controls.ChangePlayerLeft.ComponentDown = Tab_Controls.ControlGraphics[0].Plus;
                        Tab_Controls.ChangePlayerRight.ComponentDown = Tab_Controls.ControlGraphics[0].Plus;
                        for (int i = 0; i < Tab_Controls.ControlGraphics.Count; i++)
                        {
                            if (Tab_Controls.ControlGraphics[i] == null) continue;

                            if (i == 0)
                                Tab_Controls.ControlGraphics[i].Plus.ComponentUp = Tab_Controls.ChangePlayerLeft;
                            else
                            {
                                if (Tab_Controls.ControlGraphics[i - 1] == null)
                                    Tab_Controls.ControlGraphics[i].Plus.ComponentUp = Tab_Controls.ControlGraphics[i - 2].Plus;
                                else
                                    Tab_Controls.ControlGraphics[i].Plus.ComponentUp = Tab_Controls.ControlGraphics[i - 1].Plus;
                            }
                            if (i == Tab_Controls.ControlGraphics.Count - 1)
                                Tab_Controls.ControlGraphics[i].Plus.ComponentDown = Tab_Controls.ControlGraphics[0].Plus;
                            else
                            {
                                if (Tab_Controls.ControlGraphics[i + 1] == null)
                                    Tab_Controls.ControlGraphics[i].Plus.ComponentDown = Tab_Controls.ControlGraphics[i + 2].Plus;
                                else
                                    Tab_Controls.ControlGraphics[i].Plus.ComponentDown = Tab_Controls.ControlGraphics[i + 1].Plus;
                            }

                            Tab_Controls.ControlGraphics[i].Plus.ComponentRight = Button_Cancel;
                        }
                    }
                    SelectionDefault = Button_ControlsTab;
                    break;
            }
            // The default component is selected only when the last navigation was by keyboard or
            // controller, so mouse users see no forced highlight.
            if (!Game.NavigatedUIWithMouseLast) SelectionDefault.Select();
        }
        /// <summary>
        /// Esc with a tab open closes only that tab and leaves the menu up. Esc does nothing while
        /// the bindings tab is recording. Any other close, including Esc with no tab open, goes to
        /// the full close path.
        /// </summary>
        public override void Close(bool esc = false)
        {
            if (esc && CurrentTab != null)
            {
                if (CurrentTab == Tab_Controls && Tab_Controls.Recording) return;
                CurrentTab.RetractToDefaultPos();
                CurrentTab = null;
                SetLayout(OptionsMenuLayout.Normal);
                Button_GameTab.Enabled = true;
                Button_DisplayTab.Enabled = true;
                Button_AudioTab.Enabled = true;
                Button_ControlsTab.Enabled = true;
            }
            else
            {
                // With unsaved changes and PromptChanges still true, the menu disables its own
                // components, shows a save prompt and returns without closing. The prompt's answer
                // arrives as ACCEPT_CLOSE or CLOSE. After a CLOSE answer, PromptChanges is false
                // and this branch calls Game.Config.Load() instead.
                if (ChangesMade)
                {
                    if (PromptChanges)
                    {
                        if (Selection != null)
                            Selection.Unselect();
                        ComponentsEnabled = false;
                        AddChild(new Prompt(Game, this, ACCEPT_CLOSE, CLOSE, true, Language.UI_SET_SAVE_CHANGES), true, true);
                        return;
                    }
                    else
                        Game.Config.Load();
                }
                // Closing is animated rather than immediate: the backdrop fades out, the panel
                // heads 100 px below the screen, and Update removes the menu once Closing is set
                // and the panel is far enough down.
                base.Close(esc);
                GreyAlphaTarget = 0;
                PosDestination.Y = Game.Size.Y + 100;
                if (CurrentTab != null) CurrentTab.RetractToDefaultPos();
                Closing = true;
            }
        }
        /// <summary>
        /// With retrieveConfigInfo true, the configured resolution is looked up in each list to
        /// pick the aspect ratio and row. For example, 1920 × 1080 gives 16:9 row 5, and 1000 × 700
        /// matches nothing, so it stays 3 (Custom) and row 0. A match in a later list would
        /// override an earlier one, but the lists share no entry. With false, the current widget
        /// selections are reused.
        /// </summary>
        void UpdateSettings(bool retrieveConfigInfo = true)
        {
            int selectedAspectRatio = 3, selectedResolution = 0;
            if (retrieveConfigInfo)
            {
                string resString = Game.Config.Resolution.X + " x " + Game.Config.Resolution.Y;
                for (int i = 0; i < Resolutions_16_9.Count; i++)
                {
                    if (resString == Resolutions_16_9[i])
                    {
                        selectedResolution = i;
                        selectedAspectRatio = 0;
                    }
                }
                for (int i = 0; i < Resolutions_16_10.Count; i++)
                {
                    if (resString == Resolutions_16_10[i])
                    {
                        selectedResolution = i;
                        selectedAspectRatio = 1;
                    }
                }
                for (int i = 0; i < Resolutions_4_3.Count; i++)
                {
                    if (resString == Resolutions_4_3[i])
                    {
                        selectedResolution = i;
                        selectedAspectRatio = 2;
                    }
                }
            }
            else
            {
                selectedAspectRatio = Display_AspectRatio.SelectedItem;
                selectedResolution = Display_Resolution.SelectedItem;
            }

            // Display mode 2 greys out and disables both resolution dropdowns, matching the
            // desktop resolution forced in OnFunction.
            if (Display_DisplayMode.SelectedItem == 2)
            {
                Display_AspectRatio.Enabled = false;
                Display_Resolution.Enabled = false;
                Display_AspectRatio.Main.SetColor(new Color(120, 120, 120), true, false);
                Display_AspectRatio.SelectedText.Color = Color.Black;
                Display_Resolution.Main.SetColor(new Color(120, 120, 120), true, false);
                Display_Resolution.SelectedText.Color = Color.Black;
            }
            else
            {
                Display_AspectRatio.Enabled = true;
                Display_Resolution.Enabled = true;
                Display_AspectRatio.Main.SetColor(Color.White, true, false);
                Display_AspectRatio.SelectedText.Color = GeneralTextColour;
                Display_Resolution.Main.SetColor(Color.White, true, false);
                Display_Resolution.SelectedText.Color = GeneralTextColour;
            }

            Display_AspectRatio.SelectItem(selectedAspectRatio);
            // Visibility is set from the stored choice first. The switch then loads the matching
            // list, and Custom hides and disables the dropdown.
            Display_Resolution.Visible = selectedAspectRatio != 3;
            Display_ResolutionCustom.Visible = selectedAspectRatio == 3;
            switch (Display_AspectRatio.SelectedItem)
            {
                case 0:
                    Display_Resolution.Items = Resolutions_16_9;
                    break;
                case 1:
                    Display_Resolution.Items = Resolutions_16_10;
                    break;
                case 2:
                    Display_Resolution.Items = Resolutions_4_3;
                    break;
                case 3:
                    Display_ResolutionCustom.Visible = true;
                    Display_Resolution.Visible = false;
                    Display_Resolution.Enabled = false;
                    break;
            }
            // The list only needs rebuilding while the dropdown is shown. The last (largest) entry
            // is selected first, then the wanted row.
            if (Display_Resolution.Visible)
            {
                Display_Resolution.SetupItems();
                Display_Resolution.SelectItem(Display_Resolution.Items.Count - 1);
                Display_Resolution.SelectItem(selectedResolution);
            }
            // Audio_Master is null after Deinit, so this block is skipped then.
            if (Audio_Master != null)
            {
                Audio_Master.SetValue(Game.Config.MasterVolume / 100f, false);
                Audio_Sound.SetValue(Game.Config.SoundVolume / 100f, false);
                Audio_Music.SetValue(Game.Config.MusicVolume / 100f, false);
                Audio_UI.SetValue(Game.Config.UIVolume / 100f, false);
                Audio_Voice.SetValue(Game.Config.VoiceVolume / 100f, false);
            }
        }

        /// <summary>
        /// The backdrop alpha, panel Y and help-text Y are each eased toward their targets every
        /// frame and left alone once they arrive.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            if (Grey.FillColor.A != GreyAlphaTarget) Grey.FillColor = new Color(0, 0, 0, (byte)Utils.LinearInterpolate(Grey.FillColor.A, GreyAlphaTarget, 8 * dt, true, 1f, false));

            if (Menu.Position != PosDestination) Menu.Y = Utils.LinearInterpolate(Menu.Y, PosDestination.Y, 8 * dt, true, 1f, true);
            // Removal happens at 20 px below the screen, before the panel reaches its target 100
            // px down. Removal then runs OnRemoved, which clears Game.OptionsMenu.
            if (Closing && Menu.Position.Y > Game.Size.Y + 20) Parent.RemoveChild(this, false, true);

            if (HelpMessage != null && HelpMessage.Position.Y != HelpMessageTarget.Y)
                HelpMessage.Y = Utils.LinearInterpolate(HelpMessage.Y, HelpMessageTarget.Y, 10 * dt, true, 1f, true);
        }
        public override void OnFunction(int id, int joystickID = -1, object[] args = null)
        {
            base.OnFunction(id, joystickID, args);

            // Every id from 50 upward stands for a control graphic in the
            // bindings tab. The index is id - 50, so id 53 goes to graphic 3, with the bound input
            // in args[0]. Every named function id must stay below 50, or it will be routed here
            // instead of the switch.
            if (id >= 50)
            {
                Tab_Controls.ClickControlGraphic(id - 50, (int)args[0]);
                return;
            }
            // ACCEPT saves and keeps the menu open. ACCEPT_CLOSE runs Save first, which clears
            // ChangesMade, so the Close after it goes straight to the slide-out without prompting.
            switch (id)
            {
                case ACCEPT: Save(); break;
                case CANCEL: Close(); break;
                case ACCEPT_CLOSE: Save(); Close(false); break;
                case CLOSE: PromptChanges = false; Close(false); break;

                case TAB_GAME: ShowTab(Tab_Game); break;
                case TAB_DISPLAY: ShowTab(Tab_Display); break;
                case TAB_AUDIO: ShowTab(Tab_Audio); break;
                case TAB_CONTROLS: ShowTab(Tab_Controls); break;

                // Most cases below write the widget's state straight into Game.Config and set
                // ChangesMade. Nothing is written to disk until Save.
                case GAME_JOY_ANALOG_EVADE:
                    ChangesMade = true;
                    break;
                case GAME_JOY_VIBRATE_ON_DAMAGE:
                    Game.Config.JoyVibrateOnDamage = Game_JoyVibrateOnDamage.Checked;
                    ChangesMade = true;
                    break;
                case GAME_SKIP_TITLE:
                    Game.Config.SkipTitleScreen = Game_SkipTitle.Checked;
                    ChangesMade = true;
                    break;
                case GAME_PRELOADING:
                    Game.Config.PreloadGameAssets = Game_PreloadAssets.Checked;
                    ChangesMade = true;
                    break;
                case GAME_SHOW_PING_ON_HUD:
                    Game.Config.ShowPingOnHud = Game_ShowPingOnHUD.Checked;
                    ChangesMade = true;
                    break;
                case GAME_ADVANCED_GAME_SETTINGS:
                    AdvGameSettings.Open();
                    ComponentsEnabled = false;
                    break;
                case GAME_CROSSHAIR:
                    Game.Config.Crosshair = Game_Crosshair.SelectedItem;
                    ChangesMade = true;
                    // A live HUD's crosshair is updated at once. It is shown only for a non-zero
                    // choice when the last input was not a joystick.
                    if (Game.HUD != null) Game.HUD.ToggleCrosshair(Game.Config.Crosshair, Game.Config.Crosshair != 0 && !Game.TouchedJoystickLast);
                    break;
                case GAME_AIMLINE:
                    Game.Config.AimLine = Game_AimLine.SelectedItem;
                    ChangesMade = true;
                    // The aim line is applied at once to a Rupert character. Mode 1 always shows
                    // it, mode 2 shows it only when the last input was a joystick, and mode 0
                    // hides it.
                    if (Game.Player != null && Game.Player.Character != null && Game.Player.Character is Rupert)
                    {
                        bool enable = false;
                        if (Game.Config.AimLine == 1) enable = true;
                        else if (Game.Config.AimLine == 2) enable = Game.TouchedJoystickLast;
                        (Game.Player.Character as Rupert).ToggleAimline(enable);
                    }
                    break;
                case GAME_AIMLINE_COOPCOLOURS:
                    Game.Config.AimLineCoopColours = Game_AimLineCoopColours.Checked;
                    ChangesMade = true;
                    break;

                // Changing the aspect ratio swaps the resolution list and selects its last,
                // largest entry. Custom shows the text box instead. The layout is rewired because
                // the aspect dropdown's right-hand neighbour differs between the two cases. The
                // aspect dropdown is then reselected, since SetLayout may have moved the selection
                // to the default.
                case DISPLAY_ASPECT_RATIO:
                    Display_Resolution.Visible = true;
                    Display_Resolution.Enabled = true;
                    Display_ResolutionCustom.Visible = false;
                    switch (Display_AspectRatio.SelectedItem)
                    {
                        case 0:
                            Display_Resolution.Items = Resolutions_16_9;
                            break;
                        case 1:
                            Display_Resolution.Items = Resolutions_16_10;
                            break;
                        case 2:
                            Display_Resolution.Items = Resolutions_4_3;
                            break;
                        case 3:
                            Display_ResolutionCustom.Visible = true;
                            Display_Resolution.Visible = false;
                            Display_Resolution.Enabled = false;
                            break;
                    }
                    Display_Resolution.SetupItems();
                    Display_Resolution.SelectItem(Display_Resolution.Items.Count - 1);
                    if (Display_ResolutionCustom.Visible)
                        SetLayout(OptionsMenuLayout.DisplayCustomRes);
                    else
                        SetLayout(OptionsMenuLayout.Display);
                    Display_AspectRatio.Select();
                    ChangesMade = true;
                    break;
                // The chosen resolution is only read from the widget when Save runs, so this case
                // just flags the change.
                case DISPLAY_RESOLUTION:
                    ChangesMade = true;
                    break;
                case DISPLAY_DISPLAY_MODE:
                    // Borderless mode (index 2) writes the desktop size into the config and the
                    // custom text box at once. UpdateSettings then re-matches it, so a 1920 × 1080
                    // desktop selects 16:9 row 5 and greys out the dropdowns. The mode index
                    // itself is written only by Save.
                    if (Display_DisplayMode.SelectedItem == 2)
                    {
                        Game.Config.Resolution = new Vector2i((int)VideoMode.DesktopMode.Width, (int)VideoMode.DesktopMode.Height);
                        Display_ResolutionCustom.DisplayedString = Game.Config.Resolution.X + " x " + Game.Config.Resolution.Y;
                        UpdateSettings();
                    }
                    else
                    {
                        Display_AspectRatio.Enabled = true;
                        Display_Resolution.Enabled = true;
                        Display_AspectRatio.Main.SetColor(Color.White, true, false);
                        Display_AspectRatio.SelectedText.Color = GeneralTextColour;
                        Display_Resolution.Main.SetColor(Color.White, true, false);
                        Display_Resolution.SelectedText.Color = GeneralTextColour;
                    }
                    ChangesMade = true;
                    break;
                case DISPLAY_AA:
                    // The AA level is the selected item's text parsed as a number, so "8" becomes
                    // 8.
                    Game.Config.AALevel = int.Parse(Display_AA.Items[Display_AA.SelectedItem]);
                    ChangesMade = true;
                    break;
                case DISPLAY_VSYNC:
                    Game.Config.VSync = Display_VSync.Checked;
                    ChangesMade = true;
                    break;
                case DISPLAY_HIGH_RES_SPRITES:
                    Game.Config.GraphicPack = Display_HighResSprites.Checked ? 1 : 0;
                    ChangesMade = true;
                    break;
                case DISPLAY_FRAME_RATE_CAP:
                    // The slider fraction is mapped back to an FPS value and rounded. For example,
                    // 0.5 gives 30 + 135 = 165.
                    Game.Config.FPSLimit = (int)System.Math.Round(30f + Display_FrameRateCap.GetValue() * 270f);
                    ChangesMade = true;
                    break;

                // Audio sliders pass the 0–1 value in args[0], and the volume is applied live. The
                // int cast truncates, so 0.735 becomes 73.
                case AUDIO_MASTER:
                    Game.Config.MasterVolume = (int)((float)args[0] * 100f);
                    Audio.MasterVolume = Game.Config.MasterVolume;
                    ChangesMade = true;
                    break;
                case AUDIO_SOUND:
                    Game.Config.SoundVolume = (int)((float)args[0] * 100f);
                    Audio.GeneralVolume = Game.Config.SoundVolume;
                    // args[1] asks for a sample sound so the new level can be heard. Each channel
                    // plays a sound routed through its own volume.
                    if ((bool)args[1]) Audio.PlaySound("sfx_coin_pickup_1.wav", 0, -1, 1f, 1f);
                    ChangesMade = true;
                    break;
                case AUDIO_MUSIC:
                    Game.Config.MusicVolume = (int)((float)args[0] * 100f);
                    Audio.MusicVolume = Game.Config.MusicVolume;
                    ChangesMade = true;
                    break;
                case AUDIO_UI:
                    Game.Config.UIVolume = (int)((float)args[0] * 100f);
                    Audio.UIVolume = Game.Config.UIVolume;
                    if ((bool)args[1]) Audio.PlayRandomSound(Assets.Sounds_Typing, 2, 1f, 1f);
                    ChangesMade = true;
                    break;
                case AUDIO_VOICE:
                    Game.Config.VoiceVolume = (int)((float)args[0] * 100f);
                    Audio.VoiceVolume = Game.Config.VoiceVolume;
                    if ((bool)args[1]) Audio.PlaySound("voice/zombie/Zombie_Death5.ogg", 3, -1, 1f, 1f);
                    ChangesMade = true;
                    break;

                case RESET_CONTROLS:
                    // Player 0 is reset to keyboard-and-mouse defaults and every other player to
                    // XboxOne defaults. The rows are then rebuilt from the new bindings.
                    Game.Config.PlayerControls[Tab_Controls.PlayerNo].Default(Tab_Controls.PlayerNo == 0 ? ControlType.KeyboardAndMouse : ControlType.XboxOne);
                    Tab_Controls.UpdateBindings();
                    ChangesMade = true;
                    break;
                case CHANGE_PLAYER_RIGHT:
                    // Player numbers wrap within 0–3 in both directions: right from 3 goes to 0,
                    // and left from 0 goes to 3.
                    if (Tab_Controls.PlayerNo == 3)
                        Tab_Controls.PlayerNo = 0;
                    else
                        Tab_Controls.PlayerNo++;
                    Tab_Controls.OnChangePlayer();
                    break;
                case CHANGE_PLAYER_LEFT:
                    if (Tab_Controls.PlayerNo == 0)
                        Tab_Controls.PlayerNo = 3;
                    else
                        Tab_Controls.PlayerNo--;
                    Tab_Controls.OnChangePlayer();
                    break;
            }
        }
        /// <summary>
        /// Commits the pending settings and decides whether the window must be rebuilt. The
        /// resolution comes from the visible widget with its spaces removed, so "1920 x 1080"
        /// becomes "1920x1080". It is split at the first 'x', which must be neither the first nor
        /// the last character. If either side fails to parse, the configured resolution is kept.
        /// </summary>
        void Save()
        {
            bool recreate = false;
            string res = Display_Resolution.Visible ? Display_Resolution.SelectedText.DisplayedString.Replace(" ", "") : Display_ResolutionCustom.DisplayedString.Replace(" ", "");
            Vector2i resVector = Game.Config.Resolution;
            if (res.Length >= 3 && res.IndexOf('x') > 0 && res.IndexOf('x') != res.Length - 1)
            {
                int resX, resY;
                if (int.TryParse(res.Substring(0, res.IndexOf('x')), out resX) && int.TryParse(res.Substring(res.IndexOf('x') + 1), out resY))
                    resVector = new Vector2i(resX, resY);
            }

            // A parsed resolution is applied only if it differs and both sides are at least 400.
            // "300x200" is ignored and leaves the config unchanged.
            if (Game.Config.Resolution != resVector && resVector.X >= 400 && resVector.Y >= 400)
            {
                Game.Config.Resolution = resVector;
                recreate = true;
            }
            if (Game.Config.Fullscreen != Display_DisplayMode.SelectedItem)
            {
                Game.Config.Fullscreen = Display_DisplayMode.SelectedItem;
                recreate = true;
            }
            // The window is also rebuilt when the configured AA level no longer matches the live
            // window's antialiasing level.
            if (!recreate && Game.Config.AALevel != Game.WindowSettings.AntialiasingLevel) recreate = true;
            // A graphic pack change to 1 needs the high-resolution data file. Without it, the
            // config falls back to pack 0. Otherwise preloading is cancelled and the new pack
            // applied, with a cache clear and window rebuild only before the game has started.
            if (Assets.GraphicPack != Game.Config.GraphicPack)
            {
                if (Game.Config.GraphicPack == 1 && !System.IO.File.Exists("gibz_graphics_4k.dat"))
                {
                    Game.Config.GraphicPack = 0;
                }
                else
                {
                    Assets.CancelPreloading = true;
                    Assets.GraphicPack = Game.Config.GraphicPack;
                    if (!Game.Started)
                    {
                        Graphics.ClearAllData();
                        recreate = true;
                    }
                }
            }
            // When the window is not rebuilt, only vertical sync is applied to the existing
            // window.
            if (recreate)
                Game.RecreateWindow();
            else
                Game.Window.SetVerticalSyncEnabled(Game.Config.VSync);

            // The normal frame time follows the frame cap. For example, 60 FPS gives 1/60 ≈ 0.0167
            // s.
            Game.dtNormal = 1f / Game.Config.FPSLimit;
            UpdateSettings();
            Game.Config.Save();

            ChangesMade = false;
        }
        /// <summary>
        /// Closes the open tab and disables every widget of the game and display tabs first, then
        /// re-enables only those of the tab being opened. Asking for the tab that is already open
        /// closes it. instant skips the slide for a rebuilt menu. Header buttons of tabs listed
        /// above the opened one are disabled.
        /// </summary>
        void ShowTab(OptionsSubMenu tab, bool instant = false)
        {
            if (CurrentTab != null)
            {
                CurrentTab.ComponentsEnabled = false;
                CurrentTab.RetractToDefaultPos();
            }

            Button_GameTab.Enabled = true;
            Button_DisplayTab.Enabled = true;
            Button_AudioTab.Enabled = true;
            Button_ControlsTab.Enabled = true;

            Game_Crosshair.Enabled = false;
            Game_AimLine.Enabled = false;
            Display_AA.Enabled = false;
            Display_DisplayMode.Enabled = false;
            Display_AspectRatio.Enabled = false;
            Display_Resolution.Enabled = false;
            Game_AimLineCoopColours.Enabled = false;
            Game_JoyVibrateOnDamage.Enabled = false;
            Game_SkipTitle.Enabled = false;
            Game_PreloadAssets.Enabled = false;
            Game_ShowPingOnHUD.Enabled = false;
            Game_AdvancedGameSettings.Enabled = false;

            if (CurrentTab == tab)
            {
                tab = null;
                CurrentTab = tab;
                SetLayout(OptionsMenuLayout.Normal);
            }
            else
            {
                tab.SlideTo(new Vector2f(0, 150));
                if (instant) tab.Position = new Vector2f(0, 150);
                tab.ComponentsEnabled = true;
                CurrentTab = tab;
                if (CurrentTab == Tab_Game)
                {
                    SetLayout(OptionsMenuLayout.Game);

                    Game_Crosshair.Enabled = true;
                    Game_AimLine.Enabled = true;
                    Game_AimLineCoopColours.Enabled = true;
                    Game_JoyVibrateOnDamage.Enabled = true;
                    Game_SkipTitle.Enabled = true;
                    Game_PreloadAssets.Enabled = true;
                    Game_ShowPingOnHUD.Enabled = true;
                    Game_AdvancedGameSettings.Enabled = true;
                }
                else if (CurrentTab == Tab_Display)
                {
                    if (Display_ResolutionCustom.Visible)
                        SetLayout(OptionsMenuLayout.DisplayCustomRes);
                    else
                        SetLayout(OptionsMenuLayout.Display);

                    Button_GameTab.Enabled = false;
                    Display_AA.Enabled = true;
                    Display_DisplayMode.Enabled = true;
                    // The aspect ratio and resolution dropdowns are re-enabled only when
                    // borderless mode is not selected, matching the grey-out in UpdateSettings.
                    if (Display_DisplayMode.SelectedItem != 2)
                    {
                        Display_AspectRatio.Enabled = true;
                        Display_Resolution.Enabled = true;
                    }
                }
                else if (CurrentTab == Tab_Audio)
                {
                    SetLayout(OptionsMenuLayout.Audio);

                    Button_GameTab.Enabled = false;
                    Button_DisplayTab.Enabled = false;
                }
                else if (CurrentTab == Tab_Controls)
                {
                    SetLayout(OptionsMenuLayout.Controls);
                    Button_GameTab.Enabled = false;
                    Button_DisplayTab.Enabled = false;
                    Button_AudioTab.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Expects the button sprite's first child to be its TextOutlined label. Yellow marks the
        /// selected header.
        /// </summary>
        void TabButtonOnSelected(object sender, System.EventArgs e)
        {
            (((sender as Button).Sprite.GetChildAt(0)) as TextOutlined).Color = new Color(248, 203, 24);
        }
        /// <summary>
        /// Restores the pale header colour used when no tab header is selected.
        /// </summary>
        void TabButtonOnUnselected(object sender, System.EventArgs e)
        {
            (((sender as Button).Sprite.GetChildAt(0)) as TextOutlined).Color = new Color(225, 221, 218);
        }

        /// <summary>
        /// A non-empty message sets the origin at the bottom of the text and targets Y = 8 +
        /// height, so the text's top settles at Y 8. For example, 20 px tall text targets Y 28. An
        /// empty message targets Y -6, which puts the bottom of the text above the screen. Update
        /// does the sliding.
        /// </summary>
        public void ShowHelp(string message)
        {
            if (HelpMessage == null || (message == "" && HelpMessageTarget.Y == -24f))
                return;
            if (message != "")
            {
                HelpMessage.DisplayedString = message;
                HelpMessage.Origin = new Vector2f(0f, HelpMessage.GetLocalBounds().Height);
                HelpMessageTarget = new Vector2f((float)Game.UIBounds.Left + 8f, 8f + HelpMessage.Origin.Y);
            }
            else
                HelpMessageTarget = new Vector2f((float)Game.UIBounds.Left + 8f, -6f);
        }
        public override void OnSelectionChange(UserInterfaceComponent component)
        {
            base.OnSelectionChange(component);

            // The help line follows the selection. An empty Help string, or no selection, hides
            // it.
            ShowHelp(Selection == null ? "" : Selection.Help);

            if (CurrentTab == Tab_Controls)
            {
                // In the bindings tab, a text box or a nested button selected without the mouse
                // scrolls the tab up by 40 px when its on-screen Y, counting its parent's offset
                // for buttons, comes within 20 px of the bottom. Each selection change scrolls at
                // most once.
                if (component != null && !Game.TouchedMouseLast && (component is InputTextBox || (component is Button && component.Parent != null && component.Parent.Parent != this)))
                {
                    if (Tab_Controls.PosDestination.Y + component.Y + (component is Button && component.Parent != null ? component.Parent.Y : 0) >= Game.Size.Y - 20)
                        Tab_Controls.Scroll(-40);
                }
            }
        }
        protected override void OnKeyPressed(object sender, KeyEventArgs e)
        {
            base.OnKeyPressed(sender, e);
            // Backspace in a non-empty custom resolution box plays the same spacebar sound used
            // for typing.
            if (e.Code == Keyboard.Key.BackSpace && Display_ResolutionCustom.Selected && Display_ResolutionCustom.DisplayedString.Length > 0) Audio.PlaySound("gui/typewriter/typerwiter_1950S_spacebar.wav", 2, -1, 1f, 1f);
        }
        /// <summary>
        /// A space (Unicode 32) plays the spacebar sound and any other character a random typing
        /// sound. Every input marks unsaved changes.
        /// </summary>
        void OnInput(object sender = null, TextChangedEventArgs e = null)
        {
            if (e.Unicode == 32) Audio.PlaySound("gui/typewriter/typerwiter_1950S_spacebar.wav", 2, -1, 1f, 1f);
            else Audio.PlayRandomSound(Assets.Sounds_Typing, 2, 1f, 1f);
            ChangesMade = true;
        }

        /// <summary>
        /// Adds three small marks above a bar: a larger 3 × 6 mark at half the bar width, and 2 × 3
        /// marks at a quarter and three quarters, all measured from the fill's position.
        /// </summary>
        void AddMarksToAudioSlider(AnimatedSprite slider, RectangleShape fill)
        {
            RectangleShape mark1 = new RectangleShape(new Vector2f(3, 6));
            mark1.Position = fill.Position + new Vector2f((slider.GetNode("bar").Width - 12) / 2f, -10);
            mark1.FillColor = new Color(88, 81, 73);
            RectangleShape mark2 = new RectangleShape(new Vector2f(2, 3));
            mark2.Position = fill.Position + new Vector2f((slider.GetNode("bar").Width - 10) / 4f, -8);
            mark2.FillColor = new Color(88, 81, 73);
            RectangleShape mark3 = new RectangleShape(new Vector2f(2, 3));
            mark3.Position = fill.Position + new Vector2f((slider.GetNode("bar").Width - 10) * 0.75f, -8);
            mark3.FillColor = new Color(88, 81, 73);
            slider.AddChild(mark1, true, true);
            slider.AddChild(mark2, true, true);
            slider.AddChild(mark3, true, true);
        }
        /// <summary>
        /// Builds a slider as a container at pos inside menu: label, optional value readout, snap
        /// marks, optional end icons, bar, fill and handle. Children are added in that order, so
        /// the handle draws on top. The handle's travel ends 10 px short of the bar's right edge.
        /// </summary>
        Slider AddSlider(DisplayObject menu, string label, string help, int id, Vector2f pos, float defaultValue = 0.5f,
            bool showValue = false, float valueMult = 1, string valueSuffix = "", string valueFormat = "00.00", float valueMultOffset = 0, bool valueInputTextBox = false, float[] marks = null, bool defaultMarks = false, string icons = "", float labelLimitToWidth = 0)
        {
            DisplayObject dispObj = new DisplayObject();
            dispObj.Position = pos;
            menu.AddChild(dispObj, true, true);

            AnimatedSprite sliderBar = Graphics.GetAnimatedSprite(Game, "gui/component/sliderbar.xml", true, true);
            AnimatedSprite sliderHandle = Graphics.GetAnimatedSprite(Game, "gui/component/slider.xml", false, true);
            sliderHandle.Position = new Vector2f(0, 30);
            Slider slider = new Slider(this, id, sliderHandle, new Vector2f(sliderBar.X + sliderBar.Width - 10, sliderBar.Y), new Vector2f(), defaultValue);
            // The fill is a 1 × 10 bar offset 4 px in from the bar's start. The current value is
            // applied again now that Fill exists.
            slider.Fill = new RectangleShape(new Vector2f(1, 10));
            slider.Fill.Position = sliderBar.PositionTransformed() + new Vector2f(4, -5);
            slider.Fill.FillColor = new Color(88, 81, 73);
            slider.SetValue(slider.GetValue(), false);

            TextOutlined labelText = new TextOutlined(label, Fonts.Default, 42);
            labelText.Color = new Color(117, 114, 105);
            if (labelLimitToWidth != 0) labelText.LimitToWidth(labelLimitToWidth);
            // The label is centred across a fixed 274 px and placed 70 px above the bar. A
            // non-zero labelLimitToWidth constrains it first.
            labelText.Position = new Vector2f((274 - labelText.Text.GetGlobalBounds().Width) / 2, -70f);
            dispObj.AddChild(labelText, true, true);

            slider.Help = help;

            if (showValue)
            {
                // The readout shows offset + value × mult in valueFormat plus the suffix. For the
                // frame-rate slider, 0.5 shows as "165". The input-box variant lets the user type
                // a value and is transparent until hovered or active.
                if (valueInputTextBox)
                {
                    InputTextBox valueText = new InputTextBox(this, (valueMultOffset + (slider.GetValue() * valueMult)).ToString(valueFormat) + valueSuffix, Fonts.ComicBook, 22, 65, 0);
                    valueText.Position = new Vector2f(sliderBar.Width + 10, -12);
                    valueText.Style = new ShapeStyle
                    {
                        TextColour = labelText.Color,
                        BackColour = new Color(255, 255, 255, 0),
                        BackOutlineColour = new Color(0, 0, 0, 0),
                        BackOutlineThickness = 0f
                    };
                    valueText.StyleOver = new ShapeStyle
                    {
                        TextColour = Color.Black,
                        BackColour = new Color(255, 255, 255, 120),
                        BackOutlineColour = new Color(0, 0, 0, 120),
                        BackOutlineThickness = 2f
                    };
                    valueText.StyleActive = new ShapeStyle
                    {
                        TextColour = Color.Black,
                        BackColour = new Color(255, 255, 255, 200),
                        BackOutlineColour = new Color(0, 0, 0, 200),
                        BackOutlineThickness = 2f
                    };
                    dispObj.AddChild(valueText, true, true);
                    slider.ValueInputText = valueText;
                }
                else
                {
                    TextOutlined valueText = new TextOutlined((valueMultOffset + (slider.GetValue() * valueMult)).ToString(valueFormat) + valueSuffix, Fonts.Default, 22, 0, new Vector2f());
                    valueText.Position = new Vector2f(sliderBar.Width + 10, -14);
                    valueText.Color = labelText.Color;
                    dispObj.AddChild(valueText, true, true);
                    slider.ValueText = valueText;
                }

                // These values are stored on the slider so it can format its own readout when its
                // value changes.
                slider.ValueTextMulti = valueMult;
                slider.ValueTextMultiOffset = valueMultOffset;
                slider.ValueTextSuffix = valueSuffix;
                slider.ValueTextFormat = valueFormat;
            }

            List<RectangleShape> marksList = new List<RectangleShape>();
            // defaultMarks replaces any given marks with quarter points. The marks become the
            // slider's snap targets.
            if (defaultMarks) marks = new float[] { 0.25f, 0.5f, 0.75f };
            if (marks != null)
            {
                slider.SnapTargets = marks;
                for (int i = 0; i < marks.Length; i++)
                {
                    RectangleShape mark = new RectangleShape(new Vector2f(4, 6));
                    mark.Origin = new Vector2f(-2, 0);
                    // Each mark sits at round((barWidth - 12) × t) above the bar. With the three
                    // default marks, the outer two are made smaller (3 × 4) and 2 px lower,
                    // leaving the half mark the largest.
                    mark.Position = new Vector2f((int)System.Math.Round((sliderBar.Width - 12) * marks[i]), -15);
                    mark.FillColor = new Color(88, 81, 73);
                    marksList.Add(mark);
                    if (defaultMarks && marks.Length == 3)
                    {
                        if (i != 1)
                        {
                            mark.Origin = new Vector2f(-1.5f, 0);
                            mark.Size = new Vector2f(3, 4);
                            mark.Position = new Vector2f(mark.Position.X, -13);
                        }
                    }
                }
            }

            // The left icon carries a "no" overlay as a child, and a plain copy sits 58 px past
            // the bar's right end.
            if (icons != "")
            {
                AnimatedSprite sliderIconLeft = Graphics.GetAnimatedSprite(Game, icons, false, true);
                AnimatedSprite sliderIconRight = Graphics.GetAnimatedSprite(Game, "gui/icon/no.xml", false, true);
                sliderIconRight.Position = new Vector2f(20, 16);
                sliderIconLeft.AddChild(sliderIconRight, true, true);
                sliderIconLeft.Position = new Vector2f(-58, 0);
                AnimatedSprite sliderIconRight2 = Graphics.GetAnimatedSprite(Game, icons, false, true);
                sliderIconRight2.Position = new Vector2f(sliderBar.Width + 58, 0);
                dispObj.AddChild(sliderIconLeft, true, true);
                dispObj.AddChild(sliderIconRight2, true, true);
            }

            dispObj.AddChild(sliderBar, true, true);
            for (int i = 0; i < marksList.Count; i++) dispObj.AddChild(marksList[i], true, true);
            dispObj.AddChild(slider.Fill, true, true);
            dispObj.AddChild(sliderHandle, true, true);

            // The offset is read after the container has been added to menu, so it reflects the
            // slider's final on-screen position.
            slider.Offset = sliderBar.GlobalPosition();

            return slider;
        }
        /// <summary>
        /// Empty text and values under 30 are ignored while typing, so typing the "1" of "120" does
        /// not snap the slider. Values over 300 are clamped, and the text is rewritten to "300".
        /// </summary>
        void FrameRateCap_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Display_FrameRateCap.ValueInputText.DisplayedString == "") return;
            int fps = int.Parse(Display_FrameRateCap.ValueInputText.DisplayedString);
            if (fps < 30) return;
            if (fps > 300)
            {
                fps = 300;
                Display_FrameRateCap.ValueInputText.DisplayedString = "300";
            }
            Display_FrameRateCap.SetValue((fps - 30) / 270f, false);
            Game.Config.FPSLimit = fps;
            ChangesMade = true;
        }
        /// <summary>
        /// When focus leaves, an empty box or one under 30 is reset to the 30 FPS minimum and the
        /// slider to 0.
        /// </summary>
        void FrameRateCap_TextDeselected(object sender, System.EventArgs e)
        {
            if (Display_FrameRateCap.ValueInputText.DisplayedString == "" || int.Parse(Display_FrameRateCap.ValueInputText.DisplayedString) < 30)
            {
                Display_FrameRateCap.ValueInputText.DisplayedString = "30";
                Display_FrameRateCap.SetValue(0, false);
                Game.Config.FPSLimit = 30;
                ChangesMade = true;
            }
        }

        /// <summary>
        /// Normal is used when no tab is open. DisplayCustomRes is the display layout in which the
        /// custom resolution box replaces the resolution dropdown.
        /// </summary>
        private enum OptionsMenuLayout
        {
            Normal,
            Game,
            Display,
            DisplayCustomRes,
            Audio,
            Controls
        }
    }
}
