/*
 * Drives the Goliath. Init sets its ranges and flags. Each Tick, when it is idle, hurt and other
 * enemies are present, it eats the first living zombie in front of it within a 300 by 80 box;
 * otherwise it runs the attack check itself.
 */
using System;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Entities.AI
{
    class GoliathAI : ArtificialIntelligence
    {
        public GoliathAI(Game game) : base(game) { }

        public override void Init(Character obj)
        {
            base.Init(obj);

            Range = new SFML.System.Vector2f(300, 80);
            AttackRange = new SFML.System.Vector2f(320, 142);
            TickGap = 0.5f;
            AttackCheckOnUpdate = false;
            IgnoreDamage = true;
            UseNavNodes = false;
            CanAlwaysSee = true;
        }
        protected override void Tick()
        {
            base.Tick();

            if (Obj.IsDead()) return;


            // Eating needs more than one enemy alive and at least 30000 health lost; with
            // HealthMax 100000, Health must be 70000 or less.
            if (!(Obj as Goliath).Attacking && !(Obj as Goliath).IsEating() && !(Obj as Goliath).Running && !(Obj as Goliath).NeedsToSpitOut && Game.AIManager != null && Game.AIManager.EnemyCount > 1 && Obj.Health <= Obj.HealthMax - 30000)
            {
                for (int i = 0; i < Game.Level.CollisionList.Count; i++)
                {
                    DisplayObject n = Game.Level.CollisionList[i];
                    // ScaleX 1 admits only zombies at or right of the Goliath, ScaleX -1 only
                    // those at or left of it.
                    if (n is Zombie && !(n as Character).IsDead() && Math.Abs(Obj.X - n.X) <= 300 && Math.Abs(Obj.Y - n.Y) <= 80 && (Obj.ScaleX != 1 || n.X >= Obj.X) && (Obj.ScaleX != -1 || n.X <= Obj.X))
                    {
                        (Obj as Goliath).EatCharacter(n as Character, true);
                        // Returning here skips CheckAttack for this tick.
                        return;
                    }
                }
            }

            if (!AttackCheckOnUpdate) CheckAttack();
        }

        public void ThrewCrate()
        {

        }
    }
}
