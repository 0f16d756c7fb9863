using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using SFML.System;
using Steamworks;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using Xunit;

// The start, the settings file and the saves share the settings file beside the tests, the Steam
// stand-in's sign-in and a window: they run one after another.
[CollectionDefinition("Start", DisableParallelization = true)]
public class StartCollection { }

[Collection("Start")]
public class ConfigTests
{
    [Fact]
    public void SettingsSavedAreLoadedBack()
    {
        // The settings file beside the game: here, the tests' own folder
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.txt");
        try
        {
            var config = new Config();
            config.Resolution = new Vector2i(1600, 900);
            config.SkipTitleScreen = true;
            config.MasterVolume = 35;
            config.Language = "english";
            config.PlayerOutline = PlayerOutlineType.Disabled;
            config.PlayerControls[0].Control_MoveUp.Add((int)SFML.Window.Keyboard.Key.K);
            config.PlayerControls[1].Control_Shoot.Clear();
            config.Save();

            var back = new Config();
            back.Load();

            Assert.Equal((1600, 900), (back.Resolution.X, back.Resolution.Y));
            Assert.True(back.SkipTitleScreen);
            Assert.Equal((35, 35), (back.MasterVolume, Audio.MasterVolume));
            Assert.Equal(PlayerOutlineType.Disabled, back.PlayerOutline);
            Assert.Equal("UP, W, K", Config.ControlsToString(back.PlayerControls[0].Control_MoveUp));
            Assert.Empty(back.PlayerControls[1].Control_Shoot);
            Assert.Equal(new Config().FPSLimit, back.FPSLimit);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void AfterResetTheControlsScreenShowsEachBindingOnce()
    {
        var game = TestGame.InLevel(Game.LEVEL.PUB);
        var menu = new OptionsMenu(game);
        var controls = (ControlBindings)typeof(OptionsMenu).GetField("Tab_Controls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        menu.OnFunction(30); // the Reset button, which builds every row again

        var moveUp = controls.ControlGraphics[0];
        int shown = Enumerable.Range(0, moveUp.NumChildren).Count(i => moveUp.GetChildAt(i) is ControlGraphic);
        Assert.Equal(game.Config.PlayerControls[0].Control_MoveUp.Count, shown);
    }
}

[Collection("Start")]
public class SaveTests
{
    [Fact]
    public void ACharacterSavedIsListedAgainAndDeleted()
    {
        string folder = Path.Combine(Path.GetTempPath(), "steam-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", folder);
        SteamAPI.Shutdown();
        // As Game starts: Steam first, and Save is the game's.
        Game.SteamworksEnabled = SteamAPI.Init();
        try
        {
            Assert.True(Game.SteamworksEnabled);
            var game = (Game)FormatterServices.GetUninitializedObject(typeof(Game));

            // A new character, as the main menu's card makes and accepts it.
            var save = new Save(game);
            SaveData data = save.NewGame("Tester");
            data.Head = 3;
            save.SaveGameToFile(data);
            Assert.Equal("Saves\\save0.sav", data.FileName);

            // Listed after a restart.
            var restarted = new Save(game);
            restarted.LoadGames();
            Assert.Single(restarted.Saves);
            Assert.Equal(("Tester", 3), (restarted.Saves[0].CharacterName, restarted.Saves[0].Head));

            // Deleted, and gone after the next restart.
            restarted.DeleteSave(0);
            Assert.Empty(restarted.Saves);
            var again = new Save(game);
            again.LoadGames();
            Assert.Empty(again.Saves);
        }
        finally
        {
            SteamAPI.Shutdown();
            Game.SteamworksEnabled = false;
            Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", null);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}

[Collection("Start")]
public class GameStartTests
{
    // `new Game(args)` runs until the window closes, so the game is built on an object the test
    // holds, and a watcher closes its window once the main menu is on screen. It runs in its own
    // application domain, so the game's static caches (sounds, sprites) stay out of other tests.
    [Fact]
    public void TheStartReachesTheMainMenu()
    {
        var domain = AppDomain.CreateDomain("Game start", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.DoCallBack(StartGame);
            Assert.Null(domain.GetData("error"));
            Assert.True((bool)domain.GetData("reached"));
            Assert.True((bool)domain.GetData("steam"));
            Assert.Equal((int)domain.GetData("resolutionX"), (int)domain.GetData("windowX"));
            Assert.Equal(1080u, (uint)domain.GetData("sizeY"));
            Assert.Equal(0, (int)domain.GetData("saves"));
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    static void StartGame()
    {
        string folder = Path.Combine(Path.GetTempPath(), "steam-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", folder);
        var game = (Game)FormatterServices.GetUninitializedObject(typeof(Game));
        bool reached = false;
        var watcher = new Thread(() =>
        {
            for (int i = 0; i < 1200 && !reached; i++)
            {
                Thread.Sleep(100);
                reached = game.MainMenu != null && game.MainMenu.Parent == game.Layer_GUI;
            }
            // One more second of frames with the menu on screen, then the window closes.
            Thread.Sleep(1000);
            game.CloseWindow();
        });
        watcher.IsBackground = true;
        watcher.Start();
        try
        {
            typeof(Game).GetConstructor(new[] { typeof(string[]) }).Invoke(game, new object[] { new string[0] });
            watcher.Join();
            var domain = AppDomain.CurrentDomain;
            domain.SetData("reached", reached);
            domain.SetData("steam", Game.SteamworksEnabled);
            domain.SetData("resolutionX", game.Config.Resolution.X);
            domain.SetData("windowX", (int)Game.Resoltion.X);
            domain.SetData("sizeY", game.Size.Y);
            domain.SetData("saves", game.Save.Saves.Count);
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("error", e.ToString());
        }
        finally
        {
            if (game.Window != null)
                game.Window.Close();
            SteamAPI.Shutdown();
            Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", null);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }
    }
}

// Local co-op on the character screen.
public class CharacterScreenTests
{
    // With the language list turned off in the settings and a pad plugged in, the title screen
    // shows the pad's START prompt in place of its button, so going back to it from the
    // character screen leaves nothing to focus.
    [Fact]
    public void WithoutTheLanguageListATitleScreenForAPadOpens()
    {
        var game = TestGame.InLevel(Game.LEVEL.CHURCH);
        TestGame.StartSteamStandIn();
        string pads = Path.Combine(Path.GetTempPath(), "pads-" + Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(pads, "0");
        Environment.SetEnvironmentVariable("XINPUT_STANDIN_FILE", pads);
        var (player, players) = (game.Player, game.Players.ToList());
        var (languageList, joystick, mouse) = (game.Config.ShowLanguageDropDown, game.TouchedJoystickLast, game.NavigatedUIWithMouseLast);
        game.Config.ShowLanguageDropDown = false;
        game.NavigatedUIWithMouseLast = false;
        MainMenu menu = null;
        try
        {
            menu = game.MainMenu = new MainMenu(game);
            game.ControlTutorials.Update(1 / 60f); // the next frame shows the pad's prompts
            menu.SetSection(1);
            menu.SetSection(0);
            Assert.True(game.TouchedJoystickLast);
            Assert.Null(menu.SelectionDefault);
        }
        finally
        {
            if (menu != null)
            {
                menu.Deinit();
                menu.Clear();
            }
            game.MainMenu = null;
            Environment.SetEnvironmentVariable("XINPUT_STANDIN_FILE", null);
            File.Delete(pads);
            (game.Config.ShowLanguageDropDown, game.TouchedJoystickLast, game.NavigatedUIWithMouseLast) = (languageList, joystick, mouse);
            game.Players.Clear();
            game.Players.AddRange(players);
            game.Player = player;
        }
    }

    // In a menu that the second player leads, the mouse (the first player's) over its button
    // neither selects it nor lights it up
    [Fact]
    public void AMenuLedByTheSecondPlayerIsNotLitByTheFirstPlayersMouse()
    {
        var game = TestGame.InLevel(Game.LEVEL.CHURCH);
        var ui = new UserInterface(game) { MainPlayerNo = 1 };
        var button = (TextButton)ui.AddTextButton("Play", 40, 0);
        button.TextHoverColor = SFML.Graphics.Color.Yellow;
        button.OnMouseMoved();
        Assert.False(button.Selected);
        Assert.Equal(button.TextDefaultColor, button.Text.Color);
    }

    // A player with a character picks it with the keyboard; a pad's START, as the main loop polls
    // the pads through the Controller, adds a second player on that pad, and the keyboard stays
    // player 1's. The pad is the stand-in's, held through its file.
    [Fact]
    public void APadsStartOnTheCharacterScreenAddsASecondPlayer()
    {
        var game = TestGame.InLevel(Game.LEVEL.CHURCH);
        var (player, players) = (game.Player, game.Players.ToList());
        string pads = Path.Combine(Path.GetTempPath(), "pads-" + Guid.NewGuid().ToString("N") + ".txt");
        Environment.SetEnvironmentVariable("XINPUT_STANDIN_FILE", pads);
        game.Players.Clear();
        game.Player = new Player(null, new Save(game).NewGame("Rupert")) { ControlType = ControlType.Joypad1_Keyboard, JoystickId = -1 };
        game.Players.Add(game.Player);
        var menu = game.MainMenu = new MainMenu(game);
        try
        {
            menu.SetSection(1);
            File.WriteAllText(pads, "1 Start");
            game.Controller.DispatchEvents();

            Assert.Equal(2, game.Players.Count);
            Assert.Equal(1, game.Players[1].JoystickId);
            Assert.Equal(ControlType.Joypad1_Keyboard, game.Players[0].ControlType);
        }
        finally
        {
            File.WriteAllText(pads, "1");
            game.Controller.DispatchEvents();
            // The menu goes as MainMenu.Init drops its options menu
            menu.Deinit();
            menu.Clear();
            game.MainMenu = null;
            Environment.SetEnvironmentVariable("XINPUT_STANDIN_FILE", null);
            File.Delete(pads);
            game.Players.Clear();
            game.Players.AddRange(players);
            game.Player = player;
        }
    }
}

// A new character's first steps in the church
public class StartTutorialTests
{
    // A new character in the church is shown how to shoot, melee and evade; doing the three
    // completes the start tutorial, and the church then shows the perk shop button.
    [Fact]
    public void ANewCharacterInTheChurchIsShownTheStartAndDoingItShowsThePerkShop()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var (player, players) = (game.Player, game.Players.ToList());
        game.Players.Clear();
        game.Player = new Player(null, new Save(game).NewGame("Rupert"));
        game.Players.Add(game.Player);
        try
        {
            // Prompts other tests' levels left (with a HUD a level change clears them)
            game.ControlTutorials.ClearAll();
            game.ChangeLevel(Game.LEVEL.CHURCH);
            var prompts = Enumerable.Range(0, game.ControlTutorials.NumChildren).Select(i => game.ControlTutorials.GetChildAt(i))
                .OfType<ControlTutorial>().Where(t => t.Instruction != null).Select(t => t.Instruction.DisplayedString);
            Assert.Equal(new[] { Language.UI_TUT_SHOOT, Language.UI_TUT_MELEE, Language.UI_TUT_EVADE }, prompts);

            game.WithHUD(() =>
            {
                Assert.False(game.HUD.PerkShop.Visible);
                var rupert = game.Player.Character;
                var controls = typeof(Rupert).GetMethod("Controls", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (object key in new object[] { SFML.Window.Mouse.Button.Left, SFML.Window.Mouse.Button.Right, SFML.Window.Keyboard.Key.Space })
                {
                    Assert.False(game.Player.Progress.Tutorial_Start);
                    for (int i = 0; i < 120 && !rupert.CanMove; i++)
                        game.Step(1 / 60f);
                    controls.Invoke(rupert, new[] { key, true });
                    game.Step(1 / 60f);
                    controls.Invoke(rupert, new[] { key, false });
                    game.Step(1 / 60f);
                }
                Assert.True(game.Player.Progress.Tutorial_Start);
                Assert.True(game.HUD.PerkShop.Visible);
            });
        }
        finally
        {
            game.Players.Clear();
            game.Players.AddRange(players);
            game.Player = player;
        }
    }
}
