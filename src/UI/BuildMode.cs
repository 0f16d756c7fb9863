/*
 * Runs one player's build mode: a translucent preview of the chosen object sits on the level grid,
 * follows the mouse or the right stick, and turns red wherever it cannot be placed. OnAdded sets
 * up the border and help prompts and spawns the preview. Each Update advances the fade, times a
 * held toggle button to open the radial menu, and re-snaps the preview. Controls handles key
 * edges: placing only records PlaceGridPos and starts the player's place animation, and
 * PlaceObject later does the placement, moving, buying and sending to the server. Close only
 * starts a fade-out, and Update removes the mode once it is invisible.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using System;
using System.Collections.Generic;
using System.Linq;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Levels;
using TALBETRA.UI.Components;
using XInputDotNetPure;

namespace TALBETRA.UI
{
    class BuildMode : UserInterface
    {
        /// <summary>
        /// The character using this build mode; its save data's BuildUpgrades flags decide which
        /// object types can be chosen.
        /// </summary>
        public Rupert Player;

        /// <summary>
        /// Starts on the 1x1 block; OnAdded switches to the survivor spawn when bu01 is not set.
        /// </summary>
        public ObjectSpawnType SelectedItem = ObjectSpawnType.Base_Block1x1;

        /// <summary>
        /// Target cell recomputed on every UpdateGhostObject call from the stick or mouse, then
        /// clamped into the level grid.
        /// </summary>
        private Vector2i CurrentGridPos;

        /// <summary>
        /// GhostObject is the preview; GhostObject2 is the preview's ConnectedObject, if it has
        /// one, and is always kept one row below it.
        /// </summary>
        private BaseObject GhostObject, GhostObject2;

        /// <summary>
        /// Set by Close; while true, Update fades the mode out and then removes it from its parent.
        /// </summary>
        private bool Closing = false;

        private BaseDefenceLevel Level;

        /// <summary>
        /// Base prices indexed by spawn type minus Base_Block1x1, in enum order, so Base_Block1x1
        /// reads index 0 and costs 5.
        /// </summary>
        private static List<int> BuildPrices = new List<int>
        {
            5, 5, 5, 250, 200,
            100, 250, 50, 500, 1000,
            80
        };

        /// <summary>
        /// Last right-stick direction that passed the 0.4 threshold. It is kept after the stick is
        /// released so the preview stays put.
        /// </summary>
        private Vector2f AnalogAimAngle;

        /// <summary>
        /// OverObject and OverObjectPos remember the blocked state, so the red preview is raised to
        /// the top of its layer only once per newly blocked cell.
        /// </summary>
        private bool OverObject = false;
        private Vector2i OverObjectPos = new Vector2i(-1, -1);

        /// <summary>
        /// Existing grid object being relocated; while set, Shoot moves it instead of buying a new
        /// object, and price checks are skipped.
        /// </summary>
        private BaseObject MovingObject;

        /// <summary>
        /// On-screen prompts for the select, place and remove/move/cancel controls; ShowHelpControl
        /// decides which are visible.
        /// </summary>
        private ControlTutorial HelpPlace, HelpRemove, HelpSelect;

        /// <summary>
        /// Created on demand once the toggle button has been held for more than 0.2 s, and set back
        /// to null whenever it closes.
        /// </summary>
        public RadialMenu RadialMenu;

        /// <summary>
        /// Container for the help prompts; Update fades its alpha, and SetUIVisible shifts it
        /// vertically.
        /// </summary>
        private DisplayObject Main;

        /// <summary>
        /// True while the toggle-weapon control is held under the conditions Controls checks;
        /// RadialMenuHoldValue counts seconds of that hold in Update.
        /// </summary>
        private bool RadialMenuButtonDown = false;
        private float RadialMenuHoldValue = 0;
        /// <summary>
        /// Enables the radial-menu/toggle button; set from bu01 or bu21 in the constructor.
        /// </summary>
        public bool CanBuildMoreThanOneObject = false;

        /// <summary>
        /// Outline frame drawn 10 px inside the UI bounds; its outline alpha trails the prompts'
        /// fade.
        /// </summary>
        private DisplayObject BorderObj;
        private RectangleShape Border;

        /// <summary>
        /// Cell chosen when placing starts, so PlaceObject uses it even if the preview has moved
        /// during the animation.
        /// </summary>
        private Vector2i PlaceGridPos;

        public BuildMode(Game game, Rupert player) : base(game)
        {
            Player = player;
            BuildUpgrades upgrades = Player.GetPlayer().SaveData.BuildUpgrades;
            CanBuildMoreThanOneObject = upgrades.bu01 || upgrades.bu21;
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // Requires the current level to be a BaseDefenceLevel, because grid lookups, prices
            // and placement all go through Level.
            Level = Game.Level as BaseDefenceLevel;

            Main = new DisplayObject();
            AddChild(Main, true, true);

            BorderObj = new DisplayObject();
            // Fully transparent fill with a white outline, inset 10 px on every side from the UI
            // bounds and window height.
            Border = new RectangleShape(new Vector2f(Game.UIBounds.Width - 20, Game.Size.Y - 20))
            {
                FillColor = new Color(255, 255, 255, 0),
                OutlineThickness = 2,
                OutlineColor = new Color(255, 255, 255, 180),
                Position = new Vector2f(Game.UIBounds.Left + 10, 10)
            };

            BorderObj.AddChild(Border, true, true);

            AddChild(BorderObj, true, true);

            // The player index argument is -1 outside local multiplayer, which lets the prompt
            // show the shared control set.
            HelpSelect = new ControlTutorial(Game, Game.Config.PlayerControls[0].Control_ToggleWeapon, "", true, true, false, Game.LocalMultiplayer ? Player.PlayerNo : -1, false, Language.UI_HELP_BD_SELECT)
            {
                Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 40, (uint)Game.Size.Y - 35)
            };
            Main.AddChild(HelpSelect, true, true);
            Game.ControlTutorials.AddTutorial(HelpSelect);

            HelpPlace = new ControlTutorial(Game, Game.Config.PlayerControls[0].Control_Shoot, "", true, true, false, Game.LocalMultiplayer ? Player.PlayerNo : -1, false, Language.UI_HELP_BD_PLACE)
            {
                Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 310, (uint)Game.Size.Y - 35)
            };
            Main.AddChild(HelpPlace, true, true);
            Game.ControlTutorials.AddTutorial(HelpPlace);
            // Place and remove prompts start hidden; ShowHelpControl reveals them depending on
            // what the preview is over.
            HelpPlace.ToggleShow(false, false);

            HelpRemove = new ControlTutorial(Game, Game.Config.PlayerControls[0].Control_Attack, "", true, true, false, Game.LocalMultiplayer ? Player.PlayerNo : -1, false, Language.UI_HELP_BD_REMOVE)
            {
                Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 310, (uint)Game.Size.Y - 35)
            };
            Main.AddChild(HelpRemove, true, true);
            Game.ControlTutorials.AddTutorial(HelpRemove);
            HelpRemove.ToggleShow(false, false);

            if (Game.LocalMultiplayer)
            {
                // Player.GetColor takes a 1-based player number, hence PlayerNo + 1.
                Color color = Entities.Player.GetColor(Player.PlayerNo + 1);

                HelpSelect.InstructionLeft.Color = color;
                HelpPlace.InstructionLeft.Color = color;
                HelpRemove.InstructionLeft.Color = color;
            }

            // The border only shows when no other player is already in build mode. The prompts
            // move up 60 px for each player already in build mode, e.g. two players give Main.Y =
            // -120.
            SetUIVisible(Game.HUD.PlayersInBuildMode <= 0, Game.HUD.PlayersInBuildMode);

            // Without bu01 the block types are locked, so the survivor spawn is picked as the
            // starting item.
            if (!Player.GetPlayer().SaveData.BuildUpgrades.bu01)
                SelectedItem = ObjectSpawnType.Base_SurvivorSpawn;

            // SetGhostObject spawns the preview at its previous cell (0,0 on first use);
            // UpdateGhostObject then snaps it to the real target.
            SetGhostObject(SelectedItem);

            Level.ToggleGridDisplay(true);

            UpdateGhostObject();

            if (Player.UseController && (!Player.UseKeyboard || Player.AimedWithJoystickLast)) //use controller check
            {
                // Seeds the stick direction from the player's aim in degrees with Y negated.
                // AimAngle 90 gives (0, -1), which UpdateGhostObject turns back into 90° and a
                // cell two rows further along +Y.
                double angle = Utils.ToRadians(Player.AimAngle);
                AnalogAimAngle = new Vector2f((float)Math.Cos(angle), -(float)Math.Sin(angle));
            }
        }

        public override void SetupGraphics(bool recreated)
        {
            // Only on recreation (e.g. a resize) are the border and prompts laid out again, using
            // the same formulas as OnAdded.
            if (recreated)
            {
                Border.Size = new Vector2f(Game.UIBounds.Width - 20, Game.Size.Y - 20);
                Border.Position = new Vector2f(Game.UIBounds.Left + 10, 10);

                HelpSelect.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 40, (uint)Game.Size.Y - 35);
                HelpPlace.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 310, (uint)Game.Size.Y - 35);
                HelpRemove.Position = new Vector2f(Game.UIBounds.Left + Game.UIBounds.Width - 310, (uint)Game.Size.Y - 35);
            }
        }

        /// <summary>
        /// pos is the number of players already in build mode; each one shifts the prompts up by 60
        /// px.
        /// </summary>
        public void SetUIVisible(bool value, int pos = 0)
        {
            BorderObj.Visible = value;
            Main.Y = -60 * pos;
        }

        /// <summary>
        /// Types: 0 hides both prompts, 1 place, 2 remove, 3 move, 4 place and cancel, 5 place and
        /// remove, 6 remove and cancel. When both prompts show, the place prompt moves 200 px
        /// further left so the two don't overlap.
        /// </summary>
        public void ShowHelpControl(int type = 0)
        {
            bool place = false;
            bool remove = false;

            switch (type)
            {
                case 1: // only place
                    place = true;
                    HelpPlace.X = Game.UIBounds.Left + Game.UIBounds.Width - 310;
                    break;
                case 2: // only remove
                    HelpRemove.ChangeInstructionLeftText(Language.UI_HELP_BD_REMOVE);
                    remove = true;
                    break;
                case 3: // only move
                    HelpRemove.ChangeInstructionLeftText(Language.UI_HELP_BD_MOVE); // moving
                    remove = true;
                    break;
                case 4: // place & cancel
                    HelpRemove.ChangeInstructionLeftText(Language.UI_SET_CONTROLS_CANCEL);
                    place = true;
                    remove = true;
                    HelpPlace.X = Game.UIBounds.Left + Game.UIBounds.Width - 510;
                    break;
                case 5: // place & remove
                    HelpRemove.ChangeInstructionLeftText(Language.UI_HELP_BD_REMOVE); // removing
                    place = true;
                    remove = true;
                    HelpPlace.X = Game.UIBounds.Left + Game.UIBounds.Width - 510;
                    break;
                case 6: // remove & cancel
                    HelpRemove.ChangeInstructionLeftText(Language.UI_SET_CONTROLS_CANCEL);
                    remove = true;
                    break;
            }

            // The second argument is true only when exactly one prompt is visible and the place
            // prompt is not at its shifted-left position. Types 0, 2, 3 and 6 leave HelpPlace.X as
            // the previous call set it.
            HelpPlace.ToggleShow(place, place ^ remove && HelpPlace.X != Game.UIBounds.Left + Game.UIBounds.Width - 510);
            HelpRemove.ToggleShow(remove, place ^ remove);
        }

        public void Close()
        {
            // A repeated call is ignored, so the cleanup below runs once.
            if (Closing) return;

            // An object being moved is released in place, which ends the move without relocating
            // it.
            if (MovingObject != null)
            {
                MovingObject.SetMoving(false);
                MovingObject = null;
            }

            Level.ToggleGridDisplay(false);
            RemoveGhostObject();

            RadialMenu?.Close();
            RadialMenu = null;

            // Actual removal waits for Update to fade Main to zero alpha.
            Closing = true;
        }
        
        /// <summary>
        /// Starts at 0 so the prompts fade in after the mode is added.
        /// </summary>
        float MainAlpha = 0;
        public override void Update(float dt)
        {
            base.Update(dt);

            // Eases toward 255 at rate 12 while open or toward 0 at rate 20 while closing. The
            // border outline trails by 75: MainAlpha 100 gives outline alpha 25, and anything at
            // or below 75 gives 0.
            if (Main != null && MainAlpha != (Closing ? 0 : 255))
            {
                MainAlpha = Utils.LinearInterpolate(MainAlpha, Closing ? 0 : 255, (Closing ? 20 : 12) * dt, true);
                Main.SetAlpha((byte)MainAlpha, true);
                Border.OutlineColor = new Color(Border.OutlineColor.R, Border.OutlineColor.G, Border.OutlineColor.B, (byte)Math.Max(MainAlpha - 75, 0));
            }

            // Once fully faded after Close, the mode detaches itself and skips the rest of the
            // frame.
            if (Closing && MainAlpha == 0)
            {
                Parent?.RemoveChild(this, false, true);
                return;
            }

            // A hold longer than 0.2 s opens the radial menu; a shorter press is handled in
            // Controls on release as a quick toggle.
            if (RadialMenuButtonDown && RadialMenu == null)
            {
                RadialMenuHoldValue += dt;
                if (RadialMenuHoldValue > 0.2f)
                {
                    if (RadialMenu == null)
                        SetupRadialMenu();

                    // Highlights the current item; the menu is attached to the GUI layer only
                    // once.
                    RadialMenu.SelectItem(SelectedItem);
                    if (RadialMenu.Parent == null)
                        Game.Layer_GUI.AddChild(RadialMenu, true, true);

                    SetGhostObjectVisible(false);

                    // With an active controller the character is frozen and stops shooting and
                    // attacking while the menu is open.
                    if (Player.UseController && (Game.TouchedJoystickLast || !Player.UseKeyboard))
                    {
                        Player.CanMove = false;
                        Player.StopMoving();
                        Player.StopAttacking();
                        Player.Shoot = false;
                    }
                }
            }

            UpdateGhostObject();
        }

        /// <summary>
        /// Works out the target cell, clamps it into the grid, moves the preview there, colors it
        /// white or red, and picks the help prompts.
        /// </summary>
        private void UpdateGhostObject()
        {
            if (GhostObject == null || Game.Level == null) return;

            if (Player.UseController && (!Player.UseKeyboard || Player.AimedWithJoystickLast)) //use controller check
            {
                GamePadState gamepadState = GamePad.GetState((PlayerIndex)Player.JoystickId(), GamePadDeadZone.Circular);

                // Small stick deflections (0.4 or less on both axes) keep the previous direction,
                // so the preview does not jump back when the stick is released.
                if (Math.Abs(gamepadState.ThumbSticks.Right.X) > 0.4f || Math.Abs(gamepadState.ThumbSticks.Right.Y) > 0.4f)
                    AnalogAimAngle = new Vector2f(gamepadState.ThumbSticks.Right.X, gamepadState.ThumbSticks.Right.Y);

                Vector2i playerGridPos = Level.PosToGridPos(Player.Position);
                // Y is negated so that pushing the stick up moves toward lower grid rows.
                double angle = Math.Atan2(-AnalogAimAngle.Y, AnalogAimAngle.X);
                // The preview sits two cells from the player's cell. With the stick at (1, 0) the
                // angle is 0, giving (px+2, py); at (0.7, 0.7) it gives round(1.41), round(-1.41),
                // i.e. (px+1, py-1).
                Vector2f multi = new Vector2f(2, 2);

                // Two-cell objects extend toward +X or +Y from their cell. When aiming the other
                // way, the reach becomes 3, so the nearest occupied cell stays two cells away from
                // the player.
                if (SelectedItem == ObjectSpawnType.Base_Block2x1 && AnalogAimAngle.X < 0)
                    multi.X++;
                if (SelectedItem == ObjectSpawnType.Base_Block1x2 && AnalogAimAngle.Y > 0)
                    multi.Y++;

                CurrentGridPos = new Vector2i((int)Math.Round(playerGridPos.X + (float)Math.Cos(angle) * multi.X), (int)Math.Round(playerGridPos.Y + (float)Math.Sin(angle) * multi.Y));
            }
            else if (Player.UseKeyboard)
                CurrentGridPos = Level.PosToGridPos(Game.MousePos.X - Game.Camera.X, Game.MousePos.Y - Game.Camera.Y);

            // Negative values clamp to 0. Two-wide objects stop one column early so their second
            // column fits: with GridCount.X 20, an X of 19 becomes 18.
            if (CurrentGridPos.X <= -1)
                CurrentGridPos.X = 0;
            else if (GhostObject.GridSize.X == 2 && CurrentGridPos.X + 1 >= Level.GridCount.X)
                CurrentGridPos.X = Level.GridCount.X - 2;
            else if (CurrentGridPos.X >= Level.GridCount.X)
                CurrentGridPos.X = Level.GridCount.X - 1;

            if (CurrentGridPos.Y <= -1)
                CurrentGridPos.Y = 0;
            else if (GhostObject.GridSize.Y == 2 && CurrentGridPos.Y + 1 >= Level.GridCount.Y)
                CurrentGridPos.Y = Level.GridCount.Y - 2;
            else if (CurrentGridPos.Y >= Level.GridCount.Y)
                CurrentGridPos.Y = Level.GridCount.Y - 1;

            // The preview only moves on a change; the connected part always follows one row below.
            if (GhostObject.GridPos != CurrentGridPos)
            {
                GhostObject.GridPos = CurrentGridPos;
                if (GhostObject2 != null) GhostObject2.GridPos = new Vector2i(CurrentGridPos.X, CurrentGridPos.Y + 1);
            }

            // Standing on the moving object's own cell counts as blocked, as does any cell
            // GhostObjectOverObject rejects.
            bool overObj = (MovingObject != null && GhostObject.GridPos == MovingObject.GridPos) || GhostObjectOverObject();

            // Red when blocked, or, when not moving, when the base price is unaffordable (the
            // count-based surcharge is not applied here), the survivor limit is reached (4 with
            // bu19, else 2), or a shop already exists.
            if (overObj || (MovingObject == null && (Player.GetPlayer().Materials < GetPrice(SelectedItem, Player.GetPlayer()) || (SelectedItem == ObjectSpawnType.Base_SurvivorSpawn && Game.AISurvivorCount >= (Player.GetPlayer().SaveData.BuildUpgrades.bu19 ? 4 : 2)) || (SelectedItem == ObjectSpawnType.Base_Shop && Level.ShopCount > 0))))
            {
                if (overObj)
                {
                    // On the moved object's own cell this shows place & remove, except for a
                    // survivor spawn, which shows remove & cancel. Over objects of types below
                    // Base_Block1x1 nothing is shown. Otherwise it shows move for movable objects
                    // and remove for the rest, including empty but blocked cells.
                    if (MovingObject != null)
                        ShowHelpControl((GhostObject.GridPos == MovingObject.GridPos && MovingObject.SpawnType != ObjectSpawnType.Base_SurvivorSpawn) ? 5 : 6);
                    else if (Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y] != null && Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y].SpawnType < ObjectSpawnType.Base_Block1x1)
                        ShowHelpControl();
                    else
                        ShowHelpControl((Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y] != null && Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y].GridMovable) ? 3 : 2);
                }
                else
                    ShowHelpControl();

                GhostObject.SetColor(new Color(255, 0, 0, 180));
                if (GhostObject2 != null) GhostObject2.SetColor(new Color(255, 0, 0, 180));

                // The red preview is raised above the object it overlaps, once per newly blocked
                // cell.
                if (!OverObject || GhostObject.GridPos != OverObjectPos)
                {
                    if (!OverObject) OverObject = true;
                    Game.Layer_Objects.MoveChildToTop(GhostObject);
                    Game.Layer_Objects.MoveChildToTop(GhostObject2);
                    OverObjectPos = GhostObject.GridPos;
                }
            }
            else
            {
                // Placement possible: a new object shows place only, and a move shows place &
                // cancel.
                ShowHelpControl(MovingObject == null ? 1 : 4);

                GhostObject.SetColor(new Color(255, 255, 255, 180));
                if (GhostObject2 != null) GhostObject2.SetColor(new Color(255, 255, 255, 180));
                OverObject = false;
            }
        }

        public void Controls(object key, bool value)
        {
            // Input is ignored without a build animation, or once the place animation is more than
            // a quarter done.
            if (Player?.BuildModeAnim == null || Player.BuildModeAnim.PlaceAnimProgress > 0.25f) return;

            // Recomputed on every key event, so it is true only for a toggle-weapon event while
            // allowed. Any other key event clears it and pauses the hold timer in Update.
            RadialMenuButtonDown = CanBuildMoreThanOneObject && Player.BuildModeAnim.PlacedObject && Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? Player.PlayerNo : 0].Control_ToggleWeapon) && !Player.DoingAction(); // toggle weapon

            // On release of the toggle button, an open radial menu applies its selection;
            // otherwise the press acts as a quick toggle.
            if (RadialMenuButtonDown && !value)
            {
                if (RadialMenu != null && MovingObject == null)
                {
                    ObjectSpawnType selected = RadialMenu.CurrentSelection();
                    if (selected != ObjectSpawnType.Base_None)
                    {
                        // The menu lists only Base_Block1x2 for blocks, so choosing it again while
                        // it is selected rotates to the 2x1 block.
                        if (selected == ObjectSpawnType.Base_Block1x2 && SelectedItem == ObjectSpawnType.Base_Block1x2)
                            selected = ObjectSpawnType.Base_Block2x1;

                        if (SelectedItem != selected)
                        {
                            SelectedItem = selected;
                            SetGhostObject(SelectedItem);
                            Audio.PlayRandomSound(Assets.Sounds_Woosh2, minPitch: 0.2f, maxPitch: 1.5f); //woosh sound
                        }
                    }

                    // The menu is closed on release even when nothing was selected, and the
                    // preview shown again.
                    RadialMenu.Close();
                    RadialMenu = null;

                    SetGhostObjectVisible(true);
                }
                else
                {
                    // Quick tap: swap between the two block orientations, or mirror a survivor
                    // spawn or dummy preview.
                    if (SelectedItem == ObjectSpawnType.Base_Block1x2)
                    {
                        SelectedItem = ObjectSpawnType.Base_Block2x1;
                        SetGhostObject(SelectedItem);
                        Audio.PlayRandomSound(Assets.Sounds_Woosh2, minPitch: 0.2f, maxPitch: 1.5f); //woosh sound
                    }
                    else if (SelectedItem == ObjectSpawnType.Base_Block2x1)
                    {
                        SelectedItem = ObjectSpawnType.Base_Block1x2;
                        SetGhostObject(SelectedItem);
                        Audio.PlayRandomSound(Assets.Sounds_Woosh2, minPitch: 0.2f, maxPitch: 1.5f); //woosh sound
                    }
                    else if (SelectedItem == ObjectSpawnType.Base_SurvivorSpawn || SelectedItem == ObjectSpawnType.Base_Dummy)
                    {
                        ((dynamic)GhostObject).Sprite.ScaleX = -((dynamic)GhostObject).Sprite.ScaleX;
                        Audio.PlayRandomSound(Assets.Sounds_Woosh2, minPitch: 0.2f, maxPitch: 1.5f);
                    }
                }

                // Resetting both values means the next press starts a fresh 0.2 s hold.
                RadialMenuHoldValue = 0;
                RadialMenuButtonDown = false;
            }

            if (MovingObject != null) //you can still open the radial menu when moving an object, but you just would want it to stopp once you open it.
                RadialMenuButtonDown = false;

            // Everything below acts only on key release and never while the radial menu is open.
            if (value || RadialMenu != null) return; //return for everything else, just because that keeps the code a bit nicer to read

            // The checks run in order: cancel a move onto the object's own cell, reject a blocked
            // cell, check limits and price for a new object, then record the cell and start the
            // place animation.
            if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? Player.PlayerNo : 0].Control_Shoot)) // build, shoot
            {
                // A survivor spawn on its own cell only cancels when its facing is unchanged; if
                // it was mirrored, the move goes ahead and applies the new facing.
                if (MovingObject != null && GhostObject.GridPos == MovingObject.GridPos && (MovingObject.SpawnType != ObjectSpawnType.Base_SurvivorSpawn || ((dynamic)MovingObject).Sprite.ScaleX == ((dynamic)GhostObject).Sprite.ScaleX))
                {
                    MovingObject.SetMoving(false);
                    MovingObject = null;
                    return; //cancel move
                }
                else if ((MovingObject == null || MovingObject.SpawnType != ObjectSpawnType.Base_SurvivorSpawn || GhostObject.GridPos != MovingObject.GridPos) && GhostObjectOverObject())
                {
                    Audio.PlaySound("gui/SFX_MenuNegative.ogg", 0, 2, 0.08f, 0.6f);
                    return; //there's a obj in the way
                }
                else if (MovingObject == null)
                {
                    int maxSurvivors = Player.GetPlayer().SaveData.BuildUpgrades.bu19 ? 4 : 2;
                    // && binds tighter than ||, so this rejects either a survivor spawn over the
                    // limit or any shop while one exists.
                    if (SelectedItem == ObjectSpawnType.Base_SurvivorSpawn && Game.AISurvivorCount >= maxSurvivors || (SelectedItem == ObjectSpawnType.Base_Shop && Level.ShopCount > 0))
                    {
                        Audio.PlaySound("gui/SFX_MenuNegative.ogg", 0, 2, 0.08f, 0.6f);

                        string message;
                        if (SelectedItem != ObjectSpawnType.Base_Shop)
                            message = $"{Game.AISurvivorCount}/{maxSurvivors}";
                        else
                            message = "1/1";

                        // Floating text shows the count against the limit, e.g. "2/2" survivors or
                        // "1/1" for the shop.
                        TextParticle tp = new TextParticle(Game, message, GhostObject.Y + 10, -250, Utils.RandomInt(-25, 25), 500, "", default(Color), new Color(255, 100, 100)); //less processing cost with filllcolor and outlinecolor instaed of color

                        tp.Position = new Vector2f(GhostObject.X + 35, tp.GroundY);
                        tp.GravityMod = 0.25f;

                        AnimatedSprite mats = Graphics.GetAnimatedSprite(Game, @"gui/icon/build.xml");
                        mats.GotoAndStop((SelectedItem != ObjectSpawnType.Base_Shop) ? 3 : 9);
                        mats.SetScale(0.5f);
                        mats.Position = tp.Text.Position + new Vector2f(-18, tp.Text.GetLocalBounds().Height / 2);
                        mats.SetAlpha(220);
                        tp.Model.AddChild(mats);

                        Game.Layer_OtherAbove.AddChild(tp, true, true);
                        return; //can't spawn survivor, too many
                    }

                    // The real price includes the surcharge for objects of this type already in
                    // the level.
                    int currentPrice = GetPrice(SelectedItem, Player.GetPlayer(), Level.GetSpawnAmount(SelectedItem));

                    if (Player.GetPlayer().Materials < currentPrice)
                    {
                        Audio.PlaySound("gui/SFX_MenuNegative.ogg", 0, 2, 0.08f, 0.6f);

                        // Floating text shows materials held against the price, e.g. "40/100".
                        TextParticle tp = new TextParticle(Game, $"{Player.GetPlayer().Materials}/{currentPrice}", GhostObject.Y + 10, -250, Utils.RandomInt(-25, 25), 500, "", default(Color), new Color(255, 100, 100)); //less processing cost with filllcolor and outlinecolor instaed of color

                        tp.Position = new Vector2f(GhostObject.X + 35, tp.GroundY);
                        tp.GravityMod = 0.25f;

                        AnimatedSprite mats = Graphics.GetAnimatedSprite(Game, @"object/pickup/mats.xml");
                        mats.Position = tp.Text.Position + new Vector2f(-18, tp.Text.GetLocalBounds().Height / 2);
                        mats.SetAlpha(220);
                        tp.Model.AddChild(mats);

                        Game.Layer_OtherAbove.AddChild(tp, true, true);
                        return; // can't buy it
                    }
                }

                // Only the cell is stored here; PlaceObject uses it when the place animation calls
                // for it.
                PlaceGridPos = GhostObject.GridPos;
                Player.BuildModeAnim.StartPlacingObject();
            }
            else if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? Player.PlayerNo : 0].Control_Attack)) // cancel, remove
            {
                // When moving: on the object's own cell (not a survivor spawn) the object is
                // removed, anywhere else the move is cancelled. ManuallyRemove returning false
                // plays the negative sound.
                if (MovingObject != null)
                {
                    if (GhostObject.GridPos == MovingObject.GridPos && MovingObject.SpawnType != ObjectSpawnType.Base_SurvivorSpawn)
                    {
                        MovingObject.SetMoving(false);
                        bool removed = MovingObject.ManuallyRemove();
                        if (!removed)
                            Audio.PlaySound("gui/SFX_MenuNegative.ogg", 0, 2, 0.08f, 0.6f);
                    }
                    else
                    {
                        MovingObject.SetMoving(false);
                        MovingObject = null;
                    }
                    // Cleared on both paths, so after this control the move is always over.
                    MovingObject = null;
                }
                else if (Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y] != null && Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y].SpawnType >= ObjectSpawnType.Base_Block1x1)
                {
                    if (Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y].GridMovable)
                    {
                        // Picking up makes the preview the same type as the object, and a survivor
                        // spawn copies its facing, so an unchanged drop counts as a cancel.
                        SelectedItem = Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y].SpawnType;
                        SetGhostObject(SelectedItem);
                        MovingObject = Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y];
                        MovingObject.SetMoving(true);

                        if (SelectedItem == ObjectSpawnType.Base_SurvivorSpawn)
                            ((BaseSurvivorSpawn)GhostObject).Sprite.ScaleX = ((BaseSurvivorSpawn)MovingObject).Sprite.ScaleX;
                    }
                    else
                    {
                        bool removed = Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y].ManuallyRemove();
                        if (!removed)
                            Audio.PlaySound("gui/SFX_MenuNegative.ogg", 0, 2, 0.08f, 0.6f);
                    }
                }
            }

            else if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? Player.PlayerNo : 0].Control_ItemLeft))
            {
                // Cycling is blocked while moving, during an action, or before the build animation
                // has placed its object.
                if (MovingObject != null || Player.DoingAction() || !Player.BuildModeAnim.PlacedObject) return;
                BuildUpgrades upgrades = Player.GetPlayer()?.SaveData?.BuildUpgrades;
                if (upgrades == null) return;

                // Steps back through the range Base_Block1x1..Base_Dummy, wrapping from the first
                // to Base_Dummy, until an unlocked type is reached.
                do
                {
                    if (SelectedItem > ObjectSpawnType.Base_Block1x1)
                        SelectedItem--;
                    else
                        SelectedItem = ObjectSpawnType.Base_Dummy;
                } while (!HasObjectUnlocked(upgrades, SelectedItem));

                SetGhostObject(SelectedItem);
            }
            else if (Config.IsControl(key, Game.Config.PlayerControls[Game.LocalMultiplayer ? Player.PlayerNo : 0].Control_ItemRight))
            {
                if (MovingObject != null || Player.DoingAction() || !Player.BuildModeAnim.PlacedObject) return;
                BuildUpgrades upgrades = Player.GetPlayer()?.SaveData?.BuildUpgrades;
                if (upgrades == null) return;

                // Same as ItemLeft in the forward direction, wrapping from Base_Dummy to
                // Base_Block1x1.
                do
                {
                    if (SelectedItem < ObjectSpawnType.Base_Dummy)
                        SelectedItem++;
                    else
                        SelectedItem = ObjectSpawnType.Base_Block1x1;
                } while (!HasObjectUnlocked(upgrades, SelectedItem));

                SetGhostObject(SelectedItem);
            }
        }

        /// <summary>
        /// Finishes a placement at PlaceGridPos. The server applies it to the level and deducts
        /// materials; a client sends network event 56 (new object) or 57 (move) with the values
        /// narrowed to byte and short.
        /// </summary>
        public void PlaceObject()
        {
            AnimatedSprite weapon = Player.Model.Anim.GetNode("armfront").GetNode("block", true);

            // -1 means the preview model is not an AnimatedSprite.
            int frame = ((GhostObject.Model as AnimatedSprite) != null) ? ((AnimatedSprite)GhostObject.Model).CurrentFrame : -1;

            // Only dummies and survivor spawns carry a facing flag, taken from a mirrored sprite
            // (ScaleX == -1).
            bool flip = (GhostObject.SpawnType == ObjectSpawnType.Base_Dummy || GhostObject.SpawnType == ObjectSpawnType.Base_SurvivorSpawn) && ((dynamic)GhostObject).Sprite != null && ((dynamic)GhostObject).Sprite.ScaleX == -1;

            // Screen position of the block held on the player's front arm; (-1, -1) when that node
            // is missing.
            SFML.System.Vector2f objPos = (weapon == null) ? new SFML.System.Vector2f(-1, -1) : weapon.GlobalPosition() - Game.Camera.Position;

            // Facing left subtracts 180 from the aim angle: ScaleX -1 with AimAngle 200 gives 20.
            float rupAngle = (Player.ScaleX > 0) ? Player.AimAngle : Player.AimAngle - 180;
            
            if (MovingObject != null) // if it's moving to another grid, don't create a new one
            {
                if (Game.IsServer)
                {
                    MovingObject.GridMove(PlaceGridPos, flip, objPos, rupAngle);
                    MovingObject = null;
                }
                else
                {
                    // The flip flag is sent only for survivor spawns; other moved objects always
                    // send false.
                    Player.NetworkObjectEvent(57, (short)MovingObject.NetworkID, (byte)PlaceGridPos.X, (byte)PlaceGridPos.Y, MovingObject is BaseSurvivorSpawn ? ((dynamic)GhostObject).Sprite.ScaleX == -1 : false, (short)objPos.X, (short)objPos.Y, (short)rupAngle);
                    MovingObject = null;
                }
            }
            else // put down the object
            {
                // Worked out before placing, so the count-based surcharge does not include the
                // object about to be placed.
                int price = GetPrice(SelectedItem, Player.GetPlayer(), Level.GetSpawnAmount(SelectedItem));

                if (Game.IsServer)
                {
                    Level.PlaceObject(SelectedItem, PlaceGridPos, frame, flip, objPos, rupAngle);
                    Player.GetPlayer().MaterialsDec(price);
                    Game.HUD?.UpdatePlayersMaterials(Player.PlayerNo);
                }
                else
                {
                    Player.NetworkObjectEvent(56, (byte)GhostObject.SpawnType, (byte)PlaceGridPos.X, (byte)PlaceGridPos.Y, (byte)GhostObject.GridSize.X, (byte)GhostObject.GridSize.Y, (byte)frame, flip, (short)objPos.X, (short)objPos.Y, (short)rupAngle, (byte)(Game.ClientNo + 1), (short)price);
                }

                // After placing a block, a new random variant frame is picked (frame 0 is the main
                // cube). The animation is only notified when the frame actually changes.
                if (SelectedItem <= ObjectSpawnType.Base_Block2x1)
                {
                    int currentFrame = Utils.RandomInt(1, 3); // 0 = main cube
                    if (Player.BuildModeAnim.CurrentObjFrame != currentFrame)
                    {
                        UpdateGhostObjectFrame(currentFrame);
                        Player.BuildModeAnim.ChangedObj();
                    }
                }
            }
        }

        /// <summary>
        /// With bu02 and a player given, block types cost 2. Otherwise the base price from
        /// BuildPrices, plus a surcharge per object of that type already present, capped at 1000.
        /// Two existing survivor spawns add 500; a TNT crate adds 25 each.
        /// </summary>
        public static int GetPrice(ObjectSpawnType type, Entities.Player player = null, int currentAmount = 0)
        {
            if (player != null && player.SaveData.BuildUpgrades.bu02 && type <= ObjectSpawnType.Base_Block2x1)
                return 2;

            // The cast maps the enum to a list index, so types below Base_Block1x1 have no price
            // entry.
            int price = BuildPrices[(int)type - (int)ObjectSpawnType.Base_Block1x1];

            if (currentAmount > 0)
            {
                switch (type)
                {
                    case ObjectSpawnType.Base_SurvivorSpawn:
                        price = Math.Min(price + 250 * currentAmount, 1000);
                        break;
                    case ObjectSpawnType.Base_FoodCrate:
                        price = Math.Min(price + 100 * currentAmount, 1000);
                        break;
                    case ObjectSpawnType.Base_TNTCrate:
                        price = Math.Min(price + 25 * currentAmount, 1000);
                        break;
                    case ObjectSpawnType.Base_TNTCrateEnforced:
                        price = Math.Min(price + 100 * currentAmount, 1000);
                        break;
                    case ObjectSpawnType.Base_WeaponRack:
                        price = Math.Min(price + 250 * currentAmount, 1000);
                        break;
                }
            }

            return price;
        }

        /// <summary>
        /// Replaces the preview with a fresh ghost of SelectedItem at the old preview's cell.
        /// Callers pass SelectedItem as type, which also sets the animation's object index.
        /// </summary>
        public void SetGhostObject(ObjectSpawnType type)
        {
            // The old cell is kept so switching types doesn't move the preview back to (0,0).
            Vector2i prevPos = (GhostObject == null) ? new Vector2i() : GhostObject.GridPos;

            GhostObject?.Parent?.RemoveChild(GhostObject, false, true);
            GhostObject2?.Parent?.RemoveChild(GhostObject2, false, true);

            GhostObject = null;
            GhostObject2 = null;

            GhostObject = Level.SpawnBaseObject(SelectedItem, prevPos, true);
            // The preview ignores collisions, is flagged Ghost and drawn at alpha 180; its
            // connected part gets the same treatment.
            GhostObject.IgnoreAllCollision = true;
            GhostObject.Ghost = true;
            GhostObject.SetAlpha(180);

            //set ghostObject 2
            if (GhostObject.ConnectedObject != null)
            {
                GhostObject2 = GhostObject.ConnectedObject;
                GhostObject2.IgnoreAllCollision = true;
                GhostObject2.Ghost = true;
                GhostObject2.SetAlpha(180);
            }

            // Same offset indexing as BuildPrices: Base_Block1x1 gives 0.
            Player.BuildModeAnim.CurrentObj = type - ObjectSpawnType.Base_Block1x1;

            // Blocks get a random variant frame; other objects use frame 1.
            if (type <= ObjectSpawnType.Base_Block2x1)
                UpdateGhostObjectFrame(Utils.RandomInt(1, 3));
            else
                UpdateGhostObjectFrame(1);

            // For the reinforced TNT crate, only the animation's frame is forced to 2; the preview
            // model stays at frame 1.
            if (type == ObjectSpawnType.Base_TNTCrateEnforced) Player.BuildModeAnim.CurrentObjFrame = 2;

            // Called last, after the object index and frame are set.
            Player.BuildModeAnim.ChangedObj();
        }

        private void RemoveGhostObject()
        {
            // The GhostObject null check covers both parts; GhostObject2 only exists alongside
            // GhostObject.
            if (GhostObject == null) return;

            GhostObject.Parent?.RemoveChild(GhostObject, false, true);
            GhostObject = null;

            GhostObject2?.Parent?.RemoveChild(GhostObject2, false, true);
            GhostObject2 = null;
        }

        private void UpdateGhostObjectFrame(int frame)
        {
            // Previews whose model is not an AnimatedSprite keep their frame, and the animation's
            // frame is left unchanged.
            if (GhostObject == null || !(GhostObject.Model is AnimatedSprite)) return;

            ((AnimatedSprite)GhostObject.Model).GotoAndStop(frame);
            if (GhostObject2 != null)
                GhostObject2.Model.GotoAndStop(frame);

            Player.BuildModeAnim.CurrentObjFrame = frame;
        }

        public void SetGhostObjectVisible(bool value)
        {
            if (GhostObject == null) return;

            GhostObject.Visible = value;
            if (GhostObject2 != null)
                GhostObject2.Visible = value;
        }

        /// <summary>
        /// Returns true when the preview's cell is out of bounds or occupied (including a two-cell
        /// object's extra cells), when another local player's moving object overlaps it, or, for
        /// anything but mud floor, when a character stands in it.
        /// </summary>
        public bool GhostObjectOverObject()
        {
            if (Level == null)
                return false;

            // if grid currently newObject is on is outside the grid or has an object on it
            if (
                !(GhostObject.GridPos.X >= 0 && GhostObject.GridPos.Y >= 0 && GhostObject.GridPos.X < Level.Grid.Count && GhostObject.GridPos.Y < Level.Grid[0].Count && Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y] == null) ||
                (GhostObject.GridSize.X > 1 && Level.Grid[GhostObject.GridPos.X + 1][GhostObject.GridPos.Y] != null) || (GhostObject.GridSize.Y > 1 && Level.Grid[GhostObject.GridPos.X][GhostObject.GridPos.Y + 1] != null) || (GhostObject.GridSize.X > 1 && GhostObject.GridSize.Y > 1 && Level.Grid[GhostObject.GridPos.X + 1][GhostObject.GridPos.Y + 1] != null)
            )
                return true;

            // if other moving objects are currently on that grid space and they aren't the original object?
            if (Game.LocalMultiplayer)
                for (int i = 0; i < Game.HUD.BuildMode.Count; i++)
                    if (Game.HUD.BuildMode[i]?.MovingObject != null && Game.HUD.BuildMode[i].MovingObject.InGridSpace(GhostObject.GridPos, GhostObject.GridSize))
                        return true;

            // if players are in the same grid space (only with floors atm)
            if (GhostObject.SpawnType != ObjectSpawnType.Base_MudFloor)
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    // Each character is sampled 25 px to the right and left of its position, so
                    // one straddling a cell border blocks both cells. The diagonal cell of a 2x2
                    // is not checked here.
                    if (Game.Players[i]?.Character == null)
                        continue;

                    for (int j = 0; j < 2; j++)
                    {
                        Vector2i playerGridPos = Level.PosToGridPos(Game.Players[i].Character.Position + new Vector2f((j == 0) ? 25 : -25, 0));
                        if (playerGridPos == GhostObject.GridPos || (GhostObject.GridSize.X > 1 && playerGridPos == new Vector2i(GhostObject.GridPos.X + 1, GhostObject.GridPos.Y)) || (GhostObject.GridSize.Y > 1 && playerGridPos == new Vector2i(GhostObject.GridPos.X, GhostObject.GridPos.Y + 1)))
                            return true;
                    }
                }

            return false;
        }

        /// <summary>
        /// Fills the menu with unlocked types only, listing blocks once as Base_Block1x2. The
        /// survivor spawn is left out at 4 or more AI survivors whatever bu19 says, and the shop
        /// once one exists.
        /// </summary>
        private void SetupRadialMenu()
        {
            if (RadialMenu != null) return;

            RadialMenu = new RadialMenu(Game, Player);

            List<ObjectSpawnType> items = new List<ObjectSpawnType>();
            BuildUpgrades upgrades = Player.GetPlayer().SaveData.BuildUpgrades;
            if (upgrades.bu01)
            {
                items.Add(ObjectSpawnType.Base_Block1x1);
                items.Add(ObjectSpawnType.Base_Block1x2);
            }
            if (upgrades.bu16 && Game.AISurvivorCount < 4) items.Add(ObjectSpawnType.Base_SurvivorSpawn);
            if (upgrades.bu21) items.Add(ObjectSpawnType.Base_Dummy);
            if (upgrades.bu03) items.Add(ObjectSpawnType.Base_MudFloor);
            if (upgrades.bu11) items.Add(ObjectSpawnType.Base_FoodCrate);
            if (upgrades.bu13) items.Add(ObjectSpawnType.Base_TNTCrate);
            if (upgrades.bu15) items.Add(ObjectSpawnType.Base_TNTCrateEnforced);
            if (upgrades.bu05) items.Add(ObjectSpawnType.Base_WeaponRack);
            if (upgrades.bu10 && !(Level.ShopCount > 0)) items.Add(ObjectSpawnType.Base_Shop);

            RadialMenu.SetItems(items);
        }

        /// <summary>
        /// Maps each buildable type to the upgrade flag that unlocks it; all three block shapes
        /// share bu01, and any unlisted type counts as locked.
        /// </summary>
        public bool HasObjectUnlocked(BuildUpgrades upgrades, ObjectSpawnType type)
        {
            switch (type)
            {
                case ObjectSpawnType.Base_Block1x1:
                case ObjectSpawnType.Base_Block1x2:
                case ObjectSpawnType.Base_Block2x1:
                    return upgrades.bu01;
                case ObjectSpawnType.Base_SurvivorSpawn:
                    return upgrades.bu16;
                case ObjectSpawnType.Base_Dummy:
                    return upgrades.bu21;
                case ObjectSpawnType.Base_MudFloor:
                    return upgrades.bu03;
                case ObjectSpawnType.Base_FoodCrate:
                    return upgrades.bu11;
                case ObjectSpawnType.Base_TNTCrate:
                    return upgrades.bu13;
                case ObjectSpawnType.Base_TNTCrateEnforced:
                    return upgrades.bu15;
                case ObjectSpawnType.Base_WeaponRack:
                    return upgrades.bu05;
                case ObjectSpawnType.Base_Shop:
                    return upgrades.bu10;
            }

            return false;
        }
    }
}
