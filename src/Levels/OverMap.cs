/*
 * Runs the overworld map level. It places the landmark sprites, collision shapes, trigger
 * polygons, level zones and open zones, and sets each landmark's frame from saved progress: on the
 * server in the constructor from Game.Player, and on clients through UpdateState from
 * Game.Players[0]. On the server, Update measures how far the local map character walks and counts
 * down to random encounters and to mini-game icon spawns, while OnTriggerEnter starts fixed
 * encounters at landmarks. An encounter runs in a fixed order: Encounter freezes movement and
 * opens a BattleZone through Battle; Update plays a jump bounce and then a loading screen; the
 * fade end calls OnEncounterFadeEnd; and EnterEncounter, under Game.LevelLock on a worker thread
 * unless loading is single-threaded, calls Game.ChangeLevel and fills the new level by
 * EncounterType. Collision shapes added at run time are tracked by index fields so that later
 * progress events can remove them.
 */
using SFML.Graphics;
using SFML.System;
using System;
using System.Collections.Generic;
using System.Threading;
using Lidgren.Network;
using Steamworks;

using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.AI;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Effects;
using TALBETRA.UI;
using TALBETRA.UI.Components;
using TALBETRA.Network;
using System.Linq;

namespace TALBETRA.Levels
{
    class OverMap : GeneralLevel
    {

        /// <summary>
        /// Values 1 to 17 share one number space used both as trigger actions in OnTriggerEnter and
        /// as EncounterType values in EnterEncounter. OBJ_VINES and OBJ_LUMBERJACK are only trigger
        /// actions, and PORT_BRIDGE has an empty handler. The other PORT_ values pick the
        /// destination level in EnterEncounter's first switch, where any value without a case, 0
        /// included, gets a zone-based level.
        /// </summary>
        public const int PORT_CHURCH = 1;
        public const int PORT_FARMHOUSE = 2;
        public const int PORT_FISHERMAN = 3;
        public const int PORT_SAWMILL = 4;
        public const int PORT_BRIDGE = 5;
        public const int PORT_PUB = 6;
        public const int PORT_HOSPITAL = 7;
        public const int PORT_TOWERBRIDGE = 8;
        public const int PORT_GOLIATH = 9;
        public const int OBJ_VINES = 10;
        public const int OBJ_LUMBERJACK = 11;
        public const int PORT_TOWERBRIDGE2 = 12;
        public const int PORT_PARLIAMENT = 13;
        public const int PORT_CARRIAGE = 14;
        public const int PORT_SKELETONGIANT = 15;
        public const int PORT_RANDOMHOUSE = 16;
        public const int PORT_BASEDEFENCE_FOREST = 17;

        /// <summary>
        /// Mini-game encounter types. EnterEncounter's first switch handles SURF and TREASURE.
        /// DEFENCE and MAYHEM take the zone-based default level and get their GameMode set right
        /// after that switch.
        /// </summary>
        public const int MINIGAME_DEFENCE = 20;
        public const int MINIGAME_SURF = 21;
        public const int MINIGAME_TREASURE = 22;
        public const int MINIGAME_MAYHEM = 23;

        /// <summary>
        /// Indexes returned by AddConvexShape for the removable bridge, vine and lumberjack
        /// collision shapes, or -1 when that shape is absent. UpdateState tests for -1 before
        /// adding, so repeated calls add each shape once. OnBridgeRepairFadeOut and CutVines remove
        /// the shapes by these indexes.
        /// </summary>
        private int VineCol = -1;
        private int BridgeCol = -1;
        private int LumberJackCol = -1;

        /// <summary>
        /// The 14 polygons added in SetupCollision, with indexes 0 to 13. Gravestone, house and
        /// mini-game icons are placed in them, while Zones decide which level an encounter loads.
        /// </summary>
        public List<Shape> OpenZones = new List<Shape>();
        /// <summary>
        /// Live mini-game icons, capped at MiniGameIconsMax. GetRandomPointInOpenZone also reads
        /// this list to keep new points at least 40 px away from every icon on both axes.
        /// </summary>
        public List<MiniGameIcon> MiniGameIcons = new List<MiniGameIcon>();
        /// <summary>
        /// Per-type icon counts indexed by icon type minus one, so the list covers types 1 to 4.
        /// AddMiniGameIcon increments an entry. SpawnPossibleMiniGame reads the counts to allow at
        /// most four icons of a type and to despawn only types that have more than one icon.
        /// </summary>
        public List<int> MiniGameIconsCount = new List<int> { 0, 0, 0, 0 };
        private int MiniGameIconsMax = 12;
        /// <summary>
        /// Walk distance between mini-game spawn rolls. Update resets DistanceTillNextMiniGame to
        /// this value after each roll.
        /// </summary>
        private float MiniGameChanceAt = 200f;
        /// <summary>
        /// Keeps OnAdded from loading the saved icon placements again when the level is added more
        /// than once.
        /// </summary>
        private bool LoadedInitMiniGameIcons = false;

        /// <summary>
        /// Range for the next random encounter distance, set to 300..1000 in the constructor.
        /// Random() draws from it once the tutorial encounters are done.
        /// </summary>
        public MinMax DistanceBetweenEncounters;
        /// <summary>
        /// Character position at the last distance measurement. Update treats the default (0,0) as
        /// unset and replaces it with the current position. OnTowerBridgeFade resets it so that a
        /// teleport is not counted as walking.
        /// </summary>
        public Vector2f LastPlayerPos;
        /// <summary>
        /// Battle uses this in local multiplayer to place the battle zone at the leader instead of
        /// at the local player's map character.
        /// </summary>
        public MapRupert PartyLeader;
        /// <summary>
        /// Copied from RepairedBridge in the server branch of the constructor. It gates the
        /// carriage AI in OnAdded and the OnMapMove calls in Update.
        /// </summary>
        public bool CarriageCanSpawn = false;

        /// <summary>
        /// Landmark sprites switch between frame 1 and frame 2 from progress flags. When
        /// TowerBridge, Bridge or Vines is on frame 2, GetRandomPointInOpenZones uses more open
        /// zones. While TowerBridge is on frame 1, its trigger only shows the sealed sign.
        /// </summary>
        private AnimatedSprite Objects;
        private AnimatedSprite ObjectsBehinds;
        private AnimatedSprite Bridge;
        private AnimatedSprite Church;
        public AnimatedSprite Farmhouse;
        private AnimatedSprite Vines;
        private AnimatedSprite SawMill;
        public AnimatedSprite SawMillDeadBoss;
        public AnimatedSprite Fisherman;
        public MapGoliath Goliath;
        public AnimatedSprite Hospital;
        private AnimatedSprite TowerBridge;
        private AnimatedSprite LumberJack;

        /// <summary>
        /// At most one speech box of each kind is open. OnTriggerEnter returns while the field is
        /// set, and the Closed handlers clear it.
        /// </summary>
        private SpeechBox LumberJackSpeechBox;
        private SpeechBox TowerBridgeSpeechBox;

        /// <summary>
        /// Whether the church or pub visit is a fight. OnTriggerEnter refreshes these from progress
        /// before calling Encounter. EnterEncounter reads them to choose between an enemy encounter
        /// with a barricade and lit exits with a possible carriage.
        /// </summary>
        private bool FightOutOfChurch = true;
        private bool FightOutOfPub = true;

        public MapCarriage Carriage;
        public GravestoneIcon GravestoneIcon;
        public AnimatedSprite Base;

        /// <summary>
        /// True from Encounter until OnEncounterFadeEnd. While it is set, OnTriggerEnter ignores
        /// triggers and Update runs the jump animation instead of counting distance.
        /// </summary>
        public bool EnteringEncounter = false;
        /// <summary>
        /// Turned off while a lumberjack or tower bridge speech box is open and turned back on by
        /// the matching Closed handler. Distance counting in Update runs only while this is true.
        /// </summary>
        public bool EncountersEnabled = true;
        /// <summary>
        /// Set by Encounter and read by EnterEncounter and by the ChangeLevel message. 0 is the
        /// random encounter with crates.
        /// </summary>
        private int EncounterType = 0;
        /// <summary>
        /// Set once the loading screen has started, so that Update does not start it again on later
        /// frames. OnEncounterFadeEnd clears it together with EnteringEncounter.
        /// </summary>
        private bool FadingIntoEncounter = false;
        /// <summary>
        /// The ScaleY the map character is eased toward during the jump. It cycles 1.5, then 0.9,
        /// then 1, and the fade can only start once it is back at 1.
        /// </summary>
        private float EncounterJumpAnimTarget = 1f;
        /// <summary>
        /// Worker thread for EnterEncounter, which sets this back to null as its first step.
        /// </summary>
        private Thread LoadingThread;
        /// <summary>
        /// Kept so that OnBridgeRepairFadeOut can remove the trigger made by AddLumberJack.
        /// AddLumberJack adds a trigger only while this is null.
        /// </summary>
        private Trigger LumberJackTrig;
        /// <summary>
        /// The icon passed to Encounter for mini-game encounters. EnterEncounter reads its Snow
        /// flag when choosing the surf level.
        /// </summary>
        private MiniGameIcon EnteringMiniGame;

        /// <summary>
        /// Builds the map with fixed art positions. Saved progress is applied here only on the
        /// server and only when a player is present; clients get the same visual state later
        /// through UpdateState. SetupCollision runs last, after the progress-dependent shapes and
        /// triggers.
        /// </summary>
        public OverMap(Game game) : base(game)
        {
            ID = 0;
            CustomMusic = true;

            DistanceBetweenEncounters = new MinMax(300, 1000);

            SetFloor("level/Map/Background.xml");
            SetForeground("level/Map/Clouds.xml");
            Layer_Foreground.SetAlpha(120, true);

            ObjectsBehinds = Graphics.GetAnimatedSprite(Game, "level/Map/ObjectsBehind.xml", false, true);
            Layer_Other.AddChild(ObjectsBehinds);
            Objects = Graphics.GetAnimatedSprite(Game, "level/Map/Objects.xml", false, true);
            Layer_OtherAbove.AddChild(Objects);
            
            ParallaxVal_ForegroundY = -0.2f;
            // When the window is wider than the level bounds, the foreground stops scrolling
            // horizontally and is centred with X = (window width - 6638) / 2, so a 7000 px window
            // gives X = 181. Otherwise it scrolls at -0.5 parallax.
            if(Game.Size.X > Boundaries.Width) {
                ParallaxVal_Foreground = 0f;
                Foreground.X = (Game.Size.X - 6638f) / 2f;
            }else ParallaxVal_Foreground = -0.5f;

            // Default start point of the map character when no other position is given.
            PlayerSpawnPos = new Vector2f(700f, 798f);

            Bridge = Graphics.GetAnimatedSprite(Game, "object/map/bridge.xml", false, true);
            Bridge.SetPosition(2301.84f, 1100.16f);

            Church = Graphics.GetAnimatedSprite(Game, "object/map/church.xml", false, true);
            Church.SetPosition(782.16f, 529.2f);

            Farmhouse = Graphics.GetAnimatedSprite(Game, "object/map/farmHouse.xml", true, true);
            Farmhouse.SetPosition(1151.4f, 1810.2f);

            Vines = Graphics.GetAnimatedSprite(Game, "object/map/vines.xml", false, true);
            Vines.SetPosition(1134.6f, 951.6f);

            SawMill = Graphics.GetAnimatedSprite(Game, "object/map/sawMill.xml", false, true);
            SawMill.GotoAndStop(1);
            SawMill.SetPosition(2540.52f, 289.08f);

            SawMillDeadBoss = Graphics.GetAnimatedSprite(Game, "object/map/sawMillDeadBoss.xml", false, true);
            // Placed relative to SawMill, so both move together. It is shown only when
            // KilledFatBoss is set.
            SawMillDeadBoss.SetPosition(SawMill.X - 38f, SawMill.Y - 18f);

            Fisherman = Graphics.GetAnimatedSprite(Game, "object/map/fisherman/fisherman.xml", true, true);
            Fisherman.SetPosition(2980f, 916.56f);

            Hospital = Graphics.GetAnimatedSprite(Game, "object/map/hospital.xml", true, true);
            Hospital.GotoAndStop(1);
            Hospital.SetPosition(4284.84f, 1753.56f);

            TowerBridge = Graphics.GetAnimatedSprite(Game, "object/map/towerBridge.xml", true, true);
            TowerBridge.GotoAndStop(1);
            TowerBridge.SetPosition(4222f, 535.56f);

            // The lumberjack uses a character rig with a fixed head frame and a tinted body. It
            // stays hidden until AddLumberJack shows it and adds its collision and trigger.
            LumberJack = Graphics.GetAnimatedSprite(Game, "character/map/guy/guy.xml", true, true);
            LumberJack.GotoAndStop(1);
            LumberJack.Anim.GotoAndStop(1);
            LumberJack.Anim.GetNode("head", false, 10, false).GotoAndStop(41);
            LumberJack.Anim.GetNode("body", true, 4, false).GotoAndStop(1);
            LumberJack.Anim.GetNode("body", true, 4, false).SetBaseColor(new Color(67, 87, 109), false);
            LumberJack.SetPosition(2195f, 1002f);
            LumberJack.Visible = false;

            Layer_Other.AddChild(Bridge);
            Layer_Other.AddChild(Church);
            Layer_Other.AddChild(Farmhouse);
            Layer_OtherAbove.AddChild(Vines);
            Layer_Other.AddChild(SawMill);
            Layer_Other.AddChild(SawMillDeadBoss);
            Layer_Other.AddChild(Fisherman);
            Layer_OtherAbove.AddChild(Hospital);
            Layer_Objects.AddChild(TowerBridge);
            Layer_Objects.AddChild(LumberJack);

            // Each flag picks frame 2 for the changed state and frame 1 otherwise. The bridge
            // collision, and the vine collision with its OBJ_VINES trigger, are added only while
            // the matching progress flag is false, and their indexes are kept for later removal.
            if(Game.Player != null && Game.IsServer) {
                Bridge.GotoAndStop(Game.Player.Progress.RepairedBridge ? 2 : 1);
                if(Game.IsServer && !Game.Player.Progress.RepairedBridge)
                    BridgeCol = AddConvexShape(2211, 1059, 2341, 1059, 2369, 1094, 2228, 1122);
                Farmhouse.GotoAndStop(Game.Player.Progress.KilledMacheteSlinger ? 2 : 1);
                Vines.GotoAndStop(Game.Player.Progress.CutVines ? 2 : 1);
                if(Game.IsServer && !Game.Player.Progress.CutVines) {
                    VineCol = AddConvexShape(1078, 887, 1116, 965, 1078, 1075);
                    AddTrigger(OBJ_VINES, 1057f, 887f,  1131f, 977f,  1057f, 1076f);
                }
                SawMillDeadBoss.Visible = Game.Player.Progress.KilledFatBoss;
                Fisherman.GotoAndStop(Game.Player.Progress.KilledFisherman ? 2 : 1);
                Hospital.GotoAndStop(Game.Player.Progress.KilledSurgeon ? 2 : 1);
                // WoodWorkerLocation 1 puts the lumberjack at the bridge. With 0 the fisherman
                // encounter places him on the beach, and OnBridgeRepairFadeOut sets the value to
                // 2.
                if(Game.Player.Progress.WoodWorkerLocation == 1) AddLumberJack();
                // Frame 2 opens the tower bridge. With frame 1, OnTriggerEnter only shows the
                // sealed sign.
                TowerBridge.GotoAndStop((Game.Player.Progress.KilledAllBosses() || Game.Player.Progress.ClearedTowerBridge) ? 2 : 1);

                CarriageCanSpawn = Game.Player.SaveData.Progress.RepairedBridge;

                // Any DefeatedWizardAtDiff value above -5 adds the base sprite and its trigger.
                // UpdateState and the tower bridge teleport use the same -5 threshold.
                if(Game.Player.SaveData.Progress.DefeatedWizardAtDiff > -5)
                    AddBaseDefence();
            }

            // Adds the landmark triggers, zones, open zones, bounds and static collision after the
            // progress shapes above.
            SetupCollision();
        }

        /// <summary>
        /// Runs each time the level is added. It creates the server-side Goliath and carriage once,
        /// restores saved icons once, picks the roam music, and on a client syncs the landmarks
        /// from the host's progress.
        /// </summary>
        public override void OnAdded()
        {            
            base.OnAdded();

            // Goliath is made only on the server. A killed one is still created and then killed,
            // not skipped.
            if(Game.IsServer && Goliath == null) {
                Goliath = new MapGoliath(Game);
                Goliath.SetPosition(2795f, 1520f);
                Layer_Objects.AddChild(Goliath);
                if(!Game.Player.Progress.KilledGoliath)
                    Goliath.SetDefaultAI();
                else
                    Goliath.Kill();
            }

            // Saved placements with type 10 are gravestones. Other icons load only if they
            // keep the same 40 px cross-band spacing used when spawning.
            if(!LoadedInitMiniGameIcons && Game.IsServer && Game.Player != null && Game.Player.SaveData.MiniGamePlacements.Count != 0) {
                // Each saved placement is rebuilt from its X, Y and Type.
                for(int i = 0; i < Game.Player.SaveData.MiniGamePlacements.Count; i++) {
                    Vector2f p = new Vector2f(Game.Player.SaveData.MiniGamePlacements[i].X, Game.Player.SaveData.MiniGamePlacements[i].Y);
                    if(Game.Player.SaveData.MiniGamePlacements[i].Type == 10) {
                        AddGravestoneIcon(p);
                    }else if(!MiniGameIcons.Exists(m => m.Equals(p) || Math.Abs(m.X - p.X) < 40 || Math.Abs(m.Y - p.Y) < 40))
                        AddMiniGameIcon(p, Game.Player.SaveData.MiniGamePlacements[i].Type);
                }
                // Set only after the loop, and only when there were placements to load.
                LoadedInitMiniGameIcons = true;
            }

            // The carriage is created hidden on the server whether or not it can spawn. It only
            // gets its AI when CarriageCanSpawn is set, and its shop state comes from the saved
            // TravelingMerchantInfo.
            if(Game.IsServer && Carriage == null) {
                Carriage = new MapCarriage(Game);
                Carriage.Visible = false;
                Layer_Objects.AddChild(Carriage);
                if(CarriageCanSpawn)
                    Carriage.SetDefaultAI();
                if(Game.Player != null)
                    Carriage.Setup(Game.Player.SaveData.TravelingMerchantInfo);

                // Other players learn of the carriage through a spawn message.
                if(Game.Multiplayer)
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Character_Map_Carriage, Carriage);
            }

            // Roam3 plays in three cases: coming from the tower bridge with a Rupert character
            // past X 500, coming from either Parliament courtyard level, or a saved map position
            // in zone 7 (the last zone, x 3415 to 4578, y 0 to 647). For example, a saved position
            // of (4000, 300) gives zone 7 and Roam3. Any other case gets a random roam track.
            if(Game.PreviousLevel == Game.LEVEL.TOWER_BRIDGE && Game.Player.Character is Rupert && Game.Player.Character.X > 500)
                Audio.PlayMusic(Assets.Music_Roam3, 0, true, true, 0.75f, 0.6f, true);
            else if(Game.PreviousLevel == Game.LEVEL.PARLIAMENT_COURTYARD || Game.PreviousLevel == Game.LEVEL.PARLIAMENT_COURTYARD_SURF)
                Audio.PlayMusic(Assets.Music_Roam3, 0, true, true, 0.75f, 0.6f, true);
            else if(Game.PreviousLevel != Game.LEVEL.TOWER_BRIDGE && Game.Player?.SaveData != null && GetZoneID(new Vector2f(Game.Player.SaveData.MapPosX, Game.Player.SaveData.MapPosY)) == 7)
                Audio.PlayMusic(Assets.Music_Roam3, 0, true, true, 0.75f, 0.6f, true);
            else
                Audio.PlayMusic(Assets.Music_RoamRandom(), 0, true, true, 0.75f, 0.6f, true);

            // A client takes landmark state from Game.Players[0] once that player's save data has
            // arrived.
            if(!Game.IsServer && Game.Multiplayer && Game.Players.Count > 0 && Game.Players[0].SaveData != null)
                UpdateState();
        }

        /// <summary>
        /// Client-side mirror of the constructor's progress block that reads Game.Players[0]
        /// instead of Game.Player. It can run every frame, so each add is guarded: BridgeCol and
        /// VineCol must be -1, AddLumberJack checks visibility, and AddBaseDefence checks Base.
        /// </summary>
        public void UpdateState()
        {
            if(Game.Players.Count < 1 || Game.Players[0] == null) return;
            Bridge.GotoAndStop(Game.Players[0].Progress.RepairedBridge ? 2 : 1);
            if(!Game.Players[0].Progress.RepairedBridge && BridgeCol == -1)
                BridgeCol = AddConvexShape(2211, 1059, 2341, 1059, 2369, 1094, 2228, 1122);
            Farmhouse.GotoAndStop(Game.Players[0].Progress.KilledMacheteSlinger ? 2 : 1);
            Vines.GotoAndStop(Game.Players[0].Progress.CutVines ? 2 : 1);
            if(!Game.Players[0].Progress.CutVines && VineCol == -1) {
                VineCol = AddConvexShape(1078, 887, 1116, 965, 1078, 1075);
                AddTrigger(OBJ_VINES, 1057f, 887f,  1131f, 977f,  1057f, 1076f);
            }
            SawMillDeadBoss.Visible = Game.Players[0].Progress.KilledFatBoss;
            Fisherman.GotoAndStop(Game.Players[0].Progress.KilledFisherman ? 2 : 1);
            Hospital.GotoAndStop(Game.Players[0].Progress.KilledSurgeon ? 2 : 1);
            if(Game.Players[0].Progress.WoodWorkerLocation == 1) AddLumberJack();
            // This class creates Goliath only on the server, so the null-conditional covers a
            // client where it was never made.
            if(Game.Players[0].Progress.KilledGoliath) Goliath?.Kill();
            UpdateTowerBridgeState();

            if(Game.Players[0].Progress.DefeatedWizardAtDiff > -5)
                AddBaseDefence();
        }

        /// <summary>
        /// Shows the open tower bridge (frame 2) once Game.Players[0] has killed all bosses or
        /// cleared the bridge, and the sealed frame 1 otherwise.
        /// </summary>
        public void UpdateTowerBridgeState()
        {
            if(Game.Players[0] != null)
                TowerBridge.GotoAndStop((Game.Players[0].Progress.KilledAllBosses() || Game.Players[0].Progress.ClearedTowerBridge) ? 2 : 1);
        }

        /// <summary>
        /// Adds the base sprite and its PORT_BASEDEFENCE_FOREST trigger once. Later calls return
        /// because Base is already set.
        /// </summary>
        public void AddBaseDefence()
        {   
            if(Base != null) return;         
            Base = Graphics.GetAnimatedSprite(Game, "object/map/base.xml", false, true);
            Base.Position = new Vector2f(1700f, 444f);
            Layer_Objects.AddChild(Base);

            AddTrigger(PORT_BASEDEFENCE_FOREST, 1813f, 420f,  1845f, 435f,  1768f, 512f,  1731f, 505f);
        }

        public override void Update(float dt)
        {
            // Skips all work while the level is detached. In editor mode only the base update
            // runs.
            if(Parent == null) return;
            base.Update(dt);
            if(Game.Config.Editor) return;

            // A multiplayer client re-syncs landmarks from the host every frame while the Bridge
            // sprite reports Playing.
            if(Game.Multiplayer && !Game.IsServer && Bridge.Playing && Game.Players.Count > 0 && Game.Players[0].SaveData != null)
                UpdateState();

            // Encounter and distance logic runs only on the server, and only while the local
            // player's active character is the map character.
            if(Game.IsServer && Game.Player != null && Game.Player.Character != null && Game.Player.Character == Game.Player.OverMapCharacter) {
                if(EnteringEncounter && !FadingIntoEncounter) {
                    // The loading fade starts once the bounce has ended (target and ScaleY both
                    // back at 1) and the battle zone model has grown to at least half scale.
                    if(EncounterJumpAnimTarget == 1f && Game.Player.OverMapCharacter.ScaleY == 1f && Game.Player.BattleZone != null && Game.Player.BattleZone.Model.ScaleX >= 0.5f) {
                        // Set first, so this branch runs only once even when the early return
                        // below is taken.
                        FadingIntoEncounter = true;

                        // When this loading screen's fade finishes, OnEncounterFadeEnd runs and
                        // moves on to the level change.
                        LoadingScreen l = Game.StartWaiting(true, 255, "loading", 0);
                        l.FadeEnd += OnEncounterFadeEnd;

                        // The host sends the Battle message to all its clients. A host with no
                        // clients returns here, after the loading screen has already started.
                        if(Game.Multiplayer && Game.Conn != null) {
                            NetBuffer buffer = new NetBuffer();
                            List<Client> Clients = null;
                            if(Game.IsServer) {
                                Clients = Game.Conn.GetClients(true);
                                if(!(Clients.Count > 0)) return;
                            }

                            // A Battle message: client, state 1, zone type and X/Y.
                            buffer.Write((byte)DataMessageType.Battle);
                            buffer.Write((byte)Game.ClientNo);
                            buffer.Write((byte)1);
                            buffer.Write((byte)Game.Players[Game.ClientNo].BattleZone.Type);
                            buffer.Write((int)Game.Players[Game.ClientNo].BattleZone.Position.X);
                            buffer.Write((int)Game.Players[Game.ClientNo].BattleZone.Position.Y);
                            if(Game.IsServer)
                                Game.Conn.SendMessageTo(buffer, Clients, EP2PSend.k_EP2PSendReliable, 0);
                            else
                                Game.Conn.SendMessage(buffer, EP2PSend.k_EP2PSendReliable, 0);
                        }
                    }else {
                        // Eases ScaleY toward the target at 40 * dt per frame. Starting from
                        // Encounter, it rises to 1.5, the target flips to 0.9, it shrinks to 0.9,
                        // the target flips to 1, and it grows back to 1, which lets the fade above
                        // start.
                        Game.Player.OverMapCharacter.ScaleY = Utils.LinearInterpolate(Game.Player.OverMapCharacter.ScaleY, EncounterJumpAnimTarget, 40f * dt, true, 0.01f);
                        if(Game.Player.OverMapCharacter.ScaleY >= 1.5f)
                            EncounterJumpAnimTarget = 0.9f;
                        else if(Game.Player.OverMapCharacter.ScaleY <= 0.9f)
                            EncounterJumpAnimTarget = 1f;
                    }
                }else if(EncountersEnabled && (Game.Player.BattleZone == null || Game.Player.BattleZone.Parent == null)) {
                    // A battle zone that was removed from the display list is dropped, so distance
                    // counting can continue.
                    if(Game.Player.BattleZone != null)
                        Game.Player.BattleZone = null;

                    // A non-positive distance starts a new countdown, measured from the current
                    // position. It is 220 before the first tutorial encounter, and otherwise a
                    // random draw from DistanceBetweenEncounters.
                    if(Game.Player.DistanceTillNextEncounter <= 0) {
                        if(Game.Player.Progress.Tutorial_Encounters <= 0)
                            Game.Player.DistanceTillNextEncounter = 220;
                        else
                            Game.Player.DistanceTillNextEncounter = DistanceBetweenEncounters.Random();
                        LastPlayerPos = Game.Player.Character.Position;
                    }else {
                        // A default position means nothing has been measured yet.
                        if(LastPlayerPos == default) LastPlayerPos = Game.Player.Character.Position;
                        float dist = Utils.Distance(LastPlayerPos, Game.Player.Character.Position);

                        // LastPlayerPos moves only once the character is at least 1 unit away, so
                        // slow movement adds up across frames instead of being lost.
                        if(dist >= 1f) {
                            // rDist truncates the distance. For example, 3.8 counts as 3, and the
                            // 0.8 is dropped when LastPlayerPos is reset below.
                            int rDist = (int)dist;
                            // An encounter starts when this step covers the remaining distance and
                            // nobody has a repel active. While a repel is active, the countdown is
                            // not reduced either.
                            if(rDist >= Game.Player.DistanceTillNextEncounter && SomeoneUsingZombieRepel() == -1) {
                                // Tutorial order: the first encounter sets the next distance to
                                // 250. At the second, the counter goes from 1 to 2 and the
                                // distance is left as it was. After that, each encounter draws a
                                // random distance.
                                if(Game.Player.Progress.Tutorial_Encounters < 2) {
                                    if(Game.Player.Progress.Tutorial_Encounters == 0)
                                        Game.Player.DistanceTillNextEncounter = 250;
                                    Game.Player.Progress.Tutorial_Encounters++;
                                }else
                                    Game.Player.DistanceTillNextEncounter = DistanceBetweenEncounters.Random();

                                Encounter();
                            }else if(SomeoneUsingZombieRepel() == -1)
                                Game.Player.DistanceTillNextEncounter -= rDist;

                            // Mini-game rolls use their own countdown, which a repel does not
                            // affect. For example, with 30 left, a 45-unit step rolls once and
                            // resets the countdown to 200, discarding the 15 overshoot.
                            if(rDist >= Game.Player.DistanceTillNextMiniGame) {
                                SpawnPossibleMiniGame();
                                Game.Player.DistanceTillNextMiniGame = MiniGameChanceAt;
                            }else
                                Game.Player.DistanceTillNextMiniGame -= rDist;
                            
                            // The carriage gets the untruncated distance.
                            if(CarriageCanSpawn && Game.IsServer)
                                Carriage.OnMapMove(dist);

                            if(rDist != 0) Game.HUD.OnMapMove(rDist);
                            LastPlayerPos = Game.Player.Character.Position;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the remaining encounter distance minus the walk since the last measurement,
        /// never below 10. For example, 300 left after a 295.7 walk gives 300 - 295 = 5, so 10 is
        /// returned.
        /// </summary>
        public int GetDistanceTillNextEncounter()
        {
            return Math.Max(Game.Player.DistanceTillNextEncounter - (int)Utils.Distance(LastPlayerPos, Game.Player.Character.Position), 10);
        }

        /// <summary>
        /// Returns the index of the first player with ItemsInUse[0] set, or -1. OnTriggerEnter uses
        /// the index to charge that player for skipping a fight, while Update only tests for -1.
        /// </summary>
        public int SomeoneUsingZombieRepel()
        {
            for(int i = 0; i < Game.Players.Count; i++) {
                if(Game.Players[i] != null && Game.Players[i].ItemsInUse[0])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Starts any encounter. It freezes the local character, or every player's character in
        /// local multiplayer, records the type and mini-game icon, starts the bounce by aiming
        /// ScaleY at 1.5, and opens the battle zone through Battle with state 1. The level change
        /// itself comes later, from Update and OnEncounterFadeEnd.
        /// </summary>
        public void Encounter(int encounterType = 0, int battleZoneType = 0, Vector2f battlePos = default, MiniGameIcon miniGame = null)
        {
            Game.Player.Character.StopMoving();
            Game.Player.Character.CanMove = false;
            Game.Player.Character.Velocity = new Vector2f();
            if(Game.LocalMultiplayer) {
                for(int i = 0; i < Game.Players.Count; i++) {
                    Game.Players[i].Character.StopMoving();
                    Game.Players[i].Character.CanMove = false;
                    Game.Players[i].Character.Velocity = new Vector2f();
                }
            }
            EncounterType = encounterType;
            EnteringEncounter = true;
            EncounterJumpAnimTarget = 1.5f;
            EnteringMiniGame = miniGame;

            // A default battlePos lets Battle place the zone at the party leader or at the
            // player's map character.
            Battle(Game.ClientNo, 1, battleZoneType, battlePos);
        }

        /// <summary>
        /// Handler for the loading screen's fade end. It clears both encounter flags so that
        /// triggers work again, then runs EnterEncounter on a worker thread or directly.
        /// </summary>
        private void OnEncounterFadeEnd(object sender, EventArgs e)
        {
            EnteringEncounter = false;
            FadingIntoEncounter = false;
            Game.StartWaiting(false);

            // The thread holds Game.LevelLock for the whole level change.
            if(!Game.Config.SingleThreadLoading) {
                // Its enemies are spawned and set up after ChangeLevel: the loop leaves the level till then
                LoadingThread = new Thread(() => { lock(Game.LevelLock) EnterEncounter(); });
                LoadingThread.Name = "EnteringEncounter";
                LoadingThread.Start();
            }else
                EnterEncounter();
        }

        /// <summary>
        /// Chooses the destination level, game mode and spawn point from EncounterType and the
        /// player's zone, then changes level. It then populates the new Game.Level for that type
        /// and finally tells remote clients to follow. Every step after ChangeLevel acts on the new
        /// level, so it must come after that call.
        /// </summary>
        private void EnterEncounter()
        {
            LoadingThread = null;
            if(Game.Player == null || Game.Player.Character == null) return;
            // The zone is read from the player's map position before the level change. It drives
            // the level choice and the crate and enemy setup, and it is -1 outside all zones.
            int zoneID = GetZoneID(Game.Player.Character.Position);
            Game.CurrentZoneID = zoneID;
            // Values used when no case below replaces them: GRASSY_HILLS, GameMode.None and a zero
            // spawn point.
            Game.LEVEL l = Game.LEVEL.GRASSY_HILLS;
            GameMode g = GameMode.None;
            Vector2f p = new Vector2f();

            switch(EncounterType) {
                case PORT_CHURCH:
                    l = Game.LEVEL.CHURCH_YARD;
                    break;
                case PORT_FARMHOUSE:
                    l = Game.LEVEL.FARMHOUSE;
                    break;
                case PORT_SAWMILL:
                    l = Game.LEVEL.SAW_MILL;
                    break;
                case PORT_FISHERMAN:
                    l = Game.LEVEL.BEACH;
                    break;
                case PORT_PUB:
                    l = Game.LEVEL.PUB_OUTSIDE;
                    break;
                case PORT_HOSPITAL:
                    l = Game.LEVEL.HOSPITAL;
                    break;
                case PORT_TOWERBRIDGE:
                    l = Game.LEVEL.TOWER_BRIDGE;
                    // Spawns near the left end, halfway between y 480 and the window height. A 720
                    // px window gives y = 480 + 120 = 600. PORT_TOWERBRIDGE2 uses the same y at x
                    // 7800.
                    p = new Vector2f(200f, 480f + (Game.Size.Y-480) / 2f);
                    break;
                case PORT_TOWERBRIDGE2:
                    l = Game.LEVEL.TOWER_BRIDGE;
                    p = new Vector2f(7800f, 480f + (Game.Size.Y-480) / 2f);
                    break;
                case PORT_PARLIAMENT:
                    l = Game.LEVEL.PARLIAMENT_BUILDING;
                    // Every player is healed to full before the Parliament fight.
                    for(int i = 0; i < Game.Players.Count; i++)
                        Game.Players[i]?.Character?.Heal(Game.Players[i].Character.HealthMax, true, true);
                    break;
                case PORT_SKELETONGIANT:
                    l = Game.LEVEL.FOREST_GRAVE;
                    break;
                case MINIGAME_SURF:
                    g = GameMode.Surfing;
                    // The snow surf level needs both the Xmas event and a snow icon. Otherwise the
                    // zone decides.
                    if(Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && EnteringMiniGame != null && EnteringMiniGame.Snow)
                        l = Game.LEVEL.SNOW_SURF;
                    else
                        l = GetSurfLevelBasedOnZone(zoneID);
                    break;
                case MINIGAME_TREASURE:
                    g = GameMode.Treasure;
                    // Xmas gives SNOW. Otherwise zone results of GRASSY_HILLS or FOREST are turned
                    // into DIRT_ROAD, so a treasure hunt never uses those two levels.
                    if(Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas)
                        l = Game.LEVEL.SNOW;
                    else {
                        l = GetLevelBasedOnZone(zoneID);
                        if(l == Game.LEVEL.GRASSY_HILLS || l == Game.LEVEL.FOREST)
                            l = Game.LEVEL.DIRT_ROAD;
                    }
                    break;
                case PORT_BASEDEFENCE_FOREST:
                    g = GameMode.BaseDefence;
                    l = Game.LEVEL.BASE_DEFENCE_FOREST;
                    p = new Vector2f(5400f, 680f);
                    break;
                default:
                    l = GetLevelBasedOnZone(zoneID);
                    break;
            }
            // Defence and Mayhem keep the zone-based level from the default case and only set
            // their mode here.
            if(EncounterType == MINIGAME_DEFENCE)
                g = GameMode.GatlingDefence;
            else if(EncounterType == MINIGAME_MAYHEM)
                g = GameMode.Mayhem;

            // All setup below works on the level this call switches to.
            Game.ChangeLevel(l, Game.Multiplayer ? Game.ClientNo + 1 : 1, g, p, EncounterType);

            switch(EncounterType) {
                case 0: {
                    // Random encounter. crates is a weighted pool of crate types handed to
                    // SpawnRandomCrates, where repeated entries raise a type's odds. List.Remove
                    // takes out only the first matching entry and does nothing when none is left.
                    List<int> crates = new List<int> { 0, 0, 0, 5, 5, 6, 6, 6, 1, 2, 3, 4, 7, 9, 10, 13 };
                    MinMax crateAmount;
                    // Crate count range by zone: 5 to 8 from zone 5 up, exactly 4 in zone 1 and
                    // below (-1 included), and 4 to 6 otherwise.
                    if(zoneID >= 5)
                        crateAmount = new MinMax(5, 8);
                    else if(zoneID <= 1)
                        crateAmount = new MinMax(4, 4);
                    else
                        crateAmount = new MinMax(4, 6);

                    // One player with perk p2_2_1 or build upgrade bu07 enables the matching flag
                    // for the whole group. The loop stops early once both flags are found.
                    bool moreCrates = false;
                    bool skeletonGiant = false;
                    for(int i = 0; i < Game.Players.Count; i++) {
                        if(Game.Players[i]?.SaveData == null) continue;
                        if(Game.Players[i].Perks.p2_2_1) moreCrates = true;
                        if(Game.Players[i].SaveData.BuildUpgrades.bu07) skeletonGiant = true;
                        if(moreCrates && skeletonGiant) break;
                    }
                    // With moreCrates the pool has one 0 fewer and one 6 more. The count rises to
                    // 7..8 from zone 5 up, or 5..6 below.
                    if(moreCrates) {
                        crates = new List<int> { 0, 0, 5, 5, 6, 6, 6, 6, 1, 2, 3, 4, 7, 9, 10, 13 };
                        crateAmount = zoneID >= 5 ? new MinMax(7, 8) : new MinMax(5, 6);
                    }
                    // Zone additions stack. For example, zone 5 adds 8, 11, 12 and 5 here, and two
                    // 16 entries further down.
                    if(zoneID >= 3) {
                        crates.Add(8);
                        crates.Add(11);
                    }
                    if(zoneID >= 5) {
                        crates.Add(12);
                        crates.Add(5);
                    }
                    // Zone 1 and below remove three 0 entries, which empties them from the default
                    // pool. With moreCrates only two exist, so the third Remove does nothing.
                    if(zoneID <= 1) {
                        crates.Remove(0);
                        crates.Remove(0);
                        crates.Remove(0);
                        if(Game.Difficulty >= 1) crates.Add(7);
                    }
                    // On difficulty 0 or higher, zone 7 drops two more 0 entries and zone 6 drops
                    // one.
                    if(Game.Difficulty >= 0) {
                        if(zoneID >= 7) {
                            crates.Remove(0);
                            crates.Remove(0);
                        }else if(zoneID >= 6)
                            crates.Remove(0);
                    }
                    if(zoneID >= 2) {
                        crates.Add(16);
                        if(zoneID >= 5) crates.Add(16);
                    }
                    // bu07 on any player adds type 15 once, in every zone.
                    if(skeletonGiant) crates.Add(15);

                    bool hasPerk1 = false;
                    int healthCrates = 0;
                    bool unlockCrateAdded = false;
                    bool pumpkinFacewear = false;
                    bool hasBasicPrimaries = true;
                    bool hasAllSidearms = true;
                    bool hasBasicMelees = true;
                    bool hasAdvancedMelees = true;
                    bool hasAdvancedPrimary = false;
                    // Per-player pass, skipping players without a character. Low health adds type
                    // 5 entries, hat buff 3 removes 0 entries, and save data sets the unlock
                    // flags.
                    for(int i = 0; i < Game.Players.Count; i++) {
                        if(Game.Players[i] == null || Game.Players[i].Character == null) continue;
                        if(Game.Players[i].Perks.p1) hasPerk1 = true;
                        // Health entries stop once healthCrates reaches 3, but the check comes
                        // before adding, so the total can pass 3. For example, a player at 60%
                        // health adds one (total 1), a second at 20% adds three (total 4), and a
                        // third adds none.
                        if(healthCrates < 3) {
                            if(Game.Players[i].Character.Health <= Game.Players[i].Character.HealthMax * 0.25f) {
                                crates.Add(5);
                                crates.Add(5);
                                crates.Add(5);
                                healthCrates += 3;
                            }else if(Game.Players[i].Character.Health <= Game.Players[i].Character.HealthMax * 0.5f) {
                                crates.Add(5);
                                crates.Add(5);
                                healthCrates += 2;
                            }else if(Game.Players[i].Character.Health <= Game.Players[i].Character.HealthMax * 0.8f) {
                                crates.Add(5);
                                healthCrates++;
                            }
                        }
                        // Each player with HatBuff 3 removes up to two more 0 entries.
                        if(Game.Players[i].HatBuff == 3) {
                            crates.Remove(0);
                            crates.Remove(0);
                        }
                        if(Game.Players[i].FacewearBuff == 18) pumpkinFacewear = true;
                        if(Game.Players[i].SaveData != null) {
                            // Type 13 is added once when any player still has a locked hat or
                            // facewear.
                            if(!unlockCrateAdded && (Game.Players[i].SaveData.HatUnlocks.Contains(false) || Game.Players[i].SaveData.FacewearUnlocks.Contains(false))) {
                                crates.Add(13);
                                unlockCrateAdded = true;
                            }
                            // hasAllSidearms, hasBasicPrimaries, hasBasicMelees and
                            // hasAdvancedMelees stay true only if every player with save data has
                            // the listed unlocks. hasAdvancedPrimary becomes true if any player
                            // has primary 3, 4 or 5. Players without save data do not affect any
                            // of them.
                            if(hasAllSidearms && Game.Players[i].SaveData.WeaponUnlocks_Sidearm.Contains(false)) hasAllSidearms = false;
                            if(!hasAdvancedPrimary && (Game.Players[i].SaveData.WeaponUnlocks_Primary[3] || Game.Players[i].SaveData.WeaponUnlocks_Primary[4] || Game.Players[i].SaveData.WeaponUnlocks_Primary[5])) hasAdvancedPrimary = true;
                            if(hasBasicPrimaries && (!(Game.Players[i].SaveData.WeaponUnlocks_Primary[0] && Game.Players[i].SaveData.WeaponUnlocks_Primary[1]) || !Game.Players[i].SaveData.WeaponUnlocks_Primary[2])) hasBasicPrimaries = false;
                            if(hasBasicMelees && (!(Game.Players[i].SaveData.WeaponUnlocks_Melee[1] && Game.Players[i].SaveData.WeaponUnlocks_Melee[4]) || !Game.Players[i].SaveData.WeaponUnlocks_Melee[5])) hasBasicMelees = false;
                            if(hasAdvancedMelees && (!Game.Players[i].SaveData.WeaponUnlocks_Melee[2] || !Game.Players[i].SaveData.WeaponUnlocks_Melee[6])) hasAdvancedMelees = false;
                        }
                    }
                    // Full unlocks remove crate types: 9 when all sidearms are unlocked, one 7 for
                    // each complete basic set from zone 3 up, and one 11 from zone 5 up with the
                    // advanced melees. With no advanced primary, another 8 is added from zone 3
                    // up.
                    if(hasAllSidearms) crates.Remove(9);
                    if(zoneID >= 3) {
                        if(hasBasicPrimaries) crates.Remove(7);
                        if(hasBasicMelees) crates.Remove(7);
                        if(!hasAdvancedPrimary) crates.Add(8);
                    }
                    if(zoneID >= 5 && hasAdvancedMelees) crates.Remove(11);
                    // From zone 2 up, type 14 is added once on difficulty 0 and twice on
                    // difficulty 1 or more.
                    if(Game.Difficulty >= 0 && zoneID >= 2) {
                        crates.Add(14);
                        if(Game.Difficulty >= 1) crates.Add(14);
                    }
                    // The third argument is 1 in zone 2 and below and 2 above. The last argument
                    // is -1 when any player has perk p1 or fewer than two tutorial encounters are
                    // done, and 7 otherwise.
                    GeneralLevel.SpawnRandomCrates(Game, crateAmount, crates, zoneID <= 2 ? 1 : 2, zoneID, (hasPerk1 || Game.Player.Progress.Tutorial_Encounters < 2) ? -1 : 7);

                    // Pumpkins spawn when any player has FacewearBuff 18, or during Halloween once
                    // KilledMacheteSlingerAtDiff is above -5. The last argument is true only when
                    // that facewear and Halloween both apply.
                    bool spawnPumpkins = pumpkinFacewear || (Game.CurrentSpecialEvent == Game.SpecialEvent.Halloween && Game.Player?.Progress != null && Game.Player.Progress.KilledMacheteSlingerAtDiff > -5);
                    if(spawnPumpkins)
                        GeneralLevel.SpawnRandomPumpkins(Game, zoneID, pumpkinFacewear && Game.CurrentSpecialEvent == Game.SpecialEvent.Halloween);
                    GeneralLevel.SpawnEventCharacter(Game);
                    // The enemy encounter is generated from the zone ID after all crates are
                    // placed.
                    Game.AIManager.StartEncounter(Game.AIManager.GenerateEncounter(zoneID));
                    break;
                }
                case PORT_CHURCH: {
                    // A fight starts a generated encounter tuned to this yard and slides in the
                    // barricade. The cast expects the new level to be a ChurchYard.
                    if(FightOutOfChurch) {
                        if(Game.AIManager != null) {
                            Encounter churchEncounter = Game.AIManager.GenerateEncounter(0);
                            churchEncounter.SpawnLeft = false;
                            churchEncounter.EnemiesIgnoreLevelCollision = false;
                            churchEncounter.SpawnInFrontOfX = 200f;
                            Game.AIManager.StartEncounter(churchEncounter);
                        }
                        (Game.Level as ChurchYard).SlideInBarricade(false);
                    }else {
                        // Without a fight, the exits light up at once. A shop carriage with the
                        // map carriage's inventory appears only when the map carriage's state is
                        // Church.
                        Game.Level.LightUpExits();
                        if(Carriage.State == MapCarriage.CarriageState.Church) {
                            Carriage carriage = new Carriage(Game);
                            carriage.Position = new Vector2f(1000f, 460f);
                            carriage.SetShopInventory(Carriage.ShopItemTypes, Carriage.ShopItemIDs);
                            Game.Layer_Objects.AddChild(carriage);
                        }
                    }
                    break;
                }
                case PORT_PUB: {
                    // Same flow as the church, using GenerateEncounter(5), the PubOutside
                    // barricade and the Pub carriage state.
                    if(FightOutOfPub) {
                        Encounter pubEncounter = Game.AIManager.GenerateEncounter(5);
                        pubEncounter.SpawnRight = false;
                        pubEncounter.EnemiesIgnoreLevelCollision = false;
                        pubEncounter.SpawnBehindOfX = 2420f;
                        Game.AIManager.StartEncounter(pubEncounter);
                        (Game.Level as PubOutside).SlideInBarricade(false);
                    }else {
                        Game.Level.LightUpExits();
                        if(Carriage.State == MapCarriage.CarriageState.Pub) {
                            Carriage carriage = new Carriage(Game);
                            carriage.FaceLeft = true;
                            carriage.Position = new Vector2f(1200f, 460f);
                            carriage.SetShopInventory(Carriage.ShopItemTypes, Carriage.ShopItemIDs);
                            Game.Layer_Objects.AddChild(carriage);
                        }
                    }
                    break;
                }
                case PORT_FARMHOUSE: {
                    // Boss levels share one pattern. The boss is spawned, then either moved aside
                    // and shown dead if progress says it was killed, or made the main boss. A
                    // spawn message is sent either way.
                    MacheteSlinger slinger = (MacheteSlinger)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_MacheteSlinger, new Vector2f(1500f, 800f), false);
                    if(Game.Player.Progress.KilledMacheteSlinger) {
                        slinger.X = 1400f;
                        slinger.SetAsDead();
                    }else
                        slinger.SetAsMainBoss(3, true);
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Character_MacheteSlinger, slinger);
                    break;
                }
                case PORT_SAWMILL: {
                    FatBoss fatBoss = (FatBoss)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_FatBoss, new Vector2f(2500f, 800f), false);
                    if(Game.Player.Progress.KilledFatBoss) {
                        fatBoss.X = 1400f;
                        fatBoss.SetAsDead();
                    }else
                        fatBoss.SetAsMainBoss(8, false);
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Character_FatBoss, fatBoss);
                    break;
                }
                case PORT_FISHERMAN: {
                    Fisherman fisherman = (Fisherman)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Fisherman, new Vector2f(2400f, 800f), false);
                    if(Game.Player.Progress.KilledFisherman) {
                        fisherman.X = 1400f;
                        fisherman.SetAsDead();
                    }else
                        fisherman.SetAsMainBoss(7, false);
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Character_Fisherman, fisherman);

                    // With WoodWorkerLocation 0, the lumberjack character stands on the beach.
                    // Otherwise a fireplace sprite and a small collision box fill the same spot.
                    if(Game.Player.Progress.WoodWorkerLocation == 0) {
                        Beach beach = Game.Level as Beach;
                        beach.LumberJack = new LumberJack(Game);
                        beach.LumberJack.Position = new Vector2f(600f, 550f);
                        Game.Layer_Objects.AddChild(beach.LumberJack);
                    }else {
                        AnimatedSprite firePlace = Graphics.GetAnimatedSprite(Game, "character/lumberJack/firePlace.xml", true, true);
                        firePlace.Position = new Vector2f(600f, 550f);
                        Game.Layer_Objects.AddChild(firePlace);
                        Game.Level.AddConvexShape(566, 544, 648, 544, 648, 560, 566, 560);
                    }

                    // Players start from (100, 800), 100 px apart. For example, the third player
                    // (i = 2) is placed at (300, 800).
                    Game.Level.PlayerSpawnPos = new Vector2f(100f, 800f);
                    for(int i = 0; i < Game.Players.Count; i++) {
                        if(Game.Players[i] == null || Game.Players[i].Character == null) continue;
                        Game.Players[i].Character.Position = Game.Level.PlayerSpawnPos + new Vector2f(100 * i, 0f);
                    }
                    break;
                }
                case PORT_GOLIATH: {
                    Goliath goliath = (Goliath)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Goliath, new Vector2f(3000f, 800f), false);
                    if(Game.Player.Progress.KilledGoliath) {
                        goliath.X = 1800f;
                        goliath.SetAsDead();
                    }else
                        goliath.SetAsMainBoss(6, false);
                    Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Character_Goliath, goliath);
                    break;
                }
                case PORT_HOSPITAL: {
                    // A killed surgeon is moved and shown dead. A living one is linked to the
                    // Hospital level, which then sets up its fires, and its AI starts in phase 1.
                    Surgeon surgeon = (Surgeon)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Surgeon, new Vector2f(3000f, 692f), true);
                    if(Game.Player.Progress.KilledSurgeon) {
                        surgeon.Position = new Vector2f(1500f, 740f);
                        surgeon.SetAsDead();
                    }else {
                        surgeon.SetAsMainBoss(14, false);
                        Hospital hospital = Game.Level as Hospital;
                        if(hospital != null) {
                            hospital.SurgeonBoss = surgeon;
                            hospital.SetupFires();
                        }
                        (surgeon.AI as SurgeonAI).SetPhase(1);
                    }
                    break;
                }
                case PORT_TOWERBRIDGE: {
                    // Once the bridge is cleared, it is a passage with lit exits and Roam3 music,
                    // and the music is not restarted when it is already playing.
                    if(Game.Player.SaveData.Progress.ClearedTowerBridge) {
                        Game.Level.LightUpExits();
                        if(Audio.Music.Name != Assets.Music_Roam3)
                            Audio.PlayMusic(Assets.Music_Roam3, 0, true, true, 1f, 0.6f, true);
                    }else {
                        // Uncleared: a gauntlet of five bosses, each with 300000 health and facing
                        // left, escorted by zombies (plus six bats for the first boss) placed
                        // within 200 px horizontally and 120 px vertically of it. Bosses and
                        // escorts have no target and only search while on screen. The machete
                        // slinger also gets 5000 attack damage and cannot spew bats.
                        MacheteSlinger slinger = (MacheteSlinger)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_MacheteSlinger, new Vector2f(2120f, 780f), false);
                        slinger.HealthMax = 300000;
                        slinger.Health = slinger.HealthMax;
                        slinger.AttackDamage = 5000;
                        slinger.ScaleX = -1f;
                        slinger.AI.SearchForTargetOnlyWhenOnScreen = true;
                        slinger.AI.SetTarget(null);
                        slinger.AI.IgnoreDamage = false;
                        slinger.CanSpewBats = false;
                        for(int i = 0; i < 6; i++) {
                            Zombie zombie = (Zombie)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, slinger.Position + new Vector2f(Utils.RandomInt(-200, 200), Utils.RandomInt(-120, 120)), false);
                            zombie.AI.SearchForTargetOnlyWhenOnScreen = true;
                            zombie.AI.SetTarget(null);
                            zombie.AI.IgnoreDamage = false;
                            zombie.ScaleX = Utils.RandomInt(0, 1) == 0 ? 1 : -1;
                        }
                        for(int i = 0; i < 6; i++) {
                            Bat bat = (Bat)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Bat, slinger.Position + new Vector2f(Utils.RandomInt(-200, 200), Utils.RandomInt(-120, 120)), false);
                            bat.AI.SearchForTargetOnlyWhenOnScreen = true;
                            bat.AI.SetTarget(null);
                            bat.AI.IgnoreDamage = false;
                            bat.AI.SearchForTarget = true;
                            bat.ScaleX = Utils.RandomInt(0, 1) == 0 ? 1 : -1;
                        }

                        Fisherman fisherman = (Fisherman)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Fisherman, new Vector2f(3500f, 780f), false);
                        fisherman.HealthMax = 300000;
                        fisherman.Health = fisherman.HealthMax;
                        fisherman.ScaleX = -1f;
                        fisherman.AI.SearchForTargetOnlyWhenOnScreen = true;
                        fisherman.AI.SetTarget(null);
                        fisherman.AI.IgnoreDamage = false;
                        for(int i = 0; i < 10; i++) {
                            Zombie zombie = (Zombie)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, fisherman.Position + new Vector2f(Utils.RandomInt(-200, 200), Utils.RandomInt(-120, 120)), false);
                            zombie.AI.SearchForTargetOnlyWhenOnScreen = true;
                            zombie.AI.SetTarget(null);
                            zombie.AI.IgnoreDamage = false;
                            zombie.ScaleX = Utils.RandomInt(0, 1) == 0 ? 1 : -1;
                        }

                        FatBoss fatBoss = (FatBoss)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_FatBoss, new Vector2f(5000f, 780f), false);
                        fatBoss.HealthMax = 300000;
                        fatBoss.Health = fatBoss.HealthMax;
                        fatBoss.ScaleX = -1f;
                        fatBoss.AI.SearchForTargetOnlyWhenOnScreen = true;
                        fatBoss.AI.SetTarget(null);
                        fatBoss.AI.IgnoreDamage = false;
                        for(int i = 0; i < 6; i++) {
                            Zombie zombie = (Zombie)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, fatBoss.Position + new Vector2f(Utils.RandomInt(-200, 200), Utils.RandomInt(-120, 120)), false);
                            zombie.AI.SearchForTargetOnlyWhenOnScreen = true;
                            zombie.AI.SetTarget(null);
                            zombie.AI.IgnoreDamage = false;
                            zombie.ScaleX = Utils.RandomInt(0, 1) == 0 ? 1 : -1;
                        }

                        // Two crates sit just past the third boss.
                        Crate crate1 = new Crate(Game, 5, -1);
                        crate1.Position = new Vector2f(5400f, 520f);
                        Game.Layer_Objects.AddChild(crate1);
                        Crate crate2 = new Crate(Game, 6, -1);
                        crate2.Position = new Vector2f(5440f, 565f);
                        Game.Layer_Objects.AddChild(crate2);

                        Goliath goliath = (Goliath)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Goliath, new Vector2f(6500f, 780f), false);
                        goliath.HealthMax = 300000;
                        goliath.Health = goliath.HealthMax;
                        goliath.ScaleX = -1f;
                        goliath.AI.SearchForTargetOnlyWhenOnScreen = true;
                        goliath.AI.SetTarget(null);
                        goliath.AI.IgnoreDamage = false;
                        for(int i = 0; i < 12; i++) {
                            Zombie zombie = (Zombie)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, goliath.Position + new Vector2f(Utils.RandomInt(-200, 200), Utils.RandomInt(-120, 120)), false);
                            zombie.AI.SearchForTargetOnlyWhenOnScreen = true;
                            zombie.AI.SetTarget(null);
                            zombie.AI.IgnoreDamage = false;
                            zombie.ScaleX = Utils.RandomInt(0, 1) == 0 ? 1 : -1;
                        }

                        // The surgeon starts in AI phase 4 with armoured zombies and is linked to
                        // the TowerBridge level.
                        Surgeon surgeon = (Surgeon)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Surgeon, new Vector2f(7500f, 780f), false);
                        surgeon.HealthMax = 300000;
                        surgeon.Health = surgeon.HealthMax;
                        (surgeon.AI as SurgeonAI).Phase = 4;
                        surgeon.ScaleX = -1f;
                        surgeon.AI.SearchForTargetOnlyWhenOnScreen = true;
                        surgeon.AI.SearchForTarget = true;
                        surgeon.AI.SetTarget(null);
                        surgeon.AI.IgnoreDamage = false;
                        for(int i = 0; i < 6; i++) {
                            Zombie zombie = (Zombie)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_ZombieModdedPlusArmour, surgeon.Position + new Vector2f(Utils.RandomInt(-200, 200), Utils.RandomInt(-120, 120)), false);
                            zombie.AI.SearchForTargetOnlyWhenOnScreen = true;
                            zombie.AI.SetTarget(null);
                            zombie.AI.IgnoreDamage = false;
                            zombie.ScaleX = Utils.RandomInt(0, 1) == 0 ? 1 : -1;
                        }
                        (Game.Level as TowerBridge).SurgeonBoss = surgeon;

                        // Background zombie spawning. The interval is 1500, or 2500 on difficulty
                        // -1 or lower and 1000 on 1 or higher. MaxEnemies is 45, 40 or 50 to
                        // match.
                        int spawnInterval = 1500;
                        if(Game.Difficulty <= -1) {
                            spawnInterval = 2500;
                            Game.AIManager.MaxEnemies = 40;
                        }else if(Game.Difficulty >= 1) {
                            spawnInterval = 1000;
                            Game.AIManager.MaxEnemies = 50;
                        }else
                            Game.AIManager.MaxEnemies = 45;
                        if(Game.Players.Count >= 1) {
                            Game.AIManager.MaxEnemies = Math.Min(Game.AIManager.MaxEnemies + (uint)(Game.AIManager.MaxEnemies * ((Game.Players.Count - 1) * 0.25f)), 38u);
                            // Each extra player cuts the interval by 20%: 1500 becomes 1200 with
                            // two players and 600 with four. MaxEnemies is raised by 25% per extra
                            // player and then limited to 38.
                            spawnInterval = (int)(spawnInterval * (1f - (Game.Players.Count - 1) * 0.2f));
                        }
                        Game.AIManager.SpawnDown = false;
                        Game.AIManager.SpawnLeft = false;
                        Game.AIManager.SpawnJustOffCam = true;
                        // Zombies enter only from a strip at x -60..-30 and y 600..850, just off
                        // camera.
                        Game.AIManager.SpawnAreas = new List<SpawnArea> { new SpawnArea(new FloatRect(-60f, 600f, 30f, 250f), default(Vector2f), new Vector2f(75f, 0f)) };
                        Game.AIManager.EnemiesIgnoreLevelCollision = false;
                        Game.AIManager.SpawnEnemiesOverTime(ObjectSpawnType.Character_Zombie, -1, spawnInterval, 0);
                        Game.AIManager.ClearEncounterOnNoMoreSpecials = true;
                        Audio.PlayMusic(Assets.Music_Bridge, 0, true, true, 1f, 0.6f, false);
                        // Loads the two Boss_FinishHim sound buffers ahead of use.
                        Audio.GetSoundBuffer(Assets.Music_Boss_FinishHim, true, true);
                        Audio.GetSoundBuffer(Assets.Music_Boss_FinishHimHit, true, true);
                    }
                    break;
                }
                case PORT_TOWERBRIDGE2:
                    Game.Level.LightUpExits();
                    break;
                case PORT_PARLIAMENT: {
                    // Parliament fight with no coin drops and no zombie hats. The wizard is
                    // hidden, then made to appear at its spawn point. When the level is a
                    // ParliamentBuilding, it is given the wizard and starts its AI.
                    Game.AIManager.CoinDrops = false;
                    Game.AIManager.ZombiesCanHaveHats = false;
                    Game.AIManager.EnemiesIgnoreLevelCollision = false;
                    Wizard wizard = (Wizard)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Wizard, new Vector2f(1540f, 800f), true);
                    wizard.SetAsMainBoss(15, true);
                    wizard.Hide(false);
                    wizard.Appear(new Vector2f(1540f, 800f), false);
                    if(Game.Level is ParliamentBuilding) {
                        (Game.Level as ParliamentBuilding).Wizard = wizard;
                        (Game.Level as ParliamentBuilding).SetupLevelAI(0);
                    }
                    break;
                }
                case PORT_SKELETONGIANT: {
                    // Dropping the gravestone reference lets SpawnPossibleMiniGame place a new
                    // gravestone later, since it adds one only while GravestoneIcon is null.
                    GravestoneIcon = null;
                    SkeletonBoss skeleton = (SkeletonBoss)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_SkeletonBoss, new Vector2f(2900f, 862f), true);
                    skeleton.SetAsMainBoss(17, true);
                    break;
                }
                case MINIGAME_DEFENCE: {
                    // Gatling defence. A coin flip chooses the defended side, and decorations,
                    // wall, gun, spawn points, crates and enemy side are all mirrored by it.
                    bool leftSide = Utils.RandomInt(0, 1) == 1;
                    Forest forest = Game.Level as Forest;
                    // Forest decorations within 1500 px of the defended edge are moved to a random
                    // x in the rest of the level. The list is then set to null.
                    if(forest != null && forest.Decorations != null) {
                        for(int i = 0; i < forest.Decorations.Count; i++) {
                            if(leftSide) {
                                if(forest.Decorations[i].X < 1500f)
                                    forest.Decorations[i].X = Utils.RandomInt(1500f, Game.Level.Boundaries.Width);
                            }else {
                                if(forest.Decorations[i].X > Game.Level.Boundaries.Width - 1500f)
                                    forest.Decorations[i].X = Utils.RandomInt(0f, Game.Level.Boundaries.Width - 1500f);
                            }
                        }
                        forest.Decorations = null;
                    }

                    DefenceWall wall = new DefenceWall(Game);
                    wall.LeftSide = leftSide;
                    Game.Layer_Objects.AddChild(wall);

                    if(leftSide) {
                        GatlingGun gun = new GatlingGun(Game);
                        gun.Position = new Vector2f(400f, 750f);
                        Game.Layer_Objects.AddChild(gun);

                        // Four spawn points near the gun. In local multiplayer each player takes
                        // the point at their index; otherwise only the local player is placed.
                        Game.Level.PlayerSpawnPositions = new List<Vector2f> {
                            new Vector2f(280f, 750f), new Vector2f(495f, 672f), new Vector2f(408f, 792f), new Vector2f(314f, 642f)
                        };
                        if(Game.LocalMultiplayer) {
                            for(int i = 0; i < Game.Players.Count; i++) {
                                if(Game.Players[i] != null && Game.Players[i].Character != null)
                                    Game.Players[i].Character.Position = Game.Level.PlayerSpawnPositions[i];
                            }
                        }else
                            Game.Player.Character.Position = Game.Level.PlayerSpawnPositions[0];

                        // Crate offsets are relative to the wall: each crate is set to its offset,
                        // and then the wall position is added.
                        Vector2f[] cratePositions = new Vector2f[] {
                            new Vector2f(261f, 5f), new Vector2f(335f, 40f), new Vector2f(422f, 40.01f),
                            new Vector2f(-22f, 260.01f), new Vector2f(66f, 260.02f), new Vector2f(153f, 260.03f), new Vector2f(240f, 260.04f),
                            new Vector2f(353f, 101.01f), new Vector2f(448f, 101.02f), new Vector2f(545f, 101.03f),
                            new Vector2f(313f, 154.01f), new Vector2f(408f, 154.02f), new Vector2f(505f, 154.03f),
                            new Vector2f(273f, 214.01f), new Vector2f(367f, 214.02f), new Vector2f(465f, 214.03f)
                        };
                        for(int i = 0; i < cratePositions.Length; i++) {
                            SimpleCrate crate = new SimpleCrate(Game);
                            crate.SyncOverNetwork(-1, true, false, false);
                            Game.Layer_Objects.AddChild(crate);
                            crate.SetPosition(cratePositions[i].X, cratePositions[i].Y);
                            crate.Position += wall.Position;
                        }
                    }else {
                        GatlingGun gun = new GatlingGun(Game);
                        gun.Position = new Vector2f(Game.Level.Boundaries.Width - 400f, 750f);
                        gun.Flip();
                        Game.Layer_Objects.AddChild(gun);

                        Game.Level.PlayerSpawnPositions = new List<Vector2f> {
                            new Vector2f(Game.Level.Boundaries.Width - 280f, 750f), new Vector2f(2325f, 680f), new Vector2f(2422f, 795f), new Vector2f(2509f, 651f)
                        };
                        if(Game.LocalMultiplayer) {
                            for(int i = 0; i < Game.Players.Count; i++) {
                                if(Game.Players[i] != null && Game.Players[i].Character != null)
                                    Game.Players[i].Character.Position = Game.Level.PlayerSpawnPositions[i];
                            }
                        }else
                            Game.Player.Character.Position = Game.Level.PlayerSpawnPositions[0];

                        Vector2f[] cratePositions = new Vector2f[] {
                            new Vector2f(-261f, 11f), new Vector2f(-335f, 40f), new Vector2f(-422f, 40.01f),
                            new Vector2f(-240f, 278.01f), new Vector2f(-153f, 278.04f), new Vector2f(-66f, 278.03f), new Vector2f(18f, 278.02f),
                            new Vector2f(-545f, 101.03f), new Vector2f(-448f, 101.02f), new Vector2f(-353f, 101.01f),
                            new Vector2f(-505f, 154.03f), new Vector2f(-408f, 154.02f), new Vector2f(-313f, 154.01f),
                            new Vector2f(-465f, 214.03f), new Vector2f(-367f, 214.02f), new Vector2f(-273f, 214.01f)
                        };
                        for(int i = 0; i < cratePositions.Length; i++) {
                            SimpleCrate crate = new SimpleCrate(Game);
                            // Right-side crates use negated offsets and a flipped model.
                            crate.Model.ScaleX = -1;
                            crate.SyncOverNetwork(-1, true, false, false);
                            Game.Layer_Objects.AddChild(crate);
                            crate.SetPosition(cratePositions[i].X, cratePositions[i].Y);
                            crate.Position += wall.Position;
                        }
                    }

                    // Encounter settings: MinEnemies 40, MaxEnemies 60, SpawnInterval 750, and
                    // 380..400 zombies in groups. Enemies come only from the side away from the
                    // wall, beyond 1500 px from the defended edge.
                    Encounter defence = new Encounter(Game, Game.AIManager, 6);
                    defence.MaxEnemies = 60;
                    defence.MinEnemies = 40;
                    defence.SpawnInterval = 750;
                    defence.SpawnChances = new List<int> { 0 };
                    defence.SpawnJustOffCam = true;
                    defence.SpawnBoundsOffset = new MinMax(250, 300);
                    defence.AIDontMoveOnYAxisUntilDistance = new MinMax(750, 1200);
                    defence.EnemiesIgnoreLevelCollision = false;
                    defence.SpawnInfo.Add(new EnemySpawnInfo { Type = ObjectSpawnType.Character_Zombie, Amount = Utils.RandomInt(380, 400), Max = 80, GroupSize = new MinMax(1, 6), GroupChance = 6 });
                    defence.SpawnDown = false;
                    if(leftSide) {
                        defence.SpawnLeft = false;
                        defence.SpawnInFrontOfX = 1500f;
                    }else {
                        defence.SpawnRight = false;
                        defence.SpawnBehindOfX = Game.Level.Boundaries.Width - 1500f;
                    }
                    defence.ZombiesCanHaveHats = false;

                    // Difficulty -1 or lower lowers the counts and slows spawning. Difficulty 1 or
                    // higher raises the enemy limits, group size and group chance.
                    if(Game.Difficulty <= -1) {
                        defence.MaxEnemies = 50;
                        defence.MinEnemies = 30;
                        defence.SpawnInterval = 900;
                        defence.SpawnInfo[0].Amount = Utils.RandomInt(280, 300);
                        defence.SpawnInfo[0].GroupSize = new MinMax(1, 4);
                        defence.SpawnInfo[0].GroupChance = 5;
                    }else if(Game.Difficulty >= 1) {
                        defence.MaxEnemies = 70;
                        defence.MinEnemies = 50;
                        defence.SpawnInfo[0].GroupSize = new MinMax(2, 8);
                        defence.SpawnInfo[0].GroupChance = 8;
                    }
                    // Extra players scale the encounter within limits. For example, three players
                    // on normal give MinEnemies min(60, 40 + 12) = 52, SpawnInterval max(300, 750
                    // - 240) = 510, GroupSize.Max min(14, 6 + 6) = 12 and GroupChance min(9, 6 +
                    // 2) = 8.
                    if(Game.Players.Count > 1) {
                        defence.MinEnemies = (uint)Math.Min(60L, defence.MinEnemies + 6 * (Game.Players.Count - 1));
                        defence.SpawnInterval = (uint)Math.Max(300L, defence.SpawnInterval - 120 * (Game.Players.Count - 1));
                        defence.SpawnInfo[0].GroupSize.Max = Math.Min(14, defence.SpawnInfo[0].GroupSize.Max + 3 * (Game.Players.Count - 1));
                        defence.SpawnInfo[0].GroupChance = Math.Min(9, defence.SpawnInfo[0].GroupChance + (Game.Players.Count - 1));
                    }

                    Game.Level.FastCorpseFading = true;
                    Game.AIManager.StartEncounter(defence);
                    // Loads the debris sprite data ahead of use.
                    Graphics.GetAnimatedSpriteData("object/surfing/boxDebris.xml");

                    GraphicPopup popup = new GraphicPopup(Game, "gui/text/defence.xml", 4f, true, 1f, 0.5f, 0f, 255f, 10f, 0f);
                    popup.Position = new Vector2f(Game.Size.X / 2, 200f);
                    Game.Layer_GUI.AddChild(popup);
                    break;
                }
                case MINIGAME_TREASURE: {
                    // Treasure hunt. Xmas gives the snow variant, with more money, more crates and
                    // one wolf hole.
                    bool snow = Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas;
                    Game.Level.MiniGameTreasureTime = 120f;
                    // A shovel is dropped for each player already in this level, 100 px apart and
                    // below the spawn point.
                    for(int i = 0; i < Game.Players.Count; i++) {
                        if(Game.Players[i] == null || Game.Players[i].LevelID != Game.Level.ID) continue;
                        MeleeWeaponPickup shovel = new MeleeWeaponPickup(Game, 9);
                        shovel.Position = Game.Level.PlayerSpawnPos + new Vector2f(100 * i, 100f);
                        Game.Layer_Objects.AddChild(shovel);
                    }

                    // Money and Easter eggs are budgets spread over the holes. Eggs are non-zero
                    // only at Easter.
                    int money = snow ? Utils.RandomInt(600, 800) : Utils.RandomInt(400, 500);
                    int eggs = Game.CurrentSpecialEvent == Game.SpecialEvent.Easter ? Utils.RandomInt(100, 300) : 0;
                    Game.Level.Holes = new List<Hole>();
                    // The level is tiled into 74 x 44 cells, one hole each. A 2000 x 500 level
                    // gives 27 columns and 11 rows, and the first hole sits at (Left + 46, Top +
                    // 24).
                    int columns = (int)Math.Floor(Game.Level.Boundaries.Width / 74f);
                    int rows = (int)Math.Floor(Game.Level.Boundaries.Height / 44f);
                    for(int x = 0; x < columns; x++) {
                        for(int y = 0; y < rows; y++) {
                            Hole hole = new Hole(Game);
                            hole.SetPosition(Game.Level.Boundaries.Left + 46f + x * 74, Game.Level.Boundaries.Top + 24f + y * 44);
                            Game.Level.Holes.Add(hole);
                            Game.Layer_Other.AddChild(hole);
                            // Each hole gets money with 1-in-3 odds, capped by what is left of the
                            // budget. It gets eggs with 1-in-7 odds and bones with 1-in-11 odds.
                            if(money > 0 && Utils.RandomInt(0, 2) == 0) {
                                hole.Money = snow ? Math.Min(Utils.RandomInt(1, 10), money) : Math.Min(Utils.RandomInt(1, 6), money);
                                money -= hole.Money;
                            }
                            if(eggs > 0 && Utils.RandomInt(0, 6) == 0) {
                                hole.EasterEggs = Utils.RandomInt(1, 5);
                                eggs -= hole.EasterEggs;
                            }
                            if(Utils.RandomInt(0, 10) == 0)
                                hole.Bones = true;
                        }
                    }

                    // Exactly one random hole holds the chest.
                    Hole treasure = Game.Level.Holes[Utils.RandomInt(0, Game.Level.Holes.Count - 1)];
                    treasure.TreasureChest = true;

                    List<Hole> crateHoles = new List<Hole>();
                    // Places 20 crates (25 in snow) on distinct holes other than the chest by
                    // retrying random picks. The grid must have more holes than crates for this
                    // loop to end.
                    int crateCount = snow ? 25 : 20;
                    while(crateCount > 0) {
                        Hole hole = Game.Level.Holes[Utils.RandomInt(0, Game.Level.Holes.Count - 1)];
                        if(hole.Crate || hole.TreasureChest) continue;
                        hole.Crate = true;
                        crateCount--;
                        crateHoles.Add(hole);
                    }
                    // In snow, one crate hole becomes the wolf hole. It stays in crateHoles, so
                    // its neighbours are still hinted as crate neighbours.
                    if(snow) {
                        int wolf = Utils.RandomInt(0, crateHoles.Count - 1);
                        crateHoles[wolf].Crate = false;
                        crateHoles[wolf].ReinWolf = true;
                    }

                    // Hints: the chest, crate and wolf holes get 2. Other holes get 2 within one
                    // cell of the chest and 1 within two cells. Holes still at 0 get 2 when they
                    // lie within one cell of any crate hole.
                    foreach(Hole hole in Game.Level.Holes) {
                        if(hole.TreasureChest || hole.Crate || hole.ReinWolf) {
                            hole.SetHint(2);
                        }else {
                            if(Math.Abs(hole.X - treasure.X) <= 74f && Math.Abs(hole.Y - treasure.Y) <= 44f)
                                hole.SetHint(2);
                            else if(Math.Abs(hole.X - treasure.X) <= 148f && Math.Abs(hole.Y - treasure.Y) <= 88f)
                                hole.SetHint(1);
                            if(hole.Hint != 0) continue;

                            foreach(Hole crateHole in crateHoles) {
                                if(Math.Abs(hole.X - crateHole.X) <= 74f && Math.Abs(hole.Y - crateHole.Y) <= 44f) {
                                    hole.SetHint(2);
                                    break;
                                }
                            }
                        }
                    }

                    Graphics.GetAnimatedSpriteData("effect/dirt.xml");
                    Graphics.GetAnimatedSpriteData("effect/sand.xml");

                    GraphicPopup popup = new GraphicPopup(Game, "gui/text/treasure.xml", 6f, true, 1f, 0.5f, 0f, 255f, 10f, 0f);
                    popup.Position = new Vector2f(Game.Size.X / 2, 200f);
                    Game.Layer_GUI.AddChild(popup);

                    MessageFade message = new MessageFade(Game, Language.UI_MINIGAME_TREASAURE, 30u, new Vector2f(Game.Size.X / 2, 325f), null, 5000d, true, 10, null);
                    Game.Layer_GUI.AddChild(message);
                    Audio.PlayMusic(Assets.Music_Roam, 0, true, true, 1f, 0.6f, true);
                    break;
                }
                case MINIGAME_MAYHEM: {
                    // Mayhem: survival waves with kill tracking, an 80-enemy cap, no coin drops
                    // and no zombie hats.
                    Game.AIManager.StartWave(-1, 150, 3, 12);
                    Game.AIManager.MaxEnemies = 80;
                    Game.AIManager.CoinDrops = false;
                    Game.AIManager.TrackKills = true;
                    Game.AIManager.SurvivalMode = true;
                    Game.AIManager.ZombiesCanHaveHats = false;

                    GraphicPopup popup = new GraphicPopup(Game, "gui/text/mayhem.xml", 6f, true, 1f, 0.5f, 0f, 255f, 10f, 0f);
                    popup.Position = new Vector2f(Game.Size.X / 2, 200f);
                    Game.Layer_GUI.AddChild(popup);

                    MessageFade message1 = new MessageFade(Game, Language.UI_MINIGAME_MAYHEM1, 30u, new Vector2f(Game.Size.X / 2, 325f), null, 5000d, true, 10, null);
                    Game.Layer_GUI.AddChild(message1);
                    MessageFade message2 = new MessageFade(Game, Game.Players.Count > 1 ? Language.UI_MINIGAME_MAYHEM3 : Language.UI_MINIGAME_MAYHEM2, 30u, message1.Position + new Vector2f(0f, 35f), null, 5000d, true, 10, null);
                    Game.Layer_GUI.AddChild(message2);

                    // The hat reward panel is shown only when there is neither local nor online
                    // multiplayer. It is added as a child of the popup.
                    if(!Game.LocalMultiplayer && !Game.Multiplayer) {
                        DisplayObject rewards = new DisplayObject();
                        rewards.Position = new Vector2f(0f, 390f);
                        rewards.SetScale(2f);
                        popup.AddChild(rewards);

                        // Three slots at x -204, -24 and 156. Slot i shows hat unlock 26 + i,
                        // drawn in gold when already unlocked, with kill goals 500, 1,000 and
                        // 2,000 put into UI_KILLS in place of '^'.
                        for(int i = 0; i < 3; i++) {
                            AnimatedSprite back = Graphics.GetAnimatedSprite(Game, "gui/hud/itemBack.xml", false, false);
                            back.GotoAndStop(1);
                            back.X = -24f;
                            if(i == 0)
                                back.X -= 180f;
                            else if(i == 2)
                                back.X += 180f;
                            rewards.AddChild(back);

                            bool unlocked = Game.Player?.SaveData != null && Game.Player.SaveData.HatUnlocks[26 + i];
                            if(unlocked) {
                                AnimatedSprite over = Graphics.GetAnimatedSprite(Game, "gui/hud/itemOver.xml", false, false);
                                over.Position = back.Position;
                                over.GotoAndStop(2);
                                over.SetColor(new Color(255, 223, 0), true, false);
                                rewards.AddChild(over);
                            }

                            AnimatedSprite hat = Graphics.GetAnimatedSprite(Game, "gui/icon/hatUnlocks.xml", false, false);
                            hat.GotoAndStop(i + 1);
                            hat.Position = back.Position;
                            rewards.AddChild(hat);

                            string kills = "500";
                            if(i == 1)
                                kills = "1,000";
                            else if(i == 2)
                                kills = "2,000";
                            TextOutlined text = new TextOutlined(Language.UI_KILLS.Replace("^", kills), Fonts.Default, 20u, 2f, new Vector2f(0f, 2f));
                            // Centres the label under its slot by subtracting half the text width
                            // and adding 24, 52 px below the slot.
                            text.Position = back.Position + new Vector2f(-(text.GetLocalBounds().Width / 2f) + 24f, 52f);
                            if(unlocked)
                                text.Text.FillColor = new Color(255, 223, 0);
                            rewards.AddChild(text);
                        }
                    }
                    Audio.PlayMusic(Assets.Music_Mayhem, 0, true, true, 1f, 0.6f, true);
                    break;
                }
                case PORT_CARRIAGE: {
                    Game.Level.LightUpExits();
                    // Carriage visit. A shop carriage at the level centre faces the same way as
                    // the map carriage (ScaleX -1 sets FaceLeft) and copies its inventory.
                    Carriage carriage = new Carriage(Game);
                    carriage.Position = new Vector2f(Game.Level.Boundaries.Width / 2f, 460f);
                    if(Carriage.ScaleX == -1f)
                        carriage.FaceLeft = true;
                    carriage.SetShopInventory(Carriage.ShopItemTypes, Carriage.ShopItemIDs);
                    Game.Layer_Objects.AddChild(carriage);

                    // In the forest, decorations within 170 px horizontally of the carriage are
                    // removed.
                    if(Game.CurrentLevel == Game.LEVEL.FOREST) {
                        for(int i = 0; i < Game.Layer_Objects.NumChildren; i++) {
                            if(!(Game.Layer_Objects.GetChildAt(i) is Decoration)) continue;
                            if(Game.Layer_Objects.GetChildAt(i).X > carriage.X + 170f || Game.Layer_Objects.GetChildAt(i).X < carriage.X - 170f) continue;
                            Game.Layer_Objects.RemoveChildAt(i, false, true);
                        }
                    }
                    break;
                }
                case PORT_RANDOMHOUSE: {
                    if(Game.AIManager != null)
                        Game.AIManager.EnemyCount++;
                    // Outside the city, a new building is placed 400 px left of centre when its
                    // ScaleX is 1 (right otherwise), registered in Game.Level.Buildings, given a
                    // door and synced. In the city, a random existing building of Type 0 gets its
                    // door shown and made interactive.
                    if(Game.CurrentLevel != Game.LEVEL.CITY) {
                        Building house = new Building(Game);
                        house.Setup(2);
                        house.Position = new Vector2f(Game.Level.Boundaries.Width / 2f + (house.ScaleX == 1f ? -400 : 400), Game.Level.Boundaries.Top);
                        Game.Layer_Objects.AddChild(house);
                        if(Game.Level.Buildings == null)
                            Game.Level.Buildings = new List<Building>();
                        Game.Level.Buildings.Add(house);
                        house.AddDoorBacking();
                        house.AddInteractDoor();
                        house.SyncOverNetwork(-1, false, false, false);
                    }else {
                        List<int> houses = new List<int>();
                        for(int i = 0; i < Game.Level.Buildings.Count; i++) {
                            if(Game.Level.Buildings[i].Type == 0)
                                houses.Add(i);
                        }
                        // With no such building, the case breaks early, which also skips the
                        // Halloween pumpkins.
                        if(houses.Count == 0) break;

                        Building house = Game.Level.Buildings[houses[Utils.RandomInt(0, houses.Count - 1)]];
                        house.GetNode("door", false, 10, false).Show();
                        house.AddInteractDoor();
                    }
                    if(Game.CurrentSpecialEvent == Game.SpecialEvent.Halloween)
                        GeneralLevel.SpawnRandomPumpkins(Game, zoneID, false);
                    break;
                }
                case PORT_BASEDEFENCE_FOREST: {
                    // On the first base visit, 30 idle zombies fill the level, each with no target
                    // or waypoints and searching only when on screen within OnScreenDist 720, and
                    // the exits are dimmed.
                    if(!Game.Player.SaveData.Progress.ClearedInitBase) {
                        for(int i = 0; i < 30; i++) {
                            Zombie zombie = (Zombie)Game.AIManager.SpawnEnemy(ObjectSpawnType.Character_Zombie, new Vector2f(800f, 800f), false);
                            zombie.Model.GotoAndStop(Utils.RandomInt(0, 1) == 0 ? 1 : 2);
                            zombie.AI.SearchForTargetOnlyWhenOnScreen = true;
                            zombie.AI.OnScreenDist = 720f;
                            zombie.AI.RemoveWaypoints(false);
                            zombie.AI.SetTarget(null);
                            zombie.AI.LookAtTarget = null;
                            zombie.AI.IgnoreDamage = false;
                            zombie.ScaleX = Utils.RandomInt(0, 1) == 0 ? 1 : -1;

                            // Up to 10 random positions are tried per zombie while it overlaps a
                            // collision shape or a CollisionEntity. After the tenth try it keeps
                            // the last position, even if that overlaps.
                            int attempts = 0;
                            bool colliding;
                            do {
                                colliding = false;
                                attempts++;
                                zombie.Position = new Vector2f(Utils.RandomInt(200f, Game.Level.Boundaries.Width - 500f), Utils.RandomInt(Game.Level.Boundaries.Top + 20f, Game.Level.Boundaries.Top + Game.Level.Boundaries.Height - 40f));
                                if(Game.Level.CollisionShapes != null) {
                                    for(int j = 0; j < Game.Level.CollisionShapes.Count; j++) {
                                        if(zombie.IsCollidingWithBody(Game.Level.CollisionShapes[j])) {
                                            colliding = true;
                                            break;
                                        }
                                    }
                                }
                                for(int j = 0; j < Game.Level.CollisionList.Count; j++) {
                                    CollisionEntity entity = Game.Level.CollisionList[j] as CollisionEntity;
                                    if(entity != null && zombie.IsCollidingWithBody(entity, false, default(Vector2f))) {
                                        colliding = true;
                                        break;
                                    }
                                }
                            }while(colliding && attempts < 10);
                        }
                        Game.Level.DimOutExits();
                    }
                    break;
                }
            }

            // In multiplayer with more than one player, the host sends a ChangeLevel message to
            // each remote player on the map and waits if it sent any, or stops waiting if it sent
            // none. Outside that case StopWaiting is called. A client in a multi-player game does
            // neither.
            if(Game.Multiplayer && Game.Players.Count > 1) {
                if(Game.IsServer) {
                    bool sent = false;
                    for(int i = 1; i < Game.Players.Count; i++) {
                        if(Game.Players[i] == null) continue;
                        // A player counts as on the map when it has an OverMapCharacter or its
                        // character is a MapRupert.
                        if(Game.Players[i].OverMapCharacter == null && !(Game.Players[i].Character is MapRupert)) continue;

                        // When there is no spawn point at this player's index, four points are
                        // built around PlayerSpawnPos: 40 px up, 40 px down, and a fourth 65 px
                        // left when X is 1500 or more, or 65 px right when X is 150 or less. For X
                        // between those, the list stays as it is.
                        if(Game.Level.PlayerSpawnPositions.Count <= i) {
                            if(Game.Level.PlayerSpawnPos.X >= 1500) {
                                Game.Level.PlayerSpawnPositions = new List<Vector2f> {
                                    Game.Level.PlayerSpawnPos, Game.Level.PlayerSpawnPos + new Vector2f(0f, -40f), Game.Level.PlayerSpawnPos + new Vector2f(0f, 40f), Game.Level.PlayerSpawnPos + new Vector2f(-65f, 0f)
                                };
                            }else if(Game.Level.PlayerSpawnPos.X <= 150) {
                                Game.Level.PlayerSpawnPositions = new List<Vector2f> {
                                    Game.Level.PlayerSpawnPos, Game.Level.PlayerSpawnPos + new Vector2f(0f, -40f), Game.Level.PlayerSpawnPos + new Vector2f(0f, 40f), Game.Level.PlayerSpawnPos + new Vector2f(65f, 0f)
                                };
                            }
                        }

                        // A level ID of -1 is sent as the host's client number plus one.
                        int lID = Game.Level.ID;
                        if(lID == -1) lID = Game.ClientNo + 1;

                        // Message layout: level ID, level, encounter type, whether an encounter is
                        // running or the mode is Mayhem, the spawn point count, each point as two
                        // ints, and a final false.
                        NetBuffer buffer = Game.Conn.CreateMessage(DataMessageType.ChangeLevel);
                        buffer.Write((byte)lID);
                        buffer.Write((byte)l);
                        buffer.Write((byte)EncounterType);
                        buffer.Write(Game.AIManager.CurrentEncounter != null || Game.Level.Mode == GameMode.Mayhem);
                        buffer.Write((byte)Game.Level.PlayerSpawnPositions.Count);
                        for(int j = 0; j < Game.Level.PlayerSpawnPositions.Count; j++) {
                            buffer.Write((int)Game.Level.PlayerSpawnPositions[j].X);
                            buffer.Write((int)Game.Level.PlayerSpawnPositions[j].Y);
                        }
                        buffer.Write(false);

                        // Conn.Clients is indexed by the same number as Game.Players here.
                        Game.Conn.SendMessageTo(buffer, Game.Conn.Clients[i], EP2PSend.k_EP2PSendReliable, 0);

                        Game.Players[i].LoadingIntoLevelID = Game.Level.ID;
                        sent = true;
                    }
                    if(sent)
                        Game.StartWaiting(true);
                    else
                        Game.StopWaiting();
                }
            }else
                Game.StopWaiting();
        }

        /// <summary>
        /// Applies a battle zone state for a client. State 1 creates and places a new zone, 2
        /// closes and forgets the current one, and any other value activates it. States other than
        /// 1 do nothing when the client has no zone. The zone goes into Game.OverworldLevel's
        /// layer, which is not necessarily this instance.
        /// </summary>
        public void Battle(int clientNo, int state, int battleZoneType = 0, Vector2f battlePos = default)
        {
            if(state == 1) {
                BattleZone battleZone = new BattleZone(Game, clientNo, battleZoneType);
                
                // Without an explicit position, the zone goes to the party leader in local
                // multiplayer. Otherwise it goes to the character when that is a MapRupert with no
                // OverMapCharacter set, and else to the OverMapCharacter. A position of exactly
                // (0,0) counts as not given.
                if(battlePos == default) {
                    if(Game.LocalMultiplayer && PartyLeader != null)
                        battleZone.SetPosition(PartyLeader.Position);
                    else if(Game.Players[clientNo].OverMapCharacter == null && Game.Players[clientNo].Character is MapRupert)
                        battleZone.SetPosition(Game.Players[clientNo].Character.Position);
                    else
                        battleZone.SetPosition(Game.Players[clientNo].OverMapCharacter.Position);
                }else
                    battleZone.SetPosition(battlePos);

                Game.Players[clientNo].BattleZone = battleZone;
                Game.OverworldLevel.Layer_OtherAbove.AddChild(battleZone);
            }else if(Game.Players[clientNo].BattleZone != null) {
                if(state == 2) {  
                    Game.Players[clientNo].BattleZone.ClosingAnim = true;
                    Game.Players[clientNo].BattleZone = null;
                }else{
                    Game.Players[clientNo].BattleZone.Active = true;
                }
            }
        }

        /// <summary>
        /// Fixed map geometry, all given as x, y point pairs. List order matters: GetZoneID and
        /// GetOpenZoneID return the first polygon that contains a point, and zone and open zone
        /// indexes are hard-coded elsewhere in this class.
        /// </summary>
        private void SetupCollision()
        {
            // Each trigger's first argument is the action OnTriggerEnter dispatches on.
            AddTrigger(PORT_CHURCH, 686, 514,  908, 514,  908, 644,  686, 644);
            AddTrigger(PORT_FARMHOUSE, 1024, 1764,  1219, 1767,  1220, 1837,  1183, 1876,  1110, 1876,  1111, 1897,  1022, 1897);
            AddTrigger(PORT_FISHERMAN, 2946, 852,  3046, 852,  3046, 952,  2946, 952);
            AddTrigger(PORT_SAWMILL, 2526, 173,  2709, 207,  2667, 311,  2517, 271);
            AddTrigger(PORT_BRIDGE, 2193, 1024,  2326, 1018,  2438, 1187,  2223, 1189);
            AddTrigger(PORT_PUB, 3675, 1234,  3887, 1240,  3914, 1350,  3684, 1331);
            AddTrigger(PORT_HOSPITAL, 4136, 1667,  4349, 1502,  4504, 1547,  4300, 1817,  4136, 1806);
            AddTrigger(PORT_TOWERBRIDGE, 4201, 768,  4367, 747,  4418, 833,  4204, 872);
            AddTrigger(PORT_TOWERBRIDGE2, 4003, 515,  4243, 471,  4306, 544,  4023, 611);
            AddTrigger(PORT_PARLIAMENT, 3515, 181,  3821, 42,  3821, 238,  3617, 348);

            // Zones 0 to 7 in this order. GetLevelBasedOnZone reads these indexes: 4 is the beach,
            // 5 and 6 the city, and 7 the Parliament courtyard.
            AddZone(550, 622,  1123, 588,  1123, 1489,  423, 1489);
            AddZone(144, 1407,  445, 1489,  1355, 1480,  1381, 2067,  50, 2067,  25, 1634);
            AddZone(1121, 546,  2531, 769,  2644, 1061,  1121, 1061);
            AddZone(2081, 81,  2873, 215,  2364, 752,  1538, 622);
            AddZone(2528, 781,  3012, 608,  3046, 1024,  2665, 1130);
            AddZone(2206, 1181,  2442, 1179,  3694, 1230,  3915, 1323,  3827, 1740,  2263, 2067);
            AddZone(3912, 1319,  4227, 804,  4782, 773,  4782, 1857,  3808, 1834);
            AddZone(3415, 0,  4578, 0,  4578, 647,  3415, 647);

            // Open zones 0 to 13. GetAdjacentOpenZoneID encodes their neighbours, and
            // GetRandomPointInOpenZones unlocks higher indexes as the map opens.
            AddOpenZone(697, 694,  797, 694,  797, 794,  931, 912,  1031, 922,  1044, 1019,  848, 1132,  859, 1297,  694, 1371,  679, 1219,  544, 1044,  602, 775);
            AddOpenZone(683, 1339,  863, 1293,  970, 1379,  915, 1549,  750, 1639,  652, 1684,  556, 1645,  532, 1519,  676, 1433);
            AddOpenZone(397, 1774,  151, 1789,  111, 1669,  106, 1562,  170, 1468,  361, 1518,  553, 1511,  577, 1646,  390, 1654);
            AddOpenZone(599, 1656,  648, 1667,  633, 1783,  734, 1810,  899, 1781,  988, 1821,  1001, 1984,  908, 2014,  768, 1964,  630, 2022,  369, 1930,  215, 1863,  375, 1853,  388, 1745,  567, 1742);
            AddOpenZone(2088, 189,  2188, 209,  2346, 223,  2465, 316,  2486, 509,  2226, 524,  2060, 566,  1882, 704,  1533, 749,  1722, 556,  1933, 361);
            AddOpenZone(1501, 1012,  1276, 996,  1187, 1012,  1177, 931,  1231, 922,  1466, 840,  1524, 746,  1884, 699,  1892, 787,  2034, 808,  2200, 814,  2403, 872,  2525, 883,  2511, 949,  2243, 991,  2101, 955,  1872, 987,  1644, 969);
            AddOpenZone(2515, 873,  2653, 833,  2801, 736,  2777, 845,  2894, 916,  2867, 1022,  2771, 1052,  2717, 923,  2602, 954,  2510, 952);
            AddOpenZone(2250, 1214,  2359, 1215,  2414, 1341,  2484, 1415,  2606, 1493,  2590, 1613,  2279, 1393);
            AddOpenZone(2589, 1490,  2902, 1475,  3280, 1451,  3429, 1484,  3556, 1465,  3786, 1559,  3689, 1629,  3447, 1720,  3102, 1782,  2830, 1780,  2645, 1706,  2583, 1610);
            AddOpenZone(3669, 1349,  3914, 1382,  4158, 1303,  4321, 1389,  4168, 1499,  4099, 1763,  3893, 1764,  3878, 1640,  3818, 1578,  3556, 1473);
            AddOpenZone(4251, 1179,  4258, 894,  4332, 884,  4396, 929,  4561, 984,  4649, 1157,  4626, 1278,  4348, 1307,  4302, 1387,  4155, 1322);
            AddOpenZone(3830, 80,  4299, 39,  4339, 243,  3830, 269);
            AddOpenZone(4197, 237,  4336, 224,  4366, 360,  4246, 374);
            AddOpenZone(3751, 331,  3838, 255,  4093, 258,  4000, 401);

            // The map is 4782 x 2064.
            Boundaries = new FloatRect(0, 0, 4782, 2064);
            AddConvexShapes(
                3, 597,  574, 499,  1086, 0,  1086, 5,  413, 1660,  576, 1660,  569, 1706,  490, 1728,  409, 1703,  4, 225,  1788, 368,  1788, 368,  1825, 225,  1825, 5, 1204, 914,  950, 884,  842, 812,  814, 734,  879,  640, 8, 1367, 846,  1203, 914,  905, 664,  805, 576,  805, 5, 2095, 5,  2095, 162,  1461, 809, 7, 498,  1039, 596,  1151, 666,  1277, 648,  1377, 516,  1487, 394,  1499, 166,  1434, 4, 0, 1443,  172, 1421,  78, 1551,  0, 1553, 4, 0, 1545,  84, 1531,  84, 1701,  0, 1701, 4, 0, 1683,  66, 1651,  180, 1891,  0, 2005, 4, 155, 2066,  160, 1883,  482, 1991,  662, 2067, 4, 700, 2017,  804, 2003,  974, 2067,  638, 2067, 5, 970, 2067,  898, 2045,  1058, 1999,  1224, 1971,  1269, 2067, 4, 1206, 1979,  1290, 1891,  1424, 2067,  1242, 2067, 4, 1286, 1896,  1260, 1778,  1506, 1776,  1396, 2046, 4, 956, 1747,  1142, 1670,  1289, 1819,  1070, 1819, 4, 908, 1727,  868, 1649,  968, 1529,  1014, 1775, 4, 742, 1677,  904, 1627,  940, 1725,  788, 1785, 5, 708, 1663,  764, 1675,  794, 1779,  652, 1773,  658, 1707, 4, 974, 1458,  1018, 1366,  1110, 1536,  944, 1586, 4, 960, 1282,  1086, 1230,  1116, 1538,  1056, 1474, 4, 884, 1150,  972, 1068,  1012, 1338,  884, 1242, 6, 1494, 1040,  993, 1289,  964, 1076,  1018, 1054,  1158, 1034,  1330, 1018, 5, 2033, 1191,  1849, 1017,  2083, 978,  2209, 1026,  2274, 1191, 7, 2300, 1018,  2332, 982,  2528, 958,  2600, 973,  2699, 953,  2760, 1092,  2383, 1186, 5, 2191, 1361,  2379, 1833,  2620, 1723,  2573, 1618,  2465, 1544, 3, 2825, 0,  2727, 311,  2403, 188, 6, 2625, 452,  2808, 700,  2597, 846,  2455, 874,  2164, 777,  2453, 556, 4, 2384, 149,  2490, 186,  2490, 244,  2384, 221, 6, 2494, 541,  2192, 785,  1996, 779,  1893, 743,  2021, 631,  2137, 569, 5, 2887, 663,  3108, 753,  2946, 891,  2838, 873,  2802, 827, 4, 2936, 883,  3096, 747,  3184, 955,  3014, 941, 3, 3186, 949,  3020, 911,  2948, 1001, 4, 3720, 1247,  3516, 1455,  3432, 1455,  3295, 1418, 6, 4225, 729,  4225, 1150,  4163, 1263,  4081, 1311,  3921, 1337,  3651, 1239, 5, 3826, 1694,  3878, 1938,  3444, 1929,  3416, 1752,  3692, 1654, 5, 3816, 1595,  3850, 1657,  3828, 1767,  3644, 1691,  3736, 1603, 4, 4273, 1788,  4352, 1927,  3820, 1957,  3826, 1811, 4, 4448, 1493,  4756, 1489,  4358, 1983,  4259, 1790, 4, 4330, 1351,  4436, 1435,  4684, 1295,  4396, 1323, 4, 4690, 1164,  4778, 1102,  4776, 1404,  4626, 1344, 4, 4596, 973,  4698, 917,  4766, 1123,  4696, 1193, 3, 4418, 911,  4584, 828,  4518, 936, 4, 4204, 509,  4496, 771,  4182, 847,  3950, 560, 4, 4366, 890,  4354, 748,  4592, 826,  4428, 906, 4, 2512, 392,  2600, 392,  2600, 426,  2512, 426, 3, 4648, 876,  4620, 989,  4493, 923, 3, 4426, 1399,  4553, 1458,  4451, 1526, 4, 4426, 1523,  4507, 1523,  4242, 1824,  4148, 1824, 3, 3040, 1809,  3478, 1739,  3327, 1978, 3, 2775, 1806,  3113, 1806,  2963, 2030, 3, 3269, 1352,  3383, 1432,  3201, 1421, 3, 3101, 1343,  3177, 1443,  2879, 1443, 3, 3177, 1357,  3262, 1413,  3175, 1443, 3, 2624, 1893,  2576, 1699,  2835, 1826, 4, 2422, 1312,  2917, 1440,  2812, 1478,  2578, 1457, 3, 2375, 1155,  2556, 1215,  2429, 1322, 4, 1458, 1048,  1660, 987,  1919, 1012,  1541, 1153, 3, 2831, 587,  2916, 684,  2772, 715, 3, 2869, 1057,  2979, 976,  2962, 1113, 3, 2734, 1086,  2903, 1046,  2857, 1177, 3, 2730, 258,  2788, 368,  2592, 503, 4, 2219, 28,  2446, 180,  2166, 189,  2028, 161, 3, 556, 566,  671, 648,  522, 790, 3, 747, 558,  747, 650,  601, 650, 3, 784, 517,  865, 591,  698, 591, 5, 3662, 365,  3838, 365,  3985, 437,  4033, 560,  3884, 619, 4, 3583, 255,  3639, 255,  3678, 383,  3583, 383, 4, 3439, 170,  3810, 30,  3810, 217,  3626, 297, 5, 3691, 195,  3753, 195,  3753, 276,  3719, 283,  3691, 267, 4, 3761, 0,  4328, 0,  4328, 24,  3767, 66, 4, 4312, 0,  4582, 0,  4582, 381,  4362, 284, 4, 4583, 362,  4583, 543,  4199, 542,  4216, 403, 3, 2227, 1155,  2249, 1415,  2002, 1155
            );
        }

        /// <summary>
        /// Dispatches map triggers by action. Nothing runs while an encounter is being entered, and
        /// triggers that start encounters act only on the server while the local player has no
        /// battle zone.
        /// </summary>
        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            if(EnteringEncounter) return;
            base.OnTriggerEnter(obj, trigger);
            switch(trigger.Action) {
                case PORT_CHURCH:
                    if(Game.IsServer && Game.Player.BattleZone == null) {
                        // A church visit is a fight unless progress says otherwise. A fight still
                        // owed is waived for good when the carriage is at the church, or when a
                        // player has a repel active, which costs that player 500 of item 0.
                        FightOutOfChurch = Game.Player?.Progress != null ? Game.Player.Progress.FightOutOfChurch : true;
                        if(Game.Player != null && Game.Player.Progress != null && Game.Player.Progress.FightOutOfChurch) {
                            if(Carriage.State == MapCarriage.CarriageState.Church) {
                                Game.Player.Progress.FightOutOfChurch = false;
                            }else {
                                int pl = SomeoneUsingZombieRepel();
                                if(pl != -1) {
                                    // The repel stock drops by 500 but not below 0. For example,
                                    // 620 leaves 120, while 300 leaves 0 and also switches the
                                    // repel off in the HUD.
                                    int a = Math.Max(Game.Players[pl].Inventory.GetItemAmount(0) - 500, 0);
                                    Game.Players[pl].UpdateInventory(0, a);
                                    if(a <= 0) Game.HUD.UpdatePlayersItemInUse(pl, 0, false);
                                    Game.HUD.UpdatePlayersInventory(pl);
                                    Game.Player.Progress.FightOutOfChurch = false;
                                }
                            }
                            // The field follows the progress flag, which may have just changed.
                            // EnterEncounter reads it after the level change.
                            FightOutOfChurch = Game.Player.Progress.FightOutOfChurch;
                        }

                        // Battle zone type 0 for a fight and 3 for a peaceful visit, placed at a
                        // fixed point by the church.
                        Encounter(PORT_CHURCH, FightOutOfChurch ? 0 : 3, new Vector2f(812f, 628f));
                    }
                    break;
                case PORT_PUB:
                    if(Game.IsServer && Game.Player.BattleZone == null) {
                        // Same flow as the church, with the Pub carriage state and the pub's own
                        // position.
                        FightOutOfPub = Game.Player?.Progress != null ? Game.Player.Progress.FightOutOfPub : true;
                        if(Game.Player != null && Game.Player.Progress != null && Game.Player.Progress.FightOutOfPub) {
                            if(Carriage.State == MapCarriage.CarriageState.Pub) {
                                Game.Player.Progress.FightOutOfPub = false;
                            }else {
                                int pl = SomeoneUsingZombieRepel();
                                if(pl != -1) {
                                    int a = Math.Max(Game.Players[pl].Inventory.GetItemAmount(0) - 500, 0);
                                    Game.Players[pl].UpdateInventory(0, a);
                                    if(a <= 0) Game.HUD.UpdatePlayersItemInUse(pl, 0, false);
                                    Game.HUD.UpdatePlayersInventory(pl);
                                    Game.Player.Progress.FightOutOfPub = false;
                                }
                            }
                            FightOutOfPub = Game.Player.Progress.FightOutOfPub;
                        }

                        Encounter(PORT_PUB, FightOutOfPub ? 0 : 3, new Vector2f(3774f, 1288f));
                    }
                    break;
                case PORT_FARMHOUSE:
                    if(Game.IsServer && Game.Player.BattleZone == null)
                        Encounter(PORT_FARMHOUSE, 1, new Vector2f(1120f, 1824f));
                    break;
                case PORT_SAWMILL:
                    if(Game.IsServer && Game.Player.BattleZone == null)
                        Encounter(PORT_SAWMILL, 1, new Vector2f(2592f, 288f));
                    break;
                case PORT_FISHERMAN:
                    if(Game.IsServer && Game.Player.BattleZone == null)
                        Encounter(PORT_FISHERMAN, 1, new Vector2f(2980f, 900f));
                    break;
                case PORT_HOSPITAL:
                    if(Game.IsServer && Game.Player.BattleZone == null)
                        Encounter(PORT_HOSPITAL, 1);
                    break;
                // The bridge trigger does nothing here.
                case PORT_BRIDGE:
                    break;
                case OBJ_VINES:
                    // The vines are cut as soon as any player has Weapon_MeleeID 7; otherwise
                    // nothing happens. The trigger stays after cutting and is ignored through the
                    // CutVines flag.
                    if(!Game.Player.Progress.CutVines) {
                        bool hasMachete = false;
                        for(int i = 0; i < Game.Players.Count; i++) {
                            if(Game.Players[i] == null || Game.Players[i].SaveData.Weapon_MeleeID != 7) continue;
                            hasMachete = true;
                            break;
                        }
                        if(hasMachete)
                            CutVines();
                    }
                    break;
                case OBJ_LUMBERJACK:
                    // Server only, one dialog at a time. The second line depends on KilledFatBoss,
                    // and encounters and movement stay off until OnLumberJackSpeechClosed.
                    if(LumberJackSpeechBox != null || !Game.IsServer) return;
                    LumberJackSpeechBox = new SpeechBox(Game, 0, 2, new List<string> { Language.DIALOG_LUMBERJACK_MAP1, Game.Player.Progress.KilledFatBoss ? Language.DIALOG_LUMBERJACK_MAP3 : Language.DIALOG_LUMBERJACK_MAP2 });                    LumberJackSpeechBox.Closed += OnLumberJackSpeechClosed;
                    Game.Layer_GUI.AddChild(LumberJackSpeechBox);
                    EncountersEnabled = false;
                    Game.Player.Character.CanMove = false;
                    if(Game.HUD.Selection != null)
                        Game.HUD.Selection.Unselect();
                    break;
                case PORT_TOWERBRIDGE:
                    if(!Game.IsServer) return;
                    // Frame 1 is the sealed bridge, which only shows the sign dialog.
                    if(TowerBridge.CurrentFrame == 1) {//Sealed off
                        if(TowerBridgeSpeechBox != null) return;
                        TowerBridgeSpeechBox = new SpeechBox(Game, 0, 5, new List<string> { Language.DIALOG_BRIDGE_SIGN1 });
                        TowerBridgeSpeechBox.Closed += OnTowerBridgeSpeechBoxClosed;
                        Game.Layer_GUI.AddChild(TowerBridgeSpeechBox);
                        EncountersEnabled = false;
                        Game.Player.Character.CanMove = false;
                        if(Game.HUD.Selection != null)
                            Game.HUD.Selection.Unselect();
                    }else {
                        if(Game.Player.BattleZone == null) {
                            // With the bridge cleared and the wizard beaten, walking in teleports
                            // the player after a fade and tells other players. Otherwise it starts
                            // the bridge encounter.
                            if(Game.Player.Progress.ClearedTowerBridge && Game.Player.Progress.DefeatedWizardAtDiff > -5) {
                                ScreenFade f = new ScreenFade(Game, 2, 4f, true);
                                f.End += OnTowerBridgeFade;
                                Game.Layer_GUI2.AddChild(f);

                                if(Game.Multiplayer) {
                                    NetBuffer buffer = Game.Conn.CreateMessage(DataMessageType.MiscEvent);
                                    buffer.Write((byte)MiscEventType.OverMap_TowerBridge_Teleport);
                                    Game.Conn.SendMessage(buffer, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
                                }
                            }else
                                Encounter(PORT_TOWERBRIDGE, 0);
                        }
                    }
                    break;
                case PORT_TOWERBRIDGE2:
                    if(Game.IsServer && Game.Player.BattleZone == null) {
                        // Same as the other end, but with PORT_TOWERBRIDGE2, so the level starts
                        // from x 7800.
                        if(Game.Player.Progress.ClearedTowerBridge && Game.Player.Progress.DefeatedWizardAtDiff > -5) {
                            ScreenFade f = new ScreenFade(Game, 2, 4f, true);
                            f.End += OnTowerBridgeFade;
                            Game.Layer_GUI2.AddChild(f);

                            if(Game.Multiplayer) {
                                NetBuffer buffer = Game.Conn.CreateMessage(DataMessageType.MiscEvent);
                                buffer.Write((byte)MiscEventType.OverMap_TowerBridge_Teleport);
                                Game.Conn.SendMessage(buffer, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
                            }
                        }else
                            Encounter(PORT_TOWERBRIDGE2, 0);
                    }
                    break;
                case PORT_PARLIAMENT:
                    if(Game.IsServer && Game.Player.BattleZone == null)
                        Encounter(PORT_PARLIAMENT, 1);
                    break;
                case PORT_BASEDEFENCE_FOREST:
                    if(Game.IsServer && Game.Player.BattleZone == null)
                        Encounter(PORT_BASEDEFENCE_FOREST, 3);
                    break;
            }
        }

        /// <summary>
        /// Moves the local character to one of two fixed points chosen by its Y: below y 600 goes
        /// to (4073, 485), otherwise to (4298, 880). The handler unsubscribes itself at the end.
        /// </summary>
        private void OnTowerBridgeFade(object sender, EventArgs e)
        {
            Audio.PlaySound("misc/Poof.ogg", 0, -1, 0.7f, 1.4f);
            if(Game.Player.Character.Y > 600)
                Game.Player.Character.Position = new Vector2f(4073f, 485f);
            else
                Game.Player.Character.Position = new Vector2f(4298f, 880f);

            // Resetting LastPlayerPos keeps the jump out of the encounter and mini-game
            // countdowns. Each MapRupert follower is then snapped with SnapFollow.
            LastPlayerPos = Game.Player.Character.Position;
            for(int i = 0; i < Game.Players.Count; i++) {
                if(Game.Players[i]?.OverMapCharacter is MapRupert follower)
                    follower.SnapFollow();
            }
            ((ScreenFade)sender).End -= OnTowerBridgeFade;
        }

        /// <summary>
        /// Clears the sign dialog state and gives back encounters and movement.
        /// </summary>
        private void OnTowerBridgeSpeechBoxClosed(object sender, EventArgs e)
        {
            if(TowerBridgeSpeechBox != null)
                TowerBridgeSpeechBox.Closed -= OnTowerBridgeSpeechBoxClosed;
            TowerBridgeSpeechBox = null;

            EncountersEnabled = true;
            Game.Player.Character.CanMove = true;
        }

        /// <summary>
        /// After the lumberjack talk, a killed fat boss leads to the bridge repair: a fade whose
        /// end calls OnBridgeRepairFadeOut and, on the host, a MiscEvent message with code 4.
        /// </summary>
        private void OnLumberJackSpeechClosed(object sender, EventArgs e)
        {
            if(LumberJackSpeechBox != null)
                LumberJackSpeechBox.Closed -= OnLumberJackSpeechClosed;
            LumberJackSpeechBox = null;
            
            if(Game.Player.Progress.KilledFatBoss) {
                ScreenFade f = new ScreenFade(Game, 0, 3f, true);
                f.End += OnBridgeRepairFadeOut;
                Game.Layer_GUI2.AddChild(f);

                if(Game.Multiplayer && Game.IsServer) {
                    NetBuffer buffer = Game.Conn.CreateMessage(DataMessageType.MiscEvent);
                    buffer.Write((byte)4);
                    Game.Conn.SendMessage(buffer, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
                }
            }

            EncountersEnabled = true;
            Game.Player.Character.CanMove = true;
        }

        /// <summary>
        /// A shape is removed by its stored index. This stays correct only while nothing before it
        /// is removed first. Removing BridgeCol first shifts LumberJackCol down when it was added
        /// later, so that index is adjusted. The bounds checks only stop an out-of-range RemoveAt.
        /// </summary>
        public void OnBridgeRepairFadeOut(object sender, EventArgs e)
        {
            if(BridgeCol != -1) {
                if(CollisionShapes.Count > BridgeCol) CollisionShapes.RemoveAt(BridgeCol);
                if(CollisionShapesInfo.Count > BridgeCol) CollisionShapesInfo.RemoveAt(BridgeCol);
                if(LumberJackCol > BridgeCol) LumberJackCol--;
                BridgeCol = -1;
            }
            if(LumberJackCol != -1) {
                if(CollisionShapes.Count > LumberJackCol) CollisionShapes.RemoveAt(LumberJackCol);
                if(CollisionShapesInfo.Count > LumberJackCol) CollisionShapesInfo.RemoveAt(LumberJackCol);
                LumberJackCol = -1;
            }
            if(LumberJackTrig != null) {
                Triggers.Remove(LumberJackTrig);
                LumberJackTrig = null;
            }
            Bridge.GotoAndStop(2);
            LumberJack.Visible = false;

            // Every player's progress records the repaired bridge and WoodWorkerLocation 2. Then
            // all saves are written and a second ScreenFade, with first argument 1, is shown.
            for(int i = 0; i < Game.Players.Count; i++) {
                if(Game.Players[i] == null) continue;
                Game.Players[i].Progress.RepairedBridge = true;
                Game.Players[i].Progress.WoodWorkerLocation = 2;
            }
            Game.Save.SaveGames(true);

            ScreenFade f = new ScreenFade(Game, 1, 3f, true);
            Game.Layer_GUI2.AddChild(f);
        }

        /// <summary>
        /// Shows the lumberjack at the bridge and adds its collision and OBJ_LUMBERJACK trigger,
        /// each only once. Returns at once when he is already visible.
        /// </summary>
        public void AddLumberJack()
        {
            if(LumberJack.Visible) return;
            LumberJack.Visible = true;
            if(LumberJackCol == -1)
                LumberJackCol = AddConvexShape(2071, 988,  2210, 994,  2210, 1027);
            if(LumberJackTrig == null)
                LumberJackTrig = AddTrigger(OBJ_LUMBERJACK, 2114f, 995f,  2221f, 984f,  2210f, 1053f);
        }
        
        /// <summary>
        /// Cuts the vines for everyone. The host sends MiscEvent code 3, a hit effect and sound
        /// play, the sprite switches to frame 2, the vine collision is removed by its stored index,
        /// and every player's CutVines flag is set and saved.
        /// </summary>
        public void CutVines()
        {
            if(Game.Multiplayer && Game.IsServer) {
                NetBuffer buffer = Game.Conn.CreateMessage(DataMessageType.MiscEvent);
                buffer.Write((byte)3);
                Game.Conn.SendMessage(buffer, EP2PSend.k_EP2PSendReliable, Connection.CHANNEL_EVENT);
            }

            AnimatedSprite a = Graphics.GetAnimatedSprite(this.Game, "effect/meleeHit1.xml", true, true);
            a.RemoveOnAnimationFinish = true;
            a.Position = Vines.Position;
            AddChild(a);
            Audio.PlaySound("weapons/melee/sfx_sharp_hit_3.ogg", 0, -1, 1.0f, 1.0f);
            Vines.GotoAndStop(2);

            if(VineCol != -1) {
                if(CollisionShapes.Count > VineCol) CollisionShapes.RemoveAt(VineCol);
                if(CollisionShapesInfo.Count > VineCol) CollisionShapesInfo.RemoveAt(VineCol);
                VineCol = -1;
            }
            for(int i = 0; i < Game.Players.Count; i++) {
                if(Game.Players[i] != null)
                    Game.Players[i].Progress.CutVines = true;
            }
            Game.Save.SaveGames(true);
        }

        /// <summary>
        /// Zones 4 to 7 map to fixed levels. Any other zone, including -1, picks a countryside
        /// level at random.
        /// </summary>
        private Game.LEVEL GetLevelBasedOnZone(int zoneID)
        {
            switch(zoneID) {
                case 4: return Game.LEVEL.BEACH;
                case 5:
                case 6:
                    return Game.LEVEL.CITY;
                case 7:
                    return Game.LEVEL.PARLIAMENT_COURTYARD;
                default:
                    // RandomInt(0, 4) has five outcomes: 0 gives GRASSY_HILLS (1 in 5), 1 and 2
                    // give FOREST (2 in 5), and 3 and 4 give DIRT_ROAD (2 in 5).
                    int rnd = Utils.RandomInt(0, 4);
                    if(rnd == 0)
                        return Game.LEVEL.GRASSY_HILLS;
                    else if(rnd <= 2)
                        return Game.LEVEL.FOREST;
                    else
                        return Game.LEVEL.DIRT_ROAD;
            }
        }

        /// <summary>
        /// Surf version of GetLevelBasedOnZone, with DIRT_ROAD_SURF for any zone outside 4 to 7.
        /// </summary>
        private Game.LEVEL GetSurfLevelBasedOnZone(int zoneID)
        {
            switch(zoneID) {
                case 4: return Game.LEVEL.BEACH_SURF;
                case 5:
                case 6:
                    return Game.LEVEL.CITY_SURF;            
                case 7: return Game.LEVEL.PARLIAMENT_COURTYARD_SURF;
                default:
                    return Game.LEVEL.DIRT_ROAD_SURF;
            }
        }

        /// <summary>
        /// Returns the first zone in list order that contains pos, or -1 outside all zones.
        /// </summary>
        public int GetZoneID(Vector2f pos)
        {
            for(int i = 0; i < Zones.Count; i++) {
                if(Collision.InPolygon(Zones[i], pos))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Returns the first open zone in list order that contains pos, or -1 outside all of them.
        /// </summary>
        public int GetOpenZoneID(Vector2f pos)
        {
            for(int i = 0; i < OpenZones.Count; i++) {
                if(Collision.InPolygon(OpenZones[i], pos))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// This is a hand-written adjacency table for the open zones. With onlyFirst2Zones set,
        /// results stay within zones 0..5.
        /// </summary>
        public int GetAdjacentOpenZoneID(int openZoneID, bool onlyFirst2Zones = false)
        {
            // An outside position (-1) matches none of the tests and ends up as 0, with or without
            // onlyFirst2Zones.
            if(openZoneID == 0) return Utils.RandomInt(0, 1) == 0 ? 1 : 5;
            else if(openZoneID == 1) return Utils.RandomInt(0, 1) == 0 ? 0 : Utils.RandomInt(2, 3);
            else if(openZoneID == 2) return Utils.RandomInt(0, 1) == 0 ? 1 : 3;
            else if(openZoneID == 3) return Utils.RandomInt(0, 1) == 0 ? 1 : 2;
            else if(openZoneID == 4) return 5;
            else if(openZoneID == 5) return Utils.RandomInt(0, 1) == 0 ? 0 : 4;
            else if(openZoneID == 6 || (onlyFirst2Zones && openZoneID > 6)) return 5;
            else if(onlyFirst2Zones) return 0;
            else if(openZoneID == 7) return Utils.RandomInt(0, 1) == 0 ? 5 : 8;
            else if(openZoneID == 8) return Utils.RandomInt(0, 1) == 0 ? 7 : 9;
            else if(openZoneID == 9) return Utils.RandomInt(0, 1) == 0 ? 8 : 10; 
            else if(openZoneID == 10) return Utils.RandomInt(0, 1) == 0 ? 9 : 11; 
            else if(openZoneID == 11) return Utils.RandomInt(0, 1) == 0 ? 10 : 12; 
            else if(openZoneID >= 12) return Utils.RandomInt(0, 1) == 0 ? 10 : 11; 
            return 0;
        }

        /// <summary>
        /// Points come as x, y pairs, so the array length must be even. The loop advances i twice
        /// per point, so {1, 2, 3, 4} gives the points (1,2) and (3,4).
        /// </summary>
        protected void AddOpenZone(params int[] points)
        {
            ConvexShape s = new ConvexShape((uint)(points.Length / 2));
            uint p = 0;
            for(int i = 0; i < points.Length; i++) {
                s.SetPoint(p++, new Vector2f(points[i], points[i + 1]));
                i++;
            }
            OpenZones.Add(s);
        }

        /// <summary>
        /// Replaces the tracked gravestone and broadcasts a spawn. A default position, which
        /// GetRandomPointInOpenZone returns when it finds no spot, adds nothing.
        /// </summary>
        public void AddGravestoneIcon(Vector2f pos)
        {
            if(pos == default) return;
            GravestoneIcon = new GravestoneIcon(Game);
            GravestoneIcon.Position = pos;
            Layer_Objects.AddChild(GravestoneIcon);
            Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Object_GravestoneIcon, GravestoneIcon);
        }

        /// <summary>
        /// Adds a house icon based on the given open zone and broadcasts its spawn. A default
        /// position adds nothing.
        /// </summary>
        public void AddHouseIcon(Vector2f pos, int openZoneID)
        {
            if(pos == default) return;
            MapHouse mh = new MapHouse(Game);
            mh.SetBase(openZoneID);
            mh.Position = pos;
            Layer_Objects.AddChild(mh);
            Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Object_MapHouse, mh);
        }

        /// <summary>
        /// icon must be 1 to 4, since it indexes the four-entry MiniGameIconsCount as icon - 1.
        /// </summary>
        public void AddMiniGameIcon(Vector2f pos, int icon = 1)
        {
            if(pos == default) return;
            MiniGameIcon mh = new MiniGameIcon(Game, icon, pos);
            Layer_Objects.AddChild(mh);
            MiniGameIcons.Add(mh);
            MiniGameIconsCount[icon-1]++;
            Spawning.SendSpawnNetworkOutgoingMessage(Game, ObjectSpawnType.Object_MiniGameIcon, mh);
        }

        /// <summary>
        /// Called on each mini-game countdown in Update. It rolls a gravestone, a Halloween house
        /// and a mini-game icon, each independently.
        /// </summary>
        public void SpawnPossibleMiniGame()
        {
            #region Gravestone
            // A gravestone needs the bridge repaired and no gravestone present, then wins with
            // 1-in-12 odds.
            if(Game.Player.Progress.RepairedBridge && GravestoneIcon == null && Utils.RandomInt(0, 11) == 0) {
                int id = GetOpenZoneID(Game.Player.Character.Position);
                // Only when the player stands in open zone 0..6; the stone goes to a neighbouring
                // open zone.
                if(id != -1 && id <= 6) {
                    SFML.System.Vector2f p = GetRandomPointInOpenZone(GetAdjacentOpenZoneID(id, true));
                    AddGravestoneIcon(p);
                }
            }
            #endregion

            #region House           
            // Halloween houses appear only after the vines are cut. The odds are 1 in 6 once the
            // bridge is repaired, and otherwise 1 in 13, since RandomInt(0, 12) gives
            // 13 outcomes.
            if(Game.Player.Progress.CutVines && Game.CurrentSpecialEvent == Game.SpecialEvent.Halloween && (Game.Player.Progress.RepairedBridge && Utils.RandomInt(0, 5) == 0 || !Game.Player.Progress.RepairedBridge && Utils.RandomInt(0, 12) == 0)) {
                // The house goes into an open zone next to the player's. When the player is
                // outside every open zone, that is zone 0.
                int oid = GetAdjacentOpenZoneID(GetOpenZoneID(Game.Player.Character.Position));
                AddHouseIcon(GetRandomPointInOpenZone(oid), oid);
            }
            #endregion

            #region MiniGame
            // rand is the mini-game chance out of 20: base 2, plus 4 for each of ItemsInUse[1] to
            // [4] set on each player, plus 3 for each player with HatBuff 13, capped at 19. For
            // example, one player with one item gives 6, and 6 >= RandomInt(1, 20) succeeds 6
            // times in 20.
            int rand = 2;
            for(int i = 0; i < Game.Players.Count; i++) {
                if(Game.Players[i] == null) continue;
                if(Game.Players[i].ItemsInUse[1]) rand += 4;
                if(Game.Players[i].ItemsInUse[2]) rand += 4;
                if(Game.Players[i].ItemsInUse[3]) rand += 4;
                if(Game.Players[i].ItemsInUse[4]) rand += 4;
                if(Game.Players[i].HatBuff == 13) rand += 3;
            }
            if(rand > 19) rand = 19;

            if(rand >= Utils.RandomInt(1, 20)) {  
                // At the cap, the first icon that is out of camera view and whose type has more
                // than one icon is despawned. If the list is still at the cap after that, nothing
                // spawns.
                if(MiniGameIcons.Count >= MiniGameIconsMax) {
                    for(int m = 0; m < MiniGameIcons.Count; m++) {
                        if(MiniGameIconsCount[MiniGameIcons[m].Icon-1] <= 1) continue;
                        else if(Game.Camera.InView(MiniGameIcons[m].Position)) continue;
                        else {
                            MiniGameIcons[m].Despawn();
                            MiniGameIcons.RemoveAt(m);
                            break;
                        }
                    }
                    if(MiniGameIcons.Count >= MiniGameIconsMax) return;
                }

                int zone = GetZoneID(Game.Player.Character.Position);
                List<int> allowedIcons = new List<int>();
                // Perks unlock icon types while fewer than four of that type exist. Types 1 and 2
                // get two entries each. Type 3 needs zone 4 or lower and gets a second entry on
                // difficulty 1 or higher while SpentMoney is false.
                if(Game.Player.Perks.p4_1 && MiniGameIconsCount[0] < 4) {
                    allowedIcons.Add(1);
                    allowedIcons.Add(1);
                }
                if(Game.Player.Perks.p4_2 && MiniGameIconsCount[1] < 4) {
                    allowedIcons.Add(2);
                    allowedIcons.Add(2);
                }
                if(Game.Player.Perks.p4_3 && zone <= 4 && MiniGameIconsCount[2] < 4) {
                    allowedIcons.Add(3);
                    if(Game.Difficulty >= 1 && Game.Player?.SaveData != null && !Game.Player.SaveData.Progress.SpentMoney)
                        allowedIcons.Add(3);
                }
                if(Game.Player.Perks.p4_4 && MiniGameIconsCount[3] < 4) {
                    allowedIcons.Add(4);
                }
                // With no perk-unlocked type, no icon spawns.
                if(allowedIcons.Count == 0) return;

                // Item entries come after that check and skip the perk test and the four-per-type
                // limit, so they only add weight once some perk type is allowed. Type 3 still
                // needs zone 4 or lower.
                for(int i = 0; i < Game.Players.Count; i++) {
                    if(Game.Players[i] == null) continue;
                    if(Game.Players[i].ItemsInUse[1])
                        allowedIcons.Add(1);
                    if(Game.Players[i].ItemsInUse[2])
                        allowedIcons.Add(2);
                    if(Game.Players[i].ItemsInUse[3] && zone <= 4)
                        allowedIcons.Add(3);
                    if(Game.Players[i].ItemsInUse[4])
                        allowedIcons.Add(4);
                }

                // One entry is drawn with equal odds, so a type's chance is its share of the
                // entries.
                int randIcon = allowedIcons[Utils.RandomInt(0, allowedIcons.Count-1)];
                Vector2f p = GetRandomPointInOpenZones(randIcon);
                // A failed point search returns the default position, and then no icon is added.
                if(p == default) return;
                AddMiniGameIcon(p, randIcon);               
            }
            #endregion
        }

        /// <summary>
        /// Picks a random open zone from 0 up to an index that grows as the map opens: 13 with the
        /// tower bridge open, 10 with the bridge repaired, 6 with the vines cut, and 3 otherwise.
        /// Type 3 skips the first two cases, so it stays within 0..6 or 0..3. For example, with the
        /// bridge repaired, type 1 uses zones 0..10.
        /// </summary>
        public Vector2f GetRandomPointInOpenZones(int miniGameType = 0)
        {
            int safe = 3;
            if(TowerBridge.CurrentFrame == 2 && miniGameType != 3)
                safe = 13;
            else if(Bridge.CurrentFrame == 2 && miniGameType != 3)
                safe = 10;
            else if(Vines.CurrentFrame == 2)
                safe = 6;

            return GetRandomPointInOpenZone(Utils.RandomInt(0, safe));
        }

        /// <summary>
        /// Samples random points inside the zone's bounding box, up to 20 of them, rejecting any
        /// outside the polygon or within 40 px on either axis of a mini-game icon. After 20
        /// failures it returns (0,0), which callers treat as no point.
        /// </summary>
        public Vector2f GetRandomPointInOpenZone(int zone)
        {
            Vector2f point = new Vector2f();
            FloatRect b = OpenZones[zone].GetGlobalBounds();
            int attempts = 0;
            do {
                if(attempts >= 20) return new Vector2f();
                point = new Vector2f(Utils.RandomInt(b.Left, b.Left + b.Width), Utils.RandomInt(b.Top, b.Top + b.Height));
                ++attempts;
            }while(!Collision.InPolygon(OpenZones[zone], point) || MiniGameIcons.Exists(m => Math.Abs(m.X - point.X) < 40 || Math.Abs(m.Y - point.Y) < 40));
            return point;
        }
    }
}
