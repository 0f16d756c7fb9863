/*
 * Builds the grassy hills level and mirrors its background on ultrawide screens. It keeps the door
 * cover so that RemoveDoorCovers can later take it and all collision shapes away.
 */
namespace TALBETRA.Levels {
	class GrassyHills : GeneralLevel {
		private TALBETRA.Display.DisplayObject DoorCover;

		public GrassyHills(Game game) : base(game) {
			SetSky("level/GrassyHills/Sky.xml");
			SetBackground("level/GrassyHills/Background.xml");
			SetFloor("level/GrassyHills/Floor.xml");
			SetForeground("level/GrassyHills/Foreground.xml");

			if (Ultrawide()) {
				var rightSideSprite = new TALBETRA.Display.AnimatedSprite(Game, (Background as TALBETRA.Display.AnimatedSprite).Data, true, true, false);
				// The copy is placed at twice the background width less 18 and flipped
				// horizontally, so it extends the scene on the right.
				rightSideSprite.X = (Background.Width * 2) - 18;
				rightSideSprite.ScaleX = -1;
				Background.AddChild(rightSideSprite, true);
			}

			Offset_Background = 0f;
			ParallaxVal_Background = 0.5f;
			ParallaxVal_Foreground = -0.5f;
			ParallaxVal_Sky = 1f;

			DoorCover = AddInlineObject("level/GrassyHills/DoorCover.xml", 0, 868);
			Boundaries = new SFML.Graphics.FloatRect(0, 390, 2832, Game.Size.Y - 390);
			AddConvexShapes(new int[] {
				4, 0, 850, 205, 850, 205, 900, 0, 900,
				4, 2648, 860, 2833, 860, 2833, 910, 2648, 910
			});
			AddTrigger(1, new float[] {
				0, 500, 18, 500, 18, 888, 0, 888
			});
			AddTrigger(1, new float[] {
				2818, 501, 2833, 501, 2833, 885, 2818, 885
			});
			SetupDecalLayer(true, true);
		}

		public void RemoveDoorCovers() {
			// Clears every collision shape, including both blocks added in the constructor, not
			// only those near the doors.
			CollisionShapes.Clear();
			CollisionShapesInfo.Clear();

			// The null checks let this run more than once, or before the cover has a parent.
			DoorCover?.Parent?.RemoveChild(DoorCover);
			DoorCover = null;
		}

		public override void OnTriggerEnter(TALBETRA.Entities.Entity obj, Trigger trigger) {
			base.OnTriggerEnter(obj, trigger);

			if (Game.Multiplayer && obj.BelongsToClient != 0) {
				return;
			}

			switch (trigger.Action) {
				case 1: // Outdoor exit
					if (FreeToLeaveLevel()) {
						TransitionToLevel(Game.LEVEL.OVERMAP);
					}
					break;
			}
		}
	}
}
