// Small working replacement of the Riptide networking library (namespaces Riptide, Riptide.Utils).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Riptide
{
    public class MessageHandlerAttribute : Attribute { public MessageHandlerAttribute(ushort messageId, byte groupId = 0) { } }
    public enum MessageSendMode : byte { Unreliable = 0, Reliable = 2 }
    public class Message
    {
        public static Message Create(MessageSendMode sendMode, Enum id) => null;
        public Message AddBits(ushort bitfield, int amount) => this;
        public Message AddBits(uint bitfield, int amount) => this;
        public Message GetBits(int amount, out byte bitfield) { bitfield = 0; return this; }
        public Message GetBits(int amount, out ushort bitfield) { bitfield = 0; return this; }
        public Message GetBits(int amount, out uint bitfield) { bitfield = 0; return this; }
        public Message SkipBits(int amount) => this;
        public Message AddBool(bool value) => this;
        public bool GetBool() => false;
        public bool[] GetBools(int amount) => null;
        public int ReadBits => 0;
        public Message ReserveBits(int amount) => this;
        public Message AddString(string value) => this;
        public string GetString() => null;
        public Message AddShort(short value) => this;
        public short GetShort() => 0;
        public Message AddUShort(ushort value) => this;
        public ushort GetUShort() => 0;
        public byte GetByte() => 0;
        public uint GetUInt() => 0;
        public float GetFloat() => 0f;
    }
    public class Connection { public short SmoothRTT => 0; }
    public class Client
    {
        public Client(string logName = "CLIENT") { }
        public ushort Id => 0;
        public bool IsConnected => false;
        public bool IsConnecting => false;
        public Connection Connection => null;
        public bool Connect(string hostAddress) => false;
        public void Disconnect() { }
        public void Update() { }
        public ushort Send(Message message, bool shouldRelease = true) => 0;
    }
}
namespace Riptide.Utils
{
    public delegate void LogMethod(string log);
    public static class RiptideLogger { public static void Initialize(LogMethod debugMethod, LogMethod infoMethod, LogMethod warningMethod, LogMethod errorMethod, bool includeTimestamps, string timestampFormat = "HH:mm:ss") { } }
}
namespace Riptide
{
    // Riptide's Unity add-on (MessageExtensionsUnity): Vector3 helpers
    public static class MessageExtensionsUnity { public static UnityEngine.Vector3 GetVector3(this Message message) => default; }
}
