using System;
using System.Collections.Generic;

using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Display
{
	/// <summary>
	/// An image frame of an AnimatedSpriteData: a rect in the sprite's texture, its registration
	/// point, and the nodes placed on it. A Width of 0 or less means the frame shows no image.
	/// </summary>
	class AnimatedSpriteFrame
	{
		public int X = 0;
		public int Y = 0;
		public int Width = 0;
		public int Height = 0;

		public Vector2f Origin = new Vector2f(0, 0);

		public List<AnimatedSpriteFrameNode> Nodes = new List<AnimatedSpriteFrameNode>();

		public IntRect GetIntRect()
		{
			return new IntRect(X, Y, Width, Height);
		}
	}
}
