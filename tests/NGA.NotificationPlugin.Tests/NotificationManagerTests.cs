using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using NGA.Manager.Interfaces;
using Torritix.Client.Framework.Common;
using Torritix.GalveVex.Sdk.Common;
using Torritix.UnifiedAgent.SubAgentControl.Interfaces;
using Xunit;
using TestProducer = NGA.TestProducerPlugin.TestProducerPlugin;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NGA.NotificationManager.Tests
{
    /// <summary>
    /// Runs the notification manager as its program joins it (its agent configuration, the signed
    /// plugins beside it) with the test producer plugin, and plays the systray.
    /// </summary>
    public class NotificationManagerTests : IDisposable
    {
        private const string Sid = "S-1-5-21-1004336348-1177238915-682003330-1001";
        private const string ProductKey = @"SOFTWARE\Torritix\Notification Manager\ProtocolURIs\NGATestProduct";
        private static readonly Guid ProducerId = new Guid(TestProducer.Id);
        private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        static NotificationManagerTests()
        {
            // What the README's certmgr command does.
            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(ProductKey, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Torritix\NGA.NotificationManager\SubAgents", false);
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
        public async Task ToastWithButtonsIsPulledInTheParentCultureAndItsAnswersReachTheProducer()
        {
            using (var host = Start())
            {
                Guid id = await host.Request.NewNotificationWithButtonsAsync(ProducerId, Toast(), InOneHour(), Sid, CancellationToken.None);

                NotificationOperation toast = await Pull(host, "fr-CA");
                Assert.Equal(id, toast.NotificationParameters.NotificationId);
                Assert.Equal("Mises à jour", toast.NewNotificationWithButtonsParameters.BodyParameters.Heading);
                await Acknowledge(host, toast);
                await host.Systray.NotificationActivatedAsync(new UserAction { PluginId = ProducerId, NotificationId = id, Sid = Sid, ActivationData = new Dictionary<string, string> { ["arguments"] = "accept" } }, CancellationToken.None);

                List<object> received = Producer(host).Received;
                Assert.Equal(NotificationOperationType.NewOperation, Assert.IsType<OperationResult>(received[0]).NotificationOperationType);
                Assert.Equal("accept", Assert.IsType<UserAction>(received[1]).ActivationData["arguments"]);
                Assert.Null(await Pull(host, "fr-CA"));
            }
        }

        [Fact]
        public async Task UpdateAndRemoveFollowTheSamePath()
        {
            using (var host = Start())
            {
                var progress = new NewProgressBarParameters(new BodyParameters("Downloading", null), "0 %", 0);
                Guid id = await host.Request.NewProgressBarNotificationAsync(ProducerId, new LocaleNewProgressBarParameters(progress, null), InOneHour(), Sid, CancellationToken.None);
                await Acknowledge(host, await Pull(host, "de-DE"));

                var update = new LocaleUpdateProgressBarParameters(new UpdateProgressBarParameters("50 %", 0.5),
                    new Dictionary<CultureInfo, UpdateProgressBarParameters> { [new CultureInfo("de")] = new UpdateProgressBarParameters("50 % geladen", 0.5) });
                await host.Request.UpdateProgressBarNotificationAsync(ProducerId, id, update, Sid, CancellationToken.None);
                NotificationOperation updated = await Pull(host, "de-DE");
                Assert.Equal("50 % geladen", updated.UpdateProgressBarParameters.Status);
                await Acknowledge(host, updated);

                await host.Request.RemoveNotificationAsync(ProducerId, id, Sid, CancellationToken.None);
                NotificationOperation removal = await Pull(host, "de-DE");
                Assert.Equal(NotificationOperationType.RemoveOperation, removal.NotificationOperationType);
                await Acknowledge(host, removal);

                Assert.Equal(new[] { NotificationOperationType.NewOperation, NotificationOperationType.UpdateOperation, NotificationOperationType.RemoveOperation },
                    Producer(host).Received.Cast<OperationResult>().Select(result => result.NotificationOperationType).ToArray());
                Assert.Null(await Pull(host, "de-DE"));
            }
        }

        [Fact]
        public async Task QueueIsRestoredFromProtectedStorageAfterARestart()
        {
            Guid id;
            using (var host = Start())
            {
                id = await host.Request.NewNotificationWithButtonsAsync(ProducerId, Toast(), InOneHour(), Sid, CancellationToken.None);
            }

            string[] stores = Directory.GetFiles(Path.Combine(_root, "Data", "SecureStorage"));
            Assert.Contains(stores, file => Path.GetFileName(file).StartsWith("OperationHistory."));
            Assert.DoesNotContain(stores, file => Encoding.UTF8.GetString(File.ReadAllBytes(file)).Contains(id.ToString()));

            using (var host = Start())
            {
                NotificationOperation toast = await Pull(host, "fr-FR");
                Assert.Equal(id, toast.NotificationParameters.NotificationId);
                Assert.Equal("Mises à jour", toast.NewNotificationWithButtonsParameters.BodyParameters.Heading);
            }
        }

        [Fact]
        public async Task UserWhoTurnedNotificationsOffGetsNone()
        {
            using (var host = Start())
            {
                var preferences = host.Agent.PluginManager.FindPluginByType<IPreference>(PluginResolution.Started);
                await preferences.SetUserPreferenceAsync(Sid, new Guid("{BBCD730C-10AC-4B40-8365-72AC9BE5155D}"), "{\"ReceiveNotifications\":false}");
                await host.Request.NewNotificationWithButtonsAsync(ProducerId, Toast(), InOneHour(), Sid, CancellationToken.None);

                Assert.Null(await Pull(host, "en-US"));
            }
        }

        [Fact]
        public async Task ExpiredNotificationsAreNotDelivered()
        {
            using (var host = Start())
            {
                DateTime past = DateTime.UtcNow.AddSeconds(-1);
                await host.Request.NewNotificationWithButtonsAsync(ProducerId, Toast(), new NotificationDuration(past, past), Sid, CancellationToken.None);
                Assert.Null(await Pull(host, "en-US"));

                // Queued while the user's queue exists, expired by the time it is pulled.
                DateTime soon = DateTime.UtcNow.AddSeconds(1);
                await host.Request.NewNotificationWithButtonsAsync(ProducerId, Toast(), new NotificationDuration(soon, soon), Sid, CancellationToken.None);
                Thread.Sleep(1500);
                Assert.Null(await Pull(host, "en-US"));
            }
        }

        [Fact]
        public async Task NewNotificationStartsTheRegisteredSystray()
        {
            var systrayId = Guid.NewGuid();
            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                product.SetValue("SystrayAgentId", systrayId.ToString("B"));
            }

            using (RegistryKey systray = Registry.LocalMachine.CreateSubKey($@"SOFTWARE\Torritix\NGA.NotificationManager\SubAgents\{systrayId:B}"))
            {
                systray.SetValue("Path", "sleep");
                systray.SetValue("Arguments", "5");
            }

            using (var host = Start())
            {
                var subAgentControl = host.Agent.PluginManager.FindPluginByType<ISubAgentControl>(PluginResolution.Started);
                Assert.False(await subAgentControl.IsSubAgentRunningAsync(systrayId));

                await host.Request.NewNotificationWithButtonsAsync(ProducerId, Toast(), InOneHour(), Sid, CancellationToken.None);

                Assert.True(await subAgentControl.IsSubAgentRunningAsync(systrayId));
            }
        }

        [Fact]
        public async Task InstalledProtocolUrisAreReadFromTheRegistryAndBuildTheLaunchString()
        {
            using (RegistryKey product = Registry.LocalMachine.CreateSubKey(ProductKey))
            {
                product.SetValue("URI", "torritix-test");
                product.SetValue("ProtocolVersion", 1, RegistryValueKind.DWord);
                using (RegistryKey names = product.CreateSubKey("ProductNames"))
                {
                    names.SetValue("", "Test Product");
                    names.SetValue("fr-FR", "Produit de test");
                }
            }

            using (var host = Start())
            {
                var protocol = host.Agent.PluginManager.FindPluginByType<INotificationProtocolURI>(PluginResolution.Started);
                ProtocolInformation info = Assert.Single(await protocol.GetInstalledProtocolURIs());
                Assert.Equal("Test Product", info.DefaultApplicationName);
                Assert.Equal("Produit de test", info.LocalizedApplicationNames["fr-FR"]);
                Assert.Equal(ProtocolVersion.Version1, info.SupportedProtocolVersion);

                var page = Guid.NewGuid();
                string launch = await protocol.BuildProtocolURI(new ProtocolParameters(page, "section=2", 3), info);

                Assert.StartsWith("torritix-test:", launch);
                JObject root = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(launch.Substring("torritix-test:".Length))));
                JObject command = JObject.Parse((string)root["Data"]);
                JObject showPlugin = JObject.Parse((string)command["Parameters"]);
                Assert.Equal(page, (Guid)showPlugin["PluginId"]);
                Assert.Equal("section=2", (string)showPlugin["PluginParameter"]);
                Assert.Equal("torritix-test:", await protocol.BuildProtocolURI(new ProtocolParameters(default), info));
            }
        }

        private NotificationManagerHost Start() => NotificationManagerHost.Start(Program.CreateConfig(Path.Combine(_root, "Logs"), Path.Combine(_root, "Data")));

        private static TestProducer Producer(NotificationManagerHost host) =>
            host.Agent.PluginManager.FindPluginByType<TestProducer>(PluginResolution.Started);

        private static Task<NotificationOperation> Pull(NotificationManagerHost host, string culture) =>
            host.Systray.GetNextNotificationOperationAsync(Sid, new CultureInfo(culture), CancellationToken.None);

        private static Task Acknowledge(NotificationManagerHost host, NotificationOperation operation) =>
            host.Systray.NotificationOperationAcknowledgedAsync(new OperationResult
            {
                PluginId = operation.NotificationParameters.PluginId,
                NotificationId = operation.NotificationParameters.NotificationId,
                Sid = Sid,
                NotificationOperationType = operation.NotificationOperationType
            }, CancellationToken.None);

        private static NotificationDuration InOneHour() => new NotificationDuration(DateTime.UtcNow.AddHours(1), DateTime.UtcNow.AddHours(1));

        private static LocaleNewNotificationWithButtonsParameters Toast() => new LocaleNewNotificationWithButtonsParameters(
            new NewNotificationWithButtonsParameters(new BodyParameters("Updates", "Restart?"), new List<ButtonParameters> { new ButtonParameters("Restart", "accept") }),
            new Dictionary<CultureInfo, NewNotificationWithButtonsParameters>
            {
                [new CultureInfo("fr")] = new NewNotificationWithButtonsParameters(new BodyParameters("Mises à jour", "Redémarrer ?"), new List<ButtonParameters> { new ButtonParameters("Redémarrer", "accept") })
            });
    }
}
