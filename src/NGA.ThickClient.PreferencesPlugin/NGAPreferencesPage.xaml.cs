using System.Windows.Controls;

namespace NGA.ThickClient.PreferencesPlugin
{
    /// <summary>
    /// The preferences page; its view model comes from the preferences plugin, which configures
    /// it when the page is first shown.
    /// </summary>
    public partial class NGAPreferencesPage : UserControl
    {
        public NGAPreferencesPage()
        {
            InitializeComponent();
            DataContext = NgaPreferencesPlugin.PreferencesPluginIoc.GetService<IPreferencesViewModel>();
        }
    }
}
