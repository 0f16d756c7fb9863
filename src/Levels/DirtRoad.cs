/*
 * Builds a dirt road level with a random sky, the road background and floor, a greyed church yard
 * backdrop, and randomly scattered rocks and grass. Triggers at both ends send players to the
 * overmap once FreeToLeaveLevel allows it.
 */
using System;
using SFML.System;
using SFML.Graphics;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Levels
{
    class DirtRoad : GeneralLevel
    {
        public DirtRoad(Game game) : base(game)
        {
            switch (Utils.RandomInt(0, 1))
            {
                case 0: SetSky("level/GrassyHills/Sky.xml"); break;
                case 1: SetSky("level/Farmhouse/Sky.xml"); break;
                case 2: SetSky("level/Church/Sky.xml"); break;
            }

            SetBackground("level/DirtRoad/Background.xml");

            SetFloor("level/DirtRoad/Floor.xml");

            // ScaleX -1 mirrors the church yard art, and setting X to its width keeps the flipped
            // sprite covering the same span from zero. The (180,180,180) tint darkens it.
            AnimatedSprite church = Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Background.xml", false, true);
            church.SetColor(new Color(180, 180, 180));
            church.ScaleX = -1;
            church.X = church.Width;
            Background.AddChild(church);

            // An unflipped, untinted copy is inserted as the first child of Floor.
            Floor.AddChildAt(Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Background.xml", false, true), 0);

            Offset_Background = 0;

            ParallaxVal_Background = 0.5f;
            ParallaxVal_Foreground = -0.5f;
            ParallaxVal_Sky = 1.0f;

            // AddRandomRocksAndGrass reads these bounds, so they must be set before it runs.
            Boundaries = new FloatRect(0, 410, 2830, Game.Size.Y - 410);

            // Both edge strips use action 1: the left one (x 0 to 25) and the right one (x 2823 to
            // 2840). Either one leads to the same overmap transition.
            AddTrigger(1, new float[]
            {
                0, 578, 25, 578, 25, 928, 0, 928,
            });

            AddTrigger(1, new float[]
            {
                2823, 578, 2840, 578, 2840, 928, 2823, 928,
            });

            AddRandomRocksAndGrass();

            SetupDecalLayer(true, true);
        }

        /// <summary>
        /// Each rock or grass patch gets a random frame and a coin-flip mirror. It is placed across
        /// the full width and 10 units inside the top and bottom of Boundaries. All pieces share
        /// one layer, which is depth-sorted before it joins Layer_Background.
        /// </summary>
        public void AddRandomRocksAndGrass()
        {
            int numRocks = Utils.RandomInt(8, 24);
            int numGrass = Utils.RandomInt(6, 24);

            Layer l = new Layer();
            for (int i = 0; i < numRocks; i++)
            {
                AnimatedSprite rock = Graphics.GetAnimatedSprite(Game, "object/level/smallRock.xml", false, true);
                rock.GotoAndStop(Utils.RandomInt(1, rock.TotalFrames));
                if (Utils.RandomInt(0, 1) == 0)
                    rock.ScaleX = -1;
                rock.Position = new Vector2f(Utils.RandomInt(0, Boundaries.Width), Utils.RandomInt(Boundaries.Top + 10, Boundaries.Top + Boundaries.Height - 10));

                l.AddChild(rock);
            }

            for (int i = 0; i < numGrass; i++)
            {
                AnimatedSprite grass = Graphics.GetAnimatedSprite(Game, "object/level/grassPatch.xml", false, true);
                grass.GotoAndStop(Utils.RandomInt(1, grass.TotalFrames));
                if (Utils.RandomInt(0, 1) == 0)
                    grass.ScaleX = -1;
                grass.Position = new Vector2f(Utils.RandomInt(0, Boundaries.Width), Utils.RandomInt(Boundaries.Top + 10, Boundaries.Top + Boundaries.Height - 10));

                l.AddChild(grass);
            }

            l.SortDepths();
            Layer_Background.AddChild(l);
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);

            // In multiplayer, only entities with BelongsToClient 0 can start a transition.
            if (Game.Multiplayer && obj.BelongsToClient != 0)
                return;

            if (trigger.Action == 1 && FreeToLeaveLevel())
                TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(), true, true);
        }
    }
}
