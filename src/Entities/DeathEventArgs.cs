using System;

namespace TALBETRA.Entities
{
    /// <summary>
    /// Event data for a character's death; both fields are optional, so listeners must handle a
    /// null source and damage type 0.
    /// </summary>
    class DeathEventArgs : EventArgs
    {
        // Define the data members of the class that you'll use to pass custom information.
        public Entity SourceObject;
        /// <summary>
        /// Zero is the default when no damage type is given.
        /// </summary>
        public uint DamageType;

        // Initialize parameters.
        public DeathEventArgs(Entity sourceObject = null, uint damageType = 0)
        {
            this.SourceObject = sourceObject;
            this.DamageType = damageType;
        }
    }
}
