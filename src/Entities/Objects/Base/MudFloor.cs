/*
 * An undamageable 2x2 floor tile. When added with grid collision on, it lays a semi-transparent
 * copy of its sprite on the layer that dirt uses as its upper layer. Unless it is a ghost, it also
 * marks a base-defence level as having floor modifiers. On removal it takes the overlay away, and
 * the level rechecks its modifiers.
 */
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using TALBETRA.Levels;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Objects.Base
{
	internal class MudFloor : BaseObject
	{
		/// <summary>
		/// Overlay sprite. It is null unless the floor was added with grid collision, and it is
		/// reset to null on removal.
		/// </summary>
		private AnimatedSprite TopLayer;

		public MudFloor(Game Game)
			: base(Game, Graphics.GetAnimatedSpriteData("object/building/mudfloor.xml"))
		{
			SpawnType = ObjectSpawnType.Base_MudFloor;
			FloorObject = true;
			CanTakeDamage = false;
			GridSize = new Vector2i(2, 2);
		}

		public override void OnAdded()
		{
			base.OnAdded();
			if (GridCollision)
			{
				TopLayer = Graphics.GetAnimatedSprite(Game, "object/building/mudfloor.xml", true, true);
				TopLayer.Position = Position;
				TopLayer.SetAlpha(130, true);
				Game.Layer_Other.AddChild(TopLayer, true, true);
				// Ghost instances never set the level flag.
				if (!Ghost && Game.Level is BaseDefenceLevel)
				{
					(Game.Level as BaseDefenceLevel).HasFloorModifiers = true;
				}
			}
		}

		public override void OnRemoved()
		{
			base.OnRemoved();
			// The overlay is only detached if it exists and still has a parent.
			if (TopLayer?.Parent != null)
			{
				TopLayer.Parent.RemoveChild(TopLayer, false, true);
			}
			TopLayer = null;
			if (!Ghost && Game.Level is BaseDefenceLevel)
			{
				(Game.Level as BaseDefenceLevel).CheckFloorModifiers();
			}
		}

		public void SpawnDirt(Vector2f pos)
		{
			// Throws a small random count, from 2 to 4, of dirt pieces that fall to this floor's
			// Y.
			Particle.Explosion(pos, Utils.RandomInt(2, 4), Game.Layer_Objects, Game, Graphics.GetAnimatedSpriteData("effect/dirt.xml"), Y, new MinMax(-40, 40), new MinMax(-600, -200), new MinMax(-250, 250), 500f, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0f, 0, 255f, 100f, 255, 1f, true, false, null, null);
		}
	}
}
