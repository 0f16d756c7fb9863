using System.Linq;
using SFML.System;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Levels;
using Xunit;

// Issue 10's story bosses fought to their end: the Goliath, the graveyard's SkeletonBoss, the
// Wizard's last round and the hospital's Surgeon.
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

    // The Wizard killed and finished by the player alone, who is the Wizard after the unmask:
    // his Rupert is hidden and two AI survivors fight him
    static (Game, Wizard, Rupert) Unmasked()
    {
        var game = BossTests1.OnTheMap();
        var wizard = (Wizard)BossTests1.EnterPort(game, OverMap.PORT_PARLIAMENT);
        var rupert = (Rupert)game.Player.Character;
        rupert.CanTakeDamage = false;
        // Killed once he has risen from his intro (on the floor he would not land)
        for (int i = 0; i < 900 && !wizard.CanMove; i++)
            game.Step(1 / 30f);
        wizard.Phase = 2;
        for (int i = 0; i < 900 && !wizard.IsDead(); i++)
        {
            wizard.Damage(wizard.HealthMax, DamageType.PISTOL, rupert);
            game.Step(1 / 30f);
        }
        for (int i = 0; i < 1800 && !wizard.PlayerControlling; i++)
        {
            rupert.Position = wizard.Position;
            game.Step(1 / 30f);
        }
        // The round's end is the player's (the save goes through the Steam stand-in)
        if (!Steamworks.SteamAPI.IsSteamRunning())
        {
            System.Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", System.IO.Path.Combine(System.IO.Path.GetTempPath(), "steam-tests-" + System.Guid.NewGuid()));
            Assert.True(Steamworks.SteamAPI.Init());
        }
        return (game, wizard, rupert);
    }

    // The unmasked Wizard is the player: alone, he plays him against two AI survivors, and
    // when the Wizard falls and is finished the exits open and his Rupert is back.
    [Fact]
    public void AfterTheUnmaskThePlayerIsTheWizardUntilTheSurvivorsFinishHim()
    {
        var (game, wizard, rupert) = Unmasked();
        Assert.True(wizard.PlayerControlling && wizard.IsPlayer() && !wizard.IsDead());
        Assert.True(rupert.ControllingSomething && !rupert.Visible);
        Assert.True(wizard.SpawnedAIPlayers);
        Assert.Equal(3, game.Players.Count);
        Assert.IsType<SurvivorAI>(game.Players[2].Character.AI);
        // His fire is the player's: holding it charges the Wizard's hand blast
        typeof(Wizard).GetMethod("Controls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(wizard, new object[] { SFML.Window.Mouse.Button.Left, true });
        game.Step(1 / 30f);
        Assert.True(wizard.HandBlast.Charging);

        // His death is the player's
        var level = (ParliamentBuilding)game.Level;
        var survivor = game.Players[1].Character;
        survivor.CanTakeDamage = false;
        wizard.Damage(wizard.HealthMax, DamageType.PISTOL, survivor);
        for (int i = 0; i < 1800 && !level.CanLeave; i++)
        {
            survivor.Position = wizard.Position;
            game.Step(1 / 30f);
        }
        Assert.True(level.CanLeave);
        // and his player walks out as himself again
        Assert.True(rupert.Visible && rupert.CanControl && !rupert.ControllingSomething);
    }

    // The survivors walk in and shoot the player's Wizard: their shots go up to his hovering
    // body and his health drops.
    [Fact]
    public void AfterTheUnmaskTheSurvivorsShootThePlayersWizard()
    {
        var (game, wizard, _) = Unmasked();
        for (int i = 0; i < 1800 && wizard.Health == wizard.HealthMax; i++)
            game.Step(1 / 30f);
        Assert.True(wizard.Health < wizard.HealthMax);
    }

    // A survivor falls to a killing hit (an AI player, he has no number of his own on the HUD),
    // and when both have fallen the Wizard has won and the exits open.
    [Fact]
    public void AfterTheUnmaskTheWizardWinsWhenBothSurvivorsFall()
    {
        var (game, wizard, rupert) = Unmasked();
        var level = (ParliamentBuilding)game.Level;
        game.WithHUD(() =>
        {
            foreach (var survivor in new[] { game.Players[1].Character, game.Players[2].Character })
            {
                survivor.Damage(survivor.HealthMax, DamageType.PISTOL, wizard);
                Assert.True(survivor.IsDead());
            }
            Assert.True(game.Player.Progress.WonFinalBattleAsBoss);
            Assert.Same(game.Player, Assert.Single(game.Players));
            for (int i = 0; i < 300 && !level.CanLeave; i++)
                game.Step(1 / 30f);
            Assert.True(level.CanLeave);
            // His boss bar goes with him while there is a HUD (the next test's level has none)
            wizard.Parent.RemoveChild(wizard);
        });
    }

    // Below two fifths of his health the Wizard shields himself and raises his pedestal; risen,
    // the pedestal falls to the players' blows and takes his shield with it.
    [Fact]
    public void TheWizardsRisenPedestalFallsToThePlayersAndTakesHisShieldDown()
    {
        var game = BossTests1.OnTheMap();
        var wizard = (Wizard)BossTests1.EnterPort(game, OverMap.PORT_PARLIAMENT);
        var rupert = game.Player.Character;
        rupert.CanTakeDamage = false;
        for (int i = 0; i < 900 && wizard.Phase < 2; i++)
        {
            wizard.Damage(200000, DamageType.PISTOL, rupert);
            game.Step(1 / 30f);
        }
        var pedestal = game.Level.UpdateList.OfType<Pedestal>().Single();
        for (int i = 0; i < 900 && !pedestal.Model.Visible; i++)
            game.Step(1 / 30f);
        uint health = wizard.Health;
        wizard.Damage(1000, DamageType.PISTOL, rupert);
        Assert.Equal(health, wizard.Health);

        pedestal.Damage(pedestal.HealthMax, DamageType.PISTOL, rupert);
        Assert.True(pedestal.IsDead());
        wizard.Damage(1000, DamageType.PISTOL, rupert);
        Assert.True(wizard.Health < health);
    }

    // The graveyard entered from the map: the skeletons risen in the SkeletonBoss's fight fall
    // with him, and once he is finished the player walks out onto the map with his kill kept.
    [Fact]
    public void TheGraveyardIsLeftOntoTheMapOnceTheSkeletonBossIsFinished()
    {
        var game = BossTests1.OnTheMap();
        var boss = (SkeletonBoss)BossTests1.EnterPort(game, OverMap.PORT_SKELETONGIANT);
        var rupert = game.Player.Character;
        rupert.CanTakeDamage = false;
        game.WithHUD(() =>
        {
            // Woken by the player near him, he raises skeletons
            for (int i = 0; i < 1800 && game.AIManager.EnemyCount < 3; i++)
            {
                rupert.Position = new Vector2f(2000, 800);
                game.Step(1 / 30f);
            }
            for (int i = 0; i < 900 && !boss.IsDead(); i++)
            {
                boss.Damage(boss.HealthMax / 2, DamageType.BLUNT, rupert);
                game.Step(1 / 30f);
            }
            Assert.Equal(0, game.AIManager.EnemyCount);

            for (int i = 0; i < 1800 && !game.Player.Progress.KilledSkeleton; i++)
            {
                rupert.Position = boss.Position + new Vector2f(-300, 0);
                game.Step(1 / 30f);
            }
            Assert.True(game.Player.SaveData.Progress.KilledSkeleton);
            for (int i = 0; i < 600 && game.CurrentLevel != Game.LEVEL.OVERMAP; i++)
            {
                if (rupert.CanMove)
                    rupert.Position = new Vector2f(12, 750);
                game.Step(1 / 30f);
            }
            Assert.Equal(Game.LEVEL.OVERMAP, game.CurrentLevel);
            // His retreats paused the spawning; the map's fights have theirs again
            Assert.False((bool)typeof(AIManager).GetField("Paused", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game.AIManager));
        });
    }

    // The Surgeon waits at his table (no leap at the player who came in) until the player walks
    // up to him; he flees from there, and killed and finished he is kept in the story progress.
    [Fact]
    public void TheSurgeonWaitsAtHisTableThenIsKilledFinishedAndKept()
    {
        var game = BossTests1.OnTheMap();
        var surgeon = (Surgeon)BossTests1.EnterPort(game, OverMap.PORT_HOSPITAL);
        var rupert = game.Player.Character;
        // The waves' zombies come for him while he waits on the Surgeon: dead, he could not finish him
        rupert.CanTakeDamage = false;
        for (int i = 0; i < 240; i++)
            game.Step(1 / 30f);
        Assert.Equal(new Vector2f(3000, 692), surgeon.Position);
        Assert.Equal(7, surgeon.Model.CurrentFrame);

        rupert.Position = new Vector2f(2200, 750);
        for (int i = 0; i < 60 && surgeon.Model.CurrentFrame == 7; i++)
            game.Step(1 / 30f);
        Assert.Equal(8, surgeon.Model.CurrentFrame);

        // Back at his table for phase 3 he leaps at the player; below a third of his health he
        // turns angry (no leap at the player keeping his distance cuts the turn short) and takes
        // up the chainsaw (the angry frames)
        for (int i = 0; i < 900 && surgeon.Visible; i++)
            game.Step(1 / 30f);
        ((SurgeonAI)surgeon.AI).SetPhase(3);
        for (int i = 0; i < 90; i++)
            game.Step(1 / 30f);
        surgeon.Damage(surgeon.Health - surgeon.HealthMax / 4, DamageType.BLUNT, rupert);
        for (int i = 0; i < 900 && surgeon.Model.CurrentFrame < 10; i++)
        {
            rupert.Position = new Vector2f(surgeon.X + (surgeon.X > 2600 ? -600 : 600), 750);
            game.Step(1 / 30f);
        }
        Assert.InRange(surgeon.Model.CurrentFrame, 10, 15);

        for (int i = 0; i < 900 && !surgeon.IsDead(); i++)
        {
            surgeon.Damage(surgeon.HealthMax / 2, DamageType.BLUNT, rupert);
            game.Step(1 / 30f);
        }
        for (int i = 0; i < 1800 && !game.Player.Progress.KilledSurgeon; i++)
        {
            rupert.Position = surgeon.Position;
            game.Step(1 / 30f);
        }
        Assert.True(game.Player.Progress.KilledSurgeon);
        Assert.True(rupert.Visible && rupert.CanMove);
        game.Players.Clear();
        game.Player = null;
    }
}
