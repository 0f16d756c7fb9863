/*
 * Moves a Spitter to randomly chosen waypoints and makes it spit each time a waypoint is reached.
 * In a BaseDefenceLevel it starts near the side edge closer to it and then steps toward a column
 * mirrored around the level's middle. Elsewhere it roams in random diagonal steps. Each point
 * SetRandomWayPoint picks is clamped 80 units inside the level boundaries. SearchForTarget is off
 * and SetTarget does nothing, so no target is set through this AI.
 */
using SFML.System;
using System;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;

namespace TALBETRA.Entities.AI
{
    class SpitterAI : ArtificialIntelligence
    {
        float MaxTargetX = 0;
        bool ProgressTargetX = false;
        public SpitterAI(Game game) : base(game)
        {
        }

        public override void Init(Character obj)
        {
            base.Init(obj);
            RangeIncludesColBox = true;
            Range = new Vector2f(280, 100);
            AttackRange = Range;
            SearchForTarget = false;

            if(Game.Level is BaseDefenceLevel)
            {
                ProgressTargetX = true;
                // A spitter left of the middle heads toward GridStartX. One on the right heads
                // toward the same distance from the right edge, so with Width 1600 and GridStartX
                // 400 it heads toward 1200.
                if(Obj.X < Game.Level.Boundaries.Width/2)
                {
                    MaxTargetX = (Game.Level as BaseDefenceLevel).GridStartX;
                    SetWaypoint(new Vector2f(Utils.RandomInt(120,300), Obj.Y));
                }
                else
                {
                    MaxTargetX = Game.Level.Boundaries.Width - (Game.Level as BaseDefenceLevel).GridStartX;
                    SetWaypoint(new Vector2f(Game.Level.Boundaries.Width - Utils.RandomInt(120, 300), Obj.Y));
                }
            }
            else
                SetRandomWayPoint();
        }

        public void SetRandomWayPoint()
        {
            Vector2f targetPos = Obj.Position;
            if (ProgressTargetX)
            {
                // Once within 100 units of MaxTargetX (say 400, with X at 350), X is re-picked
                // near that column, here 300 to 500, and Y moves 100 to 250 up or down. Farther
                // away, X steps 60 to 300 units toward the column.
                if((Math.Abs(Obj.X - MaxTargetX) <= 100))
                    targetPos = new Vector2f(MaxTargetX + Utils.RandomInt(-100, 100), Obj.Y + Utils.RandomInt(100, 250) * (Utils.RandomInt(0,1) == 0 ? 1 : -1));
                else
                    targetPos = Obj.Position + new Vector2f(Utils.RandomInt(60, 300) * (MaxTargetX > Obj.X ? 1 : -1), Utils.RandomInt(100, 250) * (Utils.RandomInt(0, 1) == 0 ? 1 : -1));

            }
            else
                targetPos = Obj.Position + new Vector2f(Utils.RandomInt(100, 250) * (Utils.RandomInt(0, 1) == 0 ? 1 : -1), Utils.RandomInt(100, 250) * (Utils.RandomInt(0, 1) == 0 ? 1 : -1));

            // With Left 0 and Width 1000, X is held between 80 and 920. Y is limited the same way
            // using Top and Height.
            if (targetPos.X < Game.Level.Boundaries.Left + 80)
                targetPos.X = Game.Level.Boundaries.Left + 80;
            else if (targetPos.X > Game.Level.Boundaries.Left + Game.Level.Boundaries.Width - 80)
                targetPos.X = Game.Level.Boundaries.Left + Game.Level.Boundaries.Width - 80;
            if (targetPos.Y < Game.Level.Boundaries.Top + 80)
                targetPos.Y = Game.Level.Boundaries.Top + 80;
            else if (targetPos.Y > Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 80)
                targetPos.Y = Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 80;

            SetWaypoint(targetPos);

        }

        protected override void OnWaypointReached()
        {
            base.OnWaypointReached();
            (Obj as Spitter).Spit();
        }

        public override void SetTarget(Entity target)
        {
        }

    }
}
