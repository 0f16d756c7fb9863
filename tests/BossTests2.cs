using SFML.System;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using Xunit;

// Issue 10's story bosses fought to their end: the Goliath and the graveyard's SkeletonBoss.
public class BossTests2
{
    // A dead boss shows its finish-him frame; the player who comes to it is taken into the
    // finishing move (hidden, without control) and let go when the move has played.
    [Theory]
    [InlineData(ObjectSpawnType.Character_Goliath, 6, 7, 0f)]
    [InlineData(ObjectSpawnType.Character_SkeletonBoss, 7, 8, -300f)]
    public void AFinishedOffBossTakesItsFinisherThroughTheFinishingMoveAndLetsHimGo(ObjectSpawnType type, int finishHim, int death, float finisherX)
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.AIManager?.StopAll();
        game.AIManager = new AIManager(game);
        game.Players.Clear();
        game.Player = new Player(null, new Save(game).NewGame("Rupert"));
        game.Players.Add(game.Player);
        game.SpawnPlayer(0, -1);
        var rupert = game.Player.Character;
        Audio.PlayMusic(Assets.Music_Boss);

        var boss = (Boss)game.AIManager.SpawnEnemy(type, new Vector2f(1500, 800), true);
        boss.Damage(boss.HealthMax, DamageType.BLUNT, rupert);
        Assert.True(boss.IsDead());
        Assert.Equal(finishHim, boss.Model.CurrentFrame);

        rupert.Position = boss.Position + new Vector2f(finisherX, 0);
        for (int i = 0; i < 10 && boss.Model.CurrentFrame != death; i++)
            game.Step(1 / 60f);
        Assert.Equal(death, boss.Model.CurrentFrame);
        Assert.False(rupert.Visible);
        Assert.False(rupert.CanControl);

        for (int i = 0; i < 600 && !rupert.Visible; i++)
            game.Step(1 / 60f);
        Assert.True(rupert.Visible);
        Assert.True(rupert.CanControl);
        Assert.True(rupert.CanTakeDamage);
    }
}
