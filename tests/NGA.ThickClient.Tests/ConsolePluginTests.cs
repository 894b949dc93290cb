using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ConsoleHost;
using Microsoft.Win32;
using NGA.Manager.Interfaces;
using Torritix.Tests.Shared;
using NGA.ThickClient.AboutPlugin;
using NGA.ThickClient.Interfaces;
using NGA.ThickClient.PreferencesPlugin;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Common.Annotations;
using Torritix.Client.Framework.Ipc;
using Torritix.Client.Framework.UX.WPF;
using Xunit;
using SessionHelper = NGA.Common.SessionHelper;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NGA.ThickClient.Tests
{
    /// <summary>
    /// The page plugins as the console creates them (the console example), with a registry of
    /// their own.
    /// </summary>
    public class ConsolePluginTests : IDisposable
    {
        private const string Manager = "NGA.NotificationManager";
        private const string PreferencesPageId = "{858910c4-72ca-4dec-8d73-bee7bd2b3346}";
        private const string AboutPageId = "{0368df6b-3c30-49f7-b601-001044c3218d}";
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        static ConsolePluginTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "NGA.ThickClient.Tests.Registry"));
            // A process started outside any session gets one, as a user's logon would give it.
            if (getsid(0) == 0)
            {
                setsid();
            }
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Torritix", false);
            try
            {
                Directory.Delete(_root, true);
            }
            catch (IOException)
            {
                // A plugin's background writer may still be finishing; the temp folder stays.
            }
        }

        [Fact]
        public void GearMenuListsItemsByPositionAndOpensThePreferencesAndAboutPages()
        {
            ExampleConsole console = Load(null);

            Assert.Equal(new[] { "Preferences", "Register your product", "User guides", "About MyTorritix" }, console.GearMenu.Select(i => i.Header));
            console.GearMenu[0].Command.Execute(null);
            console.GearMenu[3].Command.Execute(null);
            Assert.Equal(new[] { PreferencesPageId, AboutPageId }, console.Shown);
        }

        [Fact]
        public void AboutPageShowsTheBuildAndOkReturnsHome()
        {
            ExampleConsole console = Load(null);
            console.Show(console.Plugins.OfType<AboutPlugin.AboutPlugin>().Single());
            IAboutViewModel about = AboutPlugin.AboutPlugin.AboutPluginIoc.GetService<IAboutViewModel>();

            Assert.Equal("MyTorritix", about.ProductInfo.ProductName);
            Assert.Equal("1.0.0.0", about.ProductInfo.BuildVersion);
            about.OkCommand.Execute(null);
            Assert.Equal("home", console.Shown.Single());
        }

        [Fact]
        public void HomePageKeepsEachRegionsTilesInPositionOrder()
        {
            var home = Load(null).FindPluginByType<IThickClientHomePagePlugin>();
            TileModel second = new TileModel { TitleText = "B" }, first = new TileModel { TitleText = "A" }, recommended = new TileModel { TitleText = "A" };
            home.AddTileToHomePage(second, 2);
            home.AddTileToHomePage(first, 1);
            home.AddTileToHomePage(recommended, 2, Constants.HomePageRecommendationsRegionId);
            home.AddTileToHomePage(new TileModel { TitleText = "lost" }, 1, Guid.NewGuid());

            Assert.Same(first, home.FindTileOnHomePage("A"));
            Assert.Same(recommended, home.FindTileOnHomePage("A", Constants.HomePageRecommendationsRegionId));
            Assert.Same(second, home.FindTileOnHomePageAtPosition(2));
            home.RemoveTileFromHomePage(first);
            home.RemoveTileFromHomePage(second);
            Assert.True(home.HasTiles);
            home.RemoveTileFromHomePage(recommended, Constants.HomePageRecommendationsRegionId);
            Assert.False(home.HasTiles);
        }

        [Fact]
        public void StartWritesAndLocksThePrivacyNoticeAndQueuesTheFirstLaunchPageWhileNoConsentIsConfirmed()
        {
            ExampleConsole console = Load(null, new FirstLaunchPage());
            string privacyHtml = Path.Combine(_root, "Privacy.html");

            Assert.Contains("Torritix Privacy Notice", File.ReadAllText(privacyHtml));
            Assert.True(console.FindPluginByType<INgaPreferencesPlugin>().PrivacyHtmlStorage.Locked);
            Assert.IsType<FirstLaunchPage>(console.HomePageQueue.Single().Page.Plugin);
            Assert.Equal(100, console.HomePageQueue.Single().Priority);
            console.Dispose();
            Assert.False(File.Exists(privacyHtml));
        }

        [Fact]
        public void PrivacyNoticeIsNotWrittenThroughALinkedFolder()
        {
            string target = Directory.CreateDirectory(Path.Combine(_root, "target")).FullName;
            Assert.Equal(0, symlink(target, Path.Combine(_root, "link")));
            var console = new ExampleConsole(Path.Combine(_root, "link"), null, TextWriter.Null);
            console.LoadPlugins(AppDomain.CurrentDomain.BaseDirectory);

            Assert.False(console.FindPluginByType<INgaPreferencesPlugin>().PrivacyHtmlStorage.Locked);
            Assert.Empty(Directory.GetFiles(target));
        }

        [Fact]
        public async Task NotificationAndConsentChoicesReachTheRunningNotificationManager()
        {
            using (ProgramProcess.Start(Manager))
            {
                IPreferenceUnelevated preferences = null;
                await WaitUntilAsync(() => (preferences = PublishedInterfaceClient.Get<IPreferenceUnelevated>(Manager)) != null);
                var consent = PublishedInterfaceClient.Get<ITelemetryConsentUpdateUnelevated>(Manager);
                string sid = SessionHelper.GetSidForSessionId(Platform.Instance.GetActiveUserSessionId());
                var notificationPreferenceId = new Guid("{BBCD730C-10AC-4B40-8365-72AC9BE5155D}");
                // The manager writes the default at the user's logon.
                await WaitUntilAsync(() => preferences.UserPreferenceExistAsync(sid, notificationPreferenceId).Result);
                ExampleConsole console = Load(Manager);
                console.Show(console.FindPluginByType<INgaPreferencesPlugin>());
                var page = (PreferencesViewModel)NgaPreferencesPlugin.PreferencesPluginIoc.GetService<IPreferencesViewModel>();
                await WaitUntilAsync(() => page.IsNotificationsChecked != null);
                // No consent is recorded until a choice is made.
                bool notifications = !page.IsNotificationsChecked.Value, telemetry = !(page.IsPrivacyNoticeChecked ?? false);

                page.IsNotificationsChecked = notifications;
                await WaitUntilAsync(() => page.IsNotificationsChecked == notifications);
                Assert.Equal($"{{\"ReceiveNotifications\":{notifications.ToString().ToLowerInvariant()}}}", await preferences.GetUserPreferenceAsync(sid, notificationPreferenceId));
                page.IsPrivacyNoticeChecked = telemetry;
                await WaitUntilAsync(() => page.IsPrivacyNoticeChecked == telemetry);
                Assert.Equal(telemetry, await consent.GetTelemetryConsentAsync());
                console.Dispose();
            }
        }

        private ExampleConsole Load(string agentName, params IConsolePlugin[] otherPlugins)
        {
            var console = new ExampleConsole(_root, agentName, TextWriter.Null);
            console.Plugins.AddRange(otherPlugins);
            console.LoadPlugins(AppDomain.CurrentDomain.BaseDirectory);
            return console;
        }

        private static async Task WaitUntilAsync(Func<bool> condition)
        {
            for (DateTime end = DateTime.UtcNow.AddSeconds(20); !condition(); await Task.Delay(50))
            {
                Assert.True(DateTime.UtcNow < end, "Timed out");
            }
        }

        [DllImport("libc")]
        private static extern int getsid(int pid);

        [DllImport("libc")]
        private static extern int setsid();

        [DllImport("libc")]
        private static extern int symlink(string target, string linkPath);

        /// <summary>The first-launch consent page plugin the preferences plugin queues (not in the tree).</summary>
        [Plugin("{9C0454AA-6B66-49A8-9AEE-33E8869923A2}", "Telemetry consent first launch page")]
        private sealed class FirstLaunchPage : IConsolePagePlugin
        {
            public string HeaderText => null;
            public Type PageType => null;
            public void OnActivated() { }
            public void OnDeactivated() { }
            public void OnShown() { }
        }
    }
}
