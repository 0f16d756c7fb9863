/*
 * Builds the farmhouse level from layered sprites, a door cover, a walk area, solid shapes and two
 * exit triggers; touching either trigger sends play to the overmap, and removal releases every
 * sprite file the constructor loaded.
 */
namespace TALBETRA.Levels {
	class Farmhouse : GeneralLevel {
		public Farmhouse(Game game) : base(game) {
			SetSky("level/Farmhouse/Sky.xml");
			SetBackground("level/Farmhouse/Background.xml");
			SetFloor("level/Farmhouse/Floor.xml");
			SetForeground("level/Farmhouse/Foreground.xml");


			Offset_Background = 0f;
			ParallaxVal_Background = 0.55f;
			ParallaxVal_Sky = 1f;

			AddInlineObject("level/Farmhouse/DoorCover.xml", 0, 868);
			PlayerSpawnPos = new SFML.System.Vector2f(100, 800);
			// The top edge is 405 and the height is Game.Size.Y - 405, so the walk area runs from
			// y 405 down to the bottom of the screen and is 2840 wide.
			Boundaries = new SFML.Graphics.FloatRect(0, 405, 2840, Game.Size.Y - 405);
			// Each group starts with a vertex count, followed by that many x,y pairs, so here
			// there are three quads.
			AddConvexShapes(new int[] {
				4, 720, 370, 2017, 370, 2017, 442, 720, 442,
				4, 2533, 366, 2840, 366, 2840, 498, 2643, 498,
				4, 2707, 866, 2840, 866, 2840, 960, 2797, 960
			});
			AddTrigger(1, new float[] {
				0, 647, 25, 647, 25, 928, 0, 928
			});
			AddTrigger(1, new float[] {
				2823, 487, 2840, 487, 2840, 885, 2823, 885
			});

			SetupDecalLayer(false, true);
			Layer_Background.AddChild(TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "level/Farmhouse/Walls.xml", false, true), true);
			ClearDecalLayer();
		}

		public override void OnRemoved() {
			base.OnRemoved();
			// Keep this list matching the constructor's asset paths so that each loaded sprite
			// file is released.
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/Farmhouse/Sky.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/Farmhouse/Background.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/Farmhouse/Floor.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/Farmhouse/Foreground.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/Farmhouse/DoorCover.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/Farmhouse/Walls.xml", true);
		}

		public override void OnTriggerEnter(TALBETRA.Entities.Entity obj, Trigger trigger) {
			base.OnTriggerEnter(obj, trigger);

			// In multiplayer, only entities with BelongsToClient 0 can fire the exit.
			if (Game.Multiplayer && obj.BelongsToClient != 0) {
				return;
			}

			switch(trigger.Action) {
				case 1: // Outdoor exit
					if (FreeToLeaveLevel()) {
						TransitionToLevel(Game.LEVEL.OVERMAP);
					}
					break;
			}
		}
	}
}
