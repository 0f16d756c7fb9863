/*
 * Drives a wizard enemy. Init sets the base AI's ranges and flags, and Update runs only while the
 * wizard is visible and its Teleporting value is -1. A countdown switches between charging a green
 * spell blast at a point near the closest player and releasing it, with a random wait after each
 * step. Separately, a hand blast starts charging whenever the base AI reports an attack and a
 * target.
 */
using System;
using TALBETRA.Entities.Characters;
using TALBETRA.Levels;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using SFML;
using Sentry;

namespace TALBETRA.Entities.AI
{
    class WizardAI : ArtificialIntelligence
    {
        /// <summary>
        /// Seconds until the next charge or release; the first one comes 4 seconds after updates
        /// begin.
        /// </summary>
        private float ZombieSpawningTimer = 4;
        public bool AimFarAhead = false;

        public WizardAI(Game game) : base(game) { }

        public override void Init(Character obj)
        {
            base.Init(obj);
            this.Range = new Vector2f(600, 300);
            this.AttackRange = new Vector2f(960, 400);
            this.SetAttackGap(2.5f);
            this.FaceTarget = false;
            this.UseNavNodes = false;
            this.IgnoreDamage = true;
            this.CanAlwaysSee = true;
        }

        public override void Update(float dt)
        {
            if (Obj != null && Obj.Visible && (Obj as Wizard).Teleporting == -1)
            {
                base.Update(dt);
                if (ZombieSpawningTimer > 0)
                {
                    ZombieSpawningTimer -= dt;
                    // While the portal of a ParliamentBuilding level is in state 1, no new spell
                    // is charged or released; the timer waits one frame at a time until it ends.
                    if (ZombieSpawningTimer <= 0 && !(Game.Level is ParliamentBuilding && (Game.Level as ParliamentBuilding).Portal.State == 1))
                    {
                        // If a spell is already charging, this branch releases it instead of
                        // charging a new one.
                        ZombieSpawningTimer = 0;
                        if (!(Obj as Wizard).ChargingSpellBlastGreen)
                        {
                            // The next release comes 1.0 to 4.0 seconds after this charge, for
                            // example RandomInt 25 gives 2.5.
                            ZombieSpawningTimer = Utils.RandomInt(10, 40) / 10f;
                            Vector2f p;
                            var target = GetClosestPlayer(false, false);
                            if (target == null)
                                p=Utils.GetPointInsideBounds(Game.Level.Boundaries);
                            else if (AimFarAhead)
                                p = new Vector2f(target.X + Utils.RandomInt(1200, 2000), target.Y + Utils.RandomInt(-100, 100));
                            else
                                p = new Vector2f(target.X + (Utils.RandomInt(80,200)* target.ScaleX), target.Y + Utils.RandomInt(-100, 100));
                            (Obj as Wizard).ChargeSpellBlast(p, default(Vector2f), true);
                        }
                        else
                        {
                            (Obj as Wizard).ReleaseSpellBlastGreen(true);
                            // After a release, far-ahead aiming waits 0.5 to 2 seconds and normal
                            // aiming waits 3 to 6.
                            if (AimFarAhead)
                                ZombieSpawningTimer = Utils.RandomInt(5, 20) / 10f;
                            else
                                ZombieSpawningTimer = Utils.RandomInt(30, 60) / 10f;
                        }
                    }
                    else if (ZombieSpawningTimer <= 0)
                        ZombieSpawningTimer = dt;
                }
                // Runs every frame apart from the spell timer.
                if (Obj.Attack && HasTarget())
                {
                    (Obj as Wizard).HandBlast.StartCharging();
                }
            }
        }
    }
}
