/*
 * Builds an endless dirt-road surf level. The constructor picks a random sky, lays two background
 * and two floor copies side by side, and decorates the first 4000-pixel stretch. Each Update
 * discards decorations left behind the camera and generates the next stretch before the view
 * reaches the end of the last one.
 */
using SFML.Graphics;
using SFML.System;
using SFML.Window;
using TALBETRA.Display;

namespace TALBETRA.Levels
{
    class DirtRoadSurf : SurfLevel
    {
        
        private Layer Decorations;
        private float DecorationSetWidth = 4000;
        /// <summary>
        /// Right edge of the decorated area; each batch starts here, then moves it on by
        /// DecorationSetWidth.
        /// </summary>
        private float DecorationLastX = 0;
        
        public DirtRoadSurf(Game game) : base(game)
        {
            // With the UI bounds starting right of zero the range is 0 to 1, so the Church sky in
            // case 2 is only chosen otherwise.
            switch (Game.UIBounds.Left > 0 ? Utils.RandomInt(0, 1) : Utils.RandomInt(0, 2))
            {
                case 0:
                    SetSky("level/GrassyHills/Sky.xml");
                    break;
                case 1:
                    SetSky("level/Farmhouse/Sky.xml");
                    break;
                case 2:
                    SetSky("level/Church/Sky.xml");
                    break;
            }
            Background2 = Graphics.GetAnimatedSprite(Game, "level/DirtRoad/Background.xml");
            Layer_Background.AddChild(Background2, true);
            // The second copy starts where the first ends, giving a strip two backgrounds wide.
            Background2.X = Background2.Width;
            SetBackground("level/DirtRoad/Background.xml");
            BackgroundLeft = Background;
            BackgroundRight = Background2;

            SetFloor("level/DirtRoad/Floor.xml");
            Floor2 = Graphics.GetAnimatedSprite(Game, "level/DirtRoad/Floor.xml");
            Layer_Background.AddChild(Floor2, true);
            // One pixel short of the width, so the two floors overlap instead of leaving a gap.
            Floor2.X = Floor2.Width-1;
            FloorLeft = Floor;
            FloorRight = Floor2;

            AnimatedSprite backgroundChurchyard = Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Background.xml");
            backgroundChurchyard.SetColor(new Color(180, 180, 180));
            backgroundChurchyard.ScaleX = -1;
            // A negative x scale flips the sprite about its origin, so shifting it by its width
            // puts the mirrored image back over 0 to Width.
            backgroundChurchyard.X = backgroundChurchyard.Width;
            Background.AddChild(backgroundChurchyard, true);
            Background2.AddChild(backgroundChurchyard, true);

            Floor.AddChildAt(Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Background.xml"), 0);
            Floor2.AddChildAt(Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Background.xml"), 0);


            Offset_Background = 0;
            ParallaxVal_Background = 0;
            ParallaxVal_Foreground = -0.5f;
            ParallaxVal_Sky = 1f;

            Boundaries = new FloatRect(0, 410, 0, Game.Size.Y - 410);


            Decorations = new Layer();
            Layer_Background.AddChild(Decorations, true);
            AddRandomRocksAndGrass();

            SetupDecalLayer();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // Removing shifts later children down a slot, so i steps back to recheck the same
            // index.
            for (int i = 0; i < Decorations.NumChildren; i++)
            {
                if (Decorations.GetChildAt(i).X < -Game.Camera.X - 200)
                {
                    Decorations.RemoveChildAt(i, false, true);
                    i--;
                }

            }
            // After the constructor DecorationLastX is 4000, so with a 1920-wide camera the next
            // batch is built once the visible left edge (-Camera.X) reaches 2080.
            if (-Game.Camera.X >= DecorationLastX - Game.Camera.Width) AddRandomRocksAndGrass();
        }
        
        public void AddRandomRocksAndGrass()
        {
            int rocks = Utils.RandomInt(8, 24);
            int grass = Utils.RandomInt(6, 24);

            for (int i = 0; i < rocks; i++)
            {
                AnimatedSprite rock = Graphics.GetAnimatedSprite(Game, "object/level/smallRock.xml");
                rock.GotoAndStop(Utils.RandomInt(1, rock.TotalFrames));
                if (Utils.RandomInt(0, 1) == 0) rock.ScaleX = -1f; // 50% chance
                // Y stays 10 pixels inside the boundary band, e.g. 420 to 1070 for a 1080-high
                // window.
                rock.Position = new Vector2f(DecorationLastX + Utils.RandomInt(0, DecorationSetWidth), Utils.RandomInt(Boundaries.Top + 10, Boundaries.Top + Boundaries.Height - 10));
                Decorations.AddChild(rock, true);
            }

            for (int i = 0; i < grass; i++)
            {
                AnimatedSprite grassPatch = Graphics.GetAnimatedSprite(Game, "object/level/grassPatch.xml");
                grassPatch.GotoAndStop(Utils.RandomInt(1, grassPatch.TotalFrames));
                if (Utils.RandomInt(0, 1) == 0) grassPatch.ScaleX = -1f; // 50% chance
                grassPatch.Position = new Vector2f(DecorationLastX + Utils.RandomInt(0, DecorationSetWidth), Utils.RandomInt(Boundaries.Top + 10, Boundaries.Top + Boundaries.Height - 10));
                Decorations.AddChild(grassPatch, true);
            }
            Decorations.SortDepths();
            // Advanced last because both loops place sprites from the old value.
            DecorationLastX += DecorationSetWidth;
        }

    }
}
