/*
 * A collidable overworld house grows in from a tiny scale and shows a randomly chosen frame of its
 * "base" node. On the server it starts a map-house encounter once the player's character comes
 * within 30 units, then shrinks away and removes itself. Spawn data carries position and frame so
 * peers show the same house, and the despawn travels as a network object event so each peer runs
 * the shrink locally.
 */
using Lidgren.Network;
using TALBETRA.Network;

namespace TALBETRA.Entities.Objects
{
    class MapHouse : CollisionEntity
    {
        int Frame = 1;
        bool Removing = false;

        public MapHouse(Game Game) : base(Game, Display.Graphics.GetAnimatedSpriteData("object/map/house.xml"))
        {
            SpawnType = ObjectSpawnType.Object_MapHouse;
            // Starting near zero lets Update grow the scale toward 1 at a rate of 8 per second.
            SetScale(0.01f);
        }

        public override void Init()
        {
            base.Init();

            IgnoreEntityCollision = true;
            SyncOverNetwork();
        }

        public override void OnAdded()
        {
            base.OnAdded();

            dynamic main = Model.GetNode("base");
            main?.GotoAndStop(Frame);
        }

        public void SetBase(int openZoneID)
        {
            // Zones 7 to 10 pick from 5 to 8, zones 11 and up from 3 to 4, and all others from 1
            // to 4; the frame reaches peers only through the spawn data.
            if (openZoneID >= 7 && openZoneID <= 10)
                Frame = Utils.RandomInt(5, 8);
            else if (openZoneID >= 11)
                Frame = Utils.RandomInt(3, 4);
            else
                Frame = Utils.RandomInt(1, 4);

            Model.GetNode("base").GotoAndStop(Frame);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Removing)
            {
                SetScale(Utils.LinearInterpolate(ScaleX, 0f, 6f * dt, true, 0.005f));

                // The house is removed at 0.05 rather than exactly 0.
                if(ScaleX <= 0.05f)
                {
                    if(Parent != null)
                    {
                        Parent.RemoveChild(this, false, true);
                        // Deinit runs only once the house has been detached from a parent.
                        Deinit();
                    }
                }
            }
            else
            {
                if(ScaleX != 1f)
                    SetScale(Utils.LinearInterpolate(ScaleX, 1f, 8f * dt, true, 0.005f));

                if (Game.IsServer && Game.Player.Character != null && !(Game.OverworldLevel as Levels.OverMap).EnteringEncounter && Utils.Distance(Game.Player.Character.Position, Position) <= 30f)
                {
                    (Game.OverworldLevel as Levels.OverMap).Encounter(ObjectEncounterType.Encounter_MapHouse, ObjectEncounterMapHouseType.MapHouse_Normal, Position);
                    // Despawn sets Removing, so this check stops running on the following frames.
                    Despawn();
                }
            }
        }

        public void Despawn()
        {
            Removing = true;
            NetworkObjectEvent(ObjectEvent.Event_MapHouseDespawn, new object[0]);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Coordinates are cut to 16-bit integers and the frame to one byte.
            buffer.Write((short)Position.X);
            buffer.Write((short)Position.Y);
            buffer.Write((byte)Frame);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // Reads must keep the order of the writes in PackUpdateSpawn.
            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
            Frame = buffer.ReadByte();

            dynamic main = Model?.GetNode("base");
            main?.GotoAndStop(Frame);
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            
            if(eventID == ObjectEvent.Event_MapHouseDespawn)
                Removing = true;
        }
    }
}
