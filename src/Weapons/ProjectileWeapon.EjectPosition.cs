using SFML.Graphics;
using SFML.System;
using SFML.Window;

namespace TALBETRA.Weapons
{
    partial class ProjectileWeapon: Weapon
    {
        /// <summary>
        /// Returns the eject point in level coordinates, or null when the source isn't
        /// Rupert, the "armfront" node is missing, or the selected weapon node has no "ejectPos".
        /// </summary>
        public virtual Vector2f? GetEjectPos()
        {
            if(!(SourceObject is TALBETRA.Entities.Characters.Rupert) || !SourceObject.Model.Anim.NodeExists("armfront"))
                return null;
            // Frames other than 1 and 2 leave this empty, so the lookup below only succeeds if a
            // child node with an empty name exists.
            var sideArmor = "";
            if (SourceObject.Model.Anim.GetNode("armfront").CurrentFrame == 1)
            {
                sideArmor = "sidearm";
            }
            else if (SourceObject.Model.Anim.GetNode("armfront").CurrentFrame == 2)
            {
                sideArmor = "special";
            }

            var nodeOffset = SourceObject.Model.Anim.GetNode("armfront")?.GetNode(sideArmor)?.GetNode("ejectPos");
            if (nodeOffset == null)
                return null;

            // The global point includes the stage's camera offset; subtracting the camera position
            // gives the point in the level.
            return SourceObject.Model.Anim.GetNode("armfront").GetNode(sideArmor).LocalToGlobal(SourceObject.Model.Anim.GetNode("armfront").GetNode(sideArmor).GetNode("ejectPos").Position) - this.Game.Camera.Position;
        } 
    }
}
