/*
 * Defines AI controllers that derive from ArtificialIntelligence, plus a NavNode graph node. Each
 * controller sets the base behaviour flags in Init, which must run first because later code casts
 * Obj to the concrete character type without checking. Per-frame work such as shooting, facing and
 * wait timers lives in Update, while slower decisions such as evading, returning home and
 * wandering live in Tick. The waypoint-driven controllers chain their next move from
 * OnWaypointReached. NavNode keeps Connections and ConnectionsDistances as parallel lists and
 * mirrors every link onto the other node.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;



using TALBETRA.Levels;

using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// Stationary shooter that fires at a target, melees when the target is close, evades when
    /// burning, infested or leaping, and walks back to BasePosition when it is idle.
    /// </summary>
    class BaseSurvivorAI : ArtificialIntelligence
    {
        /// <summary>
        /// Set in Init from Obj; every other member uses it without a null check, so the controlled
        /// character must be a BaseSurvivor.
        /// </summary>
        public BaseSurvivor Char;

        public Objects.Base.BaseSurvivorSpawn Manager = null;

        /// <summary>
        /// Seconds that must pass before the next shot; Update counts it down, SetTarget sets it to
        /// 0.25 for a new target and an evasion clears it.
        /// </summary>
        public float TargetAttackDelay = 0;
        /// <summary>
        /// Counted in ticks rather than seconds, because Tick decrements it by one, so a value of 4
        /// spaces evasions four ticks apart.
        /// </summary>
        private float LeapGapTimer = 0;

        /// <summary>
        /// Home spot; Tick heads back here whenever it is more than 15 units away and not
        /// melee-attacking.
        /// </summary>
        public Vector2f BasePosition = new Vector2f();

        /// <summary>
        /// Aim angle used when there is no target and no waypoint.
        /// </summary>
        public float ResetAngle = 0;

        public BaseSurvivorAI(Game game) : base(game)
        {

        }

        public override void Init(Character obj)
        {
            base.Init(obj);

            Char = Obj as BaseSurvivor;
            
            Range = new Vector2f(800, 500);
            AttackRange = new Vector2f(1900, 1000);
            AttackCheckOnUpdate = false;

            FaceTarget = false;
            SearchForTarget = true;

            UseNavNodes = false;

            Char.Team = 1;

            TickGap = 0.5f;

            GoToPrevTargetAfterWaypoints = true;
            OnlyMoveToWaypoints = true;

            Char.AimAngleAISpeed = 360;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Only while searching is on, a target that projectiles pass through or that can't be
            // damaged is dropped and replaced with the closest player.
            if (Target != null && SearchForTarget && ((Target as PhysicalEntity).IgnoreProjectileCollision || !(Target as PhysicalEntity).CanTakeDamage))
            {
                SetTarget(null);
                TargetClosestPlayer();
            }

            // Aim tolerance depends on the weapon: 15 degrees for automatic, 8 otherwise. For
            // example, aiming at 110 with the target at 100 gives 10, so an automatic weapon fires
            // but a semi-automatic one waits.
            if (Target != null && Char.Weapon.Reloading == false && TargetAttackDelay <= 0 && (Target as PhysicalEntity).IgnoreProjectileCollision == false && !(Target is Wizard && (Target as Wizard).Teleporting == 1) && (Char.Attack == false || Char.Attacking == false) && 
                Utils.DistanceAngleShortest(Char.AimAngleAITarget, Char.AimAngle) < (Char.Weapon.Automatic ? 15 : 8))
            {
                // ShootHold latches so Shoot is raised only on the first qualifying frame; both
                // flags are cleared once any condition fails.
                if (Char.ShootHold == false)
                {
                    Char.Shoot = true;
                    Char.ShootHold = true;
                }
            }
            else
            {
                Char.Shoot = false;
                Char.ShootHold = false;
            }

            if (TargetAttackDelay > 0)
                TargetAttackDelay -= dt;

            // With no target, the character aims along its travel direction (0 for right, 180 for
            // left) while it has a waypoint, and otherwise at ResetAngle.
            if (Target == null)
            {
                if (HasWaypoint)
                    Char.AimAngleAITarget = Char.MoveRight ? 0 : 180;
                else
                    Char.AimAngleAITarget = ResetAngle;
            }

            //close range attacks
            Char.Attack = Target != null && Char.Weapon_MeleeID > 0 && (Target as PhysicalEntity).CanTakeDamage && !(Target is Wizard) && Math.Abs(Target.X - Char.X) < 100 && Math.Abs(Target.Y - Char.Y) < 60;
            // Turns toward the target during melee unless leaping; a ScaleX of 1 is treated as
            // facing toward larger X.
            if (Char.Attack && !Char.Leaping && ((Target.X < Char.X && Char.ScaleX == 1) || (Target.X > Char.X && Char.ScaleX == -1)))
                Char.ScaleX = -Char.ScaleX;
        }

        protected override void Tick()
        {
            base.Tick();

            //evade housing maggots
            if (Char.EnemyOnTop == null && (Char.HasMaggots() || Char.OnFire || Char.Leaping))
            {
                // The timer only runs while one of the evade conditions holds, so the first
                // evasion happens as soon as the counter is at or below zero.
                LeapGapTimer--;
                if (LeapGapTimer <= 0)
                {
                    Char.DoEvade(0, true);
                    LeapGapTimer = 4f;

                    // Evading cancels the shot delay, so the character can fire as soon as the
                    // evasion ends.
                    TargetAttackDelay = 0;
                }
            }

            // Uses a direct waypoint when the home spot is in line of sight, and pathfinding
            // otherwise.
            if (!Char.Attack && !HasWaypoint && Utils.Distance(Char.Position, BasePosition) > 15)
            {
                if (Game.Level.CanSee(Char.Position, BasePosition))
                    SetWaypoint(BasePosition);
                else
                    CalculatePathTo(BasePosition, true);
            }

            // While leaping without a waypoint, the character keeps moving in the direction it
            // faces.
            if (Char.Leaping && !HasWaypoint)
            {
                if (Char.ScaleX > 0)
                    Char.MoveRight = true;
                else
                    Char.MoveLeft = true;
            }
        }

        public override void OnDamaged(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            base.OnDamaged(amount, damageType, sourceObject, hitObject);

            // Switches to the attacker only if it is a living, damageable PhysicalEntity and the
            // current target is missing, hidden or dead, or a random roll comes up zero.
            if ((sourceObject is PhysicalEntity && !(sourceObject as PhysicalEntity).IsDead() && (sourceObject as PhysicalEntity).CanTakeDamage) &&
                (Target == null || !Target.Model.Visible || (Target as PhysicalEntity).IsDead() || Utils.RandomInt(0, 5) == 0))
            {
                SetTarget(sourceObject as Entity);
            }
        }

        public void OnDeath()
        {
            SetTarget(null);
        }

        public void OnEvadeEnd()
        {
            // Assigns Target directly instead of calling SetTarget, so neither the same-target and
            // team check nor the shot delay applies here.
            Target = null;

            TargetClosestPlayer();

            AttackGapTimer = 0;
            AttackGapTimerRunning = false;

            Obj.CanAttack = true;
        }

        public override void SetTarget(Entity target)
        {
            // Re-setting the same target is ignored, so the shot delay isn't restarted, and so is
            // any character on its own team (Init sets Team 1).
            if (Target == target || (target is Character && (target as Character).Team == Char.Team)) return;

            base.SetTarget(target);

            if (Target != null)
                TargetAttackDelay = 0.25f;
        }
    }
}
namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// Wandering controller; in base-defence mode it runs endlessly between points just past the
    /// left and right level edges, ignoring damage.
    /// </summary>
    class BasicChickenAI : ArtificialIntelligence
    {
        bool RunBackAndForth = false;

        public BasicChickenAI(Game game) : base(game)
        {

        }

        public override void Init(Character obj)
        {
            base.Init(obj);

            Range = new Vector2f(0, 0);

            LookAtTargetEnabled = false;

            if (Game.Level != null && Game.Level.Mode == GameMode.BaseDefence)
            {
                RunBackAndForth = true;
                IgnoreDamage = true;
                SearchForTarget = false;
                // The destination is 100 units past the farther edge. For example, with a width of
                // 2000 and X 500 it goes to 2100, and from X 1500 it goes to -100.
                SetWaypoint(new Vector2f(Obj.X < Game.Level.Boundaries.Width / 2 ? Game.Level.Boundaries.Width + 100 : -100, Obj.Y));

                (Obj as ZombieChicken).ExplodeOnHitWall = true;
            }
        }

        protected override void OnWaypointReached()
        {
            base.OnWaypointReached();

            // Reaching one side sends it back across, producing the back-and-forth run.
            if (RunBackAndForth)
                SetWaypoint(new Vector2f(Obj.X < Game.Level.Boundaries.Width / 2 ? Game.Level.Boundaries.Width + 100 : -100, Obj.Y));
        }
    }
}
namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// Drives a MapCarriage along a waypoint path, counting progress and reporting the end of the
    /// path; it never takes a target.
    /// </summary>
    class MapCarriageAI : ArtificialIntelligence
    {
        public MapCarriageAI(Game game) : base(game)
        {

        }

        public override void Init(Character obj)
        {
            base.Init(obj);

            SearchForTarget = false;
            AttackTargetWhenInRange = false;

            UseNavNodes = false;
            UpdateMoveAngle = false; //very important, otherwise big issues with physics will arise with flipping
        }

        /// <summary>
        /// Left empty so no target can ever be assigned.
        /// </summary>
        public override void SetTarget(Entity target)
        {

        }

        public override void AddWaypointsToPath(params Vector2f[] points)
        {
            base.AddWaypointsToPath(points);

            // Because UpdateMoveAngle is off, the move angle is set by hand toward the current
            // waypoint whenever the path changes.
            if (HasWaypoint)
                Obj.MoveAngle = (float)Utils.GetAngle(Obj.Position, Waypoint, false);
        }

        protected override void OnWaypointReached()
        {
            // On the last waypoint the carriage is snapped exactly onto it before the base
            // advances the path.
            if (WaypointPath.Count == 0)
                Obj.Position = Waypoint;

            base.OnWaypointReached();

            if (HasWaypoint)
                Obj.MoveAngle = (float)Utils.GetAngle(Obj.Position, Waypoint, false);

            (Obj as MapCarriage).CurrentPathProgress++;

            // CurrentPathProgress rises once per reached waypoint, and ReachedEndOfPath runs only
            // after the final one.
            if (WaypointPath.Count != 0)
                return;

            (Obj as MapCarriage).ReachedEndOfPath();
        }
    }
}
namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// Crusher controller: when angry and the target gets behind it, it charges forward, stops,
    /// waits two seconds, then turns to the closest player and roars.
    /// </summary>
    class CrusherAI : ArtificialIntelligence
    {
        bool WaitTimerOn = false;
        /// <summary>
        /// Seconds accumulated while WaitTimerOn is set; at 2 the timer stops and retargeting
        /// happens.
        /// </summary>
        float WaitTimer = 0;

        public CrusherAI(Game game) : base(game)
        {

        }

        public override void Init(Character obj)
        {
            base.Init(obj);

            RangeIncludesColBox = true;

            Range = new Vector2f(40, 15);
            AttackRange = Range;

            IgnoreDamage = true; //poor aim!

            // Targets are searched for only in base-defence mode.
            SearchForTarget = Game.Level.Mode == GameMode.BaseDefence;

            IgnoreEntityCollWhenOnPath = false;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (WaitTimerOn)
            {
                WaitTimer += dt;

                if (WaitTimer >= 2f)
                {
                    WaitTimerOn = false;
                    WaitTimer = 0;

                    TargetClosestPlayer();

                    if (Target != null)
                    {
                        TurnToTarget();

                        (Obj as Crusher).Roar(true);
                    }
                }
            }

            // Fires when the target is more than 30 units behind its facing, for example facing
            // left (ScaleX -1) at X 1000 with the target at 1100, which sends it to a waypoint at
            // 300. CanMoveLeftAndRight then blocks a repeat until it is cleared again.
            if (!CanMoveLeftAndRight && Target != null && (Obj as Crusher).Angry && ((Obj.ScaleX == -1 && Obj.X < Target.X - 30) || (Obj.ScaleX == 1 && Obj.X > Target.X + 30)))
            {
                SetWaypoint(new Vector2f(Obj.X + 700 * Obj.ScaleX, Obj.Y));

                if (Game.Level.Mode != GameMode.BaseDefence)
                    WaypointRange = new Vector2f(40, 40); //even more lazy

                CanMoveLeftAndRight = true;
            }
        }

        protected override void OnWaypointReached()
        {
            base.OnWaypointReached();

            if (!(Obj as Crusher).Angry)
                return;

            // After the first charge the waypoint tolerance tightens from the lazy 40 to 8.
            WaypointRange = new Vector2f(8, 8); //finally he is defending without flaws!

            WaitTimer = 0; //more poor aim!
            WaitTimerOn = true;

            AttackTargetWhenInRange = false;

            Obj.StopMoving();
            Obj.Velocity = new Vector2f();

            TargetClosestPlayer();

            if (Target != null)
                TurnToTarget();

            // The target is cleared after turning, so the wait timer in Update decides when it
            // retargets.
            Target = null;
        }

        public override bool CanSeeTarget(bool includeColObjects = false)
        {
            if (CanAlwaysSee)
                return true;

            // Calm, not attacking and within rock-throwing range counts as seeing without a
            // line-of-sight test; being angry, attacking or out of range requires CanSee.
            return Target != null && Game.Level != null && (!(Obj.Attack || (Obj as Crusher).Angry || !(Obj as Crusher).InThrowingRockRange) || CanSee(Target.Position, includeColObjects));
        }
    }
}
namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// Node in an undirected navigation graph, with edge lengths stored alongside the links.
    /// </summary>
    class NavNode
    {
        public Vector2f Position = new Vector2f();

        public List<NavNode> Connections = new List<NavNode>();

        /// <summary>
        /// Same index as the matching entry in Connections; both lists must always be changed
        /// together.
        /// </summary>
        public List<float> ConnectionsDistances = new List<float>();

        public static float DistanceDefault = 100000; //don't set higher...it will freeze!

        /// <summary>
        /// Working distance value that ResetDistance restores to DistanceDefault.
        /// </summary>
        public float Distance = DistanceDefault;

        public int Info = 0; //some variable for testing; not used internally

        public NavNode(Vector2f pos = new Vector2f())
        {
            Position = pos;
        }

        /// <summary>
        /// Each side is checked separately, so a half-linked pair is completed without duplicate
        /// entries; the length is computed once and stored on both.
        /// </summary>
        public void ConnectTo(NavNode node)
        {
            float distance = Utils.Distance(Position, node.Position);

            if (Connections.IndexOf(node) == -1)
            {
                Connections.Add(node);
                ConnectionsDistances.Add(distance);
            }

            if (node.Connections.IndexOf(this) == -1)
            {
                node.Connections.Add(this);
                node.ConnectionsDistances.Add(distance);
            }
        }

        public void ConnectTo(params NavNode[] nodes)
        {
            foreach (NavNode node in nodes)
                ConnectTo(node);
        }

        public void DisconnectFrom(NavNode node)
        {
            // Removes by index, so the matching distance entry goes with the connection on both
            // nodes.
            int index = Connections.IndexOf(node);

            if (index != -1)
            {
                Connections.RemoveAt(index);
                ConnectionsDistances.RemoveAt(index);
            }

            index = node.Connections.IndexOf(this);

            if (index != -1)
            {
                node.Connections.RemoveAt(index);
                node.ConnectionsDistances.RemoveAt(index);
            }
        }

        public void DisconnectFrom(params NavNode[] nodes)
        {
            foreach (NavNode node in nodes)
                DisconnectFrom(node);
        }

        public void ResetDistance()
        {
            Distance = DistanceDefault;
        }

        public void DisconnectAll()
        {
            // Each DisconnectFrom shrinks this list, which ends the loop; neighbours lose their
            // back-links too.
            while (Connections.Count > 0)
                DisconnectFrom(Connections[0]);
        }

        /// <summary>
        /// Vector2f is a struct, so a coordinate is changed by building a new vector.
        /// </summary>
        public float X { get { return Position.X; } set { Position = new Vector2f(value, Position.Y); } }
        public float Y { get { return Position.Y; } set { Position = new Vector2f(Position.X, value); } }

        public void SetPosition(float x, float y)
        {
            Position = new Vector2f(x, y);
        }

        public void SetPosition(Vector2f pos)
        {
            Position = pos;
        }

        public void SetPosition(Vector2i pos)
        {
            Position = new Vector2f(pos.X, pos.Y);
        }
    }
}
namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// Rabbit that wanders to random points, picking a new one at random or when a player is near.
    /// </summary>
    class RabbitAI : ArtificialIntelligence
    {
        /// <summary>
        /// The upper bound of the random roll in Tick; a larger value makes spontaneous re-picks
        /// rarer.
        /// </summary>
        public int RndValue = 19;

        public RabbitAI(Game game) : base(game)
        {

        }

        public override void Init(Character obj)
        {
            base.Init(obj);

            SearchForTarget = false;

            WaypointRange = new Vector2f(20, 20);

            SetRandomWayPoint();
        }

        protected override void Tick()
        {
            base.Tick();

            if (Utils.RandomInt(0, RndValue) == 0)
            {
                SetRandomWayPoint();
                return;
            }

            for (int i = 0; i < Game.Players.Count; i++)
            {
                // Skips missing players and any beyond 200 units vertically or 350 horizontally;
                // the first player inside that box triggers a new waypoint.
                if (!(Game.Players[i] != null && Game.Players[i].Character != null && !(Math.Abs(Obj.Position.Y - Game.Players[i].Character.Position.Y) > 200) && Math.Abs(Obj.Position.X - Game.Players[i].Character.Position.X) <= 350))
                    continue;

                SetRandomWayPoint();
                return;
            }
        }

        public void SetRandomWayPoint()
        {
            // The point is drawn uniformly inside the level boundaries, with an 80-unit margin on
            // every side.
            SetWaypoint(new Vector2f(Utils.RandomInt(Game.Level.Boundaries.Left + 80, Game.Level.Boundaries.Left + Game.Level.Boundaries.Width - 80),
                                     Utils.RandomInt(Game.Level.Boundaries.Top + 80, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 80)));
        }
    }
}
