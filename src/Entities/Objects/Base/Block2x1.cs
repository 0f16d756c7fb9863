/*
 * Two-wide block with 80000 health, twice the 1x1 block, and its own sprite.
 */
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Objects.Base
{
	internal class Block2x1 : Block
	{
		public Block2x1(Game Game)
			: base(Game, Graphics.GetAnimatedSpriteData("object/building/block2x1.xml"))
		{
			SpawnType = ObjectSpawnType.Base_Block2x1;
			GridSize = new Vector2i(2, 1);
			Model.GotoAndStop(1);
			HealthMax = 80000u;
			Health = HealthMax;
		}
	}
}
