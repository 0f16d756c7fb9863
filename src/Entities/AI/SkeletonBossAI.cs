/*
 * Runs the skeleton boss, which never moves sideways and only shifts up and down while its two
 * arms attack. Update counts down two timers that drive the spike attacks. It then picks a
 * vertical TargetY from the target's height and the boss state, and sets MoveUp or MoveDown. Tick
 * places bone spikes: during a spike-everywhere round it scatters them around players and across
 * the level until 40 exist, and while SpikePlayersOutOfRange is set it spikes players outside the
 * arms' reach. CheckAttack throttles attacks with AttackGap and picks which arm swings and with
 * which attack type.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Levels;

namespace TALBETRA.Entities.AI
{
    class SkeletonBossAI : ArtificialIntelligence
    {
        /// <summary>
        /// Quadrilateral in level coordinates; its left edge slants from X 1716 at Y 407 to X 1944
        /// at Y 1080. It decides which players count as out of range, and its first point's X caps
        /// spike placement after a return.
        /// </summary>
        ConvexShape AttackArea;

        List<BoneSpike> Spikes = new List<BoneSpike>();
        public bool SpikePlayersOutOfRange = false;
        public float SpikePlayersOutOfRangeDelayTimer = -1;
        public bool SpikeEverywhere = false;
        public int SpikeEverywhereRounds = 0;
        public bool SpikeEverywhereReturnAfterOneRound = false;
        public float SpikeEverywhereButNotPastX = -1;
        /// <summary>
        /// Pause before a filled round is resolved or before the next round begins; zero or less
        /// means no pause is running.
        /// </summary>
        float SpikeEverywhereTimer = 0;

        float TargetY = 862;
        float TargetYMid = 862;

        public SkeletonBossAI(Game game): base(game) { }


        public override void Init(Character obj)
        {
            base.Init(obj);

            MoveWhenInAttackRange = false;
            FaceTarget = false;

            Range = new Vector2f(4000, 2000);
            AttackRange = new Vector2f(1250, 2000);
            AttackGap = 1.5f;
            CanMoveLeftAndRight = false;
            DefaultMovement = false;

            Obj.DefaultVelocityApplication = true;

            AttackArea = new ConvexShape(4);
            AttackArea.SetPoint(0, new Vector2f(1716, 407));
            AttackArea.SetPoint(1, new Vector2f(2910, 407));
            AttackArea.SetPoint(2, new Vector2f(2910, 1080));
            AttackArea.SetPoint(3, new Vector2f(1944, 1080));

            
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // When the delay runs out, out-of-range spiking switches on. The timer is left at 0,
            // so this happens once.
            if (SpikePlayersOutOfRangeDelayTimer > 0)
            {
                SpikePlayersOutOfRangeDelayTimer -= dt;
                if (SpikePlayersOutOfRangeDelayTimer <= 0)
                {
                    SpikePlayersOutOfRangeDelayTimer = 0;
                    SpikePlayersOutOfRange = true;
                }
            }

            if (SpikeEverywhereTimer > 0)
            {
                SpikeEverywhereTimer -= dt;
                if (SpikeEverywhereTimer <= 0)
                {
                    SpikeEverywhereTimer = 0;

                    // Forty or more spikes means the round was filled and is now being resolved.
                    // Fewer means the timer was the pause before a round, so the else branch
                    // starts one or brings the boss back.
                    if (Spikes.Count >= 40)
                    {
                        // first marks that the next living spike becomes a skeleton instead of
                        // being destroyed. The counter check rearms it every third spike while
                        // EnemyCount stays below MaxEnemies, so living spikes 0, 1, 4, 7, 10 and
                        // so on spawn skeletons and the rest are killed with their own health.
                        bool first = true;
                        int spikesInTime = 0;
                        for (int i = 0; i < Spikes.Count; i++)
                        {
                            if (Spikes[i] == null || Spikes[i].IsDead()) continue;

                            if (first)
                            {
                                Spikes[i].SpawnSpikeSkeleton();
                                first = false;
                            }
                            else
                            {
                                Spikes[i].Damage(Spikes[i].Health, 0);
                            }

                            if (!first && Game.AIManager.EnemyCount < Game.AIManager.MaxEnemies && spikesInTime % 3 == 0)
                            {
                                first = true;
                            }
                            spikesInTime++;
                        }
                        Spikes.Clear();

                        SpikeEverywhere = false;

                        // With rounds left, one is used up and the pause before the next round is
                        // 4 seconds for a single-round return, else 8.
                        if (SpikeEverywhereRounds > 0)
                        {
                            SpikeEverywhereRounds--;

                            SpikeEverywhereTimer = (SpikeEverywhereReturnAfterOneRound) ? 4 : 8;

                            SkeletonBoss bob = (Obj as SkeletonBoss);
                            // A hidden boss comes back now when SpikeEverywhereReturnAfterOneRound
                            // is set, and later rounds only spike left of X 1716. After the last
                            // round the pause becomes 5.
                            if (!bob.Visible)
                            {
                                if (SpikeEverywhereReturnAfterOneRound)
                                {
                                    bob.Return(true);
                                    SpikeEverywhereButNotPastX = AttackArea.GetPoint(0).X;
                                }
                                if (SpikeEverywhereRounds == 0)
                                {
                                    SpikeEverywhereTimer = 5;
                                }
                            }
                            else if (SpikeEverywhereReturnAfterOneRound && SpikeEverywhereRounds == 0)
                            {
                                // A visible boss finishing its last quick round hands over to
                                // out-of-range spiking.
                                SpikePlayersOutOfRange = true;
                            }
                        }
                    }
                    else
                    {
                        // Reached when the pause expires with fewer than 40 spikes: a hidden boss
                        // with no rounds left returns, otherwise the next round begins.
                        if (!(Obj as SkeletonBoss).Visible && SpikeEverywhereRounds == 0) (Obj as SkeletonBoss).Return(true);
                        else SpikeEverywhere = true;
                    }
                }
            }

            if (Target == null) return;


            SkeletonBoss caster = (SkeletonBoss)Obj;


            
            
            // Leaning uses two thresholds: it starts beyond 780 horizontal distance and stops only
            // below 670, so distances between them keep the current pose.
            if (caster.Retrating == 0 && !caster.SmashHead)
			{
                if (!caster.LeanForward && Math.Abs(Obj.X - Target.X) > 780)
                {
                    caster.LeanForward = true;
                }
				else if (caster.LeanForward && Math.Abs(Obj.X - Target.X) < 670)
				{
                    caster.LeanForward = false;
                }
			}


            // SmashHead follows the target's height, clamped to 400..920: a target at Y 600 gives
            // 550, and one at Y 300 gives 400.
            if (caster.SmashHead)
            {
                if (Target.Y < 450)
                {
                    TargetY = 400;
                }
                else if (Target.Y > 970)
                {
                    TargetY = 920;
                }
                else
                {
                    TargetY = Target.Y - 50;
                }
            }
            else if (caster.ArmBack.FallOff)
            {
                // With the back arm gone, a target above 575 pulls the boss to 600; otherwise it
                // rests at TargetYMid.
                if (Target.Y < 575)
                {
                    TargetY = 600;
                }
                else
                {
                    TargetY = TargetYMid;
                }
            }
            else
            {
                // A target at or above 520 lifts the boss to 750 when leaning and 800 when not.
                if (Target.Y <= 520)
                {
                    TargetY = (caster.LeanForward) ? 750 : 800;
                }
                else
                {
                    TargetY = TargetYMid;
                }
            }

            // The 5-unit dead zone stops jitter: at Y 860 with TargetY 862 neither flag is set.
            caster.MoveUp = Obj.Y - 5 > TargetY;
            caster.MoveDown = Obj.Y + 5 < TargetY;
		}

		protected override void Tick()
        {
            base.Tick();


            // Spikes are added only while no pause runs, so placement stops once 40 are in and the
            // resolve pause starts (3 seconds for a single-round return, 6 otherwise).
            if (SpikeEverywhere && SpikeEverywhereTimer <= 0)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i] == null || Game.Players[i].Character == null || Game.Players[i].Character.IsDead()) continue;

                    if (SpikeEverywhereButNotPastX != -1 && Game.Players[i].Character.X > SpikeEverywhereButNotPastX) continue;

                    if (Utils.RandomInt(0, 5) == 0)
                    {
                        Vector2f pyPos = Game.Players[i].Character.Position;
                        // The second argument is 1 on the right half of the level's width and 3 on
                        // the left. This spike lands on the player's current position.
                        Spikes.Add((Obj as SkeletonBoss).Spike(pyPos, (pyPos.X > Game.Level.Boundaries.Width / 2) ? 1 : 3, false, 0.4f));
                    }
                    if (Utils.RandomInt(0, 3) == 0)
                    {
                        // The target point is offset by GetActualVelocity with 0.5, or 0.25 when
                        // the player cannot move, so the spike lands ahead of them.
                        Vector2f pyPos = Game.Players[i].Character.Position + Game.Players[i].Character.GetActualVelocity((Game.Players[i].Character.CanMove) ? 0.5f : 0.25f);
                        Spikes.Add((Obj as SkeletonBoss).Spike(pyPos, (pyPos.X > Game.Level.Boundaries.Width / 2) ? 1 : 3, false, 0.5f));
                    }
                }


                int max = ((Obj as SkeletonBoss).Angry) ? 6 : 3;
                // Two more spikes go at random points across the level each tick, up to the X cap
                // when set, with a delay argument between 0.5 and 2.0.
                for (int i = 0; i < 2; i++)
                {
                    Vector2f p = new Vector2f(Utils.RandomInt(10, (SpikeEverywhereButNotPastX == -1) ? Game.Level.Boundaries.Width - 10 : SpikeEverywhereButNotPastX), Utils.RandomInt(Game.Level.Boundaries.Top + 10, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 20));
                    Spikes.Add((Obj as SkeletonBoss).Spike(p, (p.X > Game.Level.Boundaries.Width / 2) ? 1 : 3, false, Utils.RandomInt(5, 20) / 10f));
                }

                if (Spikes.Count >= 40)
                {
                    SpikeEverywhereTimer = (SpikeEverywhereReturnAfterOneRound) ? 3 : 6;
                }
            }

            if (SpikePlayersOutOfRange)
            {


                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // A player is skipped when dead, or unable to move unless leaping, or below X
                    // 2700 while past X 1984, inside AttackArea or during remaining rounds. So
                    // spiked players are those at X 2700 or more, or those at X 1984 or less
                    // outside the area with no rounds left.
                    if (Game.Players[i] == null || Game.Players[i].Character == null || Game.Players[i].Character.IsDead() || !(Game.Players[i].Character.CanMove || (Game.Players[i].Character as Rupert).Leaping) || ((Game.Players[i].Character.X > 1984 || Collision.InPolygon(AttackArea, Game.Players[i].Character.Position) || SpikeEverywhereRounds > 0) && Game.Players[i].Character.X < 2700)) continue;


                    // A player with Velocity.X or Velocity.Y above 150 gets an extra spike at
                    // their current spot; every player reaching this point also gets the leading
                    // spike below.
                    if (Game.Players[i].Character.CanMove && (Game.Players[i].Character.Velocity.X > 150 || Game.Players[i].Character.Velocity.Y > 150))
                    {
                        (Obj as SkeletonBoss).Spike(Game.Players[i].Character.Position, (Game.Players[i].Character.X > 2700) ? 1 : 3, true, 0.4f);
                    }

                    (Obj as SkeletonBoss).Spike(Game.Players[i].Character.Position + Game.Players[i].Character.GetActualVelocity((Game.Players[i].Character.CanMove) ? 0.5f : 0.25f), (Game.Players[i].Character.X > 2700) ? 1 : 3, true, 0.5f);
                }
            }
		}

		protected override void CheckAttack()
		{
			if (Target != null && Obj.CanAttack && !((SkeletonBoss)Obj).SmashHead)
			{
				// Whenever no gap timer runs, both arms are lowered, attacking is blocked and a
				// 1.5 second gap starts. The arm checks below still run in this same call.
				if (!AttackGapTimerRunning && AttackGap != 0)
				{
					((SkeletonBoss)Obj).ArmFront.Attack = false;
					((SkeletonBoss)Obj).ArmBack.Attack = false;
					Obj.CanAttack = false;

					AttackGapTimer = AttackGap;
					AttackGapTimerRunning = true;
				}

				if (Target.X < Obj.X - AttackRange.X) return;
				 
				SkeletonBoss caster = (SkeletonBoss)Obj;
                if (caster.Retrating != 0) return;

                // Each arm whose CurrentFrame is 1 and whose InAttackRange check passes for the
                // target gets attack type 1.
                if (caster.ArmFront.CurrentFrame == 1 && caster.InAttackRange(Target.Position, true, 60, 40))
				{
					caster.ArmFront.Attack = true;
					caster.ArmFront.CurrentAttackType = 1;
				}
				if (caster.ArmBack.CurrentFrame == 1 && caster.InAttackRange(Target.Position, false, 60, 40))
				{
					caster.ArmBack.Attack = true;
					caster.ArmBack.CurrentAttackType = 1;
				}
				
				
				

				// The type 2 choices below can overwrite a type 1 already set on the same arm.
				// With only the front arm left, a target more than 130 above it gets a type 2
				// front attack.
				if (caster.ArmBack.FallOff && !caster.ArmFront.FallOff && caster.ArmFront.CurrentFrame == 1 && (Target.Y < caster.ArmFront.Y - 130))
				{
					caster.ArmFront.CurrentAttackType = 2;
					caster.ArmFront.Attack = true;
				}
				else if (caster.InBetweenArms(Target.Position))
				{
					
					// r of 0 or 1 picks the front arm, 3 or more the back arm, and 2 both, each
					// still needing CurrentFrame 1.
					int r = Utils.RandomInt(0, 4);

					if (caster.ArmFront.CurrentFrame == 1 && r <= 2)
					{
						caster.ArmFront.CurrentAttackType = 2;
						caster.ArmFront.Attack = true;
					}
					if (caster.ArmBack.CurrentFrame == 1 && r >= 2)
					{
						caster.ArmBack.CurrentAttackType = 2;
						caster.ArmBack.Attack = true;
					}
				}
				
			}
		}
	}
}
