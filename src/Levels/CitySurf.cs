namespace TALBETRA.Levels
{
    using System.Collections.Generic;

    using SFML.Graphics;
    using SFML.System;

    using TALBETRA.Display;
    using TALBETRA.Entities.Objects;

    /// <summary>
    /// City surf module. An endless street with buildings and fences generated ahead of the camera.
    /// </summary>
    internal class CitySurf : SurfLevel
    {
        /// <summary>
        /// Layer holding the buildings.
        /// </summary>
        private Layer BuildingsLayer;
        /// <summary>
        /// Layer holding the fence pieces.
        /// </summary>
        private Layer FenceLayer;
        /// <summary>
        /// Horizontal position where the next building is placed.
        /// </summary>
        private float BuildingsLastX = 0f;
        /// <summary>
        /// Horizontal position where the next fence piece is placed.
        /// </summary>
        private float FenceLastX = 0f;

        /// <summary>
        /// Initializes a new instance of the CitySurf class
        /// </summary>
        /// <param name="game">Game engine</param>
        public CitySurf(Game game)
            : base(game)
        {
            // When the UI bounds are inset on the left, the third sky is left out of the choice.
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

            Background2 = Graphics.GetAnimatedSprite(Game, "level/City/Background.xml", false, true);
            Layer_Background.AddChild(Background2, true, true);
            // The two background copies sit end to end. BackgroundLeft and BackgroundRight let the
            // base class swap them as the camera moves.
            Background2.X = Background2.Width;
            SetBackground("level/City/Background.xml");
            BackgroundLeft = Background;
            BackgroundRight = Background2;

            SetFloor("level/City/Floor.xml");
            Floor2 = Graphics.GetAnimatedSprite(Game, "level/City/Floor.xml", false, true);
            Layer_Background.AddChild(Floor2, true, true);
            // The second floor overlaps the first by one pixel, so no seam shows where they meet.
            Floor2.X = Floor2.Width - 1f;
            FloorLeft = Floor;
            FloorRight = Floor2;

            Offset_Background = 0;

            ParallaxVal_Background = 0f;
            ParallaxVal_Foreground = -0.5f;
            // A value of 1 keeps the sky fixed with the camera. A value of 0 moves the background
            // with the floor.
            ParallaxVal_Sky = 1f;

            // The width is zero because the street has no fixed end. Only the top and height limit
            // where things are placed.
            Boundaries = new FloatRect(0, 410, 0, Game.Size.Y - 410);

            BuildingsLayer = new Layer();
            FenceLayer = new Layer();
            // FenceLayer is added before BuildingsLayer, so buildings are drawn over the fences.
            Layer_Background.AddChild(FenceLayer, true, true);
            Layer_Background.AddChild(BuildingsLayer, true, true);

            Background.Y = -100f;
            Background2.Y = -100f;

            // The first building starts at a random offset between -50 and 100.
            BuildingsLastX = Utils.RandomInt(-50, 100);
            AddRandomBuildings();
            SetupDecalLayer(true, true);
        }

        /// <summary>
        /// Removes buildings and fences that have left the screen, and adds new ones ahead of the camera.
        /// </summary>
        /// <param name="dt">Time since the last update.</param>
        public override void Update(float dt)
        {
            base.Update(dt);

            for (int i = 0; i < BuildingsLayer.NumChildren; i++)
            {
                // Camera.X is negative as the view moves right, so -Camera.X is the left edge of
                // the view. A building is removed once its right side is 200 pixels past that
                // edge. The i-- step makes sure the child that shifts into slot i is also checked.
                if (BuildingsLayer.GetChildAt(i).X + BuildingsLayer.GetChildAt(i).ActualWidth < -Game.Camera.X - 200f)
                {
                    BuildingsLayer.RemoveChildAt(i, false, true);
                    i--;
                }
            }

            for (int i = 0; i < FenceLayer.NumChildren; i++)
            {
                if (FenceLayer.GetChildAt(i).X + FenceLayer.GetChildAt(i).Width < -Game.Camera.X - 200f)
                {
                    FenceLayer.RemoveChildAt(i, false, true);
                    i--;
                }
            }

            // When the view's right edge gets near the last placed building, another 4000-pixel
            // stretch is generated.
            if (-Game.Camera.X >= BuildingsLastX - Game.Camera.Width)
                AddRandomBuildings();
        }

        /// <summary>
        /// Adds the next stretch of random buildings, with fences filling the gaps between them.
        /// </summary>
        public void AddRandomBuildings()
        {
            // The fence list holds pairs of start and end points. The first pair covers from the
            // previous fence end up to the first new building.
            FenceSections = new List<float>() { FenceLastX, BuildingsLastX };
            // Buildings are added until the stretch passes 4000 pixels. The last building may
            // extend past end.
            float end = BuildingsLastX + 4000f;

            while (BuildingsLastX < end)
            {
                Building building = new Building(Game);
                building.Setup(Utils.RandomInt(0, 1));
                building.Position = new Vector2f(BuildingsLastX, Boundaries.Top);
                BuildingsLayer.AddChild(building, true, true);

                // Each gap after a building is 10 to 400 pixels wide, and that gap is added as the
                // next fence pair.
                BuildingsLastX += building.ActualWidth + Utils.RandomInt(10, 400);
                FenceSections.Add(building.X + building.ActualWidth);
                FenceSections.Add(BuildingsLastX);

                AnimatedSprite doorBacking = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml", false, true);
                doorBacking.Position = building.DoorPosition;
                // Placed at index 0 so the door backing is drawn behind the building's own art.
                building.AddChildAt(doorBacking, 0, true);

                // Buildings of Type 1 have a second door.
                if (building.Type == 1)
                {
                    AnimatedSprite doorBacking2 = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml", false, true);
                    doorBacking2.Position = building.DoorPosition2;
                    building.AddChildAt(doorBacking2, 0, true);
                }
            }

            for (int i = 0; i < FenceSections.Count - 1; i += 2)
            {
                FenceLastX = FenceSections[i];
                // The fence is laid in 30-pixel steps and runs up to 30 past the end of the gap.
                // For example, a gap from 100 to 150 gets pieces at 100, 130 and 160. FenceLastX
                // finishes past the final gap, and the next call starts its first pair from there.
                while (FenceLastX < FenceSections[i + 1] + 30f)
                {
                    AnimatedSprite fence = Graphics.GetAnimatedSprite(Game, "object/level/FencePiece.xml", false, true);
                    fence.GotoAndStop(Utils.RandomInt(1, fence.TotalFrames));
                    fence.Position = new Vector2f(FenceLastX, Boundaries.Top);
                    if (Utils.RandomInt(0, 1) == 0)
                        fence.ScaleX = -1f;

                    FenceLayer.AddChild(fence, true, true);
                    FenceLastX += 30f;
                }
            }
        }

        /// <summary>
        /// Sets up the decal layer and positions its render textures.
        /// </summary>
        /// <param name="clear">Whether to clear the decals.</param>
        /// <param name="addToLayer">Whether to add the decal layer to the level.</param>
        public override void SetupDecalLayer(bool clear = true, bool addToLayer = true)
        {
            base.SetupDecalLayer(clear, addToLayer);
            Game.RenderTexture1Sprite.Position = new Vector2f(Boundaries.Left, 380f);
            // The second render texture starts at x 4000, where the first texture's area ends.
            Game.RenderTexture2Sprite.Position = new Vector2f(4000f, 380f);
        }
    }
}
