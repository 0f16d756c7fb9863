/*
 * Builds the street outside the pub: a random sky, city background and floor, two buildings with
 * fences, collision shapes, barrels, and two exit triggers. A sliding barricade can close off the
 * right side. SlideInBarricade sets a target X, and Update moves the barricade there at 300 units
 * per second, shoving overlapping players left, then adds its collision shape on arrival.
 * RemoveBarricade drops the shape and sends the barricade back out to x 2920.
 */
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Levels
{
    class PubOutside : GeneralLevel
    {
        public AnimatedSprite Barricade;
        /// <summary>
        /// Update steps Barricade.X toward this value until they are equal.
        /// </summary>
        public float BarricadeTargetX;
        /// <summary>
        /// Built once in the constructor, then added to or removed from the level's collision
        /// shapes.
        /// </summary>
        ConvexShape BarricadeCollision;
        /// <summary>
        /// Index returned by AddConvexShape; -1 while the shape is not in the level.
        /// </summary>
        int BarricadeCollisionID = -1;

        /// <summary>
        /// Starts true, with the barricade parked at x 2920 and no collision, until
        /// SlideInBarricade runs.
        /// </summary>
        public bool BarricadeRemoved = true;

        public PubOutside(Game game) : base(game)
        {
            ID = 23;

            switch (Utils.RandomInt(0, 2))
            {
                case 0: SetSky("level/GrassyHills/Sky.xml"); break;
                case 1: SetSky("level/Farmhouse/Sky.xml"); break;
                case 2: SetSky("level/Church/Sky.xml"); break;
            }

            SetBackground("level/City/Background.xml");

            SetFloor("level/City/Floor.xml");

            // Must be set before AddBuildings, which places buildings and fences on
            // Boundaries.Top.
            Boundaries = new FloatRect(0, 410, 2910, Game.Size.Y - 410);

            AddBuildings();

            LitUpExitRightExpand = 0;
            // 12 * 21 gives 252, and the full width adds 94 for 346.
            LitUpExitRightWidthBottom = 12 * 21;
            LitUpExitRightWidth = LitUpExitRightWidthBottom + 94;

            AddInlineObject("level/City/PubFront.xml", 0, 765.6f);

            Offset_Background = 0;

            ParallaxVal_Background = 0.5f;
            ParallaxVal_Foreground = -0.5f;
            ParallaxVal_Sky = 1.0f;

            PlayerSpawnPos = new Vector2f(150, 750);
            // Four spawn points: the base spot, 40 above, 40 below and 65 to the left.
            PlayerSpawnPositions = new List<Vector2f>() { PlayerSpawnPos, PlayerSpawnPos + new Vector2f(0, -40), PlayerSpawnPos + new Vector2f(0, 40), PlayerSpawnPos + new Vector2f(-65, 0) };

            // Each shape is a vertex count followed by that many x, y pairs, so a 4 reads four
            // points and a 5 reads five.
            AddConvexShapes(new int[]
            {
                //floor, bottom area
                4, 2523, 766, 2912, 766, 2912, 936, 2630, 936, 4, 1712, 329, 2360, 329, 2360, 462, 1712, 462,
                //staircase
                4, 1970, 426, 2045, 426, 2045, 524, 1970, 524,
                //overhang
                5, 2350, 0, 2912, 0, 2912, 617, 2440, 617, 2350, 464,
                //stove
                4, 2495, 991, 2563, 991, 2563, 1030, 2495, 1030,
                //fridge
                4, 2552, 928, 2912, 928, 2912, 1080, 2552, 1080,
                //lip
                4, 1844, 462, 1812, 487, 1745, 487, 1713, 462,
            });

            AddTrigger(1, new float[]
            {
                0, 612, 30, 612, 30, 888, 0, 888,
            });

            AddTrigger(2, new float[]
            {
                2619, 617, 2719, 617, 2719, 766, 2619, 766,
            });

            //barricade
            Barricade = Graphics.GetAnimatedSprite(Game, "object/level/pubBarricade.xml", false, true);

            // Each AnimatedSprite child gets a random frame from RandomInt(1, 2). The dynamic
            // binding lets GotoAndStop be called on the child as GetChildAt returns it.
            for (int i = 0; i < Barricade.NumChildren; i++)
                if (Barricade.GetChildAt(i) is AnimatedSprite)
                {
                    dynamic childChar = Barricade.GetChildAt(i);
                    childChar.GotoAndStop(Utils.RandomInt(1, 2));
                }

            // The start X equals the target X, so Update leaves the barricade still until a new
            // target is set.
            Barricade.Position = new Vector2f(2920, 460);
            BarricadeTargetX = Barricade.X;

            Layer_Objects.AddChild(Barricade);

            // A quad from x 2412 to 2912 and y 569 to 805. It is only built here, not added.
            BarricadeCollision = GetConvexShape(new int[]
            {
                2912, 569,
                2912, 805,
                2550, 805,
                2412, 569,
            });

            //barrels
            AddDecor("barrel", 1, new Vector2f(2008, 504));

            AddDecor("barrel", 1, new Vector2f(2572, 936));
            AddDecor("barrel", 1, new Vector2f(2530, 1008), -1);
            AddDecor("barrel", 1, new Vector2f(2592, 1070));

            SetupDecalLayer(false, true);

            AnimatedSprite pub = Graphics.GetAnimatedSprite(Game, "level/City/Pub.xml", false, true);
            Layer_Background.AddChild(pub);

            ClearDecalLayer();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Players are pushed only while the barricade is sliding in, not while it slides out.
            if (Barricade.X != BarricadeTargetX)
            {
                Barricade.X = Utils.StepTo(Barricade.X, BarricadeTargetX, 300 * dt);

                if (!BarricadeRemoved)
                {
                    for (int i = 0; i < Game.Players.Count; i++)
                    {
                        if (Game.Players[i] == null || Game.Players[i].Character == null)
                            continue;

                        // A player overlaps when it is right of the barricade's left edge, 87
                        // units left of its X, and its Y is between 550 and 820.
                        if (Game.Players[i].Character.X > Barricade.X - 87f && Game.Players[i].Character.Y >= 550f && Game.Players[i].Character.Y <= 820f)
                        {
                            // The push grows with the overlap. Example: barricade X 2600 puts the
                            // edge at 2513, so a player at 2553 gets maxSpeed -80. It is pushed
                            // with that if its X velocity is above -80, and if its velocity is
                            // still zero or more it is snapped to 2513.
                            float maxSpeed = -System.Math.Abs(Game.Players[i].Character.X - (Barricade.X - 87f)) * 2;
                            if (Game.Players[i].Character.Velocity.X > maxSpeed)
                                Game.Players[i].Character.Push(maxSpeed, 0);

                            if (Game.Players[i].Character.Velocity.X >= 0)
                                Game.Players[i].Character.X = Barricade.X - 87f;
                        }
                    }

                    // On arrival the shape is added and its index kept for RemoveBarricade.
                    if (Barricade.X == BarricadeTargetX)
                        BarricadeCollisionID = AddConvexShape(BarricadeCollision);
                }
            }
        }

        public void RemoveBarricade(bool animate = true, bool lightUpExits = true)
        {
            // Returns early when already removed, so repeated calls do nothing.
            if (BarricadeRemoved)
                return;

            BarricadeRemoved = true;

            // The stored ID is used as a list index, so this relies on no shape being removed
            // ahead of it in the meantime. The ID is reset to -1 afterwards.
            if (BarricadeCollisionID != -1)
            {
                CollisionShapes.RemoveAt(BarricadeCollisionID);
                CollisionShapesInfo.RemoveAt(BarricadeCollisionID);
                BarricadeCollisionID = -1;
            }

            // With animate true, Update slides the barricade out to this X; otherwise it jumps
            // there at once.
            BarricadeTargetX = 2920;

            if (!animate)
                Barricade.X = BarricadeTargetX;

            if (lightUpExits)
                LightUpExits();
        }

        public void SlideInBarricade(bool animate = true)
        {
            // Target X is 2443. When animated, Update slides the barricade in and adds the shape
            // on arrival; otherwise both happen here.
            BarricadeTargetX = 2353 + 90;
            BarricadeRemoved = false;
            if (!animate)
            {
                Barricade.X = BarricadeTargetX;
                BarricadeCollisionID = AddConvexShape(BarricadeCollision);
            }
        }

        public void AddBuildings()
        {
            Buildings = new List<Entities.Objects.Building>();

            // Running right edge, starting at 40. Each building adds its ActualWidth plus a 40
            // gap.
            float rightMost = 40;
            // Holds start and end pairs of fenced gaps: 0 to 40 first, then from each building's
            // right edge to the next start.
            List<float> fenceRanges = new List<float>() { 0, rightMost };

            for (int i = 0; i < 2; i++)
            {
                Entities.Objects.Building b = new Entities.Objects.Building(Game);
                b.Setup(i == 1 ? 1 : 0);
                b.Position = new Vector2f(rightMost, Boundaries.Top);

                Layer_Objects.AddChild(b);
                Buildings.Add(b);

                rightMost += b.ActualWidth + 40;

                if (i == 0)
                {
                    b.GotoAndStop(1);
                    b.SetNode("window1", true, 1, 1, 1);
                    b.SetNode("window2", true, 2, -1, 1);
                    b.SetNode("window3", true, 3, -1, -1);
                    b.SetNode("window4", false, 1, 1, 1);
                    b.SetNode("window5", true, 4, 1, -1);

                    dynamic doorSprite = b.GetNode("door");
                    doorSprite.GotoAndStop(1);
                    doorSprite.Hide();
                }
                else
                {
                    b.GotoAndStop(3);
                    b.SetNode("window1", true, 2, 1, -1);
                    b.SetNode("window2", true, 3, 1, 1);
                    b.SetNode("window3", false, 1, 1, 1);
                    b.SetNode("window4", false, 1, 1, 1);
                    b.SetNode("window5", false, 1, 1, 1);
                    b.SetNode("window6", false, 1, 1, 1);
                }

                fenceRanges.Add(b.X + b.ActualWidth);
                fenceRanges.Add(rightMost);

                // The door backing goes on Layer_Other, which Level adds before Layer_Objects.
                // Type 1 buildings get a second backing at DoorPosition2.
                AnimatedSprite backing = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml", false, true);
                backing.Position = b.Position + b.DoorPosition;
                Layer_Other.AddChild(backing);

                if (b.Type == 1)
                {
                    AnimatedSprite backing2 = Graphics.GetAnimatedSprite(Game, "object/level/DoorBacking.xml", false, true);
                    backing2.Position = b.Position + b.DoorPosition2;
                    Layer_Other.AddChild(backing2);
                }
            }

            // The last gap is stretched to reach at least x 1728.
            if (fenceRanges[fenceRanges.Count - 1] < 1728f)
                fenceRanges[fenceRanges.Count - 1] = 1728f;

            for (int i = 0; i < fenceRanges.Count - 1; i += 2)
            {
                // Pieces are 30 apart and continue while j is below end + 30, so each run reaches
                // past its end. Example: the range 0 to 40 places pieces at 0, 30 and 60.
                for (float j = fenceRanges[i]; j < fenceRanges[i + 1] + 30; j += 30)
                {
                    AnimatedSprite fence = Graphics.GetAnimatedSprite(Game, "object/level/FencePiece.xml", false, true);
                    fence.GotoAndStop(Utils.RandomInt(1, fence.TotalFrames));
                    fence.Position = new Vector2f(j, Boundaries.Top);
                    if (Utils.RandomInt(0, 1) == 0)
                        fence.ScaleX = -1;
                    Layer_Background.AddChild(fence);
                }
            }

            Background.Y = -100;
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);

            if (Game.Multiplayer && obj.BelongsToClient != 0)
                return;

            if (!FreeToLeaveLevel())
                return;

            // Action 1 is the left strip, leading to the overmap at (3690, 1400). Action 2 is the
            // strip at x 2619 to 2719, leading to the pub at (130, 824).
            if (trigger.Action == 1)
                TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(3690, 1400), true, true);
            else if (trigger.Action == 2)
                TransitionToLevel(Game.LEVEL.PUB, new Vector2f(130, 824), true, true);
        }

        /// <summary>
        /// Loads object/decor/{sprite}.xml, shows the given frame and scales it to 0.8. A scaleX of
        /// -1 mirrors it, as with the barrel at (2530, 1008).
        /// </summary>
        void AddDecor(string sprite, int frame, Vector2f position, float scaleX = 1)
        {
            AnimatedSprite decor = Graphics.GetAnimatedSprite(Game, $"object/decor/{sprite}.xml", false, true);
            decor.GotoAndStop(frame);
            decor.Position = position;
            decor.SetScale(0.8f * scaleX, 0.8f);
            Layer_Objects.AddChild(decor);
        }
    }
}
