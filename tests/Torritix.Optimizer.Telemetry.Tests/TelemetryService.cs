using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using TelemetryBackend = PlaTelemetryBackend.TelemetryBackend;
using Received = PlaTelemetryBackend.Received;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.GalveVex.Sdk.Common;
using Torritix.Optimizer.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Optimizer.Telemetry.Tests
{
    /// <summary>
    /// The telemetry backend stand-in and the service started as its Main does, from the test
    /// folder, over a data folder laid as the installer would: the shipped .cfg files pointing at
    /// the backend, the installer's registry values and an applied app config naming the product.
    /// </summary>
    public sealed class TelemetryService : IDisposable
    {
        private const string ProductKey = @"SOFTWARE\Torritix\TorritixOptimizer";

        /// <summary>
        /// One registry and one data folder for the process (LorveVan keeps the first data folder it
        /// sees), laid anew by each run; each service gets the data folder emptied but for the log.
        /// Mono writes the registry out at exit, so the folder is removed at the next run.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "TorritixTelemetryTests");
        private static readonly string DataFolder = Path.Combine(Root, "Data");
        private readonly Agent _Agent;
        private readonly Thread _Thread;
        private readonly long _LogStart;

        static TelemetryService()
        {
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "Registry"));
            Registry.LocalMachine.CreateSubKey(ProductKey).SetValue("DataFolderName", DataFolder);

            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
            Log.Configure(1);
        }

        /// <param name="telemetryConsent">The admin's TelemetryConsent policy, none when null.</param>
        /// <param name="privilegedTag">A tag Telemetry.cfg lists as privileged.</param>
        public TelemetryService(string telemetryConsent = null, string privilegedTag = null)
        {
            var local = Path.Combine(DataFolder, "TorritixOptimizer");
            foreach (var entry in Directory.Exists(local) ? Directory.GetFileSystemEntries(local) : new string[0])
            {
                if (Path.GetFileName(entry) != "Logs")
                {
                    if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
                }
            }

            Backend = new TelemetryBackend(0, Path.Combine(Root, "Backend-" + Guid.NewGuid().ToString("N")));
            Backend.Start();
            var environment = Directory.CreateDirectory(Path.Combine(local, "Environment")).FullName;
            foreach (var shipped in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment"), "*.cfg"))
            {
                var cfg = XDocument.Load(shipped);
                cfg.Root.Element("EndpointUrl").Value = Backend.BaseUrl;
                if (privilegedTag != null && Path.GetFileName(shipped) == "Telemetry.cfg")
                {
                    cfg.Root.Add(new XElement("PrivilegedEventTags", new XElement("Item", privilegedTag)));
                }
                cfg.Save(Path.Combine(environment, Path.GetFileName(shipped)));
            }
            var current = Directory.CreateDirectory(Path.Combine(environment, "AppConfig", "Current")).FullName;
            new XElement("Metadata", new XElement("ProductId", "TorritixOptimizer"), new XElement("Checksum", "00"), new XElement("Timestamp", "1")).Save(Path.Combine(current, "Metadata.xml"));

            // The installer's values. The keys stay open: under Mono, closing a key also closes the
            // handles LorveVan keeps open on it.
            var key = Registry.LocalMachine.CreateSubKey(ProductKey);
            key.SetValue("InstallDateTime", "2026-01-01 09:30:00");
            key.SetValue("UpdateDateTime", "2026-01-01 09:30:00");
            key.CreateSubKey("Features").SetValue("Audio", "Selected");
            key.CreateSubKey("Features").SetValue("Network", "Selected");
            var policy = key.CreateSubKey("ConfigPolicy");
            if (telemetryConsent == null) policy.DeleteValue("TelemetryConsent", false); else policy.SetValue("TelemetryConsent", telemetryConsent);

            _LogStart = File.Exists(LogFile) ? new FileInfo(LogFile).Length : 0;
            _Agent = new Agent(Program.CreateConfig());
            _Thread = new Thread(_Agent.Run);
            _Thread.Start();
            ServiceBootstrap bootstrap = null;
            for (int wait = 0; bootstrap == null && wait < 600; wait++)
            {
                Thread.Sleep(100);
                bootstrap = _Agent.PluginManager.FindPluginByType<ServiceBootstrap>(PluginResolution.Started);
            }
            Router = bootstrap.CommandRouter;
        }

        public TelemetryBackend Backend { get; }

        public IPluginCommandRouter Router { get; }

        private static string LogFile => Path.Combine(DataFolder, "TorritixOptimizer", "Logs", "TorritixOptimizer.log");

        /// <summary>
        /// What the service logged since this start.
        /// </summary>
        public string ServiceLog
        {
            get
            {
                using (var stream = new FileStream(LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var reader = new StreamReader(stream))
                {
                    stream.Position = _LogStart;
                    return reader.ReadToEnd();
                }
            }
        }

        public Received Event(string kind, string tag = null)
        {
            return Backend.WaitFor(received => received.Path == "v1/events" && (string)received.Body["Kind"] == kind && (tag == null || (string)received.Body["Tag"] == tag), TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// The lock Monitor may have put on the state is kept in memory; it goes as a restart of
        /// the process would drop it.
        /// </summary>
        public void Dispose()
        {
            Router.Get<ISettings>().SetMetadata("ITelemetry.State", new SettingsBaseItemMetadata(isLocked: false));
            _Agent.Stop();
            _Thread.Join();
            _Agent.Dispose();
            Backend.Dispose();
        }
    }
}
