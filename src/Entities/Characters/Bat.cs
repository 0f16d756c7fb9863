/*
 * A flying enemy that idles and, when asked to attack, stops, plays its attack animation and
 * lunges along its move angle. During a fixed range of animation frames it damages players, and in
 * base-defence mode AI survivors, that are in front of it and close by. Update starts attacks and,
 * after death above the level's top boundary, drops the body under gravity while keeping a shadow
 * node on that boundary. The server announces each attack with a network event carrying the move
 * angle, and spawn packets carry the randomised movement values.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.Entities.AI;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    class Bat : Character
    {
		/// <summary>
		/// Frame numbers within the attack animation: the lunge starts at the first and slows at
		/// the second, and frames 30 through 35 inclusive form the window in which hits land.
		/// </summary>
		const int LUNGE_SPEED_START = 30;
		const int LUNGE_SPEED_SLOW = 35;

		public bool BeingThrown = false;
		const int ANIM_IDLE = 1;
		const int ANIM_ATTACK = 2;
        const int ANIM_DEATH = 3;
        const int NET_ATTACK = 10;

		/// <summary>
		/// Entities already damaged by the current attack. It is replaced with a new list whenever
		/// an attack begins, so a surviving target is hit at most once per attack.
		/// </summary>
		List<PhysicalEntity> HitEntities = new List<PhysicalEntity>();
		public uint AttackDamage = 1000;
        float DeathFallVelocity = 0;
		/// <summary>
		/// Makes the initial lunge velocity and woosh sound happen once per attack, even if frame
		/// 30 is reported on more than one animation update.
		/// </summary>
		bool Lunged = false;

		public Bat(Game game) : base(game, Graphics.GetAnimatedSprite(game,"character/bat/bat.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Character_Bat;
			Collision_Body = new RectangleShape(new Vector2f(80, 80));
			Collision_Body.Origin = new Vector2f(40, 180);
			Collision_Base = new RectangleShape(new Vector2f(60, 40));
			Collision_Base.Origin = new Vector2f(30, 35);

			Floating = true;
            IgnoreLevelCollision = true;
			IgnoreEntityCollision = true;
			CanBeSetOnFire = false;

            Model.GotoAndStop(ANIM_IDLE);

			HealthMax = 6000;
			Health = HealthMax;
			SpeedMax = Utils.RandomInt(3000, 5000) / 10;
			Acc = Utils.RandomInt(12000, 20000)/ 10;
			// Friction matches acceleration, so the bat slows down as quickly as it speeds up.
			Friction = Acc;

			RemoveOnDeath = false;
			// The body stays in the world after death so the death animation and fall can play,
			// and it is removed when that animation ends.
			RemoveOnDeathAnimationEnd = true;
			TurnAroundOnMove = true;
			IgnoreLevelBoundaries = true;
		}

		public override void SetAI(ArtificialIntelligence ai)
		{
			base.SetAI(ai);
			if (AI != null)
			{
				AI.Range = new Vector2f(Utils.RandomInt(200, 380), Utils.RandomInt(200, 330));
				AI.AttackRange = new Vector2f(400, 350);
				AI.SetAttackGap(2);
				AI.SearchForTarget = Game.Level.Mode == TALBETRA.Levels.GameMode.BaseDefence;
                AI.DontMoveOnYAxisUntilDistance = Utils.RandomInt(500, 900);
                AI.UseNavNodes = false;
                AI.CanAlwaysSee = true;
				AI.RngCloseTargets = 400;
			}
		}

		public void SetDifficulty(float multi = 1)
		{
			// The multiplier scales the current HealthMax, so repeated calls compound; for example
			// 1.5 turns 6000 into 9000.
			if (multi == 1) return;
			HealthMax = (uint)Math.Round(HealthMax * multi);
			Health = HealthMax;
		}

		public override void AnimationUpdate(object sender, EventArgs e)
		{
			base.AnimationUpdate(sender, e);
			if (IsDead()) return;

			// Top-level frame 2 is the attack animation. Any other frame is forced back to idle.
			if (Model.CurrentFrame == 2)
			{
				// On the attack animation's last frame the attack ends: movement, facing and
				// network interpolation are restored, and the model returns to idle.
				if (Model.Anim.CurrentFrame == Model.Anim.TotalFrames)
				{
					InterpolateNetworkPos = true;
					Attacking = false;
					CanMove = true;
					StopMoving();
					if (AI != null)
					{
						AI.FaceTarget = true;
						if (!DefaultVelocityApplication)
						{
							AI.UpdateMoveAngle = true;
						}
					}
					Model.SetFrame(ANIM_IDLE);
				}
				else
				{
					if (Model.Anim.CurrentFrame == LUNGE_SPEED_START && !Lunged)
					{
						Velocity = VelocityBasedOnMoveAngle(1750);
						Audio.PlayRandomSound(Assets.Sounds_Woosh, 0, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1.5F);
						Lunged = true;
					}
					else if (Model.Anim.CurrentFrame == LUNGE_SPEED_SLOW)
                    {
						Velocity = VelocityBasedOnMoveAngle(1500);
						DefaultSlowdown = true;
						CanBePushed = true;
					}

					if (Model.Anim.CurrentFrame >= LUNGE_SPEED_START && Model.Anim.CurrentFrame <= LUNGE_SPEED_SLOW)
                    {
						bool HitPlayer = false;
						for (int i = 0; i < Game.Players.Count; i++)
						{
							// A player is skipped unless its character exists and can take damage,
							// lies on the side the bat faces (ScaleX 1 requires X at or right of
							// the bat, -1 at or left), and is within 180 vertically and 300
							// horizontally. It is also skipped if it was already hit. For example,
							// a bat at X 500 facing right reaches a player at 700 but not one at
							// 450.
							if (!(Game.Players[i] != null && Game.Players[i].Character != null && Game.Players[i].Character.CanTakeDamage && (ScaleX != 1 || Game.Players[i].Character.X >= X) && (ScaleX != -1 || Game.Players[i].Character.X <= X) && (Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) <= 180 && Math.Abs(Position.X - Game.Players[i].Character.Position.X) <= 300)) || HitEntities.IndexOf(Game.Players[i].Character) != -1) continue;
							Game.Players[i].Character.Damage(AttackDamage, 0, this);
							// Only targets still alive after the hit are recorded.
							if (Game.Players[i].Character != null && !Game.Players[i].Character.IsDead()) HitEntities.Add(Game.Players[i].Character);
							HitPlayer = true;
						}
						if (Game.Level.Mode == Levels.GameMode.BaseDefence)
						{
							for (int i = 0; i < Game.AISurvivors.Count; i++)
							{
								if (!(Game.AISurvivors[i] != null && Game.AISurvivors[i].CanTakeDamage && !Game.AISurvivors[i].IsDead() && (ScaleX != 1 || Game.AISurvivors[i].X >= X) && (ScaleX != -1 || Game.AISurvivors[i].X <= X) && (Math.Abs(Position.Y - Game.AISurvivors[i].Position.Y) <= 180 && Math.Abs(Position.X - Game.AISurvivors[i].Position.X) <= 300)) || HitEntities.IndexOf(Game.AISurvivors[i]) != -1) continue;
								Game.AISurvivors[i].Damage(AttackDamage, 0, this);
								if (i < Game.AISurvivors.Count && Game.AISurvivors[i] != null && !Game.AISurvivors[i].IsDead()) HitEntities.Add(Game.AISurvivors[i]);
								HitPlayer = true;
							}
						}
						if (HitPlayer) Audio.PlaySound("weapons/melee/sfx_sharp_hit_1.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1 + Utils.RandomInt(15, 30) / 100F);
					}

					if (AI != null) AI.TargetClosestPlayer(false);
				}
            }
			else
			{
				Model.SetFrame(ANIM_IDLE);
			}
		}

		public override void Update(float dt)
		{
			base.Update(dt);
			if (IsDead())
			{
                // While dead and above the top boundary, the body accelerates downward. Once it
                // passes the boundary it is clamped there and the shadow offset is zeroed; until
                // then the shadow is offset by the remaining height so it stays on the boundary
                // line.
                if (Y < Game.Level.Boundaries.Top)
                {
                    DeathFallVelocity += Game.Gravity * dt;
                    Y += DeathFallVelocity * dt;
                    if (Y > Game.Level.Boundaries.Top)
                    {
                        Y = Game.Level.Boundaries.Top;
                        Model.Anim.GetNode("shadow").Y = 0;
                    }
                    else
                    {
                        Model.Anim.GetNode("shadow").ReverseTransformOrder = true;
                        Model.Anim.GetNode("shadow").Y = (Game.Level.Boundaries.Top - Y);
                    }
                }
            }
			else
			{
				// Starting an attack freezes movement, clears the hit list and turns off slowdown
				// and pushing. The lunge velocity is therefore undamped until the slow frame turns
				// them back on.
				if (Attack && !Attacking)
				{
					Attacking = true;
					CanMove = false;
					StopMoving();
					Velocity = new Vector2f();
					HitEntities = new List<PhysicalEntity>();
					DefaultSlowdown = false;
					CanBePushed = false;
					if (AI != null)
					{
						AI.FaceTarget = false;
						if (!DefaultVelocityApplication) AI.UpdateMoveAngle = false;
					}
					Model.SetFrame(ANIM_ATTACK);
					Lunged = false;
                    // Only the server broadcasts the attack. The payload is read back with
                    // ReadFloat in OnNetworkObjectEvent.
                    if (Game.IsServer) NetworkObjectEvent(NET_ATTACK, new object[] { MoveAngle });
				}
				// A thrown bat regains control once it comes to rest and then starts looking for
				// targets.
				if (BeingThrown && Velocity.X == 0 && Velocity.Y == 0)
				{
					CanMove = true;
					BeingThrown = false;
					AI.SearchForTarget = true;
				}
				// The same shadow offset as in the fall applies to a live bat above the top
				// boundary.
				if (Y < Game.Level.Boundaries.Top)
                {
                    Model.Anim.GetNode("shadow").ReverseTransformOrder = true;
					Model.Anim.GetNode("shadow").Y = (Game.Level.Boundaries.Top - Y);
                }
            }
		}

		protected override void OnDeath(object sourceObject = null, uint damageType = 0)
        {
            base.OnDeath(sourceObject, damageType);
            // Switching to the death frame also means AnimationUpdate stops running attack logic,
            // because it returns early once the bat is dead.
            Model.SetFrame(ANIM_DEATH);
			IgnoreEntityCollision = true;
			StopMoving();
			Velocity = new Vector2f();
		}

		public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
		{
			return base.Damage(amount, damageType, sourceObject, hitObject);
		}

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            if (eventID == NET_ATTACK)
            {
				// Clients mirror the server's attack setup. Interpolation is turned off so the
				// local lunge is not pulled toward network positions, and it is turned back on
				// when the attack animation ends.
				MoveAngle = args.ReadFloat();
				InterpolateNetworkPos = false;
				Attacking = true;
				CanMove = false;
				StopMoving();
				Velocity = new Vector2f();
				HitEntities = new List<PhysicalEntity>();
				DefaultSlowdown = false;
				CanBePushed = false;
				Model.SetFrame(ANIM_ATTACK);
			}
		}

		public override void PackUpdateSpawn(NetBuffer buffer)
		{
			base.PackUpdateSpawn(buffer);
			// These values are randomised in the constructor. They must be written in the same
			// order UnpackUpdateSpawn reads them, so every peer uses the server's values.
			buffer.Write(SpeedMax);
			buffer.Write(Acc);
			buffer.Write(Friction);
		}

		public override void UnpackUpdateSpawn(NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);
			SpeedMax = buffer.ReadFloat();
			Acc = buffer.ReadFloat();
			Friction = buffer.ReadFloat();
		}
	}
}
