/*
 * Represents a placeable object in a base-defence level. It converts grid coordinates into
 * sheared-tile screen positions. While it is added, it writes itself into the level's Grid cells
 * and updates the level's spawn counts and floor patches. It also runs a drop-in placement
 * animation and spawns heal, damage and death effects. Moving and manual removal are mirrored
 * across the network through object events and spawn packets, and packing and unpacking must read
 * the same fields in the same order.
 */
using Lidgren.Network;
using SFML.System;
using System;

namespace TALBETRA.Entities.Objects.Base
{
	internal class BaseObject : PhysicalEntity
	{
		/// <summary>
		/// Tile geometry: each cell is a parallelogram 70 wide and 50 tall, with its bottom edge
		/// shifted 30 to the left.
		/// </summary>
		public const int TILE_WIDTH = 70;
		public const int TILE_HEIGHT = 50;
		public const int TILE_ANGLE = 30;

		protected Interactable Interactable = null;

		public BaseObject ConnectedObject = null;

		/// <summary>
		/// Setting GridSize immediately writes the new footprint into the level grid.
		/// </summary>
		public Vector2i GridSize { get { return _GridSize; } set {
				_GridSize = value; UpdateCollisionBase();
			} } public Vector2i _GridSize = new Vector2i(1, 1);

		/// <summary>
		/// Clamps only the upper bound to GridCount-1, then derives Position when the level is a
		/// BaseDefenceLevel; otherwise the value is only stored. Example with GridCount.Y=10 and
		/// GridPos=(2,3): X = GridStartX + 30*7 + 70*2 = GridStartX+350, and Y = Top+150. Each
		/// lower row therefore sits 30 further left.
		/// </summary>
		public Vector2i GridPos { get { return _GridPos; } set { _GridPos = value;
				// cap these suckas
				if (Game?.CurrentLevel != null && Game.Level is Levels.BaseDefenceLevel)
				{
					if (_GridPos.X >= (Game.Level as Levels.BaseDefenceLevel).GridCount.X)
						_GridPos.X = (Game.Level as Levels.BaseDefenceLevel).GridCount.X - 1;
					if (_GridPos.Y >= (Game.Level as Levels.BaseDefenceLevel).GridCount.Y)
						_GridPos.Y = (Game.Level as Levels.BaseDefenceLevel).GridCount.Y - 1;
					Position = new Vector2f((Game.Level as Levels.BaseDefenceLevel).GridStartX +
						(TILE_ANGLE * (((Game.Level as Levels.BaseDefenceLevel).GridCount.Y) - (GridPos.Y))) +
						(TILE_WIDTH * GridPos.X),
						Game.Level.Boundaries.Top + (TILE_HEIGHT * GridPos.Y));
				}
			} } Vector2i _GridPos = new Vector2i();

		public bool UseNormalDepthSort = false;

		public bool Ghost = false;
		public bool GridCollision = true;
		public bool FloorObject = false;
		public bool HasOwnColision = false;

		/// <summary>
		/// Frame is sent as a byte in PackUpdateSpawn.
		/// </summary>
		public int Frame = -1;

		public bool OnlyVisibleInBuildMode = false;
		public bool CanEdit = false;
		public bool GridMovable = false;
		protected bool HideWhenMoving = false;
		protected bool Moving = false;

		protected bool BaseObjNetworkSync = true;

		/// <summary>
		/// -1 means no placing client; it is sent as value+1 so it fits in an unsigned byte.
		/// </summary>
		public int PlacedByClient = -1;

		public bool PlaceAnimation = false;
		bool PlaceSFX = true;
		/// <summary>
		/// Event IDs for OnNetworkObjectEvent; 1 is handled there too.
		/// </summary>
		protected const int NET_MANUALLY_REMOVE = 10;
		protected const int NET_GRID_MOVE = 11;

		protected bool HasGlow = false;
		protected float GlowTargetAlpha = 0;
		protected float GlowAlpha = 0;

		/// <summary>
		/// Building objects get a very large health pool, ignore projectiles, can't be pushed or
		/// burned, and belong to team 1.
		/// </summary>
		public BaseObject(Game Game, Object model = null) : base(Game, model)
		{
			IgnoreProjectileCollision = true;
			HealthMax = 100000;
			Health = HealthMax;
			CanBePushed = false;
			CanBeSetOnFire = false;

			Team = 1;
		}

		public override void Init()
		{
			base.Init();
			// Ghosts and objects with BaseObjNetworkSync off are never registered for network
			// sync.
			if (Ghost == false && BaseObjNetworkSync)
				SyncOverNetwork();
			CheckBuildUpgrades();
		}

		public override void OnAdded()
		{
			base.OnAdded();
			// Grid registration happens here rather than in the constructor because
			// UpdateCollisionBase returns early while Parent is null.
			UpdateCollisionBase();
			if (GridCollision && CanTakeDamage)
				AddBodyCollision();
			UpdateDamageFrame();

			if (Game.Level is Levels.BaseDefenceLevel && GridCollision)
			{
				(Game.Level as Levels.BaseDefenceLevel).OnBaseObjectChange();
				// Only spawn types from Base_Wall through Base_Cannon are counted by the level.
				if (SpawnType >= ObjectSpawnType.Base_Wall &&
					SpawnType <= ObjectSpawnType.Base_Cannon)
					(Game.Level as Levels.BaseDefenceLevel).UpdateSpawnAmount(SpawnType, 1);
				// A ghost preview does not erase the dark patches left by destroyed objects.
				if (Ghost == false)
					(Game.Level as Levels.BaseDefenceLevel).ClearPatches(GridPos, GridSize);
			}
		}

		public override void OnRemoved()
		{
			if (GridCollision)
				ConnectedObject?.Parent?.RemoveChild(ConnectedObject, false);
			ConnectedObject = null;
			Interactable?.SetControlPrompt();
			base.OnRemoved();
			if (GridCollision == false)
				return;
			UpdateCollisionBase(false);
			if (Game.Level is Levels.BaseDefenceLevel)
			{
				if (SpawnType >= ObjectSpawnType.Base_Wall &&
					SpawnType <= ObjectSpawnType.Base_Cannon)
					(Game.Level as Levels.BaseDefenceLevel).UpdateSpawnAmount(SpawnType, -1);
				// The level's change hook is skipped once the game has stopped running.
				if (Game.Running)
					(Game.Level as Levels.BaseDefenceLevel).OnBaseObjectChange();
			}
		}

		public virtual void CheckBuildUpgrades()
		{

		}

		public virtual void LoadSaveValue(int value)
		{

		}

		public virtual int GetSaveValue()
		{
			return -1;
		}

		/// <summary>
		/// Writes this object into every footprint cell, or null when set is false, even if a cell
		/// held another object. A 2x2 object at (4,5) fills (4,5), (4,6), (5,5) and (5,6). Cells
		/// past GridCount are skipped.
		/// </summary>
		public void UpdateCollisionBase(bool set = true)
		{
			if (GridCollision == false || Parent == null || Game?.CurrentLevel == null || !(Game.Level is Levels.BaseDefenceLevel))
				return;
			if (GridSize.X == 1 && GridSize.Y == 1)
			{
				(Game.Level as Levels.BaseDefenceLevel).Grid[GridPos.X][GridPos.Y] = set ? this : null;
				return;
			}
			for (int i = 0; i < GridSize.X; i++)
			{
				if (GridPos.X + i >= (Game.Level as Levels.BaseDefenceLevel).GridCount.X)
					break;
				for (int j = 0; j < GridSize.Y; j++)
				{
					if (GridPos.Y + j >= (Game.Level as Levels.BaseDefenceLevel).GridCount.Y)
						break;
					(Game.Level as Levels.BaseDefenceLevel).Grid[GridPos.X + i][GridPos.Y + j] = set ? this : null;
				}
			}
		}

		public override void Update(float dt)
		{
			base.Update(dt);
			// Eases the model from its drop-in offset toward scale 1, offset 0 and rotation 0 at
			// rate 20*dt. The landing sound fires once the X offset is under 5.
			if (PlaceAnimation)
			{
				if (Model.Scale.X != 1)
				{
					Model.Scale = Utils.Interpolate(Model.Scale, new Vector2f(1f, 1), 20 * dt);
				}
				if (Model.X != 0)
				{
					Model.Position = Utils.Interpolate(Model.Position, new Vector2f(), 20 * dt);
					if (PlaceSFX && Math.Abs(Model.X) < 5)
						OnPlacedSFX();
				}
				if (Model.Rotation != 0)
				{
					Model.Rotation = Utils.LinearRotateTowards(Model.Rotation, 0, 20 * dt);
				}

				// Completion checks only scale and X offset; it then snaps every value exactly and
				// calls OnPlaced.
				if (Math.Abs(Model.Scale.X - 1) < 0.05f && Math.Abs(Model.X) < 1)
				{
					Model.Scale = new Vector2f(1f, 1);
					Model.Position = new Vector2f();
					Model.Rotation = 0;
					PlaceAnimation = false;
					OnPlaced();
				}
			}
			if (HasGlow && GlowAlpha != GlowTargetAlpha)
			{
				// The glow fades linearly toward its target at 15*dt, driven by EnteredRange and
				// ExitedRange.
				GlowAlpha = Utils.LinearInterpolate(GlowAlpha, GlowTargetAlpha,
					15 * dt, true, 0.25f);
				UpdateGlow();
			}
		}

		protected void UpdateGlow()
		{
			if (!Model.NodeExists("glow", false))
				return;
			// GlowAlpha stays within 0–255 because its targets are 0 and 255; at 0 the node is
			// hidden.
			Model.GetNode("glow").SetBaseAlpha((byte)GlowAlpha);
			if (GlowAlpha > 0)
				Model.GetNode("glow").Show();
			else
				Model.GetNode("glow").Hide();
		}

		/// <summary>
		/// position and rotation are the model's starting offset relative to the object. The
		/// connected object stays hidden until OnPlaced.
		/// </summary>
		public virtual void DoPlaceAnimation(Vector2f position, float rotation)
		{
			Moving = false;
			PlaceAnimation = true;
			Model.Position = position;
			Model.Scale = new Vector2f(0.5f, 0.5f);
			Model.Rotation = rotation;
			if (ConnectedObject != null)
				ConnectedObject.Visible = false;
		}

		public override uint Damage(uint amount, uint damageType = 0, object sourceObject = null, object hitObject = null)
		{
			// Explosive damage from a Wizard is halved, so 300 becomes 150.
			if (damageType == DamageType.EXPLOSIVE && sourceObject is Characters.Wizard)
				amount /= 2;
			base.Damage(amount, damageType, sourceObject, hitObject);
			SpawnDebris(amount);
			UpdateDamageFrame();
			return Health;
		}

		public override uint Heal(uint amount, bool syncOverNetwork = true, bool effect = true)
		{
			// realAmount is the health that can actually be restored. At full health nothing
			// happens and no effect plays.
			uint realAmount = Math.Min(amount, HealthMax - Health);
			if (Health >= HealthMax)
				return Health;
			base.Heal(amount, syncOverNetwork, effect);
			UpdateDamageFrame();
			FlashOnDamageStart(DamageType.HEAL);
			int bubbleCount = 6;
			// Fewer bubbles are shown when the heal overflows. With amount 100 and 25 missing,
			// ceil(6*0.25) = 2 bubbles.
			if (realAmount < amount)
				bubbleCount = (int)Math.Ceiling(6 * ((float)realAmount / amount));
			for (int i = 0; i < bubbleCount; i++)
			{
				Effects.Bubble star = new Effects.Bubble(Game, "gui/icon/perkglow.xml",
					Position + GetCenter(), 180, 1.4f,
					new Vector2f(50, 80));
				star.StartRemoval();
				// Each bubble randomly goes in front of or behind objects.
				if (Utils.RandomInt(0, 1) == 0)
					Game.Layer_OtherAbove.AddChild(star);
				else
					Game.Layer_Other.AddChild(star);
			}
			return Health;
		}

		protected override void OnDeath(object sourceObject = null, uint damageType = 0)
		{
			base.OnDeath(sourceObject, damageType);
			SpawnDebris(0, true);
			// Leaves a faint dark parallelogram on each footprint cell that has no patch yet.
			// Patches are recorded in the level so ClearPatches can remove them when something is
			// built there.
			for (int i = 0; i < GridSize.X; i++)
				for (int j = 0; j < GridSize.Y; j++)
				{
					if ((Game.Level as Levels.BaseDefenceLevel).Patches[GridPos.X + i][GridPos.Y + j] != null)
						continue;
					Display.DisplayObject patchContainer = new Display.DisplayObject();
					SFML.Graphics.ConvexShape cs = new SFML.Graphics.ConvexShape(4);
					cs.SetPoint(0, new Vector2f());
					cs.SetPoint(1, new Vector2f(TILE_WIDTH, 0));
					cs.SetPoint(2, new Vector2f(TILE_WIDTH - TILE_ANGLE, TILE_HEIGHT));
					cs.SetPoint(3, new Vector2f(-TILE_ANGLE, TILE_HEIGHT));
					cs.FillColor = new SFML.Graphics.Color(0, 0, 0, 20);
					patchContainer.AddChild(cs);
					Game.Layer_Other.AddChild(patchContainer);
					// The patch is placed using row j-1.
					patchContainer.Position = (Game.Level as Levels.BaseDefenceLevel).GridPosToPos(GridPos.X + i, GridPos.Y + j - 1);
					(Game.Level as Levels.BaseDefenceLevel).Patches[GridPos.X + i][GridPos.Y + j] = patchContainer;
				}
		}

		protected virtual void UpdateDamageFrame()
		{

		}

		public virtual void SpawnDebris(uint damage, bool death = false)
		{

		}

		public virtual void OnPlaced(bool fromSave = false)
		{
			if (ConnectedObject != null)
				ConnectedObject.Visible = true;
		}

		protected virtual void OnPlacedSFX()
		{
			// Clearing the flag limits the effect to once per placement; GridMove sets it again.
			PlaceSFX = false;
			Audio.PlaySound("weapons/melee/sfx_melee_hit_big_2.ogg", 0, -1, 0.35f, Utils.RandomInt(60, 80) / 100f);
			Display.AnimatedSprite smackSprite = Display.Graphics.GetAnimatedSprite(Game, "character/crusher/effectSmash.xml");
			smackSprite.RemoveOnAnimationFinish = true;
			smackSprite.SetAlpha(130);
			// The smash sprite sits at the bottom middle of the sheared footprint.
			smackSprite.Position = new Vector2f(X + TILE_WIDTH * GridSize.X / 2f - TILE_ANGLE * GridSize.Y, Y + TILE_HEIGHT * GridSize.Y + 4);
			smackSprite.SetScale(GridSize.X >= 2 ? 0.5f : 0.35f);
			Game.Layer_Objects.AddChild(smackSprite);
			Effects.Particles.Particle.Explosion(
				Position + new Vector2f(Utils.RandomInt(0, TILE_WIDTH * GridSize.X), Utils.RandomInt(0, TILE_HEIGHT * GridSize.Y)),
				Game.Config.LessZombieGibs ? Utils.RandomInt(6, 8) : Utils.RandomInt(8, 12), Game.Layer_OtherAbove, Game,
				Game.GetLevelDirt(), Y + TILE_HEIGHT * GridSize.Y, new MinMax(-40, 20), new MinMax(-1000, -600),
				new MinMax(-400, 400), 500, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0, 0, 255, 100, 255,
				1.0f, true, false, Game.Layer_Other);
		}

		public virtual bool ManuallyRemove(bool syncOverNetwork = true)
		{
			// With sync requested, removal is refused for types below Base_Block, for the survivor
			// spawn on a client, and on a client for Base_Wall..Base_Button types (except mud
			// floor) placed by another client. The network replay passes false and skips these
			// checks. The method returns true only when the object was removed.
			if (syncOverNetwork == true &&
				(SpawnType < ObjectSpawnType.Base_Block ||
				(SpawnType == ObjectSpawnType.Base_SurvivorSpawn && Game.IsServer == false) ||
				(SpawnType != ObjectSpawnType.Base_MudFloor &&
				SpawnType >= ObjectSpawnType.Base_Wall && SpawnType <= ObjectSpawnType.Base_Button &&
				Game.IsServer == false && PlacedByClient != Game.ClientNo)))
				return false;
			if (syncOverNetwork && Ghost == false && BaseObjNetworkSync)
				NetworkObjectEvent(NET_MANUALLY_REMOVE);
			SpawnDebris(0, true);
			Audio.PlaySound("weapons/melee/sfx_melee_hit_1.ogg", 0, -1, 0.5f, Utils.RandomInt(140, 160) / 100f);
			Parent?.RemoveChild(this, false);
			return true;
		}

		public virtual void GridMove(Vector2i gridPos, bool flipped, Vector2f placeOffset,
			float placeRot, bool syncOverNetwork = true)
		{
			// The old cells must be cleared before GridPos changes, otherwise they would keep
			// pointing at this object.
			UpdateCollisionBase(false);
			GridPos = gridPos;
			UpdateCollisionBase();
			MoveInteractable();
			// Undoes the hiding or translucency applied by SetMoving.
			if (HideWhenMoving)
			{
				Visible = true;
				if (ConnectedObject != null)
					ConnectedObject.Visible = true;
			}
			else
			{
				SetAlpha(255);
				ConnectedObject?.SetAlpha(255);
			}
			PlaceSFX = true;
			(Game.Level as Levels.BaseDefenceLevel).OnBaseObjectChange();
			(Game.Level as Levels.BaseDefenceLevel).ClearPatches(GridPos, GridSize);
			// Passing placeOffset - Position makes the model start at the world point placeOffset
			// and glide into the new cell.
			DoPlaceAnimation(placeOffset - Position, placeRot);
			// Grid coordinates are sent as bytes, and the offset and rotation as shorts, matching
			// the NET_GRID_MOVE reader.
			if (syncOverNetwork)
				NetworkObjectEvent(NET_GRID_MOVE, (byte)gridPos.X, (byte)gridPos.Y,
					(short)placeOffset.X, (short)placeOffset.Y, (short)placeRot);
		}

		public virtual void SetMoving(bool moving)
		{
			// Repeated calls with the same value do nothing, so the grid is not written twice.
			if (Moving == moving)
				return;
			Moving = moving;
			// A lifted object frees its cells so other objects can occupy them; dropping it writes
			// them back.
			UpdateCollisionBase(!moving);
			if (HideWhenMoving)
			{
				Visible = !moving;
				if (ConnectedObject != null)
					ConnectedObject.Visible = Visible;
			}
			else
			{
				// Objects that aren't hidden while moving are drawn at alpha 120 instead.
				SetAlpha((byte)(moving ? 120 : 255));
				ConnectedObject?.SetAlpha((byte)(moving ? 120 : 255));
			}
		}

		public void ConnectObjects(BaseObject obj)
		{
			// The equality check ends the mutual call. A.ConnectObjects(B) sets A→B and calls
			// B.ConnectObjects(A), which sets B→A and calls A.ConnectObjects(B), which then
			// returns.
			if (ConnectedObject == obj)
				return;
			ConnectedObject = obj;
			ConnectedObject.ConnectObjects(this);
		}

		public override void FlashOnDamageHandler(bool triggerEnd = true)
		{
			base.FlashOnDamageHandler(triggerEnd);
			// The connected object flashes in step with this one.
			ConnectedObject?.SetColor(FlashOnDamageBright ? FlashOnDamageColor : FlashOnDamageOriginalColor);
		}

		public virtual void BuildModeChange(bool inBuildMode)
		{

		}

		protected void AddInteractable()
		{
			// Only grid objects get an interaction zone.
			if (GridCollision == false)
				return;
			Interactable = new Interactable(Game, null)
			{ Position = Position, IgnoreAllCollision = true, IgnoreEntityCollision = true,
				Layer = Game.Layer_OtherAbove };
			AddChild(Interactable);
			float heightMult = GridSize.Y;
			float rightMult = GridSize.X;
			// The zone has the same sheared shape as the whole footprint; GetConvexShape builds
			// the same outline at any point.
			Interactable.Collision_Base = new SFML.Graphics.ConvexShape(4);
			Interactable.Collision_Base.SetPoint(0, new Vector2f());
			Interactable.Collision_Base.SetPoint(1, new Vector2f(TILE_WIDTH * rightMult, 0));
			Interactable.Collision_Base.SetPoint(2, new Vector2f(TILE_WIDTH * rightMult - TILE_ANGLE * heightMult, TILE_HEIGHT * heightMult));
			Interactable.Collision_Base.SetPoint(3, new Vector2f(-TILE_ANGLE * heightMult, TILE_HEIGHT * heightMult));
			Interactable.Activated += Activated;
			Interactable.EnteredRange += EnteredRange;
			Interactable.ExitedRange += ExitedRange;
			// The prompt is centered above the footprint; MoveInteractable repeats this after a
			// move.
			Interactable.ControlPromptOffset = Position + new Vector2f((TILE_WIDTH * GridSize.X - TILE_ANGLE) / 2f, -50);
			// Glow is only enabled for animated-sprite models that have a "glow" node.
			HasGlow = Model is Display.AnimatedSprite && Model.NodeExists("glow", false);
		}

		public void MoveInteractable()
		{
			if (Interactable == null)
				return;
			Interactable.Position = Position;
			Interactable.ControlPromptOffset = Position + new Vector2f((TILE_WIDTH * GridSize.X - TILE_ANGLE) / 2f, -50);
		}

		protected void RemoveInteractable()
		{
			if (Interactable == null)
				return;
			Interactable?.SetControlPrompt();
			Interactable.Parent?.RemoveChild(Interactable);
			Interactable = null;
		}

		public virtual bool InteractableCanBeUsed(Characters.Rupert obj)
		{
			return true;
		}

		public virtual bool InteractableCanBeUsedAtAll(Player player)
		{
			return true;
		}

		public SFML.Graphics.ConvexShape GetConvexShape(Vector2f pos = new Vector2f())
		{
			SFML.Graphics.ConvexShape cs = new SFML.Graphics.ConvexShape(4);
			cs.SetPoint(0, pos);
			cs.SetPoint(1, pos + new Vector2f(TILE_WIDTH * GridSize.X, 0));
			cs.SetPoint(2, pos + new Vector2f(TILE_WIDTH * GridSize.X - TILE_ANGLE * GridSize.Y, TILE_HEIGHT * GridSize.Y));
			cs.SetPoint(3, pos + new Vector2f(-TILE_ANGLE * GridSize.Y, TILE_HEIGHT * GridSize.Y));
			return cs;
		}

		protected void AddBodyCollision()
		{
			// A fixed hexagon the size of one tile, independent of GridSize.
			Collision_Body = new SFML.Graphics.ConvexShape(6);
			Collision_Body.SetPoint(0, new Vector2f(-30, 0));
			Collision_Body.SetPoint(1, new Vector2f(0, -50));
			Collision_Body.SetPoint(2, new Vector2f(70, -50));
			Collision_Body.SetPoint(3, new Vector2f(70, 0));
			Collision_Body.SetPoint(4, new Vector2f(40, 50));
			Collision_Body.SetPoint(5, new Vector2f(-30, 50));
			AddToCollisionList();
		}

		public Vector2f GetCenter()
		{
			// Uses 100 per column rather than TILE_WIDTH. A 2x1 object gives (100, 25).
			return new Vector2f((100 * GridSize.X) / 2f, TILE_HEIGHT * GridSize.Y / 2);
		}

		public bool InGridSpace(Vector2i gridPos, Vector2i gridSize)
		{
			// Equal origins count as overlapping before the rectangle test, even when a size is
			// zero.
			if (gridPos == GridPos)
				return true;
			return
				new SFML.Graphics.IntRect(GridPos, GridSize).Intersects(
				new SFML.Graphics.IntRect(gridPos, gridSize));
		}

		protected virtual void ExitedRange(object sender, EventArgs e)
		{
			if (HasGlow)
				GlowTargetAlpha = 0;
			// Editable objects show or hide the edit help while a player is in range.
			if (CanEdit)
				Game.HUD?.ToggleEditHelp(false);
		}

		protected virtual void EnteredRange(object sender, EventArgs e)
		{
			if (HasGlow)
				GlowTargetAlpha = 255;
			if (CanEdit)
				Game.HUD?.ToggleEditHelp(true);
		}

		protected virtual void Activated(object sender, InteractableEventArgs e)
		{

		}

		#region Network

		public override void PackUpdateSpawn(NetBuffer buffer)
		{
			// Field order here must match UnpackUpdateSpawn exactly; each optional field follows
			// the boolean that flags it.
			base.PackUpdateSpawn(buffer);
			buffer.Write((byte)GridPos.X);
			buffer.Write((byte)GridPos.Y);
			buffer.Write((byte)Frame);
			buffer.Write(Model is Display.AnimatedSprite);
			if (Model is Display.AnimatedSprite)
				buffer.Write((byte)Model.CurrentFrame);
			buffer.Write((int)Health);
			buffer.Write(PlaceAnimation);
			if (PlaceAnimation)
			{
				buffer.Write((int)Model.X);
				buffer.Write((int)Model.Y);
				buffer.Write((int)Model.Rotation);
			}
			buffer.Write((byte)(PlacedByClient + 1));
		}

		public override void UnpackUpdateSpawn(NetBuffer buffer)
		{
			base.UnpackUpdateSpawn(buffer);
			GridPos = new Vector2i(buffer.ReadByte(), buffer.ReadByte());
			Frame = buffer.ReadByte();
			if (buffer.ReadBoolean())
				Model.GotoAndStop(buffer.ReadByte());
			Health = (uint)buffer.ReadInt32();
			if (buffer.ReadBoolean())
				DoPlaceAnimation(new Vector2f(buffer.ReadInt32(), buffer.ReadInt32()), buffer.ReadInt32());
			else
				OnPlaced(true);
			// Undoes the +1 offset so 0 becomes -1.
			PlacedByClient = buffer.ReadByte() - 1;
		}

		public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
		{
			base.OnNetworkObjectEvent(eventID, args);
			switch (eventID)
			{
				// Event 1 only redraws the damage frame.
				case 1:
					UpdateDamageFrame();
					break;
				case NET_MANUALLY_REMOVE:
					// Replayed events pass false so they aren't sent back out or rejected by the
					// ownership rules.
					ManuallyRemove(false);
					break;
				case NET_GRID_MOVE:
					GridMove(new Vector2i(args.ReadByte(), args.ReadByte()),
						false, new Vector2f(args.ReadInt16(), args.ReadInt16()), args.ReadInt16(), false);
					break;
			}
		}
		#endregion Network
	}
}
