// Stands in for the telemetry backend that the maker's telemetry SDK sends to: an HttpListener on
// 127.0.0.1 that answers POST /v1/events and /v1/logfiles, records each one (in memory and as a
// line of <folder>/received.jsonl) and saves each uploaded log file under <folder>/files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PlaTelemetryBackend
{
    public sealed class Received
    {
        /// <summary>
        /// "v1/events" or "v1/logfiles".
        /// </summary>
        public string Path { get; set; }

        public string ApiKey { get; set; }

        /// <summary>
        /// The posted JSON; for a log file without its Content.
        /// </summary>
        public JObject Body { get; set; }

        /// <summary>
        /// Where an uploaded log file was saved.
        /// </summary>
        public string SavedFile { get; set; }
    }

    public sealed class TelemetryBackend : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly List<Received> _Received = new List<Received>();
        private readonly string _Folder;

        /// <summary>
        /// Port 0 takes a free one.
        /// </summary>
        public TelemetryBackend(int port, string folder)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            BaseUrl = $"http://127.0.0.1:{port}/";
            _Folder = folder;
            _Listener.Prefixes.Add(BaseUrl);
        }

        public string BaseUrl { get; }

        public Action<Received> OnReceived { get; set; }

        public IReadOnlyList<Received> Received
        {
            get { lock (_Received) { return _Received.ToList(); } }
        }

        public void Start()
        {
            Directory.CreateDirectory(Path.Combine(_Folder, "files"));
            _Listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// The first record that matches, once it has come within the timeout; else null.
        /// </summary>
        public Received WaitFor(Func<Received, bool> match, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            do
            {
                var found = Received.FirstOrDefault(match);
                if (found != null)
                {
                    return found;
                }
                Thread.Sleep(100);
            }
            while (DateTime.UtcNow < end);
            return null;
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private async Task Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _Listener.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception) when (!_Listener.IsListening)
                {
                    return;
                }
                try
                {
                    context.Response.StatusCode = Handle(context.Request);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                    context.Response.StatusCode = 400;
                }
                context.Response.Close();
            }
        }

        private int Handle(HttpListenerRequest request)
        {
            var path = request.Url.AbsolutePath.Trim('/');
            if (request.HttpMethod != "POST" || (path != "v1/events" && path != "v1/logfiles"))
            {
                return 404;
            }
            if (string.IsNullOrEmpty(request.Headers["X-Api-Key"]))
            {
                return 401;
            }

            JObject body;
            using (var reader = new StreamReader(request.InputStream))
            {
                body = JObject.Parse(reader.ReadToEnd());
            }
            var received = new Received { Path = path, ApiKey = request.Headers["X-Api-Key"], Body = body };
            if (path == "v1/logfiles")
            {
                var content = Convert.FromBase64String((string)body["Content"]);
                body.Remove("Content");
                var name = string.Join("_", ((string)body["Folder"] + "/" + (string)body["FileName"]).Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
                received.SavedFile = Path.Combine(_Folder, "files", $"{DateTime.UtcNow.Ticks}-{name}");
                File.WriteAllBytes(received.SavedFile, content);
            }

            var line = JsonConvert.SerializeObject(received, Formatting.None);
            lock (_Received)
            {
                _Received.Add(received);
                File.AppendAllText(Path.Combine(_Folder, "received.jsonl"), line + Environment.NewLine);
            }
            OnReceived?.Invoke(received);
            return 200;
        }
    }
}
