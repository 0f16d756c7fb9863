/*
 * Handles the shroom's death pose and its network sync. OnDeath and DeathAnim both switch the
 * model to frame 5 and stop the body animation. DeathAnim also halts movement and sends
 * NET_DEATH_ANIM unless it was itself called for that event. Spawn data carries AppearDelay after
 * the base fields.
 */
using Lidgren.Network;
using SFML.Graphics;
using SFML.System;

namespace TALBETRA.Entities.Characters
{
    partial class Shroom : Character
    {
        protected override void OnDeath(object sourceObject = null, uint damageType = 0u)
        {
            // Skips resetting when frame 5 is already showing, for example after DeathAnim ran.
            if (Model.CurrentFrame != 5)
            {
                Model.SetFrame(5);
                Model.Anim.GetNode("body").Stop();
            }
            IgnoreEntityCollision = true;
            base.OnDeath(sourceObject, damageType);
        }
        public void DeathAnim(bool syncOverNetwork = true)
        {
            // Returning early on frame 5 keeps repeated calls from resending the network event.
            if (Model.CurrentFrame == 5) return;
            Model.SetFrame(5);

            dynamic bodyAnim = Model.Anim.GetNode("body");
            if(bodyAnim != null) bodyAnim.Stop();

            StopMoving();
            Velocity = new Vector2f();
            // The receiving side calls this with false, so the event is not echoed back.
            if (syncOverNetwork) NetworkObjectEvent(NET_DEATH_ANIM);
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);
            // This value must follow the base data, since UnpackUpdateSpawn reads it back in the
            // same order as a float.
            buffer.Write(AppearDelay);
        }
        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            AppearDelay = buffer.ReadFloat();
            if (AppearDelay > 0)
            {
                Visible = false;
                CanMove = false;
                IgnoreEntityCollision = true;
                IgnoreProjectileCollision = true;
                Model.GotoAndStop(6);
                Model.Anim.GotoAndStop(1);
            }
        }
        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            // Only a shroom that is not yet dead replays the death animation.
            if (eventID == NET_DEATH_ANIM && !IsDead()) DeathAnim(false);
        }
    }
}
