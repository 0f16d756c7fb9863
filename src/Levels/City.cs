/*
 * Builds the city level with a randomly chosen sky, exit triggers at both edges and a row of
 * random buildings. Only the server rolls the buildings and records the open ground between them.
 * Fences and the background offset are applied on every machine.
 */
using System.Collections.Generic;
using TALBETRA.Entities;
using TALBETRA.Entities.Objects;
using TALBETRA.Display;
using SFML.System;
using SFML.Graphics;

namespace TALBETRA.Levels
{
    internal class City : GeneralLevel
    {

        public City(Game game)
            : base(game)
        {
            BuildingsNetSync = true;

            // Sky
            switch (Utils.RandomInt(0, 2))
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

            // Level Data
            SetBackground("level/City/Background.xml");
            SetFloor("level/City/Floor.xml");

            // Parallax
            Offset_Background = 0f;
            ParallaxVal_Background = 0.5f;
            ParallaxVal_Foreground = -0.5f;
            ParallaxVal_Sky = 1f;

            // Boundaries
            Boundaries = new FloatRect(0f, 410f, 2910f, Game.Size.Y - 410f);

            // Triggers
            AddTrigger(1, 0, 612, 30, 612, 30, 888, 0, 888);
            AddTrigger(1, 2886, 615, 2912, 615, 2912, 884, 2886, 884);

            AddRandomBuildings();
            SetupDecalLayer();
        }

        public void AddRandomBuildings()
        {
            if (Game.IsServer)
            {
                Buildings = new List<Building>();
                float X = Utils.RandomInt(-50, 100);
                // FenceSections holds alternating start and end x values of open ground: from 0 to
                // the first building, then from each building's right edge to the next building's
                // start.
                FenceSections = new List<float>() { 0, X };
                // The first building fixes DS: Type 0 sets it to 2, and any other type sets it to
                // 1, after which no later building is asked for type 1.
                int DS = 0;
                while (X < Boundaries.Width - 200f)
                {
                    Building tempB = new Building(Game);
                    // Type 1 is requested only on a coin flip, only while X is more than 700 short
                    // of the boundary width, and never once DS is 1.
                    tempB.Setup(X < Boundaries.Width - 700f && Utils.RandomInt(0, 1) == 0 && DS != 1 ? 1 : 0);
                    if (DS == 0)
                    {
                        if (tempB.Type == 0)
                            DS = 2;
                        else
                            DS = 1;
                    }
                    tempB.Position = new Vector2f(X, Boundaries.Top);
                    Layer_Objects.AddChild(tempB, true, true);
                    Buildings.Add(tempB);
                    // The next start is this building's width plus a random 10–200 gap; for
                    // example, X 50, width 400 and gap 60 give 510.
                    X += tempB.ActualWidth + Utils.RandomInt(10, 200);
                    FenceSections.Add(tempB.X + tempB.ActualWidth);
                    FenceSections.Add(X);

                    // Door Backing
                    AnimatedSprite DB = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml");
                    DB.Position = tempB.Position + tempB.DoorPosition;
                    Layer_Background.AddChild(DB, true, true);

                    if (tempB.Type == 1)
                    {
                        AnimatedSprite DB2 = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml");
                        DB2.Position = tempB.Position + tempB.DoorPosition2;
                        Layer_Background.AddChild(DB2, true, true);
                    }
                }
                // Stretches the last gap's end to at least 2940 (2910 + 30) so the final fence run
                // reaches past the right boundary.
                if (FenceSections[FenceSections.Count - 1] < Boundaries.Width + 30f)
                    FenceSections[FenceSections.Count - 1] = Boundaries.Width + 30f;
            }
            AddFences();
            Background.Y = -100f;
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);
            if (Game.Multiplayer && obj.BelongsToClient != 0)
                return;

            if (trigger.Action == 1 && FreeToLeaveLevel())
                TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(), true, true);
        }

        public override void SetupDecalLayer(bool clear = true, bool addToLayer = true)
        {
            base.SetupDecalLayer(clear, addToLayer);

            // Moves the decal sprite to y 380, which is 30 above the top of the walkable band.
            Game.RenderTexture1Sprite.Position = new Vector2f(0f, 380f);
        }
    }
}
