/*
 * Builds the church yard level and drives a barricade that can slide in to block its left side.
 * The barricade starts off screen at X -100 with BarricadeRemoved true. SlideInBarricade sets its
 * target to 58, and Update steps it there, shoving players out of its path and adding its
 * collision shape once it arrives. RemoveBarricade drops that shape by its stored index and sends
 * the barricade back to -100. Edge triggers send the local player to the church on the left and to
 * the overmap on the right.
 */
using System;
using System.Collections.Generic;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities;

namespace TALBETRA.Levels
{
    class ChurchYard : GeneralLevel
    {
        public AnimatedSprite Barricade;

        /// <summary>
        /// Index returned by AddConvexShape for the barricade shape, or -1 while none is added.
        /// RemoveBarricade uses it to remove that entry from both collision lists.
        /// </summary>
        int BarricadeCollisionID = -1;

        ConvexShape BarricadeCollision;
        public float BarricadeTargetX;
        /// <summary>
        /// Starts true, so RemoveBarricade does nothing until SlideInBarricade has run.
        /// </summary>
        public bool BarricadeRemoved = true;

        public ChurchYard(Game game) : base(game)
        {
            ID = 21;
            SetSky("level/ChurchYard/Sky.xml");
            SetBackground("level/ChurchYard/Background.xml");
            SetFloor("level/ChurchYard/Floor.xml");
            SetForeground("level/ChurchYard/Foreground.xml");
            Offset_Background = 100f;
            ParallaxVal_Background = 0.2f;
            ParallaxVal_Sky = 0.8f;
            ((AnimatedSprite)Background).SetColor(new Color(128, 128, 128), true, false);

            DisplayObject Doors = AddInlineObject("level/ChurchYard/DoorCover.xml", 0, 868);

            PlayerSpawnPos = new Vector2f(2700, 740);
            // The extra spawn points sit 40 above, 40 below and 65 to the right of the base point
            // (2700, 740), giving for example (2700, 700) and (2765, 740).
            PlayerSpawnPositions = new List<Vector2f>() { PlayerSpawnPos, PlayerSpawnPos + new Vector2f(0, -40), PlayerSpawnPos + new Vector2f(0, 40), PlayerSpawnPos + new Vector2f(65, 0)};
            Boundaries = new FloatRect(0, 405, 2877, Game.Size.Y - 405);

            AddConvexShapes(new int[] { 5, 0, 0, 370, 0, 382, 414, 234, 664, 0, 664, 4, 0, 856, 135, 856, 105, 920, 0, 920, 3, 0, 908, 88, 908, 0, 1048 });
            AddTrigger(1, new float[] { 0, 664, 44, 664, 44, 856, 0, 856 });
            AddTrigger(2, new float[] { 2865, 600, 2876, 600, 2876, 843, 2865, 843 });

            LitUpExitLeftExpand = 0f;
            LitUpExitLeftWidthBottom = 216f;
            LitUpExitLeftWidth = 291f;

            Barricade = Graphics.GetAnimatedSprite(Game, "object/level/churchBarricade.xml");
            // Each sprite child of the barricade is stopped on a frame picked by
            // Utils.RandomInt(1, 2).
            for (int i = 0; i < Barricade.NumChildren; i++)
            {
                if (Barricade.GetChildAt(i) is AnimatedSprite)
                {
                    (Barricade.GetChildAt(i) as AnimatedSprite).GotoAndStop(Utils.RandomInt(1, 2));
                }
            }
            Barricade.Position = new Vector2f(-100, 540);
            BarricadeTargetX = Barricade.X;
            Layer_Objects.AddChild(Barricade);

            // Built but not added here. Update or SlideInBarricade adds it when the barricade
            // reaches its target.
            BarricadeCollision = GetConvexShape(new int[] { 125, 875, 0, 875, 0, 628, 249, 628 });

            AddDecor("bush", 1, new Vector2f(243, 1068), 1);
            AddDecor("bush", 1, new Vector2f(349, 1036), -1);
            AddDecor("bush", 2, new Vector2f(349, 959), -1);

            AddDecor("bush", 2, new Vector2f(800, 415), 1);
            AddDecor("bush", 3, new Vector2f(910, 434), 1);

            AddDecor("bush", 3, new Vector2f(1149, 784), -1);
            AddDecor("plant", 1, new Vector2f(1235, 706), -1);
            AddDecor("plant", 2, new Vector2f(711, 705), 1);
            
            AddDecor("grave", 4, new Vector2f(930, 966), -1);
            AddDecor("plant", 3, new Vector2f(954, 992), 1);

            AddDecor("grave", 3, new Vector2f(1496, 571), 1);
            AddDecor("grave", 4, new Vector2f(1902, 966), 1);
            AddDecor("grave", 3, new Vector2f(2192, 837), -1);
            AddDecor("grave", 1, new Vector2f(2276, 605), 1);
            AddDecor("plant", 2, new Vector2f(1512, 905), -1);
            AddDecor("plant", 1, new Vector2f(1878, 450), 1);
            AddDecor("plant", 4, new Vector2f(2517, 895), 1);

            SetupDecalLayer(false, true);

            Layer_Background.AddChild(Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Walls.xml"));
            
            ClearDecalLayer();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Barricade.X != BarricadeTargetX)
            {
                // Moves 300 units per second toward the target, so sliding from -100 to 58 takes
                // about half a second.
                Barricade.X = Utils.StepTo(Barricade.X, BarricadeTargetX, 300 * dt);

                if (!BarricadeRemoved)
                {
                    for (int j = 0; j < Game.Players.Count; j++)
                    {
                        if (Game.Players[j] == null || Game.Players[j].Character == null) continue;
                        // Only players left of the barricade's right edge (X + 249) and with Y
                        // from 618 to 885 are affected.
                        if (Game.Players[j].Character.X < (Barricade.X + 249) && Game.Players[j].Character.Y >= 618 && Game.Players[j].Character.Y <= (885))
                        {
                            // The push grows with distance from the edge. With the barricade at X
                            // 0 and a player at X 200, the edge is 249 and the push is (249 - 200)
                            // * 2 = 98. A player who is not moving right is also snapped to the
                            // edge.
                            float push = (Math.Abs(Game.Players[j].Character.X - (Barricade.X + 249)) * 2);
                            if (Game.Players[j].Character.Velocity.X < push) Game.Players[j].Character.Push(push);
                            if (Game.Players[j].Character.Velocity.X <= 0) Game.Players[j].Character.X = Barricade.X + 249;
                        }
                    }

                    // The shape is added only on arrival, while the slide-in is still active.
                    if (Barricade.X == BarricadeTargetX)
                        BarricadeCollisionID = AddConvexShape(BarricadeCollision);
                }
            }
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);

            if (Game.Multiplayer && obj.BelongsToClient != 0) return;
            if (!FreeToLeaveLevel()) return;

            if (trigger.Action == 1)
                TransitionToLevel(Game.LEVEL.CHURCH, new Vector2f(2710, 750 + 6), true, true);
            else if (trigger.Action == 2)
                TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(700, 798), true, true);
        }

        void AddDecor(string sprite, int frame, Vector2f position, float scaleX = 1)
        {
            AnimatedSprite decor = Graphics.GetAnimatedSprite(Game, "object/decor/" + sprite + ".xml");
            // A scaleX of -1 mirrors the decor horizontally, and both axes are scaled to 0.8.
            decor.GotoAndStop(frame);
            decor.Position = position;
            decor.SetScale(0.8f * scaleX, 0.8f);
            this.Layer_Objects.AddChild(decor);
        }

        public void RemoveBarricade(bool animate = true, bool lightUpExits = true)
        {
            if (BarricadeRemoved) return;
            BarricadeRemoved = true;
            
            if (BarricadeCollisionID != -1)
            {
                // Removes by position in both lists, so the stored index must still point at the
                // barricade entry.
                CollisionShapes.RemoveAt(BarricadeCollisionID);
                CollisionShapesInfo.RemoveAt(BarricadeCollisionID);
                BarricadeCollisionID = -1;
            }

            BarricadeTargetX = -100;

            // Without animation the barricade jumps off screen at once; otherwise Update slides it
            // out.
            if (!animate)
                Barricade.X = BarricadeTargetX;
            
            if (lightUpExits)
                LightUpExits();
        }

        public void SlideInBarricade(bool animate = true)
        {
            BarricadeTargetX = 58;
            BarricadeRemoved = false;

            if (!animate)
            {
                Barricade.X = BarricadeTargetX;
                // Update then sees X already at the target and skips its own add, so the shape has
                // to be added here.
                BarricadeCollisionID = AddConvexShape(BarricadeCollision);
            }
        }
    }
}
