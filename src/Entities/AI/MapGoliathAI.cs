/*
 * Drives an overworld character that walks a fixed three-point patrol loop and chases the nearest
 * living MapRupert player who enters zone 5 near its starting point. Init records the start
 * position and begins the patrol. Each Tick first keeps a current target that is still in zone 5
 * within 500 units of the start, and otherwise rescans players within 350 units, so a target is
 * picked up closer than it is dropped. When no target remains, movement stops and the patrol is
 * rebuilt.
 */
using SFML.System;
using System;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.AI
{
    class MapGoliathAI : ArtificialIntelligence
    {
        public Vector2f StartPos;
        public MapGoliathAI(Game game) : base(game)
        {
        }

        public override void Init(Character obj)
        {
            base.Init(obj);
            StartPos = obj.Position;
            WanderAroundStart();
            Range = new Vector2f(10, 10);
            AttackTargetWhenInRange = false;
         }

         protected override void Tick()
        {
            base.Tick();

            if (Game.CurrentLevel != Game.LEVEL.OVERMAP || Game.OverworldLevel == null) return;
            // With no target, a position left of 2000 or above 1000 is treated as out of bounds,
            // and the character is moved back next to the patrol's last point.
            if ((Obj.X < 2000 || Obj.Y < 1000) && Target == null) Obj.SetPosition(2795, 1520); 


            if (Target != null && (Game.OverworldLevel as Levels.OverMap).GetZoneID(Target.Position) == 5 && Utils.Distance(StartPos, Target.Position) <= 500)
            {
                return;
            }


            Character target = null;
            float distToCurrentTarget = -1;
            for (int i = 0; i < Game.Players.Count; i++)
            {
                
                // Only players on the current level whose character is a living MapRupert are
                // considered.
                if (Game.Players[i] == null || !(Game.Players[i].Character is MapRupert) || Game.Players[i].LevelID != Game.Level.ID || Game.Players[i].Character.IsDead())
                    continue;

                if ((Game.OverworldLevel as Levels.OverMap).GetZoneID(Game.Players[i].Character.Position) != 5 || Utils.Distance(StartPos, Game.Players[i].Character.Position) > 350)
                    continue;

                // The first valid player always becomes the candidate, because distToCurrentTarget
                // starts at -1. Later players replace it only when they are strictly closer to
                // this character, not to StartPos.
                if (target == null || Utils.Distance(Obj, Game.Players[i].Character) < distToCurrentTarget)

                {
                    target = Game.Players[i].Character;
                    distToCurrentTarget = Utils.Distance(Obj, target);
                }
            }

            // The target is reset only on a change, so the patrol is not rebuilt every tick while
            // no player is near.
            if(Target != target)
            {
                SetTarget(target);
                if(Target == null)
                {
                    Obj.StopMoving();
                    WanderAroundStart();
                }
            }
        }


      public void WanderAroundStart()
        {
            RemoveWaypoints(false);
            WayPointsLoop = true;
            AddWaypointsToPath
                (
                new Vector2f(2580, 1592),
                new Vector2f(2741, 1655),
                new Vector2f(2795, 1460)
                );

        }

    }

}
