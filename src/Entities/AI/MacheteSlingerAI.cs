/*
 * Controls a MacheteSlinger that moves without nav nodes and always sees its target. On finishing
 * a waypoint path it either queues a bat spew or starts fleeing.
 */
using System;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.AI
{
    class MacheteSlingerAI : ArtificialIntelligence
    {
        public MacheteSlingerAI(Game game) : base(game) { }


        public override void Init(Character obj)
        {
            base.Init(obj);
            Range = new SFML.System.Vector2f(100, 30);
            AttackRange = new SFML.System.Vector2f(130, 40);
            WaypointRange = new SFML.System.Vector2f(40, 40);
            RangeIncludesColBox = true;
            IgnoreDamage = true;
            UseNavNodes = false;
            CanAlwaysSee = true;
            LookAtTargetEnabled = false;
        }

        protected override void OnWaypointReached()
        {
            base.OnWaypointReached();

            // Acts only once the whole path is done. When running back out it queues a bat spew;
            // when fleeing and able to move it stops taking damage and starts the flee timer.
            if (HasWaypoint) return;

            if ((Obj as MacheteSlinger).RunningBackOut && !(Obj as MacheteSlinger).SpewBats) (Obj as MacheteSlinger).SpewBatsNext();
            else if ((Obj as MacheteSlinger).Fleeing && Obj.CanMove && !(Obj as MacheteSlinger).SpewBats)
            {
                Obj.CanTakeDamage = false;
                (Obj as MacheteSlinger).FleeTimerStart();
            }
        }

        /// <summary>
        /// Any new target, including null, clears SpewBats.
        /// </summary>
        public override void SetTarget(Entity target)
        {
            base.SetTarget(target);

            (Obj as MacheteSlinger).SpewBats = false;
        }
    }
}
