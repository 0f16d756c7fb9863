/*
 * Sends and applies this boss's network state on top of the base Boss handling. Spawn data is
 * written and read in the same order: a flag for the 400000-health variant, attack damage, then
 * three behaviour flags. Updates add an attack flag, and numbered object events handle the
 * finishing kill and the start of bat spewing.
 */
using Lidgren.Network;
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    partial class MacheteSlinger : Boss
    {
        public override bool UnpackUpdate(NetBuffer buffer)
        {
            // Stop before reading anything further if the base class rejects the update.
            if (!base.UnpackUpdate(buffer))
            {
                return false;
            }

            Attack = buffer.ReadBoolean();

            // On frame 6, the finish-him text is given the boss's ScaleX so that it faces the same
            // way.
            if(Model.CurrentFrame == 6 && Model.Anim.GetNode("finishHimText") != null)
            {
                ((AnimatedSprite)Model.Anim.GetNode("finishHimText")).ScaleX = ScaleX;
            }
            return true;
        }

        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // Only a flag is sent, and the receiver restores both the maximum health and full
            // health from it.
            buffer.Write(HealthMax == 400000);
            // Sent as 16 bits and widened back to uint on read.
            buffer.Write((short)AttackDamage);
            buffer.Write(Running);
            buffer.Write(RunningBackOut);
            buffer.Write(SpewBats);
        }

        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            if (buffer.ReadBoolean())
            {
                HealthMax = 400000;
                Health = HealthMax;
            }

            AttackDamage = (uint)buffer.ReadInt16();
            Running = buffer.ReadBoolean();
            RunningBackOut = buffer.ReadBoolean();
            SpewBats = buffer.ReadBoolean();
        }

        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);

            switch (eventID)
            {
                case 20:
                    // Event 20 carries the killer's player index as one byte.
                    var killerID = args.ReadByte();
                    SetFinishingChar(Game.Players[killerID].Character);
                    Model.SetFrame(7);
                    if (MainBoss) Game.HUD.RemoveBossHealth(true, true);
                    if (Game.Level.Mode == Levels.GameMode.BaseDefence) RemoveOnDeathAnimationEnd = true;
                    break;
                // Event 21 ends the back-out run and turns on bat spewing.
                case 21:
                    RunningBackOut = false;
                    SpewBats = true;
                    break;
            }
        }
    }
}
