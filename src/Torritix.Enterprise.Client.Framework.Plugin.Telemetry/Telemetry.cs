/*
 * Routes telemetry into two providers: simple events go to the event provider, and file and folder
 * events go to the log-file provider. Start loads the persisted install-time settings and turns
 * each one into a provider config. Activation lazily builds any missing provider from its config,
 * and stop or deactivate disposes the providers. Providers and configs are static, so they are
 * shared by every instance, and a config stays in place between deactivation and the next
 * activation. While the State setting is off, only events matching a configured privileged tag
 * from either config pass through. Changes to State are broadcast as enable or disable
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Serialization;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum;
using Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.Events;
using Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum.LogFiles;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry
{
    /// <summary>
    /// Plugin definition and implementation for telemetry.
    /// </summary>
    [PluginInfo("6A396CEF-2F8B-43F1-8262-86E237261362", "Telemetry", Version = "1.0", Description = "Telemetry for Torritix Optimizer")]
    public sealed class Telemetry : Plugin<Telemetry>, ITelemetry
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Telemetry));
        /// <summary>
        /// Null until activation builds it, and set back to null on stop or deactivate. Send and
        /// the ping methods check this to tell whether the event system is running.
        /// </summary>
        private static EventProvider _EventProvider;
        /// <summary>
        /// Set only by OnStart, and only when the event settings report an install-time
        /// configuration. A null value blocks activation.
        /// </summary>
        private static PlatinumConfig _EventProviderConfig;
        private static LogFileProvider _LogFileProvider;
        private static LogFileConfig _FileProviderConfig;
        /// <summary>
        /// Backing file for EventSettings, registered by ConfigurePersistentSettings.
        /// </summary>
        private readonly FileInfo _ConfigurationFile = new FileInfo(ApplicationData.GetLocalPathName(@"Environment\Telemetry.cfg"));
        private readonly FileInfo _LogFileConfigurationFile = new FileInfo(ApplicationData.GetLocalPathName(@"Environment\LogFileTelemetry.cfg"));

        /// <summary>
        /// Initializes a new instance of Telemetry.
        /// </summary>
        /// <param name="agent">Agent instance.</param>
        public Telemetry(IAgent agent) : base(agent)
        {

        }

        /// <summary>
        /// Send a single event.
        /// </summary>
        /// <param name="event">Provides the event details to be sent.</param>
        /// <returns>True if event is valid, false otherwise.</returns>
        public bool Send(Event @event)
        {
            //skip event if the event system has not been initialized yet.
            if (_EventProvider == null && @event is SimpleEvent)
            {
                _Logger.Warn("Event System is not initialized.");
                return false;
            }

            // File and folder events depend only on the log-file provider, so an uninitialized
            // event provider does not block them.
            if (_LogFileProvider == null && (@event is FileEvent || @event is FolderEvent))
            {
                _Logger.Warn("File Event System is not initialized.");
                return false;
            }

            //skip event if telemetry state is off and not a privileged event.
            if ((Settings.State?.Value == false) && !IsPrivilegedEvent(@event))
            {
                return false;
            }

            if (@event is SimpleEvent)
            {
                // The result is true only when the provider reports that it queued the event.
                return _EventProvider?.Queue(@event) == true;
            }

            if (@event is FileEvent || @event is FolderEvent)
            {
                return _LogFileProvider?.Queue(@event) == true;
            }

            // Event types other than the three handled above are never sent.
            return false;
        }

        /// <summary>
        /// Send a one time ping event.
        /// </summary>
        /// <returns>True if event is valid, false otherwise.</returns>
        public bool SendOneTimePingEvent()
        {
            // IsFaulted is read right after the call returns, so this reports only an immediate
            // failure. A task that faults later still returns true. A null provider makes the
            // comparison fail.
            if (_EventProvider?.SendOneTimePingAsync()?.IsFaulted == false)
            {
                return true;
            }

            // The log message tells a missing provider apart from a failed send.
            var msg = (_EventProvider == null) ? "One Time Ping:  Event System is not initialized." : "Not able to send one time ping.";
            _Logger.Warn(msg);
            return false;
        }

        public bool SendHeartbeatEvent()
        {
            if (_EventProvider?.SendHeartbeatAsync()?.IsFaulted == false)
            {
                return true;
            }

            var msg = (_EventProvider == null) ? "Heartbeat:  Event System is not initialized." : "Not able to send heartbeat";
            _Logger.Warn(msg);
            return false;
        }

        /// <summary>
        /// Invoked on start of the plugin.
        /// </summary>
        protected override void OnStart()
        {
            //configure presistent settings stored in .cfg file.
            ConfigurePersistentSettings();

            if (EventSettings.IsInstalled)
            {
                // Settings values convert implicitly to their plain types here. The Version
                // constructor throws if the stored client version is not a valid version string.
                _EventProviderConfig = new PlatinumConfig
                {
                    ClientVersion = new Version(EventSettings.ClientVersion),
                    Onboarding = new Onboarding { ApiKey = EventSettings.ApiKey, ApiSecret = EventSettings.ApiSecret, EndpointUrl = EventSettings.EndpointUrl },
                    OutputPath = new DirectoryInfo(EventSettings.OutputPath),
                    PrivilegedEvents = ToEventsList(EventSettings.PrivilegedEventTags)
                };
            }
            else
            {
                _Logger.Error("Event System was not configured during install time.  Event System Disabled.");
                // Either missing configuration marks a hard failure, but the other provider's
                // config is still built.
                PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.ConfigurationError);
            }

            if (LogFileEventSettings.IsInstalled)
            {
                _FileProviderConfig = new LogFileConfig
                {
                    BackupPath = new DirectoryInfo(LogFileEventSettings.BackupPath),
                    EventsPath = new DirectoryInfo(LogFileEventSettings.EventsPath),
                    Platinum = new PlatinumConfig
                    {
                        OutputPath = new DirectoryInfo(LogFileEventSettings.OutputPath),
                        ClientVersion = new Version(LogFileEventSettings.ClientVersion),
                        Onboarding = new Onboarding { ApiKey = LogFileEventSettings.ApiKey, ApiSecret = LogFileEventSettings.ApiSecret, EndpointUrl = LogFileEventSettings.EndpointUrl },
                        PrivilegedEvents = ToEventsList(LogFileEventSettings.PrivilegedEventTags)
                    }
                };
            }
            else
            {
                _Logger.Error("Log File Event System was not configured during install time.  Log File Event System Disabled.");
                PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.ConfigurationError);
            }
        }

        /// <summary>
        /// Turns each tag into a SimpleEvent so that privileged events can be matched by Equals in
        /// IsPrivilegedEvent. For example, tags ["a","b"] give two SimpleEvents, and null gives an
        /// empty list.
        /// </summary>
        private static List<Event> ToEventsList(string[] tags)
        {
            if (tags == null)
            {
                return new List<Event>();
            }

            return tags.Select(tag => new SimpleEvent(new EventTag(tag))).Cast<Event>().ToList();
        }

        private void ConfigurePersistentSettings()
        {
            Xml.ConfigureInMemoryStorage<EventSettings>(_ConfigurationFile.FullName);
            Xml.ConfigureInMemoryStorage<LogFileEventSettings>(_LogFileConfigurationFile.FullName);
            _Logger.Debug("Configured Persistent Settings for Event System.");
        }

        /// <summary>
        /// Disposes and clears both providers. The configs are kept.
        /// </summary>
        protected override void OnStop()
        {
            _EventProvider?.Dispose();
            _EventProvider = null;

            _LogFileProvider?.Dispose();
            _LogFileProvider = null;
        }

        protected override void OnActivate()
        {
            // Because of the short-circuit, the log-file provider is not attempted when the event
            // provider fails. A provider that was built successfully stays set even when
            // activation reports a failure.
            if (!IsEventProviderInitialized() || !IsLogFileProviderInitialized())
            {
                PluginStateInfo = PluginStateInfo.SoftDependencyFailure(DependencyFailCode.ServiceUnavailable);
                return;
            }

            // The subscription here is paired with the unsubscription in OnDeactivate, so repeated
            // activations do not stack handlers.
            if (PluginSettings != null)
            {
                PluginSettings.ValueChanged += PluginSettings_ValueChanged;
            }

            _Logger.Info("Event System Plug-in Activated.");
        }

        /// <summary>
        /// Returns true when a provider already exists. Otherwise it tries to build one from the
        /// stored config and turns any constructor exception into false after logging it.
        /// </summary>
        private bool IsEventProviderInitialized()
        {
            if (_EventProviderConfig == null)
            {
                _Logger.Error("Event System was not configured during install time.");
                return false;
            }

            if (_EventProvider != null)
            {
                return true;
            }

            _Logger.Info("Initializing Event Provider.");
            try
            {
                LogConfig(_EventProviderConfig);
                _EventProvider = new EventProvider(_EventProviderConfig);
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to initialize event provider.", ex);
                return false;
            }

            _Logger.Debug("Event provider initialized.");
            return true;
        }

        /// <summary>
        /// Same pattern as IsEventProviderInitialized, applied to the log-file provider and its
        /// nested platform config.
        /// </summary>
        private bool IsLogFileProviderInitialized()
        {
            if (_FileProviderConfig == null)
            {
                _Logger.Error("Log File Event System was not configured during install time.");
                return false;
            }

            if (_LogFileProvider != null)
            {
                return true;
            }

            _Logger.Info("Initializing File Event Provider.");
            try
            {
                LogConfig(_FileProviderConfig.Platinum);
                _LogFileProvider = new LogFileProvider(_FileProviderConfig);
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to initialize file event provider", ex);
                return false;
            }

            _Logger.Debug("File event provider initialized.");
            return true;
        }

        private static void LogConfig(PlatinumConfig config)
        {
            _Logger.Debug($"Reporting events against version: {config.ClientVersion}");
            _Logger.Info("QA API key is used");
        }

        protected override void OnDeactivate()
        {
            _EventProvider?.Dispose();
            _EventProvider = null;

            _LogFileProvider?.Dispose();
            _LogFileProvider = null;

            if (PluginSettings != null)
            {
                PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            }

            _Logger.Info("Deactivated event system.");
        }

        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[] { new StaticSettingsHandler<Settings>(true) };
        }

        /// <summary>
        /// Only a change to the State setting triggers a notification. The last part of the
        /// setting's name is compared with the property name "State".
        /// </summary>
        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (e.Name.LastPart == nameof(Settings.State))
            {
                _Logger.Debug($"Telemetry state is changed to {Settings.State.Value}.");
                CommandRouter.NotifyAll(Settings.State?.Value == true ? TelemetryEvent.OnEnable : TelemetryEvent.OnDisable, GetType().Name, new List<NotificationArgument>());
            }
        }

        /// <summary>
        /// Collects every privileged event from both configs, skipping those with an empty tag. It
        /// returns true when any of them equals the given event under that event's Equals. An event
        /// that matches in either config counts.
        /// </summary>
        private bool IsPrivilegedEvent(Event @event)
        {
            var list = new List<Event>();

            if (_EventProviderConfig.PrivilegedEvents?.Any() == true)
            {
                // Cast<SimpleEvent> holds because ToEventsList builds only SimpleEvent instances.
                list.AddRange(_EventProviderConfig.PrivilegedEvents.Cast<SimpleEvent>().Where(simpleEvent => !string.IsNullOrEmpty(simpleEvent.Tag.Value)));
            }
            if (_FileProviderConfig?.Platinum?.PrivilegedEvents?.Any() == true)
            {
                list.AddRange(_FileProviderConfig.Platinum.PrivilegedEvents.Cast<SimpleEvent>().Where(simpleEvent => !string.IsNullOrEmpty(simpleEvent.Tag.Value)));
            }

            return list.Find(@event.Equals) != null;
        }
    }
}
