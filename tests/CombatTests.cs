using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SFML.System;
using TALBETRA;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Sidearms;
using Xunit;

public class CombatTests
{
    static Zombie SpawnZombie(Game game, Vector2f position)
    {
        Zombie zombie = Spawning.Spawn(ObjectSpawnType.Character_Zombie, game);
        zombie.Position = position;
        game.Layer_Objects.AddChild(zombie);
        return zombie;
    }

    [Fact]
    public void AZombieIsKnockedBackHurtAndKilledOnceAndThenItsCorpseGoes()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var zombie = SpawnZombie(game, new Vector2f(1000, 700));
        var deaths = new List<DeathEventArgs>();
        zombie.Death += (sender, e) => deaths.Add(e);

        // A melee blow takes the front arm off whole (as MeleeWeapon does): it flies as one particle
        typeof(Zombie).GetField("ArmsCanExplode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(zombie, false);
        zombie.DamageBodyPart(3, 2500, null, true, DamageType.SHARP);
        Assert.Equal(0, zombie.BodyParts[3]);
        Assert.Contains(game.Level.UpdateList, e => e is Particle p && p.Model.GetNode("arm") != null);

        zombie.KnockBack(new Vector2f(-500, 0));
        game.Step(0.05f);
        Assert.InRange(zombie.X, 950, 999);
        Assert.InRange(zombie.Velocity.X, -499, 0);

        Assert.Equal(zombie.HealthMax - 4000, zombie.Damage(4000, DamageType.BLUNT));
        Assert.Empty(deaths);
        Assert.Equal(0u, zombie.Damage(zombie.HealthMax, DamageType.SHARP));
        zombie.Damage(1000, DamageType.BLUNT);
        Assert.Equal(DamageType.SHARP, Assert.Single(deaths).DamageType);

        // The death animation, Config.CorpseShowTime (10 s) and the fade, then the body is gone
        for (int i = 0; i < 300 && zombie.Parent != null; i++)
            game.Step(0.05f);
        Assert.Null(zombie.Parent);
    }

    [Fact]
    public void APlayersShotPassesATeammateHitsTheZombieBehindAndIsUsedUp()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = game.SpawnPlayer(0, -1).Character;
        var teammate = SpawnZombie(game, rupert.Position + new Vector2f(200, 0));
        teammate.Team = rupert.Team;
        var zombie = SpawnZombie(game, rupert.Position + new Vector2f(400, 0));
        var pistol = new Pistol1(game, rupert);

        // Aimed at the zombie's body, which stands above its feet (its position)
        var from = new Vector2f(rupert.X, zombie.Y - 64);
        pistol.Fire(from, 0, from + new Vector2f(1000, 0));
        for (int i = 0; i < 30 && zombie.Health == zombie.HealthMax; i++)
            game.Step(1 / 60f);

        Assert.Equal(zombie.HealthMax - pistol.Damage, zombie.Health);
        Assert.Equal(teammate.HealthMax, teammate.Health);
        Assert.DoesNotContain(game.Level.UpdateList, e => e is Projectile);
    }

    [Fact]
    public void APlayerAimingTheMouseAtAZombieAsDrawnShootsAndStrikesIt()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.Players.Clear();
        var player = game.SpawnPlayer(0, -1, saveData: new Save(game).NewGame("Rupert"));
        game.Player = player;
        game.WithHUD(() =>
        {
            var rupert = (Rupert)player.Character;
            var zombie = SpawnZombie(game, rupert.Position + new Vector2f(300, 0));
            var controls = typeof(Rupert).GetMethod("Controls", BindingFlags.NonPublic | BindingFlags.Instance);
            void Press(object key)
            {
                // The pointer on the middle of the zombie's body, which stands on its feet
                var point = zombie.Position + new Vector2f(0, -64) + game.Camera.Position;
                game.MousePos = new Vector2i((int)point.X, (int)point.Y);
                game.Step(1 / 60f);
                controls.Invoke(rupert, new[] { key, true });
                // The gap between shots is kept by a timer in real time
                for (int i = 0; i < 40 || !rupert.Weapon.CanShoot; i++)
                {
                    game.Step(1 / 60f);
                    System.Threading.Thread.Sleep(5);
                }
                controls.Invoke(rupert, new[] { key, false });
            }

            Press(SFML.Window.Mouse.Button.Left);
            Assert.True(zombie.Health < zombie.HealthMax, "shot");
            uint health = zombie.Health;
            zombie.Position = rupert.Position + new Vector2f(60, 0);
            Press(SFML.Window.Mouse.Button.Right);
            Assert.True(zombie.Health < health, "melee");
        });
    }

    [Fact]
    public void APlayerFacingLeftShootsFromHisGunsMuzzleMirroredFromFacingRight()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.Players.Clear();
        var player = game.Player = game.SpawnPlayer(0, -1, saveData: new Save(game).NewGame("Rupert"));
        game.WithHUD(() =>
        {
            var rupert = (Rupert)player.Character;
            var controls = typeof(Rupert).GetMethod("Controls", BindingFlags.NonPublic | BindingFlags.Instance);
            // The pointer to one side at his body's height (he turns to it); the click once the
            // gun may fire again (its gap is a timer in real time). The shot's start from his feet
            float ShotStartX(float dx)
            {
                var point = rupert.Position + new Vector2f(dx, -64) + game.Camera.Position;
                game.MousePos = new Vector2i((int)point.X, (int)point.Y);
                for (int i = 0; i < 40 || !rupert.Weapon.CanShoot; i++, System.Threading.Thread.Sleep(5))
                    game.Step(1 / 60f);
                controls.Invoke(rupert, new object[] { SFML.Window.Mouse.Button.Left, true });
                for (int i = 0; i < 10 && !game.Level.UpdateList.OfType<Projectile>().Any(); i++)
                    game.Step(1 / 60f);
                controls.Invoke(rupert, new object[] { SFML.Window.Mouse.Button.Left, false });
                return game.Level.UpdateList.OfType<Projectile>().Single().StartPosition.X - rupert.X;
            }

            // From the gun's muzzle as drawn: facing left, where it is facing right, mirrored
            Assert.Equal(-ShotStartX(400), ShotStartX(-400), 0);
        });
    }

    // A new player in the fields (his save changed first), facing a zombie just in front of him; keys are
    // pressed and let go through his controls as the game hands them on
    static void WithAZombieInFront(System.Action<SaveData> save, System.Action<Game, Rupert, Zombie, System.Action<object, bool>> play)
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.Players.Clear();
        var saveData = new Save(game).NewGame("Rupert");
        save(saveData);
        var player = game.Player = game.SpawnPlayer(0, -1, saveData: saveData);
        game.WithHUD(() =>
        {
            var rupert = (Rupert)player.Character;
            var zombie = SpawnZombie(game, rupert.Position + new Vector2f(120, 0));
            // The pointer on its body: he faces it
            var point = zombie.Position + new Vector2f(0, -64) + game.Camera.Position;
            game.MousePos = new Vector2i((int)point.X, (int)point.Y);
            var controls = typeof(Rupert).GetMethod("Controls", BindingFlags.NonPublic | BindingFlags.Instance);
            play(game, rupert, zombie, (key, down) => controls.Invoke(rupert, new[] { key, down }));
        });
    }

    [Fact]
    public void ATapOfEvadeLeapsTheWayHeldAndASecondTapRolls()
    {
        WithAZombieInFront(save => { }, (game, rupert, zombie, key) =>
        {
            zombie.Parent.RemoveChild(zombie);
            float x = rupert.X;
            rupert.MoveLeft = true;
            key(SFML.Window.Keyboard.Key.Space, true);
            key(SFML.Window.Keyboard.Key.Space, false);
            game.Step(1 / 60f);
            // Facing right, held left: the leap back
            Assert.Equal(Rupert.ANIM_LEAP_BACK, rupert.Model.CurrentFrame);
            Assert.True(rupert.Leaping);
            for (int i = 0; i < 10; i++)
                game.Step(1 / 60f);
            Assert.True(rupert.X < x - 100);
            key(SFML.Window.Keyboard.Key.Space, true);
            key(SFML.Window.Keyboard.Key.Space, false);
            game.Step(1 / 60f);
            Assert.Equal(Rupert.ANIM_EVADE, rupert.Model.CurrentFrame);
            Assert.False(rupert.Leaping);
        });
    }

    [Fact]
    public void AttackDuringALeapStabsTheZombieInFront()
    {
        WithAZombieInFront(save => { }, (game, rupert, zombie, key) =>
        {
            rupert.MoveRight = true;
            key(SFML.Window.Keyboard.Key.Space, true);
            key(SFML.Window.Keyboard.Key.Space, false);
            game.Step(1 / 60f);
            key(SFML.Window.Mouse.Button.Right, true);
            for (int i = 0; i < 20 && zombie.Health == zombie.HealthMax; i++)
                game.Step(1 / 60f);
            // The machete stabs, forward
            Assert.Equal(24, rupert.Model.CurrentFrame);
            Assert.True(zombie.Health < zombie.HealthMax);
        });
    }

    [Fact]
    public void TheWerewolfMasksClawsStrikeAndTheGunComesBackAfter()
    {
        WithAZombieInFront(save => save.Facewear = save.FacewearBuff = 29, (game, rupert, zombie, key) =>
        {
            key(SFML.Window.Mouse.Button.Right, true);
            for (int i = 0; i < 20 && zombie.Health == zombie.HealthMax; i++)
                game.Step(1 / 60f);
            Assert.Equal(32, rupert.Model.CurrentFrame);
            Assert.True(zombie.Health < zombie.HealthMax);
            key(SFML.Window.Mouse.Button.Right, false);
            for (int i = 0; i < 120 && !rupert.WeaponVisible(); i++)
                game.Step(1 / 60f);
            Assert.Equal(1, rupert.Model.CurrentFrame);
            Assert.True(rupert.WeaponVisible());
        });
    }

    [Fact]
    public void TheChainSawHeldUpCutsAZombieOverTime()
    {
        WithAZombieInFront(save => save.Weapon_MeleeID = WeaponMeleeTypes.ChainSaw, (game, rupert, zombie, key) =>
        {
            // Its head stays on (a cut may take it off, which ends a zombie at once)
            rupert.Weapon_Melee.HeadRemoveChance = 0;
            int gun = rupert.CurrentWeapon;
            key(SFML.Window.Mouse.Button.Right, true);
            var healths = new List<uint>();
            for (int i = 0; i < 12; i++)
            {
                game.Step(1 / 60f);
                healths.Add(zombie.Health);
            }
            // Held in the arm, its cuts come one after another
            Assert.Equal(13, rupert.CurrentWeapon);
            Assert.True(healths.Distinct().Count() >= 4, string.Join(",", healths));
            key(SFML.Window.Mouse.Button.Right, false);
            game.Step(1 / 60f);
            Assert.Equal(gun, rupert.CurrentWeapon);
        });
    }

    // A new player in the fields, an angered hugger 400 px from him (it roars, runs at him and
    // grabs him at its leap, Hugger.Update.cs); still angry afterwards, it is taken away
    static void WithAnAngryHugger(System.Action<Game, Rupert, Hugger> play)
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.Players.Clear();
        var player = game.Player = game.SpawnPlayer(0, -1, saveData: new Save(game).NewGame("Rupert"));
        game.WithHUD(() =>
        {
            var rupert = (Rupert)player.Character;
            game.AIManager = new TALBETRA.Entities.AI.AIManager(game);
            var hugger = (Hugger)game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Hugger, rupert.Position + new Vector2f(400, 0));
            hugger.Angry = true;
            play(game, rupert, hugger);
            hugger.Parent.RemoveChild(hugger);
        });
    }

    [Fact]
    public void AHuggerOnThePlayerBitesHimAndLetsGoOnceHeHasShotItEnough()
    {
        WithAnAngryHugger((game, rupert, hugger) =>
        {
            for (int i = 0; i < 600 && rupert.EnemyOnTop == null; i++)
                game.Step(1 / 60f);
            Assert.Same(hugger, rupert.EnemyOnTop);

            // Held, he is bitten each time its hug comes round
            uint health = rupert.Health;
            for (int i = 0; i < 300 && rupert.Health == health; i++)
                game.Step(1 / 60f);
            Assert.Equal(health - hugger.Melee.Damage, rupert.Health);

            // He shoots it, pressing again and again (the pointer ahead of him; the gun's gap is a
            // timer in real time): hit for more than a fifth of its health it gives up, and its
            // push-off ends the hug; a blow during the push-off only hurts him
            var point = rupert.Position + new Vector2f(400 * rupert.ScaleX, -64) + game.Camera.Position;
            game.MousePos = new Vector2i((int)point.X, (int)point.Y);
            var controls = typeof(Rupert).GetMethod("Controls", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < 900 && rupert.EnemyOnTop != null; i++, System.Threading.Thread.Sleep(5))
            {
                controls.Invoke(rupert, new object[] { SFML.Window.Mouse.Button.Left, i % 2 == 0 });
                if (rupert.Model.CurrentFrame == 16)
                    rupert.Damage(1, DamageType.BLUNT, hugger);
                game.Step(1 / 60f);
            }
            Assert.Null(rupert.EnemyOnTop);
            Assert.True(rupert.CanMove && hugger.Visible && hugger.CanMove);
        });
    }

    // Bitten to death in the hug, he lies in the hug's death pose
    [Fact]
    public void APlayerBittenToDeathInAHugShowsTheHugDeath()
    {
        TestGame.StartSteamStandIn();
        WithAnAngryHugger((game, rupert, hugger) =>
        {
            rupert.Health = 100;
            for (int i = 0; i < 900 && !rupert.IsDead(); i++)
                game.Step(1 / 60f);
            Assert.True(rupert.IsDead());
            Assert.Equal(18, rupert.Model.CurrentFrame);
        });
    }

    [Fact]
    public void ACoinTouchedIsMoneyAndFoodHealsOnlyAHurtPlayer()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.Players.Clear();
        var player = game.SpawnPlayer(0, -1, saveData: new Save(game).NewGame("Rupert"));
        game.Player = player;
        game.WithHUD(() =>
        {
            var rupert = player.Character;
            System.Func<ObjectSpawnType, Entity> drop = type =>
            {
                Entity pickup = Spawning.Spawn(type, game);
                pickup.Position = rupert.Position;
                game.Layer_Objects.AddChild(pickup);
                game.Step(1 / 60f);
                return pickup;
            };

            int money = player.Money;
            Assert.Null(drop(ObjectSpawnType.Pickup_Coin).Parent);
            Assert.Equal(money + 1, player.Money);

            // A whole player leaves the food; a hurt one eats it (20000, up to full)
            var food = drop(ObjectSpawnType.Pickup_Food);
            Assert.NotNull(food.Parent);
            rupert.Health -= 30000;
            Assert.Equal(new[] { 1, 2, 3 }, game.HUD.Health.Hearts.Select(h => h.CurrentFrame));
            game.Step(1 / 60f);
            Assert.Null(food.Parent);
            Assert.Equal(rupert.HealthMax - 10000, rupert.Health);
            // The hearts: full, full, half
            Assert.Equal(new[] { 1, 1, 2 }, game.HUD.Health.Hearts.Select(h => h.CurrentFrame));
        });
    }

    // Online, a player who has joined but is not spawned yet has no character
    [Fact]
    public void FoodAndAnEasterEggComeToTheNearPlayerPastOneWithNoCharacterYet()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.Players.Clear();
        var player = game.SpawnPlayer(0, -1, saveData: new Save(game).NewGame("Rupert"));
        game.Player = player;
        game.Players.Add(new Player(null, new Save(game).NewGame("Bob")));
        try
        {
            var rupert = player.Character;
            rupert.Health -= 30000;
            foreach (var type in new[] { ObjectSpawnType.Pickup_Food, ObjectSpawnType.Pickup_EasterEgg })
            {
                Entity pickup = Spawning.Spawn(type, game);
                pickup.Position = rupert.Position + new Vector2f(90, 0);
                game.Layer_Objects.AddChild(pickup);
                pickup.Update(1 / 60f);
                Assert.True(pickup.X < rupert.X + 90);
            }
        }
        finally
        {
            game.Players.RemoveAt(1);
        }
    }

    [Fact]
    public void OfTwoWeaponPickupsComingInReachOfAStandingPlayerTheNearestIsTheOneToUse()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = NewPlayer(game);
        for (int i = 0; i < 60; i++)
            game.Step(1 / 60f);

        // The pipe lying on the player comes into reach just after the bat a little way off, the
        // player standing still
        var bat = new TALBETRA.Entities.Objects.Pickups.MeleeWeaponPickup(game, 1) { Position = rupert.Position + new Vector2f(40, 0) };
        var pipe = new TALBETRA.Entities.Objects.Pickups.MeleeWeaponPickup(game, 2) { Position = rupert.Position };
        game.Layer_Objects.AddChild(bat);
        game.Layer_Objects.AddChild(pipe);
        game.Step(1 / 60f);
        Assert.True(rupert.ClosestInteractable(pipe));
    }

    [Fact]
    public void AWeaponTakenWhileTheShovelIsHeldGoesToTheBackupSlotAndIsUnlocked()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = NewPlayer(game);
        new TALBETRA.Entities.Objects.Pickups.MeleeWeaponPickup(game, 9).Activate(rupert);
        new TALBETRA.Entities.Objects.Pickups.MeleeWeaponPickup(game, 3).Activate(rupert);
        Assert.Equal(3, rupert.BackupWeaponID);
        Assert.True(game.Player.SaveData.WeaponUnlocks_Melee[2]);
    }

    [Fact]
    public void AZombieAloneComesForAStandingPlayerAndHurtsHim()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = NewPlayer(game);
        game.AIManager = new TALBETRA.Entities.AI.AIManager(game);
        game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, rupert.Position + new Vector2f(600, 0));
        // It walks up to him and swings till a blow (its 1000) lands
        game.WithHUD(() =>
        {
            for (int i = 0; i < 30 * 10 && rupert.Health == rupert.HealthMax; i++)
                game.Step(1 / 30f);
        });
        Assert.Equal(rupert.HealthMax - 1000, rupert.Health);
    }

    [Fact]
    public void ABatOfAnEncounterComesForThePlayerAndBitesHim()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.AIManager = new TALBETRA.Entities.AI.AIManager(game);
        var rupert = game.SpawnPlayer(0, -1).Character;
        // Bats look for targets themselves only in base defence
        var bat = (Bat)game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Bat, rupert.Position + new Vector2f(900, -100));
        Assert.False(bat.AI.SearchForTarget);
        Assert.Same(rupert, bat.AI.Target);
        float distance = TALBETRA.Utils.Distance(bat.Position, rupert.Position);
        for (int i = 0; i < 30; i++)
            game.Step(1 / 30f);
        Assert.True(TALBETRA.Utils.Distance(bat.Position, rupert.Position) < distance);
        // Its lunge (attack frames 30 to 35) hurts him
        game.WithHUD(() =>
        {
            for (int i = 0; i < 300 && rupert.Health == rupert.HealthMax; i++)
                game.Step(1 / 30f);
        });
        Assert.True(rupert.Health < rupert.HealthMax);
    }

    [Fact]
    public void ACrusherInRockRangeThrowsARockAndAngryChargesOnFrame8()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.AIManager = new TALBETRA.Entities.AI.AIManager(game);
        var rupert = NewPlayer(game);
        var edge = game.Level.Boundaries.Left + game.Level.Boundaries.Width;
        rupert.Position = new Vector2f(edge - 600, rupert.Y);
        var crusher = (Crusher)game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Crusher, new Vector2f(edge + 100, rupert.Y));
        bool RockThrown() => game.Level.UpdateList.OfType<Projectile>().Any(p => p.SourceObject == crusher);
        game.WithHUD(() =>
        {
            // He walks in from outside the level's edge, and then, in his rocks' range (250 to
            // 1000), he plays his throw and a rock flies
            for (int i = 0; i < 30 * 20 && !RockThrown(); i++)
                game.Step(1 / 30f);
            Assert.Equal(4, crusher.Model.CurrentFrame);
            Assert.True(RockThrown() && crusher.X < edge);
            // At half health he enrages, runs at the player and charges on frame 8
            crusher.Damage(crusher.HealthMax / 2, DamageType.BLUNT, rupert);
            for (int i = 0; i < 30 * 20 && crusher.Model.CurrentFrame != 8; i++)
                game.Step(1 / 30f);
            Assert.Equal(8, crusher.Model.CurrentFrame);
        });
    }

    [Fact]
    public void ACrusherAddedBelowTheLevelWalksUpIntoItBeforeHeThrows()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        game.AIManager = new TALBETRA.Entities.AI.AIManager(game);
        var rupert = NewPlayer(game);
        var bottom = game.Level.Boundaries.Top + game.Level.Boundaries.Height;
        rupert.Position = new Vector2f(rupert.X, bottom - 20);
        // A zombie added below the edge at a given place (a spell's, a spike's) comes for him at once
        Assert.Same(rupert, game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, new Vector2f(rupert.X, bottom + 80)).AI.Target);
        // The encounter spawner's Crusher comes from below, in rock range
        game.AIManager.SpawnLeft = game.AIManager.SpawnRight = false;
        game.AIManager.SpawnInfrontOfX = rupert.X + 500;
        game.AIManager.SpawnEnemiesOverTime(ObjectSpawnType.Character_Crusher, 1, 0);
        Crusher crusher = null;
        game.WithHUD(() =>
        {
            for (int i = 0; i < 30 && crusher == null; i++, crusher = game.Level.UpdateList.OfType<Crusher>().FirstOrDefault())
                game.Step(1 / 30f);
            Assert.True(crusher.Y > bottom && crusher.AI.Target == null);
            for (int i = 0; i < 30 * 20 && !game.Level.UpdateList.OfType<Projectile>().Any(p => p.SourceObject == crusher); i++)
                game.Step(1 / 30f);
            Assert.Equal(4, crusher.Model.CurrentFrame);
            Assert.True(crusher.Y <= bottom);
        });
    }

    // A new player in the fields with a save made ready first
    static Rupert NewPlayer(Game game, System.Action<SaveData> ready = null)
    {
        game.Players.Clear();
        var save = new Save(game).NewGame("Rupert");
        ready?.Invoke(save);
        game.Player = game.SpawnPlayer(0, -1, saveData: save);
        return (Rupert)game.Player.Character;
    }

    // The bolt-action rifle (special weapon 12) fires, works its bolt back with the arm and fires
    // again
    [Fact]
    public void TheBoltActionRifleWorksItsBoltBetweenShots()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = NewPlayer(game, save => save.Weapon_SpecialID = 12);
        game.WithHUD(() =>
        {
            var rifle = (ProjectileWeapon)rupert.Weapon;
            int ammo = rifle.Ammo;
            var controls = typeof(Rupert).GetMethod("Controls", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int shot = 0; shot < 2; shot++)
            {
                controls.Invoke(rupert, new object[] { SFML.Window.Mouse.Button.Left, true });
                // The gap between shots is kept by a timer in real time
                for (int i = 0; i < 90 || !rifle.CanShoot; i++)
                {
                    game.Step(1 / 60f);
                    System.Threading.Thread.Sleep(5);
                }
                controls.Invoke(rupert, new object[] { SFML.Window.Mouse.Button.Left, false });
                game.Step(1 / 60f);
            }
            Assert.Equal(ammo - 2, rifle.Ammo);
        });
    }

    // Decapitator: each sharp melee weapon takes heads more often with the perk than without
    [Fact]
    public void TheDecapitatorPerkRaisesEverySharpMeleeWeaponsChanceToTakeHeads()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = NewPlayer(game);
        foreach (int id in new[] { 5, 6, 7, 8, 11, 13 })
        {
            rupert.Perks.p3_1_2 = false;
            uint without = rupert.GetWeaponMelee(id).HeadRemoveChance;
            rupert.Perks.p3_1_2 = true;
            Assert.True(rupert.GetWeaponMelee(id).HeadRemoveChance > without, "melee weapon " + id);
        }
    }

    [Fact]
    public void HealDanceHealsAHurtPlayerChangingWayInTheFirstSecondsOfAFight()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = NewPlayer(game, save => save.Perks.p2_1_1 = true);
        game.WithHUD(() =>
        {
            rupert.Health = rupert.HealthMax / 4;
            // Back and forth, a change of way each tenth of a second; or standing still
            uint Dance(float seconds, bool dancing = true)
            {
                uint health = rupert.Health;
                for (int i = 0; i < seconds * 60; i++)
                {
                    rupert.MoveRight = dancing && i / 6 % 2 == 0;
                    rupert.MoveLeft = dancing && !rupert.MoveRight;
                    game.Step(1 / 60f);
                }
                return rupert.Health - health;
            }

            Assert.True(Dance(2) > 0);
            Assert.Equal(0u, Dance(8.5f, false));
            // 10 seconds in, the dance is over
            Assert.Equal(0u, Dance(2));
            Assert.True(rupert.Health < rupert.HealthMax);
        });
    }

    [Fact]
    public void MaggotsOnThePlayerHurtHim()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = NewPlayer(game);
        game.WithHUD(() =>
        {
            for (int i = 0; i < 3; i++)
                rupert.AddMaggot();
            for (int i = 0; i < 90; i++)
                game.Step(1 / 60f);
            Assert.True(rupert.Health < rupert.HealthMax);
        });
    }

    [Fact]
    public void AKillOfTheStreakRunsOutAfterFiveSeconds()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        // Perk 4's streak counts with picked-up weapon 8
        var rupert = NewPlayer(game, save => { save.Perks.p1_1_3 = true; save.Weapon_SpecialID = 8; });
        game.WithHUD(() =>
        {
            var zombie = SpawnZombie(game, rupert.Position + new Vector2f(300, 0));
            zombie.Damage(zombie.HealthMax, DamageType.PISTOL, rupert);
            Assert.Single(rupert.KillStreakTracker);
            Assert.Equal(1, game.HUD.KillStreakCount);
            for (int i = 0; i < 60 * 5.5; i++)
                game.Step(1 / 60f);
            Assert.Empty(rupert.KillStreakTracker);
            Assert.Equal(0, game.HUD.KillStreakCount);
        });
    }

    [Fact]
    public void APlayerInTheThinkPoseWhoPressesShootLeavesIt()
    {
        var game = TestGame.InLevel(Game.LEVEL.GRASSY_HILLS);
        var rupert = NewPlayer(game);
        game.WithHUD(() =>
        {
            // Ten seconds standing still
            for (int i = 0; i < 30 * 11; i++)
                game.Step(1 / 30f);
            Assert.Equal(Rupert.ANIM_THINK, rupert.Model.CurrentFrame);
            // The pistol fires once a press
            typeof(Rupert).GetMethod("Controls", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(rupert, new object[] { SFML.Window.Mouse.Button.Left, true });
            game.Step(1 / 30f);
            game.Step(1 / 30f);
            Assert.NotEqual(Rupert.ANIM_THINK, rupert.Model.CurrentFrame);
        });
    }

    [Fact]
    public void TheFoodCratesAuraHealsAHurtPlayerAgainAndAgain()
    {
        var game = BaseDefenceTests.Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var level = (BaseDefenceLevel)game.Level;
        // The aura is a Base Defence upgrade (bu14)
        game.Player.SaveData.BuildUpgrades.bu14 = true;
        level.PlaceObject(ObjectSpawnType.Base_FoodCrate, new Vector2i(5, 5), 1, false, level.GridPosToPos(5, 5), 0);
        var rupert = game.Player.Character;
        rupert.Position = level.Grid[5][5].Position + new Vector2f(100, 50);
        rupert.Health = rupert.HealthMax / 4;
        // One heal each 5 seconds
        for (int i = 0; i < 30 * 11; i++)
            game.Step(1 / 30f);
        Assert.Equal(rupert.HealthMax / 4 + 20000, rupert.Health);
    }

    [Fact]
    public void TheFoodCratesAuraHealingWithItsLastUnitLeavesItEmpty()
    {
        var game = BaseDefenceTests.Enter(Game.LEVEL.BASE_DEFENCE_FOREST, GameMode.BaseDefence);
        var level = (BaseDefenceLevel)game.Level;
        game.Player.SaveData.BuildUpgrades.bu14 = true;
        level.PlaceObject(ObjectSpawnType.Base_FoodCrate, new Vector2i(5, 5), 1, false, level.GridPosToPos(5, 5), 0);
        var crate = (TALBETRA.Entities.Objects.Base.FoodCrate)level.Grid[5][5];
        var rupert = game.Player.Character;
        rupert.Position = crate.Position + new Vector2f(100, 50);
        rupert.Health = rupert.HealthMax / 4;
        // One unit left while the aura heals (no refill meanwhile); a heal costs two
        crate.FoodAmount = 1;
        crate.AuraHealing = true;
        for (int i = 0; i < 30 * 6; i++)
            game.Step(1 / 30f);
        Assert.Equal(rupert.HealthMax / 4 + 10000, rupert.Health);
        Assert.Equal(0, crate.GetSaveValue());
    }
}
