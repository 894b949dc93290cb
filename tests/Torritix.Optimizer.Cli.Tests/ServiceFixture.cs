using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using PlaTelemetryBackend;
using Torritix.GalveVex.Sdk.Common;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Optimizer.Cli.Tests
{
    /// <summary>
    /// Runs the service as the README starts it: its own process, named TorritixOptimizer (a copy
    /// of mono, for the WMI provider's check), from its build folder with the plugins the build
    /// lays there, over a data folder (with the app-config package laid out, its telemetry
    /// settings pointing at the backend stand-in), a devices folder and a registry of the tests'
    /// own. The CLI runs from its own folder; neither holds the plugins' assemblies.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "CliTests-" + Guid.NewGuid().ToString("N"));
        private readonly Process _Service;

        static ServiceFixture()
        {
            // The service and the CLI processes take the same registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "Registry"));
            Environment.SetEnvironmentVariable("TORRITIX_DEVICES", Path.Combine(Root, "Devices"));
        }

        public ServiceFixture()
        {
            var dataFolder = Path.Combine(Root, "Data");
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\TorritixOptimizer"))
            {
                key.SetValue("DataFolderName", dataFolder);
            }

            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();

            // The README's cp step: the app-config package's contents (its suggestions among them).
            var folder = BuildFolder("TorritixOptimizer");
            Copy(new DirectoryInfo(Path.Combine(folder, "Environment")), Path.Combine(dataFolder, "TorritixOptimizer", "Environment"));
            Backend = new TelemetryBackend(0, Path.Combine(Root, "Backend"));
            Backend.Start();
            foreach (var file in Directory.GetFiles(Path.Combine(dataFolder, "TorritixOptimizer", "Environment"), "*.cfg"))
            {
                var cfg = XDocument.Load(file);
                cfg.Root.Element("EndpointUrl").Value = Backend.BaseUrl;
                cfg.Save(file);
            }

            var host = Path.Combine(folder, "TorritixOptimizer");
            if (!File.Exists(host))
            {
                File.Copy(Process.GetCurrentProcess().MainModule.FileName, host);
            }

            var start = new ProcessStartInfo(host, "\"" + Path.Combine(folder, "TorritixOptimizer.exe") + "\"") { UseShellExecute = false, WorkingDirectory = folder };
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            _Service = Process.Start(start);
            var log = Path.Combine(dataFolder, "TorritixOptimizer", "Logs", "TorritixOptimizer.log");
            for (int wait = 0; !(File.Exists(log) && Read(log).Contains("The optimizer service is started")) && wait < 600; wait++)
            {
                Thread.Sleep(100);
            }
        }

        public TelemetryBackend Backend { get; }

        /// <summary>A project's folder under artifacts/bin, beside the tests' own.</summary>
        public static string BuildFolder(string project)
        {
            var tests = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(tests.Parent.Parent.FullName, project, tests.Name);
        }

        private static void Copy(DirectoryInfo from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in from.GetFiles())
            {
                file.CopyTo(Path.Combine(to, file.Name));
            }

            foreach (var folder in from.GetDirectories())
            {
                Copy(folder, Path.Combine(to, folder.Name));
            }
        }

        private static string Read(string file)
        {
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Stops the service as Ctrl+C or SIGTERM does.</summary>
        public void Dispose()
        {
            Process.Start("kill", "-TERM " + _Service.Id).WaitForExit();
            _Service.WaitForExit(60000);
            Backend.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
