// Stands in for Riptide's Connection and transport: one TCP socket carrying length-prefixed frames.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Sockets;

namespace Riptide
{
    // A frame is [int32 length][kind][payload]; the last three kinds are never sent, the reader threads queue
    // them to tell Update() what happened to a socket.
    internal enum FrameKind : byte { Message, Id, Ping, Pong, Disconnect, Opened, Closed, Failed }

    public class Connection
    {
        public ushort Id { get; internal set; }
        public short RTT { get; private set; } = -1;
        public short SmoothRTT { get; private set; } = -1;

        private readonly TcpClient tcp;
        private readonly ConcurrentQueue<(Connection connection, FrameKind kind, byte[] data)> received;

        internal Connection(TcpClient tcp, ConcurrentQueue<(Connection, FrameKind, byte[])> received)
        {
            this.tcp = tcp;
            this.received = received;
        }

        // Runs on a background thread until the socket closes, then queues Closed.
        internal void Read()
        {
            try
            {
                NetworkStream stream = tcp.GetStream();
                byte[] length = new byte[4];
                while (true)
                {
                    stream.ReadExactly(length);
                    byte[] frame = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
                    stream.ReadExactly(frame);
                    received.Enqueue((this, (FrameKind)frame[0], frame.AsSpan(1).ToArray()));
                }
            }
            catch (Exception) { }
            received.Enqueue((this, FrameKind.Closed, null));
        }

        internal void Send(FrameKind kind, byte[] payload)
        {
            byte[] frame = new byte[5 + payload.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, 1 + payload.Length);
            frame[4] = (byte)kind;
            payload.CopyTo(frame, 5);
            try
            {
                lock (tcp)
                    tcp.GetStream().Write(frame);
            }
            catch (Exception) { } // a lost socket is reported by its reader
        }

        internal void Close() => tcp.Close();

        // A ping carries the sender's timestamp; the pong echoes it back. Whole milliseconds, rounded up.
        internal void SendPing() => Send(FrameKind.Ping, BitConverter.GetBytes(Stopwatch.GetTimestamp()));

        internal void Pong(byte[] ping)
        {
            RTT = (short)Math.Min(short.MaxValue, Math.Ceiling(Stopwatch.GetElapsedTime(BitConverter.ToInt64(ping)).TotalMilliseconds));
            SmoothRTT = SmoothRTT < 0 ? RTT : (short)Math.Round(SmoothRTT * 0.8 + RTT * 0.2);
        }
    }
}
