/*
 * Resolves a melee swing against the level's collision list. Attack filters candidates by
 * damageability, team, facing and a rectangle bound check, then casts up to three horizontal rays
 * across the weapon's reach to confirm contact. Confirmed targets go to HitEntity, which plays a
 * hit sound, counts the hit, may sever zombie body parts, then applies damage and knockback or a
 * push. HitEntity also reports whether the target left the collision list, so the loop can step
 * its index back. HitEntities and Hits persist between calls for swings that span several frames,
 * and are reset by ClearHitEntities.
 */
using System;
using System.Collections.Generic;
using SFML;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;
using TALBETRA;


namespace TALBETRA.Weapons
{
    class MeleeWeapon : Weapon
    {
        /// <summary>
        /// Forward length of each ray, scaled by the source's ScaleX; it is also added to the
        /// source body width in the rough distance check.
        /// </summary>
        public float Reach = 200;
		/// <summary>
		/// Distance behind the source where the rays start; it also loosens the facing test in
		/// Attack.
		/// </summary>
		public float BackReach = 0;
		/// <summary>
		/// Fraction of the source body height used to place the lower rays, e.g. height 100 and 0.5
		/// puts the middle ray 50 below the top ray and the lowest ray 25 below it.
		/// </summary>
		public float VerticalReach = 0.5f;
        public bool CanStab = false;
        public int AnimType = 1;

        public List<string> SoundEffects_Attack = new List<string>();
        public List<string> SoundEffects_Hit = new List<string>();
        /// <summary>
        /// Seconds left before another hit sound may play while LimitSoundEffects is set; HitEntity
        /// sets it to 0.05 and Update counts it down.
        /// </summary>
        float SoundEffectGapTimer = 0;
        public bool LimitSoundEffects = false;
        public float SoundEffect_HitPitchMulti = 1;
        public float SoundEffect_HitVolumeMulti = 1;

        /// <summary>
        /// Percent chances rolled against RandomInt(1, 100); 0 disables the roll, except that
        /// skeletons then fall back to a 20 percent arm chance.
        /// </summary>
        public uint ArmRemoveChance = 0;
        public uint HeadRemoveChance = 0;

        /// <summary>
        /// Either the candidates gathered for nearest-only mode, or the entities already struck
        /// during a hitEntitiesOnce swing.
        /// </summary>
        List<PhysicalEntity> HitEntities = new List<PhysicalEntity>();
        int Hits = 0;


        public float ArmRot = 0, ArmTargetRot = 0, ArmRotBack = 20;

        public MeleeWeapon(Game game, Entity sourceObject)
            : base(game, sourceObject)
        {
            Damage = 4000;
            HitMax = new MinMax(6);
        }

        public virtual void Update(float dt)
        {
            if (SoundEffectGapTimer > 0) SoundEffectGapTimer -= dt;
        }

        /* if a reach of -1 is specified, use the default reach for the weapon */
        public bool Attack(int direction, bool infrontOnly = true, float reach = -1, float damageMultiplier = 1, bool forceKnockBackAnim = false, bool hitEntitiesOnce = false, int hitMaxOverride = -1)
        {
            bool hitTarget = false;
            // With hitEntitiesOnce, Hits carries over between calls, so the cap covers the whole
            // swing rather than one call.
            if (!hitEntitiesOnce)
				Hits = 0;
            if (reach == -1)
                reach = Reach;

            // Nearest-only mode: candidates are collected in the loop and only the closest is
            // struck afterwards.
            if (!hitEntitiesOnce && HitMax.Max == 1)
                HitEntities.Clear();

            for (int i = 0; i < Game.Level.CollisionList.Count; i++)
            {
                // A hitMaxOverride of -1 means the weapon's own HitMax.Max is the cap.
                if (Hits >= (hitMaxOverride == -1 ? HitMax.Max : hitMaxOverride))
                    break;

                dynamic obj = Game.Level.CollisionList[i];

                // Skips the source itself, dead or undamageable entities, entities already struck
                // this swing, and teammates, though teammates are skipped only if they are
                // characters, base objects or dummies.
                if (!(obj is PhysicalEntity) || !obj.CanTakeDamage || obj.IsDead() || (obj.Team == ((PhysicalEntity)SourceObject).Team && (obj is Character || obj is BaseObject || obj is Dummy)) || SourceObject == obj || (hitEntitiesOnce && (HitEntities.IndexOf(obj) != -1)))
                    continue;

				if (infrontOnly)
                {
                    // Facing 1 rejects targets more than BackReach behind the source's X; facing
                    // -1 mirrors this.
                    if ((direction == 1 && obj.ColPosition.X < SourceObject.X - BackReach) || (direction == -1 && obj.ColPosition.X > SourceObject.X + BackReach))
                        continue; //the object isn't in our direction
                }

                //check for wizard near we can't damage
                if (obj is Wizard && (obj as Wizard).Z <= -40)
                    continue;

                //raycast
                if (obj.Collision_Body is Shape && (SourceObject as CollisionEntity).Collision_Body is RectangleShape)
                {
                    // Rough bound check, e.g. reach 200 plus a source width of 50 gives 250, so a
                    // rectangle target 40 wide is skipped beyond 290 horizontally.
                    var weaponBox_Width = reach + ((SourceObject as CollisionEntity).Collision_Body as RectangleShape).Size.X;
                    if (obj.Collision_Body is RectangleShape && Math.Abs(obj.ColPosition.X - SourceObject.X) > weaponBox_Width + (obj.Collision_Body as RectangleShape).Size.X)
                        continue;

                    var weaponBox_Height = ((SourceObject as CollisionEntity).Collision_Body as RectangleShape).Size.Y;
                    if (obj.Collision_Body is RectangleShape && Math.Abs(obj.ColPosition.Y - SourceObject.Y) > weaponBox_Height + obj.Collision_Body.Size.Y)
                        continue;

                    //get three lines, the top line, the middle line, the min line
                    var weaponMaxY_Top = SourceObject.Y;
                    var weaponMiddleY_Bottom = SourceObject.Y - (weaponBox_Height * VerticalReach);
                    var weaponMinY_Bottom = SourceObject.Y - (weaponBox_Height * VerticalReach * 0.5f);

                    // The target counts as touched if any of the three rays hits its body; only a
                    // miss on all three skips it.
                    if (!(obj.RaycastAgainstBody(new SFML.System.Vector2f(SourceObject.X - (BackReach * SourceObject.ScaleX), weaponMaxY_Top), new SFML.System.Vector2f(SourceObject.X + (reach * SourceObject.ScaleX), weaponMaxY_Top)) is SFML.System.Vector2f))
                    {
                        if (!(obj.RaycastAgainstBody(new SFML.System.Vector2f(SourceObject.X - (BackReach * SourceObject.ScaleX), weaponMiddleY_Bottom), new SFML.System.Vector2f(SourceObject.X + (reach * SourceObject.ScaleX), weaponMiddleY_Bottom)) is SFML.System.Vector2f))
                        {
                            if (!(obj.RaycastAgainstBody(new SFML.System.Vector2f(SourceObject.X - (BackReach * SourceObject.ScaleX), weaponMinY_Bottom), new SFML.System.Vector2f(SourceObject.X + (reach * SourceObject.ScaleX), weaponMinY_Bottom)) is SFML.System.Vector2f))
                            {
                                continue;
                            }
                        }
                    }
                }
                else
                    continue;

                // In nearest-only mode no damage is dealt inside the loop, so hitTarget is set
                // later.
                if (!hitEntitiesOnce && HitMax.Max == 1)
                    HitEntities.Add(obj);
                else
                {
                    hitTarget = true;
                    // A target removed from the collision list shifts later entries down, so the
                    // index steps back to avoid skipping one.
                    if (HitEntity(obj, damageMultiplier, forceKnockBackAnim, hitEntitiesOnce))
                        i--;
                }
            }

            if (!hitEntitiesOnce && HitMax.Max == 1 && HitEntities.Count > 0)
            {
                //sort HitEntities by distance
                if (HitEntities.Count > 1)
                    HitEntities.Sort(delegate (PhysicalEntity a, PhysicalEntity b)
                    {
                        // Distances use Position, not the ColPosition used by the filters above.
                        return Utils.Distance(a.Position, SourceObject.Position).CompareTo(Utils.Distance(b.Position, SourceObject.Position));
                    });

                hitTarget = true;
                HitEntity(HitEntities[0], damageMultiplier, forceKnockBackAnim, hitEntitiesOnce);
                HitEntities.Clear();
            }

			return hitTarget;
        }

		//returns true if the entity is no longer in the collision list
        private bool HitEntity(dynamic obj, float damageMultiplier = 1, bool forceKnockBackAnim = false, bool hitEntitiesOnce = false)
		{
            if (!LimitSoundEffects || SoundEffectGapTimer <= 0)
            {
                // Volume is scaled by the source's position relative to the camera.
                Audio.PlayRandomSound(SoundEffects_Hit, 0, Audio.VolumeScaleBasedOnPos(SourceObject.X, Game.Camera) * SoundEffect_HitVolumeMulti, SoundEffect_HitPitchMulti);
                if (LimitSoundEffects)
                    SoundEffectGapTimer = 0.05f;
            }

            // Maggots never count toward the hit cap.
            if (!(obj is Maggot))
                Hits++;

            if (obj is PhysicalEntity)
            {
                if (obj is Zombie)
                {
                    bool limbHit = false;
                    // Head removal applies only while part 0 still has health, dealing 6000 to it.
                    if ((obj as Zombie).BodyParts_Health[0] > 0 && HeadRemoveChance != 0 && Utils.RandomInt(1, 100) <= HeadRemoveChance)
                    {
                        obj.DamageBodyPart(0, 6000, SourceObject, true, DamageType);
                        limbHit = true;
                    }

                    // Arm removal needs a live arm in part 3 or 4 and is tried only if the head
                    // roll failed.
                    if (!limbHit && (obj.BodyParts_Health[3] > 0 || obj.BodyParts_Health[4] > 0) && ((ArmRemoveChance != 0 && Utils.RandomInt(1, 100) <= ArmRemoveChance) || (ArmRemoveChance == 0 && obj is TALBETRA.Entities.Characters.Skeleton && Utils.RandomInt(1, 100) <= 20)))
                    {
                        // Part 3 is taken when part 4 is already at zero; otherwise a coin flip
                        // chooses between them.
                        int armLimb = (obj.BodyParts_Health[4] == 0 || Utils.RandomInt(0, 1) == 1) ? 3 : 4;
                        obj.DamageBodyPart(armLimb, 2500, SourceObject, true, DamageType);
                        limbHit = true;
                    }

                    // A skeleton whose head and arm rolls both failed gets a second head-chance
                    // roll against part 2.
                    if (!limbHit && obj is Skeleton && HeadRemoveChance != 0 && Utils.RandomInt(1, 100) <= HeadRemoveChance)
                    {
                        obj.DamageBodyPart(2, 4000, SourceObject, true, DamageType);
                    }
                }

                // The body-part damage above may already have killed the target, so general damage
                // is applied only if it still lives.
                if (obj != null && !(obj as PhysicalEntity).IsDead())
                {
                    // Rounded up, e.g. 4000 at multiplier 0.5 gives 2000, and 4000 at 0.3333 gives
                    // 1334.
                    obj.Damage((uint)Math.Ceiling((float)Damage * damageMultiplier), DamageType, SourceObject, this);


                    if (KnockBack != 0 || forceKnockBackAnim)
                    {
                        if (obj.CanBePushed)
                        {
                            var kb = KnockBack;
                            // A forced knockback animation always pushes at least 400.
                            if (forceKnockBackAnim && kb < 400)
                                kb = 400;


                            if (obj is Character)
                            {
                                //determine if we want to do a knockback
                                bool knock = false;
                                if (forceKnockBackAnim)
                                    knock = true;
                                else
                                    knock = KnockBackAnim && Utils.RandomInt(1, 10) <= KnockBackAnimChance;

                                // Multiplying by the source's ScaleX sets the push direction.
                                obj.KnockBack(new Vector2f(kb * SourceObject.ScaleX, 0f), knock);
                            }
                            else
                            {
                                obj.Push(new Vector2f(kb * SourceObject.ScaleX, 0f));
                            }
                        }
                    }

                    // True tells Attack that the collision list shrank.
                    if (obj == null || !(obj as CollisionEntity).InCollisionList)
                        return true;

                    // Only survivors are recorded, so later calls in the same swing skip them.
                    if (hitEntitiesOnce && obj != null && !(obj as PhysicalEntity).IsDead())
                        HitEntities.Add(obj);
                }
            }
			return false;
        }

        /// <summary>
        /// Call this between swings when using hitEntitiesOnce, since Attack never clears the list
        /// in that mode.
        /// </summary>
        public void ClearHitEntities()
        {
            HitEntities.Clear();
            Hits = 0;
        }
    }
}
