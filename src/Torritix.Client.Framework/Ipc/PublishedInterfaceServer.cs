using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Torritix.Client.Framework.Common;

namespace Torritix.Client.Framework.Ipc
{
    /// <summary>
    /// The endpoint of an agent: offers the published interfaces of its plugins to the local
    /// processes, on a Unix socket named after the agent (see
    /// <see cref="PublishedInterfaceClient.EndpointPath"/>). Interfaces published to elevated
    /// callers are served to root only, those published unelevated to any local user. Calls run on
    /// the plugin, their tasks are awaited here, and the callbacks they take (delegates, observers)
    /// call back to the caller.
    /// </summary>
    public sealed class PublishedInterfaceServer : IDisposable
    {
        private const int SolSocket = 1;
        private const int SoPeerCred = 17;
        private readonly string _path;
        private readonly ILog _log;
        private readonly Dictionary<string, (Type Contract, object Plugin, bool Unelevated)> _interfaces = new Dictionary<string, (Type, object, bool)>();
        private Socket _listener;

        public PublishedInterfaceServer(string agentName, ILog log)
        {
            _path = PublishedInterfaceClient.EndpointPath(agentName);
            _log = log;
        }

        /// <summary>Offers the plugin's interfaces: the elevated ones to root, the unelevated ones to anyone.</summary>
        public void Publish(object plugin, IEnumerable<Type> elevated, IEnumerable<Type> unelevated)
        {
            foreach (Type contract in elevated)
            {
                _interfaces[contract.FullName] = (contract, plugin, false);
            }

            foreach (Type contract in unelevated)
            {
                _interfaces[contract.FullName] = (contract, plugin, true);
            }
        }

        /// <summary>Opens the endpoint, replacing a socket file an earlier run left.</summary>
        public void Start()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.Delete(_path);
            _listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            _listener.Bind(IpcConnection.EndPointOf(_path));
            // Any local user may connect; what each may call is decided per interface.
            chmod(_path, Convert.ToUInt32("666", 8));
            _listener.Listen(16);
            Socket listener = _listener;
            new Thread(() => AcceptClients(listener)) { IsBackground = true, Name = "IPC endpoint" }.Start();
            _log.Info($"Published interfaces on {_path}");
        }

        public void Dispose()
        {
            _listener?.Close();
            _listener = null;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int chmod(string path, uint mode);

        [DllImport("libc", SetLastError = true)]
        private static extern int getsockopt(IntPtr socket, int level, int name, out PeerCredentials credentials, ref int length);

        private void AcceptClients(Socket listener)
        {
            try
            {
                while (true)
                {
                    Socket socket = listener.Accept();
                    int length = Marshal.SizeOf(typeof(PeerCredentials));
                    bool elevated = getsockopt(socket.Handle, SolSocket, SoPeerCred, out PeerCredentials peer, ref length) == 0 && peer.Uid == 0;
                    var session = new Session(this, elevated);
                    session.Connection = new IpcConnection(socket, session.OnMessage);
                    session.Connection.Closed += (sender, e) => session.Close();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
            {
                _log.Info($"Endpoint {_path} closed");
            }
        }

        /// <summary>The published interface of the name, if this caller may use it.</summary>
        private (Type Contract, object Plugin) Open(string name, bool elevated)
        {
            if (!_interfaces.TryGetValue(name, out (Type Contract, object Plugin, bool Unelevated) published))
            {
                throw new NotSupportedException($"The agent publishes no {name}");
            }

            if (!published.Unelevated && !elevated)
            {
                throw new UnauthorizedAccessException($"{name} is published to elevated callers only");
            }

            return (published.Contract, published.Plugin);
        }

        /// <summary>Awaits a task or value task a call returned; the task's result where the method declares one.</summary>
        private static async Task<object> AwaitAsync(object returned, Type declared)
        {
            Task task = returned as Task ?? (Task)declared.GetMethod("AsTask")?.Invoke(returned, null);
            if (task == null)
            {
                return returned;
            }

            await task.ConfigureAwait(false);
            return declared.IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PeerCredentials
        {
            public int Pid;
            public uint Uid;
            public uint Gid;
        }

        /// <summary>One connected client: its rights and the callbacks it handed over.</summary>
        private sealed class Session
        {
            private readonly PublishedInterfaceServer _server;
            private readonly bool _elevated;
            private readonly Dictionary<long, object> _callbacks = new Dictionary<long, object>();
            private readonly List<(object Plugin, MethodInfo Remove, object Handler)> _handlers = new List<(object, MethodInfo, object)>();

            internal Session(PublishedInterfaceServer server, bool elevated)
            {
                _server = server;
                _elevated = elevated;
            }

            internal IpcConnection Connection { get; set; }

            internal async void OnMessage(IpcConnection connection, JObject request)
            {
                object result = null;
                Exception error = null;
                try
                {
                    (Type contract, object plugin) = _server.Open((string)request["interface"], _elevated);
                    if ((string)request["op"] == "call")
                    {
                        MethodInfo method = IpcConnection.FindMethod(contract, (string)request["method"], request["signature"]);
                        object[] args = method.GetParameters().Select((p, i) => Argument(p.ParameterType, request["args"][i])).ToArray();
                        result = await AwaitAsync(Invoke(method, plugin, args), method.ReturnType);
                        Follow(method, plugin, args);
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }

                connection.Answer(request, result, error);
            }

            /// <summary>Takes back the event handlers the client left subscribed.</summary>
            internal void Close()
            {
                lock (_handlers)
                {
                    foreach ((object plugin, MethodInfo remove, object handler) in _handlers)
                    {
                        Invoke(remove, plugin, new[] { handler });
                    }

                    _handlers.Clear();
                }
            }

            private static object Invoke(MethodInfo method, object plugin, object[] args)
            {
                try
                {
                    return method.Invoke(plugin, args);
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
            }

            private object Argument(Type type, JToken token)
            {
                if (type == typeof(CancellationToken))
                {
                    return CancellationToken.None;
                }

                if (!IpcConnection.IsCallback(type) || token.Type == JTokenType.Null)
                {
                    return IpcConnection.ToValue(token, type);
                }

                long id = (long)token["callback"];
                lock (_callbacks)
                {
                    if (!_callbacks.TryGetValue(id, out object callback))
                    {
                        _callbacks[id] = callback = typeof(Delegate).IsAssignableFrom(type) ? Forwarder(type, id) : new CallbackProxy(type, this, id).GetTransparentProxy();
                    }

                    return callback;
                }
            }

            /// <summary>Keeps the event handlers the client adds, to take them back when it leaves.</summary>
            private void Follow(MethodInfo method, object plugin, object[] args)
            {
                if (!method.IsSpecialName || args.Length != 1)
                {
                    return;
                }

                lock (_handlers)
                {
                    if (method.Name.StartsWith("add_", StringComparison.Ordinal))
                    {
                        _handlers.Add((plugin, method.DeclaringType.GetMethod("remove_" + method.Name.Substring(4)), args[0]));
                    }
                    else if (method.Name.StartsWith("remove_", StringComparison.Ordinal))
                    {
                        _handlers.RemoveAll(h => h.Plugin == plugin && h.Remove == method && h.Handler == args[0]);
                    }
                }
            }

            /// <summary>
            /// A delegate of the type that calls the client's delegate back; a sender (object) is not
            /// sent.
            /// </summary>
            private Delegate Forwarder(Type type, long id)
            {
                ParameterExpression[] parameters = type.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
                Expression args = Expression.NewArrayInit(typeof(object), parameters.Select(p => p.Type == typeof(object) ? (Expression)Expression.Constant(null) : Expression.Convert(p, typeof(object))));
                Expression call = Expression.Call(Expression.Constant(this), typeof(Session).GetMethod(nameof(CallBack), BindingFlags.NonPublic | BindingFlags.Instance), Expression.Constant(id), Expression.Constant("Invoke"), args);
                return Expression.Lambda(type, call, parameters).Compile();
            }

            private void CallBack(long id, string method, object[] args) =>
                Connection.Send(new JObject { ["op"] = "callback", ["callback"] = id, ["method"] = method, ["args"] = new JArray(args.Select(IpcConnection.ToToken)) });

            /// <summary>An interface the client handed over (an observer): each call goes back to it, one way.</summary>
            private sealed class CallbackProxy : RealProxy
            {
                private readonly Session _session;
                private readonly long _id;

                internal CallbackProxy(Type type, Session session, long id) : base(type)
                {
                    _session = session;
                    _id = id;
                }

                public override IMessage Invoke(IMessage message)
                {
                    var call = (IMethodCallMessage)message;
                    if (call.MethodBase.DeclaringType == typeof(object))
                    {
                        // Equals, GetHashCode and ToString answer for the proxy here.
                        object value = call.MethodName == nameof(Equals) ? ReferenceEquals(GetTransparentProxy(), call.Args[0]) : call.MethodBase.Invoke(this, call.Args);
                        return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
                    }

                    _session.CallBack(_id, call.MethodName, call.Args);
                    return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
                }
            }
        }
    }
}
