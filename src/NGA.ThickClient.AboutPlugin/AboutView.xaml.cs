/*
 * Code-behind for the About page that binds it to the view model resolved from the plugin's static
 * container, leaving DataContext unset when none is resolved.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;

namespace NGA.ThickClient.AboutPlugin
{
    [ExcludeFromCodeCoverage]
    public partial class AboutView : UserControl
    {
        private readonly IAboutViewModel _aboutViewModel;

        public AboutView()
        {
            InitializeComponent();
            this._aboutViewModel = AboutPlugin.AboutPluginIoc?.GetService<IAboutViewModel>();

            if (this._aboutViewModel != null)
            {
                this.DataContext = this._aboutViewModel;
            }
        }
    }
}
