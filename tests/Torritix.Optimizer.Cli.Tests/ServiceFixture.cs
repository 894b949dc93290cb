using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.GalveVex.Sdk.Common;
using Torritix.Optimizer.Service;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Optimizer.Cli.Tests
{
    /// <summary>
    /// Runs the service as its Main does, with its data folder and registry in temporary folders,
    /// and with the test assembly's LorveVan plug-in beside its own plug-ins.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly Agent _Agent;
        private readonly Thread _Thread;

        private static readonly string _RegistryFolder = Path.Combine(Path.GetTempPath(), "CliTests-Registry-" + Guid.NewGuid().ToString("N"));

        static ServiceFixture()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _RegistryFolder);
        }

        public ServiceFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "CliTests-" + Guid.NewGuid().ToString("N"));
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\TorritixOptimizer"))
            {
                key.SetValue("DataFolderName", DataFolder);
            }

            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();

            var config = Service.Program.CreateConfig();
            config.PluginWildcards = new[] { "TorritixOptimizer.exe", typeof(ServiceFixture).Assembly.GetName().Name + ".dll" };
            _Agent = new Agent(config);
            _Thread = new Thread(_Agent.Run);
            _Thread.Start();
            for (int wait = 0; _Agent.PluginManager.FindPluginByType<ServiceBootstrap>(PluginResolution.Started) == null && wait < 600; wait++)
            {
                Thread.Sleep(100);
            }
        }

        public string DataFolder { get; }

        public void Dispose()
        {
            _Agent.Stop();
            _Thread.Join();
            _Agent.Dispose();
            Directory.Delete(DataFolder, true);
            Directory.Delete(_RegistryFolder, true);
        }
    }
}
