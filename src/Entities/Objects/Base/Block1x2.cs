/*
 * Two-tall block with 80000 health that builds its lower half when added.
 */
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Objects.Base
{
	internal class Block1x2 : Block
	{
		public Block1x2(Game Game)
			: base(Game, Graphics.GetAnimatedSpriteData("object/building/block1x2.xml"))
		{
			SpawnType = ObjectSpawnType.Base_Block1x2;
			GridSize = new Vector2i(1, 2);
			Model.GotoAndStop(1);
			HealthMax = 80000u;
			Health = HealthMax;
		}

		public override void OnAdded()
		{
			base.OnAdded();
			Block1x2bot block1x2bot = new Block1x2bot(Game);
			// The lower half goes one grid row below and copies health, frame and shown frame
			// before linking, so both halves start on the same wear stage.
			block1x2bot.GridPos = new Vector2i(GridPos.X, GridPos.Y + 1);
			block1x2bot.Health = Health;
			block1x2bot.Frame = Frame;
			block1x2bot.Model.GotoAndStop(Model.CurrentFrame);
			ConnectObjects(block1x2bot);
			if (PlaceAnimation)
			{
				// The lower half stays hidden while the place animation runs.
				block1x2bot.Visible = false;
			}
			Game.Layer_Objects.AddChild(block1x2bot, true, true);
		}
	}
}
