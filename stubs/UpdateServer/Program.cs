// Starts the stand-in for the update server (see UpdateServer.cs) on 127.0.0.1.
using System;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        /// <summary>
        /// UpdateServer [--port N] [--folder DIR]. Serves the files of DIR (by default its own folder,
        /// which the build gives the signed manifest DLL and package) until Ctrl-C, printing each
        /// request; the Update plugin reaches it through UpdateUrl in its UpdateConfig.cfg.
        /// </summary>
        public static int Main(string[] args)
        {
            int port = 18907;
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[++i]); break;
                    case "--folder": folder = args[++i]; break;
                    default:
                        Console.Error.WriteLine("usage: UpdateServer [--port N] [--folder DIR]");
                        return 2;
                }
            }

            using (var server = new UpdateServer(port, folder))
            using (var stop = new ManualResetEventSlim())
            {
                server.OnRequest = (path, status) => Console.WriteLine($"GET {path} {status}");
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                server.Start();
                Console.WriteLine($"Serving {folder} on {server.BaseUrl}");
                stop.Wait();
            }
            return 0;
        }
    }
}
