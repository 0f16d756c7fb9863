/*
 * Builds the beach level: it picks sky and background art by screen width, places three fence
 * sprites over the exits with matching collision shapes, and sends the local player to the overmap
 * when they step into either edge trigger. RemoveDoorCovers opens the exits by dropping every
 * collision shape and detaching those sprites. OnRemoved frees the sprite data the constructor
 * loaded for them.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using static TALBETRA.Display.AnimatedSprite;
using TALBETRA;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities;

namespace TALBETRA.Levels
{
    class Beach : GeneralLevel
    {
        public DisplayObject FrontFences;
        public DisplayObject Fence1;
        public DisplayObject Fence2;

        public LumberJack LumberJack;

        public Beach(Game game) : base(game)
        {
            SetSky((Ultrawide() ? "level/BeachLoop/Sky.xml" : "level/Beach/Sky.xml"));
            SetBackground((Ultrawide() ? "level/BeachLoop/Background.xml" : "level/Beach/Background.xml"));
            SetFloor("level/Beach/Floor.xml");
            SetForeground("level/Beach/Foreground.xml");

            ParallaxVal_Background = 0.5f;
            ParallaxVal_Sky = 1;

            // Kept in fields so RemoveDoorCovers can detach them later. Their XML paths must match
            // the ones released in OnRemoved.
            FrontFences = AddInlineObject("level/Beach/DoorCover.xml", 0, 868);
                        
            Fence1 = AddInlineObject("object/level/fenceBeach1.xml", -25, 595);
            Fence2 = AddInlineObject("object/level/fenceBeach2.xml", 2685, 614);            

            Boundaries = new FloatRect(0, 405, 2870, Game.Size.Y - 405);

            AddConvexShapes(new int[] { 4, 0, 599, 142, 599, 145, 625, 0, 625, 4, 0, 868, 177, 868, 177, 900, 0, 900, 4, 2720, 605, 2821, 605, 2821, 632, 2718, 632, 4, 2718, 864, 2821, 864, 2821, 890, 2716, 890 });
            // Both edge triggers use action 1, so either side leads to the overmap in
            // OnTriggerEnter.
            AddTrigger(1, new float[] { 0, 612, 30, 612, 30, 888, 0, 888 });
            AddTrigger(1, new float[] { 2749, 615, 2870, 615, 2870, 884, 2749, 884 });
            
            SetupDecalLayer(true, true);
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            Graphics.RemoveAnimatedSpriteData("level/Beach/DoorCover.xml");
            Graphics.RemoveAnimatedSpriteData("object/level/fenceBeach1.xml");
            Graphics.RemoveAnimatedSpriteData("object/level/fenceBeach2.xml");
        }

        public void RemoveDoorCovers()
        {
            // Clears every collision shape in the level, not only the ones around the fences, so
            // all walls added in the constructor go too.
            CollisionShapes.Clear();
            CollisionShapesInfo.Clear();

            // The null checks and the nulling of each field let this run more than once without
            // touching an object that is already detached.
            if (FrontFences != null)
            {
                FrontFences.Parent?.RemoveChild(FrontFences);
                FrontFences = null;
            }

            if (Fence1 != null)
            {
                Fence1.Parent?.RemoveChild(Fence1);
                Fence1 = null;
            }

            if (Fence2 != null)
            {
                Fence2.Parent?.RemoveChild(Fence2);
                Fence2 = null;
            }
            
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            (Background as AnimatedSprite).Update(dt);
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);

            // Only do this for the local player
            if (Game.Multiplayer && obj.BelongsToClient != 0) return;
            // Leaving is blocked until FreeToLeaveLevel allows it. The overmap is entered with a
            // zero position vector.
            if (!FreeToLeaveLevel()) return;

            if (trigger.Action == 1)
            {
                TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(), true, true);
            }
        }
    }
}
