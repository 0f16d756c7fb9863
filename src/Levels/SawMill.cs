/*
 * Builds the saw mill level with two door covers, eight solid shapes, exit triggers at both screen
 * edges that lead to the overmap, custom lit exit widths and a walls sprite on the background
 * layer. OnRemoved releases each sprite file the constructor loaded.
 */
namespace TALBETRA.Levels {
	class SawMill : GeneralLevel {
		public SawMill(Game game) : base(game) {
			SetSky("level/SawMill/Sky.xml");
			SetBackground("level/SawMill/Background.xml");
			SetFloor("level/SawMill/Floor.xml");
			SetForeground("level/SawMill/Foreground.xml");

			Offset_Background = 0f;
			ParallaxVal_Background = 0.2f;
			// On ultrawide screens the sky is pinned at x 100 and does not scroll; otherwise it
			// moves with parallax 0.8.
			if (Ultrawide()) {
				Sky.X = 100f;
				ParallaxVal_Sky = 0f;
			} else {
				ParallaxVal_Sky = 0.8f;
			}

			AddInlineObject("level/SawMill/DoorCover.xml", 0, 868);
			AddInlineObject("level/SawMill/DoorCover2.xml", 0, 450);
			PlayerSpawnPos = new SFML.System.Vector2f(400, 762);
			Boundaries = new SFML.Graphics.FloatRect(0, 436, 2824, Game.Size.Y - 436);
			AddConvexShapes(new int[] {
				4, 0, 390, 441, 388, 204, 770, 0, 770,
				3, 0, 860, 143, 860, 0, 1080,
				5, 2610, 690, 2610, 634, 2823, 634, 2823, 775, 2652, 772,
				3, 2707, 870, 2823, 870, 2824, 1072,
				4, 2483, 460, 2823, 460, 2823, 645, 2611, 645,
				4, 2319, 364, 2509, 364, 2514, 467, 2319, 467,
				4, 1023, 342, 1582, 342, 1583, 450, 1024, 450,
				3, 389, 416, 489, 424, 359, 498
			});
			// Action 1 matches case 1 in OnTriggerEnter; this strip spans x 0 to 18 and y 770 to
			// 860.
			AddTrigger(1, new float[] {
				0, 770, 18, 770, 18, 860, 0, 860
			});
			AddTrigger(1, new float[] {
				2807, 775, 2823, 775, 2823, 870, 2807, 870
			});

			// Widths for the lit-up exit areas on each side, with no extra expansion.
			LitUpExitLeftExpand = 0;
			LitUpExitRightExpand = 0;
			LitUpExitRightWidth = 231;
			LitUpExitRightWidthBottom = 151;
			LitUpExitLeftWidth = 264;
			LitUpExitLeftWidthBottom = 203;

			// This call goes to the override below, which also moves RenderTexture1Sprite to (0,
			// 400).
			SetupDecalLayer(false, true);
			Layer_Background.AddChild(TALBETRA.Display.Graphics.GetAnimatedSprite(Game, "level/SawMill/Walls.xml", false, true), true);
			ClearDecalLayer();
		}

		public override void OnRemoved() {
			base.OnRemoved();
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/SawMill/Sky.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/SawMill/Background.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/SawMill/Floor.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/SawMill/Foreground.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/SawMill/DoorCover.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/SawMill/DoorCover2.xml", true);
			TALBETRA.Display.Graphics.RemoveAnimatedSpriteData("level/SawMill/Walls.xml", true);
		}

		public override void OnTriggerEnter(TALBETRA.Entities.Entity obj, Trigger trigger) {
			base.OnTriggerEnter(obj, trigger);

			// Same multiplayer rule as the other levels: only entities with BelongsToClient 0 can
			// leave.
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

		public override void SetupDecalLayer(bool clear = true, bool addToLayer = true) {
			base.SetupDecalLayer(clear, addToLayer);
			// This runs after the base setup, so it replaces any position the base call sets.
			Game.RenderTexture1Sprite.Position = new SFML.System.Vector2f(0, 400);
		}
	}
}
