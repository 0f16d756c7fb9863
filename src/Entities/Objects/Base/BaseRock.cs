/*
 * Defines a two-by-one rock obstacle with 80000 health that shows damage through its sprite frame,
 * saves its facing and throws rock debris when hit.
 */
using SFML.Graphics;
using SFML.System;

using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Effects.Particles;

namespace TALBETRA.Entities.Objects.Base
{
	class BaseRock : BaseObject
	{
		public BaseRock(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/building/rock2x1.xml"))
		{
			SpawnType = ObjectSpawnType.Base_Rock;
			GridSize = new Vector2i(2, 1);
			
			//First frame
			Model.GotoAndStop(1);
			HealthMax = 80000;
			Health = HealthMax;
		}

		public override void LoadSaveValue(int value)
		{
			if (value > 0)
			{
				// Save value 2 flips the sprite to face left and 1 keeps it facing right; values
				// of 0 or below leave the model unchanged.
				Model.ScaleX = (value == 2) ? -1 : 1; //2 = left = -1
				if (Model.ScaleX == -1) Model.X -= (Model.Width-45); //Offset so right side dont show
			}
		}

		public override int GetSaveValue()
		{
			return ((Model.ScaleX == -1) ? 2 : 1); //2 = left
		}

		protected override void UpdateDamageFrame()
		{
			// The frame advances as health falls: full health gives frame 1 and 40000 of 80000
			// gives 3, with each step in Frame adding four frames.
			Model.GotoAndStop((int)System.Math.Floor(5-4*((float)Health/(float)HealthMax)) + (Frame-1)*4);
		}
		
		public override void SpawnDebris(uint damage, bool death = false)
		{
			//Rock debris
			Particle.Explosion(Position + new Vector2f(Utils.RandomInt(0, 70 * GridSize.X), Utils.RandomInt(0, 50 * GridSize.Y)), death ? (Game.Config.LessZombieGibs ? 7 : 14) : (int)System.Math.Ceiling((float)damage/2500f), 
				Game.Layer_OtherAbove, Game, Graphics.GetAnimatedSpriteData("object/building/rockDebris.xml"), Y+(50*GridSize.Y), new MinMax(-50, 50), new MinMax(-1500, -500), new MinMax(-600, 600), 500f,
				true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0f, 0, 255f, Utils.RandomInt(80, 100), 255, 1f, true, false, Game.Layer_Other, null);
		}
	}
}
