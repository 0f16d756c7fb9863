/*
 * Builds an 8000-wide bridge level on the BeachLoop sky and background, with collision shapes at
 * the left end and exit triggers at both ends. The two exits reach the overmap at different spots.
 * Removal unloads the sprite data the constructor loaded, and Update also advances the background
 * each frame.
 */
using System;
using SFML.System;
using SFML.Graphics;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Objects;

namespace TALBETRA.Levels
{
    class TowerBridge : GeneralLevel
    {
        public Surgeon SurgeonBoss;
        public int FullAgro = 0;

        public TowerBridge(Game game) : base(game)
        {
            SetSky("level/BeachLoop/Sky.xml");

            SetBackground("level/BeachLoop/Background.xml");

            SetFloor("level/TowerBridge/Floor.xml");

            Background.Y = -50;

            if (Ultrawide())
            {
                // A second water sprite, made from the water node's own data, is attached to that
                // node at x 4651, and the background gets a 225 offset.
                AnimatedSprite waterOffsetter = new AnimatedSprite(Game, (Background as AnimatedSprite).GetNode("water").Data);
                waterOffsetter.X = 4651;
                (Background as AnimatedSprite).GetNode("water").AddChild(waterOffsetter);

                Offset_Background = 225;
            }
            else
                Offset_Background = 0;
            
            ParallaxVal_Background = 0.6f;
            ParallaxVal_Foreground = -0.5f;
            ParallaxVal_Sky = 0.75f;

            AddInlineObject("level/TowerBridge/WallFront.xml", 0, 950.4f);

            // Spawn is vertically centred in the walkable band; with a game height of 1080, Y is
            // 480 + 300 = 780.
            PlayerSpawnPos = new Vector2f(200, 480 + (Game.Size.Y - 480) / 2f);

            Boundaries = new FloatRect(0, 480, 8000, Game.Size.Y - 480);

            AddConvexShapes(new int[]
            {
                //floor
                3, 0, 941, 68, 941, 0, 1040,
                //roof
                4, 0, 453, 326, 453, 260, 553, 0, 553,
            });

            AddTrigger(1, new float[]
            {
                0, 553, 23, 553, 23, 941, 0, 941,
            });

            LitUpExitLeftExpand = 0;
            // 12 * 16 + 14 gives 206, and 12 * 5 + 6 gives 66.
            LitUpExitLeftWidth = (12 * 16) + 14;
            LitUpExitLeftWidthBottom = (12 * 5) + 6;

            AddTrigger(2, new float[]
            {
                7982, 473, 8000, 473, 8000, 1080, 7982, 1080,
            });

            DecalsUseTwoRenderTextures = true;
            SetupDecalLayer(false, true);

            Layer_Background.AddChild(Graphics.GetAnimatedSprite(Game, "level/TowerBridge/Wall.xml", false, true));

            ClearDecalLayer();
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // Frees the data of all five files the constructor loaded.
            Graphics.RemoveAnimatedSpriteData("level/BeachLoop/Sky.xml");
            Graphics.RemoveAnimatedSpriteData("level/BeachLoop/Background.xml");
            Graphics.RemoveAnimatedSpriteData("level/TowerBridge/Floor.xml");
            Graphics.RemoveAnimatedSpriteData("level/TowerBridge/WallFront.xml");
            Graphics.RemoveAnimatedSpriteData("level/TowerBridge/Wall.xml");
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);

            if (Game.Multiplayer && obj.BelongsToClient != 0)
                return;

            // Action 1, the left strip, returns to the overmap at (4298, 880); action 2, the right
            // strip, returns at (4063, 455).
            if ((trigger.Action == 1 || trigger.Action == 2) && FreeToLeaveLevel())
                TransitionToLevel(Game.LEVEL.OVERMAP, trigger.Action == 1 ? new Vector2f(4228 + 70, 560 + 320) : new Vector2f(4063, 455), true, true);
        }

        public override void Update(float dt)
        {
            // The background AnimatedSprite is advanced after the level's entities.
            base.Update(dt);

            (Background as AnimatedSprite).Update(dt);
        }
    }
}
