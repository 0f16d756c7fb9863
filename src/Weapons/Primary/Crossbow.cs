/*
 * Implements a single-shot crossbow on top of ProjectileWeapon: the constructor sets its stats,
 * trail and decal, Fire hides the loaded bolt on the wielder's front arm and starts the wire
 * animation forward, and Reload starts a short delay. UpdateAnimation, called each frame with dt,
 * counts that delay down, then either ends the reload and shows the bolt or rewinds the wire
 * first. It moves the wire one frame per call and pushes that frame to the "wire" node. Bolts that
 * hit no target leave a stuck-bolt sprite on the object layer.
 */
using System.Collections.Generic;

using SFML.System;
using SFML.Window;
using SFML.Graphics;
using SFML.Audio;

using TALBETRA.Entities;
using TALBETRA.Display;

namespace TALBETRA.Weapons.Primary
{
    class Crossbow : ProjectileWeapon
    {
        /// <summary>
        /// Frame shown on the wire node, kept between 1 and 6; frame 1 is the loaded position that
        /// reloading waits for.
        /// </summary>
        int WireFrame = 1;
        /// <summary>
        /// Wire playback direction: 1 steps forward after a shot, -1 steps back during reload, 0
        /// holds the current frame.
        /// </summary>
        float WirePlaying = 0;

        /// <summary>
        /// Seconds copied into ReloadDelayCount by Reload, which UpdateAnimation then subtracts dt
        /// from.
        /// </summary>
        float ReloadDelay = 0.25f;
        float ReloadDelayCount = 0;
        float ReloadAnimFrameLength = 1 / 15f;

        public Crossbow(Game game, Entity sourceObject) : base(game, sourceObject)
        {
            Damage = 8000;
            ProjectileSpeed = new MinMax(3000);
            KnockBack = 80f;
            ProjectileAmount = 1;
            ProjectileOffset = 0.25f;
            FireGap = 200;
            Recoil = 8f;
            HitMax = new MinMax(1, 3);
            DamageType = DamageType.CROSSBOW;
            IgnoreGravity = false;
            RotateBasedOnVelocity = true;
            ProjectileMass = 0.1f;
            ProjectileLifeSpan = 6f;
            // With one round, each shot empties the weapon, so every shot is followed by a reload.
            AmmoMax = 1;
            Ammo = AmmoMax;
            DisplayName = "Crossbow";
            Frame = 14;

            Trail = new Effects.Trail(Game);
            Trail.LineColor = new Color(255, 255, 255, 100);
            Trail.Thickness = 2;
            Trail.FadeSpeed = 1800;
            TrailOffset = -66;

            Decal = Graphics.GetAnimatedSpriteData("effect/bulletHole.xml");

            ModifiesCharHandPos = true;

            AmmoType = 1;
            EjectCasings = true;
            EjectOnFire = false;
        }

        /// <summary>
        /// Perk 1 widens the hit range, perk 2 shortens FireGap from 200 to 160, and any other
        /// number changes nothing.
        /// </summary>
        public override void ApplyPerk(int no)
        {
            switch (no)
            {
                case 1:
                    HitMax = new MinMax(2, 4);
                    break;
                case 2:
                    FireGap = 160;
                    break;
            }
        }

        public override object GetProjectileModel() { return Graphics.GetAnimatedSprite(Game, "effect/bullet/crossbowBolt.xml", true, true); }

        public override void UpdateAnimation(float dt)
        {
            // Runs only for a controllable Rupert whose model has armfront with an arm2 child;
            // otherwise the wire and bolt are left as they are.
            if (!(SourceObject is Entities.Characters.Rupert) || (SourceObject as Entities.Characters.Rupert).CanControl == false || !SourceObject.Model.Anim.NodeExists("armfront"))
                return;
            if (!SourceObject.Model.Anim.GetNode("armfront").NodeExists("arm2"))
                return;

            if (Reloading)
            {
                // Once the delay is spent and the wire sits at frame 1, the reload ends and the
                // bolt is shown. Otherwise the wire rewinds: from 6 it reaches 1 after five calls,
                // and a later call while still reloading ends the reload.
                if (ReloadDelayCount <= 0)
                {
                    if (WireFrame == 1)
                    {
                        ReloadEnd();

                        dynamic special = SourceObject.Model.Anim.GetNode("armfront").GetNode("special");
                        if (special != null)
                        {
                            dynamic arrow = special.GetNode("crossbowBolt");

                            if (arrow != null) arrow.Show();
                        }
                    }
                    else
                    {
                        dynamic special = SourceObject.Model.Anim.GetNode("armfront").GetNode("special");
                        if (special != null && special.GetNode("wire") != null)
                            special.GetNode("wire").FrameLength = ReloadAnimFrameLength;
                        WirePlaying = -1;
                    }
                }
                else ReloadDelayCount -= dt;
            }

            // Forward play from frame 1 reaches 6 after five calls, then stops.
            if (WirePlaying == 1)
            {
                if (WireFrame <= 5) WireFrame++;
                if (WireFrame == 6) WirePlaying = 0;
            }
            else if (WirePlaying == -1)
            {
                if (WireFrame > 1) WireFrame--;
                if (WireFrame == 1) WirePlaying = 0;
            }

            dynamic weapon = SourceObject.Model.Anim.GetNode("armfront").GetNode("special");

            if (weapon == null) return;

            dynamic anim = weapon.GetNode("wire");

            if (anim == null) return;

            anim.GotoAndStop(WireFrame);
        }

        public override int Fire(Vector2f pos, float direction, Vector2f? targetPos = null, List<object> projInfo = null, int netID = -1)
        {
            netID = base.Fire(pos, direction, targetPos, projInfo, netID);

            // Results of -2 or lower mean no shot was made, so the wire and bolt stay unchanged.
            if (netID <= -2) return netID;

            WirePlaying = 1;

            dynamic weapon = SourceObject.Model.Anim.GetNode("armfront").GetNode("special");

            if (weapon == null) return netID;

            dynamic arrow = weapon.GetNode("crossbowBolt");

            if (arrow != null) arrow.Hide();

            return netID;
        }

        public override void Reload(bool syncOverNetwork = true)
        {
            base.Reload(syncOverNetwork);
            // Set after the base reload so that the wire rewind waits 0.25 s.
            ReloadDelayCount = ReloadDelay;
        }

        public override void OnProjectileCollision(Projectile proj, object hitTarget = null, int blocked = 0)
        {
            // Only a hit on no target leaves an embedded bolt, placed with the projectile's
            // position and rotation; the base handling runs in both cases.
            if (hitTarget == null)
            {
                AnimatedSprite decal = Graphics.GetAnimatedSprite(Game, "effect/bullet/crossbowBoltIn.xml", true, true);

                decal.Rotation = proj.Rotation;
                decal.Position = proj.Position;

                Game.Layer_Objects.AddChild(decal);
            }

            base.OnProjectileCollision(proj, hitTarget, blocked);
        }
    }
}
