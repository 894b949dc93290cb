using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using Microsoft.Extensions.DependencyInjection;
using NGA.Common;
using NGA.ThickClient.Interfaces;
using NGA.ThickClient.PreferencesPlugin.Services;
using NGA.Resources;
using System;
using System.Threading.Tasks;

namespace NGA.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Represents the primary preferences plugin entry point of the application.
    /// Handles, initializing services, eventing, gear menu manipulation and cleanup of services
    /// </summary>
    [Plugin(PluginId, PluginName, Category = Category.Technical, Version = PluginVersion)]
    [Descriptor(Description = TileDetailText)]
    [PluginRequires(Id = "{8704fea1-f55c-4100-aea7-34ee21582397}", Version = "1.0.0", AllowDynamicResolving = false)]
    [PluginRequires(Id = "{3B0E026C-40B7-4914-9067-42BEDCE5609F}", Version = "1.0.0", AllowDynamicResolving = true)]
    [Publisher(Name = "MyTorritix Preferences", Support = "Contact DCF Team")]
    public class NgaPreferencesPlugin : INgaPreferencesPlugin
    {
        /// <summary>
        /// Plugin id value
        /// </summary>
        private const string PluginId = "{858910c4-72ca-4dec-8d73-bee7bd2b3346}";

        /// <summary>
        /// Plugin name value
        /// </summary>
        private const string PluginName = "Preferences page plugin";

        /// <summary>
        /// Version of the plugin
        /// </summary>
        private const string PluginVersion = "1.0";

        /// <summary>
        /// Detail text for tile
        /// </summary>
        private const string TileDetailText = "MyTorritix Preferences page";

        /// <summary>
        /// Telemetry ConsenstAsked
        /// </summary>
        private const string TelemetryConsentAsked = "TelemetryConsentAsked";

        /// <summary>
        /// Telemetry plugin priority value
        /// </summary>
        private const int TelemetryPluginPriority = 100;

        /// <summary>
        /// An instance to the log object which should be used when writing log messages.
        /// </summary>
        private readonly ILog _log;

        /// <summary>
        /// An instance to the console object.
        /// </summary>
        private readonly IConsole _console;

        /// <summary>
        /// An instance of privacy.html storage
        /// </summary>
        private readonly IPrivacyHtmlStorage _privacyHtmlStorage;

        /// <summary>
        /// An instance of telemetryservice
        /// </summary>
        private readonly ITelemetryService _telemetryService;

        /// <summary>
        /// An instance of telemetryconsentservice
        /// </summary>
        private readonly ITelemetryConsentService _telemetryConsentService;

        /// <summary>
        /// Gets the instance of DispatcherWrapper
        /// </summary>
        private readonly IDispatcherWrapper _dispatcherWrapper;

        /// <summary>
        /// Queue the first-launch consent page is added to, so the home page can order it against
        /// other pages asking to be shown.
        /// </summary>
        private readonly IHomePagePluginPrioritization _homePagePluginPrioritization;

        /// <summary>
        /// Static, so every instance of this plugin resolves from one container. An Ioc instance
        /// accepts ConfigureServices only once, which is why ConfigureServices here is guarded by
        /// _isConfigured.
        /// </summary>
        public static readonly Ioc PreferencesPluginIoc = new();

        /// <summary>
        /// Resolved lazily from PreferencesPluginIoc and cached, so activation, the restore event
        /// and Dispose all use the same view model.
        /// </summary>
        IPreferencesViewModel? _preferencesViewModel;

        /// <summary>
        /// Used to ensure dependency injection configuration occurs once per startup
        /// </summary>
        private bool _isConfigured;

        /// <summary>
        /// Used to dispose while avoiding multiple GC calls
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Indicating if the EnableRestore event was cached and subscribed
        /// </summary>
        private bool _isEnableRestoreEventCached = false;

        /// <summary>
        /// Indicates whether the telemetry consent first launch page check has already run.
        /// </summary>
        private bool _showFirstLaunchViewChecked = false;
        /// <summary>
        /// Gets header text of preference page .
        /// </summary>
        public string HeaderText => Resources.Resources.Preferences_Header_Text;

        /// <summary>
        /// Returns the type of the preferences page
        /// </summary>
        public Type PageType => typeof(NGAPreferencesPage);

        /// <summary>
        /// Returns an instance of privacy.html storage
        /// </summary>
        public IPrivacyHtmlStorage PrivacyHtmlStorage => _privacyHtmlStorage;

        /// <summary>
        /// Returns an instance of telemetryservice
        /// </summary>
        public ITelemetryService TelemetryService => _telemetryService;

        /// <summary>
        /// Returns an instance of telemetryconsentservice
        /// </summary>
        public ITelemetryConsentService TelemetryConsentService => _telemetryConsentService;

        /// <summary>
        /// Gets the instance of DispatcherWrapper
        /// </summary>
        public IDispatcherWrapper DispatcherWrapper => _dispatcherWrapper;

        /// <summary>
        /// Initializes new instance of the <see cref="NgaPreferencesPlugin"/> class
        /// </summary>
        /// <param name="console">console</param>
        /// <param name="gearMenu">gearMenu</param>
        /// <param name="dispatcherWrapper">Instance of dispatcherWrapper</param>
        /// <param name="homePagePrioritization">Instance of home page plugin prioritization</param>
        public NgaPreferencesPlugin(IConsole console, IGearMenu gearMenu, IDispatcherWrapper dispatcherWrapper, IHomePagePluginPrioritization homePagePrioritization)
        {
            _console = console;
            _log = console.CreateLog("MDPrefs");

            _log.Info("NGAPreferencesPage - Constructed");

            // These services are created here, not resolved, so that ConfigureServices and the
            // consent page plugin can register these same instances as singletons and share their
            // state.
            _privacyHtmlStorage = new PrivacyHtmlStorage();
            _telemetryService = new TelemetryService(_console, _log);
            _telemetryConsentService = new TelemetryConsentService(_console, _log);
            _dispatcherWrapper = dispatcherWrapper;
            _homePagePluginPrioritization= homePagePrioritization;
            // A running plugin condition from the consent service can start the consent check
            // again if startup did not reach it.
            _telemetryConsentService.TelemetryConsentPluginConditionEvent += TelemetryConsentService_TelemetryConsentPluginConditionEvent;
            _isEnableRestoreEventCached = false;
            // The same event id and handler must be passed to UnregisterForEvent in OnStopPlugin,
            // or the handler stays registered.
            _console.RegisterForEvent("{ea95fe1c-9672-4d27-bb9c-ae946f1cf2cb}", OnEnableRestoreEvent);

            GearMenuItem gearMenuItem = new GearMenuItem(Resources.Resources.Preferences_GearMenuItem,
                                                        new RelayCommand(ShowPreferencesPage));
            // Position 0 in the gear menu; the command opens this plugin's own page by PluginId.
            gearMenu.AddGearMenuItem(gearMenuItem, 0);
        }

        /// <summary>
        /// Event raised by IThickClientPlugin to start the plugin
        /// </summary>
        public void OnStartPlugin()
        {
            _log.Info("OnStartPlugin - Called");

            try
            {
                // The file is written only while no lock is held. Once Write succeeds, later
                // starts leave the locked file and its contents untouched.
                if (!_privacyHtmlStorage.Locked)
                {
                    _privacyHtmlStorage.Write(_console.ConsoleDataDirectory);
                }

                _log.Info("Show TelemetryConsent FirstLaunchPage ");

                // This runs in the same try as Write, so a failed write skips the check here.
                // _showFirstLaunchViewChecked then stays false, so a later running condition can
                // still run it.
                ShowTelemetryConsentFirstLaunchPage();
            }
            catch (Exception ex)
            {
                _log.Error(ex, "OnStartPlugin - Issue creating privacy HTML");
            }
        }

        /// <summary>
        /// Event raised by IThickClientPlugin to stop the plugin
        /// </summary>
        public void OnStopPlugin()
        {
            _console.UnregisterForEvent("{ea95fe1c-9672-4d27-bb9c-ae946f1cf2cb}", OnEnableRestoreEvent);
        }


        /// <summary>
        /// Event raised by IThickClientPlugin to handle the plugin activation
        /// </summary>
        public void OnActivated()
        {
            // OnActivated can run before OnShown has configured the container. The cached instance
            // is reused once one has been resolved.
            _preferencesViewModel = _preferencesViewModel ?? (_isConfigured ? PreferencesPluginIoc.GetService<IPreferencesViewModel>() : null);

            // With no view model there is nothing to refresh. The user selection is read on a
            // later activation.
            if (_preferencesViewModel == null)
            {
                return;
            }

            _preferencesViewModel.RetrieveUserSelection();

            _log.Trace("Invoked OnActivated, RetrieveUserSelection has been called");
        }

        /// <summary>
        /// Event raised by IThickClientPlugin to handle de-activation
        /// </summary>
        public void OnDeactivated()
        {

        }

        /// <summary>
        /// Called by the console when an IConsolePluginSupportsActivation plugin is activated and the plugin was just created or
        /// activated and needed to be created.
        /// </summary>
        public void OnShown()
        {
            // The container is built on first show rather than in the constructor. Repeated shows
            // return early in ConfigureServices.
            ConfigureServices();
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
        /// Handle received logic for EnableRestore notification event
        /// </summary>
        /// <param name="sender">Event cutter (sender details)</param>
        /// <param name="e">Event details</param>
        private void OnEnableRestoreEvent(object sender, EventManagerArgs e)
        {
            _log.Info($"{nameof(OnEnableRestoreEvent)} - sender = {sender}, args = {e}");

            // Before the container is configured there is no view model to update. The request is
            // remembered and replayed at the end of ConfigureServices.
            if (_isConfigured)
            {
                EnableRestoreButton();
            }
            else
            {
                _isEnableRestoreEventCached = true;
            }
        }

        /// <summary>
        /// Enables Restore button
        /// </summary>
        private void EnableRestoreButton()
        {
            // Guard for direct callers; resolving the view model needs a configured container.
            if (!_isConfigured)
            {
                return;
            }

            _preferencesViewModel ??= PreferencesPluginIoc.GetService<IPreferencesViewModel>();

            if (_preferencesViewModel != null)
            {
                _preferencesViewModel.IsRestoreEnabled = true;
            }
        }

        /// <summary>
        /// Shows the preferences page
        /// </summary>
        private void ShowPreferencesPage()
        {
            _log.Info("Navigating to Preferences page");
            _console.ShowPluginById(PluginId);
        }

        /// <summary>
        /// Shows the TelemetryConsent FirstLaunchPage
        /// </summary>
        private void ShowTelemetryConsentFirstLaunchPage()
        {
            try
            {
                _log.Trace("ShowTelemetryConsentFirstLaunchPage entry");
              
                // Set before the registry check so the running-condition handler will not start
                // another check. It stays set even if this check throws.
                _showFirstLaunchViewChecked = true;
                _log.Info($"ShowFirstLaunchViewChecked is set to {_showFirstLaunchViewChecked}");

                _log.Info("Check for TelemetryConsentAsked registry key whether TelemetryConsent is already set or not");
                // A missing key or value counts as no consent, so the consent page is queued.
                bool previousConsent = false;

                if (RegistryWrapper.LocalMachine.SubKeyExists(Common.Constants.TelemetryRegKey))
                {
                    _log.Info("Telemetry reg key found");
                    previousConsent = RegistryWrapper.LocalMachine.GetRegKeyBoolean(Common.Constants.TelemetryRegKey,Common.Constants.ConsentConfirmedRegValue, false);
                }

                _log.Info($"ConsentConfirmed reg value is {previousConsent}");
                if (!previousConsent)
                {
                    _log.Info("Find TelemetryConsentFirstLaunchPlugin and add to HomePagePluginPrioritization Queue ");

                    // When no plugin with this id is loaded, nothing is queued and the page is not
                    // shown.
                    IFrameworkPlugin frameworkPlugin = _console.PluginManager.FindPluginByGuid(new Guid("{9C0454AA-6B66-49A8-9AEE-33E8869923A2}"));

                    if (frameworkPlugin is not null)
                    {
                        var prioritizedShowPlugin = new PrioritizedShowPlugin(frameworkPlugin as IConsolePagePlugin, string.Empty);

                        _log.Info("Adding Telemetry consent first launch page to HomePagePluginPriotization Queue");
                        // Priority 100 decides where the consent page sits among other queued
                        // pages.
                        _homePagePluginPrioritization.Enqueue(prioritizedShowPlugin, TelemetryPluginPriority);
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex, "Exception occurred in ShowTelemetryConsentFirstLaunchPage");
            }
        }

        /// <summary>
        /// This is a callback function. This function will be called to update the pluginCondition.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="pluginCondition">pluginCondition</param>
        private void TelemetryConsentService_TelemetryConsentPluginConditionEvent(object? sender, PluginCondition pluginCondition)
        {
            _log.Info("TelemetryConsentService_TelemetryConsentPluginConditionEvent Received plugin condition changed");

            if (pluginCondition == null)
            {
                _log.Info("TelemetryConsentService_TelemetryConsentPluginConditionEvent plugin condition is null");
                return;
            }

            // Only a running condition triggers the check; other condition types are ignored.
            if (pluginCondition is PluginRunningCondition)
            {
                if (!_showFirstLaunchViewChecked)
                {
                    // Runs on a worker thread so the condition event is not held up by the
                    // registry read and plugin lookup.
                    Task.Run(() =>
                    {
                        ShowTelemetryConsentFirstLaunchPage();
                    });
                }
            }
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

            // Existing instances are registered as singletons so the view models get the same
            // objects this plugin and the consent page plugin use. Both view models are singletons
            // too.
            var services = new ServiceCollection()
                                .AddSingleton(_console)
                                .AddSingleton(_log)
                                .AddSingleton(_privacyHtmlStorage)
                                .AddSingleton(_telemetryService)
                                .AddSingleton(_telemetryConsentService)
                                .AddSingleton(_dispatcherWrapper)
                                .AddSingleton<IPreferencesViewModel, PreferencesViewModel>()
                                .AddSingleton<ITelemetryConsentViewModel, TelemetryConsentViewModelBase>();

            PreferencesPluginIoc.ConfigureServices(services.BuildServiceProvider());

            // Must be set before replaying the cached event, since EnableRestoreButton returns
            // early while _isConfigured is false.
            _isConfigured = true;

            if (_isEnableRestoreEventCached)
            {
                EnableRestoreButton();

                _isEnableRestoreEventCached = false;
            }
        }
        /// <summary>
        /// Cleanup called by dispose function.
        /// </summary>
        /// <param name="disposing">disposing</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        _log.Info("Dispose - Called");
                        // All steps share one try, so an exception from any of them skips the rest
                        // and is only logged.
                        _privacyHtmlStorage.Cleanup();
                        _telemetryConsentService.TelemetryConsentPluginConditionEvent -= TelemetryConsentService_TelemetryConsentPluginConditionEvent;
                        _telemetryService.Dispose();
                        _telemetryConsentService.Dispose();
                        _preferencesViewModel?.Dispose();

                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex, "Dispose - Issue cleaning up privacy HTML");
                    }
                }

                // Set even after a logged failure, so a second Dispose does not repeat cleanup.
                _disposedValue = true;
            }
        }
    }
}
