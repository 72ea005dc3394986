// Stands in for Riptide's Message (and its Unity add-on MessageExtensionsUnity): fields packed bit by bit in call order.
using System;
using System.Buffers.Binary;
using System.Text;
using Riptide.Utils;

namespace Riptide
{
    public class Message
    {
        internal ushort id;
        private byte[] bytes = new byte[32];
        private int writeBit;
        private int readBit;

        public MessageSendMode SendMode { get; private set; }
        public int WrittenBits => writeBit;
        public int ReadBits => readBit;
        public int UnreadBits => writeBit - readBit;

        public static Message Create(MessageSendMode sendMode, Enum id) => Create(sendMode, Convert.ToUInt16(id));
        /// <summary>
        /// The stub always allocates a new message, whereas Riptide's Create takes one from a pool
        /// that Release hands messages back to.
        /// </summary>
        public static Message Create(MessageSendMode sendMode, ushort id) => new Message { SendMode = sendMode, id = id };

        // The lowest `amount` bits of the value, least significant first.
        public Message AddBits(ulong bitfield, int amount)
        {
            ReserveBits(amount);
            for (int i = 0; i < amount; i++)
                if ((bitfield >> i & 1) != 0)
                    bytes[(writeBit - amount + i) / 8] |= (byte)(1 << (writeBit - amount + i) % 8);
            return this;
        }
        public Message AddBits(byte bitfield, int amount) => AddBits((ulong)bitfield, amount);
        public Message AddBits(ushort bitfield, int amount) => AddBits((ulong)bitfield, amount);
        public Message AddBits(uint bitfield, int amount) => AddBits((ulong)bitfield, amount);

        public Message GetBits(int amount, out byte bitfield) { bitfield = (byte)Read(amount); return this; }
        public Message GetBits(int amount, out ushort bitfield) { bitfield = (ushort)Read(amount); return this; }
        public Message GetBits(int amount, out uint bitfield) { bitfield = (uint)Read(amount); return this; }
        public Message GetBits(int amount, out ulong bitfield) { bitfield = Read(amount); return this; }

        // Leaves `amount` zero bits at the write position.
        public Message ReserveBits(int amount)
        {
            if (bytes.Length * 8 < writeBit + amount)
                Array.Resize(ref bytes, Math.Max(bytes.Length * 2, (writeBit + amount + 7) / 8));
            writeBit += amount;
            return this;
        }

        public Message SkipBits(int amount)
        {
            Read(amount);
            return this;
        }

        private ulong Read(int amount)
        {
            if (readBit + amount > writeBit)
                RiptideLogger.Log(LogType.Error, "MESSAGE", $"Message {id}: {amount} bits wanted at bit {readBit}, only {UnreadBits} left.");
            ulong value = 0;
            for (int i = 0; i < amount; i++, readBit++)
                if (readBit < writeBit && (bytes[readBit / 8] >> readBit % 8 & 1) != 0)
                    value |= 1UL << i;
            return value;
        }

        public Message AddBool(bool value) => AddBits(value ? 1u : 0u, 1);
        public bool GetBool() => Read(1) != 0;

        public Message AddBools(bool[] array, bool includeLength = false)
        {
            if (includeLength)
                AddUShort((ushort)array.Length);
            foreach (bool value in array)
                AddBool(value);
            return this;
        }
        public bool[] GetBools(int amount)
        {
            bool[] array = new bool[amount];
            for (int i = 0; i < amount; i++)
                array[i] = GetBool();
            return array;
        }

        public Message AddByte(byte value) => AddBits(value, 8);
        public byte GetByte() => (byte)Read(8);
        public Message AddShort(short value) => AddBits((ushort)value, 16);
        public short GetShort() => (short)Read(16);
        public Message AddUShort(ushort value) => AddBits(value, 16);
        public ushort GetUShort() => (ushort)Read(16);
        public Message AddInt(int value) => AddBits((uint)value, 32);
        public int GetInt() => (int)Read(32);
        public Message AddUInt(uint value) => AddBits(value, 32);
        public uint GetUInt() => (uint)Read(32);
        public Message AddFloat(float value) => AddBits(BitConverter.SingleToUInt32Bits(value), 32);
        public float GetFloat() => BitConverter.UInt32BitsToSingle((uint)Read(32));

        // Byte length (16 bits), then the UTF-8 bytes.
        public Message AddString(string value)
        {
            byte[] utf8 = Encoding.UTF8.GetBytes(value);
            AddUShort((ushort)utf8.Length);
            foreach (byte b in utf8)
                AddByte(b);
            return this;
        }
        public string GetString()
        {
            byte[] utf8 = new byte[GetUShort()];
            for (int i = 0; i < utf8.Length; i++)
                utf8[i] = GetByte();
            return Encoding.UTF8.GetString(utf8);
        }

        // Frame payload: id (2 bytes), written bit count (4 bytes), the bytes that hold those bits.
        internal byte[] ToFrame()
        {
            int length = (writeBit + 7) / 8;
            byte[] frame = new byte[6 + length];
            BinaryPrimitives.WriteUInt16LittleEndian(frame, id);
            BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(2), writeBit);
            Array.Copy(bytes, 0, frame, 6, length);
            return frame;
        }

        internal static Message FromFrame(byte[] frame)
        {
            Message message = new Message { id = BinaryPrimitives.ReadUInt16LittleEndian(frame), writeBit = BinaryPrimitives.ReadInt32LittleEndian(frame.AsSpan(2)) };
            message.bytes = frame.AsSpan(6).ToArray();
            return message;
        }
    }

    public static class MessageExtensionsUnity
    {
        public static Message AddVector3(this Message message, UnityEngine.Vector3 value) => message.AddFloat(value.x).AddFloat(value.y).AddFloat(value.z);
        public static UnityEngine.Vector3 GetVector3(this Message message) => new UnityEngine.Vector3(message.GetFloat(), message.GetFloat(), message.GetFloat());
    }
}
