/*
 * Defines the Hugger enemy: the constructor loads its animated sprite, sizes its collision boxes
 * (a narrower base box in base-defence mode), gives it 100000 health and a one-hit melee weapon,
 * and sets it to stay after death and to ignore level collision and side boundaries. SetDefaultAI
 * attaches a HuggerAI. SetDifficulty later rescales health and melee damage by zone, an extra
 * multiplier and the Antlers flag, then refills health.
 */
using System;
using SFML.Window;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.AI;
using TALBETRA.Weapons;

namespace TALBETRA.Entities.Characters
{
    partial class Hugger : Character
    {
        #region [=== VARIABLES ===]
            #region -- public --
            public MeleeWeapon Melee;
            #endregion

            #region -- private -- 
                /// <summary>
                /// Animation indices for Model.GotoAndStop; the constructor starts the model on
                /// ANIM_IDLE.
                /// </summary>
                private const int ANIM_IDLE = 1;
                private const int ANIM_WALK = 2;
                private const int ANIM_RUN = 3;
                private const int ANIM_ATTACK = 4;
                private const int ANIM_HIT = 5;
                private const int ANIM_HIT_RUN = 6;
                private const int ANIM_ROAR = 7;
                private const int ANIM_PUSHED_OFF_DEATH = 8;

                private const int NET_PUSH_OFF = 20;
                private const int NET_POUNCE_PLAYER = 21;
                private const int NET_STOP_RUNNING = 22;

                private Entity OnPlayer = null;
                private bool _Running = false;
                private bool _Angry = false;
                private uint DamageCount = 0;

                public bool Antlers = false;

                bool PlaySFXThisFrame = false;
            #endregion
        #endregion

        #region [=== CONSTRUCTORS ===]
        public Hugger(Game game) : base(game, Display.Graphics.GetAnimatedSprite(game, "character/hugger/hugger.xml"))
        {
            this.SpawnType = ObjectSpawnType.Character_Hugger;

            // Set Anim to Idle
            this.Model.GotoAndStop(ANIM_IDLE);

            // Set Collision Box
            this.Collision_Body = new RectangleShape(new Vector2f(80, 145));
            // With the origin 40 across and 140 down the 80x145 box, the body is anchored near its
            // bottom centre rather than its top-left corner.
            this.Collision_Body.Origin = new Vector2f(40, 140);
            if(this.Game.Level.Mode == Levels.GameMode.BaseDefence)
            {
                this.Collision_Base = new RectangleShape(new Vector2f(50, 20));
                this.Collision_Base.Origin = new Vector2f(25, 15);
            }
            else
            {
                this.Collision_Base = new RectangleShape(new Vector2f(80, 20));
                this.Collision_Base.Origin = new Vector2f(40, 15);
            }

            // Setup Health Bar
            this.HealthMax = 100000;
            this.Health = this.HealthMax;

            // Setup Melee Attack
            this.Melee = new MeleeWeapon(this.Game, this)
            {
                Damage = 2000,
                Reach = 110,
                BackReach = 5,
                HitMax = new MinMax(1),
                VerticalReach = 0.95f,
                SoundEffects_Hit = Assets.Sounds_Hit_Sharp
            };

            // Set Entity Info
            this.RemoveOnDeath = false;
            this.IgnoreLevelCollision = true;
            this.IgnoreLevelBoundariesSide = true;
            this.Running = false;
        }
        #endregion

        #region [=== METHODS ===]
            public override void SetDefaultAI()
            {
                this.SetAI(new HuggerAI(this.Game));
            }

            /// <summary>
            /// Antlers is read here, so set it before calling; the call also resets Health to the
            /// new maximum.
            /// </summary>
            public void SetDifficulty(int zoneID, float additionalMulti = 1)
            {
                if(zoneID <= 3)
                {
                    this.HealthMax = 80000;
                    this.Melee.Damage = 1500;
                }
                else if(zoneID <= 4)
                {
                    this.HealthMax = 90000;
                    this.Melee.Damage = 1500;
                }
                else
                {
                    this.HealthMax = 100000;
                    this.Melee.Damage = 2000;
                }

                // Multipliers of 1 or below are ignored, so this step can only raise stats; for
                // example, zone 5 with 1.2 gives 120000 health and 2400 damage.
                if(additionalMulti > 1)
                {
                    this.HealthMax = (uint)Math.Round(this.HealthMax * additionalMulti);
                    this.Melee.Damage = (uint)Math.Round(this.Melee.Damage * additionalMulti);
                }

                // This is applied after the multiplier, and the cast truncates instead of
                // rounding; continuing the example, 120000 becomes 180000 and 2400 becomes 3600.
                if(this.Antlers)
                {
                    this.HealthMax = (uint)(this.HealthMax * 1.5f);
                    this.Melee.Damage = (uint)(this.Melee.Damage * 1.5f);
                }

                // Health is set to the new maximum, so calling this during a fight fully heals the
                // Hugger.
                this.Health = this.HealthMax;
            }
        #endregion
    }
}
