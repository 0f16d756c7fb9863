/*
 * Defines a heavy enemy character whose constructor sets up its sprite, collision shapes, fixed
 * starting health and a rock-throwing weapon bound to itself. SetDifficulty can then rescale
 * health and the two attack damages by zone, and SetDefaultAI attaches its dedicated AI.
 */
namespace TALBETRA.Entities.Characters
{
    internal partial class Crusher : Character
    {
        private TALBETRA.Weapons.Enemy.RockThrower RockThrower;
        private const int ANIM_IDLE = 1;
        private const int ANIM_WALK = 2;
        private const int ANIM_SMASH = 3;
        private const int ANIM_THROW_ROCK = 4;
        private const int ANIM_RAGE = 5;
        private const int ANIM_RAGE_IDLE = 6;
        private const int ANIM_RAGE_CHARGE = 7;
        private const int ANIM_RAGE_CHARGE_ATTACK = 8;
        private const int ANIM_RAGE_ROAR = 9;
        private const int ANIM_RAGE_DEATH = 10;
        private const int NET_THROW_ROCK = 20;
        private const int NET_START_ROCK_THROW = 21;
        private const int NET_ANGRY = 22;
        private const int NET_ROAR = 23;
        /// <summary>
        /// These starting damages equal the values SetDifficulty assigns for zones above 4.
        /// </summary>
        private uint AttackDamage = 7500u;
        private uint AttackDamageCharge = 10000u;
        private System.Collections.Generic.List<PhysicalEntity> HitEntities = new System.Collections.Generic.List<PhysicalEntity>();
        private bool _Angry = false;
        public bool InThrowingRockRange = false;
        private float ChargeTargetX = 0f;
        private SFML.System.Vector2f RockSpawnPos = new SFML.System.Vector2f(41.5f, -190f);
        private bool ThrewRock = false;
        private bool PlayedHitSound = false;
        private bool PlaySFXThisFrame = false;
        public bool MaskAchieveValid = true;

        public Crusher(Game game) : 
                base(game, TALBETRA.Display.Graphics.GetAnimatedSprite(game, "character/crusher/crusher.xml", true, true))
        {
            this.SpawnType = ObjectSpawnType.Character_Crusher;
            // With origin (50,135) on a 140-high box, the body extends 135 units above the
            // position and 5 below it.
            this.Collision_Body = new SFML.Graphics.RectangleShape(new SFML.System.Vector2f(100f, 140f))
            {
                Origin = new SFML.System.Vector2f(50f, 135f)
            };
            // Base Defence mode gets a base box half as wide and half as tall (50x20 instead of
            // 100x40). Both origins leave 5 units below the position.
            if (this.Game.Level.Mode == TALBETRA.Levels.GameMode.BaseDefence)
            {
                this.Collision_Base = new SFML.Graphics.RectangleShape(new SFML.System.Vector2f(50f, 20f))
                {
                    Origin = new SFML.System.Vector2f(25f, 15f)
                };
            }
            else
            {
                this.Collision_Base = new SFML.Graphics.RectangleShape(new SFML.System.Vector2f(100f, 40f))
                {
                    Origin = new SFML.System.Vector2f(50f, 35f)
                };
            }
            this.Model.GotoAndStop(1);
            this.Angry = false;
            this.CanBePushed = false;
            this.HealthMax = 200000u;
            // Health is copied only after HealthMax is set, so the character starts at full
            // health.
            this.Health = this.HealthMax;
            this.RemoveOnDeath = false;
            this.RemoveOnDeathAnimationEnd = true;
            this.TurnAroundOnMove = true;
            this.IgnoreLevelBoundariesSide = true;
            // The weapon is created last and receives this instance as its owner.
            this.RockThrower = new TALBETRA.Weapons.Enemy.RockThrower(this.Game, this);
        }

        public void SetDifficulty(int zoneID, float additionalMulti = 1f)
        {
            // Zones up to 4 get the weaker profile: 100000 health and 6500/8000 damage.
            if (zoneID <= 4)
            {
                this.HealthMax = 100000u;
                this.AttackDamage = 6500u;
                this.AttackDamageCharge = 8000u;
            }
            else
            {
                this.HealthMax = 200000u;
                this.AttackDamage = 7500u;
                this.AttackDamageCharge = 10000u;
            }
            // Only multipliers above 1 apply, so 1 or less keeps the base health. Damage is never
            // scaled. For example, zone 5 with 1.5 gives 200000 × 1.5 = 300000.
            if (additionalMulti > 1f)
            {
                this.HealthMax = (uint)System.Math.Round((double)((float)this.HealthMax * additionalMulti));
            }
            // Health is reset to full on every call, including mid-fight.
            this.Health = this.HealthMax;
        }

        public override void SetDefaultAI()
        {
            // Each call creates a new CrusherAI from the current Game.
            this.SetAI(new TALBETRA.Entities.AI.CrusherAI(this.Game));
        }
    }
}
