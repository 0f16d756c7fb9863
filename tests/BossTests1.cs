using System;
using System.Linq;
using TALBETRA;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using Xunit;

// The story bosses fought to their end: killed, finished by the player who walks into
// them, the story progress kept and the level's exits lit.
public class BossTests1
{
    static void StepUntil(Game game, Func<bool> done, int maxSteps, float dt = 1 / 30f)
    {
        for (int i = 0; i < maxSteps && !done(); i++)
            game.Step(dt);
    }

    // From the map into a port's encounter, with a player; returns the port's main boss
    internal static Boss EnterPort(Game game, int port)
    {
        ((OverMap)game.Level).Encounter(port);
        StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
        StepUntil(game, () => game.CurrentLevel != Game.LEVEL.OVERMAP, 300, 1 / 12f);
        Boss boss = null;
        StepUntil(game, () => (boss = Enumerable.Range(0, game.Layer_Objects.NumChildren).Select(i => game.Layer_Objects.GetChildAt(i)).OfType<Boss>().FirstOrDefault(b => b.MainBoss)) != null, 1200);
        Assert.NotNull(boss);
        return boss;
    }

    internal static Game OnTheMap()
    {
        // As the main menu: the shop lists the map's carriage draws on
        TALBETRA.UI.HubShop.SetupHatNames();
        var game = BaseDefenceTests.Enter(Game.LEVEL.OVERMAP, GameMode.None);
        game.Config.SingleThreadLoading = true;
        StepUntil(game, () => game.CurrentLevel == Game.LEVEL.OVERMAP && game.Level is OverMap, 900);
        game.SpawnPlayer(0, -1);
        return game;
    }

    [Theory]
    [InlineData(OverMap.PORT_FARMHOUSE, nameof(Progress.KilledMacheteSlinger))]
    [InlineData(OverMap.PORT_SAWMILL, nameof(Progress.KilledFatBoss))]
    [InlineData(OverMap.PORT_FISHERMAN, nameof(Progress.KilledFisherman))]
    public void AStoryBossKilledAndFinishedIsKeptInTheStoryProgress(int port, string killedFlag)
    {
        var game = OnTheMap();
        var progress = typeof(Progress).GetField(killedFlag);
        Assert.False((bool)progress.GetValue(game.Player.Progress));

        var boss = EnterPort(game, port);

        // Blows until it dies (some cap a blow to go through a phase first)
        StepUntil(game, () =>
        {
            if (!boss.IsDead())
                boss.Damage(boss.HealthMax / 2, DamageType.BLUNT, game.Player.Character);
            return boss.IsDead();
        }, 900);
        Assert.True(boss.IsDead());
        Assert.False((bool)progress.GetValue(game.Player.Progress));

        // The player walks into the body and finishes it
        var rupert = game.Player.Character;
        StepUntil(game, () =>
        {
            rupert.Position = boss.Position;
            return (bool)progress.GetValue(game.Player.Progress);
        }, 1800);
        Assert.True((bool)progress.GetValue(game.Player.Progress));
        Assert.True(rupert.Visible && rupert.CanMove);
        Assert.True(game.Player.Perks.p4_1);
        // The next test's port finds its boss alive with a new character
        game.Players.Clear();
        game.Player = null;
    }

    // A boss level's zombies come at its own pace, also after a fight on the map (whose least
    // number of zombies stayed the manager's, and the boss level's stream filled up to it at once)
    [Fact]
    public void ABossLevelsZombiesComeAtItsOwnPaceAfterAFightOnTheMap()
    {
        var game = OnTheMap();
        game.Player.Progress.Tutorial_Encounters = 2;
        // A fight near the Parliament (at least 12 zombies), won
        game.AIManager.StartEncounter(game.AIManager.GenerateEncounter(7));
        game.AIManager.StopAll();
        EnterPort(game, OverMap.PORT_PARLIAMENT);
        StepUntil(game, () => false, 30);
        Assert.InRange(game.AIManager.EnemyCount, 1, 3);
        game.Players.Clear();
        game.Player = null;
    }

    // A fight on the map after the Hospital comes from the fight level's own edges, not from the
    // Hospital's spawn areas past them (their zombies stood out of reach, and the fight never ended)
    [Fact]
    public void AFightOnTheMapAfterTheHospitalComesFromItsOwnEdges()
    {
        var game = OnTheMap();
        game.Player.Progress.Tutorial_Encounters = 2;
        EnterPort(game, OverMap.PORT_HOSPITAL);
        game.ChangeLevel(Game.LEVEL.OVERMAP);
        game.Player.OverMapCharacter.Position = new SFML.System.Vector2f(3990, 1460);
        ((OverMap)game.Level).Encounter();
        StepUntil(game, () => game.CurrentLevel == Game.LEVEL.CITY && game.AIManager.EnemyCount >= 8, 1200);
        var right = game.Level.Boundaries.Left + game.Level.Boundaries.Width;
        Assert.All(game.Level.UpdateList.OfType<Character>(), c => Assert.True(c.X < right + 300));
        game.Players.Clear();
        game.Player = null;
    }

    [Fact]
    public void QuittingFromThePauseMenuDuringABossFightGoesBackToTheMainMenu()
    {
        var game = OnTheMap();
        EnterPort(game, OverMap.PORT_FARMHOUSE);
        // The menu key (released) pauses; quit, and yes to the prompt
        typeof(Character).GetMethod("Controls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(game.Player.Character, new object[] { SFML.Window.Keyboard.Key.Escape, false });
        game.PauseMenu.OnFunction(2);
        game.PauseMenu.OnFunction(3);
        game.Step(1 / 30f);

        Assert.Same(game.Layer_GUI, game.MainMenu.Parent);
        // The shared game plays on in the next tests (as Start sets it going again), without the
        // menu and the title music it loaded
        game.Layer_GUI.RemoveChild(game.MainMenu);
        game.MainMenu = null;
        game.Running = true;
        Audio.StopMusic(false);
        Audio.RemoveSoundFromMemory(Assets.Music_Title);
    }

    [Fact]
    public void TheFishermanThrowsFishAtThePlayerAndOnceEnragedChasesHim()
    {
        var game = OnTheMap();
        var boss = EnterPort(game, OverMap.PORT_FISHERMAN);
        var rupert = game.Player.Character;
        rupert.CanTakeDamage = false;

        // Out of his blow's reach (500) but within his throws' (1200), the host throws a fish at him
        Func<bool> fishThrown = () => game.Level.UpdateList.OfType<TALBETRA.Weapons.Projectile>().Any(p => p.SourceObject == boss);
        StepUntil(game, () =>
        {
            rupert.Position = boss.Position + new SFML.System.Vector2f(-800, 0);
            return fishThrown();
        }, 600);
        Assert.True(fishThrown());

        // At half health he is enraged; the enrage ends and he comes for the player
        boss.Damage(boss.HealthMax / 2, DamageType.BLUNT, rupert);
        Assert.False(boss.CanMove);
        StepUntil(game, () => boss.CanMove, 300);
        Assert.True(boss.CanMove);
        float x = boss.X;
        StepUntil(game, () => boss.X < x - 100, 300);
        Assert.True(boss.X < x - 100);
        game.Players.Clear();
        game.Player = null;
    }
}
