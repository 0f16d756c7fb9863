/*
 * Builds a snowy surf level whose hills and floor are each two copies of the same sprite laid side
 * by side, with left and right references handed to the SurfLevel base. The sky is picked at
 * construction, fog decorations are attached to both copies, and the snowman spawn flag is set.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Levels
{
    internal class SnowSurf : SurfLevel
    {
        public SnowSurf(Game game) : base(game)
        {
            // When the UI bounds start right of zero the grassy sky is always used; otherwise a
            // draw from Utils.RandomInt chooses between the grassy and church skies.
            if (Game.UIBounds.Left > 0 || Utils.RandomInt(0, 1) == 1)
                SetSky("level/GrassyHills/Sky.xml");
            else
                SetSky("level/Church/Sky.xml");
            Background2 = Graphics.GetAnimatedSprite(Game, "level/Snow/Hills.xml");
            Layer_Background.AddChild(Background2, true);
            // Setting X to its own width places the second copy directly right of the first, e.g.
            // a 1000-wide sprite spans 1000 to 2000.
            Background2.X = Background2.Width;
            SetBackground("level/Snow/Hills.xml");
            this.BackgroundLeft = this.Background;
            this.BackgroundRight = this.Background2;
            SetFloor("level/Snow/Floor.xml");

            Floor2 = Graphics.GetAnimatedSprite(Game, "level/Snow/Floor.xml");
            Layer_Background.AddChild(Floor2, true);
            // The second floor starts 2 pixels before the first ends, so the two copies overlap by
            // 2 pixels.
            Floor2.X = Floor2.Width - 2;
            this.FloorLeft = this.Floor;
            this.FloorRight = this.Floor2;

            AnimatedSprite fog = Graphics.GetAnimatedSprite(Game, "level/Snow/Background.xml");
            fog.SetColor(new Color(195, 195, 195));
            fog.ScaleX = -1;
            fog.X = fog.Width;

            Background.AddChild(fog);
            Background2.AddChild(fog);

            // Fog sprites go in at child index 0 of each floor, ahead of any children already
            // there.
            Floor.AddChildAt(Graphics.GetAnimatedSprite(Game, "level/Snow/Background.xml"), 0);
            Floor2.AddChildAt(Graphics.GetAnimatedSprite(Game, "level/Snow/Background.xml"), 0);

            Offset_Background = 0;
            ParallaxVal_Background = (0F);

            ParallaxVal_Foreground = -(0.5F);
            ParallaxVal_Sky = 1;

            Boundaries = new FloatRect(0, 405, 0, Game.Size.Y - 405);

            SetupDecalLayer(true, true);

            SpawnSnowman = true;
        }
    }
}
