using SFML.Graphics;
using SFML.System;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Entities.Objects.Base;

namespace TALBETRA.Weapons
{
	partial class ProjectileWeapon : Weapon
	{
		public virtual void Explode(Projectile proj, dynamic hitTarget)
		{
			if (proj == null || proj.Parent == null || proj.Exploded) return;

			///<summary> Whether the explosion type should be different because of impacting flesh </summary>
			bool hitFleshExplosion = ExplosionDifferentOnFlesh && hitTarget != null && hitTarget is Character && (hitTarget as Character).CanBleed;

			// A flesh hit with no flesh animations cancels the whole explosion, including sound
			// and area damage, and leaves Exploded unset.
			if (hitFleshExplosion && ExplosionAnimations_Flesh.Count == 0)
				return;
			if (ExplosionAnimations.Count == 0) //If the explosion animation list is empty
				return; //Don't explode
			// Set only after both empty-list checks pass, so a cancelled explosion can still fire
			// on a later call.
			proj.Exploded = true; //Prevent multiple explosions
			var anim = new AnimatedSprite(Game, hitFleshExplosion ? ExplosionAnimations_Flesh[Utils.RandomInt(0, ExplosionAnimations_Flesh.Count - 1)] : ExplosionAnimations[Utils.RandomInt(0, ExplosionAnimations.Count - 1)]);
			anim.Position = proj.Position; //Set the position of the animation
			// Charged shots scale the blast by the projectile's own ScaleX; the same factor widens
			// the damage radius below.
			anim.SetScale(ExplosionScale * (ChargeShots ? proj.ScaleX : 1));
			if (RotateExplosionAnim)
				anim.Rotation = Utils.RandomInt(0, 359);
			// Flips half of the explosions horizontally at random so repeated blasts look less
			// alike.
			if (Utils.RandomInt(0, 1) == 1)
				anim.ScaleX = -anim.ScaleX;
			if (ExplosionTint != Color.White)
				anim.SetColor(ExplosionTint);
			anim.Looping = false; //The explosion animation doesn't loop
			anim.RemoveOnAnimationFinish = true; //Remove it after the animation is done
			if (ExplosionCheckAnimEnd)
				anim.Removed += OnExplosionAnimEnd;
			if (UseObjectLayer)
				Game.Layer_Objects.AddChild(anim);
			else
				Game.Layer_OtherAbove.AddChild(anim);

			//Play a random explosion sound effect.
			if (hitFleshExplosion)
			{
				if (SoundEffects_Explosion_Flesh.Count != 0)
					Audio.PlaySound(SoundEffects_Explosion_Flesh[Utils.RandomInt(0, SoundEffects_Explosion_Flesh.Count - 1)], volume: SoundEffects_Explosion_Flesh_Volume * Audio.VolumeScaleBasedOnPos(proj.X, Game.Camera), pitch: SoundEffects_Explosion_Flesh_Pitch);
			}
			else
			{
				// When flesh explosions are enabled, a non-flesh hit on a PhysicalEntity with
				// ProjRicochet off plays no sound.
				if(SoundEffects_Explosion.Count != 0 && (!(hitTarget is PhysicalEntity && !(hitTarget as PhysicalEntity).ProjRicochet) || !ExplosionDifferentOnFlesh))
					Audio.PlaySound(SoundEffects_Explosion[Utils.RandomInt(0, SoundEffects_Explosion.Count - 1)], 4, volume: SoundEffects_Explosion_Volume * Audio.VolumeScaleBasedOnPos(proj.X, Game.Camera), pitch: SoundEffects_Explosion_Pitch);
			}

			// The area scan runs if either damage or radius is non-zero.
			if (ExplosionDamage == 0 && ExplosionRadius == 0)
				return;

			//Loop through all objects on the collision list to find if any are in range of the explosion.
			for (int i = 0; i < Game.Level.CollisionList.Count; i++) 
			{
				var target = Game.Level.CollisionList[i];

				var hit = false;
				if (target is BaseObject)
				{
					// Base objects opposing the source's team are tested against their convex
					// body, with the blast centre made relative to the object.
					if (target.Collision_Body is ConvexShape && (target as PhysicalEntity).Team != (SourceObject as PhysicalEntity).Team && Collision.PolygonIntersectsCircle((hitTarget != null ? hitTarget.Position : proj.Position) - target.Position, ExplosionRadius * (ChargeShots ? proj.ScaleX : 1), target.Collision_Body))
						hit = true;
				}
				else if (target is PhysicalEntity && target.Collision_Base is RectangleShape && !(ExplosionIgnoresTeam && (target as PhysicalEntity).Team == (SourceObject as PhysicalEntity).Team))
				{
					// The blast centres on the hit target when there is one, otherwise on the
					// projectile.
					if (Collision.CircleRectangleCollision(hitTarget != null ? hitTarget.Position : proj.Position, ExplosionRadius * (ChargeShots ? proj.ScaleX : 1), target.Collision_Base, target.Position))
						hit = true;
				}
				if(hit)
					OnExplosionHitObj(target as PhysicalEntity, proj, anim);
			}
		}
	}
}
