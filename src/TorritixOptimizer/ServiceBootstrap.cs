using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using AgentPluginInfo = Torritix.Client.Framework.Common.AgentPluginInfo;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Dispatcher;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Optimizer.Endpoint;

namespace Torritix.Optimizer.Service
{
    /// <summary>
    /// Starts the optimizer once the framework plugins are started: the event manager, the
    /// scheduler (data folder\Schedule\Scheduler.dat) and the plugin manager, which takes the
    /// framework plugins, loads the plugins Plugins.xml lists from the service's folder and
    /// activates them all. Stopping deactivates them.
    /// </summary>
    [PluginRequires(Id = SettingsPlugin.Id), PluginRequires(Id = ToastPlugin.Id), PluginRequires(Id = ClientAnnunciatorPlugin.Id)]
    public sealed class ServiceBootstrap : IAgentPlugin
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ServiceBootstrap));
        private readonly AgentPluginStorage _Storage;
        private EventScheduler _Scheduler;
        private PluginManager _PluginManager;
        private CommandRouterHost _CommandRouterHost;

        public ServiceBootstrap(IAgent agent)
        {
            _Storage = new AgentPluginStorage(agent);
        }

        /// <summary>The service's own command router, which calls the plugins in-process.</summary>
        public IPluginCommandRouter CommandRouter { get; private set; }

        public AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo { PluginName = nameof(ServiceBootstrap), PluginGuid = new Guid("{A3C1F0D2-5B6E-4F87-9D20-1E4B7C6A8F35}"), PluginVersion = "1.0", PluginEnabled = true };
        }

        public void OnStartPlugin()
        {
            _Storage.SetEventManager(new EventManager());
            _Scheduler = new EventScheduler(Path.Combine(ApplicationData.LocalFolder, "Schedule", "Scheduler.dat"));
            _Storage.SetScheduler(_Scheduler);
            // The LorveVan library's start: its settings file (OOBE completion), the installed
            // app-config package expanded before the plugins read it, the package's regular
            // update, and the wait for Windows setup to end.
            LorveVan.ConfigurationManager.ConfigureSettingsFile();
            LorveVan.ConfigurationManager.Initialize();
            LorveVan.ConfigurationManager.SetupAutoUpdate(_Scheduler);
            Task.Run(() =>
            {
                try
                {
                    LorveVan.OobeCheck.WaitForOobeToComplete();
                }
                catch (Exception e)
                {
                    _Logger.Warn("The OOBE state is unknown", e);
                }
            });
            // The environment add-on ships beside the plugins; loaded before they are created, it
            // reaches those that do not reference it, the first of them (Telemetry) too.
            try
            {
                Assembly.Load("Torritix.Optimizer.Environment");
            }
            catch (FileNotFoundException e)
            {
                _Logger.Warn("The plugins' environment add-on is not installed", e);
            }

            _PluginManager = new PluginManager(Path.Combine(ApplicationData.InstallFolder, "Plugins.xml"), ApplicationData.InstallFolder);
            _Storage.SetPluginManager(_PluginManager);
            CommandRouter = new PluginCommandRouter(_Storage, null);
            _PluginManager.Create(_Storage);
            _PluginManager.ActivatePlugins();
            _CommandRouterHost = CommandRouterHost.Open(TorritixOptimizerCommandRouterId.System, _Storage);
            _Scheduler.Start();
            _Logger.Info("The optimizer service is started");
        }

        public void OnStopPlugin()
        {
            _CommandRouterHost?.Dispose();
            foreach (var plugin in _Storage.FindPluginsByType(typeof(IContract)))
            {
                try
                {
                    _PluginManager.TryDeactivatePlugin(plugin.GetImplementedContract(), out _);
                }
                catch (Exception e)
                {
                    _Logger.Warn("OnStopPlugin: " + plugin.GetType().Name + " is not deactivated", e);
                }
            }

            _PluginManager.Dispose();
            _Scheduler.Dispose();
        }
    }
}
