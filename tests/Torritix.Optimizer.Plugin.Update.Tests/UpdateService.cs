using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Microsoft.Win32;
using PlaTelemetryBackend;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Update;

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// The service with the Update plugin, whose configuration points at the update server
    /// stand-in (serving a copy of the signed manifest and package) and Telemetry at the backend
    /// stand-in. The registry is this test assembly's own, with the policy key made before LorveVan
    /// opens it. Ready once the product's first check (60 s after the registration) has answered.
    /// </summary>
    public class UpdateService : IDisposable
    {
        static UpdateService()
        {
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "UpdateTests-" + Guid.NewGuid().ToString("N")));
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\TorritixOptimizer\ConfigPolicy").Dispose();
        }

        public UpdateService() : this(false)
        {
        }

        protected UpdateService(bool headless)
        {
            Service = new ServiceFixture();
            ServerFolder = Directory.CreateDirectory(Path.Combine(Service.DataFolder, "Server")).FullName;
            foreach (var file in new[] { "Torritix.Optimizer.UpdatePluginManifest.dll", "TorritixOptimizerSetup.exe" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(ServerFolder, file));
            }
            Server = new UpdateServer.UpdateServer(0, ServerFolder);
            Server.Start();
            Backend = new TelemetryBackend(0, Path.Combine(Service.DataFolder, "Backend"));
            Backend.Start();
            var environment = Directory.CreateDirectory(Path.Combine(Service.DataFolder, "TorritixOptimizer", "Environment")).FullName;
            foreach (var shipped in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment"), "*.cfg"))
            {
                var cfg = XDocument.Load(shipped);
                cfg.Root.Element("EndpointUrl").Value = Backend.BaseUrl;
                cfg.Save(Path.Combine(environment, Path.GetFileName(shipped)));
            }
            new XDocument(new XElement("Configuration", new XElement("UpdateUrl", Server.BaseUrl + "Optimizer/Update"))).Save(Path.Combine(environment, "UpdateConfig.cfg"));

            Headless(headless);
            Service.Start();
            Service.CommandRouter.Get<ISettings>().SetValue("ITelemetry.State", true);
            if (!headless)
            {
                Until(() => Service.CommandRouter.Get<IUpdate>().IsUpdateAvailable(), 90);
            }
        }

        public ServiceFixture Service { get; }

        public string ServerFolder { get; }

        public UpdateServer.UpdateServer Server { get; }

        public TelemetryBackend Backend { get; }

        /// <summary>
        /// Sets or removes the headless policy (HeadlessMode=Done) through LorveVan's own handle of
        /// the policy key: a Mono registry handle keeps the values it opened with.
        /// </summary>
        private static void Headless(bool on)
        {
            var policy = (RegistryKey)typeof(LorveVan.ConfigurationManager).GetField("_ConfigPolicyRegistryKey", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (on)
            {
                policy.SetValue("HeadlessMode", "Done");
            }
            else
            {
                policy.DeleteValue("HeadlessMode", false);
            }
        }

        /// <summary>Waits until the condition holds; false when it did not within the seconds.</summary>
        public static bool Until(Func<bool> condition, int seconds)
        {
            for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition(); Thread.Sleep(200))
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Whether the backend got DO-Update with the status (a name of the status or of the error).</summary>
        public bool Sent(string status) => Backend.WaitFor(received => (string)received.Body["Tag"] == "DO-Update" && received.Body["Pairs"].Any(pair => (string)pair["Key"] == "DOSU-Status" && (string)pair["Value"] == status), TimeSpan.FromSeconds(30)) != null;

        public void Dispose()
        {
            Service.Stop();
            Headless(false);
            Server.Dispose();
            Backend.Dispose();
            Service.Dispose();
        }
    }

    /// <summary>The service started with the headless policy.</summary>
    public sealed class HeadlessUpdateService : UpdateService
    {
        public HeadlessUpdateService() : base(true)
        {
        }
    }
}
