/*
 * Takes a zombie's hat off: on the server it spawns a hat pickup at the hat's spot unless the head
 * shows frame 1, then it clears the hat and hides its sprite.
 */
using TALBETRA.Effects.Particles;
using TALBETRA.Entities.Objects.Pickups;

namespace TALBETRA.Entities.Characters
{
	partial class Zombie : Character
	{
		protected void DropHat(MinMax forceX = null)
		{
			if (CurrentHat == 0) return;

			// Passing forceX changes the second range from -1200..-400 to -1500..-500 and replaces
			// the default -400..400 range.
			if (Game.IsServer && Model.Anim.GetNode("head").CurrentFrame != 1)
			{
				Particle _hatParticle = Particle.SpawnParticle(
				Model.Anim.GetNode("head").GetNode("hat").GlobalPosition() - Game.Camera.Position,
				Game.Layer_Objects, Game, ObjectSpawnType.Pickup_Hat, Y + 1,
					new MinMax(-40, 40), forceX == null ? new MinMax(-1200, -400) : new MinMax(-1500, -500),
					forceX == null ? new MinMax(-400, 400) : forceX, modelFrame: CurrentHat
				);
				// A mirrored zombie gets a mirrored pickup.
				if (ScaleX == -1) (_hatParticle.Model as HatPickup).FlipModel();
				(_hatParticle.Model as Pickup).ShadowY = Y;
			}

			// This is cleared on the server and on clients alike, so a repeated call returns at
			// the first check.
			CurrentHat = 0;
			if (Model.Anim.NodeExists("head") && Model.Anim.GetNode("head").CurrentFrame != 1)
				Model.Anim.GetNode("head").GetNode("hat").Hide();
		}
	}
}
