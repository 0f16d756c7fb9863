using System.Linq;
using SFML.System;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using TALBETRA.UI;
using Xunit;

// Issue 10's mini-games, each entered as the map's mini-game icon enters it, played to its round
// results.
public class MiniGameTests
{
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
        }
        finally
        {
            // Stops the results' timer before it takes the shared game to the map
            game.SetLevel(Game.LEVEL.GRASSY_HILLS);
        }
    }
}
