/*
 * A spell entity that charges, fires a beam from a start point to EndPos, and then applies an
 * effect on the second frame of its explosion. The constructor builds charge, beam, beam-end and
 * explosion sprites from the Type, but attaches only the charge sprite. While HoldCharge is true,
 * the charge animation loops and grows. Once it is cleared, the charge animation reaching its last
 * frame calls Fire, which clamps the target, swaps the charge for the beam and places the
 * explosion on the objects layer. Type 1 damages and knocks back entities near EndPos, and type 0
 * spawns zombies on the server and scatters gas puffs.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Characters
{
    class SpellBlast : Entity
    {

        /// <summary>
        /// Cast to Wizard in Fire, passed as the damage and kill source, and excluded from the
        /// purple blast's damage.
        /// </summary>
        Entity SourceObject;

        public Vector2f EndPos;

        /// <summary>
        /// Zero picks the green sprites and the zombie-spawning effect, and 1 picks the purple
        /// sprites and the damage effect. Any other value loads the purple sprites and applies no
        /// effect.
        /// </summary>
        int Type = 0;

        /// <summary>
        /// Added to Game.Layer_Objects rather than to this entity, so OnRemoved detaches it and
        /// Update uses its Parent to tell when it has finished.
        /// </summary>
        AnimatedSprite Explosion;

        /// <summary>
        /// Set to null by Fire, so a non-null value means the spell has not fired yet.
        /// </summary>
        public AnimatedSprite Charge;
        AnimatedSprite Blast;
        AnimatedSprite BlastEnd;

        public float Radius = 180;
        /// <summary>
        /// Living Rupert entities take this amount and other entities take half of it.
        /// </summary>
        public uint Damage = 8000;
        public float Knockback = 1000;

        public bool HoldCharge = false;

        /// <summary>
        /// Starts at 1 and rises once per charge loop. It sets the charge scale and the number of
        /// zombie spawn attempts.
        /// </summary>
        public int ChargeAmount = 1;

        public SpellBlast(Game Game, Entity sourceObject, Vector2f startPos, Vector2f endPos, int type = 0) : base(Game, null, true)
        {

            SourceObject = sourceObject;
            Type = type;

            EndPos = endPos;

            // Only type 0 holds its charge until Release, and other types fire as soon as the
            // charge animation ends.
            HoldCharge = type == 0;
            
            float angle = (float)Utils.GetAngle(startPos, EndPos, true);
            

            // The beam is stretched to distance/457, so a 589-unit aim gives a distance of 457, a
            // ScaleX of 1 and the end cap at x 457.
            float distance = Utils.Distance(startPos, EndPos) - 132;
            string s = type == 0 ?  "Blast" : "BlastPurple";

            Charge = Graphics.GetAnimatedSprite(Game, $"effect/spells/{s}Charge.xml", true, true);

            Blast = Graphics.GetAnimatedSprite(Game, $"effect/spells/{s}.xml", true, true);
            Blast.ScaleX = (1f / 457f) * distance;
            BlastEnd = Graphics.GetAnimatedSprite(Game, $"effect/spells/{s}End.xml", true, true);
            BlastEnd.X = distance;
            Explosion = Graphics.GetAnimatedSprite(Game, $"effect/spells/{s}Explosion.xml", true, true);
            Explosion.Position = EndPos;

            // Mirrors the explosion when the spell aims to the left.
            if (startPos.X > endPos.X) Explosion.ScaleX = -1;

            Explosion.RemoveOnAnimationFinish = true;
            Explosion.RemoveOnAnimationFinishKeepIntact = true;


            Position = startPos;
            Rotation = angle;
            
            Charge.SetAlpha(210, true);
            Blast.SetAlpha(190, true);
            BlastEnd.SetAlpha(190, true);
            Explosion.SetAlpha(220, true);
            // Beam and explosion stay on frame 1 until Fire plays them.
            Blast.GotoAndStop(1);
            BlastEnd.GotoAndStop(1);
            Explosion.GotoAndStop(1);

            // Blast and BlastEnd are attached later, in Fire.
            AddChild(Charge, true, true);

            if (HoldCharge)
            {
                // Held charges start small, and the beam thickness follows the charge scale.
                Charge.SetScale(0.2f);
                Blast.ScaleY = Charge.ScaleY;
                BlastEnd.ScaleY = Charge.ScaleY;
            }
            
            Blast.RemoveOnAnimationFinish = true;
            BlastEnd.RemoveOnAnimationFinish = true;
        }

        

        /// <summary>
        /// The explosion lives on another layer, so it is detached here, and nulling it makes a
        /// second removal do nothing.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();
            if (Explosion != null)
            {
                Explosion.Parent?.RemoveChild(Explosion, false, true);
                Explosion = null;
            }
        }
        

        public bool Charging()
        {
            return Charge != null;
        }

        /// <summary>
        /// Does nothing after firing. It clamps the target to the level's top boundary and
        /// recomputes rotation, beam length and explosion position with the constructor's formula.
        /// </summary>
        public void UpdateAim(Vector2f startPos, Vector2f endPos)
        {

            if (Charge == null) return;

            if (endPos.Y < Game.Level.Boundaries.Top) endPos.Y = Game.Level.Boundaries.Top;

            Position = startPos;
            Rotation = (float)Utils.GetAngle(startPos, endPos, true);
            EndPos = endPos;
            
            float distance = Utils.Distance(startPos, EndPos) - 132;

            Blast.ScaleX = (1f / 457f) * distance;
            BlastEnd.X = distance;
            Explosion.Position = EndPos;

        }

        /// <summary>
        /// Update then lets the charge animation run to its last frame, which calls Fire.
        /// </summary>
        public void Release()
        {
            HoldCharge = false;
        }

        void Fire() // Doesn't call anything network related.
        {
            (SourceObject as Wizard).FiredSpellBlast();


            // Test if there's something inside the polygon and clamp the blast

            if((SourceObject as Wizard).PlayerControlling)
            {
                // Only polygons that contain EndPos are tested. The ray from Position to EndPos
                // finds where it meets that polygon, and the target is pulled 50 units back toward
                // the caster from that point. The first matching polygon wins.
                if (Game.Level.CollisionShapes != null)
                {
                    for (int j = 0; j < Game.Level.CollisionShapes.Count; j++)
                    {
                        if (!Collision.InPolygon(Game.Level.CollisionShapes[j], EndPos)) { continue; }

                        Vector2f? point = Collision.RaycastAgainstPolygon(Game.Level.CollisionShapes[j], new Vector2f(), Position, EndPos, false, false);

                        if (point != null)
                        {
                            EndPos = point.Value;
                            EndPos = Utils.GetPointInDirection(EndPos, (float)Utils.GetAngle(EndPos, Position, true), 50);

                            break;
                        }
                    }
                }
            }
            
            // Keeps the target at least 20 units below the top boundary, a tighter margin than
            // UpdateAim uses.
            if (EndPos.Y < Game.Level.Boundaries.Top + 20) EndPos.Y = Game.Level.Boundaries.Top + 20;

            // Must run before Charge is nulled, because UpdateAim returns early once Charge is
            // null.
            UpdateAim(Position, EndPos);


            if(Charge != null)
            {
                
                Charge.Parent.RemoveChild(Charge, false, true);
                Charge = null;
            }

            Blast.GotoAndPlay(1);
            BlastEnd.GotoAndPlay(1);

            AddChild(Blast, true, true);
            AddChild(BlastEnd, true, true);

            Explosion.GotoAndPlay(1);
            Game.Layer_Objects.AddChild(Explosion, true, true);

            

            Audio.PlayRandomSound(Assets.Sounds_MagicThrow, 0, 0.8f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1.5f);
            Audio.PlayRandomSound(Assets.Sounds_MagicExplosion, 0, 0.75f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), 2f);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            
            // Once fired, the entity removes itself as soon as the explosion has left its parent.
            // Before firing, Charge keeps it alive.
            if (Charge == null && Explosion?.Parent == null)
            {
                Parent?.RemoveChild(this, false, true);
                return;
            }

            if(Charge != null)
            {
                if (HoldCharge)
                {
                    // Every time the charge reaches frame 24, it jumps back to frame 7 and grows
                    // to 0.1 + 0.05 × ChargeAmount. ChargeAmount 2 gives 0.2, matching the
                    // starting scale, and the cap of 1 is reached at 18.
                    if (Charge.CurrentFrame >= 24)
                    {
                        Charge.GotoAndPlay(7);
                        ChargeAmount++;
                        Charge.SetScale(Math.Min(0.1f + (0.05f * ChargeAmount), 1));
                        Blast.ScaleY = Charge.ScaleY;
                        BlastEnd.ScaleY = Charge.ScaleY;
                    }
                    
                    
                }
                else
                {
                    if (Charge.CurrentFrame == Charge.TotalFrames)
                    {
                        Fire();
                    }
                }
            }
            else
            {
                // The explosion has finished and been removed, and the check at the top of Update
                // will remove this entity.
                if (Explosion?.Parent == null) return;

                // The spell's effect is applied when the explosion shows frame 2.
                if (Explosion.CurrentFrame == 2)
                {

                    if (Type == 1) // Purple Blast
                    {
                        for (int i = 0; i < Game.Level.CollisionList.Count; i++)
                        {
                            CollisionEntity entity = Game.Level.CollisionList[i];

                            // Skips non-physical entities, the caster, entities that cannot take
                            // damage, and those whose collision box misses the circle of Radius
                            // around EndPos.
                            if (!(entity is PhysicalEntity && entity != SourceObject) || !(entity as PhysicalEntity).CanTakeDamage || !Collision.CircleRectangleCollision(EndPos, Radius, entity.Collision_Base, entity.Position)) continue;

                            // Living zombies first take random explosive damage to individual body
                            // parts.
                            if (entity is Zombie && !(entity as PhysicalEntity).IsDead())
                            {
                                if (Utils.RandomInt(0, 2) == 0) (entity as Zombie).DamageBodyPart(2, 4000, SourceObject, true, DamageType.EXPLOSIVE, false);
                                if (Utils.RandomInt(0, 1) == 0) (entity as Zombie).DamageBodyPart(3, 2500, SourceObject, true, DamageType.EXPLOSIVE, false);
                                if (Utils.RandomInt(0, 1) == 0) (entity as Zombie).DamageBodyPart(4, 2500, SourceObject, true, DamageType.EXPLOSIVE, false);
                                if (Utils.RandomInt(0, 2) == 0) (entity as Zombie).DamageBodyPart(0, 3000, SourceObject, true, DamageType.EXPLOSIVE, false);
                            }

                            if (!(entity as PhysicalEntity).IsDead()) (entity as PhysicalEntity).Damage(entity is Rupert ? Damage : (uint)(Damage / 2f), DamageType.EXPLOSIVE, SourceObject, null);

                            // Pushes characters horizontally away from EndPos, and one exactly
                            // level with EndPos is pushed left.
                            if (entity is Character) (entity as Character).KnockBack(new Vector2f(Knockback * (entity.X > EndPos.X ? 1 : -1), 0), true, false, true);
                        }
                    }
                    else if (Type == 0) // Green Gas
                    {


                        if (!Game.IsServer || (Game.Level is ParliamentBuilding && (Game.Level as ParliamentBuilding).Portal.State == PortalState.Closed)) return; // Shouldn't spawn zombies before the portal is cleared!

                        int count = 0;
                        

                        // Makes one spawn attempt per charge loop. It stops early at 45 enemies
                        // outside area 2 of ParliamentBuilding, at 75 inside it, or at MaxEnemies
                        // in BaseDefence mode.
                        for (int i = 0; i < ChargeAmount; i++)
                        {

                            if (Game.Level is ParliamentBuilding && (
                                (Game.AIManager.EnemyCount >= 45 && (Game.Level as ParliamentBuilding).CurrentArea != 2) ||
                                (Game.AIManager.EnemyCount >= 75 && (Game.Level as ParliamentBuilding).CurrentArea == 2)) ||
                                (Game.Level.Mode == GameMode.BaseDefence && Game.AIManager.EnemyCount >= Game.AIManager.MaxEnemies)
                            ) {
                                break;
                            }
                            
                            // A single zombie spawns exactly at EndPos, and extra ones are
                            // scattered around it.
                            Vector2f pos = EndPos + (ChargeAmount == 1 ? new Vector2f() : new Vector2f(Utils.RandomInt(-80, 80), Utils.RandomInt(-40, 40))); // We don't need a high range since the zombies just need to be near.

                            // A scattered point inside any collision polygon falls back to EndPos.
                            if (ChargeAmount > 1 && Game.Level.CollisionShapes != null)
                            {
                                for (int j = 0; j < Game.Level.CollisionShapes.Count; j++)
                                {
                                    if (!Collision.InPolygon(Game.Level.CollisionShapes[j], pos)) { continue; }

                                    pos = EndPos;
                                    break;
                                }
                            }

                            var zombie = (Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, pos, true) as Zombie);

                            // Zombies to the right of the blast are mirrored, and each gets model
                            // frame 1 or 2 at random.
                            if (zombie.X > X) zombie.ScaleX = -1;
                            zombie.Model.GotoAndStop(Utils.RandomInt(0, 1) == 1 ? 1 : 2);
                            count++;
                        }
                        
                        

                        // The gas cloud grows with the number of zombies spawned, so 3 zombies
                        // give a radius of 116 and 19 puffs. With no zombies it is still 110 units
                        // and 13 puffs.
                        float radius = 110 + (count * 2);

                        for(int i = 0, c = 13 + (count*2); i < c; i++)
                        {
                            var anim = Graphics.GetAnimatedSprite(Game, $"effect/greenGas/0{Utils.RandomInt(1, 7)}.xml", true, true);

                            // The vertical spread runs from 1.2 radii above to 0.65 radii below
                            // EndPos, so most of the gas rises.
                            anim.Position = new Vector2f(EndPos.X + Utils.RandomInt(-radius, radius), EndPos.Y + Utils.RandomInt(-(radius * 1.2f), radius * 0.65f));
                            // Each puff is turned to point outward from the centre.
                            anim.Rotation = (float)Utils.GetAngle(EndPos, anim.Position, true) - 90;
                            anim.RemoveOnAnimationFinish = true;
                            // Random scale between 0.8 and 1.0, sometimes mirrored, with random
                            // opacity.
                            anim.SetScale(Utils.RandomInt(80, 100)/100f);
                            if (Utils.RandomInt(0, 1) == 1) anim.ScaleX = -anim.ScaleX;
                            anim.SetAlpha(((byte)Utils.RandomInt(200, 255)), true);

                            Game.Layer_OtherAbove.AddChild(anim, true, true);
                        }


                    }
                }
                
            }
            
        }
    }
}
