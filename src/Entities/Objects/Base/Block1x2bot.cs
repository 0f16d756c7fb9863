/*
 * Lower half of a two-tall block; it takes no damage, ignores all collision and only shows frames
 * pushed to it.
 */
using TALBETRA.Display;
using TALBETRA.Effects.Particles;
using SFML.Audio;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Objects.Base
{
	internal class Block1x2bot : Block
	{
		public Block1x2bot(Game Game)
			: base(Game, Graphics.GetAnimatedSpriteData("object/building/block1x2bot.xml"))
		{
			Model.GotoAndStop(1);
			GridCollision = false;
			CanTakeDamage = false;
			IgnoreAllCollision = true;
			HealthMax = 80000u;
			Health = HealthMax;
		}

		public override void Init()
		{
			// Network sync is cleared before base initialisation runs.
			BaseObjNetworkSync = false;
			base.Init();
		}
	}
}
