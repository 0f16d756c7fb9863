using System;

using SFML.System;

namespace TALBETRA.Display
{
	/// <summary>
	/// A named position on an AnimatedSprite's frame, with nothing to draw. It is kept in the
	/// sprite's node list, not among its children, so Parent is set without adding it.
	/// </summary>
	class NodePoint : DisplayObject
	{
		public NodePoint(string name, float x, float y, AnimatedSprite parent)
		{
			Name = name;
			Position = new Vector2f(x, y);
			Parent = parent;
			// LocalToGlobal multiplies in every object's TransformB, which AddChild makes the
			// identity; a point is never added, so it takes the identity here.
			TransformB = SFML.Graphics.Transform.Identity;
		}

		/// <summary>
		/// The point in global space through its sprite's transforms. With textureScaled the point is
		/// first scaled by the sprite's TextureScale, as the sprite's Model is. Callers' GlobalPosition() on a
		/// node (GetNode is dynamic) lands here too, so a flipped or turned sprite moves its points with it.
		/// </summary>
		public Vector2f GlobalPosition(bool textureScaled = false)
		{
			AnimatedSprite sprite = Parent as AnimatedSprite;

			if (sprite == null) return base.GlobalPosition();

			return sprite.LocalToGlobal(textureScaled ? Position * sprite.Data.TextureScale : Position);
		}
	}
}
