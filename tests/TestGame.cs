using System.Reflection;
using System.Runtime.Serialization;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Misc;
using TALBETRA.UI;

// One OpenGL context, the game's static caches and the audio device: the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Test scaffolding. `new Game(args)` runs the whole program, so the tests share one Game set up
// only as far as they need: its field initialisers, default settings, its own window, render
// textures, shaders, controller, stage and camera. Game.SetLevel then builds each test's level.
static class TestGame
{
    static Game game;

    public static Game InLevel(Game.LEVEL level)
    {
        if (game == null)
        {
            game = (Game)FormatterServices.GetUninitializedObject(typeof(Game));
            // The constructor runs the field initialisers, then stops at the null args.
            try { typeof(Game).GetConstructor(new[] { typeof(string[]) }).Invoke(game, new object[] { null }); }
            catch (TargetInvocationException) { }
            game.Config = new Config();
            foreach (var step in new[] { "CreateWindow", "CreateRenderTextures" })
                typeof(Game).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
            game.Config.ShadersEnabled = Assets.SetupShaders();
            game.Controller = new Controller();
            game.Stage = new Layer();
            game.Layer_GUI = new Layer();
            game.Layer_GUI2 = new Layer();
            game.Camera = new Camera(game, game.Stage);
            // The constructor's helpers, and the main menu's shop lists (a dropped hat shows its
            // name and buff)
            Language.Default();
            TALBETRA.UI.HubShop.SetupHatNames();
            TALBETRA.UI.HatBuffMenu.SetupHatBuffDescriptions();
            game.Save = new Save(game);
            game.Conn = new TALBETRA.Network.Connection(game);
            game.ControlTutorials = new ControlTutorials(game);
            game.Layer_GUI.AddChild(game.ControlTutorials);
            game.SavingIndicator = new SavingIndicator(game);
            game.Running = true;
        }
        // A loading screen left over from an earlier test would never fade in again
        if (game.LoadingScreen != null)
        {
            game.LoadingScreen.Parent?.RemoveChild(game.LoadingScreen);
            game.LoadingScreen = null;
        }
        // A player's death in an earlier test slows the world (Character.OnDeath), as Start resets
        game.GameSpeed = 1;
        game.SetLevel(level);
        return game;
    }

    // Runs a test with the HUD as Game.Start adds it for the local player (the hearts, the money,
    // the death screen's prompt): players' characters report their damage and healing to it.
    // The HUD goes again after, as other tests make their own.
    public static void WithHUD(this Game game, System.Action test)
    {
        Language.AutomateDuplicateLines();
        game.HUD = new HeadsUpDisplay(game);
        try { test(); }
        finally { game.HUD = null; }
    }

    // The Steam stand-in, in a folder of the tests' own, for what a player's death saves
    public static void StartSteamStandIn()
    {
        if (System.Environment.GetEnvironmentVariable("STEAM_STANDIN_DIR") == null)
            System.Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "steam-tests-" + System.Guid.NewGuid()));
        Steamworks.SteamAPI.Init();
    }

    // One turn of the main loop's update (the world, and what the game updates itself).
    public static void Step(this Game game, float dt) =>
        typeof(Game).GetMethod("Update", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, new object[] { dt });
}
