// Small working replacement of the Riptide networking library (namespaces Riptide, Riptide.Utils): shared types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Riptide.Utils;

namespace Riptide
{
    [AttributeUsage(AttributeTargets.Method)]
    public class MessageHandlerAttribute : Attribute
    {
        public readonly ushort MessageId;
        public readonly byte GroupId;

        public MessageHandlerAttribute(ushort messageId, byte groupId = 0)
        {
            MessageId = messageId;
            GroupId = groupId;
        }
    }

    public enum MessageSendMode : byte { Unreliable = 0, Reliable = 2 }

    /// <summary>
    /// This enum has fewer members than Riptide's DisconnectReason, which also has TimedOut among
    /// others.
    /// </summary>
    public enum DisconnectReason : byte { Disconnected, ServerStopped, TransportError, Kicked }

    public enum RejectReason : byte { NoConnection, ServerFull }

    public class DisconnectedEventArgs : EventArgs
    {
        public readonly DisconnectReason Reason;
        public DisconnectedEventArgs(DisconnectReason reason) => Reason = reason;
    }

    public class ConnectionFailedEventArgs : EventArgs
    {
        public readonly RejectReason Reason;
        public ConnectionFailedEventArgs(RejectReason reason) => Reason = reason;
    }

    public class ServerConnectedEventArgs : EventArgs
    {
        public readonly Connection Client;
        public ServerConnectedEventArgs(Connection client) => Client = client;
    }

    public class ServerDisconnectedEventArgs : EventArgs
    {
        public readonly Connection Client;
        public readonly DisconnectReason Reason;

        public ServerDisconnectedEventArgs(Connection client, DisconnectReason reason)
        {
            Client = client;
            Reason = reason;
        }
    }

    // Finds the [MessageHandler] methods of every loaded assembly that references this one. Client handlers take
    // (Message), server handlers (ushort fromClientId, Message); each side keeps the ones of its own shape.
    internal static class MessageHandlers
    {
        internal static Dictionary<ushort, T> Find<T>(string logName) where T : Delegate
        {
            bool forServer = typeof(T) == typeof(Action<ushort, Message>);
            Dictionary<ushort, T> found = new Dictionary<ushort, T>();
            Assembly self = typeof(Message).Assembly;
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (assembly != self && !assembly.GetReferencedAssemblies().Any(a => a.Name == self.GetName().Name))
                    continue;
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type type in types.Where(t => t != null))
                {
                    foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // GroupId is never read, so handlers of every group end up in one table,
                        // unlike Riptide, which keeps only the group id given to Connect or Start.
                        MessageHandlerAttribute attribute = method.GetCustomAttribute<MessageHandlerAttribute>();
                        if (attribute == null)
                            continue;
                        Type[] parameters = method.GetParameters().Select(p => p.ParameterType).ToArray();
                        bool isClient = parameters.SequenceEqual(new[] { typeof(Message) });
                        bool isServer = parameters.SequenceEqual(new[] { typeof(ushort), typeof(Message) });
                        if (!method.IsStatic || method.ReturnType != typeof(void) || !isClient && !isServer)
                        {
                            // The stub logs and skips a method with the wrong signature, where
                            // Riptide throws (InvalidHandlerSignatureException, or
                            // NonStaticHandlerException for an instance method).
                            RiptideLogger.Log(LogType.Warning, logName, $"{type.Name}.{method.Name} has no handler signature (static void (Message) or (ushort, Message)), skipped.");
                            continue;
                        }
                        if (isServer != forServer)
                            continue;
                        if (found.ContainsKey(attribute.MessageId))
                        {
                            // Riptide throws DuplicateHandlerException for a second handler of one
                            // id, while the stub keeps the handler found first.
                            RiptideLogger.Log(LogType.Warning, logName, $"{type.Name}.{method.Name}: message id {attribute.MessageId} has a handler already, skipped.");
                            continue;
                        }
                        found.Add(attribute.MessageId, (T)method.CreateDelegate(typeof(T)));
                    }
                }
            }
            return found;
        }
    }
}

namespace Riptide.Utils
{
    public delegate void LogMethod(string log);

    public enum LogType { Debug, Info, Warning, Error }

    public static class RiptideLogger
    {
        private static readonly LogMethod[] methods = new LogMethod[4];
        private static bool includeTimestamps;
        private static string timestampFormat;

        public static void Initialize(LogMethod debugMethod, LogMethod infoMethod, LogMethod warningMethod, LogMethod errorMethod, bool includeTimestamps, string timestampFormat = "HH:mm:ss")
        {
            methods[(int)LogType.Debug] = debugMethod;
            methods[(int)LogType.Info] = infoMethod;
            methods[(int)LogType.Warning] = warningMethod;
            methods[(int)LogType.Error] = errorMethod;
            RiptideLogger.includeTimestamps = includeTimestamps;
            RiptideLogger.timestampFormat = timestampFormat;
        }

        public static void Log(LogType logType, string logName, string message)
        {
            LogMethod method = methods[(int)logType];
            if (method != null)
                method((includeTimestamps ? $"[{DateTime.Now.ToString(timestampFormat)}]: " : "") + $"({logName}): {message}");
        }
    }
}
