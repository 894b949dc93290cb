/*
 * Adds a User Guides entry to the gear menu that opens a link from the resources. The constructor
 * creates a log, builds the menu item with a command bound to OpenUrl, and inserts it at index 1.
 * Choosing the item runs OpenUrl, which hands the link to the operating system.
 */
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using NGA.ThickClient.Interfaces;
using System.Diagnostics;

namespace NGA.ThickClient.UserGuidesPlugin
{
    [Plugin(PluginId, PluginName, Category = Category.DeviceIdentity, Version = PluginVersion)]
    [Descriptor(Description = TileDetailText)]
    [Publisher(Name = "MyTorritix", Support = "Contact DCF Team")]
    public class UserGuidesPlugin : IThickClientPlugin
    {
        const string PluginId = "{A49769CA-4FCC-46FD-A94C-1AA3B3DB2C97}";
        const string PluginName = "User Guides page plugin";
        const string PluginVersion = "1.0";
        const string TileDetailText = "MyTorritix User Guides page";

        private readonly ILog _log;

        public UserGuidesPlugin(IConsole console, IGearMenu gearMenu)
        {
            this._log = console.CreateLog("UserGuides");
            _log.Info("UserGuidesPlugin - Constructed");

            // RelayCommand is given no can-execute delegate, so the menu item is always enabled.
            GearMenuItem gearItem = new GearMenuItem(Resources.Resources.UserGuide_GearMenuItem, new RelayCommand(OpenUrl));
            _log.Trace("UserGuidesPlugin Gear Item Created - " + gearItem.Header);

            // Placed as the 2nd option
            gearMenu.AddGearMenuItem(gearItem, 1);   

        }

        private void OpenUrl()
        {
            _log.Trace("UserGuidesPlugin OpenUrl triggered.");
            string url = Resources.Resources.UserGuideUrl;
            // UseShellExecute must be true so the shell opens the URL with its default handler.
            // With it false, Process.Start would try to run the URL as an executable and fail.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
        }
    }
}
