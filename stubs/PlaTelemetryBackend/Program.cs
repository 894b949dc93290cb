// Starts the stand-in for the telemetry backend (see TelemetryBackend.cs) on 127.0.0.1.
using System;
using System.IO;
using System.Threading;

namespace PlaTelemetryBackend
{
    public static class Program
    {
        /// <summary>
        /// PlaTelemetryBackend [--port N] [--folder DIR]. Serves until Ctrl-C, printing each record;
        /// the Telemetry plugin reaches it through EndpointUrl http://127.0.0.1:N/ in its .cfg files.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 18906;
            string folder = Path.Combine(Path.GetTempPath(), "PlaTelemetryBackend");
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--folder": folder = args[++i]; break;
                    default:
                        Console.Error.WriteLine("usage: PlaTelemetryBackend [--port N] [--folder DIR]");
                        return 2;
                }
            }

            using (var backend = new TelemetryBackend(port, folder))
            using (var stop = new ManualResetEventSlim())
            {
                backend.OnReceived = received => Console.WriteLine($"{received.Path} {received.Body.ToString(Newtonsoft.Json.Formatting.None)}");
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                backend.Start();
                Console.WriteLine($"Listening on {backend.BaseUrl}, recording into {folder}");
                stop.Wait();
            }
            return 0;
        }
    }
}
