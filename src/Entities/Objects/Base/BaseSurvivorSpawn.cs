/*
 * Runs a placeable base object that creates an AI survivor, tracks it, shows its health and name,
 * and revives it over time. The constructor rolls a random appearance into SaveData. OnPlaced then
 * calls SpawnSurvivor, which builds the survivor on the server from that data and sets up the
 * heart and name overlays. Update keeps those overlays above the survivor and runs the revive
 * countdown while it is dead. GetInfo and LoadInfo convert between SaveData and SurvivorInfo;
 * network spawn packing and the character customiser opened by alt-activation both go through
 * them.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using Lidgren.Network;

using TALBETRA.Display;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.AI;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using TALBETRA.Levels;

namespace TALBETRA.Entities.Objects.Base
{
    class BaseSurvivorSpawn : BaseObject
    {
        /// <summary>
        /// Null until SpawnSurvivor runs on the server, and cleared again in OnRemoved; most UI
        /// methods dereference it without a check.
        /// </summary>
        public BaseSurvivor Survivor;
        /// <summary>
        /// Source of appearance, hearts, health and loadout for the survivor; it is replaced
        /// wholesale by LoadInfo and handed by reference to the survivor and the customiser.
        /// </summary>
        public SaveData SaveData;
        TextOutlined Text;
        /// <summary>
        /// Holder for Sprite that is moved between Model (ghost and initial build-mode display) and
        /// Game.Layer_Objects, depending on build mode.
        /// </summary>
        DisplayObject SpriteObj;
        /// <summary>
        /// Its ScaleX also records facing: -1 means flipped, read by SpawnSurvivor and saved by
        /// GetInfo.
        /// </summary>
        public AnimatedSprite Sprite;
        public CharacterCustomiser EditorUI;
        public HealthHearts HealthUI;
        /// <summary>
        /// Last survivor position the overlays were laid out for, so Update only repositions them
        /// after the survivor moves.
        /// </summary>
        public Vector2f HealthUILastPos = new Vector2f();

        public TextOutlined ReviveTimerText;
        /// <summary>
        /// Length of a full revive countdown in seconds; zero makes StartReviveTimer do nothing.
        /// </summary>
        public float ReviveTime = 60;
        /// <summary>
        /// Seconds left on the revive countdown; zero means no countdown is running.
        /// </summary>
        public float ReviveTimer = 0;
        public float RevivingHealth = 0;

        public BaseSurvivorSpawn(Game Game) : base(Game)
        {
            SpawnType = ObjectSpawnType.Base_SurvivorSpawn;
            FloorObject = true;
            CanTakeDamage = false;

            IgnoreAllCollision = true;
            OnlyVisibleInBuildMode = true;
            GridMovable = true;
            HideWhenMoving = true;


            // Model stuff
            Model = new DisplayObject();
            AddChild(Model);

            // Translucent blue footprint shown only while Model is visible, that is in build mode
            // or as a ghost.
            var cs = GetConvexShape(new Vector2f());
            cs.FillColor = new Color(120, 120, 255, 120);
            Model.AddChild(cs);

            Model.Visible = false;

            SpriteObj = new DisplayObject();

            Sprite = Graphics.GetAnimatedSprite(Game, "object/building/survivorSpawn.xml", true, true);
            // The same (20, 25) offset places the survivor and its AI base position, so the three
            // must stay in step.
            Sprite.Position = new Vector2f(20, 25); // Account for shade
            Sprite.SetAlpha(150, colorChildren: true);
            SpriteObj.AddChild(Sprite);

            var s = Graphics.GetAnimatedSprite(Game, "effect/shadow.xml", true, true);
            s.SetScale(0.077f, 0.052f);
            s.Position = new Vector2f(6.6f, 3.48f);
            // Inserting at index 0 puts the shadow behind the building sprite.
            Sprite.AddChildAt(s, 0);

            bool female = Utils.RandomInt(0, 1) == 0;
            // Female heads and bodies are offset by 20, so a roll of 3 gives body 3 for a male and
            // 23 for a female.
            int body = Utils.RandomInt(1, 7) + (female ? 20 : 0);

            var bc = new Color(255, 255, 255);

            // Only colourable bodies get a random tint; any other body keeps the white colour set
            // above.
            if (Rupert.BodyIsColourable(body))
            {
                var cols = new List<Color>()
                {
                    new Color(226, 215, 183),
                    new Color(95, 122, 152),
                    new Color(131, 96, 55),
                    new Color(102, 80, 61),
                    new Color(213, 99, 74),
                    new Color(189, 189, 189),
                    new Color(120, 119, 210),
                    new Color(255, 211, 88)
                };

                // The upper bound is Count - 1, so the roll indexes one of the eight colours.
                bc = cols[Utils.RandomInt(0, cols.Count - 1)];
            }

            // Default survivor: no hat or facewear, white accessory colours, three hearts and
            // sidearm ID 1. Each heart is worth 20000 health, the same factor LoadInfo uses for
            // HealthMax, so 3 * 20000 starts it at full health.
            SaveData = new SaveData
            {
                CharacterName = Language.RandomSuvivorName(female),
                Female = female,

                Head = Utils.RandomInt(1, 10) + (female ? 20 : 0),
                Hair = Utils.RandomInt(1, 14),
                Hat = 0,
                Facewear = 0,

                Body = body,
                BodyR = bc.R,
                BodyG = bc.G,
                BodyB = bc.B,

                CustomHatColour = false,
                HatR = 255,
                HatG = 255,
                HatB = 255,

                CustomFacewearColour = false,
                FacewearR = 255,
                FacewearG = 255,
                FacewearB = 255,

                Hearts = 3,
                CurrentHealth = 3 * 20000,

                Weapon_SpecialID = 0,
                Weapon_MeleeID = 0,
                Weapon_SidearmID = 1
            };
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // A ghost shows its model and sprite directly and gets no interactable and no editing.
            if (Ghost)
            {
                // Special for ghost
                Model.Visible = true;
                Model.AddChild(SpriteObj);
            }
            else
            {
                // BuildModeChange ignores calls that don't change Model.Visible, so an object
                // added while someone is already in build mode must show itself here.
                if (((BaseDefenceLevel)Game.Level).PlayersInBuildMode > 0)
                {
                    Model.Visible = true;
                    Model.AddChild(SpriteObj, false);
                }

                // The alt activation opens the customiser through OnActivatedAlt; the control
                // prompt stays hidden.
                AddInteractable();
                Interactable.ShowControlPrompt = false;
                Interactable.ActivatedAlt += OnActivatedAlt;

                CanEdit = true;
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // The survivor lives in a game layer rather than under this object, so it has to be
            // detached here.
            if (Survivor != null)
            {
                Survivor.Parent?.RemoveChild(Survivor, keepChildsChildrenIntact: false);
                Survivor = null;
            }

            if (EditorUI?.Parent != null) EditorUI.Parent.RemoveChild(EditorUI, keepChildsChildrenIntact: false);
            EditorUI = null;

            Text?.Parent?.RemoveChild(Text, keepChildsChildrenIntact: false);
            HealthUI?.Parent?.RemoveChild(HealthUI, keepChildsChildrenIntact: false);
            // A ghost's sprite is a child of Model, so only a placed object detaches it
            // separately.
            if (!Ghost) SpriteObj?.Parent?.RemoveChild(SpriteObj, keepChildsChildrenIntact: false);
        }

        public override void OnPlaced(bool fromSave)
        {
            base.OnPlaced(fromSave);
            
            // On clients this returns at once, because SpawnSurvivor only builds the survivor on
            // the server.
            SpawnSurvivor(fromSave);

            if (((BaseDefenceLevel)Game.Level).PlayersInBuildMode > 0)
            {
                // If OnAdded parented the sprite to Model during build mode, it is moved into the
                // object layer at this position, matching what BuildModeChange does.
                if ((SpriteObj.Parent == Model))
                {
                    SpriteObj.Parent?.RemoveChild(SpriteObj, true, false);

                    SpriteObj.Position = Position;
                    Game.Layer_Objects.AddChild(SpriteObj, false, true);
                }
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (HealthUI != null && Survivor != null)
            {
                if (Survivor.Position != HealthUILastPos)
                {
                    // The hearts are centred by subtracting half their scaled width. With more
                    // than five hearts they wrap to a second row (five per line), so they are
                    // lifted to 185 instead of 155.
                    HealthUI.Position = Survivor.Position + new Vector2f(-(HealthUI.ActualWidth * HealthUI.ScaleX) / 2, -(SaveData.Hearts > 5 ? 185 : 155));

                    // The name sits 40 above the hearts and is centred on the survivor using the
                    // text's measured width.
                    Text.Position = new Vector2f(Survivor.Position.X - Text.GetLocalBounds().Width / 2, HealthUI.Y - 40);

                    HealthUILastPos = Survivor.Position;
                }

                HealthUI.Update(dt);
            }

            // ReviveOverTimeUpdate also returns when no countdown has been started.
            if (Survivor != null && Survivor.IsDead()) ReviveOverTimeUpdate(dt);
        }

        public void LoadInfo(SurvivorInfo info)
        {
            // A null info leaves everything unchanged.
            if (info == null) return;

            Sprite.ScaleX = info.ScaleX;

            SaveData = new SaveData
            {
                CharacterName = info.CharacterName,
                Female = info.Female,

                Hat = info.Hat,
                Facewear = info.Facewear,
                HatBuff = info.HatBuff,
                FacewearBuff = info.FacewearBuff,
                Head = info.Head,
                Hair = info.Hair,
                Body = info.Body,
                BodyR = info.BodyR,
                BodyG = info.BodyG,
                BodyB = info.BodyB,
                Hearts = info.Hearts,
                CurrentHealth = info.CurrentHealth,
                CustomHatColour = info.CustomHatColour,
                HatR = info.HatR,
                HatG = info.HatG,
                HatB = info.HatB,
                CustomFacewearColour = info.CustomFacewearColour,
                FacewearR = info.FacewearR,
                FacewearG = info.FacewearG,
                FacewearB = info.FacewearB,
                Weapon_SpecialID = info.Weapon_SpecialID,
                Weapon_MeleeID = info.Weapon_MeleeID,
                Weapon_SidearmID = info.Weapon_SidearmID
            };

            // The initializer only sets top-level fields, so the three perk stats are copied onto
            // the new SaveData afterwards.
            SaveData.Perks.Stat_DamageResistance = info.Stat_DamageResistance;
            SaveData.Perks.Stat_MeleeDamage = info.Stat_MeleeDamage;
            SaveData.Perks.Stat_ProjectileDamage = info.Stat_ProjectileDamage;

            if (Text != null)
            {
                Text.DisplayedString = SaveData.CharacterName;
                Text.Font = Fonts.GetBestFitFont(Text.DisplayedString);
            }

            if (Survivor != null)
            {
                // When a survivor already exists it takes the new data at once. HealthMax is
                // Hearts * 20000 (4 hearts give 80000), and the overlays are rebuilt for that
                // maximum.
                Survivor.LoadSaveData(SaveData);
                Survivor.HealthMax = (uint)(SaveData.Hearts * 20000);
                Survivor.Health = (uint)SaveData.CurrentHealth;
                SetupUIElements(allowShowName: true);

                // A loaded health of zero triggers death handling, so a survivor saved dead stays
                // dead.
                if (Survivor.Health == 0) Survivor.CallOnDeath();
            }
        }

        public SurvivorInfo GetInfo()
        {
            // Health comes from the live survivor when one exists, so damage taken in play is
            // kept; otherwise it falls back to SaveData.
            return new SurvivorInfo
            {
                ScaleX = Sprite.ScaleX,
                CharacterName = SaveData.CharacterName,
                Female = SaveData.Female,

                Hat = SaveData.Hat,
                Facewear = SaveData.Facewear,
                HatBuff = SaveData.HatBuff,
                FacewearBuff = SaveData.FacewearBuff,
                Head = SaveData.Head,
                Hair = SaveData.Hair,
                Body = SaveData.Body,
                BodyR = SaveData.BodyR,
                BodyG = SaveData.BodyG,
                BodyB = SaveData.BodyB,
                Hearts = SaveData.Hearts,
                CurrentHealth = (int)(Survivor == null ? SaveData.CurrentHealth : (int)Survivor.Health),
                CustomHatColour = SaveData.CustomHatColour,
                HatR = SaveData.HatR,
                HatG = SaveData.HatG,
                HatB = SaveData.HatB,
                CustomFacewearColour = SaveData.CustomFacewearColour,
                FacewearR = SaveData.FacewearR,
                FacewearG = SaveData.FacewearG,
                FacewearB = SaveData.FacewearB,
                Weapon_SpecialID = SaveData.Weapon_SpecialID,
                Weapon_MeleeID = SaveData.Weapon_MeleeID,
                Weapon_SidearmID = SaveData.Weapon_SidearmID,
                Stat_DamageResistance = SaveData.Perks.Stat_DamageResistance,
                Stat_MeleeDamage = SaveData.Perks.Stat_MeleeDamage,
                Stat_ProjectileDamage = SaveData.Perks.Stat_ProjectileDamage
            };
        }

        public override void BuildModeChange(bool inBuildMode)
        {
            base.BuildModeChange(inBuildMode);

            // Returning early when nothing changes keeps the text and sprite from being added to
            // their layers twice.
            if (Model.Visible == inBuildMode) return;

            Model.Visible = inBuildMode;

            // The sprite and text should follow us in build mode, so make sure they're in the correct layer
            if (Text != null)
            {
                Text.Visible = inBuildMode;

                if (inBuildMode)
                {
                    Game.Layer_OtherAbove.AddChild(Text, true, true);
                }
                else
                {
                    Game.Layer_OtherAbove.RemoveChild(Text, keepChildsChildrenIntact: true);
                }
            }

            // Entering build mode places the sprite in the object layer at the current position;
            // leaving detaches it.
            if (inBuildMode)
            {
                SpriteObj.Position = Position;
                Game.Layer_Objects.AddChild(SpriteObj, false, true);
            }
            else SpriteObj.Parent?.RemoveChild(SpriteObj, true, false);
        }

        public void SpawnSurvivor(bool fromSave = false)
        {
            // Only the server creates the survivor, and only once per spawn object.
            if (Survivor != null || !Game.IsServer) return;

            // Create the actual survivor at our location
            Survivor = new BaseSurvivor(Game, SaveData);
            Survivor.Manager = this;
            Survivor.Position = Position + new Vector2f(20, 25); // Account for shade offset
            Survivor.SetDefaultAI();

            Game.Layer_Objects.AddChild(Survivor);

            // A flipped spawn makes the survivor face left with AimAngle 180 and stores that angle
            // as the AI's ResetAngle.
            if (Sprite.ScaleX == -1)
            {
                Survivor.ScaleX = -1;
                Survivor.AimAngle = 180;

                if (Survivor.AI != null) ((BaseSurvivorAI)Survivor.AI).ResetAngle = Survivor.AimAngle;
            }

            Survivor.Health = (uint)SaveData.CurrentHealth;

            // Names are hidden for survivors restored from a save and may show for freshly placed
            // ones.
            SetupUIElements(allowShowName: !fromSave);

            // This runs after the overlays exist, so a survivor with zero saved health is handled
            // as dead with its hearts already in place.
            if (Survivor.Health == 0) Survivor.CallOnDeath();

            // Feedback for spawn
            Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Character_BaseSurvivor, Survivor);

            // A fresh placement plays the appear animation backwards from its last frame, with a
            // poof sound scaled by distance from the camera, and broadcasts a teleport-in event.
            if (!fromSave)
            {
                Survivor.Model.GotoAndStop(30);
                Survivor.Model.Anim.PlayInReverse = true;
                Survivor.Model.Anim.GotoAndPlay(Survivor.Model.Anim.TotalFrames);
                Audio.PlaySound("misc/PoofReverse.ogg", volume: 0.5f * Audio.VolumeScaleBasedOnPos(Survivor.X, Game.Camera), pitch: 1.0f);
                Survivor.NetworkObjectEvent(BaseSurvivor.NET_TELEPORT_IN);
            }

            // Appearance is synced on every spawn, including ones restored from a save.
            Survivor.NetworkObjectEvent((int)BaseSurvivor.BaseSurvivorNetworkEvent.SyncAppearance);
        }

        public override void GridMove(Vector2i gridPos, bool flipped, Vector2f placeOffset, float placeRot, bool syncOverNetwork = true)
        {
            // The old cell is cleared only if it still holds this object, so another object that
            // took the cell is not wiped.
            if (((BaseDefenceLevel)Game.Level).Grid[GridPos.X][GridPos.Y] == this) ((BaseDefenceLevel)Game.Level).Grid[GridPos.X][GridPos.Y] = null;
            this.GridPos = gridPos;
            ((BaseDefenceLevel)Game.Level).Grid[GridPos.X][GridPos.Y] = this;

            SpriteObj.Position = Position;
            Sprite.ScaleX = flipped ? -1 : 1;

            // The AI drops its current path and target. Its base becomes the new spot plus the
            // (20, 25) offset, facing 180 when flipped and 0 otherwise.
            if (Survivor?.AI != null)
            {
                Survivor.AI.RemoveWaypoints();
                Survivor.AI.SetTarget(null);
                ((BaseSurvivorAI)Survivor.AI).BasePosition = this.Position + new Vector2f(20, 25);
                ((BaseSurvivorAI)Survivor.AI).ResetAngle = flipped ? 180 : 0;
            }

            Visible = true;
            Sprite.Visible = true;

            MoveInteractable();

            // The place animation receives the placement offset relative to the current position.
            DoPlaceAnimation(placeOffset - Position, placeRot);

            // Grid coordinates are sent as bytes and offsets and rotation as shorts, so they only
            // arrive unchanged within 0–255 and the short range respectively.
            if (syncOverNetwork) Survivor.NetworkObjectEvent((int)BaseSurvivor.BaseSurvivorNetworkEvent.GridMove, (byte)gridPos.X, (byte)gridPos.Y, flipped, (short)placeOffset.X, (short)placeOffset.Y, (short)placeRot);
        }

        public override void SetMoving(bool moving)
        {
            base.SetMoving(moving);
            if (Sprite != null)
            {
                // The sprite follows the object's own visibility whenever moving starts or stops.
                Sprite.Visible = Visible;
            }
        }

        public void SetupUIElements(bool allowShowName = true)
        {
            // Any previous hearts and name are detached first, so repeated calls replace the
            // overlays instead of stacking them.
            HealthUI?.Parent?.RemoveChild(HealthUI);
            Text?.Parent?.RemoveChild(Text);
            HealthUI = new HealthHearts(Game, SaveData.HeartColour);
            HealthUI.HeartXGap = 62;
            HealthUI.HeartYGap = 62;
            HealthUI.HeartsPerLine = 5;

            // The hearts are built from the survivor's HealthMax, so SpawnSurvivor or LoadInfo
            // must have set it before this call.
            HealthUI.SetHealthMax(Survivor.HealthMax, clear: false);

            HealthUI.SetScale(0.35f);
            HealthUI.Position = Survivor.Position + new Vector2f(-(HealthUI.ActualWidth * HealthUI.ScaleX) / 2, -(SaveData.Hearts > 5 ? 185 : 155));
            Game.Layer_OtherAbove.AddChild(HealthUI);

            HealthUI.SetHealth(Survivor.Health);
            HealthUI.SetAlpha(160, true);

            // Links the AI back to this spawn so it can reach the spawn's state.
            if (Survivor.AI != null) ((BaseSurvivorAI)Survivor.AI).Manager = this;

            Text = new TextOutlined(SaveData.CharacterName, Fonts.GetBestFitFont(SaveData.CharacterName), 30, 2, new Vector2f(0, 2));
            Text.Position = new Vector2f(Survivor.Position.X - Text.GetLocalBounds().Width / 2, HealthUI.Y - 40);
            Text.SetTextAlpha(200);
            Text.SetOutlineAlpha(100);
            // The name shows only when allowed and at least one player is in build mode.
            Text.Visible = (allowShowName && ((BaseDefenceLevel)Game.Level).PlayersInBuildMode > 0);
            Game.Layer_OtherAbove.AddChild(Text);
        }

        public void OnActivatedAlt(object obj, InteractableEventArgs e)
        {
            // The activator must be a Rupert; a null activator is ignored.
            if (e.Obj == null) return;

            // An editor that is already open is closed before the new one replaces it.
            if (EditorUI?.Parent != null) EditorUI.Close(esc: false);

            // The customiser receives the live survivor and SaveData, so its edits apply to them
            // directly.
            EditorUI = new CharacterCustomiser(Game, ((Rupert)e.Obj).PlayerNo, Survivor, SaveData, null);
            Game.Layer_GUI.AddChild(EditorUI);

            EditorUI.AddSurvivorEquipEditor();
            EditorUI.AddSurvivorPerkEditor(HealthUI);
            EditorUI.AddPlayerHUD();

            EditorUI.Accepted += EditorUI_Accepted;
            EditorUI.Closed += EditorUI_Closed;

            Game.InMenu = true;

            // In local multiplayer every character is frozen and stops attacking while the menu is
            // open; otherwise only the activating character is.
            if (Game.LocalMultiplayer)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Character == null) continue;
                    Game.Players[i].Character.CanMove = false;
                    Game.Players[i].Character.CanControl = false;
                    Game.Players[i].Character.StopMoving();
                    Game.Players[i].Character.StopAttacking();
                    ((Rupert)Game.Players[i].Character).Shoot = false;
                }
            }
            else
            {
                ((Rupert)e.Obj).CanMove = false;
                ((Rupert)e.Obj).CanControl = false;
                ((Rupert)e.Obj).StopMoving();
                ((Rupert)e.Obj).StopAttacking();
                ((Rupert)e.Obj).Shoot = false;
            }
        }

        void EditorUI_Closed(object sender, EventArgs e)
        {
            // The editing player's character is released first; in local multiplayer all
            // characters are released below.
            if (EditorUI != null && EditorUI.PlayerNo != -1 && Game.Players[EditorUI.PlayerNo] != null)
            {
                Game.Players[EditorUI.PlayerNo].Character.CanMove = true;
                Game.Players[EditorUI.PlayerNo].Character.CanControl = true;
            }

            if (Game.LocalMultiplayer)
            {
                for (int i = 0; i < Game.Players.Count; i++)
                {
                    if (Game.Players[i]?.Character == null) continue;
                    Game.Players[i].Character.CanMove = true;
                    Game.Players[i].Character.CanControl = true;
                }
            }

            Survivor.UpdateNodes();
            EditorUI = null;
            Game.InMenu = false;
            Game.CursorVisible = false;
        }

        void EditorUI_Accepted(object sender, EventArgs e)
        {
            // The name label changes only when edits are accepted, not when the editor is simply
            // closed.
            UpdateCharacterName();
        }

        public void UpdateCharacterName()
        {
            // Returns when there is no label or the name is unchanged.
            if (Text == null || Text.DisplayedString == SaveData.CharacterName) return;

            Text.DisplayedString = SaveData.CharacterName;
            Text.Font = Fonts.GetBestFitFont(Text.DisplayedString);
            // The new name has a different width, so the label is centred again.
            Text.Position = new Vector2f(Survivor.Position.X - Text.GetLocalBounds().Width / 2, HealthUI.Y - 40);
        }

        public void ToggleReviveTimerText(bool value)
        {
            // Both directions do nothing if the text is already in the requested state.
            if (value == true)
            {
                if (ReviveTimerText != null) return;

                ReviveTimerText = new TextOutlined("00", Fonts.ComicBook, 16, 2, new Vector2f(0, 2));
                ReviveTimerText.SetTextAlpha(200);
                ReviveTimerText.SetOutlineAlpha(100);
                Game.Layer_OtherAbove.AddChild(ReviveTimerText);
                // The initial position is below the hearts; ReviveOverTimeUpdate repositions it on
                // every tick.
                ReviveTimerText.Position = new Vector2f(Survivor.X - ReviveTimerText.GetLocalBounds().Width / 2, HealthUI.Y + (SaveData.Hearts > 5 ? 60 : 40));
            }
            else
            {
                if (ReviveTimerText == null) return;

                Game.Layer_OtherAbove.RemoveChild(ReviveTimerText);
                ReviveTimerText = null;
            }
        }

        public void StartReviveTimer()
        {
            // A ReviveTime of zero disables the countdown entirely.
            if (ReviveTime == 0) return;

            ReviveTimer = ReviveTime;
            RevivingHealth = 0f;
            ToggleReviveTimerText(true);
        }

        public void StopReviveTimer()
        {
            // Does nothing when no countdown is running.
            if (ReviveTimer == 0) return;

            ReviveTimer = 0;
            ToggleReviveTimerText(false);
        }

        public void ReviveOverTimeUpdate(float dt)
        {
            // Runs only while a countdown is active and the survivor is still dead.
            if (ReviveTimer <= 0 || !Survivor.IsDead()) return;

            ReviveTimer -= dt;

            // When time runs out the text is removed, and the server performs the automatic
            // revive.
            if (ReviveTimer <= 0)
            {
                ReviveTimer = 0;
                ToggleReviveTimerText(false);
                if (Game.IsServer) Survivor.AutoRevive(true);
            }
            else if (HealthUI != null)
            {
                // The hearts fill in step with elapsed time. For example, with ReviveTime 60, 45
                // seconds left and 3 hearts (60000 max), the hearts show 60000 * (1 - 0.75) =
                // 15000.
                RevivingHealth = Survivor.HealthMax * (1 - (ReviveTimer / ReviveTime));
                HealthUI.SetHealth((uint)RevivingHealth);
                HealthUI.SetAlpha(160, true);

                if (ReviveTimerText != null)
                {
                    // The countdown rounds up, so 44.2 seconds left displays as 45.
                    ReviveTimerText.DisplayedString = Math.Ceiling(ReviveTimer).ToString();
                    ReviveTimerText.Position = new Vector2f(Survivor.X - ReviveTimerText.GetLocalBounds().Width / 2, HealthUI.Y + (SaveData.Hearts > 5 ? 40 : 10));
                }
            }
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // The survivor data comes first, then a flag, then the timer only when the survivor is
            // dead; UnpackUpdateSpawn must read them in that same order.
            GetInfo().Pack(buffer);

            if (Survivor != null && Survivor.IsDead())
            {
                buffer.Write(true);
                buffer.Write(ReviveTimer);
            }
            else buffer.Write(false);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            var info = new SurvivorInfo();
            info.Unpack(buffer);

            // LoadInfo updates SaveData, and it also applies the data to the survivor when one
            // already exists.
            LoadInfo(info);

            // The revive timer is read only when the sender flagged the survivor as dead.
            if (buffer.ReadBoolean()) ReviveTimer = buffer.ReadFloat();
        }
    }
}
