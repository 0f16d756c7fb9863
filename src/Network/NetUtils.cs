/*
 * Copies Lidgren buffers and writes loosely typed values into them. CloneNetBuffer duplicates the
 * bytes, read position and lengths, so the copy can be read on its own from the point the source
 * had reached. WriteToNetBuffer chooses the Write overload from the value's runtime type. Lists
 * are written as a one-byte count followed by their items, and List<object> recurses into each
 * item, so nested lists use the same layout.
 */
using Lidgren.Network;
using System.Collections.Generic;
using System.IO.Compression;

namespace TALBETRA.Network
{
    internal class NetUtils
    {
        /// <summary>
        /// Returns a cloned copy off a NetBuffer.
        /// </summary>
        public static NetBuffer CloneNetBuffer(NetBuffer msg)
        {
            NetBuffer newMsg = new NetBuffer();
            // Cloning the array means later writes to either buffer do not affect the other.
            newMsg.Data = (byte[])msg.Data.Clone();
            // Copying Position lets the clone resume where the source stopped, for example just
            // after an ID byte the caller already read.
            newMsg.Position = msg.Position;
            newMsg.LengthBits = msg.LengthBits;
            newMsg.LengthBytes = msg.LengthBytes;
            return newMsg;
        }

        /// <summary>
        /// Returns a cloned copy off a NetBuffer.
        /// </summary>
        public static NetBuffer CloneNetBuffer(NetIncomingMessage msg)
        {
            // NetIncomingMessage derives from NetBuffer, so this cast selects the other overload
            // instead of calling itself.
            return CloneNetBuffer(msg as NetBuffer);
        }

        /// <summary>
        /// A value of any type not listed here writes nothing, so the reader gets no bytes for it.
        /// </summary>
        public static void WriteToNetBuffer(NetBuffer msg, object obj)
        {
            if (obj is bool)
            {
                msg.Write((bool)obj);
            }
            else if (obj is byte)
            {
                msg.Write((byte)obj);
            }
            else if (obj is int)
            {
                msg.Write((int)obj);
            }
            else if (obj is short)
            {
                msg.Write((short)obj);
            }
            else if (obj is ushort)
            {
                msg.Write((ushort)obj);
            }
            else if (obj is uint)
            {
                msg.Write((uint)obj);
            }
            else if (obj is float)
            {
                msg.Write((float)obj);
            }
            else if (obj is string)
            {
                msg.Write((string)obj);
            }
            else if (obj is List<float>)
            {
                // The count is cast to a byte, so above 255 it wraps, for example 300 becomes 44,
                // while all the items are still written.
                msg.Write((byte)((obj as List<float>).Count));
                for (int i = 0; i < (obj as List<float>).Count; i++) msg.Write((obj as List<float>)[i]);
            }
            else if (obj is List<byte>)
            {
                msg.Write((byte)((obj as List<byte>).Count));
                for (int i = 0; i < (obj as List<byte>).Count; i++) msg.Write((obj as List<byte>)[i]);
            }
            else if (obj is List<object>)
            {
                msg.Write((byte)((obj as List<object>).Count));
                for (int i = 0; i < (obj as List<object>).Count; i++) WriteToNetBuffer(msg, (obj as List<object>)[i]);
            }
        }
    }
}
