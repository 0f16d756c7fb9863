using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Levels;

namespace TALBETRA.Entities.AI
{
    /// <summary>
    /// Drives a character that no one controls: picks a target, walks to it (keeping within Range)
    /// or along a path of waypoints, faces it and sets the character's Attack flag when the target
    /// is within AttackRange. It is also the default AI (Character.SetDefaultAI); the *AI classes
    /// tune its settings and hook Tick, OnWaypointReached, CheckAttack and the rest.
    /// </summary>
    class ArtificialIntelligence
    {
        public Game Game;

        // The character driven
        public Character Obj;

        // --- Target ---
        public Entity Target;
        // Entity watched when there is no target (the last target)
        public Entity LookAtTarget;
        public bool SearchForTarget = true;
        public bool SearchForTargetOnlyWhenOnScreen = false;
        // Horizontal distance from the camera centre that counts as on screen (-1: the camera view)
        public float OnScreenDist = -1;
        // Targets this much further than the closest one may be picked instead, at random
        public int RngCloseTargets = 0;
        public bool IgnoreDummyTargets = false;
        public bool CanTargetBlocks = true;
        // Taking damage makes the attacker the target unless this is set
        public bool IgnoreDamage = false;
        public bool CanAlwaysSee = false;
        public bool FaceTarget = true;
        public bool LookAtTargetEnabled = true;
        // Non-zero while kicking at a base wall (the character sets it on running into the wall):
        // the target is kept until it changes or is destroyed, and is attacked unseen
        public int AttackingWall = 0;

        // --- Movement ---
        // How close to the target to get, and how close a waypoint counts as reached
        public Vector2f Range = new Vector2f(100, 30);
        public Vector2f WaypointRange = new Vector2f(20, 20);
        // Range and AttackRange are measured between the collision boxes rather than the centres
        public bool RangeIncludesColBox = false;
        public bool DefaultMovement = true;
        public bool CanMoveLeftAndRight = true;
        public bool MoveWhenInAttackRange = true;
        public bool UpdateMoveAngle = true;
        // Hold the vertical position until this close to the target (0: always move vertically)
        public int DontMoveOnYAxisUntilDistance = 0;
        // Set by the character while it is being stopped at the target or waypoint
        public bool ForcedStop = false;

        // --- Waypoints ---
        // The path: the current waypoint first, then the rest
        public List<Vector2f> WaypointPath = new List<Vector2f>();
        public Vector2f Waypoint;
        public bool HasWaypoint = false;
        public bool StopAtWaypoints = false;
        public bool WayPointsLoop = false;
        public bool OnlyMoveToWaypoints = false;
        public bool FindTargetOnWaypointsEnd = false;
        public bool GoToPrevTargetAfterWaypoints = false;
        public bool UseNavNodes = true;
        public bool IgnoreEntityCollWhenOnPath = true;
        Entity PrevTarget;
        bool OnNavPath = false;
        bool SavedIgnoreEntityCollision = false;

        // --- Walking in from outside the level ---
        public bool WalkingIntoMap = false;
        // Walked in, it comes for the closest player as one added inside does, unless a caller
        // has cleared its target meanwhile
        bool TargetWhenWalkedIn = false;

        // --- Attacking ---
        // How close the target must be to attack; across no wider than Range, so a character that
        // stops at Range (a zombie, 80 to 100 away) attacks from where its blow reaches
        public Vector2f AttackRange = new Vector2f(100, 70);
        public bool AttackTargetWhenInRange = true;
        public bool AttackCheckOnUpdate = true;
        public bool ForceAttackNextFrame = false;
        public float AttackGap = 0;
        public float AttackGapTimer = 0;
        public bool AttackGapTimerRunning = false;

        // --- Tick (the slower decisions) ---
        public float TickGap = 0.25f;
        float TickTimer = 0;

        public ArtificialIntelligence(Game game)
        {
            Game = game;
        }

        public virtual void Init(Character obj)
        {
            Obj = obj;
            // Spread the ticks of AIs made together
            TickTimer = Utils.RandomInt(0, 100) / 100f * TickGap;
        }

        public virtual void Deinit()
        {
            EndNavPath();
            Target = null;
            LookAtTarget = null;
            PrevTarget = null;
            Obj = null;
        }

        // Called when the character is added to a layer. It comes for the closest player even
        // when it does not search for targets itself (bats; callers clear this target to hold one)
        public virtual void OnObjAdded()
        {
            // (a spawn from below the level is marked walking in by its spawner)
            if (WalkingIntoMap || Game.Level != null && !Obj.IgnoreLevelBoundaries &&
                (Obj.X < Game.Level.Boundaries.Left || Obj.X > Game.Level.Boundaries.Left + Game.Level.Boundaries.Width))
                WalkingIntoMap = TargetWhenWalkedIn = true;
            else
                TargetClosestPlayer();
        }

        public virtual void Update(float dt)
        {
            if (Obj == null || Obj.IsDead())
                return;

            if (AttackGapTimerRunning)
            {
                AttackGapTimer -= dt;
                if (AttackGapTimer <= 0)
                {
                    AttackGapTimer = 0;
                    AttackGapTimerRunning = false;
                    Obj.CanAttack = true;
                }
            }

            TickTimer -= dt;
            if (TickTimer <= 0)
            {
                TickTimer = TickGap;
                Tick();
            }

            if (WalkingIntoMap)
            {
                WalkIntoMap();
                return;
            }

            if (DefaultMovement && Obj.CanMove)
                Move();

            if (FaceTarget && Target != null && !Obj.Attacking)
                TurnToTarget();
            else if (LookAtTargetEnabled && Target == null && LookAtTarget != null && !Obj.IsMoving())
                TurnToTarget(LookAtTarget);

            if (ForceAttackNextFrame)
                ForceAttackNextFrame = false;
            else if (AttackCheckOnUpdate && AttackTargetWhenInRange)
                CheckAttack();
        }

        // The slower decisions, every TickGap seconds: looking for a target, finding a way round walls
        protected virtual void Tick()
        {
            if (Obj == null || Obj.IsDead() || WalkingIntoMap || Game.Level == null)
                return;

            if (SearchForTarget && !(AttackingWall != 0 && Target is BaseObject && !(Target as BaseObject).IsDead()) && (!SearchForTargetOnlyWhenOnScreen || OnScreen()))
                TargetClosestPlayer();

            // The way to a base object leads up to the object itself, into its wall
            if (UseNavNodes && Target != null && !HasWaypoint && !OnlyMoveToWaypoints && Game.Level.NavNodes != null && Game.Level.NavNodes.Count != 0 && !CanSeeTarget())
                CalculatePathTo(Target.Position, Target is BaseObject);
        }

        bool OnScreen()
        {
            if (OnScreenDist < 0)
                return Game.Camera.InView(Obj.Position);
            return Math.Abs(Obj.X - (Game.Camera.Left + Game.Camera.Width / 2)) <= OnScreenDist;
        }

        // --- Target ---

        public virtual void SetTarget(Entity target)
        {
            if (target == null)
                TargetWhenWalkedIn = false;
            if (target != Target)
            {
                AttackingWall = 0;
                // A patrol gives way to a new target
                if (target != null && WayPointsLoop)
                {
                    WayPointsLoop = false;
                    RemoveWaypoints(false);
                }
            }
            if (Target != null && target == null)
                PrevTarget = Target;
            Target = target;
            // Only an AI that searches keeps a look-at target: one that does not is held by its
            // callers clearing the target (the Surgeon leapt at it from his table, while fleeing
            // and while turning angry)
            if (target != null && SearchForTarget)
                LookAtTarget = target;
        }

        public bool HasTarget()
        {
            return Target != null;
        }

        public void TargetClosestPlayer(bool mustSee = true)
        {
            Entity target = GetClosestPlayer(mustSee, true);
            if (target != Target)
                SetTarget(target);
        }

        /// <summary>
        /// The closest entity this AI fights: for the players' side (Team 1) the enemies in the
        /// level; for the others the players and, when includeOthers is set, the AI survivors,
        /// dummies and (in base defence) base blocks. mustSee leaves out what cannot be seen.
        /// </summary>
        public Entity GetClosestPlayer(bool mustSee = true, bool includeOthers = true)
        {
            List<Entity> targets = new List<Entity>();
            List<float> distances = new List<float>();
            float closest = -1;

            foreach (Entity target in PossibleTargets(includeOthers))
            {
                // A base object is part of the level's walls (BaseDefenceLevel.UpdateBaseCollision),
                // so no line reaches it: it counts as seen
                if (mustSee && !CanAlwaysSee && !(target is BaseObject) && !CanSee(target.Position))
                    continue;
                float distance = Utils.Distance(Obj.Position, target.Position);
                targets.Add(target);
                distances.Add(distance);
                if (closest == -1 || distance < closest)
                    closest = distance;
            }

            if (targets.Count == 0)
                return null;

            // Pick among those within RngCloseTargets of the closest (only the closest when 0)
            List<Entity> close = new List<Entity>();
            for (int i = 0; i < targets.Count; i++)
                if (distances[i] <= closest + RngCloseTargets)
                    close.Add(targets[i]);
            return close[Utils.RandomInt(0, close.Count - 1)];
        }

        IEnumerable<Entity> PossibleTargets(bool includeOthers)
        {
            if (Game.Level == null)
                yield break;

            if (Obj.Team == 1)
            {
                foreach (CollisionEntity e in Game.Level.CollisionList)
                    if (e is Character && e != Obj && (e as Character).Team != 1 && !(e as Character).IsPlayer() && !(e as Character).IsDead() && (e as Character).CanTakeDamage)
                        yield return e;
                yield break;
            }

            for (int i = 0; i < Game.Players.Count; i++)
                if (Game.Players[i] != null && Game.Players[i].Character != null && Game.Players[i].LevelID == Game.Level.ID && !Game.Players[i].Character.IsDead())
                    yield return Game.Players[i].Character;

            if (!includeOthers)
                yield break;

            foreach (PhysicalEntity survivor in Game.AISurvivors)
                if (survivor != null && !survivor.IsDead() && survivor.CanTakeDamage && !(IgnoreDummyTargets && survivor is Dummy))
                    yield return survivor;

            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                foreach (CollisionEntity e in Game.Level.CollisionList)
                {
                    if (e is BaseObject && CanTargetBlocks && (e as BaseObject).Team == 1 && (e as BaseObject).CanTakeDamage && !(e as BaseObject).IsDead())
                        yield return e;
                    else if (e is BaseDummy && !IgnoreDummyTargets && !(e as BaseDummy).IsDead())
                        yield return e;
                }
            }
        }

        public virtual bool CanSeeTarget(bool includeColObjects = false)
        {
            if (CanAlwaysSee)
                return true;
            return Target != null && Game.Level != null && CanSee(Target.Position, includeColObjects);
        }

        public bool CanSee(Vector2f pos, bool includeColObjects = false)
        {
            return Game.Level.CanSee(Obj.Position, pos, includeColObjects);
        }

        // Turns the character to face target (the current target when null)
        public void TurnToTarget(Entity target = null)
        {
            if (target == null)
                target = Target;
            if (target == null || Obj == null)
                return;
            if ((target.X < Obj.X && Obj.ScaleX > 0) || (target.X > Obj.X && Obj.ScaleX < 0))
                Obj.ScaleX = -Obj.ScaleX;
        }

        public virtual void OnDamaged(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            if (IgnoreDamage || Obj == null || sourceObject == Obj || !(sourceObject is PhysicalEntity) || (sourceObject as PhysicalEntity).IsDead())
                return;

            // Only what this AI fights back against
            if (Obj.Team == 1 ? (sourceObject as PhysicalEntity).Team != 1 : ((sourceObject is Character && (sourceObject as Character).IsPlayer()) || (sourceObject as PhysicalEntity).Team == 1))
                SetTarget(sourceObject as Entity);
        }

        // The character ran into an entity: a base block in the way becomes the target
        public virtual void HitEntity(CollisionEntity entity)
        {
            if (CanTargetBlocks && entity is BaseObject && (entity as BaseObject).Team == 1 && (entity as BaseObject).CanTakeDamage && !(entity as BaseObject).IsDead() && !(Target is BaseObject))
                SetTarget(entity);
        }

        // --- Movement ---

        // Where the character is heading: the waypoint, else the target
        public Vector2f GetTarget()
        {
            if (HasWaypoint)
                return Waypoint;
            return Target != null ? Target.Position : Obj.Position;
        }

        // How close to GetTarget() the character stops
        public Vector2f GetRange()
        {
            if (HasWaypoint)
                return WaypointRange;
            return RangeWithColBox(Range);
        }

        Vector2f RangeWithColBox(Vector2f range)
        {
            if (RangeIncludesColBox && Target != null)
                range += ColBoxHalfSize(Obj) + ColBoxHalfSize(Target);
            return range;
        }

        static Vector2f ColBoxHalfSize(Entity entity)
        {
            if (entity is CollisionEntity && (entity as CollisionEntity).Collision_Body is RectangleShape)
                return ((entity as CollisionEntity).Collision_Body as RectangleShape).Size / 2f;
            return new Vector2f();
        }

        protected bool InAttackRange()
        {
            if (Target == null)
                return false;
            Vector2f range = RangeWithColBox(AttackRange);
            return Math.Abs(Target.X - Obj.X) <= range.X && Math.Abs(Target.Y - Obj.Y) <= range.Y;
        }

        void Move()
        {
            Vector2f dest;
            Vector2f range = GetRange();

            if (HasWaypoint)
            {
                dest = Waypoint;
                if (Math.Abs(dest.X - Obj.X) <= range.X && Math.Abs(dest.Y - Obj.Y) <= range.Y)
                {
                    if (WaypointPath.Count != 0)
                        WaypointPath.RemoveAt(0);
                    if (WayPointsLoop)
                        WaypointPath.Add(dest);
                    OnWaypointReached();
                    if (!HasWaypoint && (Target == null || OnlyMoveToWaypoints))
                        Obj.StopMoving();
                    return;
                }
            }
            else if (Target != null && !OnlyMoveToWaypoints)
            {
                dest = Target.Position;
                if (!MoveWhenInAttackRange && InAttackRange())
                {
                    Obj.StopMoving();
                    return;
                }
            }
            else
                return;

            float dx = dest.X - Obj.X, dy = dest.Y - Obj.Y;
            bool moveX = CanMoveLeftAndRight && Math.Abs(dx) > range.X;
            bool moveY = Math.Abs(dy) > range.Y && !(!HasWaypoint && DontMoveOnYAxisUntilDistance > 0 && Utils.Distance(Obj.Position, dest) > DontMoveOnYAxisUntilDistance);

            // Without left and right steering the character runs on the way it runs (the
            // Crusher's charge, locked on his target, runs up to it or past it)
            if (CanMoveLeftAndRight)
            {
                Obj.MoveLeft = moveX && dx < 0;
                Obj.MoveRight = moveX && dx > 0;
            }
            Obj.MoveUp = moveY && dy < 0;
            Obj.MoveDown = moveY && dy > 0;

            if (UpdateMoveAngle && (moveX || moveY))
                Obj.MoveAngle = (float)Math.Atan2(moveY ? dy : 0, moveX ? dx : 0);
        }

        void WalkIntoMap()
        {
            FloatRect bounds = Game.Level.Boundaries;
            // Inside once a little past the edge
            if (Obj.X >= bounds.Left + 40 && Obj.X <= bounds.Left + bounds.Width - 40 && Obj.Y <= bounds.Top + bounds.Height - 10)
            {
                WalkingIntoMap = false;
                Obj.StopMoving();
                WalkedIntoMap();
                return;
            }
            Obj.MoveLeft = Obj.X > bounds.Left + bounds.Width - 40;
            Obj.MoveRight = Obj.X < bounds.Left + 40;
            Obj.MoveUp = Obj.Y > bounds.Top + bounds.Height - 10;
            Obj.MoveDown = false;
            if (UpdateMoveAngle)
                Obj.MoveAngle = (float)Math.Atan2(Obj.MoveUp ? -1 : 0, Obj.MoveRight ? 1 : Obj.MoveLeft ? -1 : 0);
        }

        // The character has walked in from outside the level
        protected virtual void WalkedIntoMap()
        {
            if (SearchForTarget || TargetWhenWalkedIn)
                TargetClosestPlayer();
        }

        // --- Waypoints ---

        public void SetWaypoint(Vector2f pos)
        {
            RemoveWaypoints(false);
            AddWaypointToPath(pos);
        }

        public void AddWaypointToPath(Vector2f pos)
        {
            AddWaypointsToPath(pos);
        }

        public virtual void AddWaypointsToPath(params Vector2f[] points)
        {
            WaypointPath.AddRange(points);
            if (!HasWaypoint && WaypointPath.Count != 0)
            {
                Waypoint = WaypointPath[0];
                HasWaypoint = true;
            }
        }

        public void RemoveWaypoints(bool stopMoving = true)
        {
            WaypointPath.Clear();
            HasWaypoint = false;
            EndNavPath();
            if (stopMoving && Obj != null)
                Obj.StopMoving();
        }

        // The current waypoint was reached (it is already off WaypointPath): go on to the next
        protected virtual void OnWaypointReached()
        {
            if (WaypointPath.Count != 0)
            {
                Waypoint = WaypointPath[0];
                return;
            }

            HasWaypoint = false;
            EndNavPath();

            if (GoToPrevTargetAfterWaypoints && Target == null && PrevTarget != null && !(PrevTarget is PhysicalEntity && (PrevTarget as PhysicalEntity).IsDead()))
                SetTarget(PrevTarget);
            if (FindTargetOnWaypointsEnd)
                TargetClosestPlayer();
        }

        /// <summary>
        /// Finds the shortest way along the level's nav nodes from the character to pos and makes
        /// it the path. endAtPos adds pos itself as the last waypoint.
        /// </summary>
        public void CalculatePathTo(Vector2f pos, bool endAtPos)
        {
            List<NavNode> nodes = Game.Level.NavNodes;
            if (nodes == null || nodes.Count == 0)
            {
                if (endAtPos)
                    SetWaypoint(pos);
                return;
            }

            NavNode start = ClosestNavNode(Obj.Position, true), end = ClosestNavNode(pos, false);
            if (start == null || end == null)
                return;

            // Dijkstra from the end node, so each node's Distance is its distance to the end
            foreach (NavNode node in nodes)
                node.ResetDistance();
            end.Distance = 0;
            List<NavNode> open = new List<NavNode>() { end };
            while (open.Count != 0)
            {
                NavNode current = open[0];
                foreach (NavNode node in open)
                    if (node.Distance < current.Distance)
                        current = node;
                open.Remove(current);
                if (current == start)
                    break;
                for (int i = 0; i < current.Connections.Count; i++)
                {
                    float distance = current.Distance + current.ConnectionsDistances[i];
                    if (distance < current.Connections[i].Distance)
                    {
                        if (current.Connections[i].Distance == NavNode.DistanceDefault)
                            open.Add(current.Connections[i]);
                        current.Connections[i].Distance = distance;
                    }
                }
            }
            if (start.Distance == NavNode.DistanceDefault)
                return; // no way there

            // Walk down the distances from the start node to the end node
            List<Vector2f> path = new List<Vector2f>() { start.Position };
            NavNode at = start;
            while (at != end)
            {
                NavNode next = null;
                float best = 0;
                for (int i = 0; i < at.Connections.Count; i++)
                {
                    float distance = at.Connections[i].Distance + at.ConnectionsDistances[i];
                    if (next == null || distance < best)
                    {
                        next = at.Connections[i];
                        best = distance;
                    }
                }
                if (next == null || next.Distance >= at.Distance)
                    break;
                path.Add(next.Position);
                at = next;
            }
            if (endAtPos)
                path.Add(pos);

            RemoveWaypoints(false);
            AddWaypointsToPath(path.ToArray());
            OnNavPath = true;
            if (IgnoreEntityCollWhenOnPath)
            {
                SavedIgnoreEntityCollision = Obj.IgnoreEntityCollision;
                Obj.IgnoreEntityCollision = true;
            }
        }

        NavNode ClosestNavNode(Vector2f pos, bool mustSee)
        {
            NavNode closest = null, closestSeen = null;
            float distance = 0, distanceSeen = 0;
            foreach (NavNode node in Game.Level.NavNodes)
            {
                if (node.Connections.Count == 0)
                    continue;
                float d = Utils.Distance(pos, node.Position);
                if (closest == null || d < distance)
                {
                    closest = node;
                    distance = d;
                }
                if (mustSee && (closestSeen == null || d < distanceSeen) && Game.Level.CanSee(pos, node.Position))
                {
                    closestSeen = node;
                    distanceSeen = d;
                }
            }
            return closestSeen ?? closest;
        }

        void EndNavPath()
        {
            if (!OnNavPath)
                return;
            OnNavPath = false;
            if (IgnoreEntityCollWhenOnPath && Obj != null)
                Obj.IgnoreEntityCollision = SavedIgnoreEntityCollision;
        }

        // --- Attacking ---

        // Sets the character's Attack flag while the target is within AttackRange and in sight (or
        // is the base wall being kicked); each attack is followed by AttackGap seconds in which the
        // character cannot attack.
        protected virtual void CheckAttack()
        {
            if (Target != null && Obj.CanAttack && InAttackRange() && (AttackingWall != 0 || CanSeeTarget()))
            {
                Obj.Attack = true;
                if (!AttackGapTimerRunning && AttackGap != 0)
                {
                    Obj.CanAttack = false;
                    AttackGapTimer = AttackGap;
                    AttackGapTimerRunning = true;
                }
            }
            else
                Obj.Attack = false;
        }

        public void SetAttackGap(float gap)
        {
            AttackGap = gap;
        }

        // Starts the gap after an attack now, lasting time seconds
        public void ForceAttackGapTimer(float time)
        {
            Obj.CanAttack = false;
            AttackGapTimer = time;
            AttackGapTimerRunning = true;
        }
    }
}
