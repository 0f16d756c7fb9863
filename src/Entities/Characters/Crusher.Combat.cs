/*
 * Runs the Crusher's combat logic. Each frame, Update calls CheckAttack while the Crusher is alive
 * and not mid-attack. CheckAttack starts a charge or a boulder throw when calm, or a run toward a
 * waypoint past its target once Angry. Damage switches on Angry at half health, and the Angry
 * setter swaps movement stats and AI range. DoAttackDamage hits targets inside a box around the
 * Crusher, using HitEntities so each target is struck once per attack. The Pack and Unpack pairs
 * sync attack and angry state, reading fields in the same order they are written.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Levels;
using TALBETRA.Weapons;
using TALBETRA.Weapons.Enemy;

namespace TALBETRA.Entities.Characters
{
    partial class Crusher : Character
    {
        /// <summary>
        /// base.Update runs first so death and physics are current; while Attacking stays true no
        /// new attack is checked.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);

            if (IsDead()) return;
            if (Attacking) return;

            CheckAttack();
        }

        /// <summary>
        /// Returns true when an attack starts on this call and false when nothing starts.
        /// </summary>
        private bool CheckAttack()
        {
            // When angry, an attack only starts once Attack is already true, for example from
            // HitWall, HitEntity or a network update.
            if (Angry)
            {
                if (Attack && !Attacking)
                {
                    Attacking = true;
                    Model.SetFrame(8, 0);

                    IgnoreEntityCollision = true;
                    CanMove = true;
                    // A fresh list lets targets that were struck in the previous attack be hit
                    // again.
                    HitEntities = new List<PhysicalEntity>();

                    if (AI != null)
                    {
                        // The waypoint lies 750 units past the target in the facing direction, so
                        // the Crusher runs through it: target X 400 with ScaleX 1 gives 1150, and
                        // with ScaleX -1 gives -350.
                        AI.SetWaypoint(new Vector2f((AI.Target == null ? ChargeTargetX : AI.Target.X) + (750 * ScaleX), Y));
                        AI.CanMoveLeftAndRight = true;
                        Attack = true;
                    }

                    PlayedHitSound = false;

                    Audio.PlayRandomSound(Assets.Sounds_Woosh, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 0.75f);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Only the server computes the rock range; clients receive InThrowingRockRange
                // through UnpackUpdate.
                if (Game.IsServer)
                {
                    if (AI != null)
                    {

                        Entity e = AI.HasTarget() ? AI.Target : AI.LookAtTarget;

                        // Example: Crusher at X 1000 and target at 1600 gives a distance of 600,
                        // which is in range. A target at 1200 (200) is too close and one at 2100
                        // (1100) is too far. Base objects never count, and Y must be greater than
                        // the level's top boundary.
                        InThrowingRockRange = Y > Game.Level.Boundaries.Top && e != null &&
                                              !(e is BaseObject) &&
                                              Math.Abs(X - e.X) >= 250 && Math.Abs(X - e.X) < 1000;

                        // A target taken only from LookAtTarget becomes the real target so the
                        // throw aims at it.
                        if (InThrowingRockRange && !AI.HasTarget())
                            AI.SetTarget(AI.LookAtTarget);
                    }
                }

                // When both flags are true, Attack wins and the charge branch runs.
                if (Attack || InThrowingRockRange)
                {
                    Attacking = true;
                    CanMove = false;
                    HitEntities = new List<PhysicalEntity>();

                    if (AI != null)
                        AI.FaceTarget = false;

                    if (!Attack)//Fire a Boulder
                    {
                        Model.SetFrame(4, 0);

                        if (AI != null)
                        {
                            // Retargets the closest player and turns toward it before the throw;
                            // the server then tells clients to start the throw.
                            AI.TargetClosestPlayer(false);
                            AI.TurnToTarget();
                        }

                        if (Game.IsServer)
                            NetworkObjectEvent(NET_START_ROCK_THROW);
                    }
                    else//Charge
                    {
                        Model.SetFrame(3, 0);
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// In base defence this scans the collision list for enemy-team physical entities within
        /// 120 vertically and 250 horizontally, measuring base objects from their centre. Otherwise
        /// it checks only player characters within 150 and 350, with no team test. Returns true if
        /// at least one hit landed.
        /// </summary>
        private bool DoAttackDamage(uint damage, uint knockBack, bool infrontOnly)
        {
            bool didDamage = false;

            if (Game.Level.Mode == GameMode.BaseDefence)
            {
                for (int i = 0; i < Game.Level.CollisionList.Count; i++)
                {
                    if (!(Game.Level.CollisionList[i] is PhysicalEntity)) continue;

                    PhysicalEntity p = (PhysicalEntity) Game.Level.CollisionList[i];

                    Vector2f pcenter = p is BaseObject ? p.Position + (p as BaseObject).GetCenter() : p.Position;

                    if (p.CanTakeDamage && p.Team != Team &&
                        !(Math.Abs(Position.Y - pcenter.Y) > 120) &&
                        !(Math.Abs(Position.X - pcenter.X) > 250) &&
                        HitEntities.IndexOf(p) == -1)
                    {
                        // Skips targets behind the Crusher: with ScaleX 1, a target whose X is
                        // less than the Crusher's is skipped.
                        if (infrontOnly && ((ScaleX == 1 && p.X < X) || (ScaleX == -1 && p.X > X)))
                            continue;

                        // Knockback pushes in the facing direction horizontally and copies the
                        // Crusher's own vertical velocity.
                        if (p is Character)
                        {
                            (p as Character).KnockBack(new Vector2f(knockBack*ScaleX, GetActualVelocity(1f).Y));

                            if ((p as Character).IsPlayer())
                                MaskAchieveValid = false;
                        }

                        p.Damage(damage, DamageType.HEAVY_IMPACT, this);

                        // Recording the hit keeps later calls during the same attack from damaging
                        // this target again.
                        HitEntities.Add(p);

                        didDamage = true;
                    }
                }
            }
            else
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Character == null)
                        continue;

                    if (Game.Players[i].Character.CanTakeDamage &&
                        !(Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) > 150) &&
                        !(Math.Abs(Position.X - Game.Players[i].Character.Position.X) > 350) &&
                        HitEntities.IndexOf(Game.Players[i].Character) == -1)
                    {
                        if (infrontOnly && ((ScaleX == 1 && Game.Players[i].Character.X < X) ||
                                            (ScaleX == -1 && Game.Players[i].Character.X > X)))
                            continue;

                        Game.Players[i].Character.KnockBack(new Vector2f(knockBack*ScaleX, GetActualVelocity(1f).Y));
                        Game.Players[i].Character.Damage(damage, DamageType.HEAVY_IMPACT, this);
                        HitEntities.Add(Game.Players[i].Character);
                        didDamage = true;

                        MaskAchieveValid = false;
                    }
                }
            }

            return didDamage;
        }
        

        /// <summary>
        /// The first true assignment stops the current attack and triples speed, acceleration and
        /// friction (300 to 900, 1500 to 4500, 3000 to 9000). It also sets a fixed AI attack range
        /// and freezes movement. Repeated true assignments do nothing; false restores the base
        /// values and sets the AI range back to AI.Range.
        /// </summary>
        public bool Angry
        {
            get { return _Angry; }
            set
            {
                if (value)
                {
                    if (_Angry)
                        return;

                    _Angry = true;

                    StopAttacking();
                    
                    SpeedMax = 900;
                    Acc = 4500;
                    Friction = 9000;

                    if (AI != null)
                    {
                        AI.AttackRange = new Vector2f(220, 100);
                        AI.FaceTarget = false;
                    }

                    CanMove = false;
                    Model.SetFrame(5, 0);
                }
                else
                {
                    _Angry = false;

                    SpeedMax = 300;
                    Acc = 1500;
                    Friction = 3000;

                    if (AI != null)
                        AI.AttackRange = AI.Range;
                }
            }
        }

        /// <summary>
        /// The frame and sound start only when the model is not already on frame 9, so repeated
        /// calls don't restart them; passing false plays the roar locally without sending a network
        /// event.
        /// </summary>
        public void Roar(bool syncOverNetwork = true)
        {
            CanMove = false;

            if (AI != null)
                AI.CanMoveLeftAndRight = true;

            if (Model.CurrentFrame != 9)
            {
                Model.SetFrame(9, 0);
                Audio.PlaySound("voice/crusher/roarQuick.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.5f, Utils.RandomInt(100, 115) / 100f);
            }

            if (syncOverNetwork)
                NetworkObjectEvent(NET_ROAR);
        }

        /// <summary>
        /// Fires a boulder through RockThrower with the given angle, target and network id, then
        /// sets ThrewRock.
        /// </summary>
        public void ThrowRock(float angle, Vector2f startPos, Vector2f targetPos, int networkID)
        {
            RockThrower.Fire(startPos, angle, targetPos, null, networkID);
            ThrewRock = true;
        }



        /// <summary>
        /// Returns Health after the base damage, not the amount dealt.
        /// </summary>
        public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
        {
            base.Damage(amount, damageType, sourceObject, hitObject);

            // While calm, any hit clears MaskAchieveValid unless hitObject is a projectile whose
            // weapon is a RockThrower.
            if (MaskAchieveValid && !Angry && (hitObject == null || !(hitObject is Projectile) ||
                                        !((hitObject as Projectile).Weapon is RockThrower)))
                MaskAchieveValid = false;

           

            // Example: with HealthMax 800, the Crusher turns angry at 400 or below; the server
            // then broadcasts the change.
            if (!Angry && !IsDead() && Health <= HealthMax / 2f)
            {
                Angry = true;

                if (Game.IsServer)
                    NetworkObjectEvent(NET_ANGRY);
            }

            return Health;
        }

        /// <summary>
        /// If MaskAchieveValid survived, the unlock slot and the Steam achievement are granted. In
        /// local multiplayer every player with save data gets the unlock, and the achievement is
        /// set and stored once per such player.
        /// </summary>
        protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);

            Model.SetFrame(ANIM_RAGE_DEATH, 0);
            Audio.PlaySound("voice/crusher/death.ogg", 3, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * 1.5f, Utils.RandomInt(95, 105) / 100f);

            if (MaskAchieveValid)
            {
                if (Game.LocalMultiplayer)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] == null || Game.Players[i].SaveData == null) continue;

                        Game.Players[i].SaveData.FacewearUnlocks[15] = true;

                        if (Game.SteamworksEnabled)
                        {
                            Steamworks.SteamUserStats.SetAchievement("DARK_CRUSHER_MASK");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                    }
                }
                else
                {
                    Game.Player.SaveData.FacewearUnlocks[15] = true;

                    if (Game.SteamworksEnabled)
                    {
                        Steamworks.SteamUserStats.SetAchievement("DARK_CRUSHER_MASK");
                        Steamworks.SteamUserStats.StoreStats();
                    }
                }
            }
        }



        /// <summary>
        /// In base defence, an angry Crusher hitting a wall sets Attack. Clearing the waypoints
        /// ends the run at the wall, and a base object target marks the AI as attacking the wall.
        /// </summary>
        public override void HitWall()
        {
            base.HitWall();

            if (Game.Level.Mode == GameMode.BaseDefence && Angry)
                Attack = true;

            if (AI == null)
                return;

            if (AI.HasWaypoint)
                AI.RemoveWaypoints();

            if (Game.Level.Mode == GameMode.BaseDefence && AI.Target is BaseObject)
                AI.AttackingWall = 1;
        }

        /// <summary>
        /// Frame 8 is the one CheckAttack sets when an angry attack starts, so only that run in
        /// base defence reacts. Contact ends the run and sets Attack.
        /// </summary>
        public override void HitEntity(CollisionEntity entity)
        {
            base.HitEntity(entity);

            if (!Angry || Model.CurrentFrame != 8 || Game.Level.Mode != GameMode.BaseDefence)
                return;

            if (AI != null && AI.HasWaypoint)
                AI.RemoveWaypoints();

            Attack = true;
        }

        /// <summary>
        /// Written as AttackDamage, AttackDamageCharge, Angry; UnpackUpdateSpawn reads in the same
        /// order.
        /// </summary>
        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            buffer.Write(AttackDamage);
            buffer.Write(AttackDamageCharge);
            buffer.Write(Angry);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            AttackDamage = buffer.ReadUInt32();
            AttackDamageCharge = buffer.ReadUInt32();
            // Assigning through the setter applies the angry stats. A Crusher that is already
            // angry on spawn cannot award the mask.
            Angry = buffer.ReadBoolean();

            if (Angry)
                MaskAchieveValid = false;
        }

        /// <summary>
        /// Per-update state, read back by UnpackUpdate in this order.
        /// </summary>
        public override void PackUpdate(NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            buffer.Write(Attack);
            buffer.Write(InThrowingRockRange);
            buffer.Write(CanMove);
        }

        public override bool UnpackUpdate(NetBuffer buffer)
        {
            // If the base unpack fails, false is returned before any of these fields are read.
            if (!base.UnpackUpdate(buffer)) return false;

            Attack = buffer.ReadBoolean();
            InThrowingRockRange = buffer.ReadBoolean();
            CanMove = buffer.ReadBoolean();

            // A calm Crusher that is moving is shown on frame 2 after each update.
            if (!Angry && IsMoving())
                Model.SetFrame(2, 0);

            return true;
        }
    }
}
