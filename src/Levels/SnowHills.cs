/*
 * Builds a snowy level from sprite definition files, sets its parallax scrolling and walkable
 * area, and places an exit zone at its left and right edges. When a qualifying entity enters an
 * exit and leaving is allowed, play moves to the overworld map.
 */
using SFML.Graphics;
using SFML.System;
using System;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;

namespace TALBETRA.Levels
{
    internal class SnowHills : GeneralLevel
    {
        public SnowHills(Game game) : base(game)
        {
            SetSky("level/Church/Sky.xml");
            SetBackground("level/Snow/Hills.xml");
            // The second background starts empty and only holds the tinted fog sprite added below.
            DisplayObject background2 = new DisplayObject();
            SetBackground2(background2);
            SetFloor("level/Snow/Floor.xml");

            AnimatedSprite fog = Graphics.GetAnimatedSprite(Game, "level/Snow/Background.xml");
            fog.SetColor(new Color(195, 195, 195));
            // ScaleX of -1 flips the fog horizontally, and shifting X by its width offsets the
            // flip so the sprite stays over its normal span.
            fog.ScaleX = -1;
            fog.X = fog.Width;

            background2.AddChild(fog);

            Floor.AddChildAt(Graphics.GetAnimatedSprite(Game, "level/Snow/Background.xml"), 0);

            Offset_Background = 0;
            ParallaxVal_Background = (0.6F);

            Offset_Background2 = -100;
            ParallaxVal_Background2 = (0.5F);

            ParallaxVal_Foreground = -(0.5F);
            ParallaxVal_Sky = 1;

            // Walkable area runs from x 0 to 2818 and from y 405 down to the bottom of the game
            // window.
            Boundaries = new FloatRect(0, 405, 2818, Game.Size.Y - 405);
            // Each trigger is a quad given by four corner points, 18 wide and spanning y 500 to
            // 888; action 1 marks it as an exit.
            AddTrigger(1, 0, 500, 18, 500, 18, 888, 0, 888);
            AddTrigger(1, 2802, 500, 2802 + 18, 500, 2802 + 18, 888, 2802, 888);

            SetupDecalLayer(true, true);
        }

        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);

            // In multiplayer, only entities whose BelongsToClient is 0 can use an exit.
            if (Game.Multiplayer && obj.BelongsToClient != 0)
                return;

            if (trigger.Action == 1 && FreeToLeaveLevel())
                TransitionToLevel(Game.LEVEL.OVERMAP);
        }
    }
}
