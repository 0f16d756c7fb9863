/*
 * Drives the base defence and mayhem modes through a full Game, stepped at 30 steps a second. It
 * checks waves and their end, zombie targeting, the workbench's upgrade shop, build-mode placing
 * and removing with their prices, and how a base is saved and brought back. Enter is the shared
 * setup that every test calls first, so the AI manager, save, player and HUD are new each time.
 * Several tests change wave data or upgrade flags before the bell or the press, so they rely on
 * that data being read only when it is used.
 */
using System.Linq;
using System.Reflection;
using SFML.System;
using SFML.Window;
using TALBETRA;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Levels;
using TALBETRA.UI;
using Xunit;

public class BaseDefenceTests
{
    // A mode's level as the map enters it (OverMap.EnterEncounter's ChangeLevel), with a new
    // character and the HUD
    internal static Game Enter(Game.LEVEL levelType, GameMode mode)
    {
        // The game starts in Grassy Hills whatever levelType is; ChangeLevel at the end does the
        // real entry.
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.AIManager = new AIManager(game);
        // Both come before the player, since the player's save data is made by Save.NewGame.
        game.Save = new Save(game);
        // A player left by another test has no save
        game.Players.Clear();
        game.Player = game.SpawnPlayer(0, -1, "", game.Save.NewGame("Tester"));
        // A fresh HUD, as Game.Start makes it
        game.HUD?.Parent?.RemoveChild(game.HUD);
        game.HUD = new HeadsUpDisplay(game);
        game.Layer_GUI.AddChild(game.HUD);
        // ChangeLevel comes last, so the level is entered with the new player, save and HUD
        // already in place.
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
        // After one second of stepping, the first wave is still more than 60 seconds off, so only
        // the bell can bring it inside the waits below.
        Assert.True(spawner.Waves[0].Time > spawner.CurrentTime + 60);
        spawner.RingBell();
        // Each wait stops as soon as its condition holds and is capped (5 s, then 10 s), so a wave
        // that never comes fails the assert instead of hanging.
        for (int i = 0; i < 30 * 5 && !spawner.InBattle; i++)
            game.Step(1 / 30f);
        Assert.True(spawner.InBattle);
        for (int i = 0; i < 30 * 10 && game.AIManager.EnemyCount == 0; i++)
            game.Step(1 / 30f);
        Assert.True(game.AIManager.EnemyCount > 0);
        var zombies = game.Level.UpdateList.OfType<Zombie>().ToList();
        Assert.NotEmpty(zombies);
        // Every zombie present once enemies are counted must already have an AI.
        Assert.All(zombies, z => Assert.NotNull(z.AI));
    }

    [Fact]
    public void TheWorkbenchSellsAnUpgradeForItsPriceOnceItsRequirementIsOwned()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var workbench = Assert.IsType<Workbench>(((BaseDefenceLevel)game.Level).Grid[14][0]);
        // The workbench keeps its Interactable in a non-public BaseObject field, read by
        // reflection so it can be activated for the player's character, which opens the upgrade
        // menu.
        var use = (Interactable)typeof(BaseObject).GetField("Interactable", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(workbench);
        use.Activate(game.Player.Character);
        var menu = Assert.IsType<BuildUpgradeMenu>(game.BuildUpgradeMenu);
        // 1500 covers blocks and then cheap blocks (250 + 1000), leaving 250, but not auto repair
        // at 1500.
        game.Player.Money = 1500;
        var upgrades = game.Player.SaveData.BuildUpgrades;

        // Cheap blocks (1) need blocks (0) first; blocks cost 250, cheap blocks 1000, once each
        menu.OnFunction(1, -1, new object[] { 1 });
        Assert.Equal(1500, game.Player.Money);
        Assert.False(upgrades.bu02);
        menu.OnFunction(1, -1, new object[] { 0 });
        // Blocks bought twice are charged once: 1500 - 250 = 1250.
        menu.OnFunction(1, -1, new object[] { 0 });
        Assert.Equal(1250, game.Player.Money);
        Assert.True(upgrades.bu01);
        menu.OnFunction(1, -1, new object[] { 1 });
        // 1250 - 1000 = 250.
        Assert.Equal(250, game.Player.Money);
        Assert.True(upgrades.bu02);
        // Too little money for auto repair (1500)
        menu.OnFunction(1, -1, new object[] { 2 });
        Assert.False(upgrades.bu03);
        menu.Close();
    }

    // Points the build cursor at the middle of a cell, presses a control and lets its swing run
    static void PressAt(Game game, BuildMode build, int x, int y, Mouse.Button control)
    {
        var level = (BaseDefenceLevel)game.Level;
        // Adding 0.5 to x and taking 0.5 from y aims at the middle of cell (x, y) rather than a
        // corner, so the cursor cannot land in a neighbouring cell.
        var point = level.GridPosToPos(x + 0.5f, y - 0.5f) + game.Camera.Position;
        game.MousePos = new Vector2i((int)point.X, (int)point.Y);
        // One step lets the build cursor follow the new mouse position before the press is sent.
        game.Step(1 / 30f);
        build.Controls(control, false);
        // Ten more steps give the swing time to place or remove before the grid is checked.
        for (int i = 0; i < 10; i++)
            game.Step(1 / 30f);
    }

    [Fact]
    public void BuildModePutsTheBlockWhereThePointerIsAndSpendsItsPrice()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var level = (BaseDefenceLevel)game.Level;
        var rupert = (Rupert)game.Player.Character;
        // A keyboard player's (the build cursor follows the mouse)
        rupert.UseKeyboard = true;
        // Only blocks are unlocked, so the selected item is a block.
        game.Player.SaveData.BuildUpgrades.bu01 = true;
        // 8 materials buy one block at 5, leaving 3, which is too few for a second; once cheap
        // blocks make it 2, the retry leaves 1.
        game.Player.Materials = 8;
        rupert.SetBuildMode(true);
        var build = game.HUD.BuildMode[0];

        PressAt(game, build, 5, 3, Mouse.Button.Left);
        Assert.Equal(build.SelectedItem, level.Grid[5][3].SpawnType);
        Assert.Equal(3, game.Player.Materials);
        // Too few materials: nothing is put down
        PressAt(game, build, 7, 3, Mouse.Button.Left);
        Assert.Null(level.Grid[7][3]);
        // Cheap blocks: 2
        game.Player.SaveData.BuildUpgrades.bu02 = true;
        PressAt(game, build, 7, 3, Mouse.Button.Left);
        Assert.NotNull(level.Grid[7][3]);
        Assert.Equal(1, game.Player.Materials);
        rupert.SetBuildMode(false);
    }

    [Fact]
    public void BuildModeRemovesAPlacedBlockButNotTheWorkbench()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var level = (BaseDefenceLevel)game.Level;
        var rupert = (Rupert)game.Player.Character;
        rupert.UseKeyboard = true;
        game.Player.SaveData.BuildUpgrades.bu01 = true;
        // The block is put straight into the grid, not bought through build mode.
        level.PlaceObject(ObjectSpawnType.Base_Block1x1, new Vector2i(5, 3), 1, false, level.GridPosToPos(5, 3), 0);
        rupert.SetBuildMode(true);
        var build = game.HUD.BuildMode[0];

        PressAt(game, build, 5, 3, Mouse.Button.Right);
        Assert.Null(level.Grid[5][3]);
        // The workbench's cell is right-clicked the same way and must survive it.
        PressAt(game, build, 14, 0, Mouse.Button.Right);
        Assert.IsType<Workbench>(level.Grid[14][0]);
        rupert.SetBuildMode(false);
    }

    [Fact]
    public void ASecondWeaponRackCostsMoreThanTheFirst()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var level = (BaseDefenceLevel)game.Level;
        var rupert = (Rupert)game.Player.Character;
        rupert.UseKeyboard = true;
        // Survivor spots and racks, no blocks
        game.Player.SaveData.BuildUpgrades.bu16 = true;
        game.Player.SaveData.BuildUpgrades.bu05 = true;
        // 1300 materials: the first rack takes 500 (down to 800) and the second 750 (down to 50).
        game.Player.Materials = 1300;
        rupert.SetBuildMode(true);
        var build = game.HUD.BuildMode[0];
        // Back from the blocks, round past the locked items, is the rack
        build.Controls(Keyboard.Key.Comma, false);
        Assert.Equal(ObjectSpawnType.Base_WeaponRack, build.SelectedItem);

        PressAt(game, build, 5, 3, Mouse.Button.Left);
        Assert.Equal(800, game.Player.Materials);
        PressAt(game, build, 8, 3, Mouse.Button.Left);
        // A rack at (8, 3) shows the dearer second rack was bought, not refused.
        Assert.IsType<BaseWeaponRack>(level.Grid[8][3]);
        Assert.Equal(50, game.Player.Materials);
        rupert.SetBuildMode(false);
    }

    [Fact]
    public void ABaseLeftIsKeptInTheSaveAndComesBackAsItWas()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        // Set before leaving, as the block is then expected in Bases[0] once the church is
        // entered.
        game.Player.SaveData.Progress.ClearedInitBase = true;
        var level = (BaseDefenceLevel)game.Level;
        level.PlaceObject(ObjectSpawnType.Base_Block1x1, new Vector2i(5, 3), 1, false, level.GridPosToPos(5, 3), 0);

        game.ChangeLevel(Game.LEVEL.CHURCH);
        Assert.Contains(game.Player.SaveData.Bases[0].Objects, o => o.Type == ObjectSpawnType.Base_Block1x1 && o.X == 5 && o.Y == 3);
        // Coming back builds the base from the save, so the block returns and the workbench is
        // still in its cell.
        game.ChangeLevel(Game.LEVEL.BASE_DEFENCE_FOREST, 1, GameMode.BaseDefence);
        Assert.Equal(ObjectSpawnType.Base_Block1x1, ((BaseDefenceLevel)game.Level).Grid[5][3].SpawnType);
        Assert.IsType<Workbench>(((BaseDefenceLevel)game.Level).Grid[14][0]);
    }

    // Past wave 100 a wave's enemies at once grow with its own cap: a zombie wave (cap 15 to 35)
    // at wave 150 (multiplier 1.0625) lets at most 38 come at once
    [Fact]
    public void AnEndlessWaveKeepsItsOwnCapOfZombiesAtOnce()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        game.Player.SaveData.Progress.ClearedInitBase = true;
        game.ChangeLevel(Game.LEVEL.CHURCH);
        // Wave and WaveInfo are changed on the saved base while away, so re-entering builds the
        // first wave from them.
        game.Player.SaveData.Bases[0].Wave = 150;
        game.Player.SaveData.Bases[0].WaveInfo = new System.Collections.Generic.List<int> { 1, 60, 1 };
        game.ChangeLevel(Game.LEVEL.BASE_DEFENCE_FOREST, 1, GameMode.BaseDefence);

        var zombies = ((BaseDefenceLevel)game.Level).WaveSpawner.Waves[0].Encounter.SpawnInfo[0];
        // A range, since the cap falls between the wave's limits; the lower bound of 16 rules out
        // the unscaled low cap of 15.
        Assert.InRange(zombies.Max, 16, 38);
    }

    [Fact]
    public void AWaveEndsWhenItsZombiesAreDeadCountsAsClearedAndSavesTheBase()
    {
        TestGame.StartSteamStandIn();
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var level = (BaseDefenceLevel)game.Level;
        var spawner = level.WaveSpawner;
        // The character picked on the character screen, one wave short of BD_WAVES20
        game.Player.SaveID = 0;
        // Steamworks is switched on for this test only and off again in finally, so a failing
        // assert cannot leave it on for other tests.
        Game.SteamworksEnabled = true;
        // With 19 already counted, clearing this wave makes 20, which the achievement check below
        // expects.
        Steamworks.SteamUserStats.SetStat("waves_cleared", 19);
        try
        {
            level.PlaceObject(ObjectSpawnType.Base_Block1x1, new Vector2i(5, 3), 1, false, level.GridPosToPos(5, 3), 0);
            // A short first wave
            spawner.Waves[0].Encounter.SpawnInfo[0].Amount = 3;
            spawner.Waves[0].Encounter.MinEnemies = 3;
            spawner.RingBell();
            for (int i = 0; i < 30 * 5 && !spawner.InBattle; i++)
                game.Step(1 / 30f);
            Assert.True(spawner.InBattle);

            // Every living zombie is killed with its full health each step, so the wave ends soon
            // after its last zombie spawns; the loop is capped at 20 seconds.
            for (int i = 0; i < 30 * 20 && spawner.InBattle; i++)
            {
                foreach (var zombie in game.Level.UpdateList.OfType<Zombie>().Where(z => !z.IsDead()).ToList())
                    zombie.Damage(zombie.HealthMax, DamageType.BLUNT);
                game.Step(1 / 30f);
            }
            Assert.False(spawner.InBattle);
            // Both the spawner and the save's stats count exactly this one wave.
            Assert.Equal(1, spawner.LastWaveBeat);
            Assert.Equal(1, game.Player.SaveData.Stats.WavesCleared);
            // The next wave is still to come
            Assert.True(spawner.Waves[0].Time > spawner.CurrentTime);

            Assert.True(Steamworks.SteamUserStats.GetAchievement("BD_WAVES20", out bool achieved) && achieved);
            // As the next start reads the save
            string file = game.Player.SaveData.FileName;
            var saved = new Save(game).LoadGame(file, Steamworks.SteamRemoteStorage.GetFileSize(file), false);
            // The stored wave is unsigned, hence 1u.
            Assert.Equal(1u, saved.Bases[0].Wave);
            Assert.Contains(saved.Bases[0].Objects, o => o.Type == ObjectSpawnType.Base_Block1x1 && o.X == 5 && o.Y == 3);
        }
        finally
        {
            Game.SteamworksEnabled = false;
        }
    }

    [Fact]
    public void AWaveZombieThatWalksInWithNothingInSightComesForTheBase()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var spawner = ((BaseDefenceLevel)game.Level).WaveSpawner;
        // One zombie, walking in at an edge low down, where the base's walls hide the player
        spawner.Waves[0].Encounter.SpawnInfo[0].Amount = 1;
        spawner.Waves[0].Encounter.SpawnInfo[0].OverrideSpawnY = true;
        spawner.Waves[0].Encounter.SpawnInfo[0].SpawnAtY = 900;
        spawner.Waves[0].Encounter.MinEnemies = 1;
        spawner.RingBell();

        // All 20 seconds are stepped so the zombie has time to walk in and settle on a target.
        for (int i = 0; i < 30 * 20; i++)
            game.Step(1 / 30f);
        var zombie = game.Level.UpdateList.OfType<Zombie>().Single();
        // Damageable base objects are the walls; ending within 300 units of one means the zombie
        // made for the base instead of idling.
        var walls = game.Level.CollisionList.OfType<BaseObject>().Where(b => b.CanTakeDamage);
        Assert.True(walls.Min(w => Utils.Distance(w.Position, zombie.Position)) < 300);
    }

    [Fact]
    public void WaveZombiesAtTheBaseKickAWallDownAndLeaveItOnceBroken()
    {
        var game = Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var spawner = ((BaseDefenceLevel)game.Level).WaveSpawner;
        // Worn down: 20 of a zombie's kicks (1000 each) break a wall
        var walls = game.Level.CollisionList.OfType<BaseObject>().Where(b => b.CanTakeDamage).ToList();
        foreach (var wall in walls)
            wall.Health = 20000;
        spawner.RingBell();

        // The wave walks in and kicks the walls it runs into
        BaseObject broken = null;
        // Stops at the first wall found dead, with a 20 second cap.
        for (int i = 0; i < 30 * 20 && broken == null; i++)
        {
            game.Step(1 / 30f);
            broken = walls.FirstOrDefault(w => w.IsDead());
        }
        Assert.NotNull(broken);
        // Its kickers go for another
        for (int i = 0; i < 30; i++)
            game.Step(1 / 30f);
        // Zombies without an AI are passed over; after one more second, none with an AI may still
        // target the broken wall.
        Assert.DoesNotContain(game.Level.UpdateList.OfType<Zombie>(), z => z.AI != null && z.AI.Target == broken);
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
        // Checked first, since the zombies are expected to target only a player in their own
        // level.
        Assert.Equal(game.Level.ID, game.Player.LevelID);

        for (int i = 0; i < 30 * 3; i++)
            game.Step(1 / 30f);
        // After three seconds some zombies have spawned, but never more than MaxEnemies.
        Assert.InRange(game.AIManager.EnemyCount, 5, 80);
        Assert.Contains(game.Level.UpdateList.OfType<Zombie>(), z => z.AI != null && z.AI.Target == rupert);
    }
}
