/*
 * Builds a looping beach surf level by loading two copies of each scenery layer (sky, background,
 * floor and foreground) and assigning them to the base class as left/right pairs. Each Set call
 * must run before its Left assignment, because that assignment reads the property the call filled.
 * On ultrawide screens a water strip is added to both backgrounds and the background width
 * doubles.
 */
using SFML.Graphics;
using TALBETRA.Display;

namespace TALBETRA.Levels
{
    internal class BeachSurf : SurfLevel
    {
        public BeachSurf(Game game)
            : base(game)
        {
            SetSky("level/BeachLoop/Sky.xml");
            Sky2 = Graphics.GetAnimatedSprite(Game, "level/BeachLoop/Sky.xml");// create our 2nd level background so that when the background is moving theres another layer as a backdrop until the first background converges into one
            Layer_Background.AddChild(Sky2,true,true);

            SkyLeft = Sky;
            SkyRight = Sky2;

            Background2 = Graphics.GetAnimatedSprite(Game, "level/BeachLoop/Background.xml");// create our 2nd level background so that when the background is moving theres another layer as a backdrop until the first background converges into one
            Layer_Background.AddChild(Background2,true,true);
            BackgroundWidthActual = 2399;
            // The second copy starts at 2399, the width of one background image, so it sits
            // directly to the right of the first.
            Background2.X = BackgroundWidthActual;
            SetBackground("level/BeachLoop/Background.xml");
            BackgroundLeft = Background;
            BackgroundRight = Background2;

            if (Ultrawide())
            {
                // Water Object Insert
                TALBETRA.Display.AnimatedSprite tempWater2 = new TALBETRA.Display.AnimatedSprite(Game, (Background as TALBETRA.Display.AnimatedSprite).GetNode("water", false, 10).Data);
                // Places the cloned water 4651 units across inside the water node, extending it
                // for the wider screen.
                tempWater2.X = 4651f;
                (Background as TALBETRA.Display.AnimatedSprite).GetNode("water", false, 10).AddChild(tempWater2);
                TALBETRA.Display.AnimatedSprite tempWater3 = new TALBETRA.Display.AnimatedSprite(Game, (Background as TALBETRA.Display.AnimatedSprite).GetNode("water", false, 10).Data);
                tempWater3.X = 4651f;
                (Background2 as TALBETRA.Display.AnimatedSprite).GetNode("water", false, 10).AddChild(tempWater3);

                // This is 2 × 2399, so with the water strip added each background is treated as
                // 4798 wide.
                BackgroundWidthActual = 4798;
            }

            SetFloor("level/BeachLoop/Floor.xml");
            Floor2 = Graphics.GetAnimatedSprite(Game, "level/BeachLoop/Floor.xml");
            Layer_Background.AddChild(Floor2, true, true);
            // Offsetting by its own width puts the second floor flush against the right edge of
            // the first; the foreground pair below is placed the same way.
            Floor2.X = Floor2.Width;
            FloorLeft = Floor;
            FloorRight = Floor2;

            SetForeground("level/Beach/Foreground.xml");
            Foreground2 = Graphics.GetAnimatedSprite(Game, "level/Beach/Foreground.xml");
            Layer_Foreground.AddChild(Foreground2, true, true);
            Foreground2.X = Foreground2.Width;
            ForegroundLeft = Foreground;
            ForegroundRight = Foreground2;

            Offset_Background = 0f;

            ParallaxVal_Background = 0f;
            ParallaxVal_Foreground = -0.5f;
            ParallaxVal_Sky = 0.85f;

            // The walkable band starts at y 405 and runs to the bottom of the screen; for a
            // 1080-high window its height is 675.
            Boundaries = new FloatRect(0f, 405f, 0f, Game.Size.Y - 405f);
            SetupDecalLayer();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            Graphics.RemoveAnimatedSpriteData("level/BeachLoop/Floor.xml", true);
            Graphics.RemoveAnimatedSpriteData("level/BeachLoop/Water.xml", true);
            Graphics.RemoveAnimatedSpriteData("level/BeachLoop/Background.xml", true);
            Graphics.RemoveAnimatedSpriteData("level/BeachLoop/Sky.xml", true);
        }

        public override void Update(float dt)
        {
            // After the base update, both background copies are advanced with the same dt so their
            // animations stay in step.
            base.Update(dt);
            (Background as TALBETRA.Display.AnimatedSprite).Update(dt);
            (Background2 as TALBETRA.Display.AnimatedSprite).Update(dt);
            
        }

        public override float BackgroundWidth()
        {
            // This fixed value does not change with BackgroundWidthActual or the ultrawide branch.
            return 4650;
        }
    }
}
