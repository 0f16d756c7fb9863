/*
 * Drives a Rupert on team 1. Each frame it sets shooting, melee attack and facing from the current
 * target. Every half-second tick it re-rolls the follow range, picks or drops the target
 * (preferring the ParliamentBuilding Wizard), and may trigger a leap.
 */
using SFML.System;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;

namespace TALBETRA.Entities.AI
{
    class SurvivorAI : ArtificialIntelligence
    {
        public SurvivorAI(Game game) : base(game)
        {
        }

        public override void Init(Character obj)
        {
            base.Init(obj);

            Range = new Vector2f(600, 300);
            AttackRange = new Vector2f(1900, 1000);

            // Targets are set here through SetTarget in Tick, OnDamaged and WalkedIntoMap.
            AttackCheckOnUpdate = false;
            FaceTarget = false;
            SearchForTarget = false;

            Obj.Team = 1;

            TickGap = 0.5f;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (WalkingIntoMap)
                return;

            // The casts to Rupert assume the controlled character is a Rupert.
            Rupert r = Obj as Rupert;

            r.Shoot = Target != null && Target.Model.Visible && !(Obj as Rupert).Weapon.Reloading
                   && Utils.RandomInt(0, 3) == 1 && this.Game.Camera.InView(Obj.Position);

            // Melee needs the target within 100 horizontally and 60 vertically, and never applies
            // to the Wizard. For example, dx 80 and dy 40 attacks.
            Obj.Attack = Target != null && !(Target is Wizard)
                      && System.Math.Abs(Target.X - Obj.X) < 100
                      && System.Math.Abs(Target.Y - Obj.Y) < 60;

            // A target on the left with ScaleX 1, or on the right with -1, flips the character to
            // face it.
            if (Obj.Attack && !(Obj as Rupert).Leaping && ((Target.X < Obj.X && Obj.ScaleX == 1) || (Target.X > Obj.X && Obj.ScaleX == -1)))
                Obj.ScaleX *= -1;
        }

        protected override void Tick()
        {
            base.Tick();

            Range = new Vector2f(Utils.RandomInt(300, 800), Utils.RandomInt(100, 500));

            if (!WalkingIntoMap && !HasTarget() && Game.Level is ParliamentBuilding && !(Game.Level as ParliamentBuilding).Wizard.IsDead())
                SetTarget((Game.Level as ParliamentBuilding).Wizard);
            else if (Target != null && (Target as PhysicalEntity).IsDead())
                SetTarget(null);


            // Because && binds tighter than ||, frames 11/13 with a passing roll, or a separate
            // rare roll, can leap. Frame 4 always blocks it.
            if (((Obj.Model.CurrentFrame == 13 || Obj.Model.CurrentFrame == 11) && Utils.RandomInt(0, 3) != 0 || Utils.RandomInt(1, 15) == 1)
                && Obj.Model.CurrentFrame != 4 && (Obj.CanMove || (Obj as Rupert).Leaping))
                (Obj as Rupert).Leap = true;
        }

        public override void OnDamaged(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            base.OnDamaged(amount, damageType, sourceObject, hitObject);

            // The attacker replaces a missing, hidden or dead target, or the current one by a
            // random roll.
            if (!WalkingIntoMap && sourceObject is Entity && (Target == null || !Target.Model.Visible || (Target as PhysicalEntity).IsDead() || Utils.RandomInt(0, 5) == 0))
                SetTarget(sourceObject as Entity);
        }

        protected override void WalkedIntoMap()
        {
            base.WalkedIntoMap();

            if (Game.Level is ParliamentBuilding && (Game.Level as ParliamentBuilding).Wizard != null)
                SetTarget((Game.Level as ParliamentBuilding).Wizard);
        }
    }
}
