using System;
using System.Collections.Generic;

using SFML.System;
using SFML.Graphics;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;

namespace TALBETRA.Levels
{
	/// <summary>
	/// The final level: the fight with the Wizard inside the Parliament building. The fight moves
	/// through areas that share the level's space; SetArea swaps the scenery, boundaries, collision
	/// and triggers, and the Portal carries the players from one area to the next:
	/// 0 the chamber, where the Wizard is fought until he shields himself behind the pedestal and
	/// the portal takes the players away;
	/// 1 the city street, where the Wizard flies ahead and the street's end shows the next portal;
	/// 2 the courtyard, a horde, with the portal back shown on arrival;
	/// 3 the chamber again, where the pedestal is broken, the Wizard finished and the exits open.
	/// </summary>
	class ParliamentBuilding : GeneralLevel
	{
		public const int AREA_CHAMBER = 0;
		public const int AREA_STREET = 1;
		public const int AREA_COURTYARD = 2;
		public const int AREA_CHAMBER_RETURN = 3;

		// Trigger actions: 1 is an exit, as in the other levels; 2 is the end of the street.
		private const int TRIGGER_EXIT = 1;
		private const int TRIGGER_STREET_END = 2;

		public Wizard Wizard;
		public Portal Portal;
		public int CurrentArea = AREA_CHAMBER;
		/// <summary>
		/// Set by the Wizard once the fight is over and the exits are lit; until then the exits do
		/// nothing.
		/// </summary>
		public bool CanLeave = false;
		/// <summary>
		/// The buildings of the street. The server fills it as it builds the street; on clients
		/// each building adds itself when it arrives. Leaving the street removes them.
		/// </summary>
		public List<Building> CityBuildingsList = new List<Building>();

		// The chamber's floor, foreground and walls are kept alive while the other areas are shown,
		// so the chamber can be put back as it was; its door cover is only hidden.
		private AnimatedSprite ChamberFloor;
		private AnimatedSprite ChamberForeground;
		private AnimatedSprite ChamberWalls;
		private DisplayObject DoorCover;


		public ParliamentBuilding(Game game) : base(game)
		{
			CustomMusic = true;

			ChamberFloor = Graphics.GetAnimatedSprite(Game, "level/ParliamentBuilding/Floor.xml", false, true);
			ChamberFloor.KeepAlive = true;
			ChamberForeground = Graphics.GetAnimatedSprite(Game, "level/ParliamentBuilding/Foreground.xml", false, true);
			ChamberForeground.KeepAlive = true;
			ChamberWalls = Graphics.GetAnimatedSprite(Game, "level/ParliamentBuilding/Walls.xml", false, true);
			ChamberWalls.KeepAlive = true;

			BuildArea(AREA_CHAMBER);
			DoorCover = AddInlineObject("level/ParliamentBuilding/DoorCover.xml", 0, 868);

			// The walls are added between setting up and clearing the decal layer, so they draw
			// over the decals, as in the other indoor levels.
			SetupDecalLayer(false, true);
			SetWalls(ChamberWalls);
			ClearDecalLayer();

			PlayerSpawnPos = new Vector2f(150, 745);
		}

		public override void OnAdded()
		{
			base.OnAdded();

			// The portal belongs to the server, which syncs it; on clients it sets itself as this
			// level's portal when it arrives. It stays hidden until ShowNextPortal.
			if (Game.IsServer && Portal == null)
			{
				Portal = new Portal(Game);
				Portal.Visible = false;
				Layer_Objects.AddChild(Portal, true, true);
			}
		}

		public override void OnRemoved()
		{
			base.OnRemoved();

			// Frees the cached sprite data for the art only this level uses.
			Graphics.RemoveAnimatedSpriteData("level/ParliamentBuilding/Background.xml");
			Graphics.RemoveAnimatedSpriteData("level/ParliamentBuilding/Floor.xml");
			Graphics.RemoveAnimatedSpriteData("level/ParliamentBuilding/Foreground.xml");
			Graphics.RemoveAnimatedSpriteData("level/ParliamentBuilding/Walls.xml");
			Graphics.RemoveAnimatedSpriteData("level/ParliamentBuilding/DoorCover.xml");
		}

		// ------------------------------------------------ Areas -------------------------------------------------

		/// <summary>
		/// Called on the server when everyone has been pulled into the portal.
		/// </summary>
		public void NextArea()
		{
			SetArea(CurrentArea + 1, true);
		}

		/// <summary>
		/// Shows the given area. With teleportPlayers the portal moves to the area's left end and
		/// throws the players it took in back out there. The server also sets up the enemies of the
		/// area.
		/// </summary>
		public void SetArea(int area, bool teleportPlayers)
		{
			CurrentArea = area;
			BuildArea(area);

			// Only the chamber has walls; the others get an empty stand-in so the chamber's walls
			// keep their place in the background.
			bool inChamber = area == AREA_CHAMBER || area == AREA_CHAMBER_RETURN;
			SetWalls(inChamber ? ChamberWalls : new DisplayObject());
			DoorCover.Visible = inChamber;

			Game.Camera.Boundaries = Boundaries;
			UpdatedBoundaries();
			ClearDecalLayer();

			// The pedestal stands in the chamber, so it is hidden and out of reach elsewhere.
			for (int i = 0; i < Layer_Objects.NumChildren; i++)
			{
				Pedestal pedestal = Layer_Objects.GetChildAt(i) as Pedestal;
				if (pedestal == null) continue;
				pedestal.Visible = inChamber;
				pedestal.IgnoreAllCollision = !inChamber;
			}

			// Direction -1 throws the players out to the right, into the area.
			if (teleportPlayers && Portal != null)
				Portal.Teleport(1, 150, -1);

			if (Game.IsServer)
				SetupLevelAI(area);
		}

		/// <summary>
		/// Shows the portal that leads on from the current area, at the area's right end. The
		/// chamber on return is the last area, so it has none.
		/// </summary>
		public void ShowNextPortal()
		{
			if (Portal == null) return;

			switch (CurrentArea)
			{
				case AREA_CHAMBER:
					Portal.Appear(new Vector2f(2500, 760), 1, 1);
					break;
				case AREA_STREET:
				case AREA_COURTYARD:
					Portal.Appear(new Vector2f(Boundaries.Width - 250, 760), 1, 1);
					break;
			}
		}

		/// <summary>
		/// Sets the enemies of an area (server). The pace is the tower bridge's: a zombie every 1.5
		/// to 2.5 seconds, 2.5 to 3.5 on easy and 1 to 2 on hard, each extra player cutting it by a
		/// fifth. The chamber brings them through its doors, the street from ahead, and the
		/// courtyard brings a horde from both sides.
		/// </summary>
		public void SetupLevelAI(int area)
		{
			if (Game.AIManager == null) return;

			Game.AIManager.StopSpawnEnemiesOverTime();
			Game.AIManager.SpawnDown = false;
			Game.AIManager.EnemiesIgnoreLevelCollision = false;

			int spawnInterval = 1500;
			if (Game.Difficulty <= -1)
				spawnInterval = 2500;
			else if (Game.Difficulty >= 1)
				spawnInterval = 1000;
			if (Game.Players.Count >= 1)
				spawnInterval = (int)(spawnInterval * (1f - (Game.Players.Count - 1) * 0.2f));

			// In the street the Wizard sends his zombies far ahead of the players.
			if (Wizard != null && Wizard.AI is WizardAI)
				(Wizard.AI as WizardAI).AimFarAhead = (area == AREA_STREET);

			switch (area)
			{
				case AREA_CHAMBER:
				case AREA_CHAMBER_RETURN:
					Game.AIManager.MaxEnemies = 45;
					Game.AIManager.SpawnLeft = true;
					Game.AIManager.SpawnRight = true;
					Game.AIManager.SpawnJustOffCam = false;
					Game.AIManager.SpawnAreas = new List<SpawnArea>
					{
						new SpawnArea(Triggers[0].Shape.GetGlobalBounds(), new Vector2f(-100, 0), new Vector2f(350, 0)),
						new SpawnArea(Triggers[1].Shape.GetGlobalBounds(), new Vector2f(100, 0), new Vector2f(-350, 0))
					};
					Game.AIManager.SpawnEnemiesOverTime(ObjectSpawnType.Character_Zombie, -1, spawnInterval, spawnInterval + 1000);
					break;
				case AREA_STREET:
					Game.AIManager.MaxEnemies = 45;
					Game.AIManager.SpawnLeft = false;
					Game.AIManager.SpawnRight = true;
					Game.AIManager.SpawnJustOffCam = true;
					Game.AIManager.SpawnAreas = null;
					Game.AIManager.SpawnEnemiesOverTime(ObjectSpawnType.Character_Zombie, -1, spawnInterval, spawnInterval + 1000);
					break;
				case AREA_COURTYARD:
					// One spawn in seven is an armoured zombie, and they often come in groups.
					Game.AIManager.MaxEnemies = 75;
					Game.AIManager.SpawnLeft = true;
					Game.AIManager.SpawnRight = true;
					Game.AIManager.SpawnJustOffCam = true;
					Game.AIManager.SpawnAreas = null;
					Game.AIManager.SpawnOverTimeGroupSizeChance = 10;
					Game.AIManager.SpawnOverTimeGroupSizeMax = 4;
					Game.AIManager.SpawnEnemiesOverTime(new List<ObjectSpawnType>() { ObjectSpawnType.Character_Zombie, ObjectSpawnType.Character_ZombieModdedPlusArmour },
						new List<int>() { 0, 0, 0, 0, 0, 0, 1 }, -1, spawnInterval / 2, spawnInterval);
					break;
			}
		}

		/// <summary>
		/// Puts up an area's scenery (but the walls), boundaries, collision and triggers in place of
		/// the last area's. Triggers 0 and 1 of the chamber are its exits, which LightUpExits
		/// lights.
		/// </summary>
		private void BuildArea(int area)
		{
			ClearCollisionShapes();
			Triggers.Clear();
			// Buildings that reach a client before its own move to the street are kept.
			if (area != AREA_STREET)
				RemoveStreet();

			switch (area)
			{
				case AREA_CHAMBER:
				case AREA_CHAMBER_RETURN:
					SetSky("level/Church/Sky.xml");
					SetBackground("level/ParliamentBuilding/Background.xml");
					SetFloor(ChamberFloor);
					SetForeground(ChamberForeground);

					Offset_Background = 0;
					ParallaxVal_Background = 0.55f;
					ParallaxVal_Foreground = -0.45f;
					ParallaxVal_Sky = 0.8f;

					Boundaries = new FloatRect(0, 405, 2900, Game.Size.Y - 405);

					// The door posts at both ends.
					AddConvexShapes(new int[] {
						4, 0, 850, 205, 850, 205, 900, 0, 900,
						4, 2695, 860, 2900, 860, 2900, 910, 2695, 910
					});
					AddTrigger(TRIGGER_EXIT, new float[] { 0, 578, 25, 578, 25, 928, 0, 928 });
					AddTrigger(TRIGGER_EXIT, new float[] { 2875, 578, 2900, 578, 2900, 928, 2875, 928 });
					break;

				case AREA_STREET:
					SetSky("level/GrassyHills/Sky.xml");
					SetBackground("level/City/Background.xml");
					SetFloor("level/City/Floor.xml");
					SetForeground(new DisplayObject());

					Offset_Background = 0;
					ParallaxVal_Background = 0.5f;
					ParallaxVal_Foreground = -0.5f;
					ParallaxVal_Sky = 1f;
					Background.Y = -100;

					Boundaries = new FloatRect(0, 410, 2910, Game.Size.Y - 410);

					// Near the end of the street, across the whole walkable band: the portal opens
					// ahead of the players, before they are within its pull.
					AddTrigger(TRIGGER_STREET_END, new float[] { 2000, 410, 2060, 410, 2060, 1080, 2000, 1080 });

					if (Game.IsServer && CityBuildingsList.Count == 0)
						AddCityBuildings();
					if (FenceLayer == null)
						AddFences();
					break;

				case AREA_COURTYARD:
					ParliamentCourtyard.AddScenery(this, Game);
					break;
			}
		}

		/// <summary>
		/// Lines the street with buildings (server), as the city level does: random buildings with
		/// gaps between them, a door backing behind each door and the fence broken at each
		/// building.
		/// </summary>
		private void AddCityBuildings()
		{
			float x = Utils.RandomInt(-50, 100);
			FenceSections = new List<float>() { 0, x };
			while (x < Boundaries.Width - 200f)
			{
				Building building = new Building(Game);
				building.Setup(x < Boundaries.Width - 700f && Utils.RandomInt(0, 1) == 0 ? 1 : 0);
				building.Position = new Vector2f(x, Boundaries.Top);
				Layer_Objects.AddChild(building, true, true);
				CityBuildingsList.Add(building);
				Spawning.SendSpawnNetworkOutgoingMessage(Game, building);

				x += building.ActualWidth + Utils.RandomInt(10, 200);
				FenceSections.Add(building.X + building.ActualWidth);
				FenceSections.Add(x);

				// The door backings belong to the street's floor, so they go with it.
				AnimatedSprite doorBacking = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml");
				doorBacking.Position = building.Position + building.DoorPosition;
				Floor.AddChild(doorBacking, true, true);

				if (building.Type == 1)
				{
					AnimatedSprite doorBacking2 = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml");
					doorBacking2.Position = building.Position + building.DoorPosition2;
					Floor.AddChild(doorBacking2, true, true);
				}
			}
			// The last fence run reaches past the right end of the street.
			if (FenceSections[FenceSections.Count - 1] < Boundaries.Width + 30f)
				FenceSections[FenceSections.Count - 1] = Boundaries.Width + 30f;
		}

		/// <summary>
		/// Takes the street's buildings and fence away, if they are up.
		/// </summary>
		private void RemoveStreet()
		{
			for (int i = 0; i < CityBuildingsList.Count; i++)
				CityBuildingsList[i].Parent?.RemoveChild(CityBuildingsList[i]);
			CityBuildingsList.Clear();
			FenceSections = null;

			if (FenceLayer != null)
			{
				FenceLayer.Parent?.RemoveChild(FenceLayer);
				FenceLayer = null;
			}
		}

		// ------------------------------------------------ Triggers -------------------------------------------------

		public override void OnTriggerEnter(Entity obj, Trigger trigger)
		{
			base.OnTriggerEnter(obj, trigger);

			// Reaching the end of the street shows the next portal on every machine, as the
			// Wizard's phase change and the portal's arrival do.
			if (trigger.Action == TRIGGER_STREET_END && Portal != null && !Portal.Visible)
				ShowNextPortal();

			// In multiplayer, only an entity with BelongsToClient of 0 can start the level change.
			if (Game.Multiplayer && obj.BelongsToClient != 0)
				return;

			if (trigger.Action == TRIGGER_EXIT && CanLeave)
				TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(), true, true);
		}
	}
}
