/*
 * Specializes the shared telemetry consent view model for use as an ordinary page. It hides the
 * header, and finishing goes back through the plugin manager to the previous page instead of to
 * the home page.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;
using System.Windows;

namespace NGA.ThickClient.PreferencesPlugin
{
    public class TelemetryConsentPageViewModel : TelemetryConsentViewModelBase
    {
        private readonly IShowPluginManager _showPluginManager;

        public TelemetryConsentPageViewModel(IPrivacyHtmlStorage privacyHtmlStorage,
                                             ILog log,
                                             IShowPluginManager showPluginManager,
                                             ITelemetryConsentService telemetryConsentService,
                                             IDispatcherWrapper dispatcherWrapper,
                                             IConsole console) : base(log, privacyHtmlStorage, telemetryConsentService, dispatcherWrapper, console)
        {
            _showPluginManager = showPluginManager;
            // Only this variant collapses the header; the first-launch view model leaves
            // HeaderVisibility untouched.
            HeaderVisibility = Visibility.Collapsed;
        }

        public override void OnDoneCommand()
        {
            base.OnDoneCommand();
            // Navigates back only after the base done handling has completed.
            _showPluginManager.GoBack();
        }
    }
}
