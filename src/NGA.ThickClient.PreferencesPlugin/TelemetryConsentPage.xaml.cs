using System.Windows.Controls;

namespace NGA.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// The telemetry consent page; its view model comes from the consent page plugin, which
    /// configures it when the page is first shown.
    /// </summary>
    public partial class TelemetryConsentPage : UserControl
    {
        public TelemetryConsentPage()
        {
            InitializeComponent();
            DataContext = TelemetryConsentPagePlugin.TelemetryConsentPagePluginIoc.GetService<ITelemetryConsentViewModel>();
        }
    }
}
