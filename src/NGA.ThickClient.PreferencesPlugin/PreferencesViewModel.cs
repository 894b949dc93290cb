using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.PluginConditions;
using Torritix.Client.Framework.UX.WPF;
using NGA.Manager.Interfaces;

namespace NGA.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Provides the data for the <see cref="PreferencesView.xaml">Preferences Preference View</see>.
    /// </summary>
    public class PreferencesViewModel : ObservableObject, IPreferencesViewModel, IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Private variable for the privacy notice check status
        /// </summary>
        private bool? _isPrivacyNoticeChecked;

        /// <summary>
        /// Private variable for the notification check status
        /// </summary>
        private bool? _isNotificationsChecked;

        /// <summary>
        /// Private variable for the privacy notice error indicator
        /// </summary>
        private bool _isPrivacyErrorShown;

        /// <summary>
        /// Private variable for the notification error indicator
        /// </summary>
        private bool _isNotificationErrorShown;

        /// <summary>
        /// The text fields start empty so bindings never read null. The constructor fills them from
        /// resources.
        /// </summary>
        private string _privacyNoticeText = string.Empty;
        private string _privacyCopyText = string.Empty;
        private string _notificationsCopyText = string.Empty;
        private string _criticalAlertsText = string.Empty;
        private string _criticalAlertsCopyText = string.Empty;
        private string _restoreText = string.Empty;
        private string _notificationsText = string.Empty;
        /// <summary>
        /// This starts true so that the first GetPluginCondition call queries both services.
        /// </summary>
        private bool _firstTimeActivated = true;
        /// <summary>
        /// notificationId is the key for the stored notification preference, used both when reading
        /// and when writing it.
        /// </summary>
        private readonly Guid telemetryId = new Guid("{E458696A-82E3-4904-9391-784483F0B17E}");
        private readonly Guid notificationId = new Guid("{BBCD730C-10AC-4B40-8365-72AC9BE5155D}");

        /// <summary>
        /// Private variable to manage notification and privacy notice updates
        /// </summary>
        private ManualResetEvent _manualResetEvent = new ManualResetEvent(true);

        /// <summary>
        /// Private variable to manage whether privacy notice updates are saved.
        /// </summary>
        private bool _savePrivacyNoticeSelectionToDb = true;

        /// <summary>
        /// Private variable to manage whether notification updates are saved.
        /// </summary>
        private bool _saveNotificationsSelectionToDb = true;

        /// <summary>
        /// Private variable to enable/disable the privacy notice checkbox box
        /// </summary>
        private bool _isPrivacyNoticeBoxEnabled;

        /// <summary>
        /// Private variable to enable/disable the notification box
        /// </summary>
        private bool _isNotificationBoxEnabled;

        /// <summary>
        /// Private variable to control if the restore button is enabled
        /// </summary>
        private bool _isRestoreEnabled;

        /// <summary>
        /// Private Variable to do restore
        /// </summary>
        private ICommand _restoreCommand;

        /// <summary>
        /// Private variable for the privacy notice command
        /// </summary>
        private ICommand _privacyNoticeCommand;

        /// <summary>
        /// The constructor checks only _console and _log for null. The services are assumed
        /// present, and _dispatcher is used only through null-conditional calls.
        /// </summary>
        private readonly IConsole _console;
        private readonly ILog _log;
        private readonly ITelemetryService _telemetryService;
        private readonly ITelemetryConsentService _telemetryConsentService;
        private readonly IDispatcherWrapper _dispatcher;

        /// <summary>
        /// Private variable to track if object is disposed
        /// </summary>
        private bool _disposed;
        #endregion

        #region Public Properties

        /// <summary>
        /// Public variable for Privacy Notice text
        /// </summary>
        public string PrivacyNoticeText
        {
            get => _privacyNoticeText;
            set => SetProperty(ref _privacyNoticeText, value);
        }

        /// <summary>
        /// Public variable for Privacy Notice Copy text
        /// </summary>
        public string PrivacyCopyText
        {
            get => _privacyCopyText;
            set => SetProperty(ref _privacyCopyText, value);
        }

        /// <summary>
        /// Public variable for Notification copy text
        /// </summary>
        public string NotificationsCopyText
        {
            get => _notificationsCopyText;
            set => SetProperty(ref _notificationsCopyText, value);
        }

        /// <summary>
        /// Public variable for Critical alerts header text
        /// </summary>
        public string CriticalAlertsText
        {
            get => _criticalAlertsText;
            set => SetProperty(ref _criticalAlertsText, value);
        }

        /// <summary>
        /// Public variable for Critical alerts copy text
        /// </summary>
        public string CriticalAlertsCopyText
        {
            get => _criticalAlertsCopyText;
            set => SetProperty(ref _criticalAlertsCopyText, value);
        }

        /// <summary>
        /// Public variable for restore text
        /// </summary>
        public string RestoreText
        {
            get => _restoreText;
            set => SetProperty(ref _restoreText, value);
        }

        /// <summary>
        ///  Public variable for Notification and subscriptions header text
        /// </summary>
        public string NotificationsText
        {
            get => _notificationsText;
            set => SetProperty(ref _notificationsText, value);
        }

        /// <summary>
        /// Public variable to show and hide privacy checkbox indicator
        /// </summary>
        public bool IsPrivacyErrorShown
        {
            get => _isPrivacyErrorShown;
            set => SetProperty(ref _isPrivacyErrorShown, value);
        }

        /// <summary>
        /// Public variable for notification checkbox indicator
        /// </summary>
        public bool IsNotificationErrorShown
        {
            get => _isNotificationErrorShown;
            set => SetProperty(ref _isNotificationErrorShown, value);
        }

        /// <summary>
        ///  Public variable to enable/disable privacy notice selection box
        /// </summary>
        public bool IsPrivacyNoticeBoxEnabled
        {
            get => _isPrivacyNoticeBoxEnabled;

            set => SetProperty(ref _isPrivacyNoticeBoxEnabled, value);
        }

        /// <summary>
        /// Public variable to enable/disable the notification selection box
        /// </summary>
        public bool IsNotificationBoxEnabled
        {
            get => _isNotificationBoxEnabled;

            set => SetProperty(ref _isNotificationBoxEnabled, value);
        }

        /// <summary>
        /// Public variable for privacy notice check status
        /// </summary>
        public bool? IsPrivacyNoticeChecked
        {
            get => _isPrivacyNoticeChecked;
            set
            {
                // True when User Selection event is raised
                if (_savePrivacyNoticeSelectionToDb)
                {
                    // The event is reset before the save and set after it, so
                    // TelemetryConsentService_TelemetryConsentValueChanged, which waits on it,
                    // reads the consent value only once this save has finished. It starts
                    // signalled, so that handler does not block when no save is running.
                    // SetPrivacyNoticeCheckStatus catches its own exceptions and returns false, so
                    // the event is set again after a failed save as well.
                    _ = Task.Run(async () =>
                    {
                        // Reset and Pause the current thread - will not update notification setting until the unelevate call has completed.
                        _manualResetEvent.Reset();

                        // The field and its change notification are updated only after the service
                        // accepts the value. On a failed or refused save, the stored value stays
                        // as it was, and the getter keeps returning the old choice.
                        if (await SetPrivacyNoticeCheckStatus(value))
                        {
                            SetProperty(ref _isPrivacyNoticeChecked, value);
                        }
                        // Release threads waiting for the unelevated call to complete.
                        _manualResetEvent.Set();
                    });
                }
                // This path will be executed when the privacy notice value change event is triggered 
                // and hence NOT raising IPC call to unelevate and set privacy notice 
                // and eventually saving the changed data to DB.  
                else
                {
                    SetProperty(ref _isPrivacyNoticeChecked, value);
                }
            }
        }

        /// <summary>
        /// Public variable for notifications check status
        /// </summary>
        public bool? IsNotificationsChecked
        {
            get => _isNotificationsChecked;
            set
            {
                // True when User Selection event is raised
                if (_saveNotificationsSelectionToDb)
                {
                    // Unlike the privacy path, this path takes no reset event. Nothing waits on
                    // notification saves.
                    _ = Task.Run(async () =>
                    {
                        if (await SetNotificationCheckStatus(value))
                        {
                            SetProperty(ref _isNotificationsChecked, value);
                        }
                    });
                }
                // This path will be executed when the notification value change event is triggered 
                // and hence NOT raising IPC call to unelevate and set notification 
                // and eventually saving the changed data to DB.  
                else
                {
                    SetProperty(ref _isNotificationsChecked, value);
                }
            }
        }
        /// <summary>
        /// Public variable for enabling or disabling  restore
        /// </summary>
        public bool IsRestoreEnabled
        {
            get => _isRestoreEnabled;
            set => SetProperty(ref _isRestoreEnabled, value);
        }

        /// <summary>
        /// Public variable for restore command
        /// </summary>
        public ICommand RestoreCommand
        {
            get => _restoreCommand;
            set => SetProperty(ref _restoreCommand, value);
        }

        /// <summary>
        /// Public variable for privacy notice command
        /// </summary>
        public ICommand PrivacyNoticeCommand
        {
            get => _privacyNoticeCommand;
            set => SetProperty(ref _privacyNoticeCommand, value);
        }

        /// <summary>
        ///  Internal property to check if the preference plugin is running
        /// </summary>
        internal bool IsPreferencePluginRunning { get; private set; }
        
        /// <summary>
        /// Internal property to check if the telemetry consent plugin is running
        /// </summary>
        internal bool IsTelemtryConsentPluginRunning { get; private set; }

        #endregion
        /// <summary>
        /// Initializes a new instance of the ViewModel class. 
        /// </summary>
        /// <param name="console">An instance of the application console.</param>
        /// <param name="log">An instance of the application logger.</param>
        /// <param name="telemetryService">An instance of the telemetry service</param>
        /// <param name="telemetryConsentService">An instance of the telemetry consent service</param>
        /// <param name="dispatcherWrapper">An instance of the dispatcher</param>
        public PreferencesViewModel(IConsole console, ILog log, ITelemetryService telemetryService,
            ITelemetryConsentService telemetryConsentService, IDispatcherWrapper dispatcherWrapper)
        {
            // Only console and log are checked. telemetryService and telemetryConsentService are
            // dereferenced by the subscriptions below, so they must be non-null. dispatcherWrapper
            // may be null, but then every dispatched UI update is skipped.
            Microsoft.Requires.NotNull(console, nameof(console));
            Microsoft.Requires.NotNull(log, nameof(log));
            _console = console;
            _log = log;
            _telemetryService = telemetryService;
            _telemetryConsentService = telemetryConsentService;
            _dispatcher = dispatcherWrapper;
            PrivacyNoticeText = Resources.Resources.PrivacyNoticeText;
            PrivacyCopyText = Resources.Resources.Preferences_PrivacyNotice_Text;
            // The resource text holds a format placeholder, which is filled here with the product
            // name.
            NotificationsCopyText = string.Format(Resources.Resources.Preferences_Notifications_Text, "MyTorritix");
            CriticalAlertsText = Resources.Resources.CriticalAlertsText;
            CriticalAlertsCopyText = Resources.Resources.Preferences_CriticalAlerts_Text;
            RestoreText = Resources.Resources.RestoreAlerts;
            NotificationsText = Resources.Resources.NotificationsText;

            IsRestoreEnabled = false;
            RestoreCommand = new RelayCommand(OnRestoreCommand);
            PrivacyNoticeCommand = new RelayCommand(ShowTelemetryConsentPage);

            // These queue, through the dispatcher, an initial state of errors hidden and boxes
            // enabled. The real state comes from GetPluginCondition and the condition events.
            SetNotificationErrorIndicators(false);
            SetPrivacyNoticeErrorIndicators(false);

            // The view model handles these events until Dispose removes the handlers.
            _telemetryService.PreferencePluginConditionEvent += PreferencePluginConditionChanged;
            _telemetryConsentService.TelemetryConsentPluginConditionEvent += TelemetryConsentPluginConditionChanged;
            _telemetryConsentService.TelemetryConsentValueChanged += TelemetryConsentService_TelemetryConsentValueChanged;
        }

        /// <summary>
        /// Public method to retrieve user settings for privacy and preferences
        /// </summary>
        public async Task RetrieveUserSelection()
        {
            try
            {
                // This must run first, because both retrieve methods branch on the running flags
                // it sets.
                await GetPluginCondition();
                _log.Trace("RetrieveUserSelection entry");
                // These are async void and are not awaited. RetrieveUserSelection finishes before
                // the stored values arrive. Each one catches and logs its own exceptions, because
                // they cannot reach the catch below.
                RetrievePreferenceUserSelection();
                RetrieveTelemetryConsentUserSelection();
            }
            #region exceptions
            catch (Exception ex)
            {
                var message = "Exception occurred in RetrieveUserSelection " + ex.Message;
                _log.Error(ex, message);
                return;
            }
            #endregion
        }
        /// <summary>
        /// A method that implements <see cref="IDisposable"/> interface 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// A private method to retrieve preferences user settings 
        /// </summary>
        private async void RetrievePreferenceUserSelection()
        {
            try
            {
                if (IsPreferencePluginRunning)
                {
                    // With no stored preference, the checkbox keeps its current value, which is
                    // null until something sets it.
                    if (await _telemetryService.UserPreferenceExistAsync(notificationId))
                    {
                        var notificationPreference = await _telemetryService.GetUserPreferenceAsync<NotificationPreference>(notificationId);
                        UpdateNotificationStatus(notificationPreference);
                    }
                }
                else
                {
                    _log.Error("Preference Plugin is unavailable");
                    SetNotificationErrorIndicators(true);
                }
            }
            #region exceptions
            catch (Exception ex)
            {
                var message = "Exception occurred in RetrievePreferenceUserSelection " + ex.Message;
                _log.Error(ex, message);
                return;
            }
            #endregion
        }
        /// <summary>
        /// A private method to retrieve telemetry consent user settings 
        /// </summary>
        private async void RetrieveTelemetryConsentUserSelection()
        {
            try
            {
                if (IsTelemtryConsentPluginRunning)
                {
                    // The bool result is passed as a bool?, so the checkbox always gets a definite
                    // value from this path.
                    bool consentConfirmed = await _telemetryConsentService.GetTelemetryConsentValueAsync();
                    UpdateTelemetryStatus(consentConfirmed);
                }
                else
                {
                    _log.Error("TelemetryConsent Plugin is unavailable");
                    SetPrivacyNoticeErrorIndicators(true);
                }
            }
            #region exceptions
            catch (GetTelemetryConsentException ex)
            {
                var message = "GetTelemetryConsentException occurred in RetrieveTelemetryConsentUserSelection";
                _log.Error(ex, message);
            }
            catch (Exception ex)
            {
                var message = "Exception occurred in RetrieveTelemetryConsentUserSelection";
                _log.Error(ex, message);
            }
            #endregion
        }
        /// <summary>
        ///  Private method to updating the telemetry consent (privacy notice) status.
        /// </summary>
        /// <param name="consentConfirmed"></param>
        private void UpdateTelemetryStatus(bool? consentConfirmed)
        {
            // The property change runs on the dispatcher thread. With no dispatcher, the update is
            // skipped and the checkbox is not refreshed.
            _dispatcher?.BeginInvoke((Action)(() =>
            {
                // Setting the flag to false so that privacy notice value change does not trigger the
                // code to update the value as part of UserSelection.  
                _savePrivacyNoticeSelectionToDb = false;
                // Assigning with the flag cleared takes the direct path in the setter. The value
                // read from the service is shown without being written back to it.
                IsPrivacyNoticeChecked = consentConfirmed;
                _savePrivacyNoticeSelectionToDb = true; // Setting the flag to true again
            }));

        }
        /// <summary>
        /// Private method to update notification status
        /// </summary>
        /// <param name="notificationPreference"></param>
        private void UpdateNotificationStatus(NotificationPreference notificationPreference)
        {
            _dispatcher?.BeginInvoke((Action)(() =>
            {
                // Setting the flag to false so that Notification value change doesnt trigger the code to 
                // update the value as part of UserSelection.   
                _saveNotificationsSelectionToDb = false;
                // A null preference, or one of another type, leaves the checkbox null.
                IsNotificationsChecked = notificationPreference?.ReceiveNotifications;
                _saveNotificationsSelectionToDb = true; // Setting the flag to true again
            }));
        }
        /// <summary>
        /// Private method set the privacy notice status in elevated and unelevated mode
        /// based on telemetry consent service condition 
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private async Task<bool> SetPrivacyNoticeCheckStatus(bool? status)
        {
            _log.Trace("SetPrivacyNoticeCheckStatus Setting privacy notice checkbox status");
            try
            {
                // A null (indeterminate) status is never saved. It shows the error and returns
                // false, so the checked value is not changed.
                if (status != null && IsTelemtryConsentPluginRunning)
                {
                    // The null check above means status has a value here.
                    var telemetryConsentValue = (bool)status;
                    await _telemetryConsentService.UpdateTelemetryConsentValueUnelevatedAsync(telemetryConsentValue, CancellationToken.None);
                    IsPrivacyErrorShown = false;
                    return true;
                }
                else
                {
                    IsPrivacyErrorShown = true;
                }
            }
            #region exceptions
            catch (Exception ex)
            {
                IsPrivacyErrorShown = true;
                var message = "Exception occurred in SetPrivacyNoticeCheckStatus " + ex.Message;
                _log?.Error(ex, message);
            }
            #endregion
            return false;
        }
        /// <summary>
        /// A private method to update notification check status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        private async Task<bool> SetNotificationCheckStatus(bool? status)
        {
            _log.Trace("SetNotificationCheckStatus Setting notification checkbox status");
            try
            {
                // As in SetPrivacyNoticeCheckStatus, null or a stopped plugin is reported as an
                // error, not saved.
                if (status != null && IsPreferencePluginRunning)
                {
                    bool notificationSelection = (bool)status;
                    var serializableItem = new NotificationPreference
                    {
                        ReceiveNotifications = notificationSelection
                    };
                    // This is stored under notificationId, the same key that
                    // RetrievePreferenceUserSelection checks and reads.
                    await _telemetryService.SetUserPreferenceAsync(notificationId, serializableItem);
                    IsNotificationErrorShown = false;
                    return true;
                }
                else
                {
                    IsNotificationErrorShown = true;
                }
            }
            #region exceptions
            catch (Exception ex)
            {
                IsNotificationErrorShown = true;
                var message = "Exception occurred in SetNotificationCheckStatus " + ex.Message;
                _log?.Error(ex, message);
            }
            #endregion
            return false;
        }
        /// <summary>
        /// A private method to emit restore button clicked event via console raising event
        /// </summary>
        private void OnRestoreCommand()
        {
            _log.Info("OnRestoreCommand - Raising 'restore button clicked' event");
            // The button is disabled before the event is raised, so repeated clicks raise it once
            // until something enables it again.
            IsRestoreEnabled = false;
            // The event is raised under this fixed identifier, with this view model as the sender.
            _console.RaiseEvent("{03d28b97-7e26-40ee-b953-17667b792095}", this, EventManagerArgs.Empty);
        }
        /// <summary>
        /// A private method for showing telemetry consent page
        /// </summary>
        private void ShowTelemetryConsentPage()
        {
            _log.Info("Navigating to Telemetry consent page");
            // The consent page is opened by its plugin identifier.
            _console.ShowPluginById("{80B32010-684C-46AF-98B4-2AC5C1FED3C1}");
        }
        /// <summary>
        /// A private method for telemetry service async condition - called once when the view model is created
        /// </summary>
        /// <returns></returns>
        private async Task GetPluginCondition()
        {
            // Only the first call queries the services. After that, the flags change only through
            // the condition events.
            if (!_firstTimeActivated)
            {
                return;
            }
            _log.Info("GetPluginCondition Checks plugin condition");
            var condition = await _telemetryService.GetPreferencePluginConditionAsync();
            // Any condition other than PluginRunningCondition, including null, counts as not
            // running.
            IsPreferencePluginRunning = condition is PluginRunningCondition;
            var telemetryCondition = await _telemetryConsentService.GetTelemetryConsentPluginConditionAsync();
            IsTelemtryConsentPluginRunning = telemetryCondition is PluginRunningCondition;
            // This is cleared only after both queries succeed. If either one throws, the next call
            // queries again.
            _firstTimeActivated = false;
        }
        /// <summary>
        /// A private method to emit preference plugin condition changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="condition"></param>
        private void PreferencePluginConditionChanged(object sender, PluginCondition condition)
        {
            _log.Trace("PreferencePluginConditionChanged Received plugin condition changed");
            // A null condition keeps the previous running flag and indicators.
            if (condition is null)
            {
                _log.Info("PreferencePluginConditionChanged Plugin condition is null");
                return;
            }
            IsPreferencePluginRunning = condition is PluginRunningCondition;
            // The indicator is the inverse of the running flag. When the plugin is down, the error
            // shows and the checkbox is disabled; when it runs, the reverse.
            SetNotificationErrorIndicators(!IsPreferencePluginRunning);
        }
        /// <summary>
        /// A private method to handle the telemetry consent plugin condition changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="condition"></param>
        private void TelemetryConsentPluginConditionChanged(object sender, PluginCondition condition)
        {
            _log.Trace("TelemetryConsentPluginConditionChanged Received plugin condition changed");
            if (condition is null)
            {
                _log.Info("TelemetryConsentPluginConditionChanged Plugin condition is null");
                return;
            }
            IsTelemtryConsentPluginRunning = condition is PluginRunningCondition;
            SetPrivacyNoticeErrorIndicators(!IsTelemtryConsentPluginRunning);
        }

        private void SetNotificationErrorIndicators(bool isError)
        {
            // With a null dispatcher, the indicators never change. The error and enabled states
            // are always set together, as opposites.
            _dispatcher?.BeginInvoke((Action)(() =>
            {
                IsNotificationErrorShown = isError;
                IsNotificationBoxEnabled = !isError;
            }));
        }

        private void SetPrivacyNoticeErrorIndicators(bool isError)
        {
            _dispatcher?.BeginInvoke((Action)(() =>
            {
                IsPrivacyErrorShown = isError;
                IsPrivacyNoticeBoxEnabled = !isError;
            }));
        }

        /// <summary>
        /// Private method to update privacy notice toggle if the telemetry info is changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private async void TelemetryConsentService_TelemetryConsentValueChanged(object sender, EventArgs eventArgs)
        {
            try
            {
                _log.Trace("TelemetryConsentService_TelemetryConsentValueChanged - Received TelemetryConsent value changed");

                // Wait for the IPC unelevated call to finish.  While waiting, this thread will be idle
                _manualResetEvent.WaitOne();

                // This is read after the wait, so it reflects any condition change that arrived
                // during a save.
                if (IsTelemtryConsentPluginRunning)
                {
                    var telemetryConsentValue = await _telemetryConsentService.GetTelemetryConsentValueAsync();

                    // A nullable comparison, so a null checkbox differs from both true and false.
                    // The property is assigned only when the shown value is stale.
                    if (IsPrivacyNoticeChecked != telemetryConsentValue)
                    {
                        // Setting the flag to false so that checkbox value change doesnt trigger the code to 
                        // update the value as part of privacy notice event.   
                        _savePrivacyNoticeSelectionToDb = false;
                        // Same pattern as UpdateTelemetryStatus: the value just read from the
                        // service is displayed without being saved again. Restoring the flag right
                        // after is enough, because the setter reads it synchronously.
                        IsPrivacyNoticeChecked = telemetryConsentValue;
                        _savePrivacyNoticeSelectionToDb = true; // Setting the flag to true again
                    }
                }
                else
                {
                    _log.Error("TelemetryConsent Plugin is unavailable - TelemetryConsentService_TelemetryConsentValueChanged");
                }
            }
            #region exceptions
            catch (GetTelemetryConsentException ex)
            {
                var message = "GetTelemetryConsentException occurred in TelemetryConsentService_TelemetryConsentValueChanged";
                _log.Error(ex, message);
            }
            catch (Exception ex)
            {
                var message = "Exception occurred in TelemetryConsentService_TelemetryConsentValueChanged";
                _log.Error(ex, message);
            }
            #endregion
        }

        /// <summary>
        /// A private method to dispose off the unwanted memory allocation.
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first. Removing the handlers stops the services
            // from calling into this instance, and from holding it through their delegates.
            if (!_disposed)
            {
                // No finalizer calls this with false, so all of the cleanup runs only from
                // Dispose().
                if (disposing)
                {
                    if (_telemetryConsentService != null)
                    {
                        _telemetryConsentService.TelemetryConsentPluginConditionEvent -= TelemetryConsentPluginConditionChanged;
                        _telemetryConsentService.TelemetryConsentValueChanged -= TelemetryConsentService_TelemetryConsentValueChanged;
                    }
                    if (_telemetryService != null)
                    {
                        _telemetryService.PreferencePluginConditionEvent -= PreferencePluginConditionChanged;
                    }
                }
                _disposed = true;
            }
        }
    }
}
