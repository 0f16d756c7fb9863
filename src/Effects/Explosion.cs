/*
 * Shows an animated explosion sprite that deals its area effect once, at the moment it is added to
 * the level, and removes itself when its animation finishes. On being added it walks the level's
 * collision list and hits each physical entity whose rectangular collision shape meets the blast
 * circle. Hit entities take damage, zombies may also lose body parts, and characters are knocked
 * back. On removal it leaves a decal sprite in the level.
 */
using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Effects
{
	internal class Explosion : AnimatedSprite
	{
		Entity SetOffBy;

		uint Damage = 30000;
		float Knockback = 1200;
		bool KnockDown = true;
		float Radius = 300;

		/// <summary>
		/// Radius is not multiplied by scale, so a larger-looking explosion still hits only within
		/// the given radius; the random negative ScaleX just mirrors the sprite.
		/// </summary>
		public Explosion(Game Game, Entity setOffBy, uint damage = 30000, float knockBack = 1200, bool knockDown = true, float scale = 1, float radius = 300) :
			base(Game, Graphics.GetAnimatedSpriteData("effect/explosion.xml"), true, true)
		{
			SetOffBy = setOffBy;
			Damage = damage;
			Knockback = knockBack;
			KnockDown = knockDown;

			SetScale(scale);

			if (Utils.RandomInt(0, 1) == 1)
			{
				ScaleX *= -1;
			}

			Radius = radius;

			RemoveOnAnimationFinish = true;
		}

		public override void OnRemoved()
		{
			base.OnRemoved();

			AnimatedSprite decal = Graphics.GetAnimatedSprite(Game, "effect/explosionDecal.xml");
			// The offset is multiplied by ScaleX and ScaleY, so a mirrored explosion also mirrors
			// the decal's offset.
			decal.Position += new Vector2f(X - 3.3f * ScaleX, Y + 9.55f * ScaleY);
			decal.Scale = Scale;
			Game.Level.AddDecal(decal);
		}

		public override void OnAdded()
		{
			base.OnAdded();



			for (int i = 0; i < Game.Level.CollisionList.Count; ++i)
			{
				dynamic entity = Game.Level.CollisionList[i];

				// Skips entities that are not physical, ignore all collision, have a
				// non-rectangular base shape, or whose rectangle does not meet the blast circle.
				if ((entity is PhysicalEntity == false || (entity as CollisionEntity).IgnoreAllCollision == true || (entity as CollisionEntity).Collision_Base is RectangleShape == false) ||
					!Collision.CircleRectangleCollision(Position, Radius, (entity as CollisionEntity).Collision_Base, (entity as CollisionEntity).Position))
					continue;

				if (entity is Zombie && !(entity as PhysicalEntity).IsDead())
				{
					// Skeletons always get body part 2 damaged; other zombies get it only on a
					// random roll.
					if(entity is Skeleton || Utils.RandomInt(0, 2) == 0)
						(entity as Zombie).DamageBodyPart(2, Damage, SetOffBy, true, DamageType.EXPLOSIVE);
					if (Utils.RandomInt(0, 1) == 0)
						(entity as Zombie).DamageBodyPart(3, Damage, SetOffBy, true, DamageType.EXPLOSIVE);
					if(Utils.RandomInt(0, 1) == 0)
						(entity as Zombie).DamageBodyPart(4, Damage, SetOffBy, true, DamageType.EXPLOSIVE);
					if (Utils.RandomInt(0, 1) == 0)
						(entity as Zombie).DamageBodyPart(0, Damage, SetOffBy, true, DamageType.EXPLOSIVE);
				}

				if ((entity as PhysicalEntity).CanTakeDamage && !(entity as PhysicalEntity).IsDead())
					(entity as PhysicalEntity).Damage((uint)(entity is Rupert ? Damage/2f : Damage), DamageType.EXPLOSIVE, SetOffBy);



				if(entity is Character)
				{
					Character en = entity as Character;
					
					float knockBack = entity is Rupert ? Knockback / 2 : Knockback;
					// Knockback is horizontal only and points away from the blast; an entity
					// exactly at the blast's X is pushed in the negative direction.
					en.KnockBack(new Vector2f(knockBack * (entity.X > X ? 1 : -1), 0), KnockDown, false, true);
				}
			}
		}
	}
}
