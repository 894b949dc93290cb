/*
 * Plugin add-on that watches a registry key tree for changes to a DebugMode value, reconfigures
 * logging when that value changes, and forwards settings activity to telemetry and to connected
 * clients. On start it builds a WMI registry watcher, applies DebugMode once, and starts the
 * watcher; each registry event repeats the read and the restart. Settings value changes become
 * DO-SettingChange telemetry events, and changes made through the onboarding wizard wait in a
 * static queue until the wizard sets Telemetry State, which either flushes or clears that queue.
 * Plugin failures become DO-PluginFailure events, sent after the plugin manager's creation task
 * completes, and metadata changes are relayed to clients through the annunciator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Request;
using LorveVan;
using System.ComponentModel;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Optimizer.Environment
{
    /// <summary>
    /// Plugin for provide client environment information
    /// </summary>
    internal sealed class PluginEnvironment : PluginAddon
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginEnvironment));
        /// <summary>
        /// Resolved once in OnActivate and shared by all instances; metadata changes are not
        /// relayed while it is null.
        /// </summary>
        internal static IClientAnnunciator _clientAnnunciator;
        /// <summary>
        /// Compared with the requesting client's name so that metadata changes made by that client
        /// are not echoed back to it.
        /// </summary>
        public static readonly string DOGUIClientName = "delloptimizer";
        /// <summary>
        /// WQL prefix; OnStart appends KeyQueryPath, quoted and with its backslashes escaped, to
        /// complete the query.
        /// </summary>
        private const string Query = "SELECT * FROM RegistryTreeChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND RootPath=";
        private const string KeyQueryPath = @"SOFTWARE\TORRITIX\TorritixOptimizer\Logs";
        /// <summary>
        /// Per-instance queue of failure events waiting on the plugin manager's creation task; each
        /// continuation dequeues one event.
        /// </summary>
        private readonly Queue<TelemetryPluginStateChangedEvent> _TelemetryEventQueue;
        /// <summary>
        /// Static, so one watcher serves every instance; OnStart only creates it while it is still
        /// null.
        /// </summary>
        private static ManagementEventWatcher _Watcher;
        /// <summary>
        /// Last DebugMode value applied. It starts at 0, so reading 0 from the registry causes no
        /// reconfiguration.
        /// </summary>
        private static int _DebugMode = 0;
        /// <summary>
        /// Static queue for settings changes made through the onboarding wizard, held until its
        /// Telemetry State change decides whether they are sent or dropped.
        /// </summary>
        private static Queue<TelemetrySettingsValueChangeEvent> _TelemetrySettingsValueChangeEventQueue = new Queue<TelemetrySettingsValueChangeEvent>();

        public PluginEnvironment(PluginPrinciple boundPlugin)
            : base(boundPlugin)
        {
            _TelemetryEventQueue = new Queue<TelemetryPluginStateChangedEvent>();
        }

        protected override void OnActivate()
        {
            PluginSettings.ValueChangeDiagnostic += PluginSettings_ValueChangeDiagnostic;
            // The handler is removed before it is added, so activating again does not attach it
            // twice.
            PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;
            PluginSettings.MetadataChanged += PluginSettings_MetadataChanged;

            if (_clientAnnunciator == null)
            {
                _clientAnnunciator = CommandRouter.Get<IClientAnnunciator>();
            }
        }

        protected override void OnStart()
        {
            // The WQL string literal needs each backslash doubled, so SOFTWARE\TORRITIX\...
            // becomes SOFTWARE\\TORRITIX\\... inside the quoted RootPath.
            string query = Query + "'" + KeyQueryPath.Replace("\\", "\\\\") + "'"; 
            // Created only on the first start; later starts reuse this watcher and its single
            // EventArrived handler.
            if (_Watcher == null)
            {
                _Watcher = new ManagementEventWatcher(query);
                _Watcher.EventArrived += new EventArrivedEventHandler(Watcher_EventArrived);
            }

            // DebugMode is applied before the watcher starts, so the current value takes effect
            // even if no registry event ever arrives.
            ResetDebugMode();
            RestartWatcher();
        }

        private static void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            // Any change under the key tree causes a re-read; ResetDebugMode returns early when
            // the value is unchanged, so an unrelated change only restarts the watcher.
            ResetDebugMode();
            RestartWatcher();
        }

        private static void RestartWatcher()
        {
            try
            {
                // If the key is missing, the watcher is stopped, the key is created with DebugMode
                // set to 0, and the watcher is started again below. Any failure, including one
                // from the registry calls, is logged rather than thrown.
                if (!Storage.Registry.KeyExists(@"HKEY_LOCAL_MACHINE\" + KeyQueryPath))
                {
                    _Watcher.Stop();
                    Storage.Registry.CreateKey(@"HKEY_LOCAL_MACHINE\" + KeyQueryPath);
                    Storage.Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + KeyQueryPath + @"\DebugMode", 0, RegistryValueKind.DWord);
                }
                _Watcher.Start();
                _Logger.Info("RegestryEvent watcher started");
            }
            catch (Exception ex)
            {
                _Logger.Error("_Watcher: Failed to restart RegestryEvent watcher ", ex);
            }
        }

        private static void ResetDebugMode()
        {
            // A missing value reads as 0. For example, a value of 1 while _DebugMode is 0
            // reconfigures logging with 1, and a later event that still reads 1 returns early.
            int newValue = Convert.ToInt32(Storage.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + KeyQueryPath + @"\DebugMode", 0));
            if (newValue == _DebugMode)
            {
                return;
            }
            _DebugMode = newValue;
            // The configuration for the entry assembly is reset before Log.Configure applies the
            // new mode, and the change is logged only afterwards, through the new configuration.
            LogManager.ResetConfiguration(Assembly.GetEntryAssembly());
            Log.Configure(_DebugMode);
            _Logger.Info(String.Format("Registry key changed: DebugMode = {0}", _DebugMode));
        }

        protected override void OnDeactivate()
        {
            // Detaches both settings handlers; the registry watcher keeps running until OnStop.
            PluginSettings.ValueChangeDiagnostic -= PluginSettings_ValueChangeDiagnostic;
            PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Stops the shared watcher; the next OnStart starts it again through RestartWatcher.
            _Watcher.Stop();
        }
        [ExcludeFromCodeCoverage]
        private void PluginSettings_MetadataChanged(object sender, MetadataChangedEventArgs e)
        {
            ExternalRequestContext context;
            RequestContext.IsExternal(out context);

            // If the context or its client info is null, the name is null and the change is
            // relayed.
            string sourceRequestClient = context?.ClientInfo?.Name;

            // Avoid loop calling when DOGUI calls PluginSettings
            if  (sourceRequestClient != null && sourceRequestClient.Equals(DOGUIClientName))
            {
                return;
            }

            // A missing description becomes an empty string and missing supported values become an
            // empty array, so the message always carries both.
            var metadata = new SettingsItemMetadata(
                description: e.Metadata.Description.HasValue
                    ? new DisplayableValue<string>(e.Metadata.Description.Value)
                    : new DisplayableValue<string>(string.Empty),
                supportedValues:
                e.Metadata.SupportedValues.HasValue
                    ? e.Metadata.SupportedValues.Value.Select(x => new DisplayableValue<string>(x)).ToArray()
                    : new DisplayableValue<string>[0],
                isReadOnly: e.Metadata.IsReadOnly,
                isInternal: e.Metadata.IsInternal,
                isLocked: e.Metadata.IsLocked);

            // Sending runs on a thread-pool task, so the settings change does not wait for the
            // message; the old metadata is sent as null.
            Task.Run(() =>
            {
                // The contract is found from the sender's contract name, so the sender is expected
                // to be an IPluginSettingsAggregator.
                var contract = ContractManager.GetContract(((IPluginSettingsAggregator)sender)?.ContractName);
                _clientAnnunciator?.SendMessage(new MetadataChangedMessage(
                    contract, //settings contract
                    new List<ChangedMetadata>
                    {
                        new ChangedMetadata(e.Name, null, metadata) //(name, old, new)
                    }));

            });
        }

        protected override void OnPluginStateChanged(PluginStateChangedEventArgs e)
        {
            // Only the three failure states produce telemetry; every other transition is ignored.
            if (e.ValueTo.State == PluginState.Failed || e.ValueTo.State == PluginState.ActivationFailed || e.ValueTo.State == PluginState.StartFailed)
            {
                // Skipped when the bound plugin is itself the telemetry plugin.
                if (!(BoundPrinciple is ITelemetry))
                {
                    var manager = Storage.GetPluginManager();
                    // The failure phase is OnActivate when the plugin manager is already created
                    // and OnStart otherwise; it later forms FailureType, for example
                    // FailedOnStartPlugin.
                    _TelemetryEventQueue.Enqueue(new TelemetryPluginStateChangedEvent(
                        @"DO-PluginFailure",
                        PluginName,
                        e.ValueFrom.State,
                        e.ValueTo.State,
                        manager.IsCreated ? nameof(OnActivate) : nameof(OnStart),
                        e.ValueTo.Reason));
                    // Sending waits until the manager's creation task finishes, and each
                    // continuation takes the oldest queued event rather than the one created
                    // alongside it.
                    manager.CreateTask.ContinueWith(_ =>
                    {
                        var @event = _TelemetryEventQueue.Dequeue();
                        SendTelemetryPluginStateChangedEvent(@event);
                    });
                }
            }
        }

        private void SendTelemetryPluginStateChangedEvent(TelemetryPluginStateChangedEvent @event)
        {
            try
            {
                // Telemetry may not be resolvable yet; the event is then logged and dropped.
                var telemetry = CommandRouter.Get<ITelemetry>();
                if (telemetry == null)
                {
                    _Logger.Warn($"Failed to send event if telemetry is not ready when PluginStateInfo is set from {@event.From} to {@event.To} {@event.When}");
                    return;
                }
                if (telemetry.Send(@event))
                {
                    _Logger.Info($"Event for {@event.PluginName} is queued. {@event.From} to {@event.To} {@event.When}");
                }
                else
                {
                    _Logger.Warn($"Failed to queue event for {@event.PluginName}. {@event.From} to {@event.To} {@event.When}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Warn($"Failed to send event when PluginStateInfo is set from {@event.From} to {@event.To} {@event.When}", ex);
            }
        }

        private void PluginSettings_ValueChangeDiagnostic(object sender, ValueChangeDiagnosticEventArgs e)
        {
            /// Send telemetry event for:
            /// 1. Onboarding Wizard GUI change, including DSM, ID and telemetry
            /// 2. Settings have been marked to send to telemetry but not Onboarding Wizard GUI

            try
            {
                // External requests carry client info and take the wizard-aware path; other
                // changes are sent only if the telemetry config allows that setting.
                if (e.RequestContext is ExternalRequestContext externalRequestContext)
                {
                    var telemetry = CommandRouter.Get<ITelemetry>();

                    // String forms are compared case-insensitively, so a change from "True" to
                    // "true" creates no event; the Telemetry State check below still runs.
                    if (!string.Equals(e.From.ToString(), e.To.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        var telemetryEvent = new TelemetrySettingsValueChangeEvent(
                            externalRequestContext.ClientInfo.Name,
                            externalRequestContext.ClientInfo.Version,
                            e.PluginName,
                            e.PropertyName,
                            e.From,
                            e.To,
                            e.Result);

                        // Wizard changes are queued instead of sent, including the wizard's own
                        // Telemetry State change, which is then flushed along with the rest below.
                        if (externalRequestContext.ClientInfo.Name.Equals("OnboardingWizard"))
                        {
                            // While onBoardingWizard is opening, put all events into queue and wait for "Telemetry-state" complete
                            _TelemetrySettingsValueChangeEventQueue.Enqueue(telemetryEvent);
                        }
                        else
                        {
                            telemetry?.Send(telemetryEvent);
                        }
                    }

                    if (externalRequestContext.ClientInfo.Name.Equals("OnboardingWizard") && e.PluginName.Equals("Telemetry"))
                    {
                        if (e.PropertyName.ToString().Equals(new SettingsName("State")))
                        {
                            // OnBoardingWizard was closed, abandon all events if telemetry off, else send telemetry events
                            if (Convert.ToBoolean(e.To))
                            {
                                // The loop stops when telemetry is unavailable, leaving queued
                                // events for a later State change.
                                while (telemetry != null && _TelemetrySettingsValueChangeEventQueue.Count > 0)
                                {
                                    if (!telemetry.Send(_TelemetrySettingsValueChangeEventQueue.Peek()))
                                    {
                                        _Logger.Warn($"Failed to send event for {e.PluginName}. {e.From} to {e.To}");
                                        break;
                                    }
                                    _TelemetrySettingsValueChangeEventQueue.Dequeue();
                                }
                            }
                            else
                            {
                                _TelemetrySettingsValueChangeEventQueue.Clear();
                                _Logger.Info($"Cleared onBoardingWizard DO-SettingChange Telemetry events");
                            }
                        }
                    }
                }
                // other settings which are configured to send telemetry
                else if (SettingsItemTelemetryConfig.IsAllowedSetting($"I{e.PluginName}.{e.PropertyName}"))
                {
                    try
                    {
                        // object.Equals is used here rather than a text comparison, so values that
                        // are equal only as text but differ in type still produce an event.
                        if (!object.Equals(e.From, e.To))
                        {
                            // With no external client, these events carry a fixed client name and
                            // this assembly's version.
                            var telemetryEvent = new TelemetrySettingsValueChangeEvent(
                                "delloptimizer",
                                Assembly.GetExecutingAssembly().GetName().Version,
                                e.PluginName,
                                e.PropertyName,
                                e.From,
                                e.To,
                                e.Result);
                            var telemetry = CommandRouter.Get<ITelemetry>();
                            telemetry?.Send(telemetryEvent);
                        }
                    }
                    catch (Exception exp)
                    {
                        // Failures here are logged at debug level; the outer catch covers only the
                        // external-request path.
                        _Logger.Debug($"Try to send telemetry failed.", exp);
                    }
                }
            }
            catch (Exception exception)
            {
                _Logger.Warn("PluginSettings_ValueChangeDiagnostic Failed to : ", exception);
            }
        }
    }

    /// <summary>
    /// Immutable record of one plugin failure; its implicit conversion to ComplexEvent builds the
    /// tagged key/value payload that telemetry sends.
    /// </summary>
    internal sealed class TelemetryPluginStateChangedEvent
    {
        public string Tag { get; }

        public string PluginName { get; }

        public PluginState From { get; }

        public PluginState To { get; }

        public string When { get; }

        public string Message { get; }

        public TelemetryPluginStateChangedEvent(
            string tag,
            string pluginName,
            PluginState from,
            PluginState to,
            string when,
            string message)
        {
            Tag = tag;
            PluginName = pluginName;
            From = from;
            To = to;
            When = when;
            Message = message;
        }

        public static implicit operator ComplexEvent(TelemetryPluginStateChangedEvent @event)
        {
            // FailureType wraps the phase as Failed{When}Plugin, for example
            // FailedOnActivatePlugin.
            return new ComplexEvent(
                new EventTag(@event.Tag),
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("PluginName", @event.PluginName),
                    new KeyValuePair<string, string>("PluginStateBefore", @event.From.ToString()),
                    new KeyValuePair<string, string>("PluginStateAfter", @event.To.ToString()),
                    new KeyValuePair<string, string>("FailureType","Failed"+@event.When+"Plugin"),
                    new KeyValuePair<string, string>("Message", @event.Message)
                });
        }
    }

    /// <summary>
    /// Immutable record of one setting change, always tagged DO-SettingChange.
    /// </summary>
    internal sealed class TelemetrySettingsValueChangeEvent
    {
        public string Tag { get; }

        public string ClientName { get; }
        public Version ClientVersion { get; }
        public string PluginName { get; }
        
        public string PropertyName { get; }

        public object From { get; }

        public object To { get; }

        public Result Result { get; }

        public TelemetrySettingsValueChangeEvent(
            string clientName,
            Version clientVersion,
            string pluginName,
            string propertyName,
            object from,
            object to,
            Result result)
        {
            Tag = "DO-SettingChange";
            ClientName = clientName;
            ClientVersion = clientVersion;
            PluginName = pluginName;
            PropertyName = propertyName;
            From = from;
            To = to;
            Result = result;
        }

        public static implicit operator ComplexEvent(TelemetrySettingsValueChangeEvent @event)
        {
            // The values are turned into strings by their type converters, while ClientVersion
            // uses ToString directly and so must not be null.
            return new ComplexEvent(
                new EventTag(@event.Tag),
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("ClientName", @event.ClientName),
                    new KeyValuePair<string, string>("ClientVersion", @event.ClientVersion.ToString()),
                    new KeyValuePair<string, string>("PluginName", @event.PluginName),
                    new KeyValuePair<string, string>("PropertyName", @event.PropertyName),
                    new KeyValuePair<string, string>("ValueFrom", ToString(@event.From)),
                    new KeyValuePair<string, string>("ValueTo", ToString(@event.To)),
                    new KeyValuePair<string, string>("Result", ToString(@event.Result))
                });
        }

        internal static string ToString(object value)
        {
            // Null becomes the literal <null>; any other value goes through the TypeDescriptor
            // converter for its runtime type, so the bool true becomes True.
            return value != null
                ? TypeDescriptor.GetConverter(value.GetType()).ConvertToString(value)
                : @"<null>";
        }
    }

    internal sealed class PluginEnvironmentProvider : PluginAddonProvider
    {
        /// <summary>
        /// Creates one add-on per bound plugin. The failure queue is per plugin, while the watcher
        /// and the settings queue are static and shared.
        /// </summary>
        public override PluginAddon Create(PluginPrinciple plugin)
        {
            return new PluginEnvironment(plugin);
        }
    }
}
