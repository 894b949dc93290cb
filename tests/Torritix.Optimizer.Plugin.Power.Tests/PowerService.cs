using System;
using System.IO;
using System.Xml.Linq;
using PlaTelemetryBackend;
using Torritix.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Notification;

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// The service with the Privacy, System power configuration and power-management plugins over
    /// the BIOS stand-ins, started once for the tests, with a registry of this test assembly's own
    /// (the service's registry values are machine-wide). The BIOS stand-in starts with camera,
    /// microphone and safe screen privacy, all off, with safe screen settable.
    /// </summary>
    public sealed class PowerService : IDisposable
    {
        static PowerService()
        {
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "PowerTests-" + Guid.NewGuid().ToString("N")));
        }

        public PowerService()
        {
            Service = new ServiceFixture();
            Backend = new TelemetryBackend(0, Path.Combine(Service.DataFolder, "Backend"));
            Backend.Start();
            var environment = Directory.CreateDirectory(Path.Combine(Service.DataFolder, "TorritixOptimizer", "Environment")).FullName;
            foreach (var shipped in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment"), "*.cfg"))
            {
                var cfg = XDocument.Load(shipped);
                cfg.Root.Element("EndpointUrl").Value = Backend.BaseUrl;
                cfg.Save(Path.Combine(environment, Path.GetFileName(shipped)));
            }
            Service.Start();
            Events = new AgentPluginStorage(AgentInstance.Current).GetEventManager();
        }

        public ServiceFixture Service { get; }

        public TelemetryBackend Backend { get; }

        public IEventManager Events { get; }

        public void Dispose()
        {
            Service.Stop();
            Backend.Dispose();
            Service.Dispose();
        }
    }
}
