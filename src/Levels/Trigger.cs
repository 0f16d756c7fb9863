using System;
using System.Collections.Generic;
using SFML.Graphics;

namespace TALBETRA.Levels
{
    /// <summary>
    /// A trigger area with an action ID and the entities currently inside it.
    /// </summary>
    class Trigger
    {
        /// <summary>
        /// Action of a plain exit back to the map, the 1 the other levels use.
        /// </summary>
        public const int TO_LEVEL = 1;

        public Shape Shape;
        public int Action = 0;
        public List<Entities.Entity> Entities = new List<Entities.Entity>();
        
        /// <summary>
        /// Hint to the level to only activate interactibles on clients that are useing them, rather than all clients.
        /// I.e. Manholes
        /// </summary>
        public bool ClientSide = false;
        /// <summary>
        /// Defaults to true, while ClientSide defaults to false.
        /// </summary>
        public bool ClientSideActivation = true;

        public Trigger(int actionID, Shape shape)
        {
            Action = actionID;
            Shape = shape;
        }
    }
}
