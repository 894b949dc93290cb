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

namespace Torritix.Optimizer.Plugin.Analytics.Tests
{
    /// <summary>
    /// Runs the service as its Main does, with the Analytics and DtpAdapter plugins beside it, its
    /// data folder and registry in temporary folders.
    /// </summary>
    public sealed class AnalyticsService : IDisposable
    {
        private readonly Agent _Agent;
        private readonly Thread _Thread;

        static AnalyticsService()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "AnalyticsTestsRegistry-" + Guid.NewGuid().ToString("N")));
        }

        public AnalyticsService()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "AnalyticsTests-" + Guid.NewGuid().ToString("N"));
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\TorritixOptimizer"))
            {
                key.SetValue("DataFolderName", DataFolder);
            }

            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
            Log.Configure(1);

            _Agent = new Agent(Program.CreateConfig());
            _Thread = new Thread(_Agent.Run);
            _Thread.Start();
            ServiceBootstrap bootstrap = null;
            WaitUntil(() => (bootstrap = _Agent.PluginManager.FindPluginByType<ServiceBootstrap>(PluginResolution.Started)) != null);
            CommandRouter = bootstrap.CommandRouter;
        }

        public string DataFolder { get; }

        public IPluginCommandRouter CommandRouter { get; }

        public static void WaitUntil(Func<bool> condition)
        {
            for (int wait = 0; !condition() && wait < 300; wait++)
            {
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            _Agent.Stop();
            _Thread.Join();
            _Agent.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }
}
