/*
 * Removes a zombie's facewear: on the server, unless the head shows frame 1, it spawns a facewear
 * pickup particle at the head's facewear node, then clears the facewear and hides that node.
 */
using SFML.Graphics;
using SFML.System;

using TALBETRA.Entities.Objects;
using TALBETRA.Entities.Objects.Pickups;

namespace TALBETRA.Entities.Characters
{
    partial class Zombie : Character
    {
        protected void DropFacewear(MinMax forceX = null)
        {
            if (CurrentFacewear == 0)
                return;

            if (Game.IsServer && Model.Anim.GetNode("head").CurrentFrame != 1)
			{
                // Passing forceX replaces the default -400..400 horizontal force and widens the
                // vertical range from -1200..-400 to -1500..-500.
                TALBETRA.Effects.Particles.Particle pcl = TALBETRA.Effects.Particles.Particle.SpawnParticle(Model.Anim.GetNode("head").GetNode("facewear").GlobalPosition() - Game.Camera.Position, Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Facewear, Y + 1, new MinMax(-40, 40), forceX == null ? new MinMax(-1200, -400) : new MinMax(-1500, -500), forceX == null ? new MinMax(-400, 400) : forceX, modelFrame: CurrentFacewear);

                if (ScaleX == -1) (pcl.Model as HatPickup).FlipModel();
                (pcl.Model as Pickup).ShadowY = Y;
            }

            // Cleared on every peer, not only the server.
            CurrentFacewear = 0;

            if (Model.Anim.GetNode("head").NodeExists("facewear") && Model.Anim.GetNode("head").CurrentFrame != 1)
                Model.Anim.GetNode("head").GetNode("facewear").Hide();
        }
    }
}
