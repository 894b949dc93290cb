/*
 * Home page control that loads its markup, then binds to the shared view model the plugin fills
 * with tiles.
 */
using System.Windows.Controls;
using NGA.ThickClient.HomepagePlugin.ViewModels;

namespace NGA.ThickClient.HomepagePlugin
{
    /// <summary>
    /// NgaHomePage.xaml 的交互逻辑
    /// </summary>
    public partial class NgaHomePage : UserControl
    {
        public NgaHomePage()
        {
            InitializeComponent();
            DataContext = NgaHomePageViewModel.Instance;
        }
    }
}
