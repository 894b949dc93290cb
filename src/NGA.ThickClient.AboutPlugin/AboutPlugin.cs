/*
 * Registers an About page with the console host. The constructor adds a gear-menu entry whose
 * command asks the console to show this plugin by its id. The host's OnShown call builds a small
 * dependency-injection container in the static AboutPluginIoc, so the view, which has no
 * constructor arguments, can pull its view model from it. ProductInfoService fills a shared
 * ProductInfo from the executing assembly's file metadata and from resource strings when the view
 * model is first created.
 */
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.UX.WPF;
using NGA.ThickClient.Interfaces;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using NGA.Resources;

namespace NGA.ThickClient.AboutPlugin
{
    [Plugin(PluginId, PluginName, Version = PluginVersion,
        Category = Category.ViewPage)]
    [Descriptor(Description = TileDetailText)]
    [Publisher(Name = "MyTorritix AboutPlugin", Support = "Contact DCF Team")]
    [ExcludeFromCodeCoverage]
    public class AboutPlugin : IConsoleTakeoverPagePlugin, IConsolePagePlugin, IConsolePlugin, IFrameworkPlugin, IConsolePluginSupportsActivations, IThickClientPlugin
    {
        /// <summary>
        /// Plugin identity passed to the Plugin attribute and reused by ShowAboutView, so both must
        /// stay the same string for the gear item to open this page.
        /// </summary>
        private const string PluginId = "{0368DF6B-3C30-49F7-B601-001044C3218D}";
        private const string PluginName = "About View plugin";
        private const string PluginVersion = "1.0";
        private const string TileDetailText = "Display About page";

        private readonly ILog _log;
        private readonly IConsole _console;

        private bool _isConfigured;

        /// <summary>
        /// Process-wide container read by AboutView; it holds no services until ConfigureServices
        /// runs.
        /// </summary>
        internal static readonly Ioc AboutPluginIoc = new();

        public string HeaderText => string.Format(Resources.Resources.AboutView_Gear_Text, "MyTorritix");

        public Type PageType => typeof(AboutView);

        public AboutPlugin(IConsole console, IGearMenu gearMenu)
        {
            this._console = console;
            this._log = console.CreateLog("ABOUT");
            this._log.Info("AboutView - Constructed");

            var item = new GearMenuItem(
                string.Format(Resources.Resources.AboutView_Gear_Text, "MyTorritix"),
                new RelayCommand(this.ShowAboutView));
            gearMenu.AddGearMenuItem(item, 2);
        }

        private void ShowAboutView()
        {
            this._log.Info("ShowAboutView - shown");
            this._console.ShowPluginById(PluginId);
        }

        private void ConfigureServices()
        {
            // Guards the one-time setup: OnShown runs on every display, and the shared Ioc
            // instance accepts ConfigureServices only once, so a second call would fail.
            if (this._isConfigured)
            {
                return;
            }

            // Every registration is a singleton, so the view model and its ProductInfo are built
            // on first resolution and reused each later time the page is shown.
            var services = new ServiceCollection()
                .AddSingleton<IConsole>(this._console)
                .AddSingleton(this._log)
                .AddSingleton<IAboutViewModel, AboutViewModel>()
                .AddSingleton<IProductInfoService, ProductInfoService>()
                .AddSingleton<IProductInfo, ProductInfo>()
                .BuildServiceProvider();
            AboutPluginIoc.ConfigureServices(services);
            this._isConfigured = true;
        }

        public void OnActivated()
        {
            // not used at this time
        }

        public void OnDeactivated()
        {
            // Not used at this time
        }

        public void OnShown()
        {
            this.ConfigureServices();
        }
    }

    public class ProductInfoService : IProductInfoService
    {
        private readonly IProductInfo _productInfo;

        public ProductInfoService(IProductInfo productInfo)
        {
            this._productInfo = productInfo;
        }

        public IProductInfo GetProductInfo()
        {
            var assembly = Assembly.GetExecutingAssembly();
            this._productInfo.ProductName = string.Format(Resources.Resources.MYDELL_CONSOLE, "MyTorritix");
            this._productInfo.Copyright = FileVersionInfo.GetVersionInfo(assembly.Location).LegalCopyright ?? string.Empty;
            this._productInfo.BuildVersion = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion ?? string.Empty;
            this._productInfo.Version = Resources.Resources.AboutView_Version_Text;
            var dateTime = new FileInfo(assembly.Location).LastWriteTime;
            // BuildDate is the assembly file's last write time; en-US formatting keeps the text
            // the same for every user culture, for example month/day/year order.
            this._productInfo.BuildDate = dateTime.ToString(new CultureInfo("en-US"));
            return this._productInfo;
        }
    }
}
