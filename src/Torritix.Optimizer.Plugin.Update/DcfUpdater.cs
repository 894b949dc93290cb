/*
 * Connects the app to an auto-update plugin found through the agent and drives its check, download
 * and install steps by raising triggers. RegisterForUpdates must run first: it stores the plugin,
 * sets its timing and folders, and subscribes the status and error handlers. The handlers then
 * mirror each transition into the shared Settings store, send a telemetry event, and raise toast
 * notifications. Status events can also advance the flow themselves, starting download on
 * availability or install once ready. Callers can wait on InitializeTask, which completes when the
 * plugin first reports Initialized.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.AutoUpdate;
using Torritix.Client.Framework.AutoUpdate.Interfaces;
using Torritix.Client.Framework.Interfaces;
using Torritix.Client.Framework.Security;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;

using LorveVan;


namespace Torritix.Optimizer.Plugin.Update
{
    public class DcfUpdater
    {
        /// <summary>
        ///     Used to synchronize initialization.
        /// </summary>
        public Task InitializeTask => _InitializeCompletion.Task;

        /// <summary>
        /// Shared by every instance, so status and error handlers of all DcfUpdater objects run one
        /// at a time.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DcfUpdater));

        private static readonly object _Locker = new object();

        /// <summary>
        /// Invoked with an UpdateToastEvents value whenever a transition should surface a toast:
        /// available, in progress, failure or completed.
        /// </summary>
        public EventHandler DcfUpdaterToastEventHandler = null;

        /// <summary>
        /// Attached to every telemetry event sent by SendUpdateTelemetryEvent.
        /// </summary>
        private readonly EventTag _Tag = new EventTag( "DO-Update" );

        private readonly ITelemetry _ITelemetry;

        //  Use the synchronize the initialization with the caller.
        private readonly TaskCompletionSource<bool> _InitializeCompletion = new TaskCompletionSource<bool>();

        /// <summary>
        /// Initializes a new instance of the <see cref="DcfUpdater"/> class.
        /// </summary>
        /// <param name="agent">The agent.</param>
        /// <param name="cdnUrl">The CDN URL.</param>
        public DcfUpdater(IAgent agent, string cdnUrl)
        {
            _Agent = agent;
            _CdnUrl = cdnUrl;
            // When the router is absent this stays null, and SendUpdateTelemetryEvent then quietly
            // sends nothing.
            _ITelemetry = ((PluginPrinciple)Plugin<Update>.Instance).CommandRouter?.Get<ITelemetry>();

        }

        /// <summary>
        ///     Gets the currently configured agent.
        /// </summary>
        private IAgent _Agent { get; }

        /// <summary>
        ///     Gets or sets the current AutoUpdate plugin.
        /// </summary>
        private IAutoUpdate _AutoUpdate { get; set; }

        /// <summary>
        /// Gets the CDN URL.
        /// </summary>
        private string _CdnUrl { get; }

        /// <summary>
        ///     Gets or sets a value indicating weather download & installation is needed or not.
        /// </summary>
        public bool ShouldDownloadAndInstalled { get; set; }

        /// <summary>
        /// Events for When Error in auto Update .
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Update error args.</param>
        private void AutoUpdateErrorEvent( object sender, IAutoUpdateErrorArgs e )
        {
            lock (_Locker)
            {
                // A null argument leaves the settings untouched and sends no telemetry.
                if (e == null)
                {
                    return;
                }

                AutoUpdateError autoUpdateError = e.Error;
                SendUpdateTelemetryEvent(autoUpdateError.ToString());
                Settings.UpdateInProgress.Value = false;
                _Logger.Error($"{nameof( AutoUpdateErrorEvent )}: Failed to check/update for new version:{e?.Error}");

                // A timeout only gets the logging, telemetry and cleared progress flag above; the
                // other error kinds also adjust availability.
                switch (autoUpdateError)
                {
                    case AutoUpdateError.TimeOut:
                        break;

                    // Failures in check, download, install or base scan keep the update marked
                    // available and raise a Failure toast.
                    case AutoUpdateError.AutoUpdateCheck:
                    case AutoUpdateError.Download:
                    case AutoUpdateError.Install:
                    case AutoUpdateError.BaseScanCheck:
                        Settings.UpdateAvailable.Value = true;
                        Settings.UpdateInProgress.Value = false;
                        DcfUpdaterToastEventHandler?.Invoke(UpdateToastEvents.Failure);
                        break;

                    // None and Unknown clear any earlier availability flag.
                    case AutoUpdateError.None:
                    case AutoUpdateError.Unknown:
                        if (Settings.UpdateAvailable.Value)
                        {
                            Settings.UpdateAvailable.Value = false;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Events for When Staus Changed in auto Update 
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Update status args.</param>
        private void AutoUpdateStatusEvent(object sender, IAutoUpdateStatusArgs e)
        {
            // Exceptions from triggers or the bridge launch are logged here instead of reaching
            // the plugin that raised the event.
            try
            {
                lock (_Locker)
                {
                    if (e == null)
                    {
                        return;
                    }

                    SendUpdateTelemetryEvent(e.Status.ToString());
                    _Logger.Info($"{nameof( AutoUpdateStatusEvent )}: Update plugin state has changed to {e?.Status}");
                    // Keeps the last reported status in settings.
                    Settings.DcfAutoUpdateStatus.Value = e.Status;

                    switch (e.Status)
                    {
                        case AutoUpdateStatus.Initialized:
                            // TrySetResult ignores later Initialized events, so InitializeTask
                            // completes once, on the first.
                            _InitializeCompletion?.TrySetResult( true );
                            break;

                        case AutoUpdateStatus.UpdateAvailable:
                            // Either the AutoApply setting or a StartPollRequest(true) call starts
                            // the download straight away; the one-shot flag is reset so later
                            // checks only notify.
                            if (Settings.AutoApply.Value ||
                                ShouldDownloadAndInstalled)
                            {
                                ShouldDownloadAndInstalled = false;
                                Settings.UpdateInProgress.Value = true;
                                _AutoUpdate.RaiseTrigger(StateTrigger.DownloadAndInstallRequested);
                            }
                            else
                            {
                                Settings.UpdateAvailable.Value = true;
                                DcfUpdaterToastEventHandler?.Invoke( UpdateToastEvents.Available );
                            }

                            break;

                        case AutoUpdateStatus.UpdateReadyToInstall:
                            // Start install
                            _AutoUpdate.RaiseTrigger(StateTrigger.InstallRequested);
                            // Records the version running just before install; the pending-reboot
                            // telemetry reports it as DOPreviousVersion.
                            Settings.UpgradableVersion.Value = (Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version).ToString();
                            break;

                        case AutoUpdateStatus.UpdateInstalledPendingReboot:
                            Settings.UpdateAvailable.Value = false;
                            Settings.UpdateInProgress.Value = false;
                            _Logger.Info($" Torritix Optimizer upgraded to new version.");
                            // With UpdateFromUi at its default of true, the UI is reached through
                            // its protocol before the Completed toast.
                            if (Settings.UpdateFromUi.Value)
                            {
                                CallBridgeApp("delloptimizer.ui://toasthandler/navigate/OnBoardingNotCompleteToastInvoke");
                            }
                            DcfUpdaterToastEventHandler?.Invoke( UpdateToastEvents.Completed );
                            break;
                    }
                }
            }
            catch ( Exception ex )
            {
                _Logger.Error( $"{nameof( AutoUpdateStatusEvent )}:Action on {e?.Status} event.", ex );
            }
        }

        private void CallBridgeApp( string protocol )
        {
            // Only the app's UI scheme followed by letters and slashes passes, as with the
            // toasthandler/navigate path used on pending reboot; anything else is logged and
            // dropped.
            if (protocol == null || !Regex.Match(protocol, @"^delloptimizer\.ui://[A-Za-z/]*$").Success)
            {
                _Logger.Error($"CallBridgeApp: launch protocol must be initialed with TorritixOptimizer UI protocol");
                return;
            }
            string command = $@"{Environment.SystemDirectory}\cmd.exe";
            // The start command hands the URI to whatever handler is registered for its scheme.
            string args = $"/c start {protocol}";
            LogonUser.LaunchProcess(command, args, false);
        }

        /// <summary>
        /// Builds a payload of three pairs: the status text, the running version, and a third that
        /// depends on the status.
        /// </summary>
        private void SendUpdateTelemetryEvent( string dosuStatus )
        {
            if ( dosuStatus == null )
            {
                return;
            }

            List<KeyValuePair<string, string>> payload = new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("DOSU-Status", dosuStatus),
                new KeyValuePair<string, string>("DOCurrentVersion", (Assembly.GetEntryAssembly()?.GetName().Version ?? Assembly.GetExecutingAssembly().GetName().Version).ToString())
            };

            // For UpdateInstalledPendingReboot the third pair carries the version saved at
            // UpdateReadyToInstall; every other status sends an empty DOUpgradableVersion.
            if (AutoUpdateStatus.UpdateInstalledPendingReboot.ToString() == dosuStatus)
            {
                payload.Add(new KeyValuePair<string, string>("DOPreviousVersion", (string)Settings.UpgradableVersion.Value));
            }
            else
            {
                payload.Add(new KeyValuePair<string, string>("DOUpgradableVersion", string.Empty));
            }
            _ITelemetry?.Send(new ComplexEvent(_Tag, payload));
        }
        /// <summary>
        /// Registers For Updates.
        /// </summary>
        /// <returns></returns>
        internal bool RegisterForUpdates()
        {
            try
            {
                // Returns false, without throwing, when the agent has no auto-update plugin
                // loaded.
                _AutoUpdate = (IAutoUpdate)_Agent.FindPluginByType(typeof(IAutoUpdate));

                if (_AutoUpdate == null)
                {
                    _Logger.Error($"{nameof( RegisterForUpdates )}: Failed to load DCF update plugin");
                    return false;
                }

                // EnableTriggeredStates is set further down, so a repeated call returns true here
                // without subscribing the handlers a second time.
                if ( _AutoUpdate.EnableTriggeredStates )
                {
                    _Logger.Info( $"{nameof( RegisterForUpdates )}:DCF registration for update is already initiated." );
                    return true;
                }

                var sslCertVerifier = new SslCertVerifier();
                var jsonSigningVerifier = new JsonSigningManifestDllVerifier("Torritix.Optimizer.UpdatePluginManifest.Resources.manifestData.json");
                var fileAuthenticodeVerifier = new PeAuthenticodeVerifier();

                // Handlers are attached before the registration call, so any status it raises
                // reaches them.
                _AutoUpdate.AutoUpdateStatusEvent += AutoUpdateStatusEvent;
                _AutoUpdate.AutoUpdateErrorEvent += AutoUpdateErrorEvent;

                //Check for update after one minute of DCF start (60 seconds)
                _AutoUpdate.PollingInterval = 99999999;  // Infinite/Manual
                _AutoUpdate.InitialCheckForUpdateDelay = 60;
                _AutoUpdate.EnableTriggeredStates = true;

                // Without plugin settings, the download folders stay at the plugin's own values.
                if (_AutoUpdate.Settings != null)
                {
                    // All three working folders sit under an AutoUpdate folder in the agent's data
                    // directory.
                    string downloadFolder = Path.Combine(_Agent.AgentDataDirectory, "AutoUpdate");
                    _AutoUpdate.Settings.ManifestDownloadsDirectory = Path.Combine(downloadFolder, "ManifestDownloads");
                    _AutoUpdate.Settings.DependencyExtractionDirectory = Path.Combine(downloadFolder, "AUDependencies");
                    _AutoUpdate.Settings.InstallerDownloadsDirectory = Path.Combine(downloadFolder, "InstallerDownloads");
                }

                // The manifest DLL is checked by the SSL, signed-manifest and Authenticode
                // verifiers built above.
                _AutoUpdate.RegisterForUpdates("UpdateRegistration", _CdnUrl, "Torritix.Optimizer.UpdatePluginManifest.dll",
                     sslCertVerifier, jsonSigningVerifier, fileAuthenticodeVerifier);
                return true;

            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof( RegisterForUpdates )}: Failed to register for version Update.", ex);
                return false;
            }
        }

        /// <summary>
        /// Poll for New Update
        /// </summary>
        /// <param name="shouldDownloadAndInstalled"></param>
        /// <returns></returns>
        internal bool StartPollRequest(bool shouldDownloadAndInstalled = false)
        {
            try
            {
                // Set before the trigger, so the UpdateAvailable status that follows sees it.
                ShouldDownloadAndInstalled = shouldDownloadAndInstalled;
                // If registration never stored a plugin, this throws; the catch logs it and
                // returns false.
                _AutoUpdate.RaiseTrigger(StateTrigger.CheckForUpdateRequested);
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof( StartPollRequest )}: Failed to Check For Update.", ex);
                return false;
            }
        }

        /// <summary>
        /// Start Download and Install 
        /// </summary>
        /// <returns></returns>
        internal bool StartDownloadAndInstallRequest()
        {
            try
            {
                // The InProgress toast and flag are raised first; the error handler or the
                // pending-reboot status clears the flag later.
                DcfUpdaterToastEventHandler?.Invoke( UpdateToastEvents.InProgress );
                Settings.UpdateInProgress.Value = true;
                _AutoUpdate.RaiseTrigger(StateTrigger.DownloadAndInstallRequested);
                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof( StartDownloadAndInstallRequest )}: Failed to download and install the new version.", ex);
                return false;
            }
        }
    }

}
