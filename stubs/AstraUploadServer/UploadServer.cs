// Stands in for the Astra upload service that the Astra SDK (003/004) sends to: the data uploader
// endpoint look-up, the event hub and the blob storage of large payloads, all on one HttpListener
// bound to 127.0.0.1. The look-up points the event hub and the storage back at this listener.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AstraUploadServer
{
    /// <summary>One request as the server received it, with the status it answered.</summary>
    public class ReceivedRequest
    {
        public string Method { get; set; }
        public string Path { get; set; }
        public string Query { get; set; }
        public NameValueCollection Headers { get; set; }
        public byte[] Body { get; set; }
        public int Status { get; set; }
        public string BodyText => Encoding.UTF8.GetString(Body);
        public JObject Json => JObject.Parse(BodyText);
    }

    /// <summary>
    /// The upload service stand-in. Routes:
    /// POST /datauploader/api/V1/endpoint/info (Bearer: a device token of POST /device/token)
    /// answers the endpoint policy;
    /// POST /{hub}/publishers/{service tag}/messages (the hub's SAS) takes an event;
    /// PUT /blob/{container}/{path} (the container's SAS in the query) takes a blob, whole or as
    /// blocks committed by a block list.
    /// FailNext scripts an error answer for the next request whose path holds a given part.
    /// </summary>
    public sealed partial class UploadServer : IDisposable
    {
        public const string HubName = "hub";
        public const string Container = "payloads";
        private const string LookupPath = "/datauploader/api/V1/endpoint/info";

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<ReceivedRequest> _received = new List<ReceivedRequest>();
        private readonly List<Tuple<string, int, string>> _failures = new List<Tuple<string, int, string>>();
        private readonly Dictionary<string, byte[]> _blocks = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, byte[]> _blobs = new Dictionary<string, byte[]>();
        private readonly string _hubToken = "SharedAccessSignature sr=" + HubName + "&sig=" + Guid.NewGuid().ToString("N");
        private readonly string _blobSignature = Guid.NewGuid().ToString("N");
        private Task _loop;

        /// <param name="port">Port on 127.0.0.1; 0 takes a free one.</param>
        public UploadServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            _listener.Prefixes.Add(BaseUrl);
        }

        public int Port { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        /// <summary>Events above this many characters must go to blob storage ("spb").</summary>
        public int SmallPayloadLimit { get; set; } = 256 * 1024;

        /// <summary>Blobs above this many bytes go in blocks of BlockSize ("btb", "csb").</summary>
        public int BlockThreshold { get; set; } = 128 * 1024;

        public int BlockSize { get; set; } = 64 * 1024;

        /// <summary>When set, every request is written to this writer as it arrives.</summary>
        public TextWriter Log { get; set; }

        public ReceivedRequest[] Received
        {
            get { lock (_received) return _received.ToArray(); }
        }

        /// <summary>Committed blobs by path under the container, e.g. "payloads/ST1/x-contents.json".</summary>
        public IDictionary<string, byte[]> Blobs
        {
            get { lock (_received) return new Dictionary<string, byte[]>(_blobs); }
        }

        public void FailNext(string pathPart, int status, string body = null)
        {
            lock (_received) _failures.Add(Tuple.Create(pathPart, status, body));
        }

        public void Start()
        {
            _listener.Start();
            _loop = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync();
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                    Handle(context);
                }
            });
        }

        public void Dispose()
        {
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            var received = new ReceivedRequest
            {
                Method = request.HttpMethod,
                Path = request.Url.AbsolutePath,
                Query = request.Url.Query.TrimStart('?'),
                Headers = new NameValueCollection(request.Headers)
            };
            using (var body = new MemoryStream())
            {
                request.InputStream.CopyTo(body);
                received.Body = body.ToArray();
            }

            int status;
            string reply;
            lock (_received)
            {
                _received.Add(received);
                Tuple<string, int, string> failure = _failures.FirstOrDefault(f => received.Path.Contains(f.Item1));
                if (failure != null)
                {
                    _failures.Remove(failure);
                    status = failure.Item2;
                    reply = failure.Item3 ?? "";
                }
                else
                {
                    status = Answer(received, out reply);
                }
                received.Status = status;
            }
            Log?.WriteLine($"{received.Method} {received.Path} ({received.Body.Length} bytes) -> {status}");
            if (received.Body.Length < 4096 && received.Method == "POST")
            {
                Log?.WriteLine(received.BodyText);
            }

            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private int Answer(ReceivedRequest received, out string reply)
        {
            reply = "";
            string authorization = received.Headers["Authorization"] ?? "";
            if (received.Method == "POST" && received.Path == LookupPath)
            {
                Match bearer = Regex.Match(authorization, @"^Bearer (\S+)$");
                if (!bearer.Success || !IsDeviceToken(bearer.Groups[1].Value))
                {
                    reply = "{\"Error\":{\"Message\":\"Bearer token missing or not handed out here\"}}";
                    return 401;
                }
                reply = Lookup(received.Json);
                return 200;
            }
            if (received.Method == "POST" && Regex.IsMatch(received.Path, "^/" + HubName + "/publishers/[^/]+/messages$"))
            {
                return authorization == _hubToken ? 201 : 401;
            }
            if (received.Method == "PUT" && received.Path.StartsWith("/blob/" + Container + "/"))
            {
                Dictionary<string, string> query = received.Query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(pair => pair.Split(new[] { '=' }, 2))
                    .ToDictionary(pair => pair[0], pair => pair.Length > 1 ? Uri.UnescapeDataString(pair[1]) : "");
                if (!query.TryGetValue("sig", out string signature) || signature != _blobSignature)
                {
                    return 403;
                }
                string path = received.Path.Substring("/blob/".Length);
                query.TryGetValue("comp", out string comp);
                switch (comp)
                {
                    case "block":
                        _blocks[path + "#" + query["blockid"]] = received.Body;
                        return 201;
                    case "blocklist":
                        var parts = new MemoryStream();
                        foreach (Match id in Regex.Matches(received.BodyText, "<Latest>([^<]*)</Latest>"))
                        {
                            if (!_blocks.TryGetValue(path + "#" + id.Groups[1].Value, out byte[] block))
                            {
                                return 400;
                            }
                            parts.Write(block, 0, block.Length);
                        }
                        _blobs[path] = parts.ToArray();
                        return 201;
                    case null:
                        _blobs[path] = received.Body;
                        return 201;
                }
                return 400;
            }
            if (received.Method == "POST" && received.Path == DeviceTokenPath)
            {
                reply = DeviceToken(received.Json);
                return 200;
            }
            return 404;
        }

        /// <summary>The endpoint policy for a look-up request: this listener as event hub and storage.</summary>
        private string Lookup(JObject request)
        {
            var policy = new
            {
                upt = 2,
                spb = SmallPayloadLimit,
                lpp = new
                {
                    ssp = new { sto = "sv=2020-10-02&sr=c&sp=cw&sig=" + _blobSignature },
                    srp = new { saa = BaseUrl + "blob" },
                    smp = new { mofb = 16 * 1024 * 1024 },
                    bup = new
                    {
                        acn = Container,
                        abp = (string)request["st"],
                        eut = 0,
                        slo = new { btb = BlockThreshold, csb = BlockSize, ptc = 1, tos = 60, rcn = 2 },
                        smo = new { csb = BlockSize, tos = 60, rcn = 2 }
                    }
                },
                spp = new[] { new { nsu = BaseUrl, ehn = HubName, sto = _hubToken } },
                tcs = 3600
            };
            return JsonConvert.SerializeObject(policy);
        }
    }
}
