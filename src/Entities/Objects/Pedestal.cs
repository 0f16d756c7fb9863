/*
 * A fixed level object that first plays a one-shot rise animation and then swaps in a static model
 * that can be damaged. Update watches for the animation's last frame, enables damage and tells the
 * ParliamentBuilding wizard the pedestal has risen. Damage spawns rubble as damage accumulates,
 * steps the model through worse-looking frames and shrinks the shield as health falls. Death
 * unshields the wizard and scatters book debris. Spawn packing sends the position and whether the
 * rise is done, so a receiver can skip the animation through InstantRise.
 */
using Lidgren.Network;
using TALBETRA.Display;
using TALBETRA.Levels;

using SFML;
using SFML.System;
using SFML.Window;
using SFML.Graphics;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Objects
{
	class Pedestal : PhysicalEntity
	{
		private AnimatedSprite RiseAnim;

		private float ShieldScale = 1f;
		private float ShieldScaleTarget = 1f;

		/// <summary>
		/// Running damage total for rubble. Each time it reaches 2000, one piece spawns and 2000 is
		/// subtracted, so a single 5000 hit yields one piece and carries 3000 over.
		/// </summary>
		private uint DebrisDamageCount = 0;




		public Pedestal(Game Game)
			: base(Game)
		{
			SpawnType = ObjectSpawnType.Pedestal;


			Collision_Body = new RectangleShape(new Vector2f(50, 140));
			Collision_Body.Origin = new Vector2f(25, 100);

			Collision_Base = new RectangleShape(new Vector2f(64, 45));
			Collision_Base.Origin = new Vector2f(32, 5);



			Model = Graphics.GetAnimatedSprite(Game, "object/level/pedestal.xml", true);
			(Model as dynamic).GotoAndStop(1);
			AddChild(Model);
			// Hidden until the rise animation is finished or skipped.
			Model.Visible = false;



			RiseAnim = Graphics.GetAnimatedSprite(Game, "object/level/pedestalAnim.xml", true);
			AddChild(RiseAnim, true, true);
			RiseAnim.Looping = false;




			// Damage compares Health against the fixed thresholds 40000, 20000 and 10000, all
			// below this maximum.
			HealthMax = 60000;
			Health = HealthMax;


			RemoveOnDeath = false;


			CanBePushed = false;
			CanBeSetOnFire = false;

			IgnoreLevelCollision = true;
			IgnoreLevelBoundaries = true;

			Moveable = false;


			CanTakeDamage = false;
		}






		/// <summary>
		/// Skips the rise: it drops the animation, shows the model and allows damage. It is used
		/// when spawn data reports the pedestal as already risen.
		/// </summary>
		public void InstantRise()
		{
			if (RiseAnim != null)
			{
				RemoveChild(RiseAnim, false, true);
				RiseAnim = null;
			}
			Model.Visible = true;

			CanTakeDamage = true;
		}





		public override void Update(float dt)
		{
			base.Update(dt);

			if (RiseAnim != null)
			{
				// When the non-looping rise animation reaches its last frame, the static model
				// takes its place, the pedestal can be hit from then on, and the boss is told the
				// pedestal is up.
				if (RiseAnim.CurrentFrame == RiseAnim.TotalFrames)
				{
					RemoveChild(RiseAnim, false, true);
					RiseAnim = null;
					Model.Visible = true;
					CanTakeDamage = true;


					if (Game.Level is ParliamentBuilding)
						(Game.Level as ParliamentBuilding).Wizard?.OnPedestalFullyRisen();
				}
			}

			// The shield's alpha follows its scale, so a scale of 0.5 gives an alpha of 127 after
			// the byte cast truncates 127.5.
			if (ShieldScale != ShieldScaleTarget)
			{
				ShieldScale = Utils.LinearInterpolate(ShieldScale, ShieldScaleTarget, 1.5f * dt, true);
				Model.GetNode("shield").SetScale(ShieldScale);
				Model.GetNode("shield").SetAlpha((byte)(255 * ShieldScale));
			}
		}






		public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
		{
			// Before the rise completes, hits are ignored and the current health comes back
			// unchanged.
			if (!CanTakeDamage)
				return Health;


			base.Damage(amount, damageType, sourceObject, hitObject);


			DebrisDamageCount += amount;
			if (DebrisDamageCount >= 2000)
			{
				RubbleDebris(1);
				DebrisDamageCount -= 2000;
			}


			// Below 10000 the shield shrinks as well, and the health-below-20000 branch still runs
			// for the frame change.
			if (Health < 10000)
				ShieldScaleTarget = 0;
			if (Health < 20000)
			{
				// The frame checks make each step fire once. A hit taking health from above 40000
				// straight below 20000 jumps from frame 1 to frame 3, so only that step's debris
				// spawns.
				if (Model.CurrentFrame <= 2)
				{
					(Model as dynamic).GotoAndStop(3);
					RubbleDebris(Utils.RandomInt(14, 18));
				}
			}
			else if (Health < 40000)
			{
				if (Model.CurrentFrame == 1)
				{
					(Model as dynamic).GotoAndStop(2);
					RubbleDebris(Utils.RandomInt(16, 20));
				}
			}


			return Health;
		}



		protected override void OnDeath(object sourceObject = null, uint damageType = 0)
		{
			base.OnDeath(sourceObject, damageType);

			if (Game.Level is ParliamentBuilding)
				(Game.Level as ParliamentBuilding).Wizard?.Unshield(true);

			Model.GetNode("book").Hide();


			// Shrinks the shield on death regardless of its current target.
			ShieldScaleTarget = 0f;


			// Spawns twelve book fragments, each given its own index i + 1.
			for (var i = 0; i < 12; i++)
				Particle.SpawnParticle(
					new Vector2f(X, Y - 82),
					Game.Layer_Objects,
					Game,
					Graphics.GetAnimatedSpriteData("object/level/bookDebris.xml"),
					Y,
					new MinMax(-60, 60),
					new MinMax(-1500, -500),
					new MinMax(-600, 600),
					500f,
					true,
					true,
					i + 1,
					false,
					false,
					ObjectSpawnType.Invalid,
					true,
					0f,
					-1,
					-1f,
					100f,
					255,
					0.9f,
					true,
					false,
					null,
					null,
					false,
					default(Vector2f),
					0f
				);

			Particle.Explosion(
				new Vector2f(X, Y - 82),
				60,
				Game.Layer_Objects,
				Game,
				Graphics.GetAnimatedSpriteData("object/level/bookPageDebris.xml"),
				Y,
				new MinMax(-60, 60),
				new MinMax(-1000, -300),
				new MinMax(-800, 800),
				500f,
				true,
				true,
				0,
				false,
				false,
				ObjectSpawnType.Invalid,
				true,
				0,
				-1,
				-1,
				Utils.RandomInt(80, 100),
				255,
				0.6f
			);
		}


		private void RubbleDebris(int amount)
		{
			Particle.Explosion(
				new Vector2f(X, Y - 50),
				amount,
				Game.Layer_Objects,
				Game,
				Graphics.GetAnimatedSpriteData("object/level/pedestalDebris.xml"),
				Y,
				new MinMax(-60, 60),
				new MinMax(-1500, -500),
				new MinMax(-600, 600),
				500f,
				true,
				true,
				0,
				false,
				false,
				ObjectSpawnType.Invalid,
				true,
				0,
				-1,
				-1,
				Utils.RandomInt(80, 130),
				255,
				1f,
				true
			);
		}






		public override void PackUpdateSpawn(NetBuffer buffer)
		{
			base.PackUpdateSpawn(buffer);

			// The position is truncated to short. UnpackUpdateSpawn must read X, Y and then the
			// risen flag in the same order.
			buffer.Write((short)Position.X);
			buffer.Write((short)Position.Y);
			
			buffer.Write(RiseAnim == null);
		}

		public override void UnpackUpdateSpawn(NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);

			// C# evaluates arguments left to right, so X is read before Y.
			SetPosition(buffer.ReadInt16(), buffer.ReadInt16());

			if (buffer.ReadBoolean())
				InstantRise();
		}
	}
}
