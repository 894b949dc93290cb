using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.Win32;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.DiscreteGraphics;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.GalveVex.Sdk.Common;
using Torritix.Optimizer.Service;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.Optimizer.Plugin.AppPerformance.Tests
{
    /// <summary>
    /// Runs the service as its Main does, with the AppPerformance plugin and this assembly's
    /// plugins beside it, its data folder and registry in temporary folders. The profiles in
    /// Profiles are laid into the plugin's data folder first, as the installer does.
    /// </summary>
    public sealed class AppPerformanceService : IDisposable
    {
        private readonly Agent _Agent;
        private readonly Thread _Thread;

        static AppPerformanceService()
        {
            System.Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "AppPerformanceTestsRegistry-" + Guid.NewGuid().ToString("N")));
        }

        public AppPerformanceService()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "AppPerformanceTests-" + Guid.NewGuid().ToString("N"));
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\TorritixOptimizer"))
            {
                key.SetValue("DataFolderName", DataFolder);
            }

            ProfileFolder = Directory.CreateDirectory(Path.Combine(DataFolder, "TorritixOptimizer", "AppPerformance", "Profiles")).FullName;
            foreach (var profile in AppPerformanceTests.Profiles)
            {
                AppPerformanceTests.Save(profile, ProfileFolder);
            }

            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
            Torritix.Enterprise.Client.Framework.Log.Configure(1);

            var config = Program.CreateConfig();
            config.PluginWildcards = config.PluginWildcards.Concat(new[] { Path.GetFileName(typeof(AppPerformanceService).Assembly.Location) }).ToArray();
            _Agent = new Agent(config);
            _Thread = new Thread(_Agent.Run);
            _Thread.Start();
            ServiceBootstrap bootstrap = null;
            WaitUntil(() => (bootstrap = _Agent.PluginManager.FindPluginByType<ServiceBootstrap>(PluginResolution.Started)) != null);
            CommandRouter = bootstrap.CommandRouter;

            // State on needs the process monitoring (WMI): with it off the plugin activates.
            CommandRouter.Get<ISettings>().SetValue("IAppPerformance.State", false);
        }

        public string DataFolder { get; }

        public string ProfileFolder { get; }

        public string Log => File.ReadAllText(Path.Combine(DataFolder, "TorritixOptimizer", "Logs", "TorritixOptimizer.log"));

        public IPluginCommandRouter CommandRouter { get; }

        /// <summary>Waits up to 30 s for the condition.</summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            for (int wait = 0; !condition() && wait < 300; wait++)
            {
                Thread.Sleep(100);
            }

            return condition();
        }

        public void Dispose()
        {
            _Agent.Stop();
            _Thread.Join();
            _Agent.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }

    /// <summary>
    /// Stands for another plugin of the product: it holds the named settings (Settings.Name) in
    /// Values, which the tests read and preset.
    /// </summary>
    public abstract class SettingsHolder<T> : Plugin<T> where T : SettingsHolder<T>
    {
        public static readonly ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        protected SettingsHolder(IAgent agent)
            : base(agent)
        {
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new ProxySettingsHandler(Values.Keys.Select(name => new ProxySettingsItem(new SettingsName("Settings." + name),
                    value => { Values[name] = value.ToString(); return SettingsChangeResult.Success(); }, () => Values[name], new SettingsMetadata(name, null))).ToArray())
            };
        }
    }

    [PluginInfo("6B0E6C1A-27F4-4A53-9D0B-1F6C2E9A7D11", "DiscreteGraphics")]
    public sealed class DiscreteGraphicsPlugin : SettingsHolder<DiscreteGraphicsPlugin>, IDiscreteGraphics
    {
        static DiscreteGraphicsPlugin()
        {
            Values["NvidiaVSync"] = "Adaptive";
            Values["AtiVSync"] = "ON";
        }

        public DiscreteGraphicsPlugin(IAgent agent)
            : base(agent)
        {
        }
    }

    [PluginInfo("2E8D4B7C-93A1-4F0E-B6D2-7C5A1E3F9B42", "PowerManager")]
    public sealed class PowerManagerPlugin : SettingsHolder<PowerManagerPlugin>, IPowerManager
    {
        static PowerManagerPlugin()
        {
            Values["EPP"] = "Efficiency10";
        }

        public PowerManagerPlugin(IAgent agent)
            : base(agent)
        {
        }

        public Guid GetPowerPlanGuidByName(string powerPlanName) => Guid.Empty;
    }
}
