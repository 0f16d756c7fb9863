using System.Linq;
using SFML.System;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Levels;
using Xunit;

// The story bosses fought to their end: the Goliath, the graveyard's SkeletonBoss, the
// Wizard's last round and the hospital's Surgeon.
public class BossTests2
{
    // A new player alone on the hills, with no enemies but those a test spawns
    static (Game, Character) AloneOnTheHills()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.AIManager?.StopAll();
        game.AIManager = new AIManager(game);
        game.Players.Clear();
        game.Player = new Player(null, new Save(game).NewGame("Rupert"));
        game.Players.Add(game.Player);
        game.SpawnPlayer(0, -1);
        return (game, game.Player.Character);
    }

    // A dead boss shows its finish-him frame; the player who comes to it is taken into the
    // finishing move (hidden, without control) and let go when the move has played.
    [Theory]
    [InlineData(ObjectSpawnType.Character_Goliath, 6, 7, 0f)]
    [InlineData(ObjectSpawnType.Character_SkeletonBoss, 7, 8, -300f)]
    public void AFinishedOffBossTakesItsFinisherThroughTheFinishingMoveAndLetsHimGo(ObjectSpawnType type, int finishHim, int death, float finisherX)
    {
        var (game, rupert) = AloneOnTheHills();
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

    // Goliath punches the player in front of him and walks on; hurt, he eats a zombie in front of
    // him, spits it out at the player and walks on again.
    [Fact]
    public void GoliathPunchesThePlayerInFrontOfHimAndSpitsAnEatenZombieAtHim()
    {
        var (game, rupert) = AloneOnTheHills();
        var goliath = (Goliath)game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Goliath, new Vector2f(1500, 800), true);

        game.WithHUD(() =>
        {
            rupert.Position = goliath.Position + new Vector2f(250, 0);
            uint health = rupert.Health;
            for (int i = 0; i < 300 && rupert.Health == health; i++)
                game.Step(1 / 60f);
            Assert.True(rupert.Health < health);
            rupert.Position = goliath.Position + new Vector2f(1200, 0);
            for (int i = 0; i < 120 && goliath.Attacking; i++)
                game.Step(1 / 60f);
            Assert.Equal(1, goliath.Model.CurrentFrame);

            goliath.Damage(30000, DamageType.BLUNT, rupert);
            var zombie = game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, goliath.Position + new Vector2f(150 * goliath.ScaleX, 0), true);
            for (int i = 0; i < 300 && goliath.Model.CurrentFrame != 8; i++)
                game.Step(1 / 60f);
            Assert.Equal(8, goliath.Model.CurrentFrame);
            Assert.True(zombie.IsDead());
            // (the spitter's fire gap is a timer on the clock, so the steps take their time)
            health = rupert.Health;
            for (int i = 0; i < 600 && goliath.Model.CurrentFrame != 1; i++, System.Threading.Thread.Sleep(5))
                game.Step(1 / 60f);
            Assert.True(rupert.Health < health);
            Assert.Equal(1, goliath.Model.CurrentFrame);
            Assert.True(goliath.CanMove);
        });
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

    // "And the one behind the hood is..." is answered at the unmask with the name of
    // the player behind it, whose head shows with the hood down.
    [Fact]
    public void TheUnmaskShowsTheNameAndTheHeadOfThePlayerBehindTheHood()
    {
        var (game, wizard, rupert) = Unmasked();
        var messages = Enumerable.Range(0, game.Layer_GUI.NumChildren).Select(i => game.Layer_GUI.GetChildAt(i))
            .OfType<TALBETRA.UI.MessageFade>().Select(m => m.Text.DisplayedString);
        Assert.Contains("Tester!?", messages);
        Assert.Equal(2, wizard.Model.Anim.GetNode("head").CurrentFrame);
        // His boss bar goes with him while there is a HUD (the next test's level has none)
        wizard.Parent.RemoveChild(wizard);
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
            // He walks out of a lit door (above its posts) onto the map as himself (his boss bar
            // goes with the level while there is a HUD; the next test's level has none)
            wizard.Position = new Vector2f(300, 700);
            wizard.MoveLeft = true;
            for (int i = 0; i < 600 && game.CurrentLevel != Game.LEVEL.OVERMAP; i++)
                game.Step(1 / 30f);
            Assert.Same(game.Player.OverMapCharacter, game.Player.Character);
        });
    }

    // The Wizard's green spell waits while the portal pulls the players in, and comes again after
    [Fact]
    public void TheWizardsGreenSpellWaitsOutThePortalsPullAndComesAgainAfter()
    {
        var game = BossTests1.OnTheMap();
        var wizard = (Wizard)BossTests1.EnterPort(game, OverMap.PORT_PARLIAMENT);
        game.Player.Character.CanTakeDamage = false;
        var portal = ((ParliamentBuilding)game.Level).Portal;
        for (int i = 0; i < 900 && !wizard.CanMove; i++)
            game.Step(1 / 30f);
        // His first spell is due in 4 seconds
        portal.State = Portal.STATE_PULLING_IN;
        for (int i = 0; i < 30 * 6; i++)
            game.Step(1 / 30f);
        Assert.False(wizard.ChargingSpellBlastGreen);
        portal.State = Portal.STATE_IDLE;
        for (int i = 0; i < 30 * 6 && !wizard.ChargingSpellBlastGreen; i++)
            game.Step(1 / 30f);
        Assert.True(wizard.ChargingSpellBlastGreen);
    }

    // Dying still hooded (as in Base Defence, with no unmask), the Wizard's death clip hides the
    // back hood, and from its frame 60 the front hood too
    [Fact]
    public void TheHoodedWizardsDeathClipHidesHisHoodLayers()
    {
        var game = BossTests1.OnTheMap();
        var wizard = (Wizard)BossTests1.EnterPort(game, OverMap.PORT_PARLIAMENT);
        wizard.Model.SetFrame(6);
        wizard.Model.Anim.GotoAndStop(60);
        typeof(Wizard).GetMethod("UpdateNodes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(wizard, null);
        Assert.False(wizard.Model.Anim.GetNode("hoodBack3").Visible);
        Assert.False(wizard.Model.Anim.GetNode("hoodFront").Visible);
        wizard.Parent.RemoveChild(wizard);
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

    // The graveyard's SkeletonBoss fights with his arms, which are in the level with him: they
    // swing at the player in their reach and a shot at one hits him. In his retreat he sinks and
    // hides, then comes back (and the spawning with him) to swing again; with his arms gone he
    // smashes his head down on the player.
    [Fact]
    public void TheSkeletonBossSwingsHidesInHisRetreatComesBackAndSmashesWithHisHead()
    {
        var game = BossTests1.OnTheMap();
        var boss = (SkeletonBoss)BossTests1.EnterPort(game, OverMap.PORT_SKELETONGIANT);
        var rupert = game.Player.Character;
        game.WithHUD(() =>
        {
            // The player stands in front of him, in reach of his arms
            var at = new Vector2f(-300, 0);
            bool Step(System.Func<bool> done, int steps = 300)
            {
                for (int i = 0; i < steps && !done(); i++)
                {
                    rupert.Position = boss.Position + at;
                    game.Step(1 / 30f);
                }
                return done();
            }
            // Woken, he swings his arms at the player and hits him
            uint health = rupert.Health;
            Assert.True(Step(() => rupert.Health < health && boss.ArmFront.CurrentFrame == 2));
            rupert.CanTakeDamage = false;
            Assert.Same(boss.Parent, boss.ArmBack.Parent);
            // A shot down onto his back arm (beside his body's box) hits him
            health = boss.Health;
            var arm = boss.GetBodyPart(4).FullTransform().TransformPoint(0, 0);
            new TALBETRA.Weapons.Sidearms.Pistol1(game, rupert).Fire(arm - new Vector2f(0, 200), 90, arm + new Vector2f(0, 200));
            Assert.True(Step(() => boss.Health < health, 10));

            // Down to three quarters he retreats: he sinks and hides with his arms
            boss.Damage(boss.Health - 600000, DamageType.BLUNT, rupert);
            Assert.True(Step(() => !boss.Visible));
            Assert.False(boss.ArmFront.Visible || boss.ArmBack.Visible);
            // After his rounds of bone spikes he rises again, the spawning goes on, and he swings
            Assert.True(Step(() => boss.Retrating == 0, 1500));
            Assert.True(boss.Visible && boss.ArmFront.Visible && boss.ArmBack.Visible);
            Assert.False((bool)typeof(AIManager).GetField("Paused", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game.AIManager));
            Assert.True(Step(() => boss.ArmFront.CurrentFrame == 2));

            // Below a quarter his arms fall off; back from his last retreat he smashes his head
            // (model frame 6) down on the player under it, away from the skeletons risen meanwhile
            boss.Damage(boss.Health - 150000, DamageType.BLUNT, rupert);
            Assert.True(Step(() => boss.Model.CurrentFrame == 6 && boss.Model.Anim.CurrentFrame < 20, 600));
            Assert.True(boss.ArmFront.Dead && boss.ArmBack.Dead);
            at = new Vector2f(0, 0);
            rupert.CanTakeDamage = true;
            health = rupert.Health;
            Assert.True(Step(() => boss.Model.Anim.CurrentFrame >= 20, 20));
            Assert.True(rupert.Health < health);
            // His boss bar goes with him while there is a HUD (the next test's level has none)
            boss.Parent.RemoveChild(boss);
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
