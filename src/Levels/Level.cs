/*
 * Level is a Layer that stacks five sublayers in a fixed order and keeps three lists: entities
 * updated each frame, networked entities stored at their NetworkID, and collision entities. Update
 * first unpacks network state for entries flagged to sync each frame. It then runs each entity's
 * Update and finally checks collisions on CollisionList.
 */
using System.Collections.Generic;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Levels
{
    class Level : Layer
    {
        public Level(Game game)
        {
            this.Game = game;

            Layer_Background = new Layer();
            Layer_Other = new Layer();
            Layer_Objects = new Layer();
            Layer_OtherAbove = new Layer();
            Layer_Foreground = new Layer();

            AddChild(Layer_Background);
            AddChild(Layer_Other);
            AddChild(Layer_Objects);
            AddChild(Layer_OtherAbove);
            AddChild(Layer_Foreground);
        }

        public override void OnAdded()
        {
            base.OnAdded();

            // On a server, a level still holding the unset ID -1 gets ID 1 when added.
            if (Game.IsServer && ID == -1)
                ID = 1;
        }

        public virtual void Update(float dt)
        {
            if (Parent == null)
                return;

            if (Game.Multiplayer)
            {
                for (NetworkUpdateListIndex = 0; NetworkUpdateListIndex < NetworkUpdateList.Count; NetworkUpdateListIndex++)
                {
                    // Exceptions from one entity's UnpackUpdate are swallowed so the remaining
                    // entries still run.
                    try
                    {
                        if (NetworkUpdateListIndex >= 0 && NetworkUpdateListIndex < NetworkUpdateList.Count && NetworkUpdateList[NetworkUpdateListIndex] != null && NetworkUpdateList[NetworkUpdateListIndex].NetworkSyncEachFrame)
                            NetworkUpdateList[NetworkUpdateListIndex]?.UnpackUpdate();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            // The loop index is a field so RemoveFromUpdateList can shift it while entities
            // update. Null entries are removed on the spot, and the index steps back one but not
            // below zero.
            for (UpdateListIndex = 0; UpdateListIndex < UpdateList.Count; UpdateListIndex++)
            {
                lock (UpdateList)
                {
                    if (UpdateList.Count <= UpdateListIndex)
                    {
                        break;
                    }

                    if (UpdateList[UpdateListIndex] == null)
                    {
                        UpdateList.RemoveAt(UpdateListIndex);
                        UpdateListIndex = (UpdateListIndex <= 0 ? 0 : UpdateListIndex - 1);

                        continue;
                    }
                }

                // Update runs outside the lock, so an entity can add or remove entries from inside
                // it.
                UpdateList[UpdateListIndex].Update(dt);
            }

            Collision.CheckCollisions(Game, CollisionList, dt);
        }

        public void AddToUpdateList(Entity entity)
        {
            lock (UpdateList)
            {
                UpdateList.Add(entity);
            }
        }

        public bool RemoveFromUpdateList(Entity entity)
        {
            if (entity == null)
                return false;

            bool removed = false;

            lock (UpdateList)
            {
                int index = UpdateList.IndexOf(entity);
                removed = UpdateList.Remove(entity);
                // If the removed entry sat at or before the current position, the index steps
                // back. Example: looping at 3 and removing index 1 sets the index to 2. The loop's
                // increment then lands on 3, which now holds the entity that was at 4.
                if (removed && index <= UpdateListIndex)
                    UpdateListIndex = (UpdateListIndex <= 0 ? 0 : UpdateListIndex - 1);
            }

            return removed;
        }

        public void AddToNetworkUpdateList(Entity entity)
        {
            if (entity.NetworkID <= -1)
                return;

            // Pads with nulls so each entity sits at the index equal to its NetworkID. Example:
            // with 2 entries and NetworkID 5, four nulls are added and slot 5 is set. An existing
            // entry at that ID is replaced, and negative IDs are ignored.
            while (entity.NetworkID >= NetworkUpdateList.Count)
                NetworkUpdateList.Add(null);

            NetworkUpdateList[entity.NetworkID] = entity;
        }

        public bool RemoveFromNetworkUpdateList(int id)
        {
            if (NetworkUpdateList.Count == 0 || id >= NetworkUpdateList.Count || id < 0 || NetworkUpdateList[id] == null)
                return false;

            // The slot is nulled rather than removed so every other entity keeps the index
            // matching its NetworkID.
            NetworkUpdateList[id] = null;
            return true;
        }

        public List<Entity> GetNetworkUpdateList()
        {
            // Returns a new list without the null gaps.
            return NetworkUpdateList.FindAll((e) =>
            {
                return (e != null);
            });
        }

        public void AddToCollisionList(CollisionEntity entity)
        {
            CollisionList.Add(entity);
        }

        public bool RemoveFromCollisionList(CollisionEntity entity)
        {
            if (entity == null)
                return false;

            bool removed = CollisionList.Contains(entity);

            // Also purges nulls and every copy of the entity, with the object casts comparing
            // references. The result reports whether the entity was present beforehand.
            CollisionList.RemoveAll((c) =>
            {
                return (c == null || (object)c == (object)entity);
            });

            return removed;
        }

        protected Game Game;

        public Layer Layer_Background;
        public Layer Layer_Other;
        public Layer Layer_Objects;
        public Layer Layer_OtherAbove;
        public Layer Layer_Foreground;

        public int ID = -1;
        public int BelongsToClient = 0;

        public bool KeepAlive = false;

        public List<Entity> UpdateList = new List<Entity>();
        int UpdateListIndex = 0;

        public List<Entity> NetworkUpdateList = new List<Entity>();
        public int NetworkUpdateListIndex = 0;

        public List<CollisionEntity> CollisionList = new List<CollisionEntity>();
    }
}
