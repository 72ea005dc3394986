// Stands in for Riptide's Client: connects over TCP in the background; Update() delivers messages and events.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using Riptide.Utils;

namespace Riptide
{
    public class Client
    {
        private enum State { NotConnected, Connecting, Connected }

        private const int ConnectTimeoutMs = 5000;

        public event EventHandler Connected;
        public event EventHandler<DisconnectedEventArgs> Disconnected;
        public event EventHandler<ConnectionFailedEventArgs> ConnectionFailed;

        public Connection Connection { get; private set; }
        public ushort Id => Connection == null ? (ushort)0 : Connection.Id;
        public bool IsConnected => state == State.Connected;
        public bool IsConnecting => state == State.Connecting;
        public bool IsNotConnected => state == State.NotConnected;

        private readonly string logName;
        private readonly ConcurrentQueue<(Connection connection, FrameKind kind, byte[] data)> received = new ConcurrentQueue<(Connection, FrameKind, byte[])>();
        private Dictionary<ushort, Action<Message>> handlers;
        private State state;
        private long lastPing;

        public Client(string logName = "CLIENT") => this.logName = logName;

        // hostAddress is "host:port"; false when it is not of that form.
        public bool Connect(string hostAddress)
        {
            int colon = hostAddress.LastIndexOf(':');
            if (colon <= 0 || !ushort.TryParse(hostAddress.Substring(colon + 1), out ushort port))
            {
                RiptideLogger.Log(LogType.Error, logName, $"Invalid host address '{hostAddress}', expected host:port.");
                return false;
            }
            string host = hostAddress.Substring(0, colon);
            if (!IsNotConnected)
                Disconnect();
            handlers ??= MessageHandlers.Find<Action<Message>>(logName);

            // The stub uses a TCP socket, while Riptide's default client transport is UDP, so
            // MessageSendMode makes no difference to delivery here.
            TcpClient tcp = new TcpClient { NoDelay = true };
            Connection connection = new Connection(tcp, received);
            Connection = connection;
            state = State.Connecting;
            RiptideLogger.Log(LogType.Info, logName, $"Connecting to {hostAddress}...");
            new Thread(() =>
            {
                try
                {
                    if (!tcp.ConnectAsync(host, port).Wait(ConnectTimeoutMs))
                        throw new TimeoutException();
                }
                catch (Exception)
                {
                    tcp.Close();
                    received.Enqueue((connection, FrameKind.Failed, null));
                    return;
                }
                connection.Read();
            }) { IsBackground = true }.Start();
            return true;
        }

        public void Update()
        {
            if (IsConnected && Stopwatch.GetElapsedTime(lastPing).TotalSeconds >= 1)
                Ping();
            while (received.TryDequeue(out var frame))
            {
                // Frames of an earlier connection, or that came after Disconnect(), are dropped.
                if (frame.connection != Connection || IsNotConnected)
                    continue;
                switch (frame.kind)
                {
                    case FrameKind.Id:
                        Connection.Id = BinaryPrimitives.ReadUInt16LittleEndian(frame.data);
                        state = State.Connected;
                        RiptideLogger.Log(LogType.Info, logName, $"Connected, client id {Id}.");
                        Ping();
                        Connected?.Invoke(this, EventArgs.Empty);
                        break;
                    case FrameKind.Message:
                        Message message = Message.FromFrame(frame.data);
                        if (handlers.TryGetValue(message.id, out Action<Message> handler))
                            handler(message);
                        else
                            RiptideLogger.Log(LogType.Warning, logName, $"No handler for message id {message.id}.");
                        break;
                    case FrameKind.Pong:
                        Connection.Pong(frame.data);
                        break;
                    case FrameKind.Disconnect:
                    case FrameKind.Closed:
                    case FrameKind.Failed:
                        Lost(frame.kind, frame.data);
                        break;
                }
            }
        }

        // A refusal (Disconnect while connecting, carrying a RejectReason) or failed connect raises ConnectionFailed;
        // after the connect, a Disconnect (carrying a DisconnectReason) or closed socket raises Disconnected.
        private void Lost(FrameKind kind, byte[] data)
        {
            bool wasConnecting = IsConnecting;
            Connection.Close();
            state = State.NotConnected;
            if (wasConnecting)
            {
                RejectReason reason = kind == FrameKind.Disconnect ? (RejectReason)data[0] : RejectReason.NoConnection;
                RiptideLogger.Log(LogType.Info, logName, $"Connection failed: {reason}.");
                ConnectionFailed?.Invoke(this, new ConnectionFailedEventArgs(reason));
            }
            else
            {
                DisconnectReason reason = kind == FrameKind.Disconnect ? (DisconnectReason)data[0] : DisconnectReason.TransportError;
                RiptideLogger.Log(LogType.Info, logName, $"Disconnected: {reason}.");
                Disconnected?.Invoke(this, new DisconnectedEventArgs(reason));
            }
        }

        private void Ping()
        {
            lastPing = Stopwatch.GetTimestamp();
            Connection.SendPing();
        }

        // Messages are dropped unless connected. Returns 0 (no sequence ids here).
        public ushort Send(Message message, bool shouldRelease = true)
        {
            // shouldRelease is ignored. Riptide returns the message to its pool after sending when
            // it is true, while here the message stays as it was.
            if (IsConnected)
                Connection.Send(FrameKind.Message, message.ToFrame());
            return 0;
        }

        public void Disconnect()
        {
            if (IsNotConnected)
                return;
            bool wasConnected = IsConnected;
            Connection.Send(FrameKind.Disconnect, new[] { (byte)DisconnectReason.Disconnected });
            Connection.Close();
            state = State.NotConnected;
            RiptideLogger.Log(LogType.Info, logName, "Disconnected.");
            if (wasConnected)
                Disconnected?.Invoke(this, new DisconnectedEventArgs(DisconnectReason.Disconnected));
        }
    }
}
