/*
 * Steers a Hugger that, while angry, picks one of two moves each time it reaches a waypoint:
 * wander to a random point inside the level, or go after the nearest player.
 */
using SFML.System;
using System;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;

namespace TALBETRA.Entities.AI
{
    class HuggerAI : ArtificialIntelligence
    {
        public HuggerAI(Game game) : base(game) { }

        public override void Init(Character obj)
        {
            base.Init(obj);
            RangeIncludesColBox = true;
            Range = new Vector2f(60, 40);
            AttackRange = Range;

            LookAtTargetEnabled = false;
            IgnoreDummyTargets = true;
        }

        /// <summary>
        /// In BaseDefence the point is a random offset of up to 600 across and 300 up or down from
        /// the Hugger, clamped to stay 80 units inside the level boundaries. In other modes it is
        /// any random point inside that 80-unit margin.
        /// </summary>
        public void SetRandomWayPoint()
        {
            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                Vector2f p = Obj.Position + new Vector2f(Utils.RandomInt(-600, 600), Utils.RandomInt(-300, 300));
                // Example: with Left 0 and Width 2000, a candidate X of -100 becomes 80 and 1950
                // becomes 1920.
                if (p.X < Game.Level.Boundaries.Left + 80) p = new Vector2f(Game.Level.Boundaries.Left + 80, p.Y);
                else if (p.X > Game.Level.Boundaries.Left + Game.Level.Boundaries.Width - 80) p = new Vector2f(Game.Level.Boundaries.Left + Game.Level.Boundaries.Width - 80, p.Y);
                if (p.Y < Game.Level.Boundaries.Top + 80) p = new Vector2f(p.X, Game.Level.Boundaries.Top + 80);
                else if (p.Y > Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 80) p = new Vector2f(p.X, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 80);
                
                SetWaypoint(p);
            }
            else
            {
                SetWaypoint(new Vector2f(Utils.RandomInt(Game.Level.Boundaries.Left + 80, Game.Level.Boundaries.Left + Game.Level.Boundaries.Width - 80), Utils.RandomInt(Game.Level.Boundaries.Top + 80, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 80)));
            }
        }

        protected override void OnWaypointReached()
        {
            base.OnWaypointReached();

            if ((Obj as Hugger).Angry)
            {
                // The random roll decides between wandering again and chasing; nothing happens
                // here when the Hugger is not angry.
                if (Utils.RandomInt(0, 3) > 1)
                {
                    SetRandomWayPoint();
                }
                else
                {
                    TargetClosestPlayer(false);
                }
            }
        }
    }
}
