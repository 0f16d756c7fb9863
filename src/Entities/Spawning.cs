/*
 * Builds game objects from spawn types and reads or writes their network spawn messages. On a
 * client, Spawn takes a type and a buffer placed just after the type, reads the Int16 network ID
 * and then any per-type fields. It returns a sprite asset, a sprite, a particle, a player or a new
 * entity placed in a display layer. On the server, AddSpawnInfoToBuffer and the
 * SendSpawnNetworkOutgoingMessage overloads write the same layout: a message-type byte, a
 * spawn-type byte, a short ID, then the object's packed spawn and update data. Reads and writes
 * must stay in the same order, because the buffer has no field markers.
 */
using System;
using System.Linq;

using Lidgren.Network;

using TALBETRA.Display;
using TALBETRA.Effects;
using TALBETRA.Effects.Particles;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Base;
using TALBETRA.Entities.Objects.Pickups;
using TALBETRA.Network;

using Steamworks;

namespace TALBETRA.Entities
{
	/// <summary>
	/// Static spawn helpers shared by the sending side and the receiving side of object spawn
	/// messages.
	/// </summary>
	class Spawning
	{
        /// <summary>
        /// Returns different things by type: shared AnimatedSpriteData for plain sprite types, an
        /// AnimatedSprite for the zombie head, and a Particle, player Character or new entity
        /// instance for the rest, or null when no branch matches. With a null buffer, an entity is
        /// only built and is neither synced nor added to a layer.
        /// </summary>
        public static dynamic Spawn(ObjectSpawnType type, Game Game = null, NetBuffer buffer = null)
        {
            // Spawn messages are only unpacked on clients, so a server call with a buffer is
            // logged and gets null.
            if (Game.IsServer && buffer != null)
            {
                Console.WriteLine("Server tried to call Entities.Spawning.Spawn() with a buffer for some reason.");
                return null;
            }

            // -1 means no network ID, and it stays -1 when there is no buffer; a sender's -1 also
            // arrives as -1, since it is written as a short.
            int NetworkID = -1;
            // The buffer's first read here is the Int16 ID, so the message-type and spawn-type
            // bytes must already have been read, with the type passed in as the parameter.
            if (buffer != null)
                NetworkID = buffer.ReadInt16();
            if (NetworkID != -1)
            {
                // Only an ID inside NetworkUpdateList whose slot is taken needs handling; an ID
                // past the end, or an empty slot, goes straight on to spawning.
                if (NetworkID >= 0 && NetworkID < Game.Level.NetworkUpdateList.Count && Game.Level.NetworkUpdateList[NetworkID] != null)
                {
                    // A KeepAlive object in the slot is returned as is, and nothing more is read
                    // from the buffer for it.
                    if (Game.Level.NetworkUpdateList[NetworkID].KeepAlive)
                    {
                        return Game.Level.NetworkUpdateList[NetworkID];
                    }
                    else
                    {
                        Console.WriteLine("Spawning object with NetworkID {0}, where {1} still exists", NetworkID, Game.Level.NetworkUpdateList[NetworkID]);
                        // Otherwise the old object is taken out of its parent and its slot
                        // cleared, so the new object can claim the ID.
                        if (Game.Level.NetworkUpdateList[NetworkID].Parent != null)
                            Game.Level.NetworkUpdateList[NetworkID].Parent.RemoveChild(Game.Level.NetworkUpdateList[NetworkID], false, true);
                        Game.Level.NetworkUpdateList[NetworkID] = null;
                    }
                }
            }
            // Cases in this switch return directly; other types fall through to the class lookup
            // below.
            switch (type)
            {
                case ObjectSpawnType.Player:
                    // Reads the byte that AddSpawnInfoToBuffer writes from BelongsToClient,
                    // followed by the spawn and update data in the same order they were packed.
                    int _i = buffer.ReadByte();
                    Character player = Game.SpawnPlayer(_i, NetworkID, "Nameless").Character;
                    player.UnpackUpdateSpawn(buffer);
                    player.UnpackUpdate(buffer);
                    return player;
                case ObjectSpawnType.Particle:
                    // The particle's look is a second spawn type, spawned with no buffer. It
                    // yields sprite data, a sprite or an unattached entity, and an entity then
                    // takes this message's network ID.
                    dynamic model = Spawn((ObjectSpawnType)buffer.ReadByte(), Game, null);
                    if (model is Entity)
                        model.SyncOverNetwork(NetworkID);
                    else if (model is AnimatedSpriteData)
                        model = new AnimatedSprite(Game, (AnimatedSpriteData)model, false, true, false);
                    // Frame 0 leaves the sprite's animation alone; any other value stops the
                    // sprite, or an entity's sprite model, on that frame.
                    int modelFrame = buffer.ReadByte();
                    if (modelFrame != 0)
                    {
                        AnimatedSprite _model = null;
                        if (model is AnimatedSprite)
                            _model = (AnimatedSprite)model;
                        else if (model is Entity)
                        {
                            if ((model as Entity).Model is AnimatedSprite)
                                _model = ((model as Entity).Model as AnimatedSprite);
                        }
                        if (_model != null)
                            _model.GotoAndStop(modelFrame);
                    }
                    // Four floats are read in the order the sender wrote them and passed to the
                    // Particle constructor before the position fields.
                    Particle particle = new Particle(Game, model, (float)buffer.ReadFloat(), (float)buffer.ReadFloat(), (float)buffer.ReadFloat(), (float)buffer.ReadFloat());
                    // Height goes over the wire as an absolute Y but is stored relative to the
                    // ground; for example, sent 300 with GroundY 350 gives Model.Y = -50.
                    particle.SetPosition(new SFML.System.Vector2f(buffer.ReadFloat(), particle.GroundY));
                    particle.Model.Y = buffer.ReadFloat() - particle.GroundY;
                    particle.CanRotate = buffer.ReadBoolean();
                    // Rotation arrives as an Int16, so only whole-number values make the trip.
                    particle.Model.Rotation = (float)buffer.ReadInt16();
                    particle.FadeOnHitGround = buffer.ReadBoolean();
                    particle.DecalOnHitGound = buffer.ReadBoolean();
                    // The decal type byte is only in the message when the flag is true, so this
                    // read must stay conditional to keep the later fields aligned.
                    if (particle.DecalOnHitGound)
                        particle.Decal = (ObjectSpawnType)buffer.ReadByte();
                    if (buffer.ReadBoolean())
                        particle.AddShadow();
                    // An entity model was built without a buffer, so its spawn data is read here,
                    // after all the particle fields.
                    if (particle.Model is Entity)
                        (particle.Model as Entity).UnpackUpdateSpawn(buffer);
                    Game.Layer_Objects.AddChild(particle, true, true);
                    return particle;
                // These types are only visual assets: the shared sprite data is returned, and
                // nothing more is read from the buffer.
                case ObjectSpawnType.Blood_Chunk:
                    return Graphics.GetAnimatedSpriteData("effect/blood/chunk.xml");
                case ObjectSpawnType.Blood_Decal:
                    return Graphics.GetAnimatedSpriteData("effect/blood/decal.xml");
                // Unlike the others, the head is built as a live sprite with its look chosen here:
                // a mouth frame from Utils.RandomInt(1, 8) and, on a 0-or-1 roll, a hidden "extra"
                // node. None of this is read from the buffer.
                case ObjectSpawnType.Character_Zombie_Head:
                    AnimatedSprite modelHead = Graphics.GetAnimatedSprite(Game, "character/zombie/head.xml");
                    AnimatedSprite modelMouth = modelHead.GetNode("mouth");
                    if (modelMouth != null)
                        modelMouth.GotoAndStop(Utils.RandomInt(1, 8));
                    if (Utils.RandomInt(0, 1) == 1)
                    {
                        AnimatedSprite modelExtra = modelHead.GetNode("extra");
                        if (modelExtra != null)
                            modelExtra.Hide();
                    }
                    return modelHead;
                case ObjectSpawnType.Character_Zombie_ArmFront:
                    return Graphics.GetAnimatedSpriteData("character/zombie/armfront.xml");
                case ObjectSpawnType.Character_Zombie_ArmBack:
                    return Graphics.GetAnimatedSpriteData("character/zombie/armback.xml");
                case ObjectSpawnType.Character_Zombie_Gore:
                    return Graphics.GetAnimatedSpriteData("effect/goreZombie.xml");
                case ObjectSpawnType.Character_ZombieChicken_Head:
                    return Graphics.GetAnimatedSpriteData("character/chicken/head.xml");
                case ObjectSpawnType.Character_MacheteSlinger_Head:
                    return Graphics.GetAnimatedSpriteData("character/macheteSlinger/head2.xml");
                case ObjectSpawnType.Character_Crusher_Mask:
                    return Graphics.GetAnimatedSpriteData("character/crusher/mask.xml");
                case ObjectSpawnType.Character_Fisherman_Arm:
                    return Graphics.GetAnimatedSpriteData("character/fisherman/armBack3.xml");
                case ObjectSpawnType.Object_Dummy_Head:
                    return Graphics.GetAnimatedSpriteData("character/dummy/headBroken.xml");
                case ObjectSpawnType.Object_Dummy_Arm:
                    return Graphics.GetAnimatedSpriteData("character/dummy/arm.xml");
                case ObjectSpawnType.Object_CrateDebris:
                    return Graphics.GetAnimatedSpriteData("object/surfing/boxDebris.xml");
                case ObjectSpawnType.Object_PumpkinDebris:
                    return Graphics.GetAnimatedSpriteData("object/pumpkinDebris.xml");
                case ObjectSpawnType.Particle_GreenGas:
                    return Graphics.GetAnimatedSpriteData("effect/greenGas/greenGas.xml");
                case ObjectSpawnType.Gore_Bone:
                    return Graphics.GetAnimatedSpriteData("effect/goreBone.xml");
                case ObjectSpawnType.Gore_RibPiece:
                    return Graphics.GetAnimatedSpriteData("effect/goreRib.xml");
                case ObjectSpawnType.Gore_Skull:
                    return Graphics.GetAnimatedSpriteData("effect/goreSkull.xml");
            }

            // Maps each entity spawn type to the class built below; Player and the asset types
            // have already returned, so they never reach this switch.
            Type classToSpawn = null;
            switch (type)
            {
                case ObjectSpawnType.Pickup_Coin:
                    classToSpawn = typeof(Coin);
                    break;
                case ObjectSpawnType.Pickup_Food:
                    classToSpawn = typeof(Food);
                    break;
                case ObjectSpawnType.Pickup_Candy:
                    classToSpawn = typeof(Candy);
                    break;
                case ObjectSpawnType.Pickup_EasterEgg:
                    classToSpawn = typeof(EasterEgg);
                    break;
                case ObjectSpawnType.Pickup_Powerup:
                    classToSpawn = typeof(Powerup);
                    break;
                case ObjectSpawnType.Pickup_PrimaryWeapon:
                    classToSpawn = typeof(PrimaryWeaponPickup);
                    break;
                case ObjectSpawnType.Pickup_Sidearm:
                    classToSpawn = typeof(SidearmPickup);
                    break;
                case ObjectSpawnType.Pickup_MeleeWeapon:
                    classToSpawn = typeof(MeleeWeaponPickup);
                    break;
                case ObjectSpawnType.Pickup_Hat:
                    classToSpawn = typeof(HatPickup);
                    break;
                case ObjectSpawnType.Pickup_Facewear:
                    classToSpawn = typeof(FacewearPickup);
                    break;
                case ObjectSpawnType.Pickup_ZombieRepellent:
                    classToSpawn = typeof(ZombieRepellentPickup);
                    break;
                case ObjectSpawnType.Pickup_Materials:
                    classToSpawn = typeof(Materials);
                    break;

                case ObjectSpawnType.Character_Zombie:
                    classToSpawn = typeof(Zombie);
                    break;
                case ObjectSpawnType.Character_Bat:
                    classToSpawn = typeof(Bat);
                    break;
                case ObjectSpawnType.Character_ZombieChicken:
                    classToSpawn = typeof(ZombieChicken);
                    break;
                case ObjectSpawnType.Character_Goliath:
                    classToSpawn = typeof(Goliath);
                    break;
                case ObjectSpawnType.Character_MacheteSlinger:
                    classToSpawn = typeof(MacheteSlinger);
                    break;
                case ObjectSpawnType.Character_Fisherman:
                    classToSpawn = typeof(Fisherman);
                    break;
                case ObjectSpawnType.Character_FatBoss:
                    classToSpawn = typeof(FatBoss);
                    break;
                case ObjectSpawnType.Character_Surgeon:
                    classToSpawn = typeof(Surgeon);
                    break;
                case ObjectSpawnType.Character_Wizard:
                    classToSpawn = typeof(Wizard);
                    break;
                case ObjectSpawnType.Character_Hugger:
                    classToSpawn = typeof(Hugger);
                    break;
                case ObjectSpawnType.Character_Spitter:
                    classToSpawn = typeof(Spitter);
                    break;
                case ObjectSpawnType.Character_Crusher:
                    classToSpawn = typeof(Crusher);
                    break;
                case ObjectSpawnType.Character_Shroom:
                    classToSpawn = typeof(Shroom);
                    break;
                case ObjectSpawnType.Character_Maggot:
                    classToSpawn = typeof(Maggot);
                    break;
                case ObjectSpawnType.Character_ZombieModded:
                    classToSpawn = typeof(ZombieModded);
                    break;
                case ObjectSpawnType.Character_ZombieModdedPlusArmour:
                    classToSpawn = typeof(ZombieModdedPlusArmour);
                    break;
                case ObjectSpawnType.Character_Skeleton:
                    classToSpawn = typeof(Skeleton);
                    break;
                case ObjectSpawnType.Character_SpikeSkeleton:
                    classToSpawn = typeof(SpikeSkeleton);
                    break;
                case ObjectSpawnType.Character_Map_Goliath:
                    classToSpawn = typeof(MapGoliath);
                    break;
                case ObjectSpawnType.Character_Map_Carriage:
                    classToSpawn = typeof(MapCarriage);
                    break;
                case ObjectSpawnType.Character_NPC_LumberJack:
                    classToSpawn = typeof(LumberJack);
                    break;
                case ObjectSpawnType.Character_Rabbit:
                    classToSpawn = typeof(Rabbit);
                    break;
                case ObjectSpawnType.Character_SkeletonBoss:
                    classToSpawn = typeof(SkeletonBoss);
                    break;
                case ObjectSpawnType.Character_Cupid:
                    classToSpawn = typeof(Cupid);
                    break;
                case ObjectSpawnType.Character_BaseSurvivor:
                    classToSpawn = typeof(BaseSurvivor);
                    break;
                case ObjectSpawnType.Particle_Spit:
                    classToSpawn = typeof(SpitParticle);
                    break;
                case ObjectSpawnType.Object_GatlingGun:
                    classToSpawn = typeof(GatlingGun);
                    break;
                case ObjectSpawnType.Object_Carriage:
                    classToSpawn = typeof(Carriage);
                    break;
                case ObjectSpawnType.Object_Crate:
                    classToSpawn = typeof(Crate);
                    break;
                case ObjectSpawnType.Object_TNTCrate:
                    classToSpawn = typeof(TNTCrate);
                    break;
                case ObjectSpawnType.Object_Pumpkin:
                    classToSpawn = typeof(Pumpkin);
                    break;
                case ObjectSpawnType.Fire:
                    classToSpawn = typeof(Fire);
                    break;
                case ObjectSpawnType.Object_MiniGameIcon:
                    classToSpawn = typeof(MiniGameIcon);
                    break;
                case ObjectSpawnType.Object_GravestoneIcon:
                    classToSpawn = typeof(GravestoneIcon);
                    break;
                case ObjectSpawnType.Object_MapHouse:
                    classToSpawn = typeof(MapHouse);
                    break;
                case ObjectSpawnType.Object_SimpleCrate:
                    classToSpawn = typeof(SimpleCrate);
                    break;
                case ObjectSpawnType.Object_Ramp:
                    classToSpawn = typeof(Ramp);
                    break;
                case ObjectSpawnType.Object_DefenceWall:
                    classToSpawn = typeof(DefenceWall);
                    break;
                case ObjectSpawnType.Object_TreasureChest:
                    classToSpawn = typeof(TreasureChest);
                    break;
                case ObjectSpawnType.Object_ThrowableCrate:
                    classToSpawn = typeof(ThrowableCrate);
                    break;
                case ObjectSpawnType.Object_Hole:
                    classToSpawn = typeof(Hole);
                    break;
                case ObjectSpawnType.Object_BoneSpike:
                    classToSpawn = typeof(BoneSpike);
                    break;
                case ObjectSpawnType.Object_Dummy:
                    classToSpawn = typeof(Dummy);
                    break;
                case ObjectSpawnType.Building:
                    classToSpawn = typeof(Building);
                    break;
                case ObjectSpawnType.Boulder:
                    classToSpawn = typeof(Boulder);
                    break;
                case ObjectSpawnType.Pedestal:
                    classToSpawn = typeof(Pedestal);
                    break;
                case ObjectSpawnType.Portal:
                    classToSpawn = typeof(Portal);
                    break;
                case ObjectSpawnType.Decoration:
                    classToSpawn = typeof(Decoration);
                    break;
                case ObjectSpawnType.Snowman:
                    classToSpawn = typeof(Snowman);
                    break;

                case ObjectSpawnType.Base_Workbench:
                    classToSpawn = typeof(Workbench);
                    break;
                case ObjectSpawnType.Base_Bell:
                    classToSpawn = typeof(Bell);
                    break;
                case ObjectSpawnType.Base_Block1x1:
                    classToSpawn = typeof(Block);
                    break;
                case ObjectSpawnType.Base_Block1x2:
                    classToSpawn = typeof(Block1x2);
                    break;
                case ObjectSpawnType.Base_Block2x1:
                    classToSpawn = typeof(Block2x1);
                    break;
                case ObjectSpawnType.Base_SurvivorSpawn:
                    classToSpawn = typeof(BaseSurvivorSpawn);
                    break;
                case ObjectSpawnType.Base_FoodCrate:
                    classToSpawn = typeof(FoodCrate);
                    break;
                case ObjectSpawnType.Base_TNTCrate:
                    classToSpawn = typeof(BaseTNTCrate);
                    break;
                case ObjectSpawnType.Base_TNTCrateEnforced:
                    classToSpawn = typeof(BaseTNTCrateEnforced);
                    break;
                case ObjectSpawnType.Base_MudFloor:
                    classToSpawn = typeof(MudFloor);
                    break;
                case ObjectSpawnType.Base_WeaponRack:
                    classToSpawn = typeof(BaseWeaponRack);
                    break;
                case ObjectSpawnType.Base_Shop:
                    classToSpawn = typeof(BaseShop);
                    break;
                case ObjectSpawnType.Base_Dummy:
                    classToSpawn = typeof(BaseDummy);
                    break;
                case ObjectSpawnType.Base_Rock:
                    classToSpawn = typeof(BaseRock);
                    break;
            }
            // A type with no class here, Invalid among them, gives null without building anything.
            if (classToSpawn == null)
            {
                return null;
            }

            dynamic obj;
            try
            {
                // Each mapped class needs a public constructor that takes just the Game. A
                // constructor that throws comes back wrapped by Activator, which is why the catch
                // below also logs the inner message.
                obj = Activator.CreateInstance(classToSpawn, Game);
                // Syncing, unpacking and layer placement only happen for network spawns; without a
                // buffer the caller gets an unattached object.
                if (buffer != null)
                {
                    // The ID is bound before unpacking, and UnpackUpdateSpawn is read before
                    // UnpackUpdate, matching the order AddSpawnInfoToBuffer writes them.
                    obj.SyncOverNetwork(NetworkID);
                    obj.UnpackUpdateSpawn(buffer);
                    // A failed UnpackUpdate is ignored, so the object is still placed and returned
                    // with only its spawn data applied.
                    try
                    {
                        obj.UnpackUpdate(buffer);
                    }
                    catch { }
                    // Only an object left without a parent by unpacking is added to a layer; one
                    // already attached keeps its place.
                    if (obj.Parent == null)
                    {
                        // Holes go to Layer_Other, spit to Layer_OtherAbove, and any other object
                        // to Layer_Objects. A floor object goes into the background at index
                        // Math.Min(4, NumChildren - 1); with 3 children it goes in at 2, and with
                        // 10 at 4.
                        if (obj is Hole)
                            Game.Layer_Other.AddChild(obj);
                        else if (obj is SpitParticle)
                            Game.Layer_OtherAbove.AddChild(obj);
                        else if (obj is BaseObject && (obj as BaseObject).FloorObject)
                            Game.Layer_Background.AddChildAt(obj, Math.Min(4, Game.Layer_Background.NumChildren - 1));
                        else
                            Game.Layer_Objects.AddChild(obj);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in creation or unpacking is logged with the class name, and null is
                // returned instead of a partly built object.
                if (e.InnerException != null)
                    Console.WriteLine("Spawning.cs - " + classToSpawn + " - " + e.Message + " - " + e.InnerException.Message);
                else
                    Console.WriteLine("Spawning.cs - " + classToSpawn + " - " + e.Message);
                obj = null;
            }

            return obj;
        }

        /// <summary>
        /// Writes a full spawn message for an existing object into a caller's buffer and returns
        /// whether anything was written. Objects with no network ID, or with no spawn type, are
        /// skipped.
        /// </summary>
        public static bool AddSpawnInfoToBuffer(NetBuffer buffer, dynamic obj, Game Game = null)
        {
            ObjectSpawnType spawnType = Spawning.GetObjectSpawnType(obj);
            if (spawnType == ObjectSpawnType.Invalid || obj.NetworkID == -1)
                return false;
            // Header layout: message-type byte, spawn-type byte, short ID. The receiver reads the
            // first two bytes before calling Spawn, which then reads the ID.
            Spawning.SetupSpawnNetworkOutgoingMessage(buffer, spawnType, obj.NetworkID);
            if (spawnType == ObjectSpawnType.Player)
            {
                // Players get one extra byte before their packed data, the client they belong to;
                // Spawn's Player case reads it first and passes it to Game.SpawnPlayer.
                buffer.Write((byte)obj.BelongsToClient);
                obj.PackUpdateSpawn(buffer);
                obj.PackUpdate(buffer);
                return true;
            }
            // Other objects write spawn data, then update data, in the same order Spawn unpacks
            // them after creating the instance.
            obj.PackUpdateSpawn(buffer);
            obj.PackUpdate(buffer);
            return true;
        }

        /// <summary>
        /// Returns a new buffer holding only the three header fields; callers add any object data
        /// after it.
        /// </summary>
        public static NetBuffer GetSpawnNetworkOutgoingMessage(Game Game, ObjectSpawnType type, int networkID = -1)
        {
            NetBuffer buffer = new NetBuffer();
            SetupSpawnNetworkOutgoingMessage(buffer, type, networkID);
            return buffer;
        }
        /// <summary>
        /// Appends the header at the buffer's current position. The ID is cast to a short, so only
        /// values from -32768 to 32767 arrive intact, and -1 stays the no-ID marker.
        /// </summary>
        public static NetBuffer SetupSpawnNetworkOutgoingMessage(NetBuffer buffer, ObjectSpawnType type, int networkID = -1)
        {
            buffer.Write((byte)NetworkIncomingMessageType.ObjectSpawn);
            buffer.Write((byte)type);
            buffer.Write((short)networkID);
            return buffer;
        }

        /// <summary>
        /// Sends a header-only spawn message to every client, reliably. It does nothing unless the
        /// game is multiplayer, this side is the server, the ID is set and at least one client is
        /// connected.
        /// </summary>
        public static void SendSpawnNetworkOutgoingMessage(Game Game, ObjectSpawnType type, int networkID = -1)
        {
            // The client count check is separate from the other conditions, so the send is also
            // skipped when there are no clients.
            if (!(Game.Multiplayer && networkID != -1 && Game.IsServer) || Game.Conn.GetClients().Count == 0)
                return;
            NetBuffer buffer = GetSpawnNetworkOutgoingMessage(Game, type, networkID);
            Game.Conn.SendMessageTo(buffer, Game.Conn.GetClients(), EP2PSend.k_EP2PSendReliable);
        }
        /// <summary>
        /// Same guards as the ID overload, but the entity gives the ID and adds its spawn and
        /// update data after the header, in the order Spawn reads them.
        /// </summary>
        public static void SendSpawnNetworkOutgoingMessage(Game Game, ObjectSpawnType type, Entity entity)
        {
            if (!(Game.Multiplayer && entity != null && Game.IsServer) || Game.Conn.GetClients().Count == 0)
                return;
            NetBuffer buffer = GetSpawnNetworkOutgoingMessage(Game, type, entity.NetworkID);
            entity.PackUpdateSpawn(buffer);
            entity.PackUpdate(buffer);
            Game.Conn.SendMessageTo(buffer, Game.Conn.GetClients(), EP2PSend.k_EP2PSendReliable);
        }
        /// <summary>
        /// Uses the entity's own SpawnType and sends nothing for Invalid; unlike
        /// AddSpawnInfoToBuffer, it does not check for the Player case.
        /// </summary>
        public static void SendSpawnNetworkOutgoingMessage(Game Game, Entity entity)
        {
            if (entity.SpawnType != ObjectSpawnType.Invalid)
                Spawning.SendSpawnNetworkOutgoingMessage(Game, entity.SpawnType, entity);
        }

        /// <summary>
        /// A character counts as Player when IsPlayer() is true or BelongsToClient is non-zero.
        /// That test comes first, so such a character returns Player even though it is also an
        /// Entity. Other entities report their SpawnType, and anything else is Invalid.
        /// </summary>
        public static ObjectSpawnType GetObjectSpawnType(dynamic obj)
		{
			if (obj is Character && (obj.IsPlayer() || obj.BelongsToClient != 0))
				return ObjectSpawnType.Player;
            if (obj is Entity)
                return (obj as Entity).SpawnType;
            return ObjectSpawnType.Invalid;
		}
	}
}
