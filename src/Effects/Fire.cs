/*
 * A fire entity that fades and grows in when spawned, burns for a timed lifespan, then shrinks and
 * fades until it removes itself from its parent. Each update counts the lifespan down and eases
 * alpha and model scale toward target values. Once the model scale is at least 0.5, it ignites
 * every character with a rectangle base shape whose position lies inside its collision circle.
 * Refresh restarts the lifespan and revives a dying fire. RemoveInstantly and FadeAway end it and,
 * by default, send event 10 or 11 so remote copies do the same.
 */
using System;
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;
using TALBETRA;
using TALBETRA.Display;
using TALBETRA.Entities;
using TALBETRA.Entities.Characters;

namespace TALBETRA.Effects
{
    /// <summary>
    /// Fire effect that sets characters within its radius on fire.
    /// </summary>
    internal class Fire : Entity
    {
        #region -- Properties --
        public Entity SourceObject;
        public float FadeSpeedShrink = 4.0f;
        public float FadeSpeedGrow = 510.0f;
        public float ScaleSpeedShrink = 0.2f;
        public float ScaleSpeedGrow = 5.0f;
        public uint Damage = 300;
        public float LifeSpan = 4.0f;
        public CircleShape CollisionShape;
        public float LifeSpanTimer;
        /// <summary>
        /// Alpha starts at 0 so the fire is invisible at spawn; Update pushes it toward
        /// DestinedAlpha and reapplies it to the model.
        /// </summary>
        private Color FadeColor = new Color(255, 225, 255, 0);
        private float OriginalScale;
        private float DestinedScale;
        /// <summary>
        /// 220 while burning, 0 once the lifespan expires, and 255 after Refresh revives the fire.
        /// </summary>
        private byte DestinedAlpha = 220;
        /// <summary>
        /// Set by RemoveInstantly; the fire is detached at the start of the next Update.
        /// </summary>
        private bool RemoveNextFrame = false;
        #endregion

        #region -- Constructors --
        /// <summary>
        /// Build a new Fire.
        /// </summary>
        public Fire(Game game) : base(game, Utils.RandomInt(0, 1) == 1 ? Graphics.GetAnimatedSpriteData("effect/fire1.xml") : Graphics.GetAnimatedSpriteData("effect/fire2.xml"), true)
        {
            SpawnType = ObjectSpawnType.Fire;
            Model.SetScale(0.01f);
            // Base scale is RandomInt(40, 100) divided by 100, so 73 gives 0.73; the model starts
            // at 0.01 and grows toward it.
            OriginalScale = Utils.RandomInt(40, 100) / 100.0f;
            DestinedScale = OriginalScale;

            if (Utils.RandomInt(0, 1) == 1)
            {
                Model.GetNode("flame").ScaleX = -1;
            }

            CollisionShape = new CircleShape(50);
            // The origin of (50, 60) puts the circle's centre 10 units above Position once the
            // radius is added back in the collision test.
            CollisionShape.Origin = new Vector2f(CollisionShape.Radius, 60);

            Model.SetColor(FadeColor);
            SyncOverNetwork();
            LifeSpanTimer = LifeSpan;
        }
        #endregion

        #region -- Methods --
        public override void Update(float dt)
        {
            // Fire Lifespan
            if (LifeSpanTimer > 0)
            {
                LifeSpanTimer -= dt;
                // The expired lifespan sets both targets to zero, which starts the shrink and
                // fade-out below.
                if (LifeSpanTimer <= 0.0f)
                {
                    LifeSpanTimer = 0.0f;
                    DestinedAlpha = 0;
                    DestinedScale = 0.0f;
                }
            }

            if (RemoveNextFrame)
            {
                Parent?.RemoveChild(this);
                return;
            }

            // Update Fire
            base.Update(dt);

            // Update Flare Fade
            if (FadeColor.A != DestinedAlpha)
            {
                // Fading out subtracts ceil(4·dt), so dt 0.016 removes 1 per frame. Fading in adds
                // ceil(510·dt), capped at DestinedAlpha, so dt 0.016 adds 9.
                FadeColor.A = (byte)
                    (
                        DestinedAlpha == 0 ?
                        FadeColor.A - Math.Ceiling(FadeSpeedShrink * dt) :
                        Math.Min(FadeColor.A + Math.Ceiling(FadeSpeedGrow * dt), DestinedAlpha)
                    );

                // Fire fully faded out
                if
                (
                    DestinedAlpha == 0 && (FadeColor.A == 0
                    || Model.ScaleX == 0)
                )
                {
                    // Removal happens once alpha hits 0 or the model has shrunk to 0, whichever
                    // comes first.
                    Parent?.RemoveChild(this);
                    return;
                }

                Model.SetColor(FadeColor);
            }

            // Expand/Narrow fire
            if (Model.ScaleX != DestinedScale)
            {
                // Shrinking runs at 0.2 scale per second with a floor of 0. Growing runs at 5 per
                // second, capped at the target.
                if (DestinedScale == 0.0f)
                    Model.SetScale((float)Math.Max(Model.ScaleX - (ScaleSpeedShrink * dt), DestinedScale));
                else
                    Model.SetScale((float)Math.Min(Model.ScaleX + (ScaleSpeedGrow * dt), DestinedScale));
            }

            // Check Collision
            if (Model.ScaleX < 0.5f) return;
            // Characters are ignited only while the fire is at least half scale.
            for (int i = 0; i < this.Game.Level.CollisionList.Count; i++)
            {
                var e = this.Game.Level.CollisionList[i];
                if (!(e is Character))
                    continue;

                if (!(((TALBETRA.Entities.Characters.Character)e).Collision_Base is RectangleShape))
                    continue;

                // Position - (50, 60) + (50, 50) is Position - (0, 10), so the test uses a
                // 50-radius circle centred just above the fire.
                if (!(Collision.InCircle(
                    Position - CollisionShape.Origin + new Vector2f(CollisionShape.Radius, CollisionShape.Radius),
                    CollisionShape.Radius,
                    e.Position))) continue;
                (e as PhysicalEntity).SetOnFire(true, 3, SourceObject);
            }
        }

        /// <summary>
        /// A detached fire is ignored. Otherwise the lifespan restarts, and a fire that is already
        /// fading is restored to full alpha and its original scale.
        /// </summary>
        public void Refresh()
        {
            if (Parent == null)
                return;

            LifeSpanTimer = LifeSpan;

            if (DestinedAlpha == 0)
            {
                DestinedAlpha = 255;
                DestinedScale = OriginalScale;
            }
        }

        public void RemoveInstantly(bool syncOverNetwork = true)
        {
            RemoveNextFrame = true;
            if (syncOverNetwork)
                NetworkObjectEvent(10);
        }

        public void FadeAway(bool syncOverNetwork = true)
        {
            // Leaves 0.1 seconds so the next updates run the normal expiry and fade-out.
            LifeSpanTimer = 0.1f;

            if (syncOverNetwork)
                NetworkObjectEvent(11);
        }

        /// <summary>
        /// The current scale is not set directly; Update eases the model toward the new target.
        /// </summary>
        public void SetFireSize(float size)
        {
            OriginalScale = size;
            DestinedScale = OriginalScale;
        }
        #endregion

        #region -- Networking --
        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            // Passing false applies the event locally without sending it back over the network.
            if (eventID == 10)
                RemoveInstantly(false);
            else if (eventID == 11)
                FadeAway(false);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Send OriginalScale
            buffer.Write(OriginalScale);

            // Send flip status
            buffer.Write(Model.GetNode("flame").ScaleX == -1);

            // Send position
            buffer.Write((short)Position.X);
            // Position is truncated to short, so fractional coordinates are lost.
            buffer.Write((short)Position.Y);

            // Lifespans
            buffer.Write(LifeSpan);
            buffer.Write(LifeSpanTimer);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            // The fields are read back in exactly the order PackUpdateSpawn writes them.
            OriginalScale = buffer.ReadFloat();
            DestinedScale = OriginalScale;

            if (buffer.ReadBoolean())
            {
                Model.GetNode("flame").ScaleX = -1;
            }

            SetPosition(buffer.ReadInt16(), buffer.ReadInt16());
            LifeSpan = buffer.ReadFloat();
            LifeSpanTimer = buffer.ReadFloat();
        }
        #endregion
    }
}
