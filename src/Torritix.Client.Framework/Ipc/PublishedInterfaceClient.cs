using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Torritix.Client.Framework.Ipc
{
    /// <summary>
    /// The client side of the agents' endpoints: an interface a named agent publishes, as a proxy
    /// whose calls run in the agent. Task results come back when the agent's task ends, exceptions
    /// as the caller's own, and the delegates and observers handed over are called back here.
    /// </summary>
    public static class PublishedInterfaceClient
    {
        private static readonly Dictionary<string, IpcConnection> Connections = new Dictionary<string, IpcConnection>();

        /// <summary>The folder of the agents' endpoints, in the common application data folder.</summary>
        private static readonly string EndpointFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "Agents");

        /// <summary>The socket of the agent's endpoint.</summary>
        public static string EndpointPath(string agentName) => Path.Combine(EndpointFolder, agentName + ".sock");

        /// <summary>
        /// The interface as the agent publishes it, or null when the agent is not running or
        /// publishes no such interface. Throws <see cref="UnauthorizedAccessException"/> when the
        /// agent publishes it to elevated callers only and this process is not one.
        /// </summary>
        public static T Get<T>(string agentName) where T : class => (T)Get(typeof(T), agentName);

        /// <inheritdoc cref="Get{T}"/>
        public static object Get(Type contract, string agentName)
        {
            IpcConnection connection = Connect(agentName);
            if (connection == null)
            {
                return null;
            }

            try
            {
                connection.RequestAsync(new JObject { ["op"] = "open", ["interface"] = contract.FullName }).GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is NotSupportedException || e is IOException)
            {
                return null;
            }

            return new InterfaceProxy(contract, connection).GetTransparentProxy();
        }

        /// <summary>
        /// The interface as the first running agent that publishes it to this caller offers it, or
        /// null: what a plugin that may be resolved dynamically (from another agent) finds.
        /// </summary>
        public static object Find(Type contract)
        {
            foreach (string endpoint in Directory.Exists(EndpointFolder) ? Directory.GetFiles(EndpointFolder, "*.sock") : new string[0])
            {
                try
                {
                    object found = Get(contract, Path.GetFileNameWithoutExtension(endpoint));
                    if (found != null)
                    {
                        return found;
                    }
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            return null;
        }

        /// <summary>The open connection to the agent, or a new one; null when nothing listens.</summary>
        private static IpcConnection Connect(string agentName)
        {
            lock (Connections)
            {
                if (Connections.TryGetValue(agentName, out IpcConnection connection) && !connection.IsClosed)
                {
                    return connection;
                }

                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                try
                {
                    socket.Connect(IpcConnection.EndPointOf(EndpointPath(agentName)));
                }
                catch (SocketException)
                {
                    socket.Close();
                    return null;
                }

                connection = new IpcConnection(socket, CallBack);
                Connections[agentName] = connection;
                return connection;
            }
        }

        /// <summary>Runs a call the agent makes on a delegate or observer handed to it.</summary>
        private static void CallBack(IpcConnection connection, JObject message)
        {
            (Type type, object callback) registered;
            lock (connection.Callbacks)
            {
                if (!connection.Callbacks.TryGetValue((long)message["callback"], out registered))
                {
                    return;
                }
            }

            MethodInfo method = registered.callback is Delegate ? registered.type.GetMethod("Invoke") : registered.type.GetMethod((string)message["method"]);
            object[] args = method.GetParameters().Select((p, i) => IpcConnection.ToValue(message["args"][i], p.ParameterType)).ToArray();
            method.Invoke(registered.callback, args);
        }

        /// <summary>The converted answer of a call, in the form the method returns it.</summary>
        private static object Result(Task<JToken> answer, Type returned)
        {
            if (returned == typeof(Task))
            {
                return answer;
            }

            if (returned == typeof(ValueTask))
            {
                return new ValueTask(answer);
            }

            Type definition = returned.IsGenericType ? returned.GetGenericTypeDefinition() : null;
            if (definition == typeof(Task<>) || definition == typeof(ValueTask<>))
            {
                Type value = returned.GetGenericArguments()[0];
                object task = typeof(PublishedInterfaceClient).GetMethod(nameof(ValueAsync), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(value).Invoke(null, new object[] { answer });
                return definition == typeof(Task<>) ? task : Activator.CreateInstance(returned, task);
            }

            JToken result = answer.GetAwaiter().GetResult();
            return returned == typeof(void) ? null : IpcConnection.ToValue(result, returned);
        }

        private static async Task<T> ValueAsync<T>(Task<JToken> answer) => (T)IpcConnection.ToValue(await answer.ConfigureAwait(false), typeof(T));

        /// <summary>The published interface on this side: each call is a request to the agent.</summary>
        private sealed class InterfaceProxy : RealProxy
        {
            private readonly Type _contract;
            private readonly IpcConnection _connection;

            internal InterfaceProxy(Type contract, IpcConnection connection) : base(contract)
            {
                _contract = contract;
                _connection = connection;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                var method = (MethodInfo)call.MethodBase;
                try
                {
                    if (method.DeclaringType == typeof(object))
                    {
                        object value = method.Name == nameof(Equals) ? ReferenceEquals(GetTransparentProxy(), call.Args[0]) : method.Invoke(this, call.Args);
                        return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
                    }

                    ParameterInfo[] parameters = method.GetParameters();
                    var args = new JArray(parameters.Select((p, i) => Argument(p.ParameterType, call.Args[i], method.Name.StartsWith("remove_", StringComparison.Ordinal))));
                    Task<JToken> answer = _connection.RequestAsync(new JObject
                    {
                        ["op"] = "call",
                        ["interface"] = _contract.FullName,
                        ["method"] = method.Name,
                        ["signature"] = IpcConnection.SignatureOf(method),
                        ["args"] = args
                    });
                    return new ReturnMessage(Result(answer, method.ReturnType), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }

            /// <summary>
            /// A value as it is sent; a callback as its id, a new one unless it is being removed (an
            /// event handler the agent already has).
            /// </summary>
            private JToken Argument(Type type, object value, bool removing)
            {
                if (value is System.Threading.CancellationToken)
                {
                    // The agent runs the call with no cancellation.
                    return JValue.CreateNull();
                }

                if (value == null || !IpcConnection.IsCallback(type))
                {
                    return IpcConnection.ToToken(value);
                }

                lock (_connection.Callbacks)
                {
                    long id = removing ? _connection.Callbacks.FirstOrDefault(c => Equals(c.Value.Callback, value)).Key : 0;
                    if (removing)
                    {
                        _connection.Callbacks.Remove(id);
                    }
                    else
                    {
                        _connection.Callbacks[id = _connection.NextId()] = (type, value);
                    }

                    return new JObject { ["callback"] = id };
                }
            }
        }
    }
}
