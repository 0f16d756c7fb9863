/*
 * A chargeable sidearm. The constructor sets damage, explosion, visuals and sounds on the
 * ProjectileWeapon base. While charging, a ball sprite is created on a game layer, grown each
 * frame toward full charge and placed ahead of the wielder's hand along the aim angle. After
 * release it shrinks at twice the rate and is removed at zero. Each projectile model is a trail
 * sprite plus a ball sprite, and the trail is stretched while the projectile flies.
 */
using SFML.System;
using TALBETRA;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;
using TALBETRA.Display;

namespace TALBETRA.Weapons.Sidearms {
    class HandBlast : ProjectileWeapon {
        public Vector2f ChargePos = new Vector2f();
        private AnimatedSprite ChargeBall;

        public HandBlast(Game game, Entity sourceObject) : base(game, sourceObject) {
            Damage = 4000;
            ProjectileSpeed = new MinMax(1750);
            KnockBack = 60f;
            Recoil = 6f;
            FireGap = 80;
            DamageType = DamageType.PISTOL;
            HeavyImpactChance = 0;
            ChargeShots = true;
            // At 2 per second the charge rises from 0 to 1 in 0.5 s and drains back in 0.25 s,
            // since draining uses double speed.
            ChargeSpeed = 2f;
            ChargeMin = 0.4f;

            ExplosionDamage = 6000;
            ExplosionKnockback = 500f;
            ExplosionRadius = 125f;
            ExplosionIgnoresTeam = true;
            ExplosionDifferentOnFlesh = false;

            Frame = 0;
            AlwaysAnimate = true;

            ExplosionAnimations.Add(Graphics.GetAnimatedSpriteData("effect/spells/BlastPurpleExplosion.xml"));
            RotateExplosionAnim = false;
            ExplosionScale = 0.65f;

            Decal = Graphics.GetAnimatedSpriteData("effect/explosionDecal.xml");
            DecalScale = new MinMax(40, 40);

            SoundEffects_Fire = Assets.Sounds_MagicThrow;
            SoundEffects_Explosion = Assets.Sounds_MagicExplosion;
            SoundEffects_Explosion_Volume = 0.75f;
            SoundEffects_Explosion_Pitch = 1.5f;

            SoundEffect_Charge = "weapons/magic/magicCharge.ogg";
        }

        public override object GetProjectileModel() {
            DisplayObject temp = new DisplayObject();

            //Add the smoke trail
            AnimatedSprite a = Graphics.GetAnimatedSprite(Game, "effect/energyBall2Trail.xml");
            // ProjectileUpdate reaches the trail as child 0, so it must be added before the main
            // ball.
            a.ScaleX = 0f; //Start the trail length at just about nothing
            temp.AddChild(a);

            //Add the main model
            AnimatedSprite a2 = Graphics.GetAnimatedSprite(Game, "effect/energyBall2.xml");
            a2.SetAlpha(210);
            temp.AddChild(a2);

            return temp;
        }

        public override void UpdateAnimation(float dt) {
            base.UpdateAnimation(dt);

            //Handle building / removing charge effect
            if (ChargeBall == null)
                return;

            // With dt = 0.1 each frame adds 0.2, so the charge reaches 1 after five frames, then
            // stays clamped there.
            if (Charging) {
                if (CurrentCharge < 1f) {
                    CurrentCharge += ChargeSpeed * dt;
                    if (CurrentCharge >= 1f)
                        CurrentCharge = 1f;
                }
            } else {
                if (CurrentCharge > 0f) {
                    CurrentCharge -= ChargeSpeed * 2f * dt;
                    // At zero the ball is detached from its layer and dropped, and the method
                    // returns before touching its scale or position.
                    if (CurrentCharge <= 0f) {
                        CurrentCharge = 0f;

                        ChargeBall.Parent?.RemoveChild(ChargeBall);
                        ChargeBall = null;
                        return;
                    }
                }
            }
            ChargeBall.SetScale(CurrentCharge);
            
            //Figure out where the hand is
            ChargePos = Utils.GetPointInDirection(GetChargePos(), GetAimAngle(), 20f * CurrentCharge);
            ChargeBall.Position = ChargePos;
        }

        public override void StartCharging() {
            // Without this guard a repeated start could restart the base charge while one is
            // already running.
            if (Charging || !CanShoot)
                return;
            
            base.StartCharging();
            
            // A ball still draining from an earlier release is reused rather than replaced, so
            // only one exists at a time.
            if (ChargeBall == null) {
                ChargeBall = Graphics.GetAnimatedSprite(Game, "effect/energyBall2.xml");
                ChargeBall.SetAlpha(210);
                ChargeBall.SetScale(0.01f);

                ChargeBall.Position = GetChargePos();

                // The ball lives on a game layer rather than under the weapon, so it has to be
                // removed from that layer explicitly.
                Game.Layer_OtherAbove.AddChild( ChargeBall );
            }
        }

        public override void StopCharging(bool completely) {
            base.StopCharging(completely);
            // A partial stop leaves the ball in place for UpdateAnimation to shrink, and only a
            // complete stop removes it at once.
            if (ChargeBall == null || !completely )
                return;
            ChargeBall.Parent?.RemoveChild(ChargeBall);
            ChargeBall = null;
        }

         public Vector2f GetChargePos() {
            // The hand's global position minus the camera position is returned. If the node chain
            // is missing, the last stored ChargePos is used instead.
            if ( SourceObject is Rupert ) {
                if (SourceObject.Model.Anim.GetNode("armfront")?.GetNode("arm10")?.GetNode("hand") != null ) {
                    return SourceObject.Model.Anim.GetNode("armfront").GetNode("arm10").GetNode("hand").GlobalPosition() - Game.Camera.Position;
                }
            } else if ( SourceObject is Wizard ) {
                if ( SourceObject.Model.Anim.GetNode("armfront")?.GetNode("projSpawnPos") != null ) {
                    return SourceObject.Model.Anim.GetNode("armfront").LocalToGlobal(SourceObject.Model.Anim.GetNode("armfront").GetNode("projSpawnPos").Position) - Game.Camera.Position;
                }
            }

            return ChargePos;
        }

        public float GetAimAngle() {
            if (SourceObject is Rupert)
                return (SourceObject as Rupert).AimAngle;
            else 
                return (SourceObject as Wizard).ArmFrontAngle;
        }

        public override void ProjectileUpdate(Projectile proj, float dt) {
            base.ProjectileUpdate(proj, dt);

            //Limit the trail effect
            if (proj.Model.GetChildAt(0).ScaleX < 1.5f) {
                // Each frame the step size is 12 × dt, so the trail grows from 0 to its 1.5 cap in
                // about 0.125 s.
                proj.Model.GetChildAt(0).ScaleX = Utils.StepTo(proj.Model.GetChildAt(0).ScaleX, 1.5f, 12f * dt);
            }
        }
    }
}
