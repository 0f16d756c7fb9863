/*
 * Reads the boss's update from the network after the base fields: an attack flag, then, only when
 * a second flag is set, two bytes that resync the model frame and its animation frame.
 */
using System;
using Lidgren.Network;
using TALBETRA;
using TALBETRA.Display;

namespace TALBETRA.Entities.Characters
{
    partial class FatBoss : Boss
    {
        public override bool UnpackUpdate(NetBuffer buffer)
        {
            // Reads stop here if the base update fails.
            if (!base.UnpackUpdate(buffer)) return false;
            Attack = buffer.ReadBoolean();
            if (buffer.ReadBoolean())
            {
                int HBFrame = buffer.ReadByte();
                if (Model.CurrentFrame != HBFrame) Model.SetFrame(HBFrame);
                int AnimFrame = buffer.ReadByte();
                
                // Small drift is left alone: at local frame 10, a received 12 differs by 2 and is
                // ignored, while 13 forces a jump.
                if ((Math.Abs(Model.Anim.CurrentFrame - AnimFrame)) > 2)
                {
                    Model.Anim.SetFrame(AnimFrame);
                }
            }
            // On model frame 6, the text node takes the boss's own ScaleX.
            if (Model.CurrentFrame == 6 && Model.Anim.GetNode("finishHimText") != null)
            {
                ((AnimatedSprite)Model.Anim.GetNode("finishHimText")).ScaleX = ScaleX;
            }
            return true;
        }
    }
}
