// Stands in for Riptide's Server: listens on 127.0.0.1; Update() admits clients, delivers messages and events.
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Riptide.Utils;

namespace Riptide
{
    public class Server
    {
        public event EventHandler<ServerConnectedEventArgs> ClientConnected;
        public event EventHandler<ServerDisconnectedEventArgs> ClientDisconnected;

        public bool IsRunning { get; private set; }
        public ushort Port { get; private set; }
        public int ClientCount => clients.Count;

        private readonly string logName;
        private readonly ConcurrentQueue<(Connection connection, FrameKind kind, byte[] data)> received = new ConcurrentQueue<(Connection, FrameKind, byte[])>();
        private readonly Dictionary<ushort, Connection> clients = new Dictionary<ushort, Connection>();
        private Dictionary<ushort, Action<ushort, Message>> handlers;
        private TcpListener listener;
        private ushort maxClientCount;

        public Server(string logName = "SERVER") => this.logName = logName;

        // Port 0 takes a free port; Port tells which.
        public void Start(ushort port, ushort maxClientCount)
        {
            Stop();
            handlers ??= MessageHandlers.Find<Action<ushort, Message>>(logName);
            this.maxClientCount = maxClientCount;
            // The stub listens on loopback only and over TCP, while Riptide's default server
            // transport is UDP.
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            this.listener = listener;
            Port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            IsRunning = true;
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient tcp = listener.AcceptTcpClient();
                        tcp.NoDelay = true;
                        Connection connection = new Connection(tcp, received);
                        received.Enqueue((connection, FrameKind.Opened, null));
                        new Thread(connection.Read) { IsBackground = true }.Start();
                    }
                }
                catch (Exception) { } // the listener was stopped
            }) { IsBackground = true }.Start();
            RiptideLogger.Log(LogType.Info, logName, $"Started on port {Port}.");
        }

        public void Update()
        {
            while (received.TryDequeue(out var frame))
            {
                Connection connection = frame.connection;
                if (frame.kind == FrameKind.Opened)
                {
                    Admit(connection);
                    continue;
                }
                // Frames of refused or removed connections are dropped.
                if (!clients.TryGetValue(connection.Id, out Connection known) || known != connection)
                    continue;
                // The stub has no heartbeat timeout: a silent client stays until its socket closes
                // or it sends Disconnect, whereas Riptide drops clients that time out.
                switch (frame.kind)
                {
                    case FrameKind.Message:
                        Message message = Message.FromFrame(frame.data);
                        if (handlers.TryGetValue(message.id, out Action<ushort, Message> handler))
                            handler(connection.Id, message);
                        else
                            RiptideLogger.Log(LogType.Warning, logName, $"No handler for message id {message.id}.");
                        break;
                    case FrameKind.Ping:
                        connection.Send(FrameKind.Pong, frame.data);
                        break;
                    case FrameKind.Disconnect:
                        Remove(connection, DisconnectReason.Disconnected);
                        break;
                    case FrameKind.Closed:
                        Remove(connection, DisconnectReason.TransportError);
                        break;
                }
            }
        }

        // The lowest free id from 1 up to maxClientCount; past the limit the client is refused.
        private void Admit(Connection connection)
        {
            ushort id = 1;
            while (id <= maxClientCount && clients.ContainsKey(id))
                id++;
            if (id > maxClientCount)
            {
                RiptideLogger.Log(LogType.Info, logName, "Refused a client: the server is full.");
                connection.Send(FrameKind.Disconnect, new[] { (byte)RejectReason.ServerFull });
                connection.Close();
                return;
            }
            connection.Id = id;
            clients.Add(id, connection);
            byte[] idFrame = new byte[2];
            BinaryPrimitives.WriteUInt16LittleEndian(idFrame, id);
            connection.Send(FrameKind.Id, idFrame);
            RiptideLogger.Log(LogType.Info, logName, $"Client {id} connected.");
            ClientConnected?.Invoke(this, new ServerConnectedEventArgs(connection));
        }

        private void Remove(Connection connection, DisconnectReason reason)
        {
            clients.Remove(connection.Id);
            connection.Close();
            RiptideLogger.Log(LogType.Info, logName, $"Client {connection.Id} disconnected: {reason}.");
            ClientDisconnected?.Invoke(this, new ServerDisconnectedEventArgs(connection, reason));
        }

        /// <summary>
        /// shouldRelease is ignored here and in both SendToAll overloads, while Riptide returns the
        /// message to its pool when it is true.
        /// </summary>
        public void Send(Message message, ushort toClient, bool shouldRelease = true)
        {
            if (clients.TryGetValue(toClient, out Connection connection))
                connection.Send(FrameKind.Message, message.ToFrame());
        }

        public void SendToAll(Message message, bool shouldRelease = true)
        {
            byte[] frame = message.ToFrame();
            foreach (Connection connection in clients.Values)
                connection.Send(FrameKind.Message, frame);
        }

        public void SendToAll(Message message, ushort exceptToClientId, bool shouldRelease = true)
        {
            byte[] frame = message.ToFrame();
            foreach (Connection connection in clients.Values)
                if (connection.Id != exceptToClientId)
                    connection.Send(FrameKind.Message, frame);
        }

        public void DisconnectClient(ushort id)
        {
            if (!clients.TryGetValue(id, out Connection connection))
                return;
            connection.Send(FrameKind.Disconnect, new[] { (byte)DisconnectReason.Kicked });
            Remove(connection, DisconnectReason.Kicked);
        }

        // Tells every client, closes their sockets and the listener; raises no ClientDisconnected.
        public void Stop()
        {
            if (!IsRunning)
                return;
            foreach (Connection connection in clients.Values)
            {
                connection.Send(FrameKind.Disconnect, new[] { (byte)DisconnectReason.ServerStopped });
                connection.Close();
            }
            clients.Clear();
            listener.Stop();
            received.Clear();
            IsRunning = false;
            RiptideLogger.Log(LogType.Info, logName, "Stopped.");
        }
    }
}
