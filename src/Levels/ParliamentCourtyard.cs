using SFML.System;
using SFML.Graphics;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;

namespace TALBETRA.Levels
{
	/// <summary>
	/// The courtyard in front of the Parliament building, the encounter level of map zone 7. It is
	/// the still version of ParliamentCourtyardSurf and uses the same art: hills with a dimmed
	/// mirror of the trees on them, the trees, the floor and the foreground. Both edges lead back to
	/// the overworld map.
	/// </summary>
	class ParliamentCourtyard : GeneralLevel
	{
		public ParliamentCourtyard(Game game) : base(game)
		{
			AddScenery(this, Game);

			// A thin strip at each end; action 1 leads back to the map.
			AddTrigger(1, new float[] { 0, 578, 25, 578, 25, 928, 0, 928 });
			AddTrigger(1, new float[] { 2883, 578, 2900, 578, 2900, 928, 2883, 928 });

			SetupDecalLayer(true, true);
		}

		/// <summary>
		/// The courtyard's scenery and walkable band, also used by the Parliament building's
		/// courtyard area.
		/// </summary>
		internal static void AddScenery(GeneralLevel level, Game game)
		{
			level.SetSky("level/GrassyHills/Sky.xml");
			level.SetBackground("level/ParliamentCourtyard/Hills.xml");

			// The dimmed, flipped trees sit on the hills, as in the surf version; ScaleX -1 mirrors
			// them about their origin, so X is set to their width to keep them in place.
			AnimatedSprite horzMirror = Graphics.GetAnimatedSprite(game, "level/ParliamentCourtyard/Trees.xml", false, true);
			horzMirror.SetColor(new Color(180, 180, 180));
			horzMirror.ScaleX = -1;
			horzMirror.X = horzMirror.Width;
			level.Background.AddChild(horzMirror);

			level.SetFloor("level/ParliamentCourtyard/Floor.xml");
			// A second floor tile carries on where the first ends; one pixel of overlap hides the
			// seam.
			AnimatedSprite floor2 = Graphics.GetAnimatedSprite(game, "level/ParliamentCourtyard/Floor.xml", false, true);
			floor2.X = floor2.Width - 1;
			level.Floor.AddChild(floor2);

			// The trees stand behind the floor and move with it, two strips side by side.
			AnimatedSprite trees = Graphics.GetAnimatedSprite(game, "level/ParliamentCourtyard/Trees.xml", false, true);
			AnimatedSprite trees2 = Graphics.GetAnimatedSprite(game, "level/ParliamentCourtyard/Trees.xml", false, true);
			trees2.X = trees.Width;
			level.Floor.AddChildAt(trees2, 0);
			level.Floor.AddChildAt(trees, 0);

			level.SetForeground("level/ParliamentCourtyard/Foreground.xml");
			AnimatedSprite foreground2 = Graphics.GetAnimatedSprite(game, "level/ParliamentCourtyard/Foreground.xml", false, true);
			foreground2.X = foreground2.Width;
			level.Foreground.AddChild(foreground2);

			level.Offset_Background = 0;
			level.ParallaxVal_Background = 0.5f;
			level.ParallaxVal_Foreground = -0.5f;
			level.ParallaxVal_Sky = 1;

			// The walkable band starts at y 410, as in the surf version, and the stage is 2900
			// wide.
			level.Boundaries = new FloatRect(0, 410, 2900, game.Size.Y - 410);
		}

		public override void OnTriggerEnter(Entity obj, Trigger trigger)
		{
			base.OnTriggerEnter(obj, trigger);

			// In multiplayer, only an entity with BelongsToClient of 0 can start the level change.
			if (Game.Multiplayer && obj.BelongsToClient != 0)
				return;

			if (trigger.Action == 1 && FreeToLeaveLevel())
				TransitionToLevel(Game.LEVEL.OVERMAP, new Vector2f(), true, true);
		}
	}
}
