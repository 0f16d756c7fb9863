/*
 * Shared base for side-scrolling play levels, built on Level. It holds the parallax backdrop
 * layers, static collision shapes, triggers, debug zones, the decal render textures and the lit
 * exit quads. OnAdded reads Boundaries to centre the layers and add black bars on wide screens, so
 * Boundaries must be set before it runs. Each Update moves the parallax layers from the camera,
 * checks every player character against Triggers and calls the enter/exit/activate hooks, tracks
 * the start tutorial and fades the exit quads. TransitionToLevel stores the target, fades, then
 * loads the new level (on a worker thread unless configured otherwise), places players and drops
 * the loading screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SFML.System;
using TALBETRA;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using TALBETRA.Display;
using SFML.Graphics;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;

namespace TALBETRA.Levels
{
	class GeneralLevel : Level
	{
		/// <summary>
		/// Set in the constructor from the screen height; x of -1 is kept as given.
		/// </summary>
		public Vector2f PlayerSpawnPos = new Vector2f(); // Where the player first spawns, if no teleporters are found
		/// <summary>
		/// Filled by TransitionToLevel with one spot per player index, read as
		/// PlayerSpawnPositions[i] for player i.
		/// </summary>
		public List<Vector2f> PlayerSpawnPositions = new List<Vector2f>() { }; // Where the player first spawns, if no teleporters are found (multiple)

		public List<TALBETRA.Entities.AI.NavNode> NavNodes; // NavNodes (used with AI to navigate around the level)
		public List<Building> Buildings; // Buildings, local mantenence related
		public bool BuildingsNetSync = false; // If the buildings should be synced over multiplayer
		public List<Hole> Holes; // Holes
		public List<float> FenceSections; // Fence Sections (x-axis)
		protected Layer FenceLayer; // The fence along a street (City, the Parliament building's street)
		/// <summary>
		/// Read by OnAdded (centering and black bars), decals, fences and the random spawn helpers,
		/// so set it before those run.
		/// </summary>
		public FloatRect Boundaries = new FloatRect(); // When the camera should stop
		/// <summary>
		/// CollisionShapes and CollisionShapesInfo are kept in step: every add and clear here
		/// touches both, so an index from AddConvexShape addresses both lists.
		/// </summary>
		public List<Shape> CollisionShapes = new List<Shape>(); // Static collision shapes 
		public List<CollisionShapeInfo> CollisionShapesInfo = new List<CollisionShapeInfo>(); // Static collision shapes Info
		/// <summary>
		/// Polled against each player character in Update; order matters because LightUpExits()
		/// takes Triggers[0] as the left exit and Triggers[1] as the right.
		/// </summary>
		public List<Trigger> Triggers = new List<Trigger>(); // Used so that levels can be indepent of Game.Level (such as Trigger Entities/Objects)
		/// <summary>
		/// Built with AddZone; Debug_ShowZones labels each one with its index in this list.
		/// </summary>
		public List<Shape> Zones = new List<Shape>(); // Shapes specific to levels that are used for various logic for level generation, etc
		
		// Backgrounds
		public DisplayObject Sky; // Has a parallax value of x
		public DisplayObject Background; // Has a parallax value of y (Generally not used)
		public DisplayObject Background2; // Has a parallax value of z (Generally not used)
		public DisplayObject Floor; // Floor that the character walks on (Generally just first Background layer because of it's parralax 0 value)
		public DisplayObject Foreground; // Has a parallax value of x
		public DisplayObject Walls; // Foward wall, which the level appears to travel along (Depth) (Lines Up With Floor)

		public float ParallaxVal_Sky = -0.5f;
		public float ParallaxVal_Background = 0.1f;
		public float ParallaxVal_Background2 = 0.1f;
		public float ParallaxVal_Foreground = -0.45f;
		public float ParallaxVal_ForegroundY = 0f; // The foreground moves vertically taking the camera's vertical position into account

		// Backgound Parallax Offset's
		float ParallaxOffset = 0f; // Used for Ultra-wide monitors (Used only in GeneralLevel's)
		float _Offset_Background = 0f;
		float _Offset_Background2 = 0f;
		/// <summary>
		/// The setter also writes Background.X straight away, so the offset shows even when
		/// ParallaxVal_Background is 0 and Update leaves X alone.
		/// </summary>
		public float Offset_Background // Used fairly often
		{
			get { return _Offset_Background; }
			set { _Offset_Background = value; if(Background != null)Background.X = _Offset_Background; }
		}
		public float Offset_Background2 // Used sometimes
		{
			get { return _Offset_Background2; }
			set { _Offset_Background2 = value; if(Background2 != null)Background2.X = _Offset_Background2; }
		}

		public GeneralLevel(Game game) : base(game)
		{ 
			// Spawn y sits halfway between 405 and the bottom of the screen: with Game.Size.Y 1080
			// it is 405 + 675 / 2 = 742.5.
			PlayerSpawnPos = new Vector2f(-1, 405f + (Game.Size.Y - 405) / 2);
		}

		/// <summary>
		/// True when the UI area starts right of the screen's left edge, i.e. the screen is wider
		/// than the UI area.
		/// </summary>
		protected bool Ultrawide() { return Game.UIBounds.Left > 0; }

		public override void OnAdded()
		{
			base.OnAdded();
			// Example: screen 2560 wide, level 1920 wide gives ParallaxOffset (2560 - 1920) / 2 =
			// 320.
			if(Ultrawide())
			{
				// Move Parallax Values over to the left or right to make it look centered (All except for Surf)
				ParallaxOffset = (this as SurfLevel != null) ? 0 : (Game.Size.X - Boundaries.Width) / 2;

				// The sky has to cover whichever is narrower, the level or the screen.
				float maxBounds = Math.Min(Boundaries.Width, Game.Size.X);

				if(!(this is SurfLevel) && Sky is AnimatedSprite && Sky.Width < maxBounds)
				{
					// This sky is stretched to the level width and pinned: parallax 0 makes Update
					// skip it, so X stays 0.
					if ((Sky as AnimatedSprite).Data.Name == "level_Church_Sky")
					{
						Sky.SetScale(Boundaries.Width / Sky.Width); 
						ParallaxVal_Sky = 0;
						Sky.X = 0;
					}
					else
					{
						// Tiles copies of the sky as children, every other one mirrored, each step
						// 6px less than the sprite width so neighbours overlap. Example: width
						// 1006 (step 1000), maxBounds 2560: first copy mirrored at x 2000 covering
						// 1000-2000, second plain at x 2000, then 3000 is not below 2560 so it
						// stops.
						float paddingX = 0;
						bool flipX = false;
						float sizeX = Sky.Width - 6;
						while(paddingX + sizeX < maxBounds)
						{
							paddingX += sizeX;
							flipX = !flipX;
							AnimatedSprite sky = new AnimatedSprite(Game, (Sky as AnimatedSprite).Data, true, true, false);
							sky.ScaleX = flipX ? -1 : 1;
							// A mirrored sprite extends left of its X, so it is placed at the far
							// end of its slot.
							sky.X = paddingX + (flipX ? sizeX : 0);
							Sky.AddChild(sky);
						}
					}
				}
			}
			// Bars only when the level is narrower than the screen; each is half the gap wide,
			// rounded up, and as tall as the taller of level and screen. The left bar sits just
			// left of x 0, the right one starts at the level's right edge.
			if(Boundaries.Width > 0 && Game.Size.X > Boundaries.Width && Game.UIBounds.Left > 0)
			{
				float xPos = (float)Math.Ceiling((Game.Size.X - Boundaries.Width) / 2f);
				BlackBars = new DisplayObject();
				RectangleShape BlackBarLeft = new RectangleShape(new Vector2f(xPos, Math.Max(Boundaries.Height, Game.Size.Y)));
				BlackBarLeft.FillColor = Color.Black;
				BlackBarLeft.Position = new Vector2f(-xPos, 0);
				BlackBars.AddChild(BlackBarLeft);

				// Copies the left bar's size and fill, then only the position is changed.
				BlackBarRight = new RectangleShape(BlackBarLeft);
				BlackBarRight.Position = new Vector2f(Boundaries.Width, 0);
				BlackBars.AddChild(BlackBarRight);

				AddChild(BlackBars);
			}
		}

		/// <summary>
		/// Subclasses that change Boundaries.Width call this to move the right bar to the new edge;
		/// the left bar is not touched.
		/// </summary>
		protected void UpdatedBoundaries()
		{
			if(Ultrawide() && BlackBarRight != null)
				BlackBarRight.Position = new Vector2f(Boundaries.Width, 0);
		}
		
		private DisplayObject BlackBars;
		protected RectangleShape BlackBarRight;

		private Game.LEVEL TransitionLevel;
		public Vector2f TransitionLevelPos;
		private bool TransitioningToLevel = false;
		public bool CallOnPlayersSpawnedAfterWaiting = false;
		private Thread LoadingThread;
		/// <summary>
		/// Empty hook for subclasses.
		/// </summary>
		public virtual void OnPlayersSpawned() { }

		// The start tutorial's shoot, melee and evade prompts, while a new character has not done them
		private ControlTutorial[] StartTutorials;

		/// <summary>
		/// The hubs show a character that has not done the start tutorial how to shoot, melee and
		/// evade. Update shrinks each prompt away once it is done, and when all three are done
		/// Tutorial_Start is set: the hubs then show the perk shop button.
		/// </summary>
		protected void ShowStartTutorials()
		{
			// Nothing is shown without save data or once Tutorial_Start is already set.
			if(Game.Player?.SaveData == null || Game.Player.Progress.Tutorial_Start) return;

			// Uses the first player's controls for the prompts. The array order (shoot, melee,
			// evade) is what Update indexes with 0, 1 and 2; prompts sit 300px apart around the
			// screen centre, 100px above the bottom.
			PlayerControlSettings controls = Game.Config.PlayerControls[0];
			StartTutorials = new ControlTutorial[] {
				Game.ControlTutorials.AddTutorial(controls.Control_Shoot, Language.UI_TUT_SHOOT, new Vector2f(Game.Size.X / 2f - 300, Game.Size.Y - 100)),
				Game.ControlTutorials.AddTutorial(controls.Control_Attack, Language.UI_TUT_MELEE, new Vector2f(Game.Size.X / 2f, Game.Size.Y - 100)),
				Game.ControlTutorials.AddTutorial(controls.Control_Evade, Language.UI_TUT_EVADE, new Vector2f(Game.Size.X / 2f + 300, Game.Size.Y - 100)) };
		}

		// Lit up exits
		private VertexArray LitUpExitLeft;
		/// <summary>
		/// The left and right glow quads are added to their own layer when one is set, else to
		/// Layer_Other, and removed from the same place.
		/// </summary>
		private VertexArray LitUpExitRight;
		protected DisplayObject LitUpExitRightLayer;
		protected DisplayObject LitUpExitLeftLayer;
		/// <summary>
		/// Alpha eases toward the target each Update; 140 when lit, 0 when dimming out.
		/// </summary>
		private byte LitUpExitAlpha = 0;
		private byte LitUpExitAlphaTarget = 140;
		/// <summary>
		/// Width is how far the glow reaches into the level from the exit edge; Expand pushes its
		/// inner corners outwards vertically.
		/// </summary>
		protected float LitUpExitRightWidth = 100f;
		protected float LitUpExitLeftWidth = 100f;
		protected float LitUpExitRightWidthBottom = -1f; // -1 uses the top width
		protected float LitUpExitLeftWidthBottom = -1f; // -1 uses the top width
		protected float LitUpExitRightExpand = 25f;
		protected float LitUpExitLeftExpand = 25f;

		/// <summary>
		/// Mode and MiniGameTreasureTime are read by FreeToLeaveLevel.
		/// </summary>
		public GameMode Mode = GameMode.None;
		public float MiniGameTreasureTime = 0f;

		public override void Update(float dt)
		{
			// A level not on the display list skips all updating, base included.
			if(Parent == null) return;

			base.Update(dt);
			// Layers move by the camera X times their value. Example: camera X 1000, offset 0, sky
			// -0.5 gives Sky.X 500, so the sky drifts at half speed. A value of 0 leaves X as set
			// elsewhere.
			if(Sky != null && ParallaxVal_Sky != 0) Sky.X = -(Game.Camera.X - ParallaxOffset) * ParallaxVal_Sky;
			if(Background != null && ParallaxVal_Background != 0) Background.X = -(Game.Camera.X - ParallaxOffset) * ParallaxVal_Background + Offset_Background;
			if(Background2 != null && ParallaxVal_Background2 != 0) Background2.X = -(Game.Camera.X - ParallaxOffset) * ParallaxVal_Background2 + Offset_Background2;
			if(Foreground != null)
			{
				if(ParallaxVal_Foreground != 0) Foreground.X = -(Game.Camera.X - ParallaxOffset) * ParallaxVal_Foreground;
				if(ParallaxVal_ForegroundY != 0) Foreground.Y = -Game.Camera.Y * ParallaxVal_ForegroundY;
			}

			for(int i = 0; i < Game.Players.Count; i++)
			{
				if(Game.Players[i] == null || Game.Players[i].Character == null) continue;

				// On the overmap only one character checks triggers: player 0 in online play, or
				// the party leader in local multiplayer.
				if(Game.CurrentLevel == Game.LEVEL.OVERMAP && ((!Game.LocalMultiplayer && i > 0) || (Game.LocalMultiplayer && !((Game.OverworldLevel as OverMap).PartyLeader == Game.Players[i].Character)))) continue;
				for(int j = 0; j < Triggers.Count; j++)
				{
					// Client-side triggers in online play only react to this machine's player.
					if(!Game.LocalMultiplayer && Triggers[j].ClientSide && !(Game.Players[i] == Game.Player)) continue;
					// Trigger.Entities lists who is inside; comparing that with the current
					// overlap decides between staying, leaving and entering.
					bool _on = Triggers[j].Entities.IndexOf(Game.Players[i].Character) != -1;
					if(_on)
					{
						if(Game.Players[i].Character.IsCollidingWithBase(Triggers[j].Shape))
						{
							// Activation needs an interactable trigger, the use button down and
							// the character allowing it; UseControlDown is cleared so one press
							// activates once. Player characters are treated as Rupert here.
							if(Triggers[j] as InteractableTrigger != null && (Game.Players[i].Character as Rupert).UseControlDown && (Triggers[j].ClientSide || Game.LocalMultiplayer || Game.Players[i] == Game.Player)
								&& (Game.Players[i].Character as Rupert).CanInteracteWithTrigger(Triggers[j] as InteractableTrigger))
							{
								(Game.Players[i].Character as Rupert).UseControlDown = false;
								OnTriggerActivate(Game.Players[i].Character, Triggers[j]);
							}
							// Still inside: move on to the next trigger with no break.
							continue;
						}

						// Ontriggerexit
						OnTriggerExit(Game.Players[i].Character, Triggers[j]);
						Triggers[j].Entities.Remove(Game.Players[i].Character);

						// The prompt is updated when the trigger is client-side, in local
						// multiplayer, or for this machine's player.
						if(Triggers[j] as InteractableTrigger != null && (!(!Triggers[j].ClientSide && !Game.LocalMultiplayer) || Game.Players[i] == Game.Player))
						{
							(Game.Players[i].Character as Rupert).SetInteractableTrigger(null);
							(Triggers[j] as InteractableTrigger).UpdateControlPrompt();
						}
					}
					else
					{
						// Not inside and not touching: nothing changes for this trigger.
						if(!Game.Players[i].Character.IsCollidingWithBase(Triggers[j].Shape)) continue;

						// Ontriggerenter
						OnTriggerEnter(Game.Players[i].Character, Triggers[j]);
						Triggers[j].Entities.Add(Game.Players[i].Character);

						if((Triggers[j] as InteractableTrigger) != null && (!(!Triggers[j].ClientSide && !Game.LocalMultiplayer) || Game.Players[i] == Game.Player))
						{
							(Game.Players[i].Character as Rupert).SetInteractableTrigger(Triggers[j] as InteractableTrigger);
							(Triggers[j] as InteractableTrigger).UpdateControlPrompt();
						}
					}
					// After one enter or exit the rest of the triggers are left for the next
					// frame, so each player makes at most one enter/exit change per frame.
					break;
				}
			}
			// Each prompt is shrunk once its action is seen; when every ScaleTarget is 0 the
			// tutorial counts as done and the prompts are dropped.
			if(StartTutorials != null && Game.Player?.Character is Rupert rupert)
			{
				if(rupert.ShootHold) StartTutorials[0].ToggleShow(false);
				if(rupert.Attack) StartTutorials[1].ToggleShow(false);
				if(rupert.Leaping || rupert.Model.CurrentFrame == Rupert.ANIM_EVADE) StartTutorials[2].ToggleShow(false);
				if(StartTutorials.All(t => t.ScaleTarget == 0))
				{
					StartTutorials = null;
					// In local multiplayer it is done for every player, as the other tutorials are
					if(Game.LocalMultiplayer)
					{
						for(int i = 0; i < Game.Players.Count; i++)
							Game.Players[i].SaveData.Progress.Tutorial_Start = true;
					}
					else
						Game.Player.SaveData.Progress.Tutorial_Start = true;
					// Refreshes the HUD so the change in Tutorial_Start shows.
					Game.HUD?.UpdateUI();
				}
			}
			// Only vertices 0 and 3, the exit-edge corners, get the alpha; 1 and 2 stay clear, so
			// the quad fades from the exit into the level. Alpha moves toward the target at a rate
			// of 2 * dt.
			if(LitUpExitLeft != null && LitUpExitAlpha != LitUpExitAlphaTarget)
			{
				LitUpExitAlpha = (byte)Utils.LinearInterpolate(LitUpExitAlpha, LitUpExitAlphaTarget, 2f * dt);
				LitUpExitLeft[0] = new Vertex(LitUpExitLeft[0].Position, new Color(255, 255, 255, LitUpExitAlpha));
				LitUpExitLeft[3] = new Vertex(LitUpExitLeft[3].Position, new Color(255, 255, 255, LitUpExitAlpha));

				if(LitUpExitRight != null)
				{
					LitUpExitRight[0] = new Vertex(LitUpExitRight[0].Position, new Color(255, 255, 255, LitUpExitAlpha));
					LitUpExitRight[3] = new Vertex(LitUpExitRight[3].Position, new Color(255, 255, 255, LitUpExitAlpha));
				}

				// Once fully dimmed the quads are taken off the layer they were added to and
				// nulled, which lets LightUpExits build them again.
				if(LitUpExitAlphaTarget == 0 && LitUpExitAlpha == 0)
				{
					if(LitUpExitLeft != null)
					{
						if(LitUpExitLeftLayer == null) Layer_Other.RemoveChild(LitUpExitLeft);
						else LitUpExitLeftLayer.RemoveChild(LitUpExitLeft);
						LitUpExitLeft = null;
					}
					if(LitUpExitRight != null)
					{
						if(LitUpExitRightLayer == null) Layer_Other.RemoveChild(LitUpExitRight);
						else LitUpExitRightLayer.RemoveChild(LitUpExitRight);
						LitUpExitRight = null;
					}
				}
			}
		}

		/// <summary>
		/// Swaps the sky while keeping its draw order: the old sky's index in Layer_Background is
		/// reused, otherwise the new one goes on top. The old sky's index is looked up in
		/// Layer_Background, so it is expected to live there.
		/// </summary>
		public void SetSky(DisplayObject sky)
		{
			int skyIndex = -1;
			if(Sky != null && Sky.Parent != null)
			{
				skyIndex = Layer_Background.GetChildIndex(Sky);
				Sky.Parent.RemoveChild(Sky);
			}
			Sky = sky;
			if(skyIndex == -1) Layer_Background.AddChild(Sky);
			else Layer_Background.AddChildAt(Sky, skyIndex);
		}

		public void SetSky(string xmlFileName)
		{
			// Loads the sprite by XML file name and hands it to the overload above.
			SetSky(Graphics.GetAnimatedSprite(Game, xmlFileName, false, true));
		}

		public void SetBackground(DisplayObject background)
		{
			int backgroundIndex = -1;
			if(Background != null && Background.Parent != null)
			{
				backgroundIndex = Layer_Background.GetChildIndex(Background);
				Background.Parent.RemoveChild(Background);
			}
			Background = background;
			if(backgroundIndex == -1) Layer_Background.AddChild(Background);
			else Layer_Background.AddChildAt(Background, backgroundIndex);
		}

		public void SetBackground(string xmlFileName)
		{
			SetBackground(Graphics.GetAnimatedSprite(Game, xmlFileName, false, true));
		}

		public void SetBackground2(DisplayObject background)
		{
			int background2Index = -1;
			if(Background2 != null && Background2.Parent != null)
			{
				background2Index = Layer_Background.GetChildIndex(Background2);
				Background2.Parent.RemoveChild(Background2);
			}
			Background2 = background;
			if(background2Index == -1) Layer_Background.AddChild(Background2);
			else Layer_Background.AddChildAt(Background2, background2Index);
		}

		public void SetBackground2(string xmlFileName)
		{
			SetBackground2(Graphics.GetAnimatedSprite(Game, xmlFileName, false, true));
		}

		/// <summary>
		/// Same swap as SetSky; RemoveChild is also given whether the old floor is an
		/// AnimatedSprite with KeepAlive.
		/// </summary>
		public void SetFloor(DisplayObject floor)
		{
			int floorIndex = -1;
			if(Floor != null && Floor.Parent != null)
			{
				floorIndex = Layer_Background.GetChildIndex(Floor);
				Floor.Parent.RemoveChild(Floor, Floor is AnimatedSprite && (Floor as AnimatedSprite).KeepAlive);
			}
			Floor = floor;
			if(floorIndex == -1) Layer_Background.AddChild(Floor);
			else Layer_Background.AddChildAt(Floor, floorIndex);
		}

		public void SetFloor(string xmlFileName)
		{
			SetFloor(Graphics.GetAnimatedSprite(Game, xmlFileName, false, true));
		}

		/// <summary>
		/// Same swap pattern, but in Layer_Foreground.
		/// </summary>
		public void SetForeground(DisplayObject foreground)
		{
			int foregroundIndex = -1;
			if(Foreground != null && Foreground.Parent != null)
			{
				foregroundIndex = Layer_Foreground.GetChildIndex(Foreground);
				Foreground.Parent.RemoveChild(Foreground, Foreground is AnimatedSprite && (Foreground as AnimatedSprite).KeepAlive);
			}
			Foreground = foreground;
			if(foregroundIndex == -1) Layer_Foreground.AddChild(Foreground);
			else Layer_Foreground.AddChildAt(Foreground, foregroundIndex);
		}

		public void SetForeground(string xmlFileName)
		{
			SetForeground(Graphics.GetAnimatedSprite(Game, xmlFileName, false, true));
		}

		public void SetWalls(DisplayObject walls)
		{
			int wallsIndex = -1;
			if(Walls != null && Walls.Parent != null)
			{
				wallsIndex = Layer_Background.GetChildIndex(Walls);
				Walls.Parent.RemoveChild(Walls, Walls is AnimatedSprite && (Walls as AnimatedSprite).KeepAlive);
			}
			Walls = walls;
			if(wallsIndex == -1) Layer_Background.AddChild(Walls);
			else Layer_Background.AddChildAt(Walls, wallsIndex);
		}

		/// <summary>
		/// Puts the object on Layer_Objects at x, y and returns it so callers can keep using it.
		/// </summary>
		public DisplayObject AddInlineObject(DisplayObject inlineObject, float x, float y = 0)
		{
			inlineObject.SetPosition(x, y);
			Layer_Objects.AddChild(inlineObject);
			return inlineObject;
		}

		public DisplayObject AddInlineObject(string xmlFileName, float x = 0, float y = 0)
		{
			return AddInlineObject(Graphics.GetAnimatedSprite(Game, xmlFileName, false, true), x, y);
		}

		// ------------------------------------------------ Decals -------------------------------------------------

		protected bool DecalsUseTwoRenderTextures = false;

		/// <summary>
		/// Decals are drawn into render textures shown as sprites at the level's top-left. The
		/// scale maps texture pixels back to base units: base height 1080 with a 2160 config gives
		/// 0.5. A second texture, when enabled, is placed 4000 units to the right of the first.
		/// </summary>
		public virtual void SetupDecalLayer(bool clear = true, bool addToLayer = true)
		{
			if(clear) ClearDecalLayer();

			float scale = (float)Game.BaseResolution.Y / Game.Config.Resolution.Y;
			Game.RenderTexture1Sprite = new Sprite(Game.RenderTexture1.Texture);
			Game.RenderTexture1Sprite.Position = new Vector2f(Boundaries.Left, Boundaries.Top);
			Game.RenderTexture1Sprite.Scale = new Vector2f(scale, scale);

			if(DecalsUseTwoRenderTextures)
			{
				Game.RenderTexture2Sprite = new Sprite(Game.RenderTexture2.Texture);
				Game.RenderTexture2Sprite.Position = new Vector2f(Boundaries.Left + 4000, Boundaries.Top);
				Game.RenderTexture2Sprite.Scale = new Vector2f(scale, scale);
			}

			if(addToLayer)
			{
				Layer_Background.AddChild(Game.RenderTexture1Sprite);
				if(DecalsUseTwoRenderTextures) Layer_Background.AddChild(Game.RenderTexture2Sprite);
			}
		}

		/// <summary>
		/// Only raises a flag; the textures are cleared on the next frame elsewhere, not during
		/// this call.
		/// </summary>
		public void ClearDecalLayer()
		{
			Game.RenderTexturesClearNextFrame = true;
		}

		/// <summary>
		/// Turns the object's world position into texture pixels, draws it, then puts the position
		/// back. Example: object at (1200, 500), sprite at (0, 0), scale 2 draws at (2400, 1000).
		/// With two textures it is drawn into each with its own offset.
		/// </summary>
		public virtual void AddDecal(DisplayObject obj)
		{
			Vector2f originalPos = obj.Position;
			obj.Position = (obj.Position - Game.RenderTexture1Sprite.Position) * Game.RenderTextureScale;
			if(Game.RenderTextureScale != 1) obj.Scale *= Game.RenderTextureScale;
			Game.RenderTexture1.Draw(obj);
			Game.RenderTexture1.Display();

			if(DecalsUseTwoRenderTextures)
			{
				obj.Position = (originalPos - Game.RenderTexture2Sprite.Position) * Game.RenderTextureScale;
				Game.RenderTexture2.Draw(obj);
				Game.RenderTexture2.Display();
			}
			obj.Position = originalPos;
		}

		// ------------------------------------------------ Collision -------------------------------------------------

		public int AddConvexShape(params int[] points)
		{
			// Points are flat x, y pairs: (0,0, 100,0, 100,50) gives a three-point shape. Returns
			// the new index in both collision lists.
			ConvexShape shape = new ConvexShape((uint)(points.Length / 2));
			uint shapeIndex = 0;
			for(int i = 0; i < points.Length; i += 2)
			{
				shape.SetPoint(shapeIndex++, new Vector2f(points[i], points[i + 1]));
			}
			CollisionShapes.Add(shape);
			CollisionShapesInfo.Add(new CollisionShapeInfo(shape));

			return CollisionShapes.Count - 1;
		}

		public int AddConvexShape(ConvexShape shape)
		{
			CollisionShapes.Add(shape);
			CollisionShapesInfo.Add(new CollisionShapeInfo(shape));

			return CollisionShapes.Count - 1;
		}

		/// <summary>
		/// Values are read in groups: a count, then that many x, y pairs, e.g. 3,0,0,10,0,10,10
		/// then the next count. A shape is added only once its last point is read.
		/// </summary>
		public void AddConvexShapes(params int[] points) // Each shape starts with its point count, followed by its x,y pairs
		{
			bool defineShape = false;
			ConvexShape shape = null;
			uint shapeIndex = 0;

			for(int i = 0; i < points.Length; i++)
			{
				if(!defineShape)
				{
					defineShape = true;
					shapeIndex = 0;
					shape = new ConvexShape((uint)points[i]);
					continue;
				}
				shape.SetPoint(shapeIndex++, new Vector2f(points[i], points[i + 1]));
				i += 1;
				if(shapeIndex == shape.GetPointCount())
				{
					defineShape = false;
					CollisionShapes.Add(shape);
					CollisionShapesInfo.Add(new CollisionShapeInfo(shape));
				}
			}
		}

		/// <summary>
		/// Same parsing as AddConvexShape but the shape is only returned, not registered for
		/// collision.
		/// </summary>
		public ConvexShape GetConvexShape(params int[] points)
		{
			ConvexShape shape = new ConvexShape((uint)(points.Length / 2));
			uint shapeIndex = 0;
			for(int i = 0; i < points.Length; i += 2)
			{
				shape.SetPoint(shapeIndex++, new Vector2f(points[i], points[i + 1]));
			}
			return shape;
		}

		public void ClearCollisionShapes()
		{
			CollisionShapes.Clear();
			CollisionShapesInfo.Clear();
		}

		public bool Debug_ShowCollisionOn = false;

		public Color Debug_CollisionDefaultColor = new Color(0, 255, 0, 100);
		/// <summary>
		/// With the default colour, asking for the current state returns early. An explicit colour
		/// re-adds every shape, removing it first if shown so it is not added twice. Turning off
		/// always removes.
		/// </summary>
		public void Debug_ShowCollision(bool value = true, Color colour = default(Color))
		{
			if(value && colour == default(Color))
			{
				colour = Debug_CollisionDefaultColor;
				if(value == Debug_ShowCollisionOn) return;
			}

			foreach(Shape shape in CollisionShapes)
			{
				if(value)
				{
					if(Debug_ShowCollisionOn) Layer_OtherAbove.RemoveChild(shape, false, true); 
					shape.FillColor = colour;
					shape.OutlineColor = Color.White;
					shape.OutlineThickness = 1;
					Layer_OtherAbove.AddChild(shape, true, true);
				}
				else Layer_OtherAbove.RemoveChild(shape, false, true);
			}
			Debug_ShowCollisionOn = value;
		}

		public void Debug_CollisionChangeColor(Color colour = default(Color))
		{
			foreach(Shape shape in CollisionShapes)
				shape.FillColor = colour;
		}

		/// <summary>
		/// Line of sight: false as soon as the segment from pos to target hits any static collision
		/// shape.
		/// </summary>
		public bool CanSee(Vector2f pos, Vector2f target, bool includeColObjects = false)
		{
			foreach(Shape shape in CollisionShapes)
			{
				if(Collision.RaycastAgainstPolygon(shape, new Vector2f(), pos, target, false, false).HasValue) return false;
			}
			return true;
		}

		// ------------------------------------------------ Triggers -------------------------------------------------

		public Trigger AddTrigger(int triggerID, params float[] points)
		{
			ConvexShape shape = new ConvexShape((uint)(points.Length / 2));
			uint shapeIndex = 0;
			for(int i = 0; i < points.Length; i++)
			{
				shape.SetPoint(shapeIndex++, new Vector2f(points[i], points[i + 1]));
				i += 1;
			}
			Trigger trigger = new Trigger(triggerID, shape);
			Triggers.Add(trigger);

			return trigger;
		}

		public Trigger AddInteractableTrigger(int triggerID, Vector2f promptPos, params float[] points)
		{
			ConvexShape shape = new ConvexShape((uint)(points.Length / 2));
			uint shapeIndex = 0;
			for(int i = 0; i < points.Length; i++)
			{
				shape.SetPoint(shapeIndex++, new Vector2f(points[i], points[i + 1]));
				i += 1;
			}
			// promptPos is handed to the trigger for its control prompt.
			InteractableTrigger trigger = new InteractableTrigger(triggerID, shape, Game, promptPos);
			Triggers.Add(trigger);

			return trigger;
		}

		private bool Debug_ShowTriggersOn = false;

		public Color Debug_TriggerDefaultColor = new Color(255, 214, 10, 100);
		/// <summary>
		/// Same show/recolour pattern as Debug_ShowCollision, applied to trigger shapes.
		/// </summary>
		public void Debug_ShowTriggers(bool value = true, Color colour = default(Color))
		{
			if(value && colour == default(Color))
			{
				colour = Debug_TriggerDefaultColor;
				if(value == Debug_ShowTriggersOn) return;
			}

			for(int i = 0; i < Triggers.Count; i++)
			{
				if(value)
				{
					if(Debug_ShowTriggersOn) Layer_OtherAbove.RemoveChild(Triggers[i].Shape, false, true);
					Triggers[i].Shape.FillColor = colour;
					Layer_OtherAbove.AddChild(Triggers[i].Shape, true, true);
				}
				else Layer_OtherAbove.RemoveChild(Triggers[i].Shape, false, true);
			}
			Debug_ShowTriggersOn = value;
		}

		public void Debug_TriggerChangeColor(Color colour = default(Color))
		{
			for(int i = 0; i < Triggers.Count; i++)
				Triggers[i].Shape.FillColor = colour;
		}

		/// <summary>
		/// Hooks called from Update: enter and exit fire before Entities changes, activate on a use
		/// press while inside.
		/// </summary>
		public virtual void OnTriggerEnter(Entity obj, Trigger trigger) { }
		public virtual void OnTriggerExit(Entity obj, Trigger trigger) { }
		public virtual void OnTriggerActivate(Entity obj, Trigger trigger) { }

		// ------------------------------------------------ Exits -------------------------------------------------

		public void LightUpExits(Trigger exitLeft, Trigger exitRight)
		{
			// The target is reset first, so calling this during a fade-out fades back in. If
			// either quad already exists nothing is rebuilt.
			LitUpExitAlphaTarget = 140;
			if(LitUpExitLeft != null || LitUpExitRight != null) return;

			if(exitLeft != null)
			{
				LitUpExitLeft = new VertexArray(PrimitiveType.Quads, 4);
				// Left quad from shape points 0 and 3, reaching rightwards. Example: points
				// (0,300) and (0,500), width 100, expand 25: (0,300), (100,275), (100,525),
				// (0,500). All start at alpha 0 and Update fades them in.
				LitUpExitLeft[0] = new Vertex(exitLeft.Shape.GetPoint(0), new Color(255, 255, 255, 0));
				LitUpExitLeft[1] = new Vertex(exitLeft.Shape.GetPoint(0) + new Vector2f(LitUpExitLeftWidth, -LitUpExitLeftExpand), new Color(255, 255, 255, 0));
				LitUpExitLeft[2] = new Vertex(exitLeft.Shape.GetPoint(3) + new Vector2f(LitUpExitLeftWidthBottom == -1 ? LitUpExitLeftWidth : LitUpExitLeftWidthBottom, LitUpExitLeftExpand), new Color(255, 255, 255, 0));
				LitUpExitLeft[3] = new Vertex(exitLeft.Shape.GetPoint(3), new Color(255, 255, 255, 0));
				if(LitUpExitLeftLayer == null) Layer_Other.AddChild(LitUpExitLeft);
				else LitUpExitLeftLayer.AddChild(LitUpExitLeft);
			}
			if(exitRight != null)
			{
				LitUpExitRight = new VertexArray(PrimitiveType.Quads, 4);
				// Right quad mirrors the left from shape points 1 and 2, reaching leftwards.
				LitUpExitRight[0] = new Vertex(exitRight.Shape.GetPoint(1), new Color(255, 255, 255, 0));
				LitUpExitRight[1] = new Vertex(exitRight.Shape.GetPoint(1) + new Vector2f(-LitUpExitRightWidth, -LitUpExitRightExpand), new Color(255, 255, 255, 0));
				LitUpExitRight[2] = new Vertex(exitRight.Shape.GetPoint(2) + new Vector2f(LitUpExitRightWidthBottom == -1 ? -LitUpExitRightWidth : -LitUpExitRightWidthBottom, LitUpExitRightExpand), new Color(255, 255, 255, 0));
				LitUpExitRight[3] = new Vertex(exitRight.Shape.GetPoint(2), new Color(255, 255, 255, 0));
				if(LitUpExitRightLayer == null) Layer_Other.AddChild(LitUpExitRight);
				else LitUpExitRightLayer.AddChild(LitUpExitRight);
			}
		}

		public void LightUpExits()
		{
			if(Triggers.Count == 0) return;
			// Triggers[0] is taken as the left exit; Triggers[1] as the right unless there is none
			// or its Action is 0.
			LightUpExits(Triggers[0], (Triggers.Count == 1 || Triggers[1].Action == 0) ? null : Triggers[1]);
		}

		public void DimOutExits()
		{
			// Only sets the target; Update fades the quads and removes them at 0.
			LitUpExitAlphaTarget = 0;
		}

		public bool ExitsLitUp()
		{
			// Checks the left quad only.
			return LitUpExitLeft != null;
		}

		public bool FreeToLeaveLevel()
		{
			// Needs no enemies (or no AIManager), no treasure game with time left, and no dead
			// player.
			return ((Game.AIManager == null || Game.AIManager.EnemyCount == 0) && (Mode != GameMode.Treasure || MiniGameTreasureTime <= 0) && AllPlayersAreAlive());
		}

		public bool AllPlayersAreAlive()
		{
			for(int i = 0; i < Game.Players.Count; i++)
			{
				// Empty slots, missing and invisible characters are skipped, so they never hold up
				// leaving.
				if(Game.Players[i] == null || Game.Players[i].Character == null || !Game.Players[i].Character.Visible) continue;

				if(Game.Players[i].Character.IsDead())
				   return false;
			}
			return true;
		}

		public bool FastCorpseFading = false;
		public bool CustomMusic = false;
		public void TransitionToLevel(Game.LEVEL level, Vector2f spawnPos = default(Vector2f), bool syncOverNetwork = true, bool fade = true)
		{
			// A networked transition only starts on the server; clients return.
			if(syncOverNetwork && !Game.IsServer) return;

			TransitioningToLevel = true;
			TransitionLevel = level;
			TransitionLevelPos = spawnPos;
			if(fade)
			{
				// With fade the load waits for the loading screen's FadeEnd; without it the load
				// starts at once.
				LoadingScreen loadingScreen = Game.StartWaiting(true, 255, "loading", 0);
				loadingScreen.FadeEnd += OnLevelTransitionFadeEnd;
			}
			else OnLevelTransitionFadeEnd();
		}

		/// <summary>
		/// Runs the load on a worker thread named TransitionToLevel unless SingleThreadLoading is
		/// set.
		/// </summary>
		protected virtual void OnLevelTransitionFadeEnd(object sender = null, EventArgs e = null)
		{
			TransitioningToLevel = false;

			// Honestly, I just wanted to try out threading
			if(!Game.Config.SingleThreadLoading)
			{
				LoadingThread = new Thread(TransitionToLevel);
				LoadingThread.Name = "TransitionToLevel";
				LoadingThread.Start();
			}
			else TransitionToLevel();
		}

		protected virtual void TransitionToLevel()
		{
			LoadingThread = null;
			// Removes every GraphicPopup from the GUI layer; i-- makes the element that shifts
			// into slot i get checked too.
			for(int i = 0; i < Game.Layer_GUI.NumChildren; i++)
			{
				if(Game.Layer_GUI.GetChildAt(i) as GraphicPopup == null) continue;
				Game.Layer_GUI.RemoveChildAt(i);
				i--;
			}

			// After ChangeLevel, Game.Level is the new level, which is what the following lines
			// set up.
			Game.ChangeLevel(TransitionLevel);
			if(TransitionLevelPos != default(Vector2f))
			{
				Game.Level.TransitionLevelPos = TransitionLevelPos;
				// Four spots around the given position: itself, 40 above, 40 below and 65 to the
				// left, picked by player index below.
				Game.Level.PlayerSpawnPositions = new List<Vector2f>()
				{
					TransitionLevelPos,
					TransitionLevelPos + new Vector2f(0, -40),
					TransitionLevelPos + new Vector2f(0, +40),
					TransitionLevelPos + new Vector2f(-65, 0)
				};
			}
			else if(TransitionLevel == Game.LEVEL.OVERMAP) Game.Level.PlayerSpawnPositions = new List<Vector2f>();
			if(Game.IsServer) Game.ChangeLevelNetworkEvent(-1);

			if(TransitionLevel == Game.LEVEL.OVERMAP)
			{
				if(Game.IsServer)
				{
					// First encounter comes after a fixed 220 until the encounter tutorial has
					// progressed, then after a random distance from the overmap's range.
					if(Game.Player.Progress.Tutorial_Encounters > 0)
						Game.Player.DistanceTillNextEncounter = (Game.OverworldLevel as OverMap).DistanceBetweenEncounters.Random();
					else Game.Player.DistanceTillNextEncounter = 220;
				}

				if(Game.Player.BattleZone != null) (Game.OverworldLevel as OverMap).Battle(Game.ClientNo, 2);

				// Tell other clients to start battle or go into battle room
				if(Game.Multiplayer && Game.IsServer && Game.Conn.Clients.Count > 1)
				{
					Lidgren.Network.NetBuffer outmsg = new Lidgren.Network.NetBuffer();
					outmsg.Write((byte)TALBETRA.Network.DataMessageType.Battle);
					outmsg.Write((byte)Game.ClientNo);
					outmsg.Write((byte)2);
					Game.Conn.SendMessage(outmsg, Steamworks.EP2PSend.k_EP2PSendReliable, 0);
				}
			}

			if(TransitionLevelPos != default(Vector2f))
			{
				for(int i = 0; i < Game.Players.Count; i++)
				{
					if(Game.Players[i] == null || Game.Players[i].Character == null) continue;
					// RemotePosition is set to the new position as well so both start out equal.
					Game.Players[i].Character.SetPosition(Game.Level.PlayerSpawnPositions[i]);
					Game.Players[i].Character.RemotePosition = Game.Players[i].Character.Position;
				}
			}

			if(Game.Multiplayer)
			{
				if(Game.IsServer)
				{
					if(Game.Conn.Clients.Count > 1)
					{
						// The flag becomes true when any other player's LoadingIntoLevelID equals
						// the new level's ID; the loading screen is dropped here only when no such
						// player is found.
						bool allPlayersLoaded = false;
						for(int i = 0; i < Game.Players.Count; i++)
						{
							if(i == Game.ClientNo || Game.Players[i] == null || Game.Players[i].LoadingIntoLevelID != Game.Level.ID) continue;
							allPlayersLoaded = true;
							break;
						}
						if(!allPlayersLoaded) Game.StopWaiting();
					}
					else
					{
						Game.StopWaiting();
					}
				}
				else
				{
					Game.StopWaiting();
				}
			}
			else Game.StopWaiting();
		}

		/// <summary>
		/// Scatters amount.Random() crates at free random spots. possibleTypes is edited in place,
		/// so the caller's list loses types as limits are hit; when it is empty the crate type is
		/// 0.
		/// </summary>
		public static void SpawnRandomCrates(Game Game, MinMax amount, List<int> possibleTypes, int maxPowerups = 2, int zoneID = -1, int guaranteedCrate = -1)
		{
			List<int> numEachType = new List<int>();
			// One counter per crate type 0 to 16.
			for(int i = 0; i <= 16; i++) numEachType.Add(0);
			int n = 0;
			int num = amount.Random();
			for(int i = 0; i < num; i++)
			{
				int type = 0;
				// The guaranteed crate is used once, on the first pass; without it the first crate
				// is type 6.
				if(guaranteedCrate != -1)
				{
					type = guaranteedCrate;
					guaranteedCrate = -1;
				}
				else if(i == 0)
				{
					//WumpaFruit
					type = 6;
				}
				else if(possibleTypes.Count > 0)
				{
					// Get random crate
					type = possibleTypes[Utils.RandomInt(0, possibleTypes.Count - 1)];
				}

				// Add crate
				PhysicalEntity crate;
				// Type 16 is a TNTCrate, every other type a Crate with that type and zone.
				if(type == 16) crate = new TNTCrate(Game);
				else crate = new Crate(Game, type, zoneID);
				numEachType[type]++;

				// Determine if to limit number of certain types of crates
				if(type == 6) // Wumpa Fruit
				{
					// Type 6 is dropped from the pool after 3; types 0 to 4 after 1; others after
					// 2.
					if(numEachType[type] >= 3) possibleTypes.RemoveAll(item => item == type);
				}
				else if(numEachType[type] >= 2 || (type <= 4 && numEachType[type] >= 1))
					possibleTypes.RemoveAll(item => item == type);

				// Determine to limit the number of certain types of crates
				if(type != 0 && type <= 4)
				{
					// Counts types 1 to 4; at maxPowerups all four are dropped. Example with 2:
					// the second such crate removes the rest.
					n++;
					if(n >= maxPowerups && possibleTypes.Count > 0)
						possibleTypes.RemoveAll(item => item >= 1 && item <= 4);
				}

				// Picks random spots until one overlaps no static shape and no CollisionEntity in
				// CollisionList; there is no cap on tries.
				bool colliding;
				do
				{
					colliding = false;
					crate.SetPosition(Utils.RandomInt(Game.Level.Boundaries.Left + 150, Game.Level.Boundaries.Width - 150),
						Utils.RandomInt(Game.Level.Boundaries.Top + 50, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 50));

					if(Game.Level.CollisionShapes != null)
					{
						for(int j = 0; j < Game.Level.CollisionShapes.Count; j++)
						{
							if(crate.IsCollidingWithBody(Game.Level.CollisionShapes[j]))
							{
								colliding = true;
								break;
							}
						}
					}

					for(int j = 0; j < Game.Level.CollisionList.Count; j++)
					{
						if(Game.Level.CollisionList[j] is CollisionEntity && crate.IsCollidingWithBody((CollisionEntity)Game.Level.CollisionList[j]))
						{
							colliding = true;
							break;
						}
					}	

				} while(colliding);
				Game.Layer_Objects.AddChild(crate);
			}
		}

		public static void SpawnRandomPumpkins(Game Game, int zoneID, bool hatBuffOnHalloween = false)
		{
			// Get amount of pumpkins
			int numPumpkins = 0;
			// Bigger zone IDs give more pumpkins: 7 and up 5-6, 5-6 gives 4-5, 2-4 gives 3-4,
			// below that 2-3. The buff adds 2, so zone 5 with it gives 6-7.
			if(zoneID >= 7) numPumpkins = Utils.RandomInt(5, 6);
			else if(zoneID >= 5) numPumpkins = Utils.RandomInt(4, 5);
			else if(zoneID >= 2) numPumpkins = Utils.RandomInt(3, 4);
			else numPumpkins = Utils.RandomInt(2, 3);
			if(hatBuffOnHalloween) numPumpkins += 2;

			for(int i = 0; i < numPumpkins; i++)
			{
				// Add pumpkin
				Pumpkin pumpkin = new Pumpkin(Game);

				// Same placement retry as the crates.
				bool colliding;
				do
				{
					colliding = false;
					pumpkin.SetPosition(Utils.RandomInt(Game.Level.Boundaries.Left + 150, Game.Level.Boundaries.Width - 150),
						Utils.RandomInt(Game.Level.Boundaries.Top + 50, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 50));

					if(Game.Level.CollisionShapes != null)
					{
						for(int j = 0; j < Game.Level.CollisionShapes.Count; j++)
						{
							if(pumpkin.IsCollidingWithBody(Game.Level.CollisionShapes[j]))
							{
								colliding = true;
								break;
							}
						}
					}

					for(int j = 0; j < Game.Level.CollisionList.Count; j++)
					{
						if(Game.Level.CollisionList[j] is CollisionEntity && pumpkin.IsCollidingWithBody((CollisionEntity)Game.Level.CollisionList[j]))
						{
							colliding = true;
							break;
						}
					}

				} while(colliding);
				Game.Layer_Objects.AddChild(pumpkin);
			}
		}

		// Easter's rabbit or Valentine's cupid, somewhere on the level
		public static void SpawnEventCharacter(Game Game)
		{
			// Only Easter and Valentine spawn anything; other events return.
			ObjectSpawnType type;
			if(Game.CurrentSpecialEvent == Game.SpecialEvent.Easter) type = ObjectSpawnType.Character_Rabbit;
			else if(Game.CurrentSpecialEvent == Game.SpecialEvent.Valentine) type = ObjectSpawnType.Character_Cupid;
			else return;

			Character character = (Character)Spawning.Spawn(type, Game);
			character.SetDefaultAI();
			// Random spot inside the bounds less the margins, with no collision check, then sent
			// over the network.
			character.Position = new Vector2f(Utils.RandomInt(Game.Level.Boundaries.Left + 150, Game.Level.Boundaries.Left + Game.Level.Boundaries.Width - 150),
				Utils.RandomInt(Game.Level.Boundaries.Top + 50, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 50));
			Game.Layer_Objects.AddChild(character);
			Spawning.SendSpawnNetworkOutgoingMessage(Game, character);
		}

		// ------------------------------------------------ Zones -------------------------------------------------

		protected void AddZone(params int[] points)
		{
			// Points are flat x, y pairs like AddConvexShape, but the shape only goes into Zones.
			ConvexShape shape = new ConvexShape((uint)(points.Length / 2));
			uint shapeIndex = 0;
			for(int i = 0; i < points.Length; i++)
			{
				shape.SetPoint(shapeIndex++, new Vector2f(points[i], points[i + 1]));
				i += 1;
			}

			Zones.Add(shape);
		}
		public List<TALBETRA.UI.Components.TextOutlined> Debug_ZoneNumbers = new List<TALBETRA.UI.Components.TextOutlined>();

		private bool Debug_ShowZonesOn = false;
		 
		public Color Debug_ZoneDefaultColor = new Color(104, 170, 255, 100);
		/// <summary>
		/// Unlike the collision and trigger versions there is no early return; the number labels
		/// are always cleared and rebuilt, each zone's index placed at its shape's centre.
		/// </summary>
		public void Debug_ShowZones(bool value = true, Color colour = default(Color))
		{
			if(value && colour == default(Color))
			{
				colour = Debug_ZoneDefaultColor;
			}

			// Clear Numbers
			for(int i = 0; i < Debug_ZoneNumbers.Count; i++)
				Debug_ZoneNumbers[i].Parent?.RemoveChild(Debug_ZoneNumbers[i], false, true);
			Debug_ZoneNumbers.Clear();

			// Add Numbers
			for(int i = 0; i < Zones.Count; i++)
			{
				Shape shape = Zones[i];
				if(value)
				{
					if(Debug_ShowZonesOn) Layer_OtherAbove.RemoveChild(shape, false, true);
					shape.FillColor = colour;
					Layer_OtherAbove.AddChild(shape, true, true);

					TALBETRA.UI.Components.TextOutlined text = new TALBETRA.UI.Components.TextOutlined(i.ToString(), Fonts.Default, 30, 2, new Vector2f());
					// Labels always take the default zone colour, whatever colour the shapes get.
					text.Color = Debug_ZoneDefaultColor;
					FloatRect textRect = text.GetLocalBounds();
					text.Origin = new Vector2f(textRect.Width / 2f, textRect.Height / 2f);
					text.Position = Collision.CalculateConvexShapeCenter(shape as ConvexShape);
					Debug_ZoneNumbers.Add(text);
					Layer_OtherAbove.AddChild(text, true, true);
				}
				else Layer_OtherAbove.RemoveChild(shape, false, true);
			}
			Debug_ShowZonesOn = value;
		}

		/// <summary>
		/// Expects one number label per zone, as left by Debug_ShowZones with value true; label
		/// outlines take black at the new colour's alpha.
		/// </summary>
		public void Debug_ZoneChangeColor(Color colour = default(Color))
		{
			for(int i = 0; i < Zones.Count; i++)
			{
				Zones[i].FillColor = colour;
				Debug_ZoneNumbers[i].Color = colour;
				Debug_ZoneNumbers[i].OutlineColour = new Color(0, 0, 0, colour.A);
			}
		}

		/// <summary>
		/// Each call makes a new fence layer on Layer_Other.
		/// </summary>
		public void AddFences()
		{
			FenceLayer = new Layer();
			Layer_Other.AddChild(FenceLayer, true, true);

			float X = 0f;
			if (FenceSections != null)
			{
				// FenceSections holds start, end pairs; a trailing odd value is ignored. Pieces go
				// every 30 while X is under end + 30: the section 0 to 100 gets pieces at 0, 30,
				// 60, 90 and 120.
				for(int i = 0; i < FenceSections.Count - 1; i += 2)
				{
					X = FenceSections[i];
					while (X < FenceSections[i + 1] + 30f)
					{
						AddFencePiece(X);
						X += 30f;
					}
				}
			}
			else
			{
				// With no sections the fence runs from 0 across the whole level width.
				while (X < Boundaries.Width)
				{
					AddFencePiece(X);
					X += 30f;
				}
			}
		}

		private void AddFencePiece(float x)
		{
			AnimatedSprite FSpr = Graphics.GetAnimatedSprite(Game, "object/level/FencePiece.xml");
			// Random frame and a coin flip for mirroring, so neighbouring pieces don't repeat;
			// every piece sits on the top boundary.
			FSpr.GotoAndStop(Utils.RandomInt(1, FSpr.TotalFrames));
			FSpr.Position = new Vector2f(x, Boundaries.Top);
			if (Utils.RandomInt(0, 1) == 0)
				FSpr.ScaleX = -1f;
			FenceLayer.AddChild(FSpr, true, true);
		}
	}
}
