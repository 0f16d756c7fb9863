/*
 * Builds the outskirts level, reusing the church sky, with four solid shapes and no exit triggers
 * or trigger handling.
 */
namespace TALBETRA.Levels {
	class Outskirts : GeneralLevel {
		public Outskirts(Game game) : base(game) {
			SetSky("level/Church/Sky.xml");
			SetBackground("level/Outskirts/Background.xml");
			SetFloor("level/Outskirts/Floor.xml");
			SetForeground("level/Outskirts/Foreground.xml");

			Offset_Background = 0f;
			ParallaxVal_Background = 0.55f;
			ParallaxVal_Sky = 1f;

			AddInlineObject("level/Outskirts/DoorCover.xml", 0, 868);
			Boundaries = new SFML.Graphics.FloatRect(0, 405, 2842, Game.Size.Y - 405);
			// Each group is a vertex count followed by that many x,y pairs, giving two pentagons
			// and two quads.
			AddConvexShapes(new int[] {
				5, 0, 320, 289, 320, 291, 433, 248, 496, 0, 496,
				4, 0, 860, 172, 860, 112, 958, 0, 958, 
				4, 2639, 346, 2842, 346, 2842, 549, 2638, 549,
				5, 2689, 860, 2842, 860, 2842, 945, 2632, 945, 2632, 920
			});
			SetupDecalLayer(true, true);
		}
	}
}
