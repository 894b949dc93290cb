using System;
using System.Collections.Generic;
using AgentPluginInfo = Torritix.Client.Framework.Common.AgentPluginInfo;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Enterprise.Client.Framework.Scheduler;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// The plugin side of the host: the agent starts and stops it, the plugin manager activates
    /// and deactivates it, the event manager notifies it, and other plugins call its contract.
    /// Start builds the settings and configuration handlers and the add-ons, then runs OnStart;
    /// activation leaves the plugin Inactive unless OnActivate sets another state. An exception
    /// from OnStart, OnActivate or OnDeactivate leaves it Failed.
    /// </summary>
    public abstract class PluginPrinciple : IAgentPlugin, IContract, IManagedPlugin, IPluginNotificationHandler
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginPrinciple));
        private readonly object _StateSync = new object();
        private readonly List<PluginAddon> _Addons = new List<PluginAddon>();
        private readonly PluginSettingsAggregator _PluginSettings;
        private PluginStateInfo _PluginStateInfo = new PluginStateInfo(PluginState.Initial);
        private IConfigurationHandler _ConfigurationHandler;
        private IPluginCommandRouter _CommandRouter;
        private IPluginScheduler _Scheduler;
        private NotifyingActivationMode _NotifyingActivationMode;

        internal PluginPrinciple(IAgent agent, Type contractType)
        {
            ContractType = contractType;
            PluginStorage = new AgentPluginStorage(agent);
            Storage = new Storage(PluginStorage);
            _PluginSettings = new PluginSettingsAggregator(this);
        }

        public event PluginStateChangedEventHandler PluginStateChanged;

        /// <summary>The contract the plugin implements.</summary>
        public Type ContractType { get; }

        /// <summary>The contract name without its leading I ("Gains").</summary>
        public string PluginName => ContractType.Name.Substring(1);

        public string SettingsRootName => ContractType.Name;

        public Storage Storage { get; }

        public IPluginCommandRouter CommandRouter => _CommandRouter ?? (_CommandRouter = new PluginCommandRouter(PluginStorage, ContractType));

        /// <summary>The host's scheduler, seen as this plugin's events only.</summary>
        public IPluginScheduler Scheduler => _Scheduler ?? (_Scheduler = CreateScheduler(PluginStorage.GetScheduler()));

        public IPluginSettingsWirable PluginSettings => _PluginSettings;

        public PluginStateInfo PluginStateInfo
        {
            get { return _PluginStateInfo; }
            set
            {
                PluginStateInfo from;
                lock (_StateSync)
                {
                    from = _PluginStateInfo;
                    _PluginStateInfo = value;
                }

                if (from != value)
                {
                    var e = new PluginStateChangedEventArgs(from, value);
                    foreach (var addon in _Addons)
                    {
                        Run(addon.OnPluginStateChanged, e, addon);
                    }

                    PluginStateChanged?.Invoke(this, e);
                }
            }
        }

        [Obsolete("This property will be removed soon. Please use PluginStateInfo instead.")]
        public PluginState PluginState
        {
            get { return PluginStateInfo.State; }
            set { PluginStateInfo = new PluginStateInfo(value); }
        }

        internal IPluginStorage PluginStorage { get; }

        internal ISettingsLocalization SettingsLocalization { get; private set; }

        public abstract AgentPluginInfo GetAgentPluginInfo();

        void IAgentPlugin.OnStartPlugin()
        {
            try
            {
                foreach (var provider in PluginAddonProvider.Find(GetType().Assembly))
                {
                    _Addons.Add(provider.Create(this));
                }

                SettingsLocalization = CreateSettingsLocalization();
                foreach (var handler in CreateSettingsHandler() ?? new SettingsRequestHandler[0])
                {
                    _PluginSettings.AddHandler(handler);
                }

                _ConfigurationHandler = CreateConfigurationHandler();
                _ConfigurationHandler?.OnCreate(SettingsRootName);
                foreach (var addon in _Addons)
                {
                    Run(addon.OnStart, addon);
                }

                OnStart();
            }
            catch (Exception e)
            {
                PluginStateInfo = new PluginStateInfo(PluginState.Failed, "OnStart failed: " + e.Message);
                throw;
            }
        }

        void IAgentPlugin.OnStopPlugin()
        {
            DisableNotifying();
            foreach (var addon in _Addons)
            {
                Run(addon.OnStop, addon);
            }

            OnStop();
            _ConfigurationHandler?.OnDispose();
            _Scheduler?.Dispose();
        }

        public void OnActivatePlugin()
        {
            Change(PluginState.Activating, PluginStateInfo.Inactive, OnActivate, addon => addon.OnActivate);
        }

        public void OnDeactivatePlugin()
        {
            Change(PluginState.Deactivating, new PluginStateInfo(PluginState.Initial), OnDeactivate, addon => addon.OnDeactivate);
        }

        void IContract.OnUserAction(ActionInfo actionInfo)
        {
            OnUserAction(actionInfo);
        }

        PluginStateInfo IContract.GetPluginState()
        {
            return PluginStateInfo;
        }

        /// <summary>
        /// A plugin that is not activated takes the event only when its activation mode lets the
        /// event activate it.
        /// </summary>
        void IPluginNotificationHandler.OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            var state = PluginStateInfo.State;
            if (state != PluginState.Inactive && state != PluginState.Active
                && (_NotifyingActivationMode != NotifyingActivationMode.Activate || !PluginStorage.TryActivatePlugin(ContractType, out _)))
            {
                return;
            }

            OnNotification(eventId, source, eventType, args);
        }

        /// <summary>
        /// Registers the plugin with the event manager: NotifyIncluding and NotifyExcluding name
        /// the events, anything else gets them all.
        /// </summary>
        protected void EnableNotifying(NotifyingActivationMode activationMode, NotifyingMode notifyingMode)
        {
            _NotifyingActivationMode = activationMode;
            var eventManager = PluginStorage.GetEventManager();
            switch (notifyingMode)
            {
                case NotifyIncluding including:
                    eventManager.RegisterIncluding(this, including.EventIdList);
                    break;
                case NotifyExcluding excluding:
                    eventManager.RegisterExcluding(this, excluding.EventIdList);
                    break;
                default:
                    eventManager.RegisterAlways(this);
                    break;
            }
        }

        protected void DisableNotifying()
        {
            PluginStorage.GetEventManager()?.Unregister(this);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }

        protected virtual void OnUserAction(ActionInfo actionInfo)
        {
        }

        protected virtual void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
        }

        /// <summary>Called once at start: the handlers of the plugin's settings.</summary>
        protected virtual SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[0];
        }

        /// <summary>Called once at start: the handler of the plugin's configuration, or null.</summary>
        protected virtual IConfigurationHandler CreateConfigurationHandler()
        {
            return null;
        }

        /// <summary>Called once at start: the localized texts of the settings, or null.</summary>
        protected virtual ISettingsLocalization CreateSettingsLocalization()
        {
            return null;
        }

        internal abstract IPluginScheduler CreateScheduler(Obviria.Scheduler.IScheduler scheduler);

        /// <summary>
        /// Sets the passing state, runs the add-ons and the plugin, and then the end state unless
        /// the plugin set another one.
        /// </summary>
        private void Change(PluginState passing, PluginStateInfo end, Action action, Func<PluginAddon, Action> addonAction)
        {
            PluginStateInfo = new PluginStateInfo(passing);
            try
            {
                foreach (var addon in _Addons)
                {
                    Run(addonAction(addon), addon);
                }

                action();
            }
            catch (Exception e)
            {
                _Logger.Error(SettingsRootName + ": " + passing + " failed", e);
                PluginStateInfo = new PluginStateInfo(PluginState.Failed, passing + " failed: " + e.Message);
                return;
            }

            if (PluginStateInfo.State == passing)
            {
                PluginStateInfo = end;
            }
        }

        /// <summary>An add-on that fails is logged; the plugin goes on.</summary>
        private void Run(Action action, PluginAddon addon)
        {
            Run(_ => action(), (object)null, addon);
        }

        private void Run<TArgs>(Action<TArgs> action, TArgs args, PluginAddon addon)
        {
            try
            {
                action(args);
            }
            catch (Exception e)
            {
                _Logger.Error(SettingsRootName + ": add-on " + addon.GetType().Name + " failed", e);
            }
        }
    }

    /// <summary>
    /// Base of every optimizer plugin T, which carries one PluginInfo attribute and implements one
    /// contract; the agent creates it through its (IAgent) constructor.
    /// </summary>
    public abstract class Plugin<T> : PluginPrinciple
        where T : Plugin<T>
    {
        /// <summary>The plugin last created.</summary>
        public static T Instance { get; private set; }

        protected Plugin(IAgent agent)
            : base(agent, PluginMetadata<T>.ContractType)
        {
            Instance = (T)this;
        }

        public override AgentPluginInfo GetAgentPluginInfo()
        {
            return new AgentPluginInfo
            {
                PluginName = PluginMetadata<T>.Name,
                PluginGuid = Guid.Parse(PluginMetadata<T>.Id),
                PluginVersion = PluginMetadata<T>.Version,
                PluginDescription = PluginMetadata<T>.Description,
                PluginEnabled = true
            };
        }

        internal override IPluginScheduler CreateScheduler(Obviria.Scheduler.IScheduler scheduler)
        {
            return new PluginScheduler<T>(scheduler, true);
        }
    }
}
