/*
 * Specializes the shared telemetry consent view model for a first-launch flow, where finishing
 * leads to the home page. The console is handed to the base class and also kept here for that
 * final navigation.
 */
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.UX.WPF;

namespace NGA.ThickClient.PreferencesPlugin
{
    public class TelemetryConsentFirstLaunchViewModel : TelemetryConsentViewModelBase
    {
        private readonly IConsole _console;

        public TelemetryConsentFirstLaunchViewModel(IPrivacyHtmlStorage privacyHtmlStorage,
                                                    IConsole console,
                                                    ILog log,
                                                    ITelemetryConsentService telemetryConsentService,
                                                    IDispatcherWrapper dispatcherWrapper) : base(log, privacyHtmlStorage, telemetryConsentService, dispatcherWrapper, console)
        {
            // Kept alongside the base's own reference so the override below can navigate.
            _console = console;
        }

        public override void OnDoneCommand()
        {
            base.OnDoneCommand();
            // Runs only after the base done handling has returned.
            _console.ShowHomePage();
        }
    }
}
