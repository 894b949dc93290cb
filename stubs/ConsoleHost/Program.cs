// The console's part, once, for what runs without WPF (see ExampleConsole): against the running
// notification manager, reached through the interfaces it publishes, it loads the page plugins,
// invokes each gear menu item, drives the About, home page and preferences view models and the
// privacy notice storage, and prints what comes back. The plugins' log goes to Console.log in the
// console's data folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NGA.Manager.Interfaces;
using NGA.ThickClient.AboutPlugin;
using NGA.ThickClient.HomepagePlugin.ViewModels;
using NGA.ThickClient.Interfaces;
using NGA.ThickClient.PreferencesPlugin;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Ipc;
using Torritix.Client.Framework.UX.WPF;
using SessionHelper = NGA.Common.SessionHelper;

namespace ConsoleHost
{
    internal static class Program
    {
        private const string Manager = "NGA.NotificationManager";
        private static readonly Guid NotificationPreferenceId = new Guid("{BBCD730C-10AC-4B40-8365-72AC9BE5155D}");

        private static int Main()
        {
            string dataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Torritix", "MyTorritix");
            Directory.CreateDirectory(dataDirectory);
            string logFile = Path.Combine(dataDirectory, "Console.log");
            using (var log = new StreamWriter(logFile, append: true) { AutoFlush = true })
            using (var console = new ExampleConsole(dataDirectory, Manager, log))
            {
                if (PublishedInterfaceClient.Get<IPreferenceUnelevated>(Manager) == null)
                {
                    Console.Error.WriteLine($"{Manager} is not running");
                    return 1;
                }

                Console.WriteLine($"Plugin log: {logFile}");
                console.LoadPlugins(AppDomain.CurrentDomain.BaseDirectory);
                foreach (IConsolePlugin plugin in console.Plugins)
                {
                    Console.WriteLine($"Loaded {plugin.GetType().Name} {ExampleConsole.IdOf(plugin):B}" + (plugin is IConsolePagePlugin page ? $" \"{page.HeaderText}\"" : ""));
                }

                var preferences = console.FindPluginByType<INgaPreferencesPlugin>();
                string privacyHtml = preferences.PrivacyHtmlStorage.FilePath;
                Console.WriteLine(File.Exists(privacyHtml)
                    ? $"Privacy notice: {privacyHtml} ({new FileInfo(privacyHtml).Length} bytes, locked: {preferences.PrivacyHtmlStorage.Locked})"
                    : "Privacy notice not written (see the log)");
                Console.WriteLine("Pages queued before the home page: "
                                  + (console.HomePageQueue.Count == 0 ? "none" : string.Join(", ", console.HomePageQueue.Select(q => $"{q.Page.Plugin?.GetType().Name} (priority {q.Priority})"))));

                foreach (GearMenuItem item in console.GearMenu)
                {
                    Run($"Gear \"{item.Header}\"", () =>
                    {
                        console.Shown.Clear();
                        item.Command.Execute(null);
                        return "shows " + string.Join(", ", console.Shown);
                    });
                }

                DriveAbout(console);
                DriveHomePage(console);
                DrivePreferences(console);

                Run("Telemetry consent page", () =>
                {
                    console.Show(console.Plugins.OfType<TelemetryConsentPagePlugin>().Single());
                    return "shown";
                });
                console.Dispose();
                Console.WriteLine($"Console closed; privacy notice still there: {File.Exists(privacyHtml)}");
            }

            return 0;
        }

        private static void DriveAbout(ExampleConsole console)
        {
            var plugin = console.Plugins.OfType<AboutPlugin>().Single();
            console.Show(plugin);
            // Where AboutView, a page of the plugin's own assembly, reads it.
            var container = (CommunityToolkit.Mvvm.DependencyInjection.Ioc)typeof(AboutPlugin).GetField("AboutPluginIoc", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            IAboutViewModel about = container.GetService<IAboutViewModel>();
            IProductInfo info = about.ProductInfo;
            Console.WriteLine($"About: {info.ProductName} {info.Version} (build {info.BuildVersion}, {info.BuildDate}) {info.Copyright}");
            Console.WriteLine($"About: {about.MainText} | {about.LicenseAgreementText} | {about.PrivacyNoticeText} | {about.CopyrightText}");
            Run("About OK", () =>
            {
                console.Shown.Clear();
                about.OkCommand.Execute(null);
                return "shows " + string.Join(", ", console.Shown);
            });
            Run("About link Url_PrivacyNotice", () =>
            {
                about.LinkCommand.Execute("Url_PrivacyNotice");
                return "opened";
            });
        }

        private static void DriveHomePage(ExampleConsole console)
        {
            var home = console.FindPluginByType<IThickClientHomePagePlugin>();
            console.Show(home);
            var support = new TileModel { TitleText = "Support" };
            var updates = new TileModel { TitleText = "Updates" };
            var offer = new TileModel { TitleText = "Offer" };
            home.AddTileToHomePage(support, 2);
            home.AddTileToHomePage(updates, 1);
            home.AddTileToHomePage(offer, 1, Constants.HomePageRecommendationsRegionId);
            Console.WriteLine($"Home page \"{home.HeaderText}\": control center [{string.Join(", ", NgaHomePageViewModel.Instance.ControlCenterModels.Select(t => $"{t.Position}:{t.TileModel.TitleText}"))}], "
                              + $"recommendations [{string.Join(", ", NgaHomePageViewModel.Instance.RecommendationsModels.Select(t => $"{t.Position}:{t.TileModel.TitleText}"))}]");
            Console.WriteLine($"Home page finds \"Support\": {home.FindTileOnHomePage("Support")?.TitleText}, position 1: {home.FindTileOnHomePageAtPosition(1)?.TitleText}, "
                              + $"\"Offer\" in the control center: {home.FindTileOnHomePage("Offer")?.TitleText ?? "none"}, in recommendations: {home.FindTileOnHomePage("Offer", Constants.HomePageRecommendationsRegionId)?.TitleText}");
            home.RemoveTileFromHomePage(support);
            home.RemoveTileFromHomePage(updates);
            Console.WriteLine($"Home page after removing both control-center tiles: has tiles {home.HasTiles}, \"Support\" found: {home.FindTileOnHomePage("Support") != null}");
            home.RemoveTileFromHomePage(offer, Constants.HomePageRecommendationsRegionId);
            Console.WriteLine($"Home page after removing \"Offer\": has tiles {home.HasTiles}");
        }

        /// <summary>
        /// Shows the preferences page, then changes each choice, printing what the notification
        /// manager's plugins hold after the change; the next run starts from what they kept.
        /// </summary>
        private static void DrivePreferences(ExampleConsole console)
        {
            console.Show(console.FindPluginByType<INgaPreferencesPlugin>());
            // Where NGAPreferencesPage reads it.
            var page = (PreferencesViewModel)NgaPreferencesPlugin.PreferencesPluginIoc.GetService<IPreferencesViewModel>();
            WaitFor(() => page.IsNotificationsChecked != null && page.IsPrivacyNoticeChecked != null);
            Console.WriteLine($"Preferences: notifications {Show(page.IsNotificationsChecked)} (box enabled {page.IsNotificationBoxEnabled}, error {page.IsNotificationErrorShown}), "
                              + $"telemetry consent {Show(page.IsPrivacyNoticeChecked)} (box enabled {page.IsPrivacyNoticeBoxEnabled}, error {page.IsPrivacyErrorShown})");

            string sid = SessionHelper.GetSidForSessionId(Platform.Instance.GetActiveUserSessionId());
            var store = PublishedInterfaceClient.Get<IPreferenceUnelevated>(Manager);
            var consent = PublishedInterfaceClient.Get<ITelemetryConsentUpdateUnelevated>(Manager);
            bool notifications = !(page.IsNotificationsChecked ?? true);
            page.IsNotificationsChecked = notifications;
            WaitFor(() => page.IsNotificationsChecked == notifications);
            Run($"Notifications checked {notifications}", () => $"the preference plugin holds {store.GetUserPreferenceAsync(sid, NotificationPreferenceId).Result} for {sid}");

            bool telemetry = !(page.IsPrivacyNoticeChecked ?? false);
            page.IsPrivacyNoticeChecked = telemetry;
            WaitFor(() => page.IsPrivacyNoticeChecked == telemetry);
            Run($"Telemetry consent checked {telemetry}", () => $"the consent plugin holds {consent.GetTelemetryConsentAsync().Result}");

            console.RaiseEvent("{ea95fe1c-9672-4d27-bb9c-ae946f1cf2cb}", console, EventManagerArgs.Empty);
            Console.WriteLine($"EnableRestore event: restore enabled {page.IsRestoreEnabled}");
            page.RestoreCommand.Execute(null);
            Console.WriteLine($"Restore: raised {console.RaisedEvents.Last()}, restore enabled {page.IsRestoreEnabled}");
            console.Shown.Clear();
            page.PrivacyNoticeCommand.Execute(null);
            Console.WriteLine($"Privacy notice link: shows {string.Join(", ", console.Shown)}");
        }

        private static string Show(bool? value) => value?.ToString() ?? "unknown";

        /// <summary>Waits up to 10 s for what the view model does on its own threads.</summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(10); !condition() && DateTime.UtcNow < end;)
            {
                Thread.Sleep(50);
            }
        }

        private static void Run(string what, Func<string> action)
        {
            try
            {
                Console.WriteLine($"{what}: {action()}");
            }
            catch (Exception e)
            {
                Console.WriteLine($"{what}: {e.GetType().Name}: {e.Message}");
            }
        }
    }
}
