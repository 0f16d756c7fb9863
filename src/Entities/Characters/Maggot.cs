using System;
using Lidgren.Network;
using SFML.System;
using SFML.Window;
using TALBETRA.Entities.AI;
using TALBETRA.Display;
using SFML.Graphics;
using TALBETRA.Levels;
using TALBETRA.Effects.Particles;
using TALBETRA.Effects;

namespace TALBETRA.Entities.Characters
{
	class Maggot : Character
	{
		Shadow Shadow;

		float GroundY = 0;
		float ActualX = 0;

		bool RotateBackQuickly = true;

		float VelocityZ = 0;

		Vector2f LastJumpPos;

		float DamageDelayTimer = 0.5f;

		public Maggot(Game game)
		: base(game, Graphics.GetAnimatedSprite(game, "character/maggot/maggot.xml", true, true))
		{
			//create collision body rect shape now we have the sprite
			SpawnType = ObjectSpawnType.Character_Maggot;
			Collision_Body = new RectangleShape(new Vector2f(60, 30));
			Collision_Body.Origin = new Vector2f(30,25);
			Collision_Base = new RectangleShape(new Vector2f(60, 30));
			Collision_Base.Origin = new Vector2f(30, 25);

			IgnoreEntityCollision = true;
			IgnoreLevelCollision = true;
			IgnoreLevelBoundariesSide = true;
			IgnoreAllCollision = true;

			//maggot is an animated sprite model _however_ we still want to use a single still frame for display
			//but maintain the frame data
			Model.GotoAndStop(1);

            // Acceleration and friction at 20 times top speed mean it reaches and loses speed in
            // about 1/20 of a second.
            SpeedMax = Utils.RandomInt(375, 440);
            Acc = SpeedMax * 20;
			Friction = Acc;

			YSpeedMod = 0.4f;

            HealthMax = 3000;
			Health = HealthMax;
			ProjHitCountWorth = 0;

			//set random direction
			if(Utils.RandomInt(0,1) == 0)
				ScaleX = -1;

			CanTakeDamage = false;
		}

		//on game init
		public override void Init()
		{
			base.Init();

			if(Game.IsServer)
			{
				//its an enemy
				if(Game.AIManager != null)
				{
					// Counted on the server only; the handlers attached here keep the AI manager's
					// enemy count in step when it is removed or dies.
					Game.AIManager.EnemyCount ++;
					Removed += Game.AIManager.OnEnemyRemoved;
					Death += Game.AIManager.OnEnemyDeath;
				}
			}
		}

		//from base
		public override void SetAI(ArtificialIntelligence ai)
		{
			base.SetAI(ai); //set base ai properties (overwritten with below)

			if(AI != null)
			{
				// Y range of 25 to 60 units keeps it lined up closely with its target on the
				// vertical axis.
				AI.Range = new Vector2f(0, Utils.RandomInt(250,600)/10f);
				AI.DontMoveOnYAxisUntilDistance = Utils.RandomInt(500,1200);

				AI.UseNavNodes = false; //dont use nav nodes when we have reached our target to move off to another part. head straight for hte kill

				AI.CanAlwaysSee = true;

				AI.IgnoreDummyTargets = true; //to not waste time

				AI.TargetClosestPlayer();
			}
		}

		public override void OnAdded()
		{
			base.OnAdded();
			AddShadow(Game.Layer_Other);
		}

		public override void OnRemoved()
		{
			base.OnRemoved();
			RemoveShadow();
		}

		//update everframe
        public override void Update(float dt)
        {
			//for particles to work, we need to allow them to update
			if(!(Parent is Particle))
				base.Update(dt);

			if(IsDead()) return;

			UpdateShadow();

			DamageDelayTimer -= dt;

			if(DamageDelayTimer <= 0)
			{
				// Clamped so the timer stays at 0 rather than running ever more negative.
				DamageDelayTimer = 0;
				CanTakeDamage = true;
			}

			// Nothing past this point runs while a particle carries it: no AI, jumping or merging.
			if(Parent is Particle)
				return;
			
			// One-time snap back to upright after spawning, at 1440 degrees per second.
			if(RotateBackQuickly && Rotation != 0)
			{
				Rotation = Utils.StepTo(Rotation, 0, 1440 * dt);

				if(Rotation == 0)
					RotateBackQuickly = false;
			}

			// A server-side maggot without AI, for example one released from a particle, gets
			// default AI on its first update.
			if(Game.IsServer && AI == null)
			{
				SetDefaultAI();
				AI.TargetClosestPlayer();
			}

			// VelocityZ of exactly 0 means grounded; any jump sets it to at least -600, so the two
			// branches never mix.
			if(VelocityZ == 0)
			{
				//if tilted rotate back quickly
				if(Model.Rotation != 0)
					Model.Rotation = Utils.StepTo(Model.Rotation, 0, 1440 * dt);

				bool actNow = false;

				for (int i = 0; i < Game.Players.Count; i ++)
				{
					//if off the ground and approx on a target for x
					if(Game.Players[i] != null && Game.Players[i].Character != null && !Game.Players[i].Character.IsDead() &&
						Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) <= 60 && Math.Abs(Position.X - Game.Players[i].Character.Position.X) <= 120)
					{
						// A negative Z velocity lifts the model; a value from 600 to 1000 only
						// picks how high the leap goes before gravity brings it back.
						VelocityZ = -Utils.RandomInt(600,1000); //random height in air to hover in

						//our target, jump acitsons!
						Model.Anim.GotoAndStop(1);

						// Range is zeroed while airborne so the AI closes in fully under the
						// target; it is re-randomised on landing.
						if(AI != null)
							AI.Range = new Vector2f(0,0);

						actNow = true;
						break;
					}
				}

				//if no players, lets hunt survivors instead
				if(!actNow && Game.Level.Mode == GameMode.BaseDefence)
				{
					for (int i = 0; i < Game.AISurvivors.Count; i ++)
					{
						if(Game.AISurvivors[i] is Rupert && !Game.AISurvivors[i].IsDead() && Math.Abs(Position.Y - Game.AISurvivors[i].Position.Y) <= 60 && Math.Abs(Position.X - Game.AISurvivors[i].Position.X) <= 120)
						{
							VelocityZ = -Utils.RandomInt(600,1000); //random height in air to hover in

							//our target, jump acitsons!
							Model.Anim.GotoAndStop(1);

							if(AI != null)
								AI.Range = new Vector2f(0,0);

							break;
						}
					}
				}
			}
			else
			{
				VelocityZ += Game.Gravity * dt;

				// Once airborne, VelocityZ is negative (upward) and gravity adds to it each frame;
				// the landing test looks one step ahead so Model.Y is clamped to 0 instead of
				// dipping below the ground.
				if(Model.Y + (VelocityZ * dt) > 0)
				{
					VelocityZ = 0; //stop and reset
					Model.Y = 0;

					//land hit! 
					Model.Anim.GotoAndPlay(1);

					if(AI != null)
						AI.Range = new Vector2f(0,Utils.RandomInt(250,600)/10f); //200

					return;
				}

				//move pos up
				Model.Y = Model.Y + (VelocityZ * dt);

				if(ScaleX == 1)
				{
					//face towards last jump pos
					Model.Rotation = (float)Utils.GetAngle(LastJumpPos, new Vector2f(X, Model.Y));
				}
				else
				{
					//face away from last jump pos
					Model.Rotation = -(float)Utils.GetAngle(LastJumpPos, new Vector2f(X, Model.Y)) - 180;
				}

				if(Game.IsServer)
				{
					//if off the ground and approx on a target for x
					bool ateSomething = false;

					for (int i = 0; i < Game.Players.Count; i ++)
					{
						if(Game.Players[i] != null && Game.Players[i].Character != null && !Game.Players[i].Character.IsDead() &&
							Math.Abs(Position.Y - Game.Players[i].Character.Position.Y) <= 30 && Math.Abs(Position.X - Game.Players[i].Character.Position.X) <= 30)
						{
							//our target, jump acitsons!

							NetworkObjectEvent(10); //explode -- merge into host player!

							//add to target
							(Game.Players[i].Character as Rupert).AddMaggot();

							if(Parent != null)
								Parent.RemoveChild(this);

							ateSomething = true;
							break;
						}
					}

					//if no players, lets hunt survivors instead
					if(!ateSomething && Game.Level.Mode == GameMode.BaseDefence)
					{
						for (int i = 0; i < Game.AISurvivors.Count; i ++)
						{
							if(Game.AISurvivors[i] is Rupert && !Game.AISurvivors[i].IsDead() &&
								Math.Abs(Position.Y - Game.AISurvivors[i].Position.Y) <= 30 && Math.Abs(Position.X - Game.AISurvivors[i].Position.X) <= 30)
							{
								//our target, jump acitsons!
								NetworkObjectEvent(10); //explode

								//add to target
								(Game.AISurvivors[i] as Rupert).AddMaggot();

								if(Parent != null)
									Parent.RemoveChild(this);

								break;
							}
						}
					}
				}
			}

			// Stored every frame so the next frame's rotation points along the path just
			// travelled.
			LastJumpPos = new Vector2f(X, Model.Y);
        }

		public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
		{
			//if the delay time is still applying, forget about any damage at all
			if(DamageDelayTimer > 0)
				return Health;

			base.Damage(amount, damageType, sourceObject, hitObject);

			return Health;
		}

		protected override void Bleed(uint damageType = 0, Vector2f pos = default(Vector2f), float volume = 1)
		{
			//rupert blood
			Particle.Explosion(pos == default(Vector2f) ? new Vector2f(ColPosition.X, ColPosition.Y+10) : pos, Utils.RandomInt(1,3),
				Utils.RandomInt(0,1) == 0 ? Game.Layer_OtherAbove : Game.Layer_Other, Game, ObjectSpawnType.Blood_Chunk, ColPosition.Y, new MinMax(-50,50),
				new MinMax(-1200, -350), new MinMax(-450,450), 500, true, false, 0, false, true, ObjectSpawnType.Blood,
				false, 0, -1, -1, Utils.RandomInt(50,70), BloodTint);


			if(volume != 0)
				Audio.PlayRandomSound(Assets.Sounds_Splat, 0, volume*0.6f*Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1);
		}

		public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
		{
			base.OnNetworkObjectEvent(eventID, args);

			if(eventID == 10)
			{
				//die
				if(Parent != null)
				{
					Parent.RemoveChild(this); //host merges
				}
			}
		}

		///////// SHADOW
	
		public void AddShadow(DisplayObject layer)
		{
			Shadow = new Shadow();
			Shadow.Alpha = 51; //30%!
			layer.AddChild(Shadow);

		}

		public void RemoveShadow()
		{
			// Safe to call more than once; a second call does nothing.
			if(Shadow == null) return;

			if(Shadow.Parent != null)
				Shadow.Parent.RemoveChild(Shadow);
			
			Shadow = null;
		}

		private void UpdateShadow()
		{
			if(Shadow == null) return;

			//get the base y and x, and the the difference of them, for scale
			float scalar = 1;

			if(Parent is Particle)
			{
				GroundY = (Parent as Particle).GroundY;

				// Shadow shrinks with height above the ground: 500 units up gives scale 0.5, and
				// it never goes below 0.1 (the cap of 0.9).
				scalar = 1 - (float)(Math.Min(Math.Abs(GroundY - Parent.Y)/1000, 0.9f));

				ActualX = Parent.X;
			}
			else
			{
				GroundY = Y; //no displacement due to height
				// Same scaling from the model's own Z offset, so a 300-unit leap gives a shadow at
				// 0.7 size.
				scalar = (float)(1 - Math.Min(Math.Abs(Model.Y)/1000, 0.9f));

				ActualX = X;
			}

            // Shadow width follows the body node's current transformed size, and its height is 40%
            // of that.
            Vector2f size = Model.Anim.GetNode("body").TransformedSize();

            Shadow.Update(new Vector2f(ActualX, GroundY), size.X*scalar, size.Y*0.4f*scalar);
		}
	}
}
