using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;

namespace NGA.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// Provides the data for the telemetry consent page: the privacy notice (Privacy.html) and the
    /// user's consent, read from and saved to the telemetry consent service.
    /// </summary>
    public class TelemetryConsentViewModelBase : ObservableObject, ITelemetryConsentViewModel
    {
        private readonly ILog _log;
        private readonly IPrivacyHtmlStorage _privacyHtmlStorage;
        private readonly ITelemetryConsentService _telemetryConsentService;
        private readonly IDispatcherWrapper _dispatcher;

        private bool? _isConsentChecked;
        private Visibility _headerVisibility = Visibility.Visible;

        public TelemetryConsentViewModelBase(ILog log, IPrivacyHtmlStorage privacyHtmlStorage, ITelemetryConsentService telemetryConsentService,
            IDispatcherWrapper dispatcherWrapper, IConsole console)
        {
            _log = log;
            _privacyHtmlStorage = privacyHtmlStorage;
            _telemetryConsentService = telemetryConsentService;
            _dispatcher = dispatcherWrapper;
            DoneCommand = new RelayCommand(OnDoneCommand);
        }

        public string HeaderText => Resources.Resources.Preferences_Title + " MyTorritix";

        public string ConsentText => Resources.Resources.Preferences_PrivacyNotice_Text;

        public string DoneText => Resources.Resources.Ok_Button;

        /// <summary>The privacy notice the page shows; null until the preferences plugin has written it.</summary>
        public Uri PrivacyHtmlUri => string.IsNullOrEmpty(_privacyHtmlStorage.FilePath) ? null : new Uri(_privacyHtmlStorage.FilePath);

        /// <summary>The consent shown; null until it has been read.</summary>
        public bool? IsConsentChecked
        {
            get => _isConsentChecked;
            set => SetProperty(ref _isConsentChecked, value);
        }

        public Visibility HeaderVisibility
        {
            get => _headerVisibility;
            set => SetProperty(ref _headerVisibility, value);
        }

        public ICommand DoneCommand { get; }

        public async void GetTelemetryPreferences()
        {
            try
            {
                bool consent = await _telemetryConsentService.GetTelemetryConsentValueAsync();
                _dispatcher?.BeginInvoke(() => IsConsentChecked = consent);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "GetTelemetryPreferences - Cannot read the telemetry consent");
            }
        }

        /// <summary>Saves the consent shown; nothing while none is shown.</summary>
        public async void SaveTelemetryPreferences()
        {
            try
            {
                if (IsConsentChecked is bool consent)
                {
                    await _telemetryConsentService.UpdateTelemetryConsentValueUnelevatedAsync(consent, CancellationToken.None);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "SaveTelemetryPreferences - Cannot save the telemetry consent");
            }
        }

        /// <summary>The user is done with the page: the consent shown is saved.</summary>
        public virtual void OnDoneCommand()
        {
            SaveTelemetryPreferences();
        }
    }
}
