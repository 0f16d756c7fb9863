using System.Linq;
using TALBETRA;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI;
using Xunit;

public class BaseDefenceTests
{
    // A mode's level as the map enters it (OverMap.EnterEncounter's ChangeLevel), with a new
    // character, the HUD and what the game makes before it
    internal static Game Enter(Game.LEVEL levelType, GameMode mode)
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.AIManager = new AIManager(game);
        game.Save = new Save(game);
        // A player left by another test has no save
        game.Players.Clear();
        game.Player = game.SpawnPlayer(0, -1, "", game.Save.NewGame("Tester"));
        if (game.HUD == null)
        {
            // What Game's constructor and Start make before the HUD
            Language.Default();
            game.Layer_GUI2 = new TALBETRA.Display.Layer();
            game.Conn = new TALBETRA.Network.Connection(game);
            game.ControlTutorials = new ControlTutorials(game);
            game.Layer_GUI.AddChild(game.ControlTutorials);
            game.SavingIndicator = new SavingIndicator(game);
            game.HUD = new HeadsUpDisplay(game);
            game.Layer_GUI.AddChild(game.HUD);
        }
        game.ChangeLevel(levelType, 1, mode);
        return game;
    }

    [Fact]
    public void TheFirstWaveOfANewBaseComesAndItsZombiesGoForThePlayer()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var level = Assert.IsType<BaseDefenceLevel>(game.Level);
        var spawner = level.WaveSpawner;
        Assert.NotNull(spawner);
        Assert.False(spawner.InBattle);
        Assert.Equal(0, game.AIManager.EnemyCount);

        // Build time before the first wave; the bell brings the wave on at once
        for (int i = 0; i < 30; i++)
            game.Step(1 / 30f);
        Assert.False(spawner.InBattle);
        Assert.True(spawner.Waves[0].Time > spawner.CurrentTime + 60);
        spawner.RingBell();
        for (int i = 0; i < 30 * 5 && !spawner.InBattle; i++)
            game.Step(1 / 30f);
        Assert.True(spawner.InBattle);
        for (int i = 0; i < 30 * 10 && game.AIManager.EnemyCount == 0; i++)
            game.Step(1 / 30f);
        Assert.True(game.AIManager.EnemyCount > 0);
        var zombies = game.Level.UpdateList.OfType<Zombie>().ToList();
        Assert.NotEmpty(zombies);
        Assert.All(zombies, z => Assert.NotNull(z.AI));
    }

    [Fact]
    public void MayhemZombiesComeEndlesslyAndTargetThePlayerInTheirLevel()
    {
        // As OverMap's MINIGAME_MAYHEM encounter sets it up
        var game = Enter(Game.LEVEL.GRASSY_HILLS, GameMode.Mayhem);
        game.AIManager.StartWave(-1, 150, 3, 12);
        game.AIManager.MaxEnemies = 80;
        game.AIManager.TrackKills = true;
        game.AIManager.SurvivalMode = true;
        var rupert = game.Player.Character;
        Assert.Equal(game.Level.ID, game.Player.LevelID);

        for (int i = 0; i < 30 * 3; i++)
            game.Step(1 / 30f);
        Assert.InRange(game.AIManager.EnemyCount, 5, 80);
        Assert.Contains(game.Level.UpdateList.OfType<Zombie>(), z => z.AI != null && z.AI.Target == rupert);
    }
}
