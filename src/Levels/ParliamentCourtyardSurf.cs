/*
 * Builds a scrolling courtyard backdrop from pairs of identical sprites for the hills, trees,
 * floor and foreground, each layer with its own parallax factor. The constructor places each pair
 * at x 0 and one width further right. OnAdded widens both tree strips on ultrawide screens. Update
 * keeps moving the tree strip that has scrolled off to the left past the other one, then swaps the
 * two references so that TreesLeft always names the rear strip.
 */
using SFML.System;
using SFML.Graphics;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Levels
{
	class ParliamentCourtyardSurf : SurfLevel
	{
		private AnimatedSprite TreesLeft;
		private AnimatedSprite TreesRight;

		public ParliamentCourtyardSurf(Game game) : base(game)
		{
			SetSky("level/GrassyHills/Sky.xml");

			Background2 = Graphics.GetAnimatedSprite(Game, "level/ParliamentCourtyard/Hills.xml");
			Layer_Background.AddChild(Background2, true, true);
			Background2.X = Background2.Width;
			SetBackground("level/ParliamentCourtyard/Hills.xml");
			BackgroundLeft = Background;
			BackgroundRight = Background2;

			TreesLeft = Graphics.GetAnimatedSprite(Game, "level/ParliamentCourtyard/Trees.xml");
			TreesRight = Graphics.GetAnimatedSprite(Game, "level/ParliamentCourtyard/Trees.xml");
			TreesRight.X = TreesLeft.Width;
			Layer_Background.AddChild(TreesLeft, true, true);
			Layer_Background.AddChild(TreesRight, true, true);

			SetFloor("level/ParliamentCourtyard/Floor.xml");
			Floor2 = Graphics.GetAnimatedSprite(Game, "level/ParliamentCourtyard/Floor.xml");
			Layer_Background.AddChild(Floor2, true, true);
			// The second floor starts one pixel short of the first floor's width, so the two
			// copies overlap by a pixel.
			Floor2.X = Floor2.Width - 1;
			FloorLeft = Floor;
			FloorRight = Floor2;

			// Darkened, horizontally flipped copy of the trees; it is shifted right by its width
			// because ScaleX -1 draws it leftwards from its origin.
			AnimatedSprite horzMirror = Graphics.GetAnimatedSprite(Game, "level/ParliamentCourtyard/Trees.xml");
			horzMirror.SetColor(new Color(180, 180, 180));
			horzMirror.ScaleX = -1;
			horzMirror.X = horzMirror.Width;
			Background.AddChild(horzMirror);
			Background2.AddChild(horzMirror);

			SetForeground("level/ParliamentCourtyard/Foreground.xml");
			Foreground2 = Graphics.GetAnimatedSprite(Game, "level/ParliamentCourtyard/Foreground.xml");
			Layer_Foreground.AddChild(Foreground2, true, true);
			Foreground2.X = Foreground2.Width;
			ForegroundLeft = Foreground;
			ForegroundRight = Foreground2;

			Offset_Background = 0;
			ParallaxVal_Background = 0.5f;
			ParallaxVal_Foreground = -0.5f;
			ParallaxVal_Sky = 1;

			// floor extension
			RectangleShape rect = new RectangleShape(new Vector2f(Foreground.Width, 300));
			rect.FillColor = new Color(63, 52, 31);
			rect.Position = new Vector2f(0, Game.Size.Y);
			Foreground.AddChild(rect);
			RectangleShape rect2 = new RectangleShape(rect);
			Foreground2.AddChild(rect2);

			Boundaries = new FloatRect(0, 410, 0, Game.Size.Y - 410);

			SetupDecalLayer(true);
		}

		public override void OnAdded()
		{
			base.OnAdded();

			if(Ultrawide())
			{
				int c = 2;
				for(int i=0;i<c;i++)
				{
					AnimatedSprite add = new AnimatedSprite(Game, TreesLeft.Data, true, true, false);
					add.X = TreesLeft.Width * (i + 1);
					TreesLeft.AddChild(add);
					add = new AnimatedSprite(Game, TreesRight.Data, true, true, false);
					add.X = TreesRight.Width * (i + 1);
					TreesRight.AddChild(add);
				}

				// Each strip now spans three widths, so the right strip starts at 3 × width; with
				// a width of 800 that is x 2400.
				TreesRight.X = TreesLeft.Width * (c + 1);
			}
		}

		public override void Update(float dt)
		{
			base.Update(dt);

			// reorient
			if((TreesLeft.X + (Ultrawide() ? TreesLeft.Width * (2 + 1) : TreesLeft.Width)) < -Game.Camera.X)
			{
				TreesLeft.X = TreesRight.X + (Ultrawide() ? TreesRight.Width * (2 + 1) : TreesRight.Width);
				AnimatedSprite swap = TreesRight;
				TreesRight = TreesLeft;
				TreesLeft = swap;
			}
		}
	}
}
