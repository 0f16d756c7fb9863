/*
 * Sets up a 2900-pixel graveyard level with 15 graves, an exit strip at each end and a spawn point
 * near the left. The constructor builds the layers, triggers and graves before the decal layer.
 * Entering either exit returns to the overmap, and removal frees the floor data this level loaded.
 */
using System;
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Levels
{
    class GraveYard : GeneralLevel
    {

        public GraveYard(Game game) : base(game)
        {
            SetSky("level/ChurchYard/Sky.xml");
            SetBackground("level/ChurchYard/Background.xml");
            SetFloor("level/Forest/FloorWithDirt.xml");
            SetForeground("level/ChurchYard/Foreground.xml");

            Offset_Background = 0f;
            ParallaxVal_Background = 0.2f;
            ParallaxVal_Sky = 0.8f;

            ((AnimatedSprite)Background).SetColor(new Color(128, 128, 128, 255));

            // A mirrored, undimmed churchyard copy goes in at index 0 of the floor's children;
            // shifting it by its width keeps the flipped image over 0 to Width.
            AnimatedSprite backgroundChurchyard = Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Background.xml");
            backgroundChurchyard.ScaleX = -1;
            backgroundChurchyard.X = backgroundChurchyard.Width;
            Floor.AddChildAt(backgroundChurchyard, 0);

            Boundaries = new FloatRect(0, 410, 2900, Game.Size.Y - 410);

            // Four x,y corners per trigger: strips at x 0 to 25 and 2883 to 2900, both spanning y
            // 578 to 928.
            AddTrigger(Levels.Trigger.TO_LEVEL, new float[] { 0.0f, 578.0f, 25.0f, 578.0f, 25.0f, 928.0f, 0.0f, 928.0f });
            AddTrigger(Levels.Trigger.TO_LEVEL, new float[] { 2883.0f, 578.0f, 2900.0f, 578.0f, 2900.0f, 928.0f, 2883.0f, 928.0f });
            PlayerSpawnPos = new Vector2f(100, 745);
            AddGraves();
            SetupDecalLayer();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            Graphics.RemoveAnimatedSpriteData("level/Forest/FloorWithDirt.xml");
        }

        public void AddGraves()
        {

            byte[] frames =  {  4, 1, 1, 3, 4,
                                3, 1, 2, 3, 4,
                                2, 3, 1, 4, 2 };

            // True entries are mirrored through a negative x scale.
            bool[] isBeingFlipped = { true, false, false, true, true,
                                      true, false, false, false, false,
                                      false, true, false, true, false };

            Vector2f gravePosition = new Vector2f(538, 512);
            int rows = 0;
            Vector2f moreOffset = new Vector2f();
            for (int i = 0; i < frames.Length; i++)
            {
                // moreOffset builds up in steps of 2 pixels, so grave 1 sits 2 right and 2 up of
                // its grid spot and grave 2 sits 4 and 4.
                AddDecor("grave", frames[i], new Vector2f(gravePosition.X + moreOffset.X, gravePosition.Y + moreOffset.Y), (isBeingFlipped[i]) ? -1 : 1);
                
                // X Offset stuff
                if (i == 4 || i == 12) moreOffset.X = 0;
                else if (i < 8) moreOffset.X += 2;
                else moreOffset.X -= 2;

                // Y Offset stuff
                if (i == 3 || i == 6 || i == 14) moreOffset.Y = 0;
                else if (i < 8) moreOffset.Y -= 2;
                else if (i > 13) moreOffset.Y += 2;

                if ((i + 1) % 5 == 0) // End of line, start a new one
                {
                    rows++;
                    // Rows start at x 538, 443 and 348, at y 512, 752 and 992.
                    gravePosition.X = 538 - 95 * rows;
                    gravePosition.Y += 240;
                }
                else gravePosition.X += 240;
            }
        }

        private void AddDecor(string sprite, int frame, Vector2f position, float scaleX = 1)
        {

            AnimatedSprite decor = Graphics.GetAnimatedSprite(Game, "object/decor/" + sprite + ".xml", true);
            decor.GotoAndStop(frame);
            decor.Position = position;
            decor.SetScale(0.8f * scaleX, 0.8f);
            Layer_Objects.AddChild(decor, true);
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);
            // In multiplayer only entities whose BelongsToClient is 0 can use an exit.
            if (Game.Multiplayer && obj.BelongsToClient != 0) return;
            if (trigger.Action == Levels.Trigger.TO_LEVEL && FreeToLeaveLevel()) TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(), true);
        }

    }
}
