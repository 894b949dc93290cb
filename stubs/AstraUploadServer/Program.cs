// Starts the stand-in for the Astra upload service (see UploadServer.cs) on 127.0.0.1, or, with
// --example, runs the SDK example against an in-process instance (see Example.cs).
using System;
using System.Threading;

namespace AstraUploadServer
{
    public static class Program
    {
        /// <summary>
        /// AstraUploadServer [--port N] [--spb N] [--example]. Without --example it serves until
        /// Ctrl-C, printing each request; the SDK reaches it with ServerURL http://127.0.0.1:N/.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 5080;
            int? smallPayloadLimit = null;
            bool example = false;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--spb": smallPayloadLimit = int.Parse(args[++i]); break;
                    case "--example": example = true; break;
                    default:
                        Console.Error.WriteLine("usage: AstraUploadServer [--port N] [--spb N] [--example]");
                        return 2;
                }
            }

            using (var server = new UploadServer(port))
            {
                if (smallPayloadLimit.HasValue)
                {
                    server.SmallPayloadLimit = smallPayloadLimit.Value;
                }
                server.Log = Console.Out;
                server.Start();
                if (example)
                {
                    return Example.Run(server);
                }
                Console.WriteLine($"Astra upload server stand-in listening on {server.BaseUrl}");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
