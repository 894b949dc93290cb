using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework;
using Torritix.GalveVex.Sdk.Common;
using Torritix.Optimizer.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// Runs the service as its Main does, from the test folder, with its data folder in a temporary
    /// folder (the DataFolderName registry value the service reads) and the device stand-ins'
    /// folder (TORRITIX_DEVICES) in it.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private const string ProductKey = @"SOFTWARE\Torritix\TorritixOptimizer";
        private Agent _Agent;
        private Thread _Thread;

        public ServiceFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "OptimizerTests-" + Guid.NewGuid().ToString("N"));
            System.Environment.SetEnvironmentVariable("TORRITIX_DEVICES", Directory.CreateDirectory(Path.Combine(DataFolder, "Devices")).FullName);
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.SetValue("DataFolderName", DataFolder);
            }

            // What the README's certmgr command does.
            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
            Log.Configure(1);
        }

        public string DataFolder { get; }

        public string ServiceLog => File.ReadAllText(Path.Combine(DataFolder, "TorritixOptimizer", "Logs", "TorritixOptimizer.log"));

        public IPluginCommandRouter CommandRouter { get; private set; }

        /// <summary>Gives the device stand-in a line, as from outside the process.</summary>
        public void Device(string device, string line) => File.AppendAllText(Path.Combine(DataFolder, "Devices", device), line + "\n");

        /// <summary>Starts the service and waits until its bootstrap has activated the plugins.</summary>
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

            CommandRouter = bootstrap.CommandRouter;
        }

        public void Stop()
        {
            _Agent.Stop();
            _Thread.Join();
            _Agent.Dispose();
        }

        public void Dispose()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.DeleteValue("DataFolderName", false);
            }

            // A plugin's own task, such as the touchpad's telemetry of a meeting, may still write
            // into the data folder just after the service stopped: the deletion waits for it.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    Directory.Delete(DataFolder, true);
                    return;
                }
                catch (IOException) when (attempt < 20)
                {
                    Thread.Sleep(250);
                }
            }
        }
    }
}
