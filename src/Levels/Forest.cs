namespace TALBETRA.Levels
{
    using System.Collections.Generic;

    using SFML.Graphics;
    using SFML.System;

    using TALBETRA.Display;
    using TALBETRA.Entities;
    using TALBETRA.Entities.Objects;

    /// <summary>
    /// Forest module, with no enemies.
    /// </summary>
    internal class Forest : GeneralLevel
    {
        /// <summary>
        /// Decorations in the level.
        /// </summary>
        public List<DisplayObject> Decorations;
        /// <summary>
        /// Initializes a new instance of the Forest class
        /// </summary>
        /// <param name="game">Game engine</param>
        public Forest(Game game)
            : base(game)
        {
            SetSky("level/ChurchYard/Sky.xml");
            SetBackground("level/ChurchYard/Background.xml");
            SetFloor("level/Forest/Floor.xml");
            SetForeground("level/ChurchYard/Foreground.xml");

            // Keeps the background layer from being shifted, so it lines up with the mirrored copy
            // placed beside it.
            Offset_Background = 0;

            // The background scrolls at a fifth of the floor's speed and the sky at four fifths,
            // which gives the depth effect.
            ParallaxVal_Background = 0.2f;
            ParallaxVal_Sky = 0.8f;

            // Make grey. Visually faster than transitioning through the colours repetitively.
            ((AnimatedSprite)Background).SetColor(new Color(128, 128, 128, 255), true, false);

            // This is a second copy of the background, flipped horizontally. With ScaleX at -1 it
            // draws leftward from its origin, so moving X by one width places it just right of the
            // original and the two join as mirror images.
            AnimatedSprite backgroundMiddle = Graphics.GetAnimatedSprite(Game, "level/ChurchYard/Background.xml", false, true);
            backgroundMiddle.ScaleX = -1f;
            backgroundMiddle.X = backgroundMiddle.Width;
            // Inserted at index 0 so it is drawn behind everything else on the floor.
            Floor.AddChildAt(backgroundMiddle, 0, true);

            // The walkable area starts at y 410 and runs 2900 wide, down to the bottom of the game
            // window.
            Boundaries = new FloatRect(0, 410, 2900, Game.Size.Y - 410);
            // Each exit is a strip about 25 pixels wide at the level's edge. Action 1 is the value
            // that OnTriggerEnter treats as leaving to the map.
            AddTrigger(1, new float[] { 0, 578, 25, 578, 25, 928, 0, 928 });
            AddTrigger(1, new float[] { 2883, 578, 2900, 578, 2900, 928, 2883, 928 });

            AddRandomRocksAndGrass();
            SetupDecalLayer();
        }

        /// <summary>
        /// Called when the level begins.
        /// </summary>
        public override void OnAdded()
        {
            base.OnAdded();
            // Only the server places decorations, so clients never make their own random copies.
            // On a client Decorations stays null.
            if (!Game.IsServer)
                return;

            Decorations = new List<DisplayObject>();

            // setup level. Place init decor that will always be there.
            int numBushes = Utils.RandomInt(3, 8);
            // The plant loop and the bush loop both run numPlants times, giving 6 of each.
            // numBushes is never read.
            int numPlants = 6;

            for (int i = 0; i < numPlants; i++)
            {
                // Each decoration gets a random frame, an x anywhere across the level, and a y
                // kept 10 pixels inside the top and bottom edges. It faces left or right with
                // equal odds.
                Decoration plant = new Decoration(Game, "object/decor/plant.xml", Utils.RandomInt(1, 4), new Vector2f(Utils.RandomInt(0, Boundaries.Width), Utils.RandomInt(Boundaries.Top + 10, Boundaries.Top + Boundaries.Height - 10)), Utils.RandomInt(0, 1) == 0 ? 1 : -1);
                Game.Layer_Objects.AddChild(plant, true, true);
                Decorations.Add(plant);
            }
            for (int i = 0; i < numPlants; i++)
            {
                Decoration bush = new Decoration(Game, "object/decor/bush.xml", Utils.RandomInt(1, 3), new Vector2f(Utils.RandomInt(0, Boundaries.Width), Utils.RandomInt(Boundaries.Top + 10, Boundaries.Top + Boundaries.Height - 10)), Utils.RandomInt(0, 1) == 0 ? 1 : -1);
                Game.Layer_Objects.AddChild(bush, true, true);
                Decorations.Add(bush);
            }
        }

        /// <summary>
        /// Makes random grass patch locations and sizes for the level. To be placed in the background through a <see cref="Layer"/>.
        /// </summary>
        public void AddRandomRocksAndGrass()
        {
            // Optimisation: Place these ON THE BACKGROUND.
            int ammountGrassLarge = Utils.RandomInt(6, 20);
            // The small patches are inset 40 pixels from the vertical edges rather than 10.
            int ammountGrassSmall = Utils.RandomInt(3, 8);
            Layer layer = new Layer();

            for (int i = 0; i < ammountGrassLarge; i++)
            {
                AnimatedSprite grass = Graphics.GetAnimatedSprite(Game, "object/level/grassPatch.xml", true, true);
                // Frames start at 1, so the range runs from 1 to TotalFrames.
                grass.GotoAndStop(Utils.RandomInt(1, grass.TotalFrames));
                if (Utils.RandomInt(0, 1) == 0)
                    grass.ScaleX = -1f;

                grass.Position = new Vector2f(Utils.RandomInt(0, Boundaries.Width), Utils.RandomInt(Boundaries.Top + 10, Boundaries.Top + Boundaries.Height - 10));
                layer.AddChild(grass, true, true);
            }

            for (int i = 0; i < ammountGrassSmall; i++)
            {
                AnimatedSprite grass = Graphics.GetAnimatedSprite(Game, "object/level/grassPatch2.xml", true, true);
                grass.GotoAndStop(Utils.RandomInt(1, grass.TotalFrames));
                if (Utils.RandomInt(0, 1) == 0)
                    grass.ScaleX = -1f;

                grass.Position = new Vector2f(Utils.RandomInt(0, Boundaries.Width), Utils.RandomInt(Boundaries.Top + 40, Boundaries.Top + Boundaries.Height - 40));
                layer.AddChild(grass, true, true);
            }

            // Depths are sorted once, after every patch has been added. They are then added as one
            // child layer instead of one by one.
            layer.SortDepths();
            Layer_Background.AddChild(layer, true, true);
        }

        /// <summary>
        /// Makes a decoration in the level, non-important decorations that are for aesthetics. 
        /// To add a collider, use <see cref="GeneralLevel.AddPlatform(float[], bool)"/> or similar function.
        /// </summary>
        /// <param name="sprite">The path to the sprite, without 'object/decor/' and '.xml'.</param>
        /// <param name="frame">The frame to use for this decor item.</param>
        /// <param name="position">The position to use for this decor item.</param>
        /// <param name="scaleX">The scale multiplier (horizontal).</param>
        private void AddDecor(string sprite, int frame, Vector2f position, float scaleX = 1f)
        {
            AnimatedSprite decor = Graphics.GetAnimatedSprite(Game, "object/decor/" + sprite + ".xml", true, true);
            decor.GotoAndStop(frame);
            decor.Position = position;
            decor.SetScale(0.8f * scaleX, 0.8f);
            Layer_Objects.AddChild(decor, true, true);
        }

        /// <summary>
        /// Called when an entity enters a trigger.
        /// </summary>
        /// <param name="obj">The entity that entered the trigger.</param>
        /// <param name="trigger">The trigger that the entity entered.</param>
        public override void OnTriggerEnter(Entity obj, Trigger trigger)
        {
            base.OnTriggerEnter(obj, trigger);
            // In multiplayer, only entities with BelongsToClient 0 can trigger a level change.
            if (Game.Multiplayer && obj.BelongsToClient != 0)
                return;

            if (trigger.Action == 1 && FreeToLeaveLevel())
                TransitionToLevel(Game.LEVEL.OVERMAP);
        }
    }
}
