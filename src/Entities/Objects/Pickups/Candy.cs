/*
 * Defines a food pickup that uses the candy sprite, can be activated by clients, is flagged as
 * candy and starts with 10000 health.
 */
using TALBETRA;
using TALBETRA.Display;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Objects.Pickups
{
	class Candy : Food
	{
		public Candy(Game Game) : base(Game, Graphics.GetAnimatedSpriteData("object/pickup/candy.xml"))
		{
			SpawnType = ObjectSpawnType.Pickup_Candy;
			ClientCanActivate = true;
			this.Candy = true;

			Health = 10000;
		}
	}
}
