// Stand-in for Lidgren.Network's NetBuffer, written from the game's callers. The game uses it only as a
// bit-packed serialisation buffer: values are appended at LengthBits and read back from Position, both
// counted in bits, in the order they were written. Bools take 1 bit, so nothing is byte-aligned.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lidgren.Network
{
    public class NetBuffer
    {
        private const int InitialCapacityBytes = 16;

        private byte[] data;
        private int lengthBits;
        private long position;

        public NetBuffer()
        {
            data = new byte[InitialCapacityBytes];
        }

        /// <summary>
        /// The backing bytes. May be longer than LengthBytes; only the first LengthBytes hold the message.
        /// </summary>
        public byte[] Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// The written length in bits; writes append here.
        /// </summary>
        public int LengthBits
        {
            get { return lengthBits; }
            set { lengthBits = value; }
        }

        /// <summary>
        /// The written length in whole bytes (the last one may be partly used). Setting it sets LengthBits to 8 times the value.
        /// </summary>
        public int LengthBytes
        {
            get { return (lengthBits + 7) >> 3; }
            set { lengthBits = value * 8; }
        }

        /// <summary>
        /// The read position in bits.
        /// </summary>
        public long Position
        {
            get { return position; }
            set { position = value; }
        }

        #region Bits

        private void EnsureCapacity(int bits)
        {
            int bytes = (bits + 7) >> 3;
            if (data == null)
            {
                data = new byte[Math.Max(bytes, InitialCapacityBytes)];
            }
            else if (data.Length < bytes)
            {
                Array.Resize(ref data, Math.Max(bytes, data.Length * 2));
            }
        }

        /// <summary>
        /// Appends the low numberOfBits bits of value, least significant bit first.
        /// </summary>
        private void WriteBits(ulong value, int numberOfBits)
        {
            EnsureCapacity(lengthBits + numberOfBits);

            int pos = lengthBits;
            int remaining = numberOfBits;
            while (remaining > 0)
            {
                int byteIndex = pos >> 3;
                int bitOffset = pos & 7;
                int take = Math.Min(8 - bitOffset, remaining);
                int mask = ((1 << take) - 1) << bitOffset;

                data[byteIndex] = (byte)((data[byteIndex] & ~mask) | (((int)(value & 0xFF) << bitOffset) & mask));

                value >>= take;
                pos += take;
                remaining -= take;
            }
            lengthBits = pos;
        }

        /// <summary>
        /// Reads numberOfBits bits from Position, in the order WriteBits stored them.
        /// </summary>
        private ulong ReadBits(int numberOfBits)
        {
            if (position + numberOfBits > lengthBits)
                throw new InvalidOperationException("Reading " + numberOfBits + " bits at bit " + position + " goes past the end of the NetBuffer (" + lengthBits + " bits).");

            int pos = (int)position;
            int remaining = numberOfBits;
            int shift = 0;
            ulong result = 0;
            while (remaining > 0)
            {
                int byteIndex = pos >> 3;
                int bitOffset = pos & 7;
                int take = Math.Min(8 - bitOffset, remaining);

                ulong part = (ulong)((data[byteIndex] >> bitOffset) & ((1 << take) - 1));
                result |= part << shift;

                shift += take;
                pos += take;
                remaining -= take;
            }
            position = pos;
            return result;
        }

        /// <summary>
        /// Unsigned integer in 7-bit groups, low group first; the top bit of each group says another follows.
        /// </summary>
        private void WriteVariableLength(uint value)
        {
            while (value >= 0x80)
            {
                WriteBits((value & 0x7F) | 0x80, 8);
                value >>= 7;
            }
            WriteBits(value, 8);
        }

        private uint ReadVariableLength()
        {
            uint result = 0;
            int shift = 0;
            while (true)
            {
                uint group = (uint)ReadBits(8);
                result |= (group & 0x7F) << shift;
                if ((group & 0x80) == 0)
                    return result;
                shift += 7;
            }
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct SingleBits
        {
            [FieldOffset(0)] public float Single;
            [FieldOffset(0)] public uint Bits;
        }

        #endregion

        #region Write

        public void Write(bool value)
        {
            WriteBits(value ? 1UL : 0UL, 1);
        }

        public void Write(byte value)
        {
            WriteBits(value, 8);
        }

        public void Write(short value)
        {
            WriteBits((ushort)value, 16);
        }

        public void Write(ushort value)
        {
            WriteBits(value, 16);
        }

        public void Write(int value)
        {
            WriteBits((uint)value, 32);
        }

        public void Write(uint value)
        {
            WriteBits(value, 32);
        }

        public void Write(ulong value)
        {
            WriteBits(value, 64);
        }

        public void Write(float value)
        {
            WriteBits(new SingleBits { Single = value }.Bits, 32);
        }

        /// <summary>
        /// UTF-8 bytes after their count; null is written as the empty string.
        /// </summary>
        public void Write(string value)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
            WriteVariableLength((uint)bytes.Length);
            for (int i = 0; i < bytes.Length; i++)
                WriteBits(bytes[i], 8);
        }

        #endregion

        #region Read

        public bool ReadBoolean()
        {
            return ReadBits(1) != 0;
        }

        public byte ReadByte()
        {
            return (byte)ReadBits(8);
        }

        public short ReadInt16()
        {
            return (short)(ushort)ReadBits(16);
        }

        public ushort ReadUInt16()
        {
            return (ushort)ReadBits(16);
        }

        public int ReadInt32()
        {
            return (int)(uint)ReadBits(32);
        }

        public uint ReadUInt32()
        {
            return (uint)ReadBits(32);
        }

        public ulong ReadUInt64()
        {
            return ReadBits(64);
        }

        public float ReadFloat()
        {
            return new SingleBits { Bits = (uint)ReadBits(32) }.Single;
        }

        public string ReadString()
        {
            uint length = ReadVariableLength();
            if (position + length * 8L > lengthBits)
                throw new InvalidOperationException("A string of " + length + " bytes at bit " + position + " goes past the end of the NetBuffer (" + lengthBits + " bits).");
            byte[] bytes = new byte[length];
            for (int i = 0; i < length; i++)
                bytes[i] = (byte)ReadBits(8);
            return Encoding.UTF8.GetString(bytes);
        }

        #endregion
    }
}
