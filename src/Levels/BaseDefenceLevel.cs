/*
 * Runs the base-defence level: a 30 by 14 skewed building grid whose base objects become collision
 * shapes for movement and a navigation-node graph for AI paths. OnAdded builds the Grid and
 * Patches tables, the grid-line overlay and, on the server, the saved or default base, then the
 * nav graph and the collision. After that, OnBaseObjectChange raises a flag that Update turns into
 * a collision rebuild on the next frame and a nav rebuild two seconds later. Update also drives
 * the wave spawner, auto-repair, the overlay and decal fades and mud slowdown, and SaveLevel
 * writes grid objects and pending waves back to the save. GridPosToPos and PosToGridPos convert
 * between cell indices and world points for all of this.
 */
using Sentry;
using SFML.Graphics;
using SFML.System;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.UI;

namespace TALBETRA.Levels
{
    class BaseDefenceLevel : GeneralLevel
    {
        /// <summary>
        /// Cell occupancy indexed Grid[x][y], with x from 0 to 29 across and y from 0 to 13 down,
        /// row 0 at the top (world Y 380). A null entry is an empty cell. A cell blocks movement
        /// only when its object is not a FloorObject, the rule that GridCol, the collision builder
        /// and the nav builder all share.
        /// </summary>
        public List<List<BaseObject>> Grid;
        /// <summary>
        /// World X the grid's skew is measured from; rows shift 30 px right for each row higher, so
        /// the bottom-left corner of cell (0,0) lands at 1540 + 30 * 13 = 1930.
        /// </summary>
        public float GridStartX = 1540f;
        /// <summary>
        /// Column and row counts; the Grid, Patches, overlay and nav-grid loops are sized from
        /// these.
        /// </summary>
        public Vector2i GridCount = new Vector2i(30, 14);
        DisplayObject GridDisplay;
        /// <summary>
        /// Set by OnBaseObjectChange so that several changes in one frame cause a single collision
        /// rebuild in Update.
        /// </summary>
        bool UpdateGridNextFrame = false;
        /// <summary>
        /// Seconds left before the server regenerates nav nodes; each collision rebuild resets it
        /// to 2, so a burst of edits leads to one regeneration two seconds after the last one.
        /// </summary>
        float UpdateNavNodeDelay = 0f;
        /// <summary>
        /// Current and target alpha of the grid-line overlay; the target is 80 while any player is
        /// in build mode and 0 otherwise.
        /// </summary>
        float GridDisplayAlpha = 0f, GridDisplayAlphaTarget = 0f;
        /// <summary>
        /// A counter, not a flag: ToggleGridDisplay adds or subtracts one per call, so entering and
        /// leaving build mode must come in pairs.
        /// </summary>
        public int PlayersInBuildMode = 0;
        /// <summary>
        /// Per-cell display objects laid out like Grid; ClearPatches detaches them from their
        /// parent and nulls the slots.
        /// </summary>
        public List<List<DisplayObject>> Patches;
        public BaseDefenceWaveSpawner WaveSpawner;
        /// <summary>
        /// Tallies indexed by spawn type minus 87, so enum values 87 to 93 map to slots 0 to 6; see
        /// GetSpawnAmount.
        /// </summary>
        int[] SpawnAmounts = new int[7];
        /// <summary>
        /// When true, Update samples character positions every 0.2 s to apply mud slowdown;
        /// CheckFloorModifiers sets it.
        /// </summary>
        public bool HasFloorModifiers = false;
        float FloorModifierCheckTick = 0f;
        DisplayObject DecalLayer;
        /// <summary>
        /// Fade state for the decal layer; a target of 0 fades it out, clears the decals and then
        /// fades the empty layer back to 255.
        /// </summary>
        float DecalLayerAlpha = 255f, DecalLayerAlphaTarget = 255f;
        /// <summary>
        /// Number of real shops placed; CanPlaceObjectAt refuses another shop while this is above
        /// zero.
        /// </summary>
        public int ShopCount = 0;
        /// <summary>
        /// True when any player owns the build upgrade tested in CheckAutoRepair; it enables
        /// periodic healing in Update.
        /// </summary>
        public bool AutoRepair = false;
        float AutoRepairTick = 0f;

        /// <summary>
        /// Sets up the level's art, bounds, exits and spawn point; the grid itself is created later
        /// in OnAdded.
        /// </summary>
        public BaseDefenceLevel(Game game) : base(game)
        {
            SetSky("level/ChurchYard/Sky.xml");
            SetBackground("level/ChurchYard/Background.xml");
            SetFloor("level/BaseGrass/Floor.xml");
            Offset_Background = 0f;
            ParallaxVal_Background = 0.2f;
            ParallaxVal_Sky = 0.8f;
            AnimatedSprite bgDecor = Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Background.xml");
            // A second background sprite is attached 2904 px along as a child of Background, so it
            // moves with the main background; the grey colour then darkens the background.
            bgDecor.X = 2904f;
            Background.AddChild(bgDecor);
            ((AnimatedSprite)Background).SetColor(new Color(128, 128, 128, 255), true, false);
            CustomMusic = true;
            FastCorpseFading = true;
            // The play area runs from X 0 to 5600 and from Y 380 to the bottom of the screen;
            // Boundaries.Top is the 380 that GridPosToPos and PosToGridPos use, so it must match
            // the grid's top edge.
            Boundaries = new FloatRect(0, 380, 5600, Game.Size.Y - 380);
            // Two thin teleport-only strips between Y 578 and 928, 25 px wide at the left edge and
            // 18 px wide at the right edge; OnTriggerEnter moves to the overmap through either.
            AddTrigger(TRIGGERACTION.TELEPORTONLY, 0, 578, 25, 578, 25, 928, 0, 928);
            AddTrigger(TRIGGERACTION.TELEPORTONLY, 5582, 578, 5600, 578, 5600, 928, 5582, 928);
            PlayerSpawnPos = new Vector2f(2960, 460);
            Layer_Objects.BaseObjectSorting = true;
            // Called here so DecalLayer exists before SpawnBaseObject needs its index in the
            // background layer to insert floor objects.
            SetupDecalLayer();
        }

        /// <summary>
        /// Attaches the level: scenery, empty grid tables, the grid overlay and exits, then on the
        /// server the base and nav graph, and finally collision on every peer.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();

            Game.Level.Mode = GameMode.BaseDefence;

            // Fixed scenery left and right of the grid area, which spans roughly X 1540 to 4060;
            // all these decorations sit outside that range.
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/bush.xml", 3, new Vector2f(1269, 491)));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/bush.xml", 1, new Vector2f(1076, 845)));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/bush.xml", 2, new Vector2f(266, 986)));

            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 4, new Vector2f(115, 517), 1));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 1, new Vector2f(892, 620), 1));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 4, new Vector2f(460, 622)));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 3, new Vector2f(369, 741), 1));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 2, new Vector2f(1305, 810), 1));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 3, new Vector2f(988, 1047)));

            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/bush.xml", 1, new Vector2f(4997, 421), 1));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/bush.xml", 1, new Vector2f(4562, 847)));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/bush.xml", 2, new Vector2f(4657, 896), 1));

            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 3, new Vector2f(4502, 475)));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 2, new Vector2f(4865, 549), 1));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 4, new Vector2f(5284, 751)));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 3, new Vector2f(4147, 963), 1));
            Game.Layer_Objects.AddChild(new Decoration(Game, "object/decor/plant.xml", 1, new Vector2f(4931, 996), 1));

            //Setup Grid related storages
            Grid = new List<List<BaseObject>>();
            // Grid and Patches are filled to full size with nulls first, because later code
            // indexes them directly as [x][y] without bounds checks, including the saved-object
            // spawn further down.
            Patches = new List<List<DisplayObject>>();
            for (int x = 0; x < GridCount.X; x++)
            {
                Grid.Add(new List<BaseObject>());
                Patches.Add(new List<DisplayObject>());
                for (int y = 0; y < GridCount.Y; y++)
                {
                    Grid[x].Add(null);
                    Patches[x].Add(null);
                }
            }

            //Create Grid Lines
            GridDisplay = new DisplayObject();
            // One horizontal line per row top, at Y 380 + 50y, starting 30 px further right for
            // each row higher; row 0 starts at X 1540 + 30 * 14 = 1960 and spans 30 cells of 70
            // px.
            for (int y = 0; y < GridCount.Y; y++)
            {
                Vector2f pos = new Vector2f(GridStartX + 30 * (GridCount.Y - y), 380 + 50 * y);
                Line lineY = new Line(pos, new Vector2f(pos.X + GridCount.X * 70, pos.Y), 2, Color.White, false);
                GridDisplay.AddChild(lineY);
            }
            // Thirty-one slanted column lines, one per cell boundary, each rising from Y 1080 to Y
            // 380 while moving 420 px right, the same 30 px per 50 px skew GridPosToPos uses.
            for (int x = 0; x < GridCount.X + 1; x++)
            {
                Line lineX = new Line(new Vector2f(GridStartX + 70 * x, 1080), new Vector2f(GridStartX + 70 * x + 420, 380), 2, Color.White, false);
                GridDisplay.AddChild(lineX);
            }
            // The overlay starts invisible; Update fades it toward GridDisplayAlphaTarget.
            GridDisplay.SetAlpha(0);
            Layer_Other.AddChild(GridDisplay);

            //Setup the boundary screen exits for the base level
            LightUpExits();

            // Only the server fills the base, from save data or the default layout, and generates
            // nav nodes; on clients this method adds nothing to Grid.
            if (Game.IsServer)
            {
                // Objects come from the first saved base; a save whose first base has no objects
                // falls through to the default layout.
                if (Game.Player?.SaveData != null && Game.Player.SaveData.Bases.Count > 0 && Game.Player.SaveData.Bases[0].Objects.Count > 0)
                {
                    for (int i = 0; i < Game.Player.SaveData.Bases[0].Objects.Count; i++)
                        SpawnBaseObject(Game.Player.SaveData.Bases[0].Objects[i]);
                    CheckSurvivorUpgradeAchiev();
                }
                else
                {
                    //Set up default level
                    SetupDefaultLevel();
                }
                // Built once here after the base is in place; later changes go through the delayed
                // rebuild in Update.
                GenerateNavNodes();
            }
            // Runs on clients as well, so every peer gets collision shapes from whatever Grid
            // holds at this point.
            UpdateBaseCollision();
        }

        /// <summary>
        /// Hides the wave bar and releases the cached floor sprite data the constructor loaded.
        /// </summary>
        public override void OnRemoved()
        {
            base.OnRemoved();
            Game.HUD?.ShowDefenceWaveBar(false, false);
            Graphics.RemoveAnimatedSpriteData("level/BaseGrass/Floor.xml");
        }

        /// <summary>
        /// Starts play once players exist: the server creates the wave spawner and its HUD bar,
        /// auto-repair is re-derived, and the title popup is shown.
        /// </summary>
        public override void OnPlayersSpawned()
        {
            base.OnPlayersSpawned();
            // Gives the local character a starting velocity of (100, 100).
            Game.Player.Character.Velocity = new Vector2f(100, 100);

            // The wave bar and spawner exist only on the server, which is why Update and SaveLevel
            // check WaveSpawner for null.
            if (Game.IsServer)
            {
                Game.HUD.DefenceWaveBar = new DefenceWaveBar(Game);
                WaveSpawner = new BaseDefenceWaveSpawner(Game);
                Game.HUD.DefenceWaveBar.WaveSpawner = WaveSpawner;
            }
            // Re-derives AutoRepair now that Game.Players holds the spawned players and their save
            // data.
            CheckAutoRepair();

            //Base defence information
            GraphicPopup titlePopup = new GraphicPopup(Game, "gui/text/basedefence.xml", 2, true, 1f, 0.5f, 0f, 255f, 10f, 0f);
            titlePopup.Position = new Vector2f(Game.Size.X / 2, 200);
            Game.Layer_GUI.AddChild(titlePopup);
            // The wave bar and help appear only after this popup is removed, through
            // OnTitlePopupRemoved.
            titlePopup.Removed += OnTitlePopupRemoved;
            // The title graphic's cached data is released once the popup has been created from it.
            Graphics.RemoveAnimatedSpriteData("gui/text/basedefence.xml", false);
        }

        /// <summary>
        /// The HUD may be null by the time the popup is removed, so both calls are guarded.
        /// </summary>
        void OnTitlePopupRemoved(object sender, EventArgs e)
        {
            if (Game.HUD != null)
            {
                Game.HUD.ShowDefenceWaveBar(true, true);
                Game.HUD.ShowBaseDefenceHelp();
            }
        }

        /// <summary>
        /// Runs each frame on every peer; wave spawning and auto-repair are server-only, while
        /// overlay and decal fades, collision rebuilds and mud checks run everywhere.
        /// </summary>
        public override void Update(float dt)
        {
            base.Update(dt);
            if (Game.IsServer && WaveSpawner != null)
            {
                WaveSpawner.Update(dt);
                // Auto-repair runs only between waves and with no enemies left; a null AIManager
                // counts as no enemies.
                if (AutoRepair && !WaveSpawner.InBattle && (Game.AIManager == null || Game.AIManager.EnemyCount == 0))
                {
                    AutoRepairTick += dt;
                    // Every 5 s of such quiet time, each damageable base object below full is
                    // healed by an eighth of its maximum rounded up: HealthMax 30000 heals 3750,
                    // HealthMax 20 heals ceil(2.5) = 3. Subtracting 5 instead of zeroing keeps
                    // leftover time.
                    if (AutoRepairTick >= 5f)
                    {
                        AutoRepairTick -= 5f;
                        for (int i = 0; i < Game.Layer_Objects.NumChildren; i++)
                            if (Game.Layer_Objects.GetChildAt(i) is BaseObject && (Game.Layer_Objects.GetChildAt(i) as BaseObject).CanTakeDamage
                                && (Game.Layer_Objects.GetChildAt(i) as BaseObject).Health < (Game.Layer_Objects.GetChildAt(i) as BaseObject).HealthMax)
                                (Game.Layer_Objects.GetChildAt(i) as BaseObject).Heal((uint)Math.Ceiling((float)(Game.Layer_Objects.GetChildAt(i) as BaseObject).HealthMax / 8));
                    }
                }

            }

            // The overlay alpha is eased toward its target at a rate scaled by dt * 15 and applied
            // as a byte; nothing happens once the two match.
            if (GridDisplay != null && GridDisplayAlpha != GridDisplayAlphaTarget)
            {
                GridDisplayAlpha = Utils.LinearInterpolate(GridDisplayAlpha, GridDisplayAlphaTarget, dt * 15f);
                GridDisplay.SetAlpha((byte)GridDisplayAlpha);
            }

            // A change flagged by OnBaseObjectChange rebuilds collision once here and restarts the
            // two-second nav delay, so GenerateNavNodes waits until edits have stopped for two
            // seconds.
            if (UpdateGridNextFrame)
            {
                UpdateBaseCollision();
                UpdateGridNextFrame = false;
                UpdateNavNodeDelay = 2f;
            }

            // Only the server counts the delay down; clients rebuild collision but never
            // regenerate nav nodes here.
            if (Game.IsServer && UpdateNavNodeDelay > 0)
            {
                UpdateNavNodeDelay -= dt;
                if (UpdateNavNodeDelay <= 0)
                    GenerateNavNodes();
            }

            // When the decal alpha reaches 0 the layer is cleared and the target reset to 255, so
            // the now-empty layer fades back in ready for new decals.
            if (DecalLayerAlpha != DecalLayerAlphaTarget)
            {
                DecalLayerAlpha = Utils.LinearInterpolate(DecalLayerAlpha, DecalLayerAlphaTarget, dt * 4f);
                DecalLayer.SetAlpha((byte)DecalLayerAlpha);
                if (DecalLayerAlpha == 0)
                {
                    ClearDecalLayer();
                    DecalLayerAlphaTarget = 255f;
                }
            }

            // Mud is sampled five times a second rather than every frame.
            if (HasFloorModifiers)
            {
                FloorModifierCheckTick += dt;
                if (FloorModifierCheckTick >= 0.2f)
                {
                    FloorModifierCheckTick -= 0.2f;
                    for (int i = 0; i < Game.Level.CollisionList.Count; i++)
                    {
                        if (Game.Level.CollisionList[i] is Character)
                        {
                            Character c = (Character)Game.Level.CollisionList[i];
                            // Dead characters, those without base collision and those standing
                            // still are skipped, so a character that stops on mud keeps its
                            // current SpeedMod until it moves again.
                            if ((c.IsDead() || c.Collision_Base == null) || c.Velocity.X == 0 && c.Velocity.Y == 0) continue;
                            Vector2i pos = PosToGridPos(c.Position);
                            // Only interior cells are tested: column 0, column 29, row 0 and row
                            // 13 fail the bounds, as do positions left of or above the grid. On a
                            // MudFloor cell Rupert and Maggot move at 80% and other characters at
                            // 50%, with dirt spawned at their feet; any other cell restores
                            // SpeedMod 1.
                            if (pos.X > 0 && pos.Y > 0 && pos.X < Grid.Count - 1 && pos.Y < Grid[0].Count - 1
                                && Grid[pos.X][pos.Y] is MudFloor)
                            {
                                if (c is Rupert || c is Maggot)
                                    c.SpeedMod = 0.8f;
                                else
                                    c.SpeedMod = 0.5f;
                                (Grid[pos.X][pos.Y] as MudFloor).SpawnDirt(c.Position);
                            }
                            else if (c.SpeedMod != 1f)
                                c.SpeedMod = 1f;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only raises a flag, so callers can report many changes cheaply; the rebuild happens in
        /// the next Update.
        /// </summary>
        public void OnBaseObjectChange()
        {
            UpdateGridNextFrame = true;
        }

        /// <summary>
        /// Writes the base to save slot 0: grid objects, pending wave data, the last wave beaten
        /// and the elapsed wave time.
        /// </summary>
        public void SaveLevel(bool updateOnly = false)
        {
            // Only the server saves, and only once the player's save data shows the initial base
            // cleared; otherwise nothing is written.
            if (!Game.IsServer || Game.Player?.SaveData == null || !Game.Player.SaveData.Progress.ClearedInitBase)
                return;
            List<Entity> save = new List<Entity>();
            for (int x = 0; x < Grid.Count; x++)
            {
                for (int y = 0; y < Grid[x].Count; y++)
                {
                    // A cell whose object's GridPos is a different cell is skipped, so an object
                    // listed in several cells is saved once, from its own GridPos.
                    if (Grid[x][y] == null || Grid[x][y].GridPos.X != x || Grid[x][y].GridPos.Y != y)
                        continue;
                    save.Add(Grid[x][y]);
                }
            }
            // Without a wave spawner or its ActiveWavesInfo nothing is written, even though the
            // objects were gathered.
            if (WaveSpawner?.ActiveWavesInfo == null) return;
            List<int> wavesInfo = new List<int>();
            // Wave info is kept only when LastWaveBeat is at least 99 and the stored list is empty
            // or its first and, if present, second entries have an icon below 14; the list is read
            // in groups of three ints, so indices 0 and 3 are icons.
            if (WaveSpawner.LastWaveBeat >= 99 && (WaveSpawner.ActiveWavesInfo.Count == 0 || (WaveSpawner.ActiveWavesInfo[0] < 14 && (WaveSpawner.ActiveWavesInfo.Count <= 3 || WaveSpawner.ActiveWavesInfo[3] < 14))))
            {
                if (WaveSpawner.ActiveWavesInfo.Count > 0)
                    wavesInfo = new List<int>(WaveSpawner.ActiveWavesInfo);
                // Appends a triple per wave numbered above 99: icon, time offset truncated to int,
                // and side as 1 for left or 0 for right, stopping at the first wave whose icon is
                // 14 or more. A wave with Icon 5, TimeOffset 12.7 and LeftSide true adds 5, 12, 1.
                for (int i = 0; i < WaveSpawner.Waves.Count; i++)
                {
                    if (WaveSpawner.Waves[i].Icon >= 14)
                        break;
                    if (WaveSpawner.Waves[i].WaveNo <= 99)
                        continue;
                    wavesInfo.Add(WaveSpawner.Waves[i].Icon);
                    wavesInfo.Add((int)WaveSpawner.Waves[i].TimeOffset);
                    wavesInfo.Add((WaveSpawner.Waves[i].LeftSide) ? 1 : 0);
                }
            }
            // During battle the elapsed time is stored as -10; otherwise it is the time since the
            // current wave started minus 5, floored at 0, so CurrentTime 100 and start 90 give 5.
            if (WaveSpawner.InBattle)
                Game.Save.SaveGame_Base(0, save, wavesInfo, (uint)WaveSpawner.LastWaveBeat, -10, updateOnly);
            else
                Game.Save.SaveGame_Base(0, save, wavesInfo, (uint)WaveSpawner.LastWaveBeat, Math.Max(WaveSpawner.CurrentTime - WaveSpawner.CurrentWaveStartTime - 5, 0), updateOnly);
        }

        /// <summary>
        /// Rebuilds the level's collision shapes from Grid by merging blocking cells into as few
        /// skewed rectangles as the greedy scan finds.
        /// </summary>
        public void UpdateBaseCollision()
        {
            ClearCollisionShapes();
            // Collects each blocking cell whose object supplies no collision of its own, in
            // column-major order, so remain[0] is always the leftmost, then topmost, cell not yet
            // covered.
            List<Vector2i> remain = new List<Vector2i>();

            //Add grid list entries that need updated
            for (int x = 0; x < Grid.Count; x++)
            {
                for (int y = 0; y < Grid[x].Count; y++)
                {
                    if (Grid[x][y] != null && !Grid[x][y].FloorObject && !Grid[x][y].HasOwnColision)
                        remain.Add(new Vector2i(x, y));
                }
            }

            //Find points, create lines
            int fCount = 0;
            // Each pass grows a rectangle from remain[0], first rightward then downward, turns it
            // into one four-point shape and removes its cells from remain. A 2x2 block of solid
            // cells at (3,4) to (4,5) ends with x = 2, y = 2 and becomes a single shape.
            while (remain.Count > 0)
            {
                fCount++;
                // Gives up after 1000 rectangles, logging to Trace and Sentry; shapes already
                // added stay, and the remaining cells get none.
                if (fCount > 1000)
                {
                    Trace.WriteLine("UpdateBaseCollision - took too long - " + remain.Count);
                    SentrySdk.CaptureMessage("UpdateBaseCollision - took too long - " + remain.Count, SentryLevel.Info);
                    return;
                }

                // Index 0 is the seed cell itself.
                List<int> remove = new List<int> { 0 };

                // x and y are the rectangle's width and height in cells, both counting the seed as
                // 1.
                int x = 1, y = 1, maxCount = 0;
                // Extends right while the next cell holds a non-floor object that is still in
                // remain; a cell with its own collision or one already covered stops the run.
                while (remain[0].X + x < GridCount.X && Grid[remain[0].X + x][remain[0].Y] != null
                    && !Grid[remain[0].X + x][remain[0].Y].FloorObject)
                {
                    maxCount++;
                    if (maxCount > 1000)
                    {
                        Trace.WriteLine("UpdateBaseCollision checkX - took too long - " + remain.Count);
                        SentrySdk.CaptureMessage("UpdateBaseCollision checkX - took too long - " + remain.Count, SentryLevel.Info);
                        break;
                    }
                    int loc = remain.IndexOf(new Vector2i(remain[0].X + x, remain[0].Y));
                    if (loc == -1)
                        break;
                    remove.Add(loc);
                    x++;
                }

                // Extends down one row at a time; a row is taken only if every one of its x cells
                // holds a non-floor object and each is still in remain, so the rectangle never
                // spans a gap.
                for (int row = 0; row < GridCount.Y; row++)
                {
                    if (!(remain[0].Y + y < GridCount.Y && Grid[remain[0].X][remain[0].Y + y] != null) || Grid[remain[0].X][remain[0].Y + y].FloorObject)
                        break;
                    // A one-column rectangle needs only the single cell below checked.
                    if (x == 1)
                    {
                        int loc = remain.IndexOf(new Vector2i(remain[0].X, remain[0].Y + y));
                        if (loc == -1)
                            break;
                        remove.Add(loc);
                        y++;
                    }
                    else
                    {
                        // The first pass rejects the row if any cell in it is empty or floor; the
                        // second collects the row's indices in remain and stops at the first cell
                        // already covered.
                        bool braek = false;
                        for (int dx = 0; dx < x; dx++)
                        {
                            if (Grid[remain[0].X + dx][remain[0].Y + y] == null || Grid[remain[0].X + dx][remain[0].Y + y].FloorObject)
                            {
                                braek = true;
                                break;
                            }
                        }
                        if (braek) break;
                        braek = false;
                        for (int dx = 0; dx < x; dx++)
                        {
                            int loc = remain.IndexOf(new Vector2i(remain[0].X + dx, remain[0].Y + y));
                            if (loc == -1)
                            {
                                braek = true;
                                break;
                            }
                            remove.Add(loc);
                        }
                        if (braek) break;
                        y++;
                    }
                }

                // topPos is the bottom-left corner of the lowest row; the points go top-left,
                // top-right, bottom-right, bottom-left, rising 50 px and shifting 30 px right per
                // row. For the 2x2 block above, topPos is (1990, 680) and the top-left point is
                // (2050, 580), the corner of cell (3,4).
                Vector2f topPos = GridPosToPos(remain[0].X, remain[0].Y + (y - 1));
                ConvexShape shape = new ConvexShape(4);
                shape.SetPoint(0, topPos + new Vector2f(30 * y, -50 * y));
                shape.SetPoint(1, topPos + new Vector2f(70 * x + 30 * y, -50 * y));
                shape.SetPoint(2, topPos + new Vector2f(70 * x, 0));
                shape.SetPoint(3, topPos);
                AddConvexShape(shape);

                // Removing from the highest index down keeps the lower indices in remove valid
                // while the list shrinks.
                remove.Sort((a, b) => a.CompareTo(b));
                for (int i = remove.Count - 1; i >= 0; i--)
                    remain.RemoveAt(remove[i]);
            }
        }

        /// <summary>
        /// Rebuilds Game.Level.NavNodes from Grid in grid units, converting to world positions only
        /// at the end; the local grid records which node stands at each corner or cell while links
        /// are made.
        /// </summary>
        public void GenerateNavNodes()
        {
            // Cleared here as well as in Update, so a direct call also cancels a pending delayed
            // rebuild.
            UpdateNavNodeDelay = 0f;

            List<List<NavNode>> grid = new List<List<NavNode>>();
            //Initial Grid
            for (int x = 0; x < Grid.Count; x++)
            {
                grid.Add(new List<NavNode>());
                for (int y = 0; y < Grid[x].Count; y++)
                {
                    // A node at (x,y) stands for GridPosToPos(x,y), the bottom-left corner of cell
                    // (x,y), and is made only when all four cells around that corner, (x-1,y),
                    // (x,y), (x-1,y+1) and (x,y+1), are free; in column 0 the left side counts as
                    // free, and the bottom row gets none.
                    if (!GridCol(x, y) && y < Grid[x].Count - 1 && !GridCol(x, y + 1) && (x == 0 || !GridCol(x - 1, y) && !GridCol(x - 1, y + 1)))
                        grid[x].Add(new NavNode(new Vector2f(x, y)));
                    else
                        grid[x].Add(null);
                }
            }
            //Add Extra Left side for right connections
            grid.Insert(0, new List<NavNode>());
            // After the insert at index 0, local column i matches Grid column i-1, which is why
            // later code reads grid[x+1] for Grid column x; the two added columns lie outside the
            // grid on each side.
            grid.Add(new List<NavNode>());

            //Add Extra Left Column
            for (int y = 0; y < Grid[0].Count - 1; y++)
            {
                // Edge columns get a node for each row but the last, at grid X -2 and 31; the
                // trailing null keeps each column 14 entries long like the rest.
                grid[0].Add(new NavNode(new Vector2f(-2, y)));
                grid[grid.Count - 1].Add(new NavNode(new Vector2f(GridCount.X + 1, y)));
            }
            grid[0].Add(null);
            grid[grid.Count - 1].Add(null);

            // Replaces the level's node list; nodes are linked to their four orthogonal neighbours
            // in the local grid, and a node is listed only if it has at least one link.
            Game.Level.NavNodes = new List<NavNode>();
            for (int x = 0; x < grid.Count; x++)
            {
                for (int y = 0; y < grid[x].Count; y++)
                {
                    if (grid[x][y] == null)
                        continue;

                    if (x > 0 && grid[x - 1][y] != null)
                        grid[x][y].ConnectTo(grid[x - 1][y]);
                    if (x + 1 < grid.Count && grid[x + 1][y] != null)
                        grid[x][y].ConnectTo(grid[x + 1][y]);

                    if (y > 0 && grid[x][y - 1] != null)
                        grid[x][y].ConnectTo(grid[x][y - 1]);
                    if (y + 1 < grid[x].Count && grid[x][y + 1] != null)
                        grid[x][y].ConnectTo(grid[x][y + 1]);

                    if (grid[x][y].Connections.Count == 0)
                        continue;

                    Game.Level.NavNodes.Add(grid[x][y]);
                }
            }


            //Create Initial Right Connections
            for (int x = 0; x < Grid.Count; x++)
            {
                // Handles free cells in one-cell corridors, which the four-free-cells rule leaves
                // without nodes. A connector (Info 3) goes at the cell centre, grid units (x+0.5,
                // y-0.5): for cell (3,4) GridPosToPos(3.5, 3.5) gives (2070, 605), 50 px right of
                // and 25 px above its bottom-left corner (2020, 630).
                for (int y = 0; y < Grid[x].Count; y++)
                {
                    if (GridCol(x, y))
                        continue;
                    // Vertical corridor: a free cell with blocked cells on both sides. Its
                    // connector replaces the corner entry at local grid[x+1][y], then links are
                    // made downward and upward.
                    if (x > 0 && x < Grid.Count - 1 && GridCol(x + 1, y) && GridCol(x - 1, y))
                    {
                        NavNode connectNode = new NavNode(new Vector2f(x + 0.5f, y - 0.5f));
                        grid[x + 1][y] = connectNode;
                        Game.Level.NavNodes.Add(connectNode);
                        connectNode.Info = 3; //Connector Node
                        // Downward link when the cell below is open and at least one side below is
                        // free; a connector or mid node already there is reused and moved to this
                        // X, otherwise a mid node (Info 4) is placed at grid Y y+1, or y+0.5 when
                        // the cell two below is blocked or off the grid.
                        if (y < Grid[x].Count - 1 && !GridCol(x, y + 1) && (!GridCol(x + 1, y + 1) || !GridCol(x - 1, y + 1)))
                        {
                            if (grid[x + 1][y + 1] != null && grid[x + 1][y + 1].Info >= 3)
                            {
                                connectNode.ConnectTo(grid[x + 1][y + 1]);
                                grid[x + 1][y + 1].X = connectNode.X; //Make sure they are both at the same X
                            }
                            else
                            {
                                NavNode midNode = new NavNode(new Vector2f(x + 0.5f, y + ((y != Grid[x].Count - 2 && !GridCol(x, y + 2)) ? 1f : 0.5f)));
                                midNode.Info = 4; //Mid Node
                                connectNode.ConnectTo(midNode);
                                Game.Level.NavNodes.Add(midNode);
                                if (grid[x][y] != null && grid[x][y].Info == 4)
                                {
                                    midNode.ConnectTo(grid[x][y]);
                                    grid[x][y].Y = midNode.Y;
                                }
                                // Corner nodes either side below, local columns x+1 and x+2, join
                                // the mid node; if neither exists and the cell two below is
                                // blocked, corners one column further out on each side are tried
                                // and pulled to the mid node's Y. When both exist the mid node
                                // takes their Y instead.
                                NavNode nextDown = null, nextNextDown = null;
                                nextDown = grid[x + 1][y + 1];
                                nextNextDown = grid[x + 2][y + 1];

                                nextDown?.ConnectTo(midNode);
                                nextNextDown?.ConnectTo(midNode);

                                if (nextDown == null && nextNextDown == null && y < Grid[x].Count - 2 && GridCol(x, y + 2))
                                {
                                    nextDown = GetNavNode(grid, x, y + 1);
                                    if (nextDown != null)
                                    {
                                        nextDown.ConnectTo(midNode);
                                        nextDown.Y = midNode.Y;
                                    }
                                    nextNextDown = GetNavNode(grid, x + 3, y + 1);
                                    if (nextNextDown != null)
                                    {
                                        nextNextDown?.ConnectTo(midNode);
                                        nextNextDown.Y = midNode.Y;
                                    }
                                }
                                else if (nextDown != null && nextNextDown != null)
                                {
                                    if (midNode.Y != nextDown.Y)
                                        midNode.Y = nextDown.Y;
                                }
                                // The mid node takes the corner slot below, so the cell processed
                                // next to it sees an Info-4 node at grid[x][y] and links to it.
                                grid[x + 1][y + 1] = midNode;
                            }
                        }

                        // Upward link: if the cells above-left and above-right are both blocked
                        // the corridor continues, so only a node already in the slot above is
                        // linked, the one made for the cell above, handled earlier in this
                        // column-major scan. Otherwise it mirrors the downward case with a mid
                        // node at y-2 or y-1.5, stored two rows up when y > 1.
                        if (y > 0 && !GridCol(x, y - 1))
                        {
                            if (GridCol(x + 1, y - 1) && GridCol(x - 1, y - 1))
                            {
                                if (grid[x + 1][y - 1] != null)
                                    connectNode.ConnectTo(grid[x + 1][y - 1]);
                            }
                            else
                            {
                                if (grid[x + 1][y - 1] != null && grid[x + 1][y - 1].Info >= 3)
                                {
                                    connectNode.ConnectTo(grid[x + 1][y - 1]);
                                    grid[x + 1][y - 1].X = connectNode.X; //Make sure they are both at the same X
                                }
                                else
                                {
                                    NavNode midNode = new NavNode(new Vector2f(x + 0.5f, y - ((y > 1 && !GridCol(x, y - 2)) ? 2f : 1.5f)));
                                    midNode.Info = 4; //Mid Node
                                    connectNode.ConnectTo(midNode);
                                    Game.Level.NavNodes.Add(midNode);
                                    if (grid[x][y - 1] != null && grid[x][y - 1].Info == 4)
                                    {
                                        midNode.ConnectTo(grid[x][y - 1]);
                                        midNode.Y = grid[x][y - 1].Y;
                                    }

                                    NavNode nextUp = null, nextNextUp = null;
                                    nextUp = GetNavNode(grid, x + 1, y - 2);
                                    nextNextUp = GetNavNode(grid, x + 2, y - 2);

                                    nextUp?.ConnectTo(midNode);
                                    nextNextUp?.ConnectTo(midNode);

                                    if (nextUp == null && nextNextUp == null && GridCol(x, y - 2))
                                    {
                                        nextNextUp = GetNavNode(grid, x + 3, y - 2);
                                        if (nextNextUp != null)
                                        {
                                            nextNextUp?.ConnectTo(midNode);
                                            nextNextUp.Y = midNode.Y;
                                        }
                                        nextUp = GetNavNode(grid, x, y - 2);
                                        if (nextUp != null)
                                        {
                                            nextUp.ConnectTo(midNode);
                                            nextUp.Y = midNode.Y;
                                        }
                                    }
                                    else if (nextUp != null && nextNextUp != null)
                                    {
                                        if (midNode.Y != nextUp.Y)
                                            midNode.Y = nextUp.Y;
                                    }

                                    if (y > 1)
                                        grid[x + 1][y - 2] = midNode;
                                }
                            }
                        }
                    }
                    else if ((y >= Grid[x].Count - 1 || GridCol(x, y + 1)) && (y <= 0 || GridCol(x, y - 1)))
                    {
                        NavNode connectNode = new NavNode(new Vector2f(x + 0.5f, y - 0.5f));
                        grid[x + 1][y] = connectNode;
                        Game.Level.NavNodes.Add(connectNode);
                        connectNode.Info = 3; //Connector Node
                        // Right link when this is the last column, or the cell to the right is
                        // open with an open cell above or below it. In the last column it joins
                        // the edge node in local column 31, or, on the bottom row where that slot
                        // is null, the edge node one row up.
                        if (x == Grid.Count - 1 || (x < Grid.Count - 1 && (!GridCol(x + 1, y)
                            && ((!(y >= Grid[x].Count - 1 || GridCol(x + 1, y + 1))) || (y > 0 && !GridCol(x + 1, y - 1))))))
                        {
                            if (x < grid.Count - 2 && grid[x + 2][y] != null && (x == Grid.Count - 1 || grid[x + 2][y].Info >= 3))
                            {
                                connectNode.ConnectTo(grid[x + 2][y]);
                                grid[x + 2][y].Y = connectNode.Y; //Make sure they are both at the same Y
                            }
                            else if (x == Grid.Count - 1 && y == Grid[x].Count - 1 && grid[x + 2][y - 1] != null)
                            {
                                connectNode.ConnectTo(grid[x + 2][y - 1]);
                                grid[x + 2][y - 1].Y = connectNode.Y;
                            }
                            else
                            {
                                // Otherwise a mid node goes two units right, or 1.5 when the cell
                                // two to the right is blocked or past the edge, and links to
                                // corners at local column x+3 in this row and the row above;
                                // failing both it tries two rows up and one row down and pulls
                                // them to its X. When both exist it takes the first one's X.
                                NavNode midNode = new NavNode(new Vector2f(x + ((x <= Grid.Count - 3 && !GridCol(x + 2, y)) ? 2f : 1.5f), y - 0.5f));
                                midNode.Info = 4; //Mid Node
                                connectNode.ConnectTo(midNode);
                                Game.Level.NavNodes.Add(midNode);
                                NavNode nextLeft = null, nextUp = null;
                                nextLeft = GetNavNode(grid, x + 3, y - 1);
                                nextUp = GetNavNode(grid, x + 3, y);

                                nextLeft?.ConnectTo(midNode);
                                nextUp?.ConnectTo(midNode);

                                if (nextLeft == null && nextUp == null)
                                {
                                    nextLeft = GetNavNode(grid, x + 3, y - 2);
                                    if (nextLeft != null)
                                    {
                                        nextLeft?.ConnectTo(midNode);
                                        nextLeft.X = midNode.X;
                                    }
                                    nextUp = GetNavNode(grid, x + 3, y + 1);
                                    if (nextUp != null)
                                    {
                                        nextUp.ConnectTo(midNode);
                                        nextUp.X = midNode.X;
                                    }
                                }
                                else if (nextLeft != null && nextUp != null)
                                {
                                    if (midNode.X != nextLeft.X)
                                        midNode.X = nextLeft.X;
                                }
                                grid[x + 2][y] = midNode;
                            }
                        }
                        // Left link when the left cell is open, or in column 0, with an open cell
                        // above or below it: reuse a connector or mid node in local grid[x][y] and
                        // align its Y, or place a mid node one unit left, half a unit when the
                        // cell two to the left is blocked or off the grid; with the left side
                        // closed, link to any node already in that slot.
                        if (x >= 0 && !GridCol(x, y))
                        {
                            if ((x == 0 || !GridCol(x - 1, y)) && ((!(y >= Grid[x].Count - 1 || (x != 0 && GridCol(x - 1, y + 1)))) || (y > 0 && (x == 0 || !GridCol(x - 1, y - 1)))))
                            {
                                if (grid[x][y] != null && grid[x][y].Info >= 3)
                                {
                                    connectNode.ConnectTo(grid[x][y]);
                                    grid[x][y].Y = connectNode.Y; //Make sure they are both at the same Y
                                }
                                else
                                {
                                    NavNode midNode = new NavNode(new Vector2f(x - ((x >= 2 && !GridCol(x - 2, y)) ? 1f : 0.5f), y - 0.5f));
                                    midNode.Info = 4; //Mid Node
                                    connectNode.ConnectTo(midNode);
                                    Game.Level.NavNodes.Add(midNode);
                                    if (y < grid[x].Count - 1 && grid[x][y + 1] != null && grid[x][y + 1].Info == 4)
                                    {
                                        midNode.ConnectTo(grid[x][y + 1]);
                                        grid[x][y + 1].X = midNode.X;
                                    }

                                    NavNode nextLeft = null, nextRight = null;
                                    nextLeft = GetNavNode(grid, x, y - 1);
                                    nextRight = grid[x][y];

                                    nextLeft?.ConnectTo(midNode);
                                    nextRight?.ConnectTo(midNode);

                                    if (nextLeft == null && nextRight == null)
                                    {
                                        nextLeft = GetNavNode(grid, x, y - 2);
                                        if (nextLeft != null)
                                        {
                                            nextLeft?.ConnectTo(midNode);
                                            nextLeft.X = midNode.X;
                                        }
                                        nextRight = GetNavNode(grid, x, y + 1);
                                        if (nextRight != null)
                                        {
                                            nextRight.ConnectTo(midNode);
                                            nextRight.X = midNode.X;
                                        }
                                    }
                                    else if (nextLeft != null && nextRight != null)
                                    {
                                        if (midNode.X != nextLeft.X)
                                            midNode.X = nextLeft.X;
                                    }
                                    grid[x][y] = midNode;
                                }
                            }
                            else if (grid[x][y] != null)
                                connectNode.ConnectTo(grid[x][y]);
                        }
                    }
                }
            }

            //Clean Up
            for (int x = 0; x < grid.Count; x++)
            {
                for (int y = 0; y < grid[x].Count; y++)
                {
                    if (grid[x][y] == null)
                        continue;
                    // Drops from the local grid any node with no links or never listed in
                    // NavNodes, cutting its links first; unlinked nodes also leave NavNodes.
                    if (grid[x][y].Connections.Count == 0 || Game.Level.NavNodes.IndexOf(grid[x][y]) == -1)
                    {
                        if (grid[x][y].Connections.Count == 0)
                            Game.Level.NavNodes.Remove(grid[x][y]);
                        grid[x][y].DisconnectAll();
                        grid[x][y] = null;
                    }
                }
            }

            //Clean Up
            List<NavNode> remove = new List<NavNode>();
            // Thins open ground: a node with four links is dropped when every neighbour has at
            // least three links and lies within one unit, at most two neighbours share its X or
            // its Y, and no adjacent pair of neighbours (up-left, up-right, down-left, down-right)
            // has exactly one common link. Its neighbours are marked Info 1 and gathered in
            // modifyTo.
            List<NavNode> modifyTo = new List<NavNode>();
            for (int i = 0; i < Game.Level.NavNodes.Count; i++)
            {
                if (Game.Level.NavNodes[i].Connections.Count != 4)
                    continue;
                Vector2f pos = Game.Level.NavNodes[i].Position;
                bool good = true;
                int xPairs = 0, yPairs = 0;
                NavNode left = null, up = null, right = null, down = null;
                for (int j = 0; j < 4; j++)
                {
                    // Column 0 and the last column may link to edge nodes more than one unit away,
                    // so those distances are allowed.
                    if (Game.Level.NavNodes[i].Connections[j].Connections.Count < 3 || Math.Abs(Game.Level.NavNodes[i].Connections[j].Y - pos.Y) > 1
                        || (Math.Abs(Game.Level.NavNodes[i].Connections[j].X - pos.X) > 1 && !(pos.X == 0 && Game.Level.NavNodes[i].Connections[j].X < 0) && !(pos.X == GridCount.X - 1 && Game.Level.NavNodes[i].Connections[j].X > GridCount.X - 1)))
                    {
                        good = false;
                        break;
                    }
                    if (Game.Level.NavNodes[i].Connections[j].X == pos.X)
                    {
                        if (Game.Level.NavNodes[i].Connections[j].Y == pos.Y - 1) up = Game.Level.NavNodes[i].Connections[j];
                        else if (Game.Level.NavNodes[i].Connections[j].Y == pos.Y + 1) down = Game.Level.NavNodes[i].Connections[j];
                    }
                    if (Game.Level.NavNodes[i].Connections[j].Y == pos.Y)
                    {
                        if (Game.Level.NavNodes[i].Connections[j].X == pos.X - 1) left = Game.Level.NavNodes[i].Connections[j];
                        else if (Game.Level.NavNodes[i].Connections[j].X == pos.X + 1) right = Game.Level.NavNodes[i].Connections[j];
                    }
                    if (Game.Level.NavNodes[i].Connections[j].X == Game.Level.NavNodes[i].X) xPairs++;
                    if (Game.Level.NavNodes[i].Connections[j].Y == Game.Level.NavNodes[i].Y) yPairs++;
                }
                if (!good || xPairs > 2 || yPairs > 2)
                    continue;
                if ((up != null && left != null && up.Connections.Intersect(left.Connections).ToList().Count == 1) ||
                    (up != null && right != null && up.Connections.Intersect(right.Connections).ToList().Count == 1) ||
                    (down != null && left != null && down.Connections.Intersect(left.Connections).ToList().Count == 1) ||
                    (down != null && right != null && down.Connections.Intersect(right.Connections).ToList().Count == 1))
                    continue;

                for (int j = 0; j < 4; j++)
                {
                    if (Game.Level.NavNodes[i].Connections[j].Info == 1)
                        continue;
                    Game.Level.NavNodes[i].Connections[j].Info = 1;
                    modifyTo.Add(Game.Level.NavNodes[i].Connections[j]);
                }
                // Removal waits until the scan ends, so every decision is made on the unthinned
                // graph.
                remove.Add(Game.Level.NavNodes[i]);
            }

            // A removed node may itself have been marked as a neighbour of another removed node;
            // it leaves modifyTo so no diagonal links go to a node outside the graph.
            for (int i = 0; i < remove.Count; i++)
            {
                if (remove[i].Info == 1)
                    modifyTo.Remove(remove[i]);
                remove[i].DisconnectAll();
                Game.Level.NavNodes.Remove(remove[i]);
            }
            remove.Clear();
            // Grows modifyTo: for each gathered node, the first neighbour not already Info 1 or 2
            // at which a running count of links to nodes with non-zero Info reaches two becomes
            // Info 2 and is appended, so the loop also visits the nodes it adds.
            for (int i = 0; i < modifyTo.Count; i++)
            {
                int count = 0;
                for (int j = 0; j < modifyTo[i].Connections.Count; j++)
                {
                    if (modifyTo[i].Connections[j].Info == 1 || modifyTo[i].Connections[j].Info == 2)
                        continue;
                    for (int k = 0; k < modifyTo[i].Connections[j].Connections.Count; k++)
                    {
                        if (modifyTo[i].Connections[j].Connections[k].Info == 0)
                            continue;
                        ++count;
                        if (count >= 2)
                            break;
                    }
                    if (count >= 2)
                    {
                        modifyTo[i].Connections[j].Info = 2;
                        modifyTo.Add(modifyTo[i].Connections[j]);
                        break;
                    }
                }
            }

            // Corner nodes (Info 0) left with a single link get one more, to a nearby Info-0 node
            // with at most one link, trying offsets (-1,-1), (+1,-1), (-1,+1), (+1,+1), (+2,-1),
            // (+2,+1), (-1,+2) and (+1,+2) in local-grid units; the first match wins.
            for (int x = 0; x < grid.Count; x++)
            {
                for (int y = 0; y < grid[x].Count; y++)
                {
                    if (grid[x][y] == null || grid[x][y].Info != 0 || grid[x][y].Connections.Count != 1)
                        continue;
                    NavNode connect = GetNavNode(grid, x - 1, y - 1);
                    if (connect != null && connect.Connections.Count <= 1 && connect.Info == 0)
                    {
                        connect.ConnectTo(grid[x][y]);
                        continue;
                    }
                    connect = GetNavNode(grid, x + 1, y - 1);
                    if (connect != null && connect.Connections.Count <= 1 && connect.Info == 0)
                    {
                        connect.ConnectTo(grid[x][y]);
                        continue;
                    }
                    connect = GetNavNode(grid, x - 1, y + 1);
                    if (connect != null && connect.Connections.Count <= 1 && connect.Info == 0)
                    {
                        connect.ConnectTo(grid[x][y]);
                        continue;
                    }
                    connect = GetNavNode(grid, x + 1, y + 1);
                    if (connect != null && connect.Connections.Count <= 1 && connect.Info == 0)
                    {
                        connect.ConnectTo(grid[x][y]);
                        continue;
                    }
                    connect = GetNavNode(grid, x + 2, y - 1);
                    if (connect != null && connect.Connections.Count <= 1 && connect.Info == 0)
                    {
                        connect.ConnectTo(grid[x][y]);
                        continue;
                    }
                    connect = GetNavNode(grid, x + 2, y + 1);
                    if (connect != null && connect.Connections.Count <= 1 && connect.Info == 0)
                    {
                        connect.ConnectTo(grid[x][y]);
                        continue;
                    }
                    connect = GetNavNode(grid, x - 1, y + 2);
                    if (connect != null && connect.Connections.Count <= 1 && connect.Info == 0)
                    {
                        connect.ConnectTo(grid[x][y]);
                        continue;
                    }
                    connect = GetNavNode(grid, x + 1, y + 2);
                    if (connect != null && connect.Connections.Count <= 1 && connect.Info == 0)
                    {
                        connect.ConnectTo(grid[x][y]);
                        continue;
                    }
                }
            }

            // Collapses pass-through nodes: a node with two links whose neighbours share an X or a
            // Y is removed and its neighbours linked directly, so (5,2)-(5,3)-(5,4) becomes
            // (5,2)-(5,4). It also leaves modifyTo, and i steps back so the node shifted into slot
            // i is checked.
            for (int i = 0; i < Game.Level.NavNodes.Count; i++)
            {
                if (Game.Level.NavNodes[i].Connections.Count == 2 && (Game.Level.NavNodes[i].Connections[0].X == Game.Level.NavNodes[i].Connections[1].X || Game.Level.NavNodes[i].Connections[0].Y == Game.Level.NavNodes[i].Connections[1].Y))
                {
                    modifyTo.Remove(Game.Level.NavNodes[i]);
                    Game.Level.NavNodes[i].Connections[0].ConnectTo(Game.Level.NavNodes[i].Connections[1]);
                    Game.Level.NavNodes[i].DisconnectAll();
                    Game.Level.NavNodes.RemoveAt(i);
                    i--;
                }
            }

            // Links pairs of modifyTo nodes that differ in both X and Y when no blocking cell lies
            // in the box between them, widened one column each side within the grid; nodes (4,2)
            // and (7,5) scan columns 3 to 7 and rows 2 to 5. Pairs are all found first and
            // connected afterwards.
            List<int> greenlight = new List<int>();
            List<int> greenlightDone = new List<int>();
            for (int i = 0; i < modifyTo.Count; i++)
            {
                for (int j = i + 1; j < modifyTo.Count; j++)
                {
                    if (modifyTo[i].X == modifyTo[j].X || modifyTo[i].Y == modifyTo[j].Y)
                        continue;
                    bool breaK = false;
                    Vector2i tl = new Vector2i((int)Math.Max(Math.Min(modifyTo[i].X - 1, modifyTo[j].X - 1), 0),
                        (int)Math.Min(modifyTo[i].Y, modifyTo[j].Y));
                    Vector2i br = new Vector2i((int)Math.Min(Math.Max(modifyTo[i].X + 1, modifyTo[j].X + 1), GridCount.X),
                        (int)Math.Max(modifyTo[i].Y + 1, modifyTo[j].Y + 1));
                    for (int x = tl.X; x < br.X; x++)
                    {
                        for (int y = tl.Y; y < br.Y; y++)
                        {
                            if (!GridCol(x, y))
                                continue;
                            breaK = true;
                            break;
                        }
                        if (breaK)
                            break;
                    }
                    if (breaK)
                        continue;
                    greenlight.Add(i);
                    greenlightDone.Add(j);
                }
            }

            for (int i = 0; i < greenlight.Count; i++)
                modifyTo[greenlight[i]].ConnectTo(modifyTo[greenlightDone[i]]);

            // Converts each node's grid-unit position to a world point; an edge node at (-2, 0)
            // lands at (1540 + 390 - 140, 430) = (1790, 430).
            for (int i = 0; i < Game.Level.NavNodes.Count; i++)
                Game.Level.NavNodes[i].Position = GridPosToPos(Game.Level.NavNodes[i].Position.X, Game.Level.NavNodes[i].Position.Y);
        }

        /// <summary>
        /// Bottom-left corner of cell (x,y) in world space, with fractions landing inside cells:
        /// (0,0) gives (1930, 430) and (3.5, 3.5) gives the centre of cell (3,4), (2070, 605). Uses
        /// Boundaries.Top, which the constructor sets to 380.
        /// </summary>
        public Vector2f GridPosToPos(float x, float y)
        {
            return new Vector2f(GridStartX + 30f * (GridCount.Y - y - 1f) + 70f * x, Boundaries.Top + 50f * (y + 1f));
        }

        public Vector2f GridPosToPos(Vector2f gridPos)
        {
            return GridPosToPos(gridPos.X, gridPos.Y);
        }

        /// <summary>
        /// Undoes the skew: the row comes from the distance below Boundaries.Top in 50 px steps,
        /// the column from what is left after the row's 30 px-per-row shift, both truncated toward
        /// zero and not range-checked. (2000, 410) gives yt 0.6 and xt (460 - 402) / 70 ≈ 0.83, so
        /// cell (0,0).
        /// </summary>
        public Vector2i PosToGridPos(float x, float y)
        {
            float yt = (y - Boundaries.Top) / 50f;
            float xt = (x - GridStartX - (GridCount.Y - yt) * 30f) / 70f;
            return new Vector2i((int)xt, (int)yt);
        }

        public Vector2i PosToGridPos(Vector2f pos)
        {
            return PosToGridPos(pos.X, pos.Y);
        }

        /// <summary>
        /// Out-of-range coordinates read as null, the same as an empty slot, so GenerateNavNodes
        /// can probe neighbours without its own checks.
        /// </summary>
        public NavNode GetNavNode(List<List<NavNode>> list, int x, int y)
        {
            if (x < 0 || x >= list.Count || y < 0 || y >= list[x].Count) return null;
            return list[x][y];
        }

        /// <summary>
        /// Negative coordinates clamp to 0, so off-grid left or top reads as column or row 0; there
        /// is no upper clamp, so x must stay below 30 and y below 14 or the List indexer throws.
        /// True means the cell holds a non-floor object.
        /// </summary>
        public bool GridCol(int x, int y)
        {
            if (x < 0)
                x = 0;
            if (y < 0)
                y = 0;
            return Grid[x][y] != null && !Grid[x][y].FloorObject;
        }

        /// <summary>
        /// Picks a random empty or mud cell and returns its GridPosToPos corner shifted 50 px left
        /// and 25 px up; (-1, -1) means no such cell exists.
        /// </summary>
        public Vector2f GetRandomFreeGridSpace()
        {
            Vector2f v = new Vector2f(-1, -1);
            List<Vector2f> freeSpaces = new List<Vector2f>();
            for (int x = 0; x < Grid.Count; x++)
            {
                for (int y = 0; y < Grid[x].Count; y++)
                {
                    if (Grid[x][y] == null || Grid[x][y] is MudFloor)
                        freeSpaces.Add(new Vector2f(x, y));
                }
            }
            if (freeSpaces.Count > 0)
                v = GridPosToPos(freeSpaces[Utils.RandomInt(0, freeSpaces.Count - 1)]) - new Vector2f(50f, 25f);
            return v;
        }

        /// <summary>
        /// Clients may create only ghosts; real objects come from the server. Properties are set on
        /// a dynamic object, so each one is resolved at run time against the spawned type.
        /// </summary>
        public BaseObject SpawnBaseObject(ObjectSpawnType type, Vector2i gridPos, bool ghost = false, int frame = -1, int health = -1, int value = -1, dynamic info = null)
        {
            if (!Game.IsServer && !ghost) return null;
            dynamic obj = Spawning.Spawn(type, Game);
            if (obj == null) return null;
            obj.Ghost = ghost;
            // Ghosts take no part in grid collision.
            if (ghost)
                obj.GridCollision = false;
            obj.GridPos = gridPos;
            if (frame != -1)
                obj.Frame = frame;
            // info is either a SurvivorInfo from a save or an anonymous object with an int ScaleX
            // from PlaceObject, where -1 means flipped.
            if (obj is BaseSurvivorSpawn)
            {
                if (info is SurvivorInfo)
                    obj.LoadInfo(info);
                else if (info != null && info.ScaleX is int)
                {
                    var sprite = obj.Sprite;
                    sprite.ScaleX = info.ScaleX;
                }
            }
            else if (obj is BaseDummy)
            {
                if (info != null && info.ScaleX is int)
                    obj.SetFlip(info.ScaleX == -1);
            }
            // -1 skips the saved value, and health is applied only when above zero.
            if (value != -1)
                obj.LoadSaveValue(value);
            if (health > 0)
                obj.Health = (uint)health;
            // Real floor objects go into the background layer just ahead of DecalLayer in child
            // order; ghosts and all other objects go to the objects layer.
            if (!ghost && obj is BaseObject && obj.FloorObject)
                Game.Layer_Background.AddChildAt(obj, Game.Layer_Background.GetChildIndex(DecalLayer));
            else
                Game.Layer_Objects.AddChild(obj);
            // Only real shops are counted, for the one-shop limit in CanPlaceObjectAt.
            if (!ghost && type == ObjectSpawnType.Base_Shop)
                ShopCount++;
            // The result is null when the spawned object is not a BaseObject.
            return obj as BaseObject;
        }

        /// <summary>
        /// Restores one saved object, returning null without spawning when its origin cell is
        /// already taken; OnPlaced(true) runs after the spawn.
        /// </summary>
        public BaseObject SpawnBaseObject(BaseSaveObject saveObj)
        {
            if (Grid[saveObj.X][saveObj.Y] != null) return null;
            BaseObject obj = SpawnBaseObject(saveObj.Type, new Vector2i(saveObj.X, saveObj.Y), false, (int)saveObj.Frame, saveObj.Health, saveObj.Value, saveObj.SurvivorInfo);
            obj.OnPlaced(true);
            return obj;
        }

        /// <summary>
        /// Server-side placement from a build request; the place animation starts from placeOffset
        /// measured relative to the object's final position, and the spawn is then sent over the
        /// network.
        /// </summary>
        public void PlaceObject(ObjectSpawnType type, Vector2i gridPos, int frame, bool flipped, Vector2f placeOffset, float placeRot, int placedByClient = -1)
        {
            if (!Game.IsServer) return;
            // Survivor spawns and dummies get an anonymous ScaleX that SpawnBaseObject reads for
            // facing; other types get no info.
            BaseObject obj = SpawnBaseObject(type, gridPos, false, frame, -1, -1, (type == ObjectSpawnType.Base_SurvivorSpawn || type == ObjectSpawnType.Base_Dummy) ? new { ScaleX = flipped ? -1 : 1 } : null);
            obj.DoPlaceAnimation(placeOffset - obj.Position, placeRot);
            if (placedByClient >= 0)
                obj.PlacedByClient = placedByClient;
            Spawning.SendSpawnNetworkOutgoingMessage(Game, obj.SpawnType, obj);
        }

        /// <summary>
        /// Checks the origin cell and, for sizes above 1, the next cell right, below and
        /// diagonally, so footprints up to 2x2; gridPos and size must lie inside Grid. With
        /// ignoreType the type limits are skipped; otherwise survivor spawns are capped by the AI
        /// survivor count and a second shop is refused.
        /// </summary>
        public bool CanPlaceObjectAt(Vector2i gridPos, Vector2i gridSize, ObjectSpawnType spawnType = ObjectSpawnType.Invalid, int clientID = 0, bool ignoreType = false)
        {
            if (Grid[gridPos.X][gridPos.Y] != null
                || ((gridSize.X > 1 && Grid[gridPos.X + 1][gridPos.Y] != null)
                || (gridSize.Y > 1 && Grid[gridPos.X][gridPos.Y + 1] != null)
                || (gridSize.X > 1 && gridSize.Y > 1 && Grid[gridPos.X + 1][gridPos.Y + 1] != null)))
                return false;
            if (ignoreType) return true;
            // The cap is 4 with the bu19 upgrade in the client's save and 2 otherwise, including
            // when clientID is outside Game.Players.
            int maxSurvivors = (clientID < Game.Players.Count && Game.Players[clientID].SaveData != null && Game.Players[clientID].SaveData.BuildUpgrades.bu19) ? 4 : 2;
            if ((spawnType == ObjectSpawnType.Base_SurvivorSpawn && Game.AISurvivorCount >= maxSurvivors) ||
                (spawnType == ObjectSpawnType.Base_Shop && ShopCount > 0))
                return false;
            return true;
        }

        /// <summary>
        /// Detaches and forgets each patch under the footprint; cells without a patch are skipped,
        /// and coordinates are not bounds-checked.
        /// </summary>
        public void ClearPatches(Vector2i gridPos, Vector2i gridSize)
        {
            for (int x = 0; x < gridSize.X; x++)
            {
                for (int y = 0; y < gridSize.Y; y++)
                {
                    if (Patches[gridPos.X + x][gridPos.Y + y] == null)
                        continue;
                    if (Patches[gridPos.X + x][gridPos.Y + y].Parent != null)
                        Patches[gridPos.X + x][gridPos.Y + y].Parent.RemoveChild(Patches[gridPos.X + x][gridPos.Y + y], false);
                    Patches[gridPos.X + x][gridPos.Y + y] = null;
                }
            }
        }

        /// <summary>
        /// Types outside the seven tallied slots read as 0.
        /// </summary>
        public int GetSpawnAmount(ObjectSpawnType type)
        {
            int index = ((int)type) - 87;
            if (index < 0 || index >= SpawnAmounts.Length) return 0;
            return SpawnAmounts[index];
        }

        /// <summary>
        /// Adds amount, which may be negative; types outside the seven slots are ignored.
        /// </summary>
        public void UpdateSpawnAmount(ObjectSpawnType type, int amount)
        {
            int index = ((int)type) - 87;
            if (index < 0 || index >= SpawnAmounts.Length) return;
            SpawnAmounts[index] += amount;
        }

        /// <summary>
        /// Rescans Grid and stops at the first MudFloor; the result switches the mud check in
        /// Update on or off.
        /// </summary>
        public void CheckFloorModifiers()
        {
            bool found = false;
            for (int x = 0; x < Grid.Count; x++)
            {
                for (int y = 0; y < Grid[x].Count; y++)
                {
                    if (Grid[x][y] == null || !(Grid[x][y] is MudFloor))
                        continue;
                    found = true;
                    break;
                }
                if (found)
                    break;
            }
            HasFloorModifiers = found;
        }

        /// <summary>
        /// Asks each weapon rack in the grid to re-evaluate whether it is unlocked.
        /// </summary>
        public void UpdateWeaponRackUnlocks()
        {
            for (int x = 0; x < Grid.Count; x++)
            {
                for (int y = 0; y < Grid[x].Count; y++)
                {
                    if (Grid[x][y] == null || !(Grid[x][y] is BaseWeaponRack))
                        continue;
                    (Grid[x][y] as BaseWeaponRack).RecheckUnlocked();
                }
            }
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);
            // In multiplayer only entities belonging to client 0 react to the exits.
            if (Game.Multiplayer && obj.BelongsToClient != 0) return;

            // Touching either edge strip moves to the overmap at (1827, 500) when FreeToLeaveLevel
            // allows it.
            if (trigger.Action == TRIGGERACTION.TELEPORTONLY && FreeToLeaveLevel())
                TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(1827f, 500f));
        }

        /// <summary>
        /// The counter sets the overlay fade target to 80 or 0 and tells each object that is
        /// visible only in build mode whether anyone is building.
        /// </summary>
        public void ToggleGridDisplay(bool value)
        {
            PlayersInBuildMode += value ? 1 : -1;
            GridDisplayAlphaTarget = (PlayersInBuildMode == 0) ? 0 : 80;
            for (int x = 0; x < Grid.Count; x++)
            {
                for (int y = 0; y < Grid[x].Count; y++)
                {
                    if (Grid[x][y] != null && Grid[x][y].OnlyVisibleInBuildMode)
                        Grid[x][y].BuildModeChange(PlayersInBuildMode > 0);
                }
            }
        }

        /// <summary>
        /// Uses two render textures and lets the base set up decals without attaching them, then
        /// wraps both render-texture sprites in one DecalLayer in the background layer, so Update
        /// can fade them together and SpawnBaseObject can insert floor objects ahead of it.
        /// </summary>
        public override void SetupDecalLayer(bool clear = true, bool addToLayer = true)
        {
            DecalsUseTwoRenderTextures = true;
            base.SetupDecalLayer(clear, false);
            if (addToLayer)
            {
                DecalLayer = new DisplayObject();
                Layer_Background.AddChild(DecalLayer);
                DecalLayer.AddChild(Game.RenderTexture1Sprite);
                DecalLayer.AddChild(Game.RenderTexture2Sprite);
            }
        }

        /// <summary>
        /// Starts the fade-out; Update clears the decals once the alpha reaches 0 and fades the
        /// layer back in.
        /// </summary>
        public void CleanUpDecals()
        {
            DecalLayerAlphaTarget = 0;
        }

        /// <summary>
        /// Re-runs CheckBuildUpgrades for the object in each occupied cell, then re-derives
        /// AutoRepair from the players' upgrades.
        /// </summary>
        public void UpdatedBuildUpgrades()
        {
            for (int x = 0; x < GridCount.X; x++)
            {
                for (int y = 0; y < GridCount.Y; y++)
                    if (Grid[x][y] != null)
                        Grid[x][y].CheckBuildUpgrades();
            }
            CheckAutoRepair();
        }

        void CheckAutoRepair()
        {
            // Reset first, so AutoRepair is on only while some player's save still has the bu04
            // upgrade; null players or save data are skipped.
            AutoRepair = false;
            for (int i = 0; i < Game.Players.Count; i++)
            {
                if (Game.Players[i]?.SaveData?.BuildUpgrades != null && Game.Players[i].SaveData.BuildUpgrades.bu04)
                {
                    AutoRepair = true;
                    break;
                }
            }
        }

        public void CheckSurvivorUpgradeAchiev()
        {
            // Returns early off the server, without Steam, if the achievement query fails or if it
            // is already unlocked.
            if (!Game.IsServer || !Game.SteamworksEnabled || !SteamUserStats.GetAchievement("BD_UPGRADE_SURVIVORS", out bool achiev) || achiev) return;
            int totalSurvivors = 0;
            for (int i = 0; i < Game.AISurvivors.Count; i++)
            {
                if (Game.AISurvivors[i] is BaseSurvivor)
                {
                    BaseSurvivor surv = (BaseSurvivor)Game.AISurvivors[i];
                    SaveData p = surv.GetSaveData();
                    // One BaseSurvivor without save data, hat, face wear, special weapon above 10,
                    // sidearm above 1, melee above 7 or exactly 4, at least 10 hearts and at least
                    // 10 in each of the three combat perks ends the check without unlocking.
                    if (p == null || surv.CurrentHat <= 0 || surv.CurrentFaceWear <= 0 || surv.Weapon_SpecialID <= 10 || (surv.Weapon_MeleeID <= 7 && surv.Weapon_MeleeID != 4) || surv.Weapon_SidearmID <= 1
                        || p.Hearts < 10 || p.Perks.Stat_DamageResistance < 10 || p.Perks.Stat_MeleeDamage < 10 || p.Perks.Stat_ProjectileDamage < 10)
                        return;
                    ++totalSurvivors;
                }
            }
            // Unlocks only when at least four BaseSurvivor AIs were counted, all meeting the bar.
            if (totalSurvivors >= 4)
            {
                SteamUserStats.SetAchievement("BD_UPGRADE_SURVIVORS");
                SteamUserStats.StoreStats();
            }
        }

        /// <summary>
        /// Fixed starting base when no saved objects exist: workbench and bell on the top row, five
        /// rocks and single, 1x2 and 2x1 blocks with preset frames and health. They are added
        /// straight to the objects layer, so SpawnBaseObject's shop counting and network message do
        /// not run for them.
        /// </summary>
        protected void SetupDefaultLevel()
        {
            Workbench workbench = new Workbench(Game);
            workbench.GridPos = new Vector2i(14, 0);
            Game.Layer_Objects.AddChild(workbench);

            Bell bell = new Bell(Game);
            bell.GridPos = new Vector2i(16, 0);
            Game.Layer_Objects.AddChild(bell);

            BaseRock rock = new BaseRock(Game);
            rock.Frame = 1;
            rock.GridPos = new Vector2i(2, 12);
            Game.Layer_Objects.AddChild(rock);

            rock = new BaseRock(Game);
            rock.Frame = 2;
            rock.GridPos = new Vector2i(10, 7);
            Game.Layer_Objects.AddChild(rock);

            rock = new BaseRock(Game);
            rock.Frame = 1;
            rock.GridPos = new Vector2i(20, 6);
            rock.Model.ScaleX = -1; rock.Model.X = rock.Model.Width - 45; //make it just slightly different
            Game.Layer_Objects.AddChild(rock);

            rock = new BaseRock(Game);
            rock.Frame = 2;
            rock.GridPos = new Vector2i(28, 2);
            rock.Model.ScaleX = -1; rock.Model.X = rock.Model.Width - 45;
            Game.Layer_Objects.AddChild(rock);

            rock = new BaseRock(Game);
            rock.Frame = 1;
            rock.GridPos = new Vector2i(10, 2);
            rock.Health = 40000;
            Game.Layer_Objects.AddChild(rock);

            Block block = new Block1x2(Game);
            block.GridPos = new Vector2i(0, 0);
            block.Health = 30000;
            block.Frame = 2;
            Game.Layer_Objects.AddChild(block);

            block = new Block1x2(Game);
            block.GridPos = new Vector2i(0, 4);
            block.Health = 60000;
            block.Frame = 1;
            Game.Layer_Objects.AddChild(block);

            block = new Block1x2(Game);
            block.GridPos = new Vector2i(0, 10);
            block.Health = 20000;
            block.Frame = 1;
            Game.Layer_Objects.AddChild(block);

            block = new Block2x1(Game);
            block.GridPos = new Vector2i(1, 5);
            block.Health = 55000;
            block.Frame = 1;
            Game.Layer_Objects.AddChild(block);

            block = new Block2x1(Game);
            block.GridPos = new Vector2i(3, 8);
            block.Health = 32500;
            block.Frame = 3;
            Game.Layer_Objects.AddChild(block);

            block = new Block1x2(Game);
            block.GridPos = new Vector2i(6, 0);
            block.Health = 80000;
            block.Frame = 2;
            Game.Layer_Objects.AddChild(block);

            block = new Block2x1(Game);
            block.GridPos = new Vector2i(9, 11);
            block.Health = 60000;
            block.Frame = 1;
            Game.Layer_Objects.AddChild(block);

            block = new Block(Game);
            block.GridPos = new Vector2i(9, 12);
            block.Health = 20000;
            block.Frame = 1;
            Game.Layer_Objects.AddChild(block);

            block = new Block1x2(Game);
            block.GridPos = new Vector2i(19, 0);
            block.Health = 60000;
            block.Frame = 2;
            Game.Layer_Objects.AddChild(block);

            block = new Block2x1(Game);
            block.GridPos = new Vector2i(19, 2);
            block.Health = 40000;
            block.Frame = 3;
            Game.Layer_Objects.AddChild(block);

            block = new Block1x2(Game);
            block.GridPos = new Vector2i(19, 12);
            block.Health = 40000;
            block.Frame = 3;
            Game.Layer_Objects.AddChild(block);

            block = new Block2x1(Game);
            block.GridPos = new Vector2i(22, 9);
            block.Health = 20000;
            block.Frame = 3;
            Game.Layer_Objects.AddChild(block);

            block = new Block2x1(Game);
            block.GridPos = new Vector2i(24, 9);
            block.Health = 40000;
            block.Frame = 2;
            Game.Layer_Objects.AddChild(block);

            block = new Block(Game);
            block.GridPos = new Vector2i(25, 0);
            block.Health = 30000;
            block.Frame = 3;
            Game.Layer_Objects.AddChild(block);

            block = new Block1x2(Game);
            block.GridPos = new Vector2i(25, 7);
            block.Health = 60000;
            block.Frame = 2;
            Game.Layer_Objects.AddChild(block);

            block = new Block1x2(Game);
            block.GridPos = new Vector2i(29, 8);
            block.Health = 62500;
            block.Frame = 1;
            Game.Layer_Objects.AddChild(block);

            block = new Block1x2(Game);
            block.GridPos = new Vector2i(29, 10);
            block.Health = 60000;
            block.Frame = 3;
            Game.Layer_Objects.AddChild(block);
        }
    }
}
