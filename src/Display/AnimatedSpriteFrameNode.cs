using System;

using SFML.Graphics;

namespace TALBETRA.Display
{
	/// <summary>
	/// A named child on a frame: either a nested sprite (Data) with an affine transform, depth, tint
	/// and alpha, or, when IsPoint, just a named position.
	/// </summary>
	class AnimatedSpriteFrameNode
	{
		public string Name = "";

		public bool IsPoint = false;

		// Transform terms: x' = A*x + C*y + X, y' = B*x + D*y + Y
		public float X = 0;
		public float Y = 0;
		public float A = 1;
		public float B = 0;
		public float C = 0;
		public float D = 1;

		/// <summary>
		/// Greater than 0 places the node above its sprite's image, otherwise below.
		/// </summary>
		public int Depth = 0;

		public AnimatedSpriteData Data = null;

		public Color TintColour = Color.White;
		public float TintMultiplier = 0;

		/// <summary>
		/// 0..1, or -1 when the frame does not set the alpha.
		/// </summary>
		public float Alpha = -1;
	}
}
