/*
 * Sends the Wizard's network state after the Boss base fields: its teleport state at spawn, then
 * facing, arm angle and an optional target position in each update. Each unpack reads in the same
 * order its pack writes.
 */
using System;
using Lidgren.Network;
using SFML.System;

using TALBETRA.Entities;

namespace TALBETRA.Entities.Characters
{
    partial class Wizard : Boss
    {
        public override void PackUpdateSpawn(NetBuffer buffer)
        {
            base.PackUpdateSpawn(buffer);

            // The value is shifted by one so that -1 fits in an unsigned byte as 0.
            buffer.Write((byte)(Teleporting + 1));


        }
        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);

            Teleporting = ((int)buffer.ReadByte()) - 1;

            // State 1 after spawn calls Appear at the current position.
            if (Teleporting == 1)
                Appear(Position, false);

        }

        public override void PackUpdate(NetBuffer buffer)
        {
            base.PackUpdate(buffer);

            // leftright: left = -1, right = 1
            buffer.Write(Model.ScaleX == 1);

            buffer.Write((Int16)ArmFrontAngleTarget);

            // This flag tells the reader whether two Int16 coordinates follow.
            buffer.Write(PlayerControlling);

            if (PlayerControlling)
            {
                buffer.Write((Int16)TargetPos.X);
                buffer.Write((Int16)TargetPos.Y);
            }
        }

        public override bool UnpackUpdate(NetBuffer buffer)
        {
            if (!base.UnpackUpdate(buffer))
                return false;

            // leftright: left = -1, right = 1
            Model.ScaleX = buffer.ReadBoolean() ? 1 : -1;

            ArmFrontAngleTarget = buffer.ReadInt16();

            // C# evaluates arguments left to right, so X is read before Y, matching the write
            // order.
            if (buffer.ReadBoolean()) TargetPos = new Vector2f(buffer.ReadInt16(), buffer.ReadInt16());

            return true;
        }
    }
}
