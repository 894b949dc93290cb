using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using TelemetryBackend = PlaTelemetryBackend.TelemetryBackend;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Network;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.GalveVex.Sdk.Common;
using Torritix.Optimizer.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NetworkPluginTests
{
    /// <summary>
    /// Runs the service as its Main does, from the test folder, with its registry in a temporary
    /// folder and its data folder named by DataFolderName as an installer sets it. The host has no
    /// Intel connectivity services, so the first activation (network optimization on) stops at the
    /// plugin's own dependency check; the fixture then turns the State setting off, as a user
    /// would, and the next call activates the plugin.
    /// </summary>
    public sealed class NetworkFixture : IDisposable
    {
        private Agent _Agent;
        private Thread _Thread;

        private static readonly string Root = Path.Combine(Path.GetTempPath(), "NetworkTests-" + Guid.NewGuid().ToString("N"));

        static NetworkFixture()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "Registry"));
            Environment.SetEnvironmentVariable("TORRITIX_DEVICES", Directory.CreateDirectory(Path.Combine(Root, "Devices")).FullName);
        }

        /// <summary>Gives the device stand-in a line, as from outside the process.</summary>
        public void Device(string device, string line) => File.AppendAllText(Path.Combine(Root, "Devices", device), line + "\n");

        public NetworkFixture()
        {
            // The data folder's name as an installer sets it: a folder under CommonApplicationData.
            var dataFolderName = Path.GetFileName(Root);
            DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), dataFolderName);
            Backend = new TelemetryBackend(0, Path.Combine(Root, "Backend"));
            Backend.Start();
            var environment = Directory.CreateDirectory(Path.Combine(DataFolder, "TorritixOptimizer", "Environment")).FullName;
            foreach (var shipped in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment"), "*.cfg"))
            {
                var cfg = XDocument.Load(shipped);
                cfg.Root.Element("EndpointUrl").Value = Backend.BaseUrl;
                cfg.Save(Path.Combine(environment, Path.GetFileName(shipped)));
            }

            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\TorritixOptimizer"))
            {
                key.SetValue("DataFolderName", dataFolderName);
            }

            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
            Log.Configure(1);

            // The plugin checks for its SDK at the base folder + "Plugins\IntelConnectApi.dll"; under
            // Mono the test domain's base folder has no trailing separator, so the SDK goes where
            // that path leads.
            string sdk = (AppDomain.CurrentDomain.BaseDirectory + @"Plugins\IntelConnectApi.dll").Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(sdk));
            File.Copy(typeof(IntelConnectApi.IIntelConnect).Assembly.Location, sdk, true);

            Start();
            Settings.SetValue("ITelemetry.State", true);
            FirstState = Network.GetPluginState();
            Settings.SetValue("INetwork.State", false);
            Network.IsDBSCapable();
            ActivatedState = Network.GetPluginState();
        }

        public string DataFolder { get; }

        public TelemetryBackend Backend { get; }

        public string ServiceLog => File.ReadAllText(Path.Combine(DataFolder, "TorritixOptimizer", "Logs", "TorritixOptimizer.log"));

        /// <summary>The plugin's state after the service's first start.</summary>
        public PluginStateInfo FirstState { get; }

        /// <summary>The plugin's state once the State setting is off.</summary>
        public PluginStateInfo ActivatedState { get; }

        public IPluginCommandRouter Router { get; private set; }

        public IEventManager Events { get; private set; }

        public INetwork Network => Router.Get<INetwork>();

        public ISettings Settings => Router.Get<ISettings>();

        public void Start()
        {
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
            Events = new AgentPluginStorage(_Agent).GetEventManager();
        }

        public void Stop()
        {
            _Agent.Stop();
            _Thread.Join();
            _Agent.Dispose();
        }

        public void Dispose()
        {
            Stop();
            Backend.Dispose();
            Directory.Delete(Root, true);
            Directory.Delete(DataFolder, true);
        }
    }
}
