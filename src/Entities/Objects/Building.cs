/*
 * Represents a placed building whose look is rolled at random by Setup, sent once in the spawn
 * packet, and rebuilt from that packet on clients. Setup picks one of three layouts from Type,
 * then randomizes the sprite frame, mirroring and windows, and records the door offsets and spawn
 * rectangles. PackUpdateSpawn writes those choices in a fixed order, and UnpackUpdateSpawn reads
 * them back in the same order before adding door backings. After spawn the building stays out of
 * per-frame sync, and door opening and two other events travel as network object events.
 */
using SFML.System;
using System;
using System.Collections.Generic;
using TALBETRA.Display;

namespace TALBETRA.Entities.Objects
{
    class Building : AnimatedSprite
    {
        /// <summary>
        /// Offset of the door frame from the building's Position; the door backing and interactive
        /// door are placed at Position plus this offset.
        /// </summary>
        public Vector2f DoorPosition = new Vector2f();
        /// <summary>
        /// Set only for type 1, which has a second door frame.
        /// </summary>
        public Vector2f DoorPosition2 = new Vector2f();
        /// <summary>
        /// 1 selects the large layout, 2 the other layout and any other value the default; the
        /// spawn packet sends it as a single byte.
        /// </summary>
        public int Type = 0;
        /// <summary>
        /// Rectangles in building-local coordinates, where negative Y lies above the origin; only
        /// Setup fills them.
        /// </summary>
        public List<SFML.Graphics.FloatRect> SpawnAreas = new List<SFML.Graphics.FloatRect>();
        public float MidX = 0;
        public float ActualWidth = 0;
        /// <summary>
        /// Set by AddInteractDoor and sent in the spawn packet so clients keep the default layout's
        /// door node visible.
        /// </summary>
        private bool HasDoor = false;
        /// <summary>
        /// Event ids are sent through NetworkObjectEvent and matched in OnNetworkObjectEvent; the
        /// last two are public so other code can raise them.
        /// </summary>
        private const int NET_OPEN_DOOR = 20;
        public const int NET_LIGHT_EXITS = 21;
        public const int NET_WON_ENCOUNTER = 22;

        public Building(Game Game) : base(Game, null, true, true, false)
        {
            SpawnType = ObjectSpawnType.Building;
        }

        public void Setup(int type = 0)
        {
            Type = type;
            // Number of window nodes, window1 to windowN, that the loop below randomizes;
            // PackUpdateSpawn derives the same count from Type.
            int maxWindow = 5;
            switch(Type) {
                case 1:
                    SetAnimatedSpriteData(Graphics.GetAnimatedSpriteData("object/level/BuildingLarge.xml"), true);
                    // The random frame picks the building variant and is later sent as a byte.
                    GotoAndStop(Utils.RandomInt(1, TotalFrames));
                    ActualWidth = GetNode("building", true).Width;
                    maxWindow = 6;
                    DoorPosition = GetNode("doorFrame1").PositionTransformed();
                    DoorPosition2 = GetNode("doorFrame2").PositionTransformed();
                    MidX = ActualWidth / 2;
                    SpawnAreas = new List<SFML.Graphics.FloatRect>
                    {
                        new SFML.Graphics.FloatRect(44, -234, 96, 185),
                        new SFML.Graphics.FloatRect(615, -234, 96, 185),
                        new SFML.Graphics.FloatRect(44, -386, 672, 140)
                    };
                    break;
                case 2:
                    SetAnimatedSpriteData(Graphics.GetAnimatedSpriteData("object/level/BuildingOther.xml"), true);
                    GotoAndStop(Utils.RandomInt(1, TotalFrames));
                    ActualWidth = GetNode("building", true).Width;
                    maxWindow = 1;
                    GetNode("door").GotoAndStop(1);
                    // Type 2 is mirrored at random, so the door offset and the spawn rectangles
                    // must use the mirrored side.
                    if(Utils.RandomInt(0, 1) == 0)
                        ScaleX = -1;
                    DoorPosition = GetNode("doorFrame").PositionTransformed();
                    // With ScaleX at -1, a door frame at X 200 becomes -200, which lines the door
                    // sprites up with the flipped art.
                    DoorPosition.X *= ScaleX;
                    if (ScaleX == 1)
                        SpawnAreas = new List<SFML.Graphics.FloatRect>
                        {
                            new SFML.Graphics.FloatRect(100, -360, 240, 300),
                            new SFML.Graphics.FloatRect(360, -360, 300, 100)
                        };
                    else
                        SpawnAreas = new List<SFML.Graphics.FloatRect>
                        {
                            new SFML.Graphics.FloatRect(-330, -360, 240, 300),
                            new SFML.Graphics.FloatRect(-652, -360, 300, 100)
                        };
                    break;
                default:
                    SetAnimatedSpriteData(Graphics.GetAnimatedSpriteData("object/level/Building.xml"), true);
                    GotoAndStop(Utils.RandomInt(1, TotalFrames));
                    ActualWidth = GetNode("building", true).Width;
                    GetNode("door").GotoAndStop(1);
                    // The default door stays hidden here; on clients UnpackUpdateSpawn shows it
                    // only when HasDoor was sent true.
                    GetNode("door").Hide();
                    DoorPosition = GetNode("doorFrame").PositionTransformed();
                    SpawnAreas = new List<SFML.Graphics.FloatRect>
                    {
                        new SFML.Graphics.FloatRect(44, -234, 96, 185),
                        new SFML.Graphics.FloatRect(406, -234, 96, 185),
                        new SFML.Graphics.FloatRect(44, -386, 456, 140)
                    };
                    break;
            }

            for(int i = 1; i <= maxWindow; i++)
            {
                AnimatedSprite window = GetNode("window"+i);
                window.GotoAndStop(Utils.RandomInt(1, window.TotalFrames));
                if (Utils.RandomInt(0, 1) == 1)
                    window.ScaleX = -1;
                if (Utils.RandomInt(0, 1) == 1)
                    window.ScaleY = -1;
                // The single window of type 2 keeps its visibility; only its frame and flips are
                // rolled.
                if (maxWindow == 1)
                    continue;
                // Windows 1 and 2 use a separate roll from the later windows.
                window.Visible = (i <= 2) ? (Utils.RandomInt(0, 3) != 3) : Utils.RandomInt(0, 1) == 0;
            }
        }

        public override void Init()
        {
            base.Init();
            // The building does not change after spawn, so its state arrives through the spawn
            // packet and events instead of per-frame updates.
            NetworkSyncEachFrame = false;
        }

        public override void OnAdded()
        {
            base.OnAdded();
            // On parliament-level clients, the building registers with the level's
            // CityBuildingsList; the cast relies on Game.Level being that level type.
            if (!Game.IsServer && Game.CurrentLevel == Game.LEVEL.PARLIAMENT_BUILDING)
                ((Levels.ParliamentBuilding)Game.Level).CityBuildingsList.Add(this);
        }

        public void SetNode(string name, bool visible, int frame = 1, float scaleX = 1, float scaleY = 1)
        {
            GetNode(name).Visible = visible;
            GetNode(name).GotoAndStop(frame);
            GetNode(name).ScaleX = scaleX;
            GetNode(name).ScaleY = scaleY;
        }

        /// <summary>
        /// Places a backing sprite behind each door on Layer_Other and does nothing when that layer
        /// is missing. Type 2 gets the wood backing, and type 1 also gets a second backing at
        /// DoorPosition2.
        /// </summary>
        public void AddDoorBacking()
        {
            if (Game.Layer_Other == null)
                return;
            AnimatedSprite backing = Graphics.GetAnimatedSprite(Game, (Type == 2) ? "object/level/DoorBackingWood.xml" : "object/level/DoorBacking.xml", true);
            backing.Position = Position + DoorPosition;
            Game.Layer_Other.AddChild(backing, true);

            if(Type == 1)
            {
                AnimatedSprite backing2 = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml", true);
                backing2.Position = Position + DoorPosition2;
                Game.Layer_Other.AddChild(backing2, true);
            }
        }

        public void AddInteractDoor()
        {
            // The interactive door goes on the layer above and keeps a reference to this building.
            InteractDoor interactDoor = new InteractDoor(Game, this);
            interactDoor.Position = Position + DoorPosition;
            Game.Layer_OtherAbove.AddChild(interactDoor, true);
            HasDoor = true;
        }

        public void OpenDoor(bool syncOverNetwork = true)
        {
            // With no door node, OpenDoor returns before the sound or the network event.
            if (GetNode("door") == null)
                return;
            // Looping is turned off so the opening animation plays once and stops.
            GetNode("door").Looping = false;
            GetNode("door").GotoAndPlay(1);
            Audio.PlaySound("misc/sfx_woosh_3.wav", 0, -1, 0.5f, 0.4f);
            // When Steamworks is enabled, the achievement is set if the local player's character
            // wears hat 24 or facewear 18, 19, 29 or 30.
            if (Game.SteamworksEnabled && ((Game.Player?.Character != null && (((Game.Player.Character as Entities.Characters.Rupert).CurrentHat == 24 || (Game.Player.Character as Entities.Characters.Rupert).CurrentFaceWear == 18 || (Game.Player.Character as Entities.Characters.Rupert).CurrentFaceWear == 19 || (Game.Player.Character as Entities.Characters.Rupert).CurrentFaceWear == 29) || (Game.Player.Character as Entities.Characters.Rupert).CurrentFaceWear == 30))))
            {
                Steamworks.SteamUserStats.SetAchievement("TRICK_OR_TREAT"); Steamworks.SteamUserStats.StoreStats();
            }
            // Receivers call OpenDoor(false) so an opened door is not broadcast back again.
            if (syncOverNetwork)
                NetworkObjectEvent(NET_OPEN_DOOR);
        }

        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            // The write order must match UnpackUpdateSpawn exactly: type, X, Y, frame, flip flag,
            // door flag, then each window.
            buffer.Write((byte)Type);
            buffer.Write(X);
            buffer.Write(Y);
            buffer.Write((byte)CurrentFrame);
            buffer.Write(ScaleX == -1);
            buffer.Write(HasDoor);
            // The window count must match the one Setup used for the same Type.
            int maxWindow = 5;
            if (Type == 1)
                maxWindow = 6;
            else if (Type == 2)
                maxWindow = 1;
            for (int i = 1; i <= maxWindow; i++)
            {
                AnimatedSprite window = GetNode("window" + i);
                buffer.Write(window.Visible);
                // A hidden window writes only its flag, so the reader takes a frame byte only
                // after a true flag.
                if (window.Visible)
                    buffer.Write((byte)window.CurrentFrame);
            }
        }

        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            Type = buffer.ReadByte();
            Position = new Vector2f(buffer.ReadFloat(), buffer.ReadFloat());
            int frame = buffer.ReadByte();
            // ScaleX is changed only when the flag is true; otherwise it keeps its existing value.
            if (buffer.ReadBoolean())
                ScaleX = -1;
            HasDoor = buffer.ReadBoolean();
            int maxWindow = 5;

            switch (Type) {
                case 1:
                    SetAnimatedSpriteData(Graphics.GetAnimatedSpriteData("object/level/BuildingLarge.xml"), true);
                    GotoAndStop(frame);
                    maxWindow = 6;
                    DoorPosition = GetNode("doorFrame1").PositionTransformed();
                    DoorPosition2 = GetNode("doorFrame2").PositionTransformed();
                    MidX = ActualWidth / 2;
                    break;
                case 2:
                    SetAnimatedSpriteData(Graphics.GetAnimatedSpriteData("object/level/BuildingOther.xml"), true);
                    GotoAndStop(frame);
                    maxWindow = 1;
                    GetNode("door").GotoAndStop(1);
                    DoorPosition = GetNode("doorFrame").PositionTransformed();
                    // Applies the same mirroring of the door offset as Setup.
                    DoorPosition.X *= ScaleX;
                    break;
                default:
                    SetAnimatedSpriteData(Graphics.GetAnimatedSpriteData("object/level/Building.xml"), true);
                    GotoAndStop(frame);
                    GetNode("door").GotoAndStop(1);
                    // The default door node stays visible only when the host added an interactive
                    // door.
                    if (!HasDoor)
                        GetNode("door").Hide();
                    DoorPosition = GetNode("doorFrame").PositionTransformed();
                    break;
            }
            for (int i = 1; i <= maxWindow; i++)
            {
                AnimatedSprite window = GetNode("window" + i);
                window.Visible = buffer.ReadBoolean();
                if (window.Visible)
                    window.GotoAndStop(buffer.ReadByte());
            }

            // Backings are added only after the door offsets have been rebuilt from the packet.
            AddDoorBacking();
        }

        public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            switch (eventID)
            {
                case NET_OPEN_DOOR:
                    OpenDoor(false);
                    break;
                case NET_LIGHT_EXITS:
                    // Asks the current level to light up its exits.
                    Game.Level.LightUpExits();
                    break;
                case NET_WON_ENCOUNTER:
                    // The event carries one bool: true unlocks facewear 28 and false unlocks 29.
                    // Once both are unlocked, for example 28 from an earlier win and 29 now,
                    // COPY_CAT is set when Steamworks is enabled.
                    bool isSarah = args.ReadBoolean();
                    if(Game.Player?.SaveData != null)
                    {
                        Game.Player.SaveData.FacewearUnlocks[(isSarah ? 28 : 29)] = true;
                        if (Game.SteamworksEnabled && Game.Player.SaveData.FacewearUnlocks[28] && Game.Player.SaveData.FacewearUnlocks[29])
                        {
                            Steamworks.SteamUserStats.SetAchievement("COPY_CAT");
                            Steamworks.SteamUserStats.StoreStats();
                        }
                    }
                    break;
            }
        }
    }
}
