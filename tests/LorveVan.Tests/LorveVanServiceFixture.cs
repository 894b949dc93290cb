using System;
using System.IO;
using Microsoft.Win32;
using Torritix.Enterprise.Client.Framework;
using Torritix.Optimizer.Service.Tests;

namespace LorveVan.Tests
{
    /// <summary>
    /// Runs the service as its Main does (the service tests' fixture), with a registry of its own.
    /// The start lays the service's Environment folder (the AppConfig files as the package expands
    /// them) into the data folder, as the README's start does.
    /// </summary>
    public sealed class LorveVanServiceFixture : IDisposable
    {
        private const string ProductKey = @"SOFTWARE\Torritix\TorritixOptimizer";
        private readonly ServiceFixture _Service;

        private static readonly string RegistryFolder = Path.Combine(Path.GetTempPath(), "LorveVanTests-registry-" + Guid.NewGuid().ToString("N"));

        static LorveVanServiceFixture()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryFolder);
        }

        public LorveVanServiceFixture()
        {
            _Service = new ServiceFixture();
            using (var key = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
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
        }

        public string DataFolder => _Service.DataFolder;

        private string LocalFolder => Path.Combine(DataFolder, "TorritixOptimizer");

        public IPluginCommandRouter CommandRouter => _Service.CommandRouter;

        /// <summary>What Windows setup leaves in the LorveVan library's settings file.</summary>
        public void WriteOobeCompleteDateTime(DateTime time)
        {
            Directory.CreateDirectory(LocalFolder);
            File.WriteAllText(Path.Combine(LocalFolder, "Configuration.cfg"),
                $"<Configuration><OOBECompleteDateTime>{time:o}</OOBECompleteDateTime></Configuration>");
        }

        public void Start() => _Service.Start();

        public void Stop() => _Service.Stop();

        public void Dispose()
        {
            _Service.Dispose();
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
