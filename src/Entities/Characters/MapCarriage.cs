/*
 * Runs a wandering merchant carriage on the overworld map: it follows a fixed network of waypoint
 * paths, parks at two stops, and vanishes off the map between trips. On the server, OnMapMove
 * counts StepsUntilSpawn down, places the carriage at the start of CurrentPath, queues the
 * remaining waypoints on the AI and broadcasts NET_START_MOVING. ReachedEndOfPath chooses between
 * parking and going off-map, calls PickPath for the next trip and broadcasts the new state. Other
 * peers mirror this through OnNetworkObjectEvent and the spawn pack/unpack pair, and Setup seeds
 * or restores everything from a TravelingMerchantInfo. Update animates scale and the trigger
 * circle, and on the server starts an encounter when the checked character walks into range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SFML.Graphics;
using SFML.Window;
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    class MapCarriage : Character
    {
        /// <summary>
        /// Both parking spots also appear as endpoints inside Paths, so a path that ends at one
        /// finishes exactly where SetState snaps a parked carriage.
        /// </summary>
        public static Vector2f ParkSpot_Church = new Vector2f(681, 640);
        public static Vector2f ParkSpot_Pub = new Vector2f(3688, 1301);
        /// <summary>
        /// State travels as a byte in Setup, PackUpdateSpawn and NET_REACHED_PATH_END, so the order
        /// of these members is part of that format.
        /// </summary>
        public enum CarriageState
        {
            OffMap,
            Moving,
            Church,
            Pub
        }
        public CarriageState State = CarriageState.OffMap;

        /// <summary>
        /// Distance, as reported to OnMapMove, still to be covered while not Moving before the
        /// carriage appears.
        /// </summary>
        public float StepsUntilSpawn = 0;
        public int CurrentPath = 0;
        /// <summary>
        /// Number of waypoints already passed in the direction of travel; Setup skips
        /// CurrentPathProgress + 1 points when resuming, and it is sent as a byte.
        /// </summary>
        public int CurrentPathProgress = 0;
        /// <summary>
        /// When true the path is walked from its last point to its first.
        /// </summary>
        public bool CurrentPathReverse = false;

        /// <summary>
        /// Indices matter: 0 ends where 1 starts, 1 ends at the church, 2 and 3 start at the
        /// church, and 4 to 6 end at the pub; PickPath and ReachedEndOfPath hard-code these
        /// numbers.
        /// </summary>
        public static List<List<Vector2f>> Paths = new List<List<Vector2f>>()
        {
            new List<Vector2f> {
                new Vector2f(1111, 1971),
                new Vector2f(750, 1943),
                new Vector2f(463, 1803),
                new Vector2f(227, 1585),
                new Vector2f(504, 1578)
            },
            new List<Vector2f> {
                new Vector2f(504, 1578),
                new Vector2f(698, 1484),
                new Vector2f(826, 1128),
                ParkSpot_Church
            },
            new List<Vector2f> {
                ParkSpot_Church,
                new Vector2f(858, 984),
                new Vector2f(1546, 914),
                new Vector2f(1789, 663),
                new Vector2f(2322, 210)
            },
            new List<Vector2f> {
                ParkSpot_Church,
                new Vector2f(858, 984),
                new Vector2f(1546, 914),
                new Vector2f(2481, 917),
                new Vector2f(2811, 810)
            },
            new List<Vector2f> {
                new Vector2f(2313, 1254),
                new Vector2f(2352, 1398),
                new Vector2f(2801, 1658),
                new Vector2f(3520, 1593),
                ParkSpot_Pub
            },
            new List<Vector2f> {
                new Vector2f(4291, 887),
                new Vector2f(4507, 1171),
                new Vector2f(3999, 1465),
                ParkSpot_Pub
            },
            new List<Vector2f> {
                new Vector2f(4087, 1914),
                new Vector2f(3909, 1558),
                ParkSpot_Pub
            },
        };
        /// <summary>
        /// A circle of radius TriggerDistance centred on the carriage, faded in while moving to
        /// show the encounter range.
        /// </summary>
        CircleShape AreaCircle;

        public MapCarriage(Game game) : base(game, Graphics.GetAnimatedSprite(game, "character/map/travelingMerchant/travelingMerchant.xml", true, true))
        {
            SpawnType = ObjectSpawnType.Character_Map_Carriage;

            // TriggerDistance's field initializer has already run here, so the circle gets radius
            // 50 and its origin at its centre.
            AreaCircle = new CircleShape(TriggerDistance);
            AreaCircle.Origin = new Vector2f(TriggerDistance, TriggerDistance);
            AreaCircle.FillColor = new SFML.Graphics.Color(255, 255, 255, 0);
            AddChildAt(AreaCircle, 0, true);
            // Frame 2 is the moving look and frame 1 the parked look, as SetState switches them.
            Model.Y = 20;
            Model.GotoAndStop(2);

            SpeedMax = 60;
            Acc = 0;
            Friction = 0;
            YSpeedMod = 1;

            // Collision is off, so the carriage passes straight through scenery between waypoints.
            DefaultVelocityApplication = false;
            IgnoreLevelCollision = true;
            IgnoreAllCollision = true;
            RemotePositionSnapDist = 100;

            // Starts almost invisibly small; Update grows it toward ScaleTarget once SetState sets
            // a target of 1.
            SetScale(0.01f);
        }
        public override void Init()
        {
            base.Init();
            // Registers only when no carriage is registered yet, while UnpackUpdateSpawn registers
            // unconditionally.
            if(Game.OverworldLevel != null && (Game.OverworldLevel as Levels.OverMap).Carriage == null)
                (Game.OverworldLevel as Levels.OverMap).Carriage = this;
        }
        public override void SetDefaultAI()
        {
            SetAI(new AI.MapCarriageAI(Game));
        }

        bool PlayerInTrigger = false;
        int TriggerDistance = 50;
        /// <summary>
        /// Picks the next path from the one just finished, so it must run while CurrentPath and
        /// CurrentPathReverse still describe the finished trip.
        /// </summary>
        void PickPath()
        {
            // True when the trip ended at an outer end of the network: paths 2 or 3 forward, or 0,
            // 4, 5, 6 reversed. The next trip is any path, with 2 and 3 reversed so they also head
            // inward; e.g. RandomInt gives 3, so it runs from (2811, 810) back to the church.
            if(((CurrentPath == 2 || CurrentPath == 3) && !CurrentPathReverse) || ((CurrentPath == 0 || CurrentPath == 4 || CurrentPath == 5 || CurrentPath == 6) && CurrentPathReverse))
            {
                if(Utils.RandomInt(0,1) == 0)
                    CurrentPath = Utils.RandomInt(0, 3);
                else
                    CurrentPath = Utils.RandomInt(4, Paths.Count - 1);

                CurrentPathReverse = (CurrentPath == 2 || CurrentPath == 3);
            }
            else
            {
                // Otherwise the trip ended at the junction or a parking spot and continues from
                // there; case 0 only arrives forward, 2 and 3 only reversed, and 4 to 6 only
                // forward.
                switch(CurrentPath)
                {
                    case 0:
                        CurrentPath = 1;
                        break;
                    case 1:
                        // Forward path 1 ends at the church, so it leaves on 2 or 3 with the
                        // direction still forward; reversed it ends at the junction and returns
                        // down 0 reversed.
                        if(!CurrentPathReverse)
                            CurrentPath = Utils.RandomInt(2, 3);
                        else
                            CurrentPath = 0;
                        break;
                    case 2:
                        // Leaving the church: path 1 must be walked reversed to go back toward the
                        // junction, path 3 forward.
                        CurrentPath = (Utils.RandomInt(0, 1) == 0 ? 1 : 3);
                        CurrentPathReverse = (CurrentPath == 1);
                        break;
                    case 3:
                        CurrentPath = (Utils.RandomInt(0, 1) == 0 ? 1 : 2);
                        CurrentPathReverse = (CurrentPath == 1);
                        break;
                    case 4:
                    case 5:
                    case 6:
                        // All three pub paths end at the pub, so any of them walked reversed leads
                        // away from it.
                        CurrentPath = Utils.RandomInt(4, 6);
                        CurrentPathReverse = true;
                        break;
                }
            }
            // Every new trip starts at its first waypoint.
            CurrentPathProgress = 0;
        }

        float ScaleTarget = 0;
        float AreaCircleAlpha = 0;
        float AreaCircleAlphaTarget = 0;
        /// <summary>
        /// Parallel lists: entry i of the shop is type ShopItemTypes[i] with ID ShopItemIDs[i], and
        /// every add below writes both.
        /// </summary>
        public List<byte> ShopItemTypes = new List<byte>();
        public List<byte> ShopItemIDs = new List<byte>();
        public void Setup(TravelingMerchantInfo info)
        {
            // Applied first so that for Church and Pub the park position set by SetState is kept,
            // because the block below only overwrites Position when Moving or OffMap.
            SetState((CarriageState)info.State);

            // A zero position means no saved carriage, so a fresh one is seeded: paths 2 and 3
            // reversed, path 0 in a random direction, the rest forward, appearing after 100 steps.
            if(info.X == 0 && info.Y == 0)
            {
                CurrentPath = Utils.RandomInt(0, Paths.Count - 1);
                if(CurrentPath == 2 || CurrentPath == 3) CurrentPathReverse = true;
                else if(CurrentPath == 0) CurrentPathReverse = Utils.RandomInt(0, 1) == 0;
                StepsUntilSpawn = 100;
                Position = Paths[CurrentPath][CurrentPathReverse ? Paths[CurrentPath].Count - 1 : 0];
                GenerateShopInventory();
            }
            else
            {
                if(State == CarriageState.Moving || State == CarriageState.OffMap)
                    Position = new Vector2f(info.X, info.Y);
                
                CurrentPath = info.CurrentPath;
                CurrentPathReverse = info.CurrentPathReverse;
                CurrentPathProgress = info.CurrentPathProgress;
                StepsUntilSpawn = info.StepsUntilSpawn;
                // Saved lists are copied rather than shared; a null or empty saved inventory is
                // regenerated instead.
                if(info.ShopItemTypes != null && info.ShopItemTypes.Count > 0)
                {
                    ShopItemTypes = new List<byte>(info.ShopItemTypes);
                    ShopItemIDs = new List<byte>(info.ShopItemIDs);
                }
                else
                {
                    GenerateShopInventory();
                }
            }

            // Resuming mid-trip: the path is copied, turned to the travel direction and stripped
            // of its first CurrentPathProgress + 1 points. For example progress 1 on path 1
            // forward leaves (826, 1128) and the church spot; progress must stay below the path
            // length or RemoveRange throws.
            if(AI != null && State == CarriageState.Moving)
            {
                List<Vector2f> path = new List<Vector2f>(Paths[CurrentPath]);
                if(CurrentPathReverse)
                    path.Reverse();
                path.RemoveRange(0, CurrentPathProgress + 1);
                AI.AddWaypointsToPath(path.ToArray());
            }
        }
        /// <summary>
        /// Sets targets that Update animates, so OffMap only hides the carriage after it has shrunk
        /// to zero, and Moving grows it from its current scale.
        /// </summary>
        public void SetState(CarriageState state)
        {
            State = state;

            switch(state)
            {
                case CarriageState.OffMap:
                    ScaleTarget = 0;
                    AreaCircleAlphaTarget = 0;
                    break;

                case CarriageState.Moving:
                    Visible = true;
                    ScaleTarget = 1;
                    Model.GotoAndStop(2);
                    AreaCircleAlphaTarget = 15;
                    break;

                case CarriageState.Church:
                    Visible = true;
                    ScaleTarget = 1;
                    SetScale(1f, 1f);
                    Position = ParkSpot_Church;
                    Model.GotoAndStop(1);
                    AreaCircleAlphaTarget = 0;
                    Velocity = new Vector2f();
                    break;

                case CarriageState.Pub:
                    Visible = true;
                    ScaleTarget = 1;
                    // The negative X scale mirrors the carriage at the pub, and Update keeps that
                    // sign while it interpolates the size.
                    SetScale(-1, 1);
                    Position = ParkSpot_Pub;
                    Model.GotoAndStop(1);
                    AreaCircleAlphaTarget = 0;
                    Velocity = new Vector2f();
                    break;
            }
        }
        /// <summary>
        /// Replaces the shop with three or four weapons, hats and facewear, plus optional extras.
        /// </summary>
        public void GenerateShopInventory()
        {
            ShopItemTypes.Clear();
            ShopItemIDs.Clear();

            // RandomInt bounds are inclusive, as index use elsewhere requires, so this is a 1 in 5
            // chance of three weapons and an extra type 20 entry.
            bool oneOfThree = Utils.RandomInt(0, 4) == 0;

            // Only in multiplayer or while player 0 lacks the unlock; the chance is 1 in 25
            // normally and 1 in 5 during an unforced Xmas event.
            bool DynamiteExpander = (Game.Multiplayer || Game.LocalMultiplayer || !Game.Players[0].SaveData.Progress.UnlockedDynamiteExpander) &&
                ((!(Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && !Game.CurrentSpecialEventForced) && Utils.RandomInt(0, 24) == 0) ||
                (Game.CurrentSpecialEvent == Game.SpecialEvent.Xmas && !Game.CurrentSpecialEventForced && Utils.RandomInt(0, 4) == 0));


            List<int> Categories = new List<int>();
            List<int> filteredPrimary = new List<int>();
            // A locked primary weapon is always a candidate, an unlocked one half the time;
            // sidearms and melee below start at index 1, with unlocked ones kept 1 time in 3, and
            // melee index 6 is never offered.
            for(int i = 0; i < UI.HubShop.WeaponsPrimary.Count; i++)
            {
                if(!Game.Players[0].SaveData.WeaponUnlocks_Primary[i] || Utils.RandomInt(0, 1) == 0)
                    filteredPrimary.Add(i);
            }
            if(filteredPrimary.Count > 0) Categories.Add(1);

            List<int> filteredSidearm = new List<int>();
            for(int i = 1; i < Game.Players[0].SaveData.WeaponUnlocks_Sidearm.Count; i++)
            {
                if(!Game.Players[0].SaveData.WeaponUnlocks_Sidearm[i] || Utils.RandomInt(0, 2) == 0)
                    filteredSidearm.Add(i);
            }
            if(filteredSidearm.Count > 0) Categories.Add(2);

            List<int> filteredMelee = new List<int>();
            for(int i = 1; i < 8; i++)
            {
                if(i == 6)
                    continue;

                if(!Game.Players[0].SaveData.WeaponUnlocks_Melee[i] || Utils.RandomInt(0, 2) == 0)
                    filteredMelee.Add(i);
            }
            if(filteredMelee.Count > 0) Categories.Add(3);

            int itemsToAdd = (oneOfThree ? 3 : 4);

            // Each draw picks a random category that still has candidates and removes the drawn
            // index, so no weapon repeats; a category leaves the list when emptied, and when none
            // remain the shop gets fewer weapons, e.g. two primary candidates only gives two.
            for(int i = 0; i < itemsToAdd; i++)
            {
                if(Categories.Count == 0)
                    break;

                switch(Categories[Utils.RandomInt(0, Categories.Count - 1)])
                {
                    case 1:
                    default:
                        {
                            int ri1 = Utils.RandomInt(0, filteredPrimary.Count - 1);
                            ShopItemTypes.Add((byte)17);
                            ShopItemIDs.Add((byte)filteredPrimary[ri1]);
                            filteredPrimary.RemoveAt(ri1);
                            if(filteredPrimary.Count == 0)
                                Categories.Remove(1);
                            break;
                        }
                    case 2:
                        {
                            int ri2 = Utils.RandomInt(0, filteredSidearm.Count - 1);
                            ShopItemTypes.Add((byte)18);
                            ShopItemIDs.Add((byte)filteredSidearm[ri2]);
                            filteredSidearm.RemoveAt(ri2);
                            if(filteredSidearm.Count == 0)
                                Categories.Remove(2);
                            break;
                        }
                    case 3:
                        {
                            int ri3 = Utils.RandomInt(0, filteredMelee.Count - 1);
                            ShopItemTypes.Add((byte)19);
                            ShopItemIDs.Add((byte)filteredMelee[ri3]);
                            filteredMelee.RemoveAt(ri3);
                            if(filteredMelee.Count == 0)
                                Categories.Remove(3);
                            break;
                        }
                }
            }


            int itemsToAddHats = 3;
            int itemsToAddFacewear = 3;
            // The dynamite entry takes one of the six cosmetic slots, so the shop size stays
            // fixed.
            if(DynamiteExpander)
            {
                if(Utils.RandomInt(0, 1) == 0)
                    itemsToAddHats--;
                else
                    itemsToAddFacewear--;
            }

            List<int> filteredHats = new List<int>();
            List<int> filteredFacewear = new List<int>();
            // Candidates are numbered from 1, special entries are removed by value against those
            // numbers, and the chosen ID is written back minus one.
            for(int i = 0; i < UI.HubShop.Hats.Count; i++)
                filteredHats.Add(i + 1);
            for(int i = 0; i < UI.HubShop.SpecialHats.Count; i++)
                filteredHats.Remove(UI.HubShop.SpecialHats[i]);

            for(int i = 0; i < UI.HubShop.Facewear.Count; i++)
                filteredFacewear.Add(i + 1);
            for(int i = 0; i < UI.HubShop.SpecialFacewear.Count; i++)
                filteredFacewear.Remove(UI.HubShop.SpecialFacewear[i]);

            // Draws without replacement, so it needs at least as many candidates as slots.
            for(int i = 0; i < itemsToAddHats; i++)
            {
                int rhats = Utils.RandomInt(0, filteredHats.Count - 1);
                ShopItemTypes.Add((byte)14);
                ShopItemIDs.Add((byte)(filteredHats[rhats] - 1));
                filteredHats.RemoveAt(rhats);
            }
            for(int i = 0; i < itemsToAddFacewear; i++)
            {
                int rfacewear = Utils.RandomInt(0, filteredFacewear.Count - 1);
                ShopItemTypes.Add((byte)15);
                ShopItemIDs.Add((byte)(filteredFacewear[rfacewear] - 1));
                filteredFacewear.RemoveAt(rfacewear);
            }

            if(oneOfThree)
            {
                ShopItemTypes.Add((byte)20);
                ShopItemIDs.Add((byte)0);
            }
            if(DynamiteExpander)
            {
                ShopItemTypes.Add((byte)22);
                ShopItemIDs.Add((byte)0);
            }
        }

        public override void Update(float dt)
        {
            // A hidden carriage neither animates nor checks the trigger; SetState sets Visible
            // again for every state except OffMap.
            if(!Visible)
                return;

            if(ScaleY != ScaleTarget)
            {
                ScaleY = Utils.LinearInterpolate(ScaleY, ScaleTarget, 4 * dt, true, 0.005f, true);
                // Copies the new size into X but keeps its sign, preserving the pub mirroring.
                ScaleX = (ScaleX < 0 ? -ScaleY : ScaleY);

                if(ScaleTarget == 0 && ScaleY == 0)
                    Visible = false;
            }
            if(AreaCircleAlpha != AreaCircleAlphaTarget)
            {
                AreaCircleAlpha = Utils.LinearInterpolate(AreaCircleAlpha, AreaCircleAlphaTarget, 10 * dt, true, 0.005f, true);
                // The alpha is cast to a byte, and the Moving target of 15 keeps the circle faint.
                AreaCircle.FillColor = new Color(255, 255, 255, (byte)AreaCircleAlpha);
            }

            // While shrinking toward OffMap the base update is skipped, so the carriage stops
            // moving.
            if(ScaleTarget == 0)
                return;

            base.Update(dt);

            // Only the server checks the encounter trigger; in local multiplayer the party leader
            // is the character checked.
            if(Game.IsServer && State == CarriageState.Moving && Game.Player != null && Game.Player.OverMapCharacter != null && !(Game.OverworldLevel as Levels.OverMap).EnteringEncounter)
            {
                Character charToCheck = Game.Player.OverMapCharacter;
                if(Game.LocalMultiplayer && (Game.OverworldLevel as Levels.OverMap).PartyLeader != null)
                    charToCheck = (Game.OverworldLevel as Levels.OverMap).PartyLeader;

                // Edge-triggered: the encounter fires once when the character moves within 50
                // units, and the carriage stays frozen until the character is more than 55 away,
                // so standing on the border does not retrigger it.
                if(!PlayerInTrigger)
                {
                    if(Utils.Distance(Position, charToCheck.Position) <= TriggerDistance && charToCheck.IsMoving())
                    {
                        (Game.OverworldLevel as Levels.OverMap).Encounter(14, 3, Position, null);
                        PlayerInTrigger = true;
                        Velocity = new Vector2f();
                        StopMoving();
                        CanMove = false;
                    }
                }
                else
                {
                    if(Utils.Distance(Position, charToCheck.Position) > TriggerDistance + 5)
                    {
                        PlayerInTrigger = false;
                        CanMove = true;
                    }
                }
            }
        }

        /// <summary>
        /// Counts map travel down while not Moving, both OffMap and parked; at zero the carriage
        /// starts its current path on the server only.
        /// </summary>
        public void OnMapMove(float distance)
        {
            if(!Game.IsServer)
                return;

            if(State != CarriageState.Moving)
            {
                StepsUntilSpawn -= distance;
                if(StepsUntilSpawn <= 0)
                {
                    StepsUntilSpawn = 0;
                    Position = Paths[CurrentPath][CurrentPathReverse ? Paths[CurrentPath].Count - 1 : 0];

                    if(AI != null)
                    {
                        List<Vector2f> path = new List<Vector2f>(Paths[CurrentPath]);
                        if(CurrentPathReverse)
                            path.Reverse();
                        // The first waypoint is dropped because the carriage has just been placed
                        // on it.
                        path.RemoveAt(0);
                        AI.AddWaypointsToPath(path.ToArray());
                    }

                    SetState(CarriageState.Moving);

                    // Position goes out truncated to shorts, in the order that
                    // OnNetworkObjectEvent reads.
                    NetworkObjectEvent(NET_START_MOVING, new object[] { (short)X, (short)Y, (byte)CurrentPath, CurrentPathReverse });
                }
            }
        }

        /// <summary>
        /// The same IDs must be used by the sender and by OnNetworkObjectEvent.
        /// </summary>
        const int NET_START_MOVING = 10;
        const int NET_REACHED_PATH_END = 11;
        /// <summary>
        /// Path 1 forward or 2 and 3 reversed end at the church, 4 to 6 forward at the pub; each
        /// parks for 1000 to 2000 steps. Any other end goes off-map for 600 to 3000 steps with a
        /// new inventory, and PickPath then reads the finished path to choose the next.
        /// </summary>
        public void ReachedEndOfPath()
        {
            CurrentPathProgress = 0;
            if(CurrentPath == 1 && !CurrentPathReverse || ((CurrentPath == 2 || CurrentPath == 3) && CurrentPathReverse))
            {
                StepsUntilSpawn = Utils.RandomInt(1000, 2000);
                SetState(CarriageState.Church);
            }
            else if((CurrentPath == 4 || CurrentPath == 5 || CurrentPath == 6) && !CurrentPathReverse)
            {
                StepsUntilSpawn = Utils.RandomInt(1000, 2000);
                SetState(CarriageState.Pub);
            }
            else
            {
                StepsUntilSpawn = Utils.RandomInt(600, 3000);
                SetState(CarriageState.OffMap);
                GenerateShopInventory();
            }
            PickPath();

            NetworkObjectEvent(NET_REACHED_PATH_END, new object[] { (byte)State });
        }

        /// <summary>
        /// Field order must match UnpackUpdateSpawn; positions are truncated to shorts, which
        /// covers the map coordinates in Paths, and progress is sent as a byte.
        /// </summary>
        public override void PackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            buffer.Write((byte)State);
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
            buffer.Write((byte)CurrentPath);
            buffer.Write((byte)CurrentPathProgress);
            buffer.Write((bool)CurrentPathReverse);
        }
        public override void UnpackUpdateSpawn(Lidgren.Network.NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // SetState runs before the position is read, so the sent position replaces any park
            // spot SetState snapped to.
            SetState((CarriageState)buffer.ReadByte());
            Position = new Vector2f(buffer.ReadInt16(), buffer.ReadInt16());
            CurrentPath = buffer.ReadByte();
            CurrentPathProgress = buffer.ReadByte();
            CurrentPathReverse = buffer.ReadBoolean();
            if(Game.OverworldLevel != null)
                (Game.OverworldLevel as Levels.OverMap).Carriage = this;
        }

        public override void OnNetworkObjectEvent(int eventID, Lidgren.Network.NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            if(eventID == NET_START_MOVING)
            {
                // Reads in the order NET_START_MOVING was written; unlike OnMapMove, no waypoints
                // are queued on the AI here.
                Position = new Vector2f(args.ReadInt16(), args.ReadInt16());
                CurrentPath = args.ReadByte();
                CurrentPathReverse = args.ReadBoolean(); 
                SetState(CarriageState.Moving);
                return;
            }
            if(eventID == NET_REACHED_PATH_END)
            {
                SetState((CarriageState)args.ReadByte());
                return;
            }
        }
    }
}
