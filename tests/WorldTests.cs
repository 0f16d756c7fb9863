using System.Collections.Generic;
using System.Linq;
using SFML.System;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI;
using Xunit;

// The world jobs: out of the hub onto the overworld map, and a random encounter there.
public class WorldTests
{
    // The shared test game as Game.Start leaves it for a saved character: the AI manager, the
    // loading screen's layer, player 0 with a new save, and single-thread loading so a level
    // change completes within the steps.
    static Game InLevel(Game.LEVEL level)
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.Config.SingleThreadLoading = true;
        // A fresh AI manager, as each Game.Start makes: enemies of earlier tests count no more
        game.AIManager?.StopAll();
        game.AIManager = new AIManager(game);
        // As the main menu: the shop lists (a zombie's hat dropped shows its buff), and a new
        // character's save
        HubShop.SetupHatNames();
        HatBuffMenu.SetupHatBuffDescriptions();
        if (game.Player == null || game.Player.SaveData == null)
        {
            game.Players.Clear();
            game.Player = new Player(null, new Save(game).NewGame("Rupert"));
            game.Players.Add(game.Player);
        }
        if (level != Game.LEVEL.GRASSY_HILLS)
            game.SetLevel(level);
        game.SpawnPlayer(0, -1);
        return game;
    }

    static void StepUntil(Game game, System.Func<bool> done, int maxSteps = 300, float dt = 1 / 12f)
    {
        for (int i = 0; i < maxSteps && !done(); i++)
            game.Step(dt);
    }

    // What the player takes in a level (a rack's weapon, a halo) is his in the next, before any
    // save, and the dynamite he has goes with him through the map, whose character keeps its facing
    [Fact]
    public void AWeaponAndAHatTakenInOneLevelAreHeldAndWornInTheNext()
    {
        var game = InLevel(Game.LEVEL.CHURCH);
        var rupert = (Rupert)game.Player.Character;
        game.WithHUD(() =>
        {
            rupert.ChangeSpecialWeapon(9, true, true);
            rupert.ChangeHat(35);
            game.ChangeLevel(Game.LEVEL.CHURCH_YARD);
            var next = (Rupert)game.Player.Character;
            Assert.NotSame(rupert, next);
            Assert.Equal((9, 35), (next.Weapon_SpecialID, next.CurrentHat));

            int dynamite = next.Weapon_Dynamite.Ammo = 2;
            game.ChangeLevel(Game.LEVEL.OVERMAP);
            var map = (MapRupert)game.Player.OverMapCharacter;
            map.SetOrientation(3);
            game.ChangeLevel(Game.LEVEL.CHURCH_YARD);
            Assert.Equal((dynamite, 3), (((Rupert)game.Player.Character).Weapon_Dynamite.Ammo, map.Orientation));
        });
    }

    [Fact]
    public void WalkingThroughTheChurchYardsGateLeadsOntoTheOverworldMap()
    {
        var game = InLevel(Game.LEVEL.CHURCH_YARD);
        var rupert = game.Player.Character;
        Assert.Equal(Game.LEVEL.CHURCH_YARD, game.CurrentLevel);

        // The yard's right-hand exit (trigger 2) leads to the map
        rupert.Position = new Vector2f(2870, 780);
        StepUntil(game, () => game.CurrentLevel == Game.LEVEL.OVERMAP);

        Assert.Equal(Game.LEVEL.OVERMAP, game.CurrentLevel);
        Assert.IsType<OverMap>(game.Level);
        Assert.Same(game.Level, game.OverworldLevel);
    }

    [Fact]
    public void AnEncounterOnTheMapTakesThePartyToItsZonesLevelAndItsZombiesCome()
    {
        var game = InLevel(Game.LEVEL.OVERMAP);
        var map = Assert.IsType<OverMap>(game.Level);
        int zoneID = map.GetZoneID(game.Player.Character.Position);

        map.Encounter();
        // The party's jump on the map, in frames, then the fade
        StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
        StepUntil(game, () => game.CurrentLevel != Game.LEVEL.OVERMAP && game.AIManager.CurrentEncounter != null);

        Assert.NotEqual(Game.LEVEL.OVERMAP, game.CurrentLevel);
        Assert.Equal(zoneID, game.CurrentZoneID);
        var encounter = game.AIManager.CurrentEncounter;
        Assert.NotNull(encounter);
        Assert.Equal(zoneID, encounter.ZoneID);
        Assert.True(encounter.Running);
        StepUntil(game, () => game.AIManager.EnemyCount > 0, 120);
        Assert.InRange(game.AIManager.EnemyCount, 1, (int)encounter.MaxEnemies);
        // and come for the party: each has its AI
        Assert.All(game.Level.UpdateList.OfType<Character>().Where(c => c.Team != game.Player.Character.Team), c => Assert.NotNull(c.AI));
    }

    [Fact]
    public void AClearedEncountersExitLeadsBackOntoTheMapWithThePlayersHealth()
    {
        var game = InLevel(Game.LEVEL.OVERMAP);
        var map = Assert.IsType<OverMap>(game.Level);
        // A zone of fields and woods (the map counts the way walked from LastPlayerPos)
        game.Player.Character.Position = map.LastPlayerPos = new Vector2f(1618, 934);
        map.Encounter();
        StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
        StepUntil(game, () => game.CurrentLevel != Game.LEVEL.OVERMAP && game.AIManager.CurrentEncounter != null);
        game.WithHUD(() =>
        {
            var rupert = game.Player.Character;
            rupert.Health -= 25000;

            // Every enemy down, the fight is won and the exits lead out
            for (int i = 0; i < 20 && game.AIManager.CurrentEncounter != null; i++)
            {
                foreach (var enemy in game.Level.UpdateList.OfType<Character>().Where(c => c.Team != rupert.Team).ToList())
                    enemy.Damage(enemy.HealthMax * 10, DamageType.BLUNT);
                StepUntil(game, () => false, 12);
            }
            Assert.Null(game.AIManager.CurrentEncounter);
            Assert.True(game.Level.FreeToLeaveLevel());
            var exit = game.Level.Triggers.First(t => t.Action == 1).Shape.GetGlobalBounds();
            rupert.Position = new Vector2f(exit.Left + exit.Width / 2, exit.Top + exit.Height / 2);
            StepUntil(game, () => game.CurrentLevel == Game.LEVEL.OVERMAP);

            Assert.Equal(Game.LEVEL.OVERMAP, game.CurrentLevel);
            var walker = game.Player.Character;
            Assert.Same(game.Player.OverMapCharacter, walker);
            Assert.Equal(rupert.Health, walker.Health);
            Assert.True(walker.CanMove);
        });
    }

    [Fact]
    public void AMoveKeyHeldAsAnEncounterStopsTheMapCharacterAndLetGoInItsLevelLeavesItStandingAfter()
    {
        var game = InLevel(Game.LEVEL.OVERMAP);
        var map = Assert.IsType<OverMap>(game.Level);
        var walker = game.Player.Character;
        var controls = typeof(MapRupert).GetMethod("Controls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        map.Encounter();
        // The key's repeats while the map holds the party; its release goes to the level's character
        controls.Invoke(walker, new object[] { SFML.Window.Keyboard.Key.D, true });
        StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
        StepUntil(game, () => game.CurrentLevel != Game.LEVEL.OVERMAP && game.AIManager.CurrentEncounter != null);
        typeof(Rupert).GetMethod("Controls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .Invoke(game.Player.Character, new object[] { SFML.Window.Keyboard.Key.D, false });
        game.AIManager.StopAll();
        StepUntil(game, () => game.LoadingScreen == null);
        game.Level.TransitionToLevel(Game.LEVEL.OVERMAP);
        StepUntil(game, () => game.CurrentLevel == Game.LEVEL.OVERMAP);

        Assert.Same(walker, game.Player.Character);
        Assert.True(walker.CanMove);
        Assert.False(walker.IsTryingToMove());
    }

    [Fact]
    public void AMoveKeyLetGoInThePauseMenuLeavesThePlayerStandingAfter()
    {
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = game.Player.Character;
        var controls = typeof(Character).GetMethod("Controls", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        controls.Invoke(rupert, new object[] { SFML.Window.Keyboard.Key.D, true });
        // The menu key (released) pauses; the move key is let go in the menu, then Resume
        controls.Invoke(rupert, new object[] { SFML.Window.Keyboard.Key.Escape, false });
        controls.Invoke(rupert, new object[] { SFML.Window.Keyboard.Key.D, false });
        game.PauseMenu.OnFunction(0);

        Assert.True(game.Running);
        Assert.False(rupert.IsTryingToMove());
    }

    // A body already part-way into a level's wall (pushed there) is put out along the axis it was
    // least deep in before its step, though the step took it deeper along that axis; one that only
    // touches a face goes on along it
    [Fact]
    public void ABodyInAWallIsPutOutAlongTheAxisItWasLeastDeepInBeforeItsStep()
    {
        var wall = new CollisionShapeInfo(new SFML.Graphics.RectangleShape(new Vector2f(100, 100)));
        // 5 deep across and 6 down before; 10 and 4 after the step
        var body = new SFML.Graphics.RectangleShape(new Vector2f(10, 10));
        var result = Collision.SATShapeCollision(body, wall, new Vector2f(95, 94), new Vector2f(-5, 2));
        Assert.Equal(10, result.MTV.X, 3);
        Assert.Equal(0, result.MTV.Y, 3);
        // One walking along the top face that it touches goes on over it
        Assert.Equal(new Vector2f(), Collision.SATShapeCollision(body, wall, new Vector2f(-12, -10), new Vector2f(5, 0)).MTV);
    }

    [Fact]
    public void NoEncounterStartsOnTheMapWhileTheZombieRepellentIsInUse()
    {
        var game = InLevel(Game.LEVEL.OVERMAP);
        var map = Assert.IsType<OverMap>(game.Level);
        game.WithHUD(() =>
        {
            game.Player.Inventory.Zombie_Repellent = 1000;
            game.HUD.UpdateInventory();
            game.HUD.Items[0].Toggle();
            // Put on with a few pixels left to the next encounter
            game.Player.DistanceTillNextEncounter = 3;
            map.LastPlayerPos = game.Player.Character.Position;
            game.Player.Character.MoveRight = true;
            StepUntil(game, () => map.EnteringEncounter, 120, 1 / 60f);
            Assert.False(map.EnteringEncounter);
        });
    }

    [Fact]
    public void TheRepellentSpentToEnterTheChurchStaysSpentOnTheMapAfter()
    {
        // A new character (one an earlier test played on may be in a fight's state)
        TestGame.InLevel(Game.LEVEL.GRASSY_HILLS).Player = null;
        var game = InLevel(Game.LEVEL.OVERMAP);
        var map = Assert.IsType<OverMap>(game.Level);
        game.WithHUD(() =>
        {
            game.Player.Progress.FightOutOfChurch = true;
            game.Player.Inventory.Zombie_Repellent = 2000;
            game.HUD.UpdateInventory();
            game.HUD.Items[0].SetInUse(true);
            // Up into the church's port: 500 of the repellent keeps the fight out
            var walker = game.Player.Character;
            walker.Position = map.LastPlayerPos = new Vector2f(797, 700);
            walker.MoveUp = true;
            StepUntil(game, () => game.CurrentLevel == Game.LEVEL.CHURCH_YARD && game.LoadingScreen == null, 900, 1 / 60f);
            // Back on the map, a few steps walked
            game.Level.TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(700, 798));
            StepUntil(game, () => game.CurrentLevel == Game.LEVEL.OVERMAP && game.LoadingScreen == null);
            walker.MoveRight = true;
            StepUntil(game, () => false, 30, 1 / 60f);
            walker.MoveRight = false;
            Assert.InRange(game.Player.Inventory.GetItemAmount(0), 1, 1500);
        });
    }

    // A player alone has the item bar in the church, not in a fight, and again back in the church
    [Fact]
    public void TheItemBarGoesInAFightLevelAndComesBackInTheChurch()
    {
        var game = InLevel(Game.LEVEL.CHURCH);
        game.WithHUD(() =>
        {
            Assert.True(game.HUD.Inventory.Visible);
            game.Level.TransitionToLevel(Game.LEVEL.GRASSY_HILLS);
            StepUntil(game, () => game.CurrentLevel == Game.LEVEL.GRASSY_HILLS && game.LoadingScreen == null);
            Assert.False(game.HUD.Inventory.Visible);
            game.Level.TransitionToLevel(Game.LEVEL.CHURCH);
            StepUntil(game, () => game.CurrentLevel == Game.LEVEL.CHURCH && game.LoadingScreen == null);
            Assert.True(game.HUD.Inventory.Visible);
        });
    }

    [Fact]
    public void AHatThrownOffIsPickedUpAsThatSameHat()
    {
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = (Rupert)game.Player.Character;
        rupert.DropHat(17);
        var pickup = (TALBETRA.Entities.Objects.Pickups.HatPickup)game.Level.UpdateList.OfType<TALBETRA.Effects.Particles.Particle>().Last().Model;
        game.WithHUD(() => pickup.Activate(rupert));
        Assert.Equal(17, rupert.CurrentHat);
    }

    // The first zombie repellent a new character picks up shows how to select and use
    // items; the next one shows it no more.
    [Fact]
    public void TheFirstRepellentPickedUpShowsHowToSelectAndUseItemsOnce()
    {
        TestGame.InLevel(Game.LEVEL.GRASSY_HILLS).Player = null;
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        int Prompts() => Enumerable.Range(0, game.ControlTutorials.NumChildren).Select(i => game.ControlTutorials.GetChildAt(i))
            .OfType<TALBETRA.UI.Components.ControlTutorial>().Count(t => t.Instruction != null && (t.Instruction.DisplayedString == Language.UI_TUT_ITEM_SELECT || t.Instruction.DisplayedString == Language.UI_TUT_ITEM_USE));
        // Prompts other tests' levels left (with a HUD a level change clears them)
        game.ControlTutorials.ClearAll();
        game.WithHUD(() =>
        {
            for (int n = 1; n <= 2; n++)
            {
                var repellent = new TALBETRA.Entities.Objects.Pickups.ZombieRepellentPickup(game) { Position = game.Player.Character.Position };
                game.Layer_Objects.AddChild(repellent, true, true);
                StepUntil(game, () => game.Player.Inventory.Zombie_Repellent > 0 && repellent.Parent == null, 120, 1 / 60f);
                Assert.True(game.Player.Inventory.Zombie_Repellent > 0);
                Assert.Equal(2, Prompts());
            }
        });
    }

    [Fact]
    public void APlayerKilledLosesATenthOfTheMoneyAndWakesWholeInTheChurch()
    {
        TestGame.StartSteamStandIn();
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        game.WithHUD(() =>
        {
            game.Player.Money = 1000;
            game.Player.MoneyThisRound = 0;
            var rupert = game.Player.Character;
            rupert.Damage(rupert.HealthMax, DamageType.BLUNT);
            Assert.Equal(900, game.Player.Money);
            Assert.Equal(1, game.Player.SaveData.LastLevel);
            var screen = game.DeathScreen;
            Assert.NotNull(screen);

            // Once the screen is up, the accept key (released) wakes the party in the church
            StepUntil(game, () => false, 30);
            typeof(DeathScreen).GetMethod("OnControlUsed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(screen, new object[] { SFML.Window.Keyboard.Key.E, false, -1 });
            StepUntil(game, () => game.CurrentLevel == Game.LEVEL.CHURCH);

            Assert.Equal(Game.LEVEL.CHURCH, game.CurrentLevel);
            Assert.Null(screen.Parent);
            Assert.NotSame(rupert, game.Player.Character);
            Assert.Equal(game.Player.Character.HealthMax, game.Player.Character.Health);
            Assert.All(game.HUD.Health.Hearts, h => Assert.Equal(1, h.CurrentFrame));
        });
    }

    [Fact]
    public void ADeathInAFightTakesWhatTheFightPaidAndATenthOfTheRest()
    {
        TestGame.StartSteamStandIn();
        var game = InLevel(Game.LEVEL.OVERMAP);
        var map = Assert.IsType<OverMap>(game.Level);
        game.Player.Money = 1000;
        // Earned in an earlier round
        game.Player.MoneyInc(200);
        map.Encounter();
        StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
        StepUntil(game, () => game.CurrentLevel != Game.LEVEL.OVERMAP && game.AIManager.CurrentEncounter != null);
        game.WithHUD(() =>
        {
            // The fight pays 30, then the player dies: 30 and a tenth of the 1200 go
            game.Player.MoneyInc(30);
            game.Player.Character.Damage(game.Player.Character.HealthMax, DamageType.BLUNT);
            Assert.NotNull(game.DeathScreen);
            Assert.Equal(1080, game.Player.Money);
        });
        // The next test's player is alive, with a new save
        game.Players.Clear();
        game.Player = null;
    }

    [Fact]
    public void EncountersGrowWithTheZoneDifficultyAndPlayers()
    {
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        int oldDifficulty = game.Difficulty;
        try
        {
            game.Difficulty = 0;
            // Past the two tutorial encounters
            game.Player.Progress.Tutorial_Encounters = 2;
            var near = game.AIManager.GenerateEncounter(0);
            var far = game.AIManager.GenerateEncounter(8);
            Assert.Equal(0, near.ZoneID);
            Assert.True(far.MaxEnemies > near.MaxEnemies);
            Assert.True(far.SpawnInterval < near.SpawnInterval);
            Assert.Contains(far.SpawnInfo, s => s.Type == ObjectSpawnType.Character_Skeleton);
            Assert.DoesNotContain(near.SpawnInfo, s => AIManager.IsSpecial(s.Type));
            // Every entry SpawnChances names exists
            foreach (var e in new[] { near, far })
                Assert.All(e.SpawnChances, i => Assert.InRange(i, 0, e.SpawnInfo.Count - 1));

            game.Difficulty = 1;
            var hard = game.AIManager.GenerateEncounter(8);
            Assert.True(hard.SpawnInterval < far.SpawnInterval);
        }
        finally { game.Difficulty = oldDifficulty; }
    }

    [Fact]
    public void AnEncounterSpawnsOnlyTheEntriesItsChancesNameAndIsClearedWhenTheyAreDead()
    {
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        var encounter = new Encounter(game, game.AIManager, 0);
        encounter.MaxEnemies = 10;
        encounter.SpawnInterval = 100;
        encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Zombie, Amount = 3, Max = 3 });
        encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_ZombieChicken, Amount = 2, Max = 2 });
        encounter.SpawnChances = new List<int>() { 1 };
        bool cleared = false;
        encounter.Cleared += (s, e) => cleared = true;
        // The chickens may reach the player or blow up by him: his damage goes to the HUD
        game.WithHUD(() =>
        {
            game.AIManager.StartEncounter(encounter);

            StepUntil(game, () => encounter.SpawnInfo[1].Spawned == 2, 300);
            for (int i = 0; i < 30; i++)
                game.Step(1 / 60f);
            Assert.Equal(2, encounter.SpawnInfo[1].Spawned);
            Assert.Equal(0, encounter.SpawnInfo[0].Spawned);
            Assert.False(cleared);

            foreach (var chicken in game.Level.UpdateList.OfType<Character>().Where(c => c.Team != game.Player.Character.Team).ToList())
                chicken.Damage(chicken.HealthMax * 10, DamageType.BLUNT);
            StepUntil(game, () => cleared, 60);
            Assert.True(cleared);
            Assert.Null(game.AIManager.CurrentEncounter);
        });
    }

    [Fact]
    public void AnEncountersHuggerHasItsZonesHealth()
    {
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        var encounter = new Encounter(game, game.AIManager, 2);
        encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Hugger, Amount = 1 });
        game.WithHUD(() =>
        {
            game.AIManager.StartEncounter(encounter);
            StepUntil(game, () => encounter.SpawnInfo[0].Spawned == 1, 60);
            var hugger = game.Level.UpdateList.OfType<Hugger>().Single();
            Assert.Equal(80000u, hugger.HealthMax);
            Assert.Equal(hugger.HealthMax, hugger.Health);
        });
        game.AIManager.StopAll();
    }

    [Fact]
    public void AShroomOfAnEncounterGrowsOutOfTheGroundLiesDormantAndWalksOnceHit()
    {
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        var encounter = new Encounter(game, game.AIManager, 7);
        // Rolled to come out of the ground by the players
        encounter.SkeletonRiseChance = new MinMax(0);
        encounter.SpawnInfo.Add(new EnemySpawnInfo() { Type = ObjectSpawnType.Character_Shroom, Amount = 1 });
        game.WithHUD(() =>
        {
            game.AIManager.StartEncounter(encounter);
            StepUntil(game, () => encounter.SpawnInfo[0].Spawned == 1, 60, 1 / 60f);
            var shroom = game.Level.UpdateList.OfType<Shroom>().Single();
            Assert.False(shroom.Visible);
            Assert.False(shroom.CanMove);
            // Out of reach of the player, by whom it would burst
            var rupert = game.Player.Character;
            shroom.Position = rupert.Position + new Vector2f(rupert.X > game.Level.Boundaries.Left + game.Level.Boundaries.Width / 2 ? -400 : 400, 0);

            StepUntil(game, () => shroom.Model.CurrentFrame == 2, 600, 1 / 60f);
            Assert.True(shroom.Visible);
            Assert.Equal(2, shroom.Model.CurrentFrame);
            StepUntil(game, () => false, 30, 1 / 60f);
            Assert.False(shroom.CanMove);

            shroom.Damage(1000, DamageType.BLUNT);
            StepUntil(game, () => shroom.CanMove, 300, 1 / 60f);
            Assert.True(shroom.CanMove);
            Assert.Equal(1, shroom.Model.CurrentFrame);
        });
        game.AIManager.StopAll();
    }

    // An encounter from the map with a special event forced, and what of it is in the level
    static T EventCharacterOfAnEncounter<T>(Game game, Game.SpecialEvent specialEvent) where T : Character
    {
        var map = Assert.IsType<OverMap>(game.Level);
        var oldEvent = game.CurrentSpecialEvent;
        game.CurrentSpecialEvent = specialEvent;
        try
        {
            map.Encounter();
            StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
            StepUntil(game, () => game.CurrentLevel != Game.LEVEL.OVERMAP && game.AIManager.CurrentEncounter != null);
        }
        finally { game.CurrentSpecialEvent = oldEvent; }
        game.AIManager.StopAll();
        return game.Level.UpdateList.OfType<T>().SingleOrDefault();
    }

    [Fact]
    public void AtEasterAnEncountersLevelHasARabbitThatALeapCatchesForTheBunnyEars()
    {
        TestGame.InLevel(Game.LEVEL.GRASSY_HILLS).Player = null;
        var game = InLevel(Game.LEVEL.OVERMAP);
        var rabbit = EventCharacterOfAnEncounter<Rabbit>(game, Game.SpecialEvent.Easter);
        Assert.NotNull(rabbit);
        var rupert = (Rupert)game.Player.Character;
        Assert.False(game.Player.SaveData.HatUnlocks[29]);
        game.WithHUD(() =>
        {
            // A tap of evade leaps; the rabbit is caught by it late in its flight
            rupert.Leap = true;
            StepUntil(game, () => rupert.Model.Anim.CurrentFrame >= 18, 120, 1 / 60f);
            Assert.True(rupert.Leaping);
            rabbit.Position = rupert.Position;
            StepUntil(game, () => rabbit.Parent == null, 3, 1 / 60f);
        });
        Assert.Null(rabbit.Parent);
        Assert.True(game.Player.SaveData.HatUnlocks[29]);
        Assert.Equal(1, game.Player.SaveData.Stats.RabbitsCaught);
        // The next test's player has a new save
        game.Players.Clear();
        game.Player = null;
    }

    [Fact]
    public void AtValentinesAnEncountersLevelHasACupidWhoseDeathGivesTheHalo()
    {
        TestGame.InLevel(Game.LEVEL.GRASSY_HILLS).Player = null;
        var game = InLevel(Game.LEVEL.OVERMAP);
        var cupid = EventCharacterOfAnEncounter<Cupid>(game, Game.SpecialEvent.Valentine);
        Assert.NotNull(cupid);
        // and another machine is sent a cupid to build
        Assert.Equal(ObjectSpawnType.Character_Cupid, Spawning.GetObjectSpawnType(cupid));
        Assert.False(game.Player.SaveData.HatUnlocks[34]);
        game.WithHUD(() =>
        {
            cupid.Damage(cupid.HealthMax, DamageType.BLUNT);
            // Frames of 1/20 s, three of the clip's each; the body lies on until it goes
            StepUntil(game, () => cupid.Parent == null, 300, 1 / 20f);
        });
        Assert.True(game.Player.SaveData.HatUnlocks[34]);
        Assert.Single(game.Level.UpdateList.OfType<TALBETRA.Entities.Objects.Pickups.HatPickup>());
        game.Players.Clear();
        game.Player = null;
    }

    [Fact]
    public void ADoorAmbushOfLargeEnemiesBringsThem()
    {
        var game = InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = game.Player.Character;
        var house = new TALBETRA.Entities.Objects.Building(game);
        house.Setup(2);
        house.Position = new Vector2f(game.Level.Boundaries.Left + game.Level.Boundaries.Width / 2, game.Level.Boundaries.Top);
        game.Layer_Objects.AddChild(house);
        game.WithHUD(() =>
        {
            // A knock is an ambush one time in four, and three ambushes in five are of large enemies
            Encounter ambush = null;
            for (int i = 0; i < 100 && ambush == null; i++)
            {
                var door = new TALBETRA.Entities.Objects.InteractDoor(game, house);
                game.Layer_OtherAbove.AddChild(door, true);
                door.Activate(rupert);
                // It opens at 2 s, the ambush comes at 2.5 s
                door.Update(2f);
                door.Update(0.5f);
                var encounter = game.AIManager.CurrentEncounter;
                if (encounter != null && encounter.SpawnInfo[0].Type != ObjectSpawnType.Character_Hugger && encounter.SpawnInfo[0].Type != ObjectSpawnType.Character_Spitter)
                    ambush = encounter;
                else
                    game.AIManager.StopAll();
            }
            Assert.NotNull(ambush);
            StepUntil(game, () => game.AIManager.EnemyCount > 0, 12);
            Assert.True(ambush.Running);
            Assert.InRange(game.AIManager.EnemyCount, 1, (int)ambush.MaxEnemies);
            Assert.All(game.Level.UpdateList.OfType<Character>().Where(c => c.Team != rupert.Team), c => Assert.IsAssignableFrom<ZombieModded>(c));
        });
        game.AIManager.StopAll();
    }

    // With the tower bridge cleared the map's bridge stands open: its port leads on to the
    // bridge, not to the sign that all five bosses must be dead
    [Fact]
    public void AClearedTowerBridgesPortLeadsOntoTheBridge()
    {
        var game = InLevel(Game.LEVEL.OVERMAP);
        var map = Assert.IsType<OverMap>(game.Level);
        // cleared, the Wizard not yet beaten (beaten, the port takes the party across the river)
        game.Player.Progress.ClearedTowerBridge = true;
        game.Player.Progress.DefeatedWizardAtDiff = -5;
        map.UpdateTowerBridgeState();

        game.WithHUD(() =>
        {
            game.Player.Character.Position = new Vector2f(4300, 800);
            StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
            StepUntil(game, () => game.CurrentLevel == Game.LEVEL.TOWER_BRIDGE);
        });
        Assert.Equal(Game.LEVEL.TOWER_BRIDGE, game.CurrentLevel);
        // The next test's player has a new save
        game.Players.Clear();
        game.Player = null;
    }

    [Theory]
    [InlineData(OverMap.PORT_GOLIATH, (int)Game.LEVEL.NONE, typeof(Goliath))]
    [InlineData(OverMap.PORT_SKELETONGIANT, (int)Game.LEVEL.FOREST_GRAVE, typeof(SkeletonBoss))]
    public void AStoryPortLeadsToItsLevelAndItsBoss(int port, int levelNo, System.Type boss)
    {
        var game = InLevel(Game.LEVEL.OVERMAP);
        var map = Assert.IsType<OverMap>(game.Level);

        map.Encounter(port);
        StepUntil(game, () => game.LoadingScreen != null, 600, 1 / 60f);
        StepUntil(game, () => game.CurrentLevel != Game.LEVEL.OVERMAP);
        Assert.NotEqual(Game.LEVEL.OVERMAP, game.CurrentLevel);
        if ((Game.LEVEL)levelNo != Game.LEVEL.NONE)
            Assert.Equal((Game.LEVEL)levelNo, game.CurrentLevel);
        // The boss comes (some after an intro)
        System.Func<Character> findBoss = () =>
        {
            for (int i = 0; i < game.Layer_Objects.NumChildren; i++)
                if (boss.IsInstanceOfType((object)game.Layer_Objects.GetChildAt(i)))
                    return (Character)game.Layer_Objects.GetChildAt(i);
            return null;
        };
        StepUntil(game, () => findBoss() != null, 1200, 1 / 30f);
        var found = findBoss();
        Assert.NotNull(found);
        Assert.False(found.IsDead());
        Assert.True(found.MainBoss);
        Assert.NotNull(found.AI);
        // The test game has no HUD, whose boss bar a main boss takes down when it leaves
        found.MainBoss = false;
    }
}
