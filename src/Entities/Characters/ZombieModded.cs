/*
 * Defines a tougher zombie variant whose arms spin continuously while it lives, and which can be
 * fixed in place on a table. The constructor picks one of three hand types, which set reach,
 * damage type and hit sounds. Update winds the two arm angles and pushes them into the model every
 * frame. Damage cuts fire and explosive hits before the base handling runs. The table flag travels
 * in the spawn packet, so receivers call PlaceOnTable themselves.
 */
using Lidgren.Network;
using SFML.Graphics;
using System;

namespace TALBETRA.Entities.Characters
{
    /// <summary>
    /// This is an experimental zombie type.
    /// It's very like a regular zombie but with enhanced stats.
    /// </summary>
    class ZombieModded : Zombie
    {
        // = Variables
        public float ArmFrontRotation = 0;
        public float ArmBackRotation = 0;
        bool OnTable = false;

        // = Methods
        public ZombieModded(Game Game) : base(Game)
        {
            SpawnType = ObjectSpawnType.Character_ZombieModded;

            // handtype drives the hand sprite (type 1 gives hand 4, type 3 gives hand 6), the
            // melee reach, and whether damage and sounds are blunt (type 3 only) or sharp.
            int handtype = Utils.RandomInt(1, 3);
            HandFront = 3 + handtype;
            HandBack = HandFront;
            Armour = 0;
            CurrentHat = 0;
            CurrentFacewear = 0;
            ArmsCanExplode = false;

            AimArmsAtTarget = false;
            ArmRotateSpeed = 360;

            if (handtype == 1) Melee.Reach = 102;
            else if (handtype == 2) Melee.Reach = 95;
            else if (handtype == 3) Melee.Reach = 82;
            Melee.Damage = 2000;
            Melee.HitMax = new MinMax(4);
            Melee.VerticalReach = 0.9f;
            Melee.DamageType = (handtype == 3) ? DamageType.BLUNT : DamageType.SHARP;
            Melee.SoundEffects_Hit = (handtype == 3) ? Assets.Sounds_Hit_Blunt : Assets.Sounds_Hit_Sharp;

            HealthMax = 25000;
            Health = HealthMax;
            BodyParts_Health = new uint[] { 10000, 18000, 10000, 8000, 8000 };

            // Random start angles and speed keep several of these zombies from swinging in step;
            // this speed replaces the 360 set above.
            ArmFrontRotation = Utils.RandomInt(0, 180);
            ArmBackRotation = Utils.RandomInt(0, 180);
            ArmRotateSpeed = Utils.RandomInt(320, 400);
        }

        public override void Update(float dt)
        {
            // = Update arm rotation
            base.Update(dt);

            // While alive with legs, each arm whose body part is still nonzero keeps spinning;
            // otherwise the arms ease back toward angle 0 at the same speed.
            if (!IsDead() && HasLegs())
            {
                if (BodyParts[3] != 0) ArmFrontRotation = Utils.LimitAngle(ArmFrontRotation + ArmRotateSpeed * dt);
                if (BodyParts[4] != 0) ArmBackRotation = Utils.LimitAngle(ArmBackRotation + ArmRotateSpeed * dt);
            }
            else
            {
                if (BodyParts[3] != 0 && ArmFrontRotation != 0) ArmFrontRotation = Utils.RotateTowards(ArmFrontRotation, 0, ArmRotateSpeed * dt);
                if (BodyParts[4] != 0 && ArmBackRotation != 0) ArmBackRotation = Utils.RotateTowards(ArmBackRotation, 0, ArmRotateSpeed * dt);

                if (IsDead() && (ArmFrontRotation != 0 || ArmBackRotation != 0)) // cleanup animation
                {
                    Model.Anim.GetNode("armfront").Rotation = ArmFrontRotation;
                    Model.Anim.GetNode("armback").Rotation = ArmBackRotation;
                }
            }

            // Written every frame, so the model also shows the zeroed angles left by PlaceOnTable.
            Model.Anim.GetNode("armfront").Rotation = ArmFrontRotation;
            Model.Anim.GetNode("armback").Rotation = ArmBackRotation;
        }

        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            // Rounding up keeps small hits from reaching zero: 1001 fire becomes ceil(250.25) =
            // 251, and 1001 explosive becomes ceil(500.5) = 501.
            if (damageType == DamageType.FIRE) amount = (uint)Math.Ceiling(amount * 0.25f); // -75% dmg
            else if (damageType == DamageType.EXPLOSIVE) amount = (uint)Math.Ceiling(amount * 0.50f); // -50% dmg
            return base.Damage(amount, damageType, sourceObject, hitObject);
        }

        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            // Set before base.OnDeath runs, so a table zombie that dies from self-inflicted damage
            // is removed without waiting for its death animation to end.
            if (OnTable && damageType == DamageType.SELF_INFLICTED)
            {
                RemoveOnDeath = true;
                RemoveOnDeathAnimationEnd = false;
            }

            base.OnDeath(sourceObject, damageType);
        }

        /// <summary>
        /// A fresh placement passes true; the network path passes false, so only the immobile setup
        /// is applied and BodyParts[2] and health are left unchanged.
        /// </summary>
        public void PlaceOnTable(bool complete = true)
        {
            OnTable = true;
            AI = null;
            CanMove = false;
            CanBeKnockedBack = false;
            CanBePushed = false;
            IgnoreEntityCollision = true;
            ArmRotateSpeed = 0;
            ArmFrontRotation = 0;
            ArmBackRotation = 0;

            dynamic model = this.Model;
            model.Y -= 40;
            DieOnDecapitation = false;
            // Frame 21 holds the table pose; with DieOnDecapitation cleared, the change to body
            // part 2 does not kill it.
            Model.GotoAndStop(21);

            if (complete)
            {
                BodyParts[2] = 2;
                HealthMax = 80000;
                Health = HealthMax;
            }
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            // Write all the data that needs to be initially synced - can use buffer.Write(<type>)
            base.PackUpdateSpawn(buffer);
            // Written after the base data, and read back in the same position in
            // UnpackUpdateSpawn.
            buffer.Write(OnTable);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            // Read all the data that needs to be initially synced - should be in the same order as the packing - can use buffer.Read(<type>)
            base.UnpackUpdateSpawn(buffer);
            OnTable = buffer.ReadBoolean();
            if (OnTable) PlaceOnTable(false);
        }
    }
}
