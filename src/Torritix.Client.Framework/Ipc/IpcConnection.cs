using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torritix.Client.Framework.Ipc
{
    /// <summary>
    /// One connection between a client and an agent's endpoint (a Unix socket): JSON messages, one a
    /// line, both ways. A request carries an id that its answer ("result" or "error") repeats; every
    /// other message goes to the connection's handler. Values are written by their declared types.
    /// </summary>
    internal sealed class IpcConnection : IDisposable
    {
        private static readonly JsonSerializer Serializer = JsonSerializer.CreateDefault();
        private readonly Socket _socket;
        private readonly StreamReader _reader;
        private readonly StreamWriter _writer;
        private readonly ConcurrentDictionary<long, TaskCompletionSource<JToken>> _pending = new ConcurrentDictionary<long, TaskCompletionSource<JToken>>();
        private readonly Action<IpcConnection, JObject> _onMessage;
        private long _lastId;
        private int _closed;

        internal IpcConnection(Socket socket, Action<IpcConnection, JObject> onMessage)
        {
            _socket = socket;
            var stream = new NetworkStream(socket, true);
            _reader = new StreamReader(stream, new UTF8Encoding(false));
            _writer = new StreamWriter(stream, new UTF8Encoding(false));
            _onMessage = onMessage;
            new Thread(ReadMessages) { IsBackground = true, Name = "IPC connection" }.Start();
        }

        /// <summary>Raised once, when the other side or this one closes the connection.</summary>
        internal event EventHandler Closed;

        internal bool IsClosed => _closed != 0;

        /// <summary>The delegates and observers this side handed to the other, by id.</summary>
        internal Dictionary<long, (Type Type, object Callback)> Callbacks { get; } = new Dictionary<long, (Type, object)>();

        /// <summary>A new id for a request or a callback.</summary>
        internal long NextId() => Interlocked.Increment(ref _lastId);

        /// <summary>The address of a Unix socket file (Mono.Posix's end point, loaded where it is).</summary>
        internal static EndPoint EndPointOf(string path) =>
            (EndPoint)Activator.CreateInstance(Type.GetType("Mono.Unix.UnixEndPoint, Mono.Posix, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756", true), path);

        /// <summary>True for what goes as a callback rather than a value: delegates and interfaces other than collections.</summary>
        internal static bool IsCallback(Type type) => typeof(Delegate).IsAssignableFrom(type) || (type.IsInterface && !typeof(IEnumerable).IsAssignableFrom(type));

        /// <summary>A method's parameter types, as the two sides compare them.</summary>
        internal static JArray SignatureOf(MethodInfo method) => new JArray(method.GetParameters().Select(p => p.ParameterType.ToString()));

        /// <summary>The method of the interface (or of an interface it extends) with the name and signature.</summary>
        internal static MethodInfo FindMethod(Type contract, string name, JToken signature) =>
            new[] { contract }.Concat(contract.GetInterfaces()).SelectMany(t => t.GetMethods())
                .FirstOrDefault(m => m.Name == name && JToken.DeepEquals(SignatureOf(m), signature))
            ?? throw new MissingMethodException(contract.FullName, name);

        internal static JToken ToToken(object value) =>
            value == null ? JValue.CreateNull()
            : value is Exception exception ? new JObject { ["type"] = exception.GetType().AssemblyQualifiedName, ["message"] = exception.Message, ["inner"] = ToToken(exception.InnerException) }
            : JToken.FromObject(value, Serializer);

        /// <summary>
        /// The value of the type; an exception as the same type where this side has it (with its
        /// message and inner exception), else as an <see cref="Exception"/> with its message.
        /// </summary>
        internal static object ToValue(JToken token, Type type)
        {
            if (token == null || token.Type == JTokenType.Null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }

            if (!typeof(Exception).IsAssignableFrom(type))
            {
                return token.ToObject(type, Serializer);
            }

            string message = (string)token["message"];
            var inner = (Exception)ToValue(token["inner"], typeof(Exception));
            Type thrown = Type.GetType((string)token["type"], false);
            thrown = thrown != null && type.IsAssignableFrom(thrown) ? thrown : null;
            ConstructorInfo withInner = thrown?.GetConstructor(new[] { typeof(string), typeof(Exception) });
            ConstructorInfo withMessage = thrown?.GetConstructor(new[] { typeof(string) });
            return withInner != null && (inner != null || withMessage == null) ? (Exception)withInner.Invoke(new object[] { message, inner })
                : withMessage != null ? (Exception)withMessage.Invoke(new object[] { message })
                : new Exception(message, inner);
        }

        /// <summary>Sends a request and returns its answer: the result's value, or the error as an exception.</summary>
        internal Task<JToken> RequestAsync(JObject request)
        {
            long id = NextId();
            var answer = new TaskCompletionSource<JToken>(TaskCreationOptions.RunContinuationsAsynchronously);
            _pending[id] = answer;
            request["id"] = id;
            if (!Send(request) && _pending.TryRemove(id, out answer))
            {
                answer.SetException(new IOException("The connection to the agent is closed"));
            }

            return answer.Task;
        }

        /// <summary>Answers a request with its result's value or with the exception it threw.</summary>
        internal void Answer(JToken request, object value, Exception exception) =>
            Send(new JObject { ["op"] = exception == null ? "result" : "error", ["id"] = request["id"], ["value"] = ToToken(exception ?? value) });

        /// <summary>Writes a message; false when the connection is closed.</summary>
        internal bool Send(JObject message)
        {
            lock (_writer)
            {
                try
                {
                    _writer.WriteLine(message.ToString(Formatting.None));
                    _writer.Flush();
                    return true;
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
                {
                    return false;
                }
            }
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _closed, 1) != 0)
            {
                return;
            }

            _socket.Close();
            foreach (long id in _pending.Keys)
            {
                if (_pending.TryRemove(id, out TaskCompletionSource<JToken> answer))
                {
                    answer.TrySetException(new IOException("The connection to the agent is closed"));
                }
            }

            Closed?.Invoke(this, EventArgs.Empty);
        }

        private void ReadMessages()
        {
            try
            {
                string line;
                while ((line = _reader.ReadLine()) != null)
                {
                    JObject message = JObject.Parse(line);
                    string op = (string)message["op"];
                    if ((op == "result" || op == "error") && _pending.TryRemove((long)message["id"], out TaskCompletionSource<JToken> answer))
                    {
                        if (op == "result")
                        {
                            answer.SetResult(message["value"]);
                        }
                        else
                        {
                            answer.SetException((Exception)ToValue(message["value"], typeof(Exception)));
                        }
                    }
                    else
                    {
                        ThreadPool.QueueUserWorkItem(state => _onMessage(this, message));
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException || e is JsonException)
            {
            }
            finally
            {
                Dispose();
            }
        }
    }
}
