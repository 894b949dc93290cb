using CommunityToolkit.Mvvm.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using Microsoft.Extensions.DependencyInjection;
using NGA.Common;
using NGA.ThickClient.Interfaces;
using NGA.Resources;
using System;

namespace NGA.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Represents the page which loaded automatically when installing the applicaiton
    /// </summary>
    [Plugin(PluginId, PluginName, Category = Category.Technical, Version = PluginVersion)]
    [Publisher(Name = "MyTorritix", Support = "Contact NGA Team")]
    [PluginRequires(Id = "{858910c4-72ca-4dec-8d73-bee7bd2b3346}")]
    public class TelemetryConsentPagePlugin : IConsolePagePlugin
    {
        /// <summary>
        /// Plugin id value
        /// </summary>
        private const string PluginId = "{80B32010-684C-46AF-98B4-2AC5C1FED3C1}";

        /// <summary>
        /// Plugin name value
        /// </summary>
        private const string PluginName = "Privacy notice page plugin";

        /// <summary>
        /// Version of the plugin
        /// </summary>
        private const string PluginVersion = "1.0";

        internal static readonly Guid TelemetryPreferenceGuid = new("{E458696A-82E3-4904-9391-784483F0B17E}");

        /// <summary>
        /// This container is separate from PreferencesPluginIoc. It holds the page view model, and
        /// the shared services come from the preferences plugin.
        /// </summary>
        internal static readonly Ioc TelemetryConsentPagePluginIoc = new();

        /// <summary>
        /// Used to ensure dependency injection configuration occurs once per startup
        /// </summary>
        private bool _isConfigured;

        /// <summary>
        /// Used to dispose while avoiding multiple GC calls
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// An instance to the log object which should be used when writing log messages.
        /// </summary>
        private readonly ILog _log;
        
        /// <summary>
        /// An instance to the console object.
        /// </summary>
        private readonly IConsole _console;

        /// <summary>
        /// An instance to the form application.
        /// </summary>
        private readonly IFormApplication _formApplication;

        /// <summary>
        /// An instance handling the management of plugins, their activation, or deactivation from the console.
        /// </summary>
        private readonly IShowPluginManager _showPluginManager;

        /// <summary>
        /// A constructor for the telemetry consent page plugin.
        /// </summary>
        /// <param name="console">The plugin console object.</param>
        /// <param name="formApplication">The form application.</param>
        /// <param name="showPluginManager">An instance to IShowPluginManager.</param>
        public TelemetryConsentPagePlugin(IConsole console, IFormApplication formApplication, IShowPluginManager showPluginManager)
        {
            _console = console;
            _log = console.CreateLog("TCPP");
            _formApplication = formApplication;
            _showPluginManager = showPluginManager;
            // Unsubscribed in Dispose so the form application does not keep this plugin alive.
            _formApplication.PluginsLoadedEvent += _formApplication_PluginsLoadedEvent;

            _log.Info("TelemetryConsentPagePlugin - Constructed");
        }

        private void _formApplication_PluginsLoadedEvent(object? sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Gets the header text of the page.
        /// </summary>
        public string HeaderText => Resources.Resources.Preferences_Title + " MyTorritix";

        /// <summary>
        /// Returns the type of the telemetry page.
        /// </summary>
        public Type PageType => typeof(TelemetryConsentPage);

        /// <summary>
        /// Called by the console when the page has just been activated before any updates are sent.
        /// </summary>
        /// <remarks>
        /// Activation is the first time the page is created. 
        /// Unlike OnShown, OnActivated may be called on the worker thread.
        /// </remarks>
        public void OnActivated()
        {
            // This may run on a worker thread and before OnShown, so the container is configured here.
            // Without a view model, nothing is loaded.
            ConfigureServices();
            ITelemetryConsentViewModel? telemetryConsentViewModel = TelemetryConsentPagePluginIoc.GetService<ITelemetryConsentViewModel>();
            if(telemetryConsentViewModel == null)
            {
                return;
            }
            telemetryConsentViewModel.GetTelemetryPreferences();
            _log.Trace("Invoked OnActivated, GetTelemetryPreferences has been called");
        }

        /// <summary>
        /// Called by the console when the page has been de-activated.
        /// </summary>
        public void OnDeactivated()
        {
            // Preferences are saved on every deactivation, not only when the user confirms.
            ITelemetryConsentViewModel? telemetryConsentViewModel = TelemetryConsentPagePluginIoc.GetService<ITelemetryConsentViewModel>();
            if (telemetryConsentViewModel == null)
            {
                return;
            }
            telemetryConsentViewModel.SaveTelemetryPreferences();
            _log.Trace("Invoked OnDeactivated, SaveTelemetryPreferences has been called");
        }

        /// <summary>
        /// Called when the page is shown for the first time.
        /// </summary>
        /// <remarks>
        /// Do not interact with the page controls unless on the UI thread and this method is being called.
        /// This method is always called on the UI thread.
        /// </remarks>
        public void OnShown()
        {
            _log.Info("OnShown - Called");
            ConfigureServices();
        }

        /// <summary>
        /// Performs injection of services to supported classes
        /// </summary>
        private void ConfigureServices()
        {
            if (_isConfigured)
            {
                return;
            }

            // The preferences plugin is required by PluginRequires, and its instances are reused
            // so both pages share the same storage, consent service and dispatcher.
            var ngaPreferencesPlugin = _console.PluginManager.FindPluginByType<INgaPreferencesPlugin>();

            var services = new ServiceCollection()
                            .AddSingleton(_console)
                            .AddSingleton(_log)
                            .AddSingleton(_showPluginManager)
                            .AddSingleton(ngaPreferencesPlugin.PrivacyHtmlStorage)                            
                            .AddSingleton(ngaPreferencesPlugin.TelemetryConsentService)
                            .AddSingleton(ngaPreferencesPlugin.DispatcherWrapper)
                            .AddSingleton<ITelemetryConsentViewModel, TelemetryConsentPageViewModel>();

            // Configured once; _isConfigured keeps repeated shows from configuring this Ioc again.
            TelemetryConsentPagePluginIoc.ConfigureServices(services.BuildServiceProvider());

            _isConfigured = true;
            _log.Info("ConfigureServices - Called");
        }

        /// <summary>
        /// Disposes the resources used in the plugin
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///  Cleanup called by dispose function.
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _formApplication.PluginsLoadedEvent -= _formApplication_PluginsLoadedEvent;
                }

                _disposedValue = true;
            }
        }
    }
}
