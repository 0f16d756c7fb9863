/*
 * Finds which body part of this zombie a moving point's path from lastPos to pos hits, and applies
 * damage to that part. HitBodyPart raycasts against each present part, keeps the hit nearest
 * lastPos, and passes its index to DamageBodyPart. DamageBodyPart lowers that part's health on the
 * server only. When a part's health reaches zero it reports the loss, and it may change melee
 * stats or kill the zombie.
 */
using SFML.Graphics;
using SFML.System;
using System.Collections.Generic;
using TALBETRA.Weapons;

namespace TALBETRA.Entities.Characters
{
	partial class Zombie : Character
	{
		public Vector2f?	HitBodyPart(Vector2f lastPos, Vector2f pos, uint damage = 0, object sourceObject = null, uint damageType = 0)
		{
			// The path is rejected only if an endpoint lies outside Collision_Area and the raycast
			// between the two points also misses. Both tests use coordinates relative to Position.
			if (!Collision.InBounds(Collision_Area, lastPos - Position) || !Collision.InBounds(Collision_Area, pos - Position))
				if (Collision.RaycastAgainstBounds(Collision_Area, lastPos - Position, pos - Position) == null)
					return null;
			
			List<dynamic>	parts = new List<dynamic>();
			bool			collided = false;
			for (int i = 0; i < BodyParts.Length; i++)
			{
				// Absent parts still add a null entry, so each index in parts matches its
				// body-part index for DamageBodyPart.
				if (BodyParts[i] == 0)
				{
					parts.Add(null);
					continue;
				}
				Vector2f? partHit = Collision.RaycastAgainstDisplayObject(GetBodyPart(i), lastPos, pos);
				parts.Add(partHit);
				if (!collided && partHit != null)
					collided = true;
			}
			if (!collided)
				return null;
			int		closestIndex = -1;
			for (int i = 0; i < parts.Count; i++)
			{
				if (parts[i] == null)
					continue;
				// Keeps the hit nearest lastPos, the first one along the path. On equal distances
				// the lower index wins.
				if (closestIndex == -1)
					closestIndex = i;
				else if (Utils.Distance(lastPos, parts[closestIndex]) > Utils.Distance(lastPos, parts[i]))
					closestIndex = i;
			}
			Vector2f	result = parts[closestIndex];
			DamageBodyPart(closestIndex, damage, sourceObject, true, damageType);
			return result;
		}

		public virtual uint	DamageBodyPart(int part, uint amount, dynamic sourceObject, bool callOnLostBodyPart = true, uint damageType = 0, bool dieOnNoLimbs = true)
		{
			if (FlashOnDamage && !OnFire && damageType != DamageType.FIRE)
				FlashOnDamageStart();
			// Clients and parts already at zero only flash. They return the current health
			// unchanged.
			if (!Game.IsServer || BodyParts_Health[part] == 0)
				return BodyParts_Health[part];
			// Clamps at zero so the uint cannot wrap. With health 30 and amount 50 the result is
			// 0, not an underflow.
			BodyParts_Health[part] = (amount >= BodyParts_Health[part]) ? 0 : (BodyParts_Health[part] - amount);
			if (callOnLostBodyPart && BodyParts_Health[part] == 0)
			{
				OnLostBodyPart(part, Position, (sourceObject == null) ? Position : sourceObject.Position, sourceObject, true, damageType);
				// Part 1 keeps its BodyParts entry even after its health reaches zero.
				if (part != 1)
					BodyParts[part] = 0;
				// These melee settings apply once BodyParts shows both part 3 and part 4 removed.
				if ((part == 3 || part == 4) && BodyParts[3] == 0 && BodyParts[4] == 0)
				{
					Melee.Damage = 750;
					Melee.Reach = 75f;
					Melee.HitMax = new MinMax(1);
					Melee.VerticalReach = 0.75f;
					Melee.SoundEffects_Hit = new List<string>() { "weapons/melee/sfx_melee_hit_2.ogg" };
					Melee.SoundEffect_HitVolumeMulti = 0.4f;
				}
			}
			if (Health != 0 && BodyParts_Health[2] == 0 && BodyParts_Health[3] == 0 && BodyParts_Health[4] == 0) // kill
				Damage(Health, damageType, sourceObject);
			return BodyParts_Health[part];
		}
	}
}
