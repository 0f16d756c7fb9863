/*
 * Reads and writes the Surgeon boss's network state on top of the Boss format, and handles its
 * network events. Each override calls the base first, so base fields come before the Surgeon's
 * own. UnpackUpdate must read fields in the same order PackUpdate writes them: attack flag, target
 * flag with optional short coordinates, then a speed-changed flag with an optional byte.
 */
using System.Linq;
using Lidgren.Network;
using SFML.System;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    internal partial class Surgeon : Boss
    {
        public override void UnpackUpdateSpawn(NetBuffer buffer)
        {
            base.UnpackUpdateSpawn(buffer);
            Angry = buffer.ReadBoolean();
            SpeedState = buffer.ReadByte();
            TurnAngry = buffer.ReadBoolean();
            // TurningAngry is also set when the model already shows frame 9, even if TurnAngry
            // arrived false.
            TurningAngry = TurnAngry || (Model != null && Model.CurrentFrame == 9);
        }
        public override void PackUpdate(NetBuffer buffer)
        {
            base.PackUpdate(buffer);
            buffer.Write(Attack);
            buffer.Write(AI != null && AI.Target != null);
            if (AI != null && AI.Target != null)
            {
                // Coordinates are cast to short, so values outside -32768..32767 wrap.
                buffer.Write((short)AI.Target.Position.X);
                buffer.Write((short)AI.Target.Position.Y);
            }
            // The speed state is sent only when it differs from SpeedStateSync, and this flag
            // tells the reader whether a byte follows.
            buffer.Write(SpeedState != SpeedStateSync);
            if (SpeedState != SpeedStateSync)
                buffer.Write((byte)SpeedState);
        }
        public override bool UnpackUpdate(NetBuffer buffer)
        {
            // If the base read fails, no Surgeon fields are consumed.
            if (!base.UnpackUpdate(buffer))
                return false;
            Attack = buffer.ReadBoolean();

            HasTarget = buffer.ReadBoolean();
            if (HasTarget)
                TargetPos = new Vector2f(buffer.ReadInt16(), buffer.ReadInt16());
            if (buffer.ReadBoolean())
                SpeedState = buffer.ReadByte();

            // During the death loop, the "finishHimText" node takes the Surgeon's ScaleX, so it
            // faces the same way.
            if (Model.CurrentFrame == ANIM_DEATH_LOOP && Model.Anim.GetNode("finishHimText") != null)
                ((AnimatedSprite)Model.Anim.GetNode("finishHimText")).ScaleX = ScaleX;

            return true;
        }


        public override void OnNetworkObjectEvent(int eventID, NetBuffer args)
        {
            base.OnNetworkObjectEvent(eventID, args);
            switch (eventID)
            {
                case 20: // Finish
                    // Event 20 carries a one-byte player index, and an index with no player skips
                    // the finish sequence.
                    int playerID = args.ReadByte();
                    var finishingPlayer = Game.Players.ElementAtOrDefault(playerID);
                    if (finishingPlayer == null)
                        break;
                    SetFinishingChar(finishingPlayer.Character);
                    Model.SetFrame(ANIM_FINISH_HIM);
                    if (MainBoss)
                        Game.HUD.RemoveBossHealth(true, true);
                    break;
                case 21: DoLeap(false); break;
                case 22: Spook(false); break;
                case 23: SetAtTable(args.ReadByte(), false); break;
                case 24: Hide(args.ReadBoolean(), false); break;
            }
        }


    }
}
