using System;
using System.Linq;
using TALBETRA;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using Xunit;

// Issue 10's story bosses fought to their end: killed, finished by the player who walks into
// them, the story progress kept and the level's exits lit.
public class BossTests1
{
    static void StepUntil(Game game, Func<bool> done, int maxSteps, float dt = 1 / 30f)
    {
        for (int i = 0; i < maxSteps && !done(); i++)
            game.Step(dt);
    }

    [Theory]
    [InlineData(OverMap.PORT_FARMHOUSE, nameof(Progress.KilledMacheteSlinger))]
    [InlineData(OverMap.PORT_SAWMILL, nameof(Progress.KilledFatBoss))]
    [InlineData(OverMap.PORT_FISHERMAN, nameof(Progress.KilledFisherman))]
    public void AStoryBossKilledAndFinishedIsKeptInTheStoryProgress(int port, string killedFlag)
    {
        // As the main menu: the shop lists the map's carriage draws on
        TALBETRA.UI.HubShop.SetupHatNames();
        var game = BaseDefenceTests.Enter(Game.LEVEL.OVERMAP, GameMode.None);
        game.Config.SingleThreadLoading = true;
        StepUntil(game, () => game.CurrentLevel == Game.LEVEL.OVERMAP && game.Level is OverMap, 900);
        game.SpawnPlayer(0, -1);
        var progress = typeof(Progress).GetField(killedFlag);
        Assert.False((bool)progress.GetValue(game.Player.Progress));

        ((OverMap)game.Level).Encounter(port);
        StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
        StepUntil(game, () => game.CurrentLevel != Game.LEVEL.OVERMAP, 300, 1 / 12f);
        Boss boss = null;
        StepUntil(game, () => (boss = Enumerable.Range(0, game.Layer_Objects.NumChildren).Select(i => game.Layer_Objects.GetChildAt(i)).OfType<Boss>().FirstOrDefault(b => b.MainBoss)) != null, 1200);
        Assert.NotNull(boss);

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
}
