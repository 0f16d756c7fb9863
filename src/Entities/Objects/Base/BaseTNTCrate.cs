/*
 * A grid-placed crate holds a count of dynamite sticks (Amount, capped at AmountMax). Players can
 * take sticks by interacting with it. The server also refills it over time and feeds sticks into
 * the special-weapon reserve of nearby characters through an aura. When killed, it explodes. The
 * server changes Amount and sends it with network object events, and clients apply those events in
 * OnNetworkObjectEvent. Every machine fades the 20 stick sprites toward the current count in
 * Update. OnDeath records who set the crate off and starts the death animation. AnimationUpdate
 * applies the blast on frame 68 and fades the shadow afterwards, and OnRemoved leaves a scorch
 * decal.
 */
using System.Collections.Generic;
using System.Linq;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities;
using TALBETRA.Effects.Particles;
using TALBETRA.Weapons.Primary;

namespace TALBETRA.Entities.Objects.Base
{
	class BaseTNTCrate : BaseObject
	{
		/// <summary>
		/// Used for refills and for sticks taken by interaction; the aura transfer uses its own id
		/// so clients also play the pickup sound.
		/// </summary>
		const int NET_AMOUNT_CHANGE = 20;
		const int NET_AMOUNT_CHANGE_AURA = 21;

		/// <summary>
		/// Sent over the network as a single byte, and the stick display maps it onto 20 sprites.
		/// </summary>
		public int			Amount = 20;
		public int			AmountMax = 20;

		/// <summary>
		/// Stick i is meant to be visible when 20 - Amount &lt;= i, so the lowest indexes disappear
		/// first as the crate empties.
		/// </summary>
		List<float>			StickAlphas = null;

		/// <summary>
		/// Seconds of server time needed to add one stick.
		/// </summary>
		public float		ReplenishTime = 15;
		float				ReplenishTick = 0;

		/// <summary>
		/// Accumulates seconds; each whole second moves one stick per eligible character inside the
		/// aura.
		/// </summary>
		float				AuraTick = 0;
		/// <summary>
		/// Polygon in crate-relative coordinates, built by DrawAura for non-ghost crates only.
		/// </summary>
		ConvexShape			AuraShape = null;

		RectangleShape		PushHitRect = null;

		/// <summary>
		/// Stick alphas and fuse frames are only managed when the body shows frame 1.
		/// </summary>
		protected int		BodyFrame = 1;

		/// <summary>
		/// Filled in OnDeath and passed as the damage source for everything the blast hits.
		/// </summary>
		Character			SetOffBy = null;

		public BaseTNTCrate(Game game) : base(game, Graphics.GetAnimatedSpriteData("object/building/tntcrate.xml"))
		{
			SpawnType = ObjectSpawnType.Base_TNTCrate;

			StickAlphas = new List<float>();
			// One alpha per stick; there are 20 sticks.
			for (int i = 0; i < 20; i++)
				StickAlphas.Add(255);

			// With one health point, any damage that reaches the base class kills the crate.
			Health = 1;
			HealthMax = 1;

			CorpseDisapearDelay = false;

			CanBeSetOnFire = false;
			IgnoreProjectileCollision = false;

			Team = 0;

			Model.GetNode("glow").Hide();
			Model.GetNode("glow").GotoAndStop(1);

			GridMovable = true;
		}

		public override void OnAdded()
		{
			base.OnAdded();

			// Ghost crates return early in Update, so they never need an aura.
			if (!Ghost)
				DrawAura();

			AddInteractable();

			if (Interactable != null)
				Interactable.CanBeUsedOverride = this;
		}

		public override void OnRemoved()
		{
			// The scorch decal is only left when the crate is removed after dying while a level is
			// running.
			if (IsDead() && Game.Started && Game.Level != null)
			{
				AnimatedSprite scorch = Graphics.GetAnimatedSprite(Game, "effect/explosionDecal.xml", true, true);
				scorch.Position += new Vector2f(X + 6.65f, Y + 35.3f);

				Game.Level.AddDecal(scorch);
			}

			base.OnRemoved();
		}

		public override void Init()
		{
			base.Init();

			if (GridCollision)
			{
				AddBodyCollision();

				PushHitRect = new RectangleShape(new Vector2f(130, 34));
				PushHitRect.Origin = new Vector2f(65, 32);

				RemoveOnDeath = false;
				RemoveOnDeathAnimationEnd = true;
				Moveable = false;
				CanBePushed = false;
				Friction = 300;
				Model.UnnestedAdvFrameEvents = true;
			}

			Model.GotoAndStop(1);

			var body = Model.GetNode("body");

			if (body != null)
				body.GotoAndStop(BodyFrame);

			SetStickFuseFrames();

			if (!Ghost && BodyFrame == 1)
			{
				for (int i = 0; i < 20; i++)
				{
					// Alphas are set directly here rather than faded, so a crate loaded with, for
					// example, Amount 15 shows indexes 0-4 hidden and 5-19 opaque at once.
					StickAlphas[i] = ((20 - Amount <= i) ? 255 : 0);
					var node = Model.GetNode("body");

					if (node == null)
						continue;

					node.GetNode("stick" + (i + 1)).SetAlpha((byte)StickAlphas[i]);
				}
			}
		}

		public override void LoadSaveValue(int value)
		{
			// A negative save value leaves the default Amount in place.
			if (value >= 0)
				Amount = value;
		}

		public override int GetSaveValue()
		{
			return Amount;
		}

		public virtual void OnAmountChanged() { }

		public override void Update(float dt)
		{
			base.Update(dt);

			if (Ghost || IsDead())
				return;

			if (Game.IsServer)
			{
				if (!Ghost && Amount < AmountMax)
				{
					ReplenishTick += dt;

					if (ReplenishTick >= ReplenishTime)
					{
						// Subtracting keeps leftover time, so a tick of 15.2 with ReplenishTime 15
						// carries 0.2 seconds into the next stick.
						ReplenishTick -= ReplenishTime;
						Amount++;

						OnAmountChanged();

						if (Game.IsServer)
							NetworkObjectEvent(NET_AMOUNT_CHANGE, ((byte)Amount));
					}
				}

				if (Amount > 0)
				{
					AuraTick += dt;

					bool auraEffect = false;

					if (AuraTick >= 1)
					{
						// A long frame can add several seconds at once; for example, AuraTick 2.3
						// gives each eligible character 2 sticks and keeps 0.3.
						int auraTicks = (int)System.Math.Floor(AuraTick);
						AuraTick -= auraTicks;

						for (int i = 0; i < Game.Players.Count; i++)
						{
							// A character is skipped if it is dead or missing, if its special
							// weapon is not a DynamiteLauncher, if its reserve is already full, or
							// if its position relative to the crate and the aura offset lies
							// outside the polygon.
							if (Game.Players[i] == null || Game.Players[i].Character == null ||
								Game.Players[i].Character.IsDead() || !((Game.Players[i].Character as Rupert).Weapon_Special is DynamiteLauncher) ||
								(Game.Players[i].Character as Rupert).Weapon_Special.AmmoReserve >= (Game.Players[i].Character as Rupert).Weapon_Special.AmmoReserveMax ||
								!Collision.InPolygon(AuraShape, Game.Players[i].Character.Position - AuraShape.Position - Position))
								continue;

							(Game.Players[i].Character as Rupert).Weapon_Special.IncAmmoReserve(auraTicks);
							Amount -= auraTicks;

							auraEffect = true;

							if (Amount <= 0)
								break;
						}
					}

					if (auraEffect)
					{
						OnAmountChanged();
						NetworkObjectEvent(NET_AMOUNT_CHANGE_AURA, ((byte)Amount));

						Audio.PlaySound("weapons/sfx_weapon_swap_1.ogg", 0, -1, 0.6f * Audio.VolumeScaleBasedOnPos(X, Game.Camera), 1);
					}
				}
			}

			// This runs on every machine, including clients, that have received Amount over the
			// network. Sticks fade out at rate 12 and fade in at rate 3, so removal looks quicker
			// than refilling.
			if (BodyFrame == 1 && (Amount < AmountMax || StickAlphas[0] < 255))
			{
				for (int i = 0; i < 20; i++)
				{
					float n = ((20 - Amount <= i) ? 255 : 0);

					if (StickAlphas[i] != n)
					{
						StickAlphas[i] = Utils.LinearInterpolate(StickAlphas[i], n, ((n == 0) ? 12 : 3) * dt);
						var node = Model.GetNode("body");
						if (node == null)
							continue;

						node.GetNode("stick" + (i + 1)).SetAlpha((byte)StickAlphas[i]);
					}
				}
			}
		}

		public override void AnimationUpdate(object sender, System.EventArgs e)
		{
			base.AnimationUpdate(sender, e);

			// Until frame 67 the body node is held on BodyFrame while the crate's own animation
			// plays.
			if (Model.CurrentFrame <= 67)
			{
				var node = Model.GetNode("body");

				if (node != null)
					node.GotoAndStop(BodyFrame);
			}
			else if (Model.CurrentFrame == 68)
			{
				// Loudness scales with the sticks left, so a crate with 10 sticks plays at half
				// the positional volume.
				Audio.PlaySound("misc/SFX_tntExplode.ogg", 4, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera) * (Amount/20f));

				//Damage surrounding entities.
				IgnoreEntityCollision = true;
				for (int i = 0; i < Game.Level.CollisionList.Count; i++)
				{
					dynamic thisObject = Game.Level.CollisionList[i];

					if (!(thisObject is PhysicalEntity) || this.Equals(thisObject))
						continue;

					//Other crates only within range
					if (thisObject is BaseTNTCrate &&
						!Collision.InCircle(Position + new Vector2f(20, 25), 140, thisObject.Position + new Vector2f(20, 25)))
						continue;

					// Other entities need a rectangular base collision that intersects a 200-unit
					// circle around the crate's position.
					if (!(thisObject is BaseTNTCrate) &&
						(!((thisObject as CollisionEntity).Collision_Base is RectangleShape) ||
						!Collision.CircleRectangleCollision(Position, 200, (thisObject as CollisionEntity).Collision_Base,
						(thisObject as CollisionEntity).Position)))
						continue;

					if (thisObject is Zombie && !(thisObject as PhysicalEntity).IsDead())
					{
						// A Skeleton loses all four body parts; any other zombie loses each part
						// only when RandomInt returns 0 for it.
						bool zombie = thisObject is Skeleton;

						if (zombie || Utils.RandomInt(0, 1) == 0)
							(thisObject as Zombie).DamageBodyPart(2, 50000, SetOffBy, true, DamageType.EXPLOSIVE);
						if (zombie || Utils.RandomInt(0, 1) == 0)
							(thisObject as Zombie).DamageBodyPart(3, 50000, SetOffBy, true, DamageType.EXPLOSIVE);
						if (zombie || Utils.RandomInt(0, 1) == 0)
							(thisObject as Zombie).DamageBodyPart(4, 50000, SetOffBy, true, DamageType.EXPLOSIVE);
						if (zombie || Utils.RandomInt(0, 1) == 0)
							(thisObject as Zombie).DamageBodyPart(0, 50000, SetOffBy, true, DamageType.EXPLOSIVE);
					}

					if ((thisObject as PhysicalEntity).CanTakeDamage && !(thisObject as PhysicalEntity).IsDead())
						(thisObject as PhysicalEntity).Damage((uint)((thisObject is Rupert ? 20000 : 50000) * (Amount / 20f)), DamageType.EXPLOSIVE, sourceObject: SetOffBy);

					//Knockback
					if (thisObject is Character)
					{
						Character thisChar = thisObject as Character;
						// Knockback is horizontal and away from the crate; with 20 sticks it is
						// 1000 for a Rupert and 1800 for other characters.
						float knockback = (thisObject is Rupert ? 1000 : 1800) * (Amount / 20f);
						thisChar.KnockBack(new Vector2f((thisChar.X > X ? 1 : -1) * knockback, 0), true, false, true);
					}
				}
			}
			else if (Model.CurrentFrame >= 70)
			{
				var shadow = Model.GetNode("shadow2");

				if (shadow != null)
					shadow.SetAlpha((byte)((1f - (Model.CurrentFrame - 70f) / 55f) * 255));
			}
		}

		void SetStickFuseFrames()
		{
			if (BodyFrame != 1)
				return;

			for (int i = 0; i < 20; i++)
			{
				var node = Model.GetNode("body");

				if (node == null)
					continue;

				node = node.GetNode("stick" + (i + 1));

				if (node == null)
					continue;

				// Each stick gets its own fuse frame, from 1 for stick1 up to 20 for stick20.
				node.GetNode("fuse").GotoAndStop(i + 1);
			}
		}

		void DrawAura()
		{
			// The aura covers up to 5 by 5 grid cells of 70 by 50 units, skewed 30 units left per
			// row.
			Vector2f heightWidthLimit = new Vector2f(5, 5);
			float bottomOffset = 0;

			//Position check.
			if (GridPos.Y < 2)
			{
				// Near the top rows the aura loses height and is shifted down; for example,
				// GridPos.Y 0 gives a height of 3 and bottomOffset 2, placing the shape at (-140,
				// 0).
				heightWidthLimit.Y -= 2 - GridPos.Y;
				bottomOffset = (2 - GridPos.Y);
			}
			else if (GridPos.Y > 11)
				heightWidthLimit.Y -= (GridPos.Y - 11);

			AuraShape = new ConvexShape(4);
			AuraShape.SetPoint(0, new Vector2f(0, 0));
			AuraShape.SetPoint(1, new Vector2f(70 * heightWidthLimit.X, 0));
			AuraShape.SetPoint(2, new Vector2f(70 * heightWidthLimit.X - 30 * heightWidthLimit.Y, 50 * heightWidthLimit.Y));
			AuraShape.SetPoint(3, new Vector2f(-(30 * heightWidthLimit.Y), 50 * heightWidthLimit.Y));
			// With no clipping, the offset is (-80, -100), which places the crate two rows below
			// the aura's top edge.
			AuraShape.Position = new Vector2f(-140 + 30 * (2 - bottomOffset), -(50 * (2 - bottomOffset)));
		}

		protected override void OnDeath(object sourceObject = null, uint damageType = 0)
		{
			// A Rupert source is credited directly; in a one-player game the local character is
			// credited for any other cause.
			if (sourceObject is Rupert)
				SetOffBy = (sourceObject as Character);
			else if (Game.Players.Count == 1 && Game.Player.Character != null)
				SetOffBy = Game.Player.Character;
			else
				SetOffBy = (dynamic)sourceObject;

			base.OnDeath(sourceObject, damageType);

			//Remove prompt and interactable
			if (Interactable != null)
			{
				Interactable.SetControlPrompt(-1);
				Interactable.Parent?.RemoveChild(Interactable, false, true);
				Interactable = null;
			}

			if (Game.Config.ShadersEnabled)
			{
				// Any failure to build the tint shader is ignored, and the body keeps its current
				// shader.
				try
				{
					Model.GetNode("body").Shader = Shader.FromString(null, null, Assets.Shader_Tint);
				}
				catch (System.Exception) { }
			}

			Model.GetNode("body").IgnoreAnimationTinting = false;

			if (BodyFrame == 1)
			{
				for (int i = 0; i < 20; i++)
				{
					// Sticks still mid-fade are hidden so they do not appear during the explosion
					// animation.
					if (StickAlphas[i] != 255)
					{
						var node = Model.GetNode("body");
						if (node == null)
							continue;

						node = node.GetNode("stick" + (i + 1));

						if (node == null)
							continue;

						node.Hide();
					}
				}
			}

			Model.GotoAndPlay(2);

			// The fuse sound is skipped for instant deaths, because InstantExplode jumps past the
			// fuse part of the animation.
			if (damageType != DamageType.INSTANT_DEATH)
				Audio.PlaySound("misc/SFX_tntfuse.ogg", 0, -1, Audio.VolumeScaleBasedOnPos(X, Game.Camera));
		}

		public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
		{
			// Thrown objects never damage the crate.
			if (damageType == DamageType.THROWN)
				return Health;

			base.Damage(amount, damageType, sourceObject, hitObject);

			return Health;
		}

		public override uint Heal(uint amount, bool syncOverNetwork = true, bool effect = true)
		{
			// A dead crate cannot be healed back, since its explosion sequence has already
			// started.
			if (IsDead())
				return Health;

			base.Heal(amount, syncOverNetwork, effect);

			return Health;
		}

		public void InstantExplode(object sourceObject = null)
		{
			if (IsDead())
				return;

			Damage(Health, DamageType.INSTANT_DEATH, sourceObject);
			// This call runs after Damage has started OnDeath's GotoAndPlay(2), and replaces it,
			// so the blast on frame 68 comes much sooner.
			Model.GotoAndPlay(61);
		}

		public override void SpawnDebris(uint damage, bool death = false)
		{
			base.SpawnDebris(damage, death);

			Particle.Explosion(Position + new Vector2f(Utils.RandomInt(0, 70 * GridSize.X), Utils.RandomInt(0, 50 * GridSize.Y)), 
				(death ? ((Game.Config.LessZombieGibs) ? 7 : 14) : (int)System.Math.Ceiling(((float)(damage) / 4000f))),
				Game.Layer_OtherAbove, Game, Graphics.GetAnimatedSpriteData("object/building/redWoodDebris.xml"), Y + 50 * GridSize.Y,
				new MinMax(-50, 50), new MinMax(-1500, -500), new MinMax(-600, 600), 500f, true, true, 0, false, false,
				ObjectSpawnType.Invalid, false, 0f, 0, 255f, Utils.RandomInt(80, 100), 255, 1f, true, false, Game.Layer_Other, null);
		}

		protected override void Activated(object sender, InteractableEventArgs e)
		{
			base.Activated(sender, e);

			dynamic obj = e.Obj;

			//Can be used?
			if (obj == null || (!obj.CanMove) || Amount <= 0 || (obj.Weapon_Dynamite.Ammo >= obj.Weapon_Dynamite.AmmoMax))
				return;

			//Set amount
			int amt = System.Math.Min(2, Amount);
			// Two sticks are taken only if both fit; for example, Ammo 4 of 5 with Amount 3 gives
			// 1.
			if (amt > 1 && obj.Weapon_Dynamite.Ammo + amt > obj.Weapon_Dynamite.AmmoMax)
				amt = 1;

			obj.Weapon_Dynamite.IncAmmo(amt, obj.CurrentWeapon == 3);

			//Change players animation
			obj.PlayCharacterAnimation(29);

			//Dec amount
			Amount -= amt;
			OnAmountChanged();
			// Clients receive the new count and fade the sticks on their side.
			NetworkObjectEvent(NET_AMOUNT_CHANGE, ((byte)Amount));

			// The dynamite tutorial is shown once, and in local multiplayer every player's
			// progress is marked.
			if (!Game.Player.Progress.Tutorial_Dynamite)
			{
				ControlTutorial tut = Game.ControlTutorials.AddTutorial(Game.Config.PlayerControls[0].Control_Select_Throwable,
					Language.UI_TUT_DYNAMITE, new Vector2f(100f, Game.Size.Y - 100));

				tut.Position = new Vector2f(Game.Size.X / 2f, Game.Size.Y - 100);

				Game.ControlTutorials.RemoveTutorialMessagesIn(12);

				if (Game.LocalMultiplayer)
				{
					for (int i = 0; i < Game.Players.Count; i++)
						Game.Players[i].SaveData.Progress.Tutorial_Dynamite = true;
				}
				else
					Game.Player.SaveData.Progress.Tutorial_Dynamite = true;
			}
		}

		public override bool InteractableCanBeUsed(Rupert obj)
		{
			// These are the same conditions that Activated checks before giving sticks.
			return (Amount > 0 && obj != null && obj.CanMove == true && obj.Weapon_Dynamite.Ammo < obj.Weapon_Dynamite.AmmoMax);
		}

		public override void PackUpdateSpawn(NetBuffer buffer)
		{
			base.PackUpdateSpawn(buffer);
			buffer.Write((byte)Amount);
			// The refill timer is rounded up to whole seconds to fit in a byte, so 3.2 seconds
			// arrives as 4.
			buffer.Write((byte)System.Math.Ceiling((float)ReplenishTick));
		}

		public override void UnpackUpdateSpawn(NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);
			// The reads must follow the same order as the writes in PackUpdateSpawn.
			Amount = buffer.ReadByte();
			ReplenishTick = (float)buffer.ReadByte();
		}

		public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
		{
			base.OnNetworkObjectEvent(eventID, args);

			if (eventID == NET_AMOUNT_CHANGE || eventID == NET_AMOUNT_CHANGE_AURA)
			{
				Amount = args.ReadByte();
				OnAmountChanged();

				if (eventID == NET_AMOUNT_CHANGE_AURA)
					Audio.PlaySound("weapons/sfx_weapon_swap_1.ogg", 0, -1, 0.6f * Audio.VolumeScaleBasedOnPos(X, Game.Camera));
			}
		}
	}
}
