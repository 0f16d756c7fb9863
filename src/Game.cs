using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using SFML.Graphics;
using SFML.System;
using SFML.Window;
using Lidgren.Network;
using Steamworks;

using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.Misc;
using TALBETRA.Network;
using TALBETRA.UI;
using TALBETRA.UI.Editor;

namespace TALBETRA
{
    /// <summary>
    /// The whole program: the constructor sets everything up, opens the main menu and runs the
    /// main loop until the window closes (Program.Main returns when it does).
    /// </summary>
    class Game
    {
        #region Nested types
        public enum LEVEL
        {
            NONE,
            OVERMAP,
            CHURCH,
            CHURCH_YARD,
            PUB,
            PUB_OUTSIDE,
            FARMHOUSE,
            SAW_MILL,
            BEACH,
            BEACH_SURF,
            CITY,
            CITY_SURF,
            DIRT_ROAD,
            DIRT_ROAD_SURF,
            FOREST,
            FOREST_GRAVE,
            GRASSY_HILLS,
            HOSPITAL,
            SNOW,
            SNOW_SURF,
            TOWER_BRIDGE,
            PARLIAMENT_COURTYARD,
            PARLIAMENT_COURTYARD_SURF,
            PARLIAMENT_BUILDING,
            BASE_DEFENCE_FOREST,

            // The hubs a player respawns in after death (DeathScreen): the pub, or the church with
            // its shop.
            LOBBY_AREA = PUB,
            LOBBY_AREA_SHOP = CHURCH
        }

        public enum SpecialEvent
        {
            None,
            Xmas,
            Halloween,
            Easter,
            Valentine
        }

        /// <summary>
        /// Trigger actions used by the hubs (AddTrigger / AddInteractableTrigger ids).
        /// </summary>
        public static class TRIGGER
        {
            public const int LEVELEXIT = 1,
                LEVELINTERACTION = 2,
                SHOPINTERACTION = 3;
        }

        /// <summary>
        /// Game.Difficulty runs from -2 (very easy) to 1 (hard); the menus show it as index + 2.
        /// </summary>
        public enum DIFFICULTY
        {
            VERY_EASY = -2,
            EASY = -1,
            MEDIUM = 0,
            HARD = 1
        }
        #endregion

        #region Static
        public static bool SteamworksEnabled = false;
        public static bool DEBUG_LAUNCH = false;
        /// <summary>
        /// The window's size in pixels (TextOutlined renders text at this scale).
        /// </summary>
        public static Vector2u Resoltion = new Vector2u(1920, 1080);
        #endregion

        #region Window and display
        public RenderWindow Window;
        public ContextSettings WindowSettings;
        public event EventHandler NewWindow;
        public event EventHandler<MouseMoveEventArgs> MouseMoved;

        /// <summary>
        /// The logical screen everything is laid out in: 1080 high, as wide as the window's
        /// aspect ratio makes it.
        /// </summary>
        public Vector2u Size;
        public Vector2u BaseResolution = new Vector2u(1920, 1080);
        /// <summary>
        /// The centred 16:9 area the UI keeps to; Left > 0 on ultrawide screens.
        /// </summary>
        public FloatRect UIBounds;
        View GUIView;

        public Camera Camera;
        public Layer Stage;
        public Layer Layer_Background;
        public Layer Layer_Other;
        public Layer Layer_Objects;
        public Layer Layer_OtherAbove;
        public Layer Layer_Foreground;
        public Layer Layer_GUI;
        public Layer Layer_GUI2;

        public RenderTexture RenderTexture1;
        public RenderTexture RenderTexture2;
        public Sprite RenderTexture1Sprite;
        public Sprite RenderTexture2Sprite;
        public float RenderTextureScale = 1;
        public bool RenderTexturesClearNextFrame = false;

        List<Entity> UpdateList = new List<Entity>();
        int UpdateListIndex = 0;
        List<UserInterface> UIUpdateList = new List<UserInterface>();
        int UIUpdateListIndex = 0;

        bool WindowOpen = true;
        /// <summary>
        /// Held while levels are changed (on loading threads); the loop skips the world until it
        /// is free.
        /// </summary>
        public readonly object LevelLock = new object();
        #endregion

        #region Input
        public Controller Controller;
        public Vector2i MousePos;
        public bool TouchedMouseLast = false;
        public bool TouchedJoystickLast = false;
        public bool NavigatedUIWithMouseLast = false;
        public bool CursorVisible = true;
        #endregion

        #region Players
        public List<Player> Players = new List<Player>();
        public Player Player;
        public List<PhysicalEntity> AISurvivors = new List<PhysicalEntity>();
        public int AISurvivorCount = 0;
        #endregion

        #region Levels and flow
        public GeneralLevel Level;
        public GeneralLevel OverworldLevel;
        public LEVEL CurrentLevel = LEVEL.NONE;
        public LEVEL PreviousLevel = LEVEL.NONE;
        public int CurrentZoneID = 0;

        public bool Started = false;
        public bool Running = false;
        public bool InMenu = false;

        public int Difficulty = 0;
        public int DifficutlyLowestThisLevel = 0;

        public float GameSpeed = 1;
        public float dtNormal = 1f / 60f;
        public float Gravity = 3000;
        public float YSpeedMod = 0.6f;
        public float EvadeTutorialTimer = 0;

        public SpecialEvent CurrentSpecialEvent = SpecialEvent.None;
        public bool CurrentSpecialEventForced = false;
        public bool DISABLE_ENCOUNTER_MUSIC = false;
        #endregion

        #region Network
        public bool Multiplayer = false;
        public bool IsServer = true;
        public bool IsLevelHost = true;
        public bool LocalMultiplayer = false;
        /// <summary>
        /// This machine's number among the players online (0 = host, and in a local game).
        /// </summary>
        public int ClientNo => Conn?.Client != null ? Conn.Client.ClientNo : 0;
        public Connection Conn;
        #endregion

        #region Helpers and screens
        public Config Config;
        public Save Save;
        public AIManager AIManager;

        public HeadsUpDisplay HUD;
        public ControlTutorials ControlTutorials;
        public SavingIndicator SavingIndicator;
        public LoadingScreen LoadingScreen;
        public MainMenu MainMenu;
        public OptionsMenu OptionsMenu;
        public PauseMenu PauseMenu;
        public DeathScreen DeathScreen;
        public HubShop HubShop;
        public PerkShop PerkShop;
        public BuildUpgradeMenu BuildUpgradeMenu;
        public LevelCollisionEditor LevelCollisionEditor;
        StatsMenu StatsMenu;
        #endregion

        #region Steam
        public SteamLeaderboard_t SteamLeaderboard_BossKills;
        public SteamLeaderboard_t SteamLeaderboard_MayhemKills;
        public SteamLeaderboard_t SteamLeaderboard_MayhemKillsCoop;
        public SteamLeaderboard_t SteamLeaderboard_WavesCleared;
        public SteamLeaderboard_t SteamLeaderboard_WizardClearTime;
        List<CallResult<LeaderboardFindResult_t>> SteamLeaderboardFinds = new List<CallResult<LeaderboardFindResult_t>>();
        #endregion

        // ========================================================================================
        // Start
        // ========================================================================================
        public Game(string[] args)
        {
            // Launch arguments
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("originalTextureLoading", StringComparison.OrdinalIgnoreCase))
                    Graphics.OriginalTextureLoading = true;
                else if (args[i].Equals("debug", StringComparison.OrdinalIgnoreCase))
                    DEBUG_LAUNCH = true;
                // event=Xmas|Halloween|Easter|Valentine forces a special event whatever the date.
                else if (args[i].StartsWith("event=", StringComparison.OrdinalIgnoreCase) && Enum.TryParse(args[i].Substring(6), true, out SpecialEvent forcedEvent))
                {
                    CurrentSpecialEvent = forcedEvent;
                    CurrentSpecialEventForced = true;
                }
            }
            if (!CurrentSpecialEventForced)
                CurrentSpecialEvent = SpecialEventOn(DateTime.Now);

            // Steam
            SteamworksEnabled = SteamAPI.Init();
            if (SteamworksEnabled)
            {
                SteamUserStats.RequestCurrentStats();
                FindLeaderboard("BossKills", 0);
                FindLeaderboard("MayhemKills", 1);
                FindLeaderboard("MayhemKillsCoop", 2);
                FindLeaderboard("WavesCleared", 3);
                FindLeaderboard("WizardClearTime", 4);
            }

            // Settings
            Config = new Config();
            Config.Load();
            Assets.GraphicPack = Config.GraphicPack;
            dtNormal = 1f / Config.FPSLimit;

            // Language (as the main menu's language drop-down sets it up)
            Language.Default();
            if (Config.Language != "english")
                Language.Load(Config.Language);
            else
                Language.AutomateDuplicateLines();

            // Window
            CreateWindow();
            Graphics.Init();
            Config.ShadersEnabled = Assets.SetupShaders();
            // The shaders are used only where the device builds them.
            if (Config.ShadersEnabled)
            {
                try
                {
                    Shader.FromString(null, null, Assets.Shader_Outline).Dispose();
                    Shader.FromString(null, null, Assets.Shader_Tint).Dispose();
                }
                catch (SFML.LoadingFailedException)
                {
                    Config.ShadersEnabled = false;
                }
            }

            // Input
            Controller = new Controller();
            Controller.JoystickButtonPressed += OnJoystickButtonPressed;
            Controller.JoystickMoved += OnJoystickMoved;
            Controller.JoystickAxisDownStateChange += OnJoystickAxisDownStateChange;

            // Display layers
            Stage = new Layer();
            Layer_GUI = new Layer();
            Layer_GUI2 = new Layer();
            CreateRenderTextures();
            Camera = new Camera(this, Stage);

            // Helpers
            Save = new Save(this);
            Conn = new Connection(this);
            ControlTutorials = new ControlTutorials(this);
            Layer_GUI.AddChild(ControlTutorials);
            SavingIndicator = new SavingIndicator(this);
            Layer_GUI2.AddChild(SavingIndicator);

            // Menu
            Assets.PreloadMenuAssets();
            Assets.PreloadMenuSFX();
            if (Config.PreloadGameAssets)
            {
                Thread preloading = new Thread(Assets.Preload);
                preloading.Name = "Preloading";
                preloading.IsBackground = true;
                preloading.Start();
            }
            MainMenu = new MainMenu(this);
            Layer_GUI.AddChild(MainMenu);
            if (Config.PreloadGameAssets)
                MainMenu.ShowPreloadingIcon();

            Run();

            if (SteamworksEnabled)
                SteamAPI.Shutdown();
        }

        /// <summary>
        /// Christmas in December, Halloween at the end of October, Valentine's around the 14th of
        /// February and Easter in the week around Easter Sunday.
        /// </summary>
        static SpecialEvent SpecialEventOn(DateTime date)
        {
            if (date.Month == 12 && date.Day >= 10)
                return SpecialEvent.Xmas;
            if ((date.Month == 10 && date.Day >= 24) || (date.Month == 11 && date.Day == 1))
                return SpecialEvent.Halloween;
            if (date.Month == 2 && date.Day >= 10 && date.Day <= 16)
                return SpecialEvent.Valentine;

            // Easter Sunday (Gregorian computus)
            int y = date.Year, a = y % 19, b = y / 100, c = y % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            DateTime easter = new DateTime(y, (h + l - 7 * m + 114) / 31, ((h + l - 7 * m + 114) % 31) + 1);
            if (Math.Abs((date.Date - easter).TotalDays) <= 3)
                return SpecialEvent.Easter;

            return SpecialEvent.None;
        }

        void FindLeaderboard(string name, int index)
        {
            CallResult<LeaderboardFindResult_t> find = CallResult<LeaderboardFindResult_t>.Create((result, ioFailure) =>
            {
                if (ioFailure || result.m_bLeaderboardFound == 0)
                    return;
                switch (index)
                {
                    case 0: SteamLeaderboard_BossKills = result.m_hSteamLeaderboard; break;
                    case 1: SteamLeaderboard_MayhemKills = result.m_hSteamLeaderboard; break;
                    case 2: SteamLeaderboard_MayhemKillsCoop = result.m_hSteamLeaderboard; break;
                    case 3: SteamLeaderboard_WavesCleared = result.m_hSteamLeaderboard; break;
                    case 4: SteamLeaderboard_WizardClearTime = result.m_hSteamLeaderboard; break;
                }
            });
            find.Set(SteamUserStats.FindOrCreateLeaderboard(name, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric));
            SteamLeaderboardFinds.Add(find);
        }

        /// <summary>
        /// Keeps the leaderboards that follow a Steam stat in step with that stat.
        /// </summary>
        public void UpdateStatBasedLeaderboards()
        {
            if (!SteamworksEnabled)
                return;
            if (SteamUserStats.GetStat("boss_kills", out int bossKills))
                SteamUserStats.UploadLeaderboardScore(SteamLeaderboard_BossKills, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest, bossKills, new int[0], 0);
            SteamUserStats.StoreStats();
        }

        // ========================================================================================
        // Window
        // ========================================================================================
        void CreateWindow()
        {
            WindowSettings = new ContextSettings(24, 8, (uint)Config.AALevel);

            VideoMode mode = new VideoMode((uint)Config.Resolution.X, (uint)Config.Resolution.Y);
            Styles style = Styles.Titlebar | Styles.Close;
            if (Config.Fullscreen == 1)
                style = Styles.Fullscreen;
            else if (Config.Fullscreen == 2)
                style = Styles.None;

            Window = new RenderWindow(mode, "GIBZ", style, WindowSettings);
            WindowSettings = Window.Settings;
            Window.SetVerticalSyncEnabled(Config.VSync);
            Window.SetMouseCursorVisible(CursorVisible && !TouchedJoystickLast);

            Window.Closed += OnWindowClosed;
            Window.MouseMoved += OnWindowMouseMoved;
            Window.MouseButtonPressed += OnWindowMouseButtonPressed;
            Window.KeyPressed += OnWindowKeyPressed;

            // Screen metrics: everything is laid out on a 1080 high screen as wide as the window's
            // aspect ratio.
            Resoltion = Window.Size;
            Size = new Vector2u((uint)Math.Round(BaseResolution.Y * (float)Resoltion.X / Resoltion.Y), BaseResolution.Y);
            if (Size.X > BaseResolution.X)
                UIBounds = new FloatRect((Size.X - BaseResolution.X) / 2f, 0, BaseResolution.X, Size.Y);
            else
                UIBounds = new FloatRect(0, 0, Size.X, Size.Y);

            GUIView = new View(new FloatRect(0, 0, Size.X, Size.Y));
            Window.SetView(GUIView);
        }

        /// <summary>
        /// Decals are drawn at the configured resolution into two textures of 4000 world units
        /// each (GeneralLevel and SurfLevel place and scale them).
        /// </summary>
        void CreateRenderTextures()
        {
            RenderTextureScale = (float)Config.Resolution.Y / BaseResolution.Y;
            uint width = (uint)Math.Min(4000 * RenderTextureScale, Texture.MaximumSize);
            uint height = (uint)Math.Min(BaseResolution.Y * RenderTextureScale, Texture.MaximumSize);
            RenderTexture1 = new RenderTexture(width, height);
            RenderTexture2 = new RenderTexture(width, height);
            RenderTexture1.Clear(Color.Transparent);
            RenderTexture1.Display();
            RenderTexture2.Clear(Color.Transparent);
            RenderTexture2.Display();

            // A level already showing decals keeps showing them from the new textures.
            if (RenderTexture1Sprite != null)
            {
                RenderTexture1Sprite.Texture = RenderTexture1.Texture;
                RenderTexture1Sprite.Scale = new Vector2f(1 / RenderTextureScale, 1 / RenderTextureScale);
            }
            if (RenderTexture2Sprite != null)
            {
                RenderTexture2Sprite.Texture = RenderTexture2.Texture;
                RenderTexture2Sprite.Scale = new Vector2f(1 / RenderTextureScale, 1 / RenderTextureScale);
            }
        }

        /// <summary>
        /// Opens a new window from the current settings (resolution, display mode, anti-aliasing)
        /// and tells every UI to attach to it and rebuild its graphics.
        /// </summary>
        public void RecreateWindow()
        {
            RenderWindow oldWindow = Window;
            oldWindow.Closed -= OnWindowClosed;
            oldWindow.Close();

            CreateWindow();
            CreateRenderTextures();

            Camera newCamera = new Camera(this, Stage);
            newCamera.Targets = Camera.Targets;
            newCamera.Target = Camera.Target;
            newCamera.Boundaries = Camera.Boundaries;
            newCamera.SplitScreenEnabled = Camera.SplitScreenEnabled;
            Camera = newCamera;

            NewWindow?.Invoke(this, EventArgs.Empty);
            oldWindow.Dispose();
        }

        public void CloseWindow()
        {
            WindowOpen = false;
        }

        void OnWindowClosed(object sender, EventArgs e)
        {
            CloseWindow();
        }

        // ========================================================================================
        // Input state
        // ========================================================================================
        void OnWindowMouseMoved(object sender, MouseMoveEventArgs e)
        {
            MousePos = ToMousePos(e.X, e.Y);
            OnMouseUsed();
            MouseMoved?.Invoke(this, e);
        }

        void OnWindowMouseButtonPressed(object sender, MouseButtonEventArgs e)
        {
            MousePos = ToMousePos(e.X, e.Y);
            OnMouseUsed();
        }

        Vector2i ToMousePos(int x, int y)
        {
            Vector2f pos = Window.MapPixelToCoords(new Vector2i(x, y), GUIView);
            return new Vector2i((int)pos.X, (int)pos.Y);
        }

        void OnMouseUsed()
        {
            TouchedMouseLast = true;
            NavigatedUIWithMouseLast = true;
            if (TouchedJoystickLast)
                SetTouchedJoystickLast(false);
        }

        void OnWindowKeyPressed(object sender, KeyEventArgs e)
        {
            TouchedMouseLast = false;
            if (TouchedJoystickLast)
                SetTouchedJoystickLast(false);

            // F2 on the main menu opens the stats page (Steam's global stats).
            if (e.Code == Keyboard.Key.F2 && MainMenu != null && MainMenu.Parent != null && MainMenu.ComponentsEnabled && StatsMenu == null)
            {
                StatsMenu = new StatsMenu(this);
                StatsMenu.Closed += MainMenu.SubmenuRemoved;
                StatsMenu.Removed += (s, a) => StatsMenu = null;
                MainMenu.ComponentsEnabled = false;
                Layer_GUI.AddChild(StatsMenu);
            }
        }

        void OnJoystickButtonPressed(object sender, Controller.JoyButtonEventArgs e)
        {
            OnJoystickUsed();
        }

        void OnJoystickMoved(object sender, Controller.JoyMoveEventArgs e)
        {
            // Only a clear push counts, not stick drift.
            if (Math.Abs(e.Position) >= 0.5f)
                OnJoystickUsed();
        }

        void OnJoystickAxisDownStateChange(object sender, Controller.JoyAxisDownStateChangeEventArgs e)
        {
            if (e.Down)
                OnJoystickUsed();
        }

        void OnJoystickUsed()
        {
            TouchedMouseLast = false;
            if (!TouchedJoystickLast)
                SetTouchedJoystickLast(true);
        }

        /// <summary>
        /// Switches the game between pad and keyboard/mouse look: cursor, crosshair, aim line and
        /// the control prompts.
        /// </summary>
        public void SetTouchedJoystickLast(bool value)
        {
            TouchedJoystickLast = value;
            if (value)
                TouchedMouseLast = false;

            Window.SetMouseCursorVisible(CursorVisible && !value);
            ControlTutorials?.TouchedJoystickLastChange(value);
            if (HUD != null)
                HUD.ToggleCrosshair(Config.Crosshair, Config.Crosshair != 0 && !value);
            if (Config.AimLine == 2 && Player != null && Player.Character is Rupert)
                (Player.Character as Rupert).ToggleAimline(value);
        }

        // ========================================================================================
        // Main loop
        // ========================================================================================
        void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            float dt = dtNormal;

            while (WindowOpen && Window.IsOpen)
            {
                // Events
                Window.DispatchEvents();
                if (Config.XInputDotNetEnabled)
                    Controller.DispatchEvents();
                if (!WindowOpen)
                    break;

                if (SteamworksEnabled)
                    SteamAPI.RunCallbacks();

                if (Multiplayer)
                    Conn.Update();

                Update(dt);
                Draw();

                // Frame cap: each frame takes at least dtNormal (1 / Config.FPSLimit).
                float elapsed = (float)clock.Elapsed.TotalSeconds;
                if (elapsed < dtNormal)
                    Thread.Sleep((int)((dtNormal - elapsed) * 1000));
                // At most 1/30 s: the easing calls Utils.LinearInterpolate(a, b, k * dt) with k up to
                // 40 converge only while k * dt < 2 (at 0.1 s the shop dialogs' scale diverged).
                dt = Math.Min((float)clock.Elapsed.TotalSeconds, 1f / 30f);
                clock.Restart();
            }

            Window.Close();
        }

        void Update(float dt)
        {
            // UI, and the entities outside levels (also while paused)
            for (UIUpdateListIndex = 0; UIUpdateListIndex < UIUpdateList.Count; UIUpdateListIndex++)
            {
                UserInterface ui;
                lock (UIUpdateList)
                {
                    if (UIUpdateListIndex >= UIUpdateList.Count)
                        break;
                    ui = UIUpdateList[UIUpdateListIndex];
                }
                // The HUD waits while a loading thread changes the level: it reads the players'
                // characters, which that thread swaps.
                bool hud = ui != null && ui == HUD;
                if (hud && !Monitor.TryEnter(LevelLock))
                    continue;
                // A screen still being built (on a loading thread) is not on the display yet.
                if (ui != null && ui.Parent != null)
                    ui.Update(dt);
                if (hud)
                    Monitor.Exit(LevelLock);
            }

            for (UpdateListIndex = 0; UpdateListIndex < UpdateList.Count; UpdateListIndex++)
            {
                Entity entity;
                lock (UpdateList)
                {
                    if (UpdateListIndex >= UpdateList.Count)
                        break;
                    entity = UpdateList[UpdateListIndex];
                }
                if (entity == null || entity.Parent == null)
                    continue;
                // A character's model joins this list as the character is built (on a loading
                // thread, too): it waits until the character is put somewhere, and once that is in
                // a level, the level updates it
                if (LevelOf(entity) != null)
                    AddToUpdateList(entity);
                else if (!(entity.Parent is Entity) || entity.Parent.Parent != null)
                    entity.Update(dt);
            }

            // World, unless paused or a loading thread is changing the level
            if (Monitor.TryEnter(LevelLock))
            {
                try
                {
                    if (Level != null && Running)
                    {
                        float worldDt = dt * GameSpeed;
                        Level.Update(worldDt);
                        AIManager?.Update(worldDt);
                        Camera.Update(worldDt);
                        Layer_Objects.SortDepths();
                    }
                }
                finally
                {
                    Monitor.Exit(LevelLock);
                }
            }

            Audio.Update(dt);
        }

        void Draw()
        {
            if (RenderTexturesClearNextFrame)
            {
                RenderTexturesClearNextFrame = false;
                RenderTexture1.Clear(Color.Transparent);
                RenderTexture1.Display();
                RenderTexture2.Clear(Color.Transparent);
                RenderTexture2.Display();
            }

            Window.Clear();

            // The stage scrolls by its own position; in split screen the camera has set its view.
            if (Monitor.TryEnter(LevelLock))
            {
                try
                {
                    Window.Draw(Stage);
                    if (Level != null)
                        Camera.DrawSplitScreen();
                }
                finally
                {
                    Monitor.Exit(LevelLock);
                }
            }

            Window.SetView(GUIView);
            Window.Draw(Layer_GUI);
            Window.Draw(Layer_GUI2);

            Window.Display();
        }

        // ========================================================================================
        // Update lists
        // ========================================================================================
        /// <summary>
        /// An entity inside a level is updated by that level (with it, so it stops with the game
        /// and while its level is off the stage); any other (menus, screens) by the game.
        /// </summary>
        public void AddToUpdateList(Entity entity)
        {
            GeneralLevel level = LevelOf(entity);
            if (level != null)
            {
                lock (level.UpdateList)
                {
                    if (!level.UpdateList.Contains(entity))
                        level.AddToUpdateList(entity);
                }
                RemoveFromOwnUpdateList(entity);
                return;
            }

            lock (UpdateList)
            {
                if (!UpdateList.Contains(entity))
                    UpdateList.Add(entity);
            }
        }

        public void RemoveFromUpdateList(Entity entity)
        {
            LevelOf(entity)?.RemoveFromUpdateList(entity);
            RemoveFromOwnUpdateList(entity);
        }

        void RemoveFromOwnUpdateList(Entity entity)
        {
            lock (UpdateList)
            {
                int index = UpdateList.IndexOf(entity);
                if (index == -1)
                    return;
                UpdateList.RemoveAt(index);
                if (index <= UpdateListIndex)
                    UpdateListIndex--;
            }
        }

        static GeneralLevel LevelOf(DisplayObject obj)
        {
            for (DisplayObject p = obj.Parent; p != null; p = p.Parent)
                if (p is GeneralLevel)
                    return (GeneralLevel)p;
            return null;
        }

        public void AddToUIUpdateList(UserInterface ui)
        {
            lock (UIUpdateList)
            {
                if (!UIUpdateList.Contains(ui))
                    UIUpdateList.Add(ui);
            }
        }

        public void RemoveFromUIUpdateList(UserInterface ui)
        {
            lock (UIUpdateList)
            {
                int index = UIUpdateList.IndexOf(ui);
                if (index == -1)
                    return;
                UIUpdateList.RemoveAt(index);
                if (index <= UIUpdateListIndex)
                    UIUpdateListIndex--;
            }
        }

        // ========================================================================================
        // Waiting (loading screen)
        // ========================================================================================
        /// <summary>
        /// Shows the loading screen (or brings it back). A timeout in ms above 0 closes it again
        /// if nothing else has by then.
        /// </summary>
        public LoadingScreen StartWaiting(bool fadeIn, int alpha = 255, string msg = "", int timeout = 0)
        {
            LoadingScreen loadingScreen = LoadingScreen;
            if (loadingScreen == null)
            {
                loadingScreen = new LoadingScreen(this, fadeIn, (byte)alpha, msg);
                LoadingScreen = loadingScreen;
                Layer_GUI2.AddChild(loadingScreen);
            }
            else
            {
                // Its FadeEnd fires again, for the new waiter only
                loadingScreen.ClearEvents();
                loadingScreen.Open(fadeIn, (byte)alpha);
                loadingScreen.SetMessage(msg, fadeIn);
            }

            if (timeout > 0)
            {
                System.Timers.Timer timer = new System.Timers.Timer(timeout);
                timer.AutoReset = false;
                timer.Elapsed += (sender, e) =>
                {
                    if (LoadingScreen == loadingScreen)
                        StopWaiting();
                    timer.Dispose();
                };
                timer.Start();
            }

            return loadingScreen;
        }

        public void StopWaiting()
        {
            LoadingScreen?.Close();
        }

        public bool IsWaiting()
        {
            return LoadingScreen != null;
        }

        // ========================================================================================
        // Game flow
        // ========================================================================================
        public void Pause()
        {
            Running = false;
            AIManager?.Pause();
        }

        public void Resume()
        {
            Running = true;
            AIManager?.Resume();
        }

        public string DifficultyName()
        {
            switch (Difficulty)
            {
                case -2: return Language.UI_DIFF_0;
                case -1: return Language.UI_DIFF_1;
                case 0: return Language.UI_DIFF_2;
                default: return Language.UI_DIFF_3;
            }
        }

        /// <summary>
        /// Starts play from the main menu: a local game, hosting (multiplayer, host) or joining
        /// (multiplayer, not host). Runs on the menu's loading thread. Returns an error text,
        /// empty when it started.
        /// </summary>
        public string Start(bool multiplayer, bool host, LEVEL level)
        {
            Multiplayer = multiplayer;
            IsServer = !multiplayer || host;
            IsLevelHost = IsServer;
            LocalMultiplayer = !multiplayer && Players.Count > 1;
            GameSpeed = 1;
            DifficutlyLowestThisLevel = Difficulty;

            Save.Data = Player.SaveData;
            Save.CurrentSaveID = Save.Saves.IndexOf(Player.SaveData);
            Player.SaveData.Difficulty = Difficulty;
            if (Difficulty < Player.SaveData.DifficultyLowestSet)
                Player.SaveData.DifficultyLowestSet = Difficulty;

            AIManager = new AIManager(this);

            if (multiplayer && !host)
            {
                // The host's messages build the level and the players while Join waits for them.
                Player localPlayer = Player;
                Players.Clear();
                Player = null;
                string error = Conn.Join(Conn.AttemptingToJoinSteamID);
                if (Player == null || error != "")
                {
                    Multiplayer = false;
                    IsServer = true;
                    IsLevelHost = true;
                    AIManager = null;
                    Players.Clear();
                    Player = localPlayer;
                    Players.Add(Player);
                    if (Level != null)
                        Stop();
                    return error != "" ? error : Language.UI_SERVER_CANT_JOIN;
                }
            }
            else
            {
                // A new game goes on in the hub the player last rested in: 2 the pub, 1 the church.
                if (level == LEVEL.NONE)
                    level = Player.SaveData.LastLevel == 2 ? LEVEL.PUB : LEVEL.CHURCH;
                ChangeLevel(level);

                // The lobby's callback fills its data from the level, so the level comes first
                if (multiplayer)
                    Conn.StartServer();
            }

            HUD = new HeadsUpDisplay(this);
            Layer_GUI.AddChildAt(HUD, 0);

            CursorVisible = false;
            Window.SetMouseCursorVisible(false);

            Started = true;
            Running = true;
            return "";
        }

        /// <summary>
        /// Ends play and clears the levels, the screens of play and the characters; the local
        /// players stay for the main menu. Alone, what is kept was saved before (the pause menu
        /// saves outside a battle; quitting one loses its money).
        /// </summary>
        public void Stop()
        {
            bool online = Multiplayer;
            if (Multiplayer)
                Conn.Disconnect(Player?.Character != null);

            lock (LevelLock)
            {
                Started = false;
                Running = false;
                GameSpeed = 1;

                AIManager?.StopAll();
                AIManager = null;

                foreach (UserInterface ui in new UserInterface[] { HUD, HubShop, PerkShop, BuildUpgradeMenu, DeathScreen, PauseMenu, LevelCollisionEditor })
                    ui?.Parent?.RemoveChild(ui);
                HubShop = null;
                PerkShop = null;
                BuildUpgradeMenu = null;
                DeathScreen = null;
                PauseMenu = null;
                LevelCollisionEditor = null;
                ControlTutorials.ClearAll();

                Camera.Stop();
                if (Level != null && Level.Parent != null)
                    Stage.RemoveChild(Level);
                if (OverworldLevel != null)
                    OverworldLevel.Clear();
                // After the level: a main boss removed takes its health bar off the HUD
                HUD = null;
                Level = null;
                OverworldLevel = null;
                Layer_Background = Layer_Other = Layer_Objects = Layer_OtherAbove = Layer_Foreground = null;
                RenderTexture1Sprite = null;
                RenderTexture2Sprite = null;
                RenderTexturesClearNextFrame = true;
                CurrentLevel = LEVEL.NONE;
                PreviousLevel = LEVEL.NONE;

                // The other machines' players leave with the connection.
                if (online)
                    Players.RemoveAll(p => p != Player);
                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i] == null) continue;
                    Players[i].Character = null;
                    Players[i].OverMapCharacter = null;
                    Players[i].CharacterNetworkID = -1;
                    Players[i].BattleZone = null;
                }
                AISurvivors.Clear();
                AISurvivorCount = 0;

                Multiplayer = false;
                LocalMultiplayer = false;
                IsServer = true;
                IsLevelHost = true;
            }

            CursorVisible = true;
            Window.SetMouseCursorVisible(!TouchedJoystickLast);
        }

        /// <summary>
        /// Goes to another level: the old one is cleared (the overworld map is kept to come back
        /// to), the new one is built and the local players are spawned in it, with the other
        /// machines' players already marked as in it (a client marks the host's before it follows).
        /// </summary>
        public void ChangeLevel(LEVEL level, int id = -1, GameMode mode = GameMode.None, Vector2f position = default(Vector2f), int encounterType = -1)
        {
            lock (LevelLock)
            {
                // A base left (walked out of, or after a death) keeps its objects and waves in the save
                (Level as BaseDefenceLevel)?.SaveLevel(true);
                AIManager?.StopAll();
                if (HubShop != null)
                {
                    HubShop.Parent?.RemoveChild(HubShop);
                    HubShop = null;
                }
                // Round results, speech bubbles, prompts and build modes belong to the old level
                HUD?.ClearTempStuff();
                // A respawn's level change ends the death screen (a client's too, whose host respawned)
                if (DeathScreen != null)
                {
                    DeathScreen.Parent?.RemoveChild(DeathScreen);
                    DeathScreen = null;
                    GameSpeed = 1;
                }

                SetLevel(level, id, mode);

                for (int i = 0; i < Players.Count; i++)
                {
                    if (Players[i] == null || (Multiplayer && i != ClientNo && Players[i].LevelID != Level.ID)) continue;
                    // A level entered is a new round: a death in it takes what it paid (Character.OnDeath)
                    Players[i].MoneyThisRound = 0;
                    SpawnPlayer(i, -1);
                    if (position != default(Vector2f) && Players[i].Character != null)
                        Players[i].Character.Position = position + new Vector2f(0, 40 * i);
                }
                // The HUD shows what this level has: the item bar, the perk shop, the kill streak...
                HUD?.UpdateUI();

                Camera.Stop();
                if (LocalMultiplayer)
                    Camera.Follow(Players);
                else if (Player?.Character != null)
                    Camera.Follow(Player.Character);
                if (Player?.Character != null)
                    Camera.SetFocus(Player.Character.Position);

                if (!Level.CustomMusic && !DISABLE_ENCOUNTER_MUSIC)
                    Audio.PlayMusic(Assets.Music_GetRoam(level), 0, true, true, 1f, 0.6f, Config.KeepMusicInMemory);

                if (!Level.CallOnPlayersSpawnedAfterWaiting)
                    Level.OnPlayersSpawned();
            }
        }

        /// <summary>
        /// Builds the level (or takes the kept overworld map) and puts it on the stage in place of
        /// the current one.
        /// </summary>
        public void SetLevel(LEVEL level)
        {
            lock (LevelLock)
                SetLevel(level, -1, GameMode.None);
        }

        void SetLevel(LEVEL level, int id, GameMode mode)
        {
            if (LevelCollisionEditor != null)
            {
                LevelCollisionEditor.Parent?.RemoveChild(LevelCollisionEditor);
                LevelCollisionEditor = null;
            }

            // The old level goes; the overworld map stays as it is, its players off control.
            if (Level != null && Level.Parent != null)
            {
                if (Level == OverworldLevel)
                {
                    Stage.RemoveChild(Level, true, false);
                    for (int i = 0; i < Players.Count; i++)
                        (Players[i]?.OverMapCharacter as Character)?.SetPlayer(false);
                }
                else
                    Stage.RemoveChild(Level);
            }

            PreviousLevel = CurrentLevel;
            CurrentLevel = level;
            DifficutlyLowestThisLevel = Difficulty;
            RenderTexturesClearNextFrame = true;

            GeneralLevel newLevel;
            if (level == LEVEL.OVERMAP)
            {
                if (OverworldLevel == null)
                    OverworldLevel = new OverMap(this);
                newLevel = OverworldLevel;
            }
            else
                newLevel = CreateLevel(level);

            if (id != -1)
                newLevel.ID = id;
            if (mode != GameMode.None)
                newLevel.Mode = mode;

            Level = newLevel;
            Layer_Background = Level.Layer_Background;
            Layer_Other = Level.Layer_Other;
            Layer_Objects = Level.Layer_Objects;
            Layer_OtherAbove = Level.Layer_OtherAbove;
            Layer_Foreground = Level.Layer_Foreground;
            Camera.Boundaries = Level.Boundaries;
            Stage.AddChild(Level);

            if (Config.Editor)
            {
                LevelCollisionEditor = new LevelCollisionEditor(this);
                Layer_GUI.AddChild(LevelCollisionEditor);
            }
        }

        GeneralLevel CreateLevel(LEVEL level)
        {
            switch (level)
            {
                case LEVEL.CHURCH: return new Church(this);
                case LEVEL.CHURCH_YARD: return new ChurchYard(this);
                case LEVEL.PUB: return new Pub(this);
                case LEVEL.PUB_OUTSIDE: return new PubOutside(this);
                case LEVEL.FARMHOUSE: return new Farmhouse(this);
                case LEVEL.SAW_MILL: return new SawMill(this);
                case LEVEL.BEACH: return new Beach(this);
                case LEVEL.BEACH_SURF: return new BeachSurf(this);
                case LEVEL.CITY: return new City(this);
                case LEVEL.CITY_SURF: return new CitySurf(this);
                case LEVEL.DIRT_ROAD: return new DirtRoad(this);
                case LEVEL.DIRT_ROAD_SURF: return new DirtRoadSurf(this);
                case LEVEL.FOREST: return new Forest(this);
                case LEVEL.FOREST_GRAVE: return new GraveYard(this);
                case LEVEL.GRASSY_HILLS: return new GrassyHills(this);
                case LEVEL.HOSPITAL: return new Hospital(this);
                case LEVEL.SNOW: return new SnowHills(this);
                case LEVEL.SNOW_SURF: return new SnowSurf(this);
                case LEVEL.TOWER_BRIDGE: return new TowerBridge(this);
                case LEVEL.PARLIAMENT_COURTYARD: return new ParliamentCourtyard(this);
                case LEVEL.PARLIAMENT_COURTYARD_SURF: return new ParliamentCourtyardSurf(this);
                case LEVEL.PARLIAMENT_BUILDING: return new ParliamentBuilding(this);
                case LEVEL.BASE_DEFENCE_FOREST: return new BaseDefenceLevel(this);
                default: return new GrassyHills(this);
            }
        }

        /// <summary>
        /// Puts a player's character in the current level: a map character on the overworld map,
        /// Rupert everywhere else. A player not in the list yet is added. Players of other
        /// machines get characters without input (their machine controls them).
        /// </summary>
        public Player SpawnPlayer(int playerNo, int networkID, string name = "", SaveData saveData = null)
        {
            while (Players.Count <= playerNo)
                Players.Add(null);
            Player player = Players[playerNo];
            if (player == null)
            {
                player = saveData != null ? new Player(null, saveData) : new Player(null, name);
                Players[playerNo] = player;
            }

            bool local = !Multiplayer || playerNo == ClientNo;
            if (local && Multiplayer)
            {
                Player = player;
                if (player.ControlType == ControlType.None)
                {
                    player.ControlType = ControlType.Joypad1_Keyboard;
                    player.JoystickId = -1;
                }
            }

            // The AI targets only players in its level
            player.LevelID = Level.ID;
            if (Multiplayer)
                player.Client = Conn.GetClient(playerNo);

            // Already in this level
            if (player.Character != null && LevelOf(player.Character) == Level)
                return player;

            Character previous = player.Character;
            Character character;
            // What was taken, bought, swapped or thrown in the last level goes into the save the next character is built from
            player.UpdateSave(false);
            if (CurrentLevel == LEVEL.OVERMAP)
            {
                if (player.OverMapCharacter == null)
                {
                    player.OverMapCharacter = new MapRupert(this, player.SaveData);
                    if (Multiplayer)
                        player.OverMapCharacter.SyncOverNetwork(networkID != -1 ? networkID : player.CharacterNetworkID);
                    player.OverMapCharacter.Position = SpawnPosition(playerNo);
                    player.OverMapCharacter.BelongsToClient = Multiplayer ? playerNo : 0;
                    Layer_Objects.AddChild(player.OverMapCharacter);
                    // Online, each follows the player before it, as Connection sets up for one joining here
                    if (Multiplayer && PlayerInFront(playerNo) != null)
                        (player.OverMapCharacter as MapRupert).Follow(PlayerInFront(playerNo).OverMapCharacter);
                }
                character = player.OverMapCharacter;
                // Back from an encounter, which stopped the map character; a move key let go
                // there went to that level's character
                character.CanMove = true;
                character.StopMoving();
            }
            else
            {
                character = new Rupert(this, player.SaveData);
                // The players' side is team 1 (as their AI partners, survivors and base); the
                // characters' default team is the enemies'.
                character.Team = 1;
                if (Multiplayer)
                    character.SyncOverNetwork(networkID != -1 ? networkID : player.CharacterNetworkID);
                character.Position = SpawnPosition(playerNo);
                character.BelongsToClient = Multiplayer ? playerNo : 0;
                Layer_Objects.AddChild(character);
            }

            player.SetCharacter(character);
            // Health goes with the player from level to level (at the start it is the save's); the
            // dead come back whole, and a mayhem round's health does not go back to the map.
            bool keepMapHealth = character == player.OverMapCharacter && AIManager != null && AIManager.SkipHealthTransferToOvermap;
            uint health = character.Health;
            if (previous != null && !keepMapHealth)
                health = previous.IsDead() ? character.HealthMax : previous.Health;
            else if (previous == null && player.SaveData != null && player.SaveData.CurrentHealth > 0)
                health = (uint)player.SaveData.CurrentHealth;
            character.Health = Math.Min(health, character.HealthMax);
            if (keepMapHealth)
                AIManager.SkipHealthTransferToOvermap = false;
            // With the health it comes in with (a hurt one with Heal Dance is shown the dance)
            character.SetPlayer(true, playerNo, !local);
            // A joining player's camera: the host's messages spawn it outside ChangeLevel.
            if (local && Multiplayer && !IsServer)
            {
                Camera.Follow(character);
                Camera.SetFocus(character.Position);
            }
            return player;
        }

        Vector2f SpawnPosition(int playerNo)
        {
            if (Level.PlayerSpawnPositions.Count > playerNo)
                return Level.PlayerSpawnPositions[playerNo];
            // X -1 is the default spawn: the middle of the level. The level keeps it: the treasure
            // hunt lays its shovels by it, and the host's spawn list for the others starts there.
            if (Level.PlayerSpawnPos.X == -1)
                Level.PlayerSpawnPos = new Vector2f(Level.Boundaries.Width > 0 ? Level.Boundaries.Width / 2 : Size.X / 2, Level.PlayerSpawnPos.Y);
            return Level.PlayerSpawnPos + new Vector2f(100 * playerNo, 0);
        }

        /// <summary>
        /// The host tells the other players to follow it to the level it just changed to.
        /// </summary>
        public void ChangeLevelNetworkEvent(int encounterType)
        {
            if (!Multiplayer || !IsServer)
                return;

            for (int i = 1; i < Players.Count && i < Conn.Clients.Count; i++)
            {
                if (Players[i] == null || Conn.Clients[i] == null) continue;

                NetBuffer buffer = Conn.CreateMessage(DataMessageType.ChangeLevel);
                buffer.Write((byte)Level.ID);
                buffer.Write((byte)CurrentLevel);
                buffer.Write((byte)encounterType);
                buffer.Write(AIManager.CurrentEncounter != null || Level.Mode == GameMode.Mayhem);
                buffer.Write((byte)Level.PlayerSpawnPositions.Count);
                for (int j = 0; j < Level.PlayerSpawnPositions.Count; j++)
                {
                    buffer.Write((int)Level.PlayerSpawnPositions[j].X);
                    buffer.Write((int)Level.PlayerSpawnPositions[j].Y);
                }
                buffer.Write(false);
                Conn.SendMessageTo(buffer, Conn.Clients[i], EP2PSend.k_EP2PSendReliable, 0);

                Players[i].LoadingIntoLevelID = Level.ID;
                // Until they have loaded in (their ClientJoinedLevel ends the wait, for them too)
                StartWaiting(true);
            }
        }

        /// <summary>
        /// The joining player has the host's list of players.
        /// </summary>
        public void OnFullyJoinedServer()
        {
            if (Conn.Client?.Player != null)
                Player = Conn.Client.Player;
        }

        /// <summary>
        /// A client coming into the host's level while a fight goes on there: the hubs' outsides
        /// are barricaded for it, as the host's are (the host's EncounterCleared message removes it).
        /// </summary>
        public void OnJoinedServerInEncounter(bool fighting)
        {
            if (fighting && Level is ChurchYard)
                (Level as ChurchYard).SlideInBarricade(false);
            else if (fighting && Level is PubOutside)
                (Level as PubOutside).SlideInBarricade(false);
        }

        /// <summary>
        /// The entity with this network ID in the current level, or null.
        /// </summary>
        public Entity GetEntityViaNetworkID(short networkID)
        {
            if (Level == null || networkID < 0 || networkID >= Level.NetworkUpdateList.Count)
                return null;
            return Level.NetworkUpdateList[networkID];
        }

        /// <summary>
        /// The particle the ground throws up in the current level: snow, sand or dirt.
        /// </summary>
        public AnimatedSpriteData GetLevelDirt()
        {
            if (CurrentLevel == LEVEL.SNOW || CurrentLevel == LEVEL.SNOW_SURF)
                return Graphics.GetAnimatedSpriteData("effect/snow.xml");
            if (CurrentLevel == LEVEL.BEACH || CurrentLevel == LEVEL.BEACH_SURF)
                return Graphics.GetAnimatedSpriteData("effect/sand.xml");
            return Graphics.GetAnimatedSpriteData("effect/dirt.xml");
        }

        /// <summary>
        /// The nearest player before this one in the list that is on the overworld map (the one
        /// this player follows there), or null.
        /// </summary>
        public Player PlayerInFront(int playerNo)
        {
            for (int i = playerNo - 1; i >= 0; i--)
                if (Players[i] != null && Players[i].OverMapCharacter != null)
                    return Players[i];
            return null;
        }
    }
}
