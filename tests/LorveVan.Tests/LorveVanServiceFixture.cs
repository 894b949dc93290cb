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

namespace LorveVan.Tests
{
    /// <summary>
    /// Runs the service as its Main does, with a registry and a data folder of its own. The start
    /// lays the service's Environment folder (the AppConfig files as the package expands them)
    /// into the data folder, as the README's start does.
    /// </summary>
    public sealed class LorveVanServiceFixture : IDisposable
    {
        private const string ProductKey = @"SOFTWARE\Torritix\TorritixOptimizer";
        private Agent _Agent;
        private Thread _Thread;

        private static readonly string RegistryFolder = Path.Combine(Path.GetTempPath(), "LorveVanTests-registry-" + Guid.NewGuid().ToString("N"));

        static LorveVanServiceFixture()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryFolder);
        }

        public LorveVanServiceFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "LorveVanTests-" + Guid.NewGuid().ToString("N"));
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                key.SetValue("DataFolderName", DataFolder);
                key.SetValue("SilentInstall", "True");
                using (var policy = key.CreateSubKey("ConfigPolicy"))
                using (var features = key.CreateSubKey("Features"))
                {
                    policy.SetValue("HeadlessMode", "True");
                    features.SetValue("Audio", "Selected");
                    features.SetValue("Power", "False");
                }
            }

            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Environment"), Path.Combine(LocalFolder, "Environment"));
            File.WriteAllText(Path.Combine(LocalFolder, "Environment", "AppConfig", "Extracted", "BetaFeatures.cfg"),
                "<BetaFeatures><FeatureList><Item>ILorveVan.Suggestions</Item><Item>ILorveVan.StickyBanners</Item></FeatureList></BetaFeatures>");
            WriteOobeCompleteDateTime(DateTime.Now.AddHours(-1));

            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
            Log.Configure(1);
        }

        public string DataFolder { get; }

        private string LocalFolder => Path.Combine(DataFolder, "TorritixOptimizer");

        public IPluginCommandRouter CommandRouter { get; private set; }

        /// <summary>What Windows setup leaves in the LorveVan library's settings file.</summary>
        public void WriteOobeCompleteDateTime(DateTime time)
        {
            Directory.CreateDirectory(LocalFolder);
            File.WriteAllText(Path.Combine(LocalFolder, "Configuration.cfg"),
                $"<Configuration><OOBECompleteDateTime>{time:o}</OOBECompleteDateTime></Configuration>");
        }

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
            Directory.Delete(DataFolder, true);
            Directory.Delete(RegistryFolder, true);
        }

        private static void CopyFolder(string source, string target)
        {
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var copy = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
        }
    }
}
