using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using NGA.DiscoveryNotificationPlugin;
using NGA.Manager.Interfaces;
using NGA.NotificationManager;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Plugin.SecureStorage.Interfaces;
using Xunit;

namespace NGA.Plugins.Tests
{
    /// <summary>
    /// MyTorritix is installed (its launch protocol registered) and the first setup ended over a
    /// week ago; the user of this session never opened it.
    /// </summary>
    public class DiscoveryNotificationTests : ManagerTest
    {
        private static readonly Guid PluginId = new Guid("{896becec-fd5a-450e-87e7-fad20cf2ea34}");
        private static readonly Guid DetailsStoreId = new Guid("{F45EFC3F-715A-41F3-AEC0-4702A2C6DE99}");

        public DiscoveryNotificationTests()
        {
            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Torritix\Notification Manager\ProtocolURIs\MyTorritix"))
            {
                product.SetValue("URI", "mytorritix");
                product.SetValue("ProtocolVersion", 1, RegistryValueKind.DWord);
                using (RegistryKey names = product.CreateSubKey("ProductNames"))
                {
                    names.SetValue("", "MyTorritix");
                }
            }

            WriteOobeFile("Global.json", "{}", DateTime.UtcNow.AddDays(-8));
        }

        [Fact]
        public async Task LogonRemindsRemindMeLaterRearmsForTheNextDayAndTheSecondReminderCloses()
        {
            using (var host = Start())
            {
                NotificationOperation first = await PullAsync(host);
                Assert.Equal(PluginId, first.NotificationParameters.PluginId);
                ButtonParameters remindMeLater = first.NewNotificationWithButtonsParameters.Buttons[0];
                Assert.Equal("Remind me later", remindMeLater.Text);
                Assert.Equal("mytorritix:", first.NewNotificationWithButtonsParameters.Buttons[1].ProtocolUri.OriginalString);

                await SetNextAskTimeAsync(host, DateTime.UtcNow.AddHours(-1));
                await host.Systray.NotificationActivatedAsync(new UserAction
                {
                    PluginId = PluginId, NotificationId = first.NotificationParameters.NotificationId, Sid = Sid, ActivationData = remindMeLater.ActivationData
                }, CancellationToken.None);
                DiscoveryNotificationUserDetail detail = await DetailAsync(host);
                Assert.InRange(detail.NextNotificationAskTime, DateTime.UtcNow.AddHours(23.9), DateTime.UtcNow.AddHours(24));

                // The next day.
                await SetNextAskTimeAsync(host, DateTime.UtcNow.AddHours(-1));
                LogOn(host);
                NotificationOperation second = await PullAsync(host);
                Assert.Equal("Close", second.NewNotificationWithButtonsParameters.Buttons[0].Arguments);
                Assert.Equal(2, (await DetailAsync(host)).NotificationAskCount);
            }
        }

        [Fact]
        public async Task OpeningTheConsoleStopsTheRemindersAndRemovesTheReminder()
        {
            using (var host = Start())
            {
                NotificationOperation reminder = await PullAsync(host);
                await host.Systray.NotificationOperationAcknowledgedAsync(new OperationResult
                {
                    PluginId = PluginId, NotificationId = reminder.NotificationParameters.NotificationId, Sid = Sid, NotificationOperationType = reminder.NotificationOperationType
                }, CancellationToken.None);

                await host.Agent.PluginManager.FindPluginByType<IDiscoveryNotificationPlugin>(PluginResolution.Started).ThickClientOpened(Sid, CancellationToken.None);

                NotificationOperation removal = await PullAsync(host);
                Assert.Equal(NotificationOperationType.RemoveOperation, removal.NotificationOperationType);
                Assert.Equal(reminder.NotificationParameters.NotificationId, removal.NotificationParameters.NotificationId);
                Assert.True((await DetailAsync(host)).OpenedThickClient);
            }
        }

        private static ISecureDataStorageAsync Storage(NotificationManagerHost host) =>
            host.Agent.PluginManager.FindPluginByType<ISecureDataStorageAsync>(PluginResolution.Started);

        private static async Task<DiscoveryNotificationUserDetail> DetailAsync(NotificationManagerHost host) =>
            JsonConvert.DeserializeObject<DiscoveryNotificationUserDetail>(await Storage(host).GetAsync(DetailsStoreId, "DiscoveryNotificationDetails", Sid));

        private static async Task SetNextAskTimeAsync(NotificationManagerHost host, DateTime askTimeUtc)
        {
            DiscoveryNotificationUserDetail detail = await DetailAsync(host);
            detail.NextNotificationAskTime = askTimeUtc;
            await Storage(host).UpdateAsync(DetailsStoreId, "DiscoveryNotificationDetails", Sid, JsonConvert.SerializeObject(detail));
        }
    }
}
