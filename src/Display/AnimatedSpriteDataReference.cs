using System;

using SFML.System;

namespace TALBETRA.Display
{
	/// <summary>
	/// A frame of an AnimatedSpriteData that plays another sprite's animation, placed at Origin.
	/// </summary>
	class AnimatedSpriteDataReference
	{
		public AnimatedSpriteData Data;

		public Vector2f Origin;

		public AnimatedSpriteDataReference(AnimatedSpriteData data, Vector2f origin)
		{
			Data = data;
			Origin = origin;
		}
	}
}
