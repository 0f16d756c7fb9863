using System.Linq;
using SFML.System;
using TALBETRA.Effects.Particles;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Levels;
using TALBETRA.UI;
using Xunit;

// The mini-games, each entered as the map's mini-game icon enters it, played to its round
// results.
public class MiniGameTests
{
    // The overworld map, its player on foot there, with a mini-game icon just ahead of them (as
    // one appears on the way); single-thread loading so the way in completes within the steps
    static Game WalkOntoMiniGame(int icon)
    {
        HubShop.SetupHatNames();
        var game = BaseDefenceTests.Enter(Game.LEVEL.OVERMAP, GameMode.None);
        game.Config.SingleThreadLoading = true;
        game.Player.ControlType = ControlType.Keyboard;
        var map = Assert.IsType<OverMap>(game.Level);
        map.AddMiniGameIcon(game.Player.Character.Position + new Vector2f(10, 0), icon);
        for (int i = 0; i < 600 && game.LoadingScreen == null; i++)
            game.Step(1 / 60f);
        for (int i = 0; i < 300 && game.CurrentLevel == Game.LEVEL.OVERMAP; i++)
            game.Step(1 / 12f);
        Assert.NotEqual(Game.LEVEL.OVERMAP, game.CurrentLevel);
        return game;
    }

    [Fact]
    public void TheGatlingGunMountedAndCrankedKillsAndTheDefenceIsClearedWhenItsZombiesAreDead()
    {
        var game = WalkOntoMiniGame(2);
        Assert.Equal(GameMode.GatlingDefence, game.Level.Mode);
        var rupert = Assert.IsType<Rupert>(game.Player.Character);
        var gun = Enumerable.Range(0, game.Layer_Objects.NumChildren).Select(i => (object)game.Layer_Objects.GetChildAt(i)).OfType<GatlingGun>().Single();

        // The use key at the gun's handle mounts it
        rupert.UseControlDown = true;
        game.Step(1 / 60f);
        rupert.UseControlDown = false;
        Assert.True(rupert.UsingMountedGun);
        Assert.Same(rupert, gun.MountedBy);

        // Cranking (the mouse swung back and forth) fires along the barrel at what comes
        var zombie = (Zombie)game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, rupert.Position + new Vector2f(gun.FacingLeft ? -700 : 700, 0), true);
        for (int i = 0; i < 120 && zombie.Health == zombie.HealthMax; i++)
        {
            game.MousePos = new Vector2i(i % 2 == 0 ? 400 : 1200, 400);
            game.Step(1 / 60f);
        }
        Assert.True(zombie.Health < zombie.HealthMax);

        // The round ends when the last of its horde is dead: cleared, free to leave
        var horde = game.AIManager.CurrentEncounter.SpawnInfo[0];
        horde.Amount = horde.Spawned + 3;
        for (int i = 0; i < 600 && !game.Level.FreeToLeaveLevel(); i++)
        {
            foreach (var z in game.Level.UpdateList.OfType<Zombie>().ToList())
                z.Damage(z.HealthMax, 0, rupert);
            game.Step(1 / 12f);
        }
        Assert.Equal(horde.Amount, horde.Spawned);
        Assert.True(game.Level.FreeToLeaveLevel());
    }

    [Fact]
    public void AfterAMayhemRoundADeathInAnEncounterShowsTheDeathScreen()
    {
        TestGame.StartSteamStandIn();
        var game = WalkOntoMiniGame(4);
        Assert.Equal(GameMode.Mayhem, game.Level.Mode);
        // A death ends the round: its results, then back to the map
        game.Player.Character.Damage(game.Player.Character.HealthMax, DamageType.BLUNT);
        for (int i = 0; i < 300 && (game.CurrentLevel != Game.LEVEL.OVERMAP || game.LoadingScreen != null); i++)
            game.Step(1 / 12f);
        var map = Assert.IsType<OverMap>(game.Level);

        // The next fight on the map: a death there is the death screen's
        map.Encounter();
        for (int i = 0; i < 600 && game.LoadingScreen == null; i++)
            game.Step(1 / 60f);
        for (int i = 0; i < 300 && game.AIManager.CurrentEncounter == null; i++)
            game.Step(1 / 12f);
        Assert.NotEqual(Game.LEVEL.OVERMAP, game.CurrentLevel);
        Assert.Equal(GameMode.None, game.Level.Mode);
        game.Player.Character.Damage(game.Player.Character.HealthMax, DamageType.BLUNT);
        Assert.NotNull(game.DeathScreen);
    }

    [Fact]
    public void TheTreasureHuntsShovelDigsHolesForCoinsAndTheHuntEndsWithItsTime()
    {
        var game = WalkOntoMiniGame(3);
        Assert.Equal(GameMode.Treasure, game.Level.Mode);
        var rupert = Assert.IsType<Rupert>(game.Player.Character);
        Assert.False(game.Level.FreeToLeaveLevel());

        // The shovel lies by the player's spawn
        var shovel = Enumerable.Range(0, game.Layer_Objects.NumChildren).Select(i => (object)game.Layer_Objects.GetChildAt(i)).OfType<MeleeWeaponPickup>().Single();
        Assert.InRange(Utils.Distance(shovel.Position, rupert.Position), 0, 150);
        shovel.Activate(rupert);
        Assert.True(rupert.UsingShovel);

        // Each shot digs the hole in front one step deeper; the third pays out, and a crate
        // hole's third throws its crate
        var hole = game.Level.Holes.Where(h => h.Money > 0 && !h.Crate && !h.TreasureChest).OrderBy(h => Utils.Distance(h.Position, rupert.Position)).First();
        var crateHole = game.Level.Holes.Where(h => h.Crate).OrderBy(h => Utils.Distance(h.Position, hole.Position)).First();
        int money = game.Player.Money;
        game.Step(1 / 60f);
        foreach (var dug in new[] { hole, crateHole })
        {
            rupert.Position = dug.Position - new Vector2f(42 * rupert.ScaleX, 0);
            for (int dig = 1; dig <= 3; dig++)
            {
                rupert.Shoot = true;
                for (int i = 0; i < 120 && dug.Step < dig; i++)
                    game.Step(1 / 60f);
                Assert.Equal(dig, dug.Step);
                for (int i = 0; i < 120 && !rupert.CanMove; i++)
                    game.Step(1 / 60f);
            }
        }
        // Coins flying, landed or already picked up
        Assert.True(game.Player.Money > money || Enumerable.Range(0, game.Layer_Objects.NumChildren).Select(i => (object)game.Layer_Objects.GetChildAt(i)).Any(o => o is Coin || o is Particle p && p.Model is Coin));
        // The crate lands in the level
        System.Func<bool> landed = () => Enumerable.Range(0, game.Layer_Objects.NumChildren).Any(i => game.Layer_Objects.GetChildAt(i) is ThrowableCrate);
        Assert.False(landed());
        for (int i = 0; i < 300 && !landed(); i++)
            game.Step(1 / 60f);
        Assert.True(landed());

        // The hunt ends with its time
        game.Level.MiniGameTreasureTime = 0.5f;
        for (int i = 0; i < 10 && game.Level.MiniGameTreasureTime > 0; i++)
            game.Step(1 / 12f);
        Assert.True(game.Level.FreeToLeaveLevel());
    }
    [Fact]
    public void TheSurferRidesTheCourseJumpsAndHitsZombiesAndItsEndShowsTheResultsAndPays()
    {
        var game = BaseDefenceTests.Enter(Game.LEVEL.BEACH_SURF, GameMode.Surfing);
        var level = Assert.IsType<BeachSurf>(game.Level);
        var rupert = Assert.IsType<Rupert>(game.Player.Character);
        Assert.True(rupert.Surfing);
        try
        {
            // Up on the board, then carried on with the course
            for (int i = 0; i < 120 && !rupert.CanMove; i++)
                game.Step(1 / 60f);
            Assert.True(rupert.CanMove);
            float x = rupert.X;
            for (int i = 0; i < 30; i++)
                game.Step(1 / 60f);
            Assert.InRange(rupert.X - x, 300, 500);

            // A jump lifts the surfer off the board's shadow and gravity brings it down
            rupert.SurfJump();
            game.Step(1 / 60f);
            Assert.True(rupert.Model.Y < 0);
            for (int i = 0; i < 120 && rupert.Jumping; i++)
                game.Step(1 / 60f);
            Assert.False(rupert.Jumping);
            Assert.Equal(0f, (float)rupert.Model.Y);
            Assert.InRange(level.TotalAirTime, 0.3f, 1f);

            // A zombie in the way is knocked down and counted
            var zombie = (Zombie)game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, rupert.Position + new Vector2f(30, 0), true);
            game.Step(1 / 60f);
            Assert.True(zombie.IsDead());
            Assert.Equal(1, level.TotalZombieHits);

            // The course's end: the results, and the air time and zombies paid
            int money = game.Player.Money;
                game.Camera.MoveX(level.CourseLength - 1200 + game.Camera.X);
            rupert.X = level.CourseLength - 200;
            for (int i = 0; i < 60 && !level.Ended; i++)
                game.Step(1 / 60f);
            Assert.True(level.Ended);
            Assert.Single(Enumerable.Range(0, game.Layer_GUI.NumChildren).Select(i => (object)game.Layer_GUI.GetChildAt(i)).OfType<RoundResultsSurfing>());
            Assert.Equal(money + 1 + (int)System.Math.Ceiling(level.TotalAirTime * SurfLevel.AirTimeMulti), game.Player.Money);
            // Its figures count up from nothing to their values
            System.Func<object, System.Collections.Generic.IEnumerable<NumberCountUp>> figures = null;
            figures = o => o is NumberCountUp n ? new[] { n } : o is TALBETRA.Display.DisplayObject d ? Enumerable.Range(0, d.NumChildren).SelectMany(i => figures((object)d.GetChildAt(i))) : Enumerable.Empty<NumberCountUp>();
            game.Step(1 / 60f);
            var counts = figures(game.Layer_GUI).ToList();
            Assert.Equal(4, counts.Count);
            Assert.All(counts, n => Assert.InRange(int.Parse(n.DisplayedString), 0, n.Number));
        }
        finally
        {
            // Stops the results' timer before it takes the shared game to the map
            game.SetLevel(Game.LEVEL.GRASSY_HILLS);
        }
    }
}
