/*
 * Adds a gear-menu entry that opens the product registration web page from resources in the
 * system's default handler. The constructor creates the log, wraps OpenUrl in a RelayCommand on a
 * new menu item and adds that item to the gear menu. OpenUrl runs later, each time the item is
 * invoked.
 */
using CommunityToolkit.Mvvm.Input;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using NGA.ThickClient.Interfaces;
using NGA.Resources;

namespace NGA.ThickClient.ProductRegistrationPlugin
{
    [Plugin(PluginId, "Product Registration page plugin", Version = PluginVersion, Category = Category.Internal)]
    [Descriptor(Description = TileDetailText)]
    [Publisher(Name = "MyTorritix Product Registration", Support = "Contact DCF Team")]
    public class ProductRegistrationPlugin : IThickClientPlugin
    {
        private const string PluginId = "{223910c4-71ca-4dec-6d73-bee8bd1b2279}";
        private const string PluginName = "Product Registration page plugin";
        private const string PluginVersion = "1.0";
        private readonly ILog? _log;
        private const string TileDetailText = "MyTorritix Product Registration page";

        public ProductRegistrationPlugin(IConsole console, IGearMenu gearMenu)
        {
            _log = console.CreateLog("PRODUCTREG");
            _log.Info($"{nameof(ProductRegistrationPlugin)} - Constructed");

            // The header text and the URL both come from the resource class, so they can change
            // without touching this code.
            var gearMenuItem = new GearMenuItem(Resources.Resources.ProductRegistration_GearMenuItem, new RelayCommand(OpenUrl));
            _log.Trace($"{nameof(ProductRegistrationPlugin)} Gear Item Created - {gearMenuItem.Header}");
            gearMenu.AddGearMenuItem(gearMenuItem, 1);
        }

        private void OpenUrl()
        {
            _log?.Trace($"{nameof(ProductRegistrationPlugin)} OpenUrl triggered.");

            var url = Resources.Resources.Url_TorritixProductRegistration;

            // UseShellExecute must be true so the shell opens the URL with its registered handler,
            // because on .NET Core the default is false and a URL cannot start as an executable.
            var psi = new System.Diagnostics.ProcessStartInfo()
            {
                FileName = url,
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(psi);
        }
    }
}
