using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AstraUploadServer;
using Microsoft.Win32;
using Torritix.Client.Framework.Common;
using Torritix.Client.Framework.Ipc;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.Tests.Shared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torritix.GalveVex.Transmission.Tests
{
    /// <summary>
    /// What the README's start sets up: the upload service stand-in (here, in the test process),
    /// the servers and a short queue tick in the registry, heartbeats allowed, and the collection
    /// manager stand-in running as its own agent program. One server for all tests.
    /// </summary>
    public sealed class UploadServerFixture : IDisposable
    {
        public const string Configuration = @"SOFTWARE\Torritix\DTP.Transmission\Configuration";
        private readonly ProgramProcess _collectionManager;

        public UploadServer Server { get; } = new UploadServer();

        public UploadServerFixture()
        {
            Server.Start();
            Set(Configuration, "AstraServerURL", Server.BaseUrl);
            Set(Configuration, "DeviceServicesURL", Server.BaseUrl);
            Set(Configuration, "QueueInterval", "00:00:02");
            Set(@"SOFTWARE\TORRITIX\Torritix.DataVault.DataCollector.SubAgent\UploadConfiguration", "SendDailyData", 1);
            _collectionManager = ProgramProcess.Start("CollectionManager");
        }

        /// <summary>Sets (or, with null, deletes) a value under HKLM, written through at once for the agent's process to read.</summary>
        public static void Set(string key, string name, object value)
        {
            using (RegistryKey opened = Registry.LocalMachine.CreateSubKey(key))
            {
                if (value == null)
                {
                    opened.DeleteValue(name, false);
                }
                else
                {
                    opened.SetValue(name, value);
                }

                opened.Flush();
            }
        }

        public void Dispose()
        {
            _collectionManager.Dispose();
            Server.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Torritix\DTP.Transmission", false);
        }
    }

    /// <summary>
    /// Runs the transmission agent program (033) as its own process, from a clean data folder, and
    /// reaches it through the client request handler it publishes, as its clients do.
    /// </summary>
    public class TransmissionAgentTests : IClassFixture<UploadServerFixture>
    {
        private const string Agent = "DTP.Transmission.SubAgent";
        private static readonly ClientAppId Client = new ClientAppId("{6a2d9e41-7b35-4c08-9f1e-2d5c8b7a3e64}");
        private static readonly string DataFolder = Path.Combine(KnownFolders.Logs, Agent);
        private readonly UploadServer _server;
        private readonly CancellationToken _ct = new CancellationTokenSource(TimeSpan.FromMinutes(2)).Token;
        private readonly StatusObserver _statuses = new StatusObserver();

        public TransmissionAgentTests(UploadServerFixture fixture)
        {
            _server = fixture.Server;
            if (Directory.Exists(DataFolder))
            {
                Directory.Delete(DataFolder, true);
            }

            UploadServerFixture.Set(UploadServerFixture.Configuration, "AllowedUploadHours", null);
        }

        [Fact]
        public async Task FirstHeartbeatCarriesTheSystemValuesOfTheCollectionManagerAgent()
        {
            UploadServerFixture.Set(@"SOFTWARE\Torritix\DTP.Transmission.SubAgent\PersistentStore", "HeartbeatSentTime", null);
            int before = _server.Received.Length;

            using (await StartAgentAsync())
            {
                ReceivedRequest heartbeat = null;
                await WaitUntilAsync(() => (heartbeat = _server.Received.Skip(before).FirstOrDefault(r => r.Path.EndsWith("/messages") && (string)r.Json["PL"] == "HB")) != null);
                Assert.Equal(201, heartbeat.Status);
                Assert.Equal(Environment.OSVersion.Version.ToString(), (string)heartbeat.Json["MData"]["DevProfile"]["OSP"]["OV"]);
            }
        }

        [Fact]
        public async Task TwoItemsInOneSlotAreKeptAcrossARestartOutsideTheUploadHours()
        {
            UploadServerFixture.Set(UploadServerFixture.Configuration, "AllowedUploadHours",
                new string(Enumerable.Range(0, 24).Select(h => h == (DateTime.Now.Hour + 12) % 24 ? '1' : '0').ToArray()));
            TransmissionId[] ids;
            using (await StartAgentAsync())
            {
                var handler = PublishedInterfaceClient.Get<IClientRequestHandler>(Agent);
                ids = new[]
                {
                    await handler.TransmitDataAsync(Data(Priority.Normal, "{\"battery\":\"worn\"}"), _ct),
                    await handler.TransmitDataAsync(Data(Priority.Normal, "{\"battery\":\"cold\"}"), _ct)
                };
            }

            using (await StartAgentAsync())
            {
                Assert.Contains("Successfully restored 2 items out of 2 to the queue", File.ReadAllText(Path.Combine(DataFolder, Agent + ".log")));
            }

            Assert.Empty(ids.SelectMany(Sent));
        }

        [Fact]
        public async Task ProducerInItsOwnProcessSeesItsItemsOfOneSlotSentAndCompleted()
        {
            using (await StartAgentAsync())
            {
                (int exitCode, string output) = ProgramProcess.Run("TransmissionProducer", "High High --wait 60");

                Assert.True(exitCode == 0, output);
                string[] completed = output.Split('\n').Where(line => line.Trim().EndsWith(": Completed")).ToArray();
                Assert.Equal(2, completed.Length);
                Assert.All(completed, line => Assert.Single(Sent(new TransmissionId(line.Substring("Status of ".Length, 38)))));
            }
        }

        [Fact]
        public async Task UploadRefusedUntilTheSdkGivesUpIsDeferredAndSentAtALaterTick()
        {
            using (await StartAgentAsync())
            {
                var handler = PublishedInterfaceClient.Get<IClientRequestHandler>(Agent);
                await handler.SubscribeForNotificationsAsync(Client, _statuses, _ct);
                for (int i = 0; i < 4; i++)
                {
                    _server.FailNext("/messages", 503);
                }

                TransmissionId id = await handler.TransmitDataAsync(Data(Priority.High, "{\"retry\":true}"), _ct);

                await WaitUntilAsync(() => _statuses.Of(id).Contains(TransmissionState.Completed));
                Assert.Equal(new[] { TransmissionState.Queued, TransmissionState.Deferred, TransmissionState.Completed }, _statuses.Of(id));
                Assert.Equal(new[] { 503, 503, 503, 503, 201 }, Sent(id).Select(r => r.Status));
                await handler.UnsubscribeForNotificationsAsync(Client, _ct);
            }
        }

        private static TransmissionData Data(Priority priority, string payload) => new TransmissionData(
            new ClientInformation { ClientAppId = Client, ApplicationName = "TransmissionTests", ApplicationVersion = "1.0" },
            new TransmissionConfiguration { SchemaId = 12, SchemaVersion = 1, DataClassificationId = 2, Priority = priority },
            new[] { new PayloadUnit(payload) });

        /// <summary>The agent program, once its client request handler answers through its endpoint.</summary>
        private async Task<ProgramProcess> StartAgentAsync()
        {
            ProgramProcess agent = ProgramProcess.Start("Torritix.GalveVex.Transmission.SubAgent");
            IClientRequestHandler handler = null;
            await WaitUntilAsync(() => (handler = PublishedInterfaceClient.Get<IClientRequestHandler>(Agent)) != null);
            await handler.GetCurrentTransmissionStatusAsync(Client, _ct);
            return agent;
        }

        private IEnumerable<ReceivedRequest> Sent(TransmissionId id) =>
            _server.Received.Where(r => r.Path.EndsWith("/messages") && (string)r.Json.SelectToken("MData.CustMData.TID") == id.ToString());

        private async Task WaitUntilAsync(Func<bool> condition)
        {
            while (!condition())
            {
                await Task.Delay(200, _ct);
            }
        }

        private sealed class StatusObserver : IObserver<TransmissionStatus>
        {
            private readonly List<(TransmissionId Id, TransmissionState State)> _received = new List<(TransmissionId, TransmissionState)>();

            public void OnNext(TransmissionStatus value)
            {
                lock (_received) _received.Add((value.TransmissionId, value.State));
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }

            public TransmissionState[] Of(TransmissionId id)
            {
                lock (_received) return _received.Where(s => s.Id == id).Select(s => s.State).ToArray();
            }
        }
    }
}
