/*
 * Building block with four wear stages: the one-argument constructor makes a 1x1 block with 40000
 * health, and the other lets larger variants pass their own sprite.
 */
using System;

using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Objects.Base
{
	internal class Block : BaseObject
	{
		public Block(Game Game)
			: base(Game, Graphics.GetAnimatedSpriteData("object/building/block1x1.xml"))
		{
			SpawnType = ObjectSpawnType.Base_Block1x1;
			Model.GotoAndStop(1);
			HealthMax = 40000u;
			Health = HealthMax;
		}

		public Block(Game Game, object model)
			: base(Game, model)
		{
		}

		protected override void UpdateDamageFrame()
		{
			// The stage offset steps 3 frames per lost health quarter: full health gives 0, 60%
			// gives 4-ceil(2.4)=1, so Frame+3, and zero health gives Frame+12.
			Model.GotoAndStop(Frame + 3 * (4 - (int)Math.Ceiling(4f * ((float)Health / (float)HealthMax))));
			if (ConnectedObject != null)
			{
				// A linked piece is kept on the same frame as this one.
				ConnectedObject.Model.GotoAndStop(Model.CurrentFrame);
			}
		}

		public override void SpawnDebris(uint damage, bool death = false)
		{
			// A death throws 7 or 14 pieces, set by the gib option; otherwise one per started 2500
			// damage, e.g. 6000 gives ceil(2.4)=3.
			Particle.Explosion(Position + new Vector2f(Utils.RandomInt(0, 70 * GridSize.X), Utils.RandomInt(0, 50 * GridSize.Y)), death ? (Game.Config.LessZombieGibs ? 7 : 14) : ((int)Math.Ceiling((float)damage / 2500f)), Game.Layer_OtherAbove, Game, Graphics.GetAnimatedSpriteData("object/building/blockCementDebris.xml"), Y + 50 * GridSize.Y, new MinMax(-50, 50), new MinMax(-1500, -500), new MinMax(-600, 600), 500f, true, true, 0, false, false, ObjectSpawnType.Invalid, false, 0f, 0, 255f, Utils.RandomInt(80, 100), 255, 1f, true, false, Game.Layer_Other, null);
		}
	}
}
