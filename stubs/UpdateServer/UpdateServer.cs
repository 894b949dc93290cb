// Stands in for the product's update server: an HttpListener on 127.0.0.1 that answers GET
// <any path>/<name> with the file <name> of its folder (the signed manifest DLL, the package) or
// 404, and records each request's path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace UpdateServer
{
    public sealed class UpdateServer : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly List<string> _Requests = new List<string>();
        private readonly string _Folder;

        /// <summary>
        /// Port 0 takes a free one.
        /// </summary>
        public UpdateServer(int port, string folder)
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

        public Action<string, int> OnRequest { get; set; }

        public IReadOnlyList<string> Requests
        {
            get { lock (_Requests) { return _Requests.ToList(); } }
        }

        public void Start()
        {
            _Listener.Start();
            Task.Run(Serve);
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
                var path = context.Request.Url.AbsolutePath;
                lock (_Requests)
                {
                    _Requests.Add(path);
                }
                var file = Path.Combine(_Folder, Path.GetFileName(path));
                context.Response.StatusCode = context.Request.HttpMethod == "GET" && File.Exists(file) ? 200 : 404;
                if (context.Response.StatusCode == 200)
                {
                    var content = File.ReadAllBytes(file);
                    context.Response.ContentLength64 = content.Length;
                    context.Response.OutputStream.Write(content, 0, content.Length);
                }
                OnRequest?.Invoke(path, context.Response.StatusCode);
                context.Response.Close();
            }
        }
    }
}
