using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using AstraUploadServer;
using Microsoft.Win32;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.GalveVex.Common;
using Torritix.GalveVex.Common.PluginInterfaces.Transmission;
using Torritix.GalveVex.Sdk.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Xunit;

namespace Torritix.GalveVex.Transmission.Tests
{
    /// <summary>
    /// The upload service stand-in and what the README's start sets up: the signer in the Trust
    /// store, the servers, a short queue tick and heartbeats allowed. One server for all tests: the
    /// upload SDK keeps its first client, and so the server's address, for the process.
    /// </summary>
    public sealed class UploadServerFixture : IDisposable
    {
        public const string Configuration = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\DTP.Transmission\Configuration";

        public UploadServer Server { get; } = new UploadServer();

        public UploadServerFixture()
        {
            var store = new X509Store(CommonValues.TorritixTrustCertificateStore, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestSigning.cer")));
            store.Close();
            Server.Start();
            Registry.SetValue(Configuration, "AstraServerURL", Server.BaseUrl);
            Registry.SetValue(Configuration, "DeviceServicesURL", Server.BaseUrl);
            Registry.SetValue(Configuration, "QueueInterval", "00:00:02");
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\TORRITIX\Torritix.DataVault.DataCollector.SubAgent\UploadConfiguration", "SendDailyData", 1);
        }

        public void Dispose()
        {
            Server.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Torritix\DTP.Transmission", false);
        }
    }

    /// <summary>Runs the transmission agent as its program (033) sets it up, with a client in its process.</summary>
    public class TransmissionAgentTests : IClassFixture<UploadServerFixture>, IDisposable
    {
        private static readonly ClientAppId Client = new ClientAppId("{6a2d9e41-7b35-4c08-9f1e-2d5c8b7a3e64}");
        private readonly UploadServer _server;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly CancellationToken _ct = new CancellationTokenSource(TimeSpan.FromMinutes(1)).Token;
        private readonly StatusObserver _statuses;

        public TransmissionAgentTests(UploadServerFixture fixture)
        {
            _server = fixture.Server;
            _statuses = new StatusObserver(Path.Combine(_folder, "SecureFileStore"));
        }

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void AgentStartsItsPluginsAndTheTransmitterSendsItsFirstHeartbeatWithTheSystemEnvelope()
        {
            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Torritix\DTP.Transmission.SubAgent\PersistentStore", true)?.DeleteValue("HeartbeatSentTime", false);
            int before = _server.Received.Length;

            using (var host = new AgentHost(_folder))
            {
                Assert.Equal(new[] { "AstraServerConfig", "AstraTransmitter", "ClientRequestHandler", "CollectionManagerStandIn", "DataStorePlugin", "DeviceManagerPlugin",
                        "SecureFileStorePlugin", "TransmissionDataManager", "TransmissionManager" },
                    host.Agent.PluginManager.FindPluginsByType(typeof(IFrameworkPlugin), PluginResolution.Started).Select(p => p.GetType().Name).OrderBy(n => n));
            }

            ReceivedRequest[] received = _server.Received.Skip(before).ToArray();
            Assert.Matches(@"^Bearer [\w-]+\.[\w-]+\.[\w-]+$", _server.Received.First(r => r.Path.EndsWith("/endpoint/info")).Headers["Authorization"]);
            ReceivedRequest heartbeat = received.Single(r => r.Path.EndsWith("/messages") && (string)r.Json["PL"] == "HB");
            Assert.Equal(201, heartbeat.Status);
            Assert.Equal(Environment.OSVersion.Version.ToString(), (string)heartbeat.Json["MData"]["DevProfile"]["OSP"]["OV"]);
            Assert.Contains(_server.Received, r => r.Path == "/device/token");
        }

        [Fact]
        public async Task HighPriorityItemIsSentAtTheNextTickReportedCompletedAndRemoved()
        {
            using (var host = new AgentHost(_folder))
            {
                await host.Handler.SubscribeForNotificationsAsync(Client, _statuses, _ct);

                TransmissionId id = await host.Handler.TransmitDataAsync(Data(Priority.High, "{\"temperature\":42}"), _ct);

                await _statuses.WaitForAsync(id, TransmissionState.Completed, _ct);
                Assert.Equal(new[] { (TransmissionState.Queued, 1), (TransmissionState.Completed, 0) }, _statuses.Of(id));
                Assert.Equal("[{\"Data\":\"{\\\"temperature\\\":42}\"}]", (string)Assert.Single(Sent(id)).Json["PL"]);
                Assert.Empty(await host.Plugin<IDataManager>().ReadPersistedQueueAsync(_ct));
            }
        }

        [Fact]
        public async Task NormalPriorityItemOutsideTheUploadHoursStaysQueuedAcrossARestart()
        {
            Registry.SetValue(UploadServerFixture.Configuration, "AllowedUploadHours",
                new string(Enumerable.Range(0, 24).Select(h => h == (DateTime.Now.Hour + 12) % 24 ? '1' : '0').ToArray()));
            TransmissionId id;
            using (var host = new AgentHost(_folder))
            {
                id = await host.Handler.TransmitDataAsync(Data(Priority.Normal, "{\"battery\":\"worn\"}"), _ct);
                await Task.Delay(TimeSpan.FromSeconds(5), _ct);
            }

            using (var host = new AgentHost(_folder))
            {
                StoredQueueItem item = Assert.Single(await host.Plugin<IDataManager>().ReadPersistedQueueAsync(_ct));
                Assert.Equal((id, "{\"battery\":\"worn\"}"), (item.DataUnit.Id, item.DataUnit.PayloadUnits.Single().Data));
                Assert.Contains("Successfully restored 1 items out of 1 to the queue", host.Log);
            }

            Assert.Empty(Sent(id));
        }

        [Fact]
        public async Task UploadRefusedUntilTheSdkGivesUpIsDeferredAndSentAtALaterTick()
        {
            using (var host = new AgentHost(_folder))
            {
                await host.Handler.SubscribeForNotificationsAsync(Client, _statuses, _ct);
                for (int i = 0; i < 4; i++)
                {
                    _server.FailNext("/messages", 503);
                }

                TransmissionId id = await host.Handler.TransmitDataAsync(Data(Priority.High, "{\"retry\":true}"), _ct);

                await _statuses.WaitForAsync(id, TransmissionState.Completed, _ct);
                Assert.Equal(new[] { TransmissionState.Queued, TransmissionState.Deferred, TransmissionState.Completed }, _statuses.Of(id).Select(s => s.State).ToArray());
                Assert.Equal(new[] { 503, 503, 503, 503, 201 }, Sent(id).Select(r => r.Status));
            }
        }

        private static TransmissionData Data(Priority priority, string payload) => new TransmissionData(
            new ClientInformation { ClientAppId = Client, ApplicationName = "TransmissionTests", ApplicationVersion = "1.0" },
            new TransmissionConfiguration { SchemaId = 12, SchemaVersion = 1, DataClassificationId = 2, Priority = priority },
            new[] { new PayloadUnit(payload) });

        private IEnumerable<ReceivedRequest> Sent(TransmissionId id) =>
            _server.Received.Where(r => r.Path.EndsWith("/messages") && (string)r.Json.SelectToken("MData.CustMData.TID") == id.ToString());

        /// <summary>The agent run on a thread of this process until disposed; ready once its client request handler is.</summary>
        private sealed class AgentHost : IDisposable
        {
            private readonly string _folder;
            private readonly Thread _thread;

            public AgentHost(string folder)
            {
                _folder = folder;
                Agent = new Agent(SubAgent.Program.CreateConfig(folder));
                _thread = new Thread(Agent.Run);
                _thread.Start();
                Assert.True(SpinWait.SpinUntil(() => (Handler = Plugin<IClientRequestHandler>()) != null, TimeSpan.FromSeconds(30)), "The agent did not start; see its log");
                Handler.GetCurrentTransmissionStatusAsync(Client, new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token).Wait();
            }

            public Agent Agent { get; }

            public IClientRequestHandler Handler { get; private set; }

            public string Log => File.ReadAllText(Path.Combine(_folder, "DTP.Transmission.SubAgent.log"));

            public T Plugin<T>() => Agent.PluginManager.FindPluginByType<T>(PluginResolution.Started);

            public void Dispose()
            {
                Agent.Dispose();
                _thread.Join();
            }
        }

        /// <summary>Keeps each status with the number of files in the agent's secure file store at that moment.</summary>
        private sealed class StatusObserver : IObserver<TransmissionStatus>
        {
            private readonly List<(TransmissionId Id, TransmissionState State, int Files)> _received = new List<(TransmissionId, TransmissionState, int)>();
            private readonly string _secureFileStore;

            public StatusObserver(string secureFileStore) => _secureFileStore = secureFileStore;

            public void OnNext(TransmissionStatus value)
            {
                int files = Directory.GetFiles(_secureFileStore, "*.dat").Length;
                lock (_received)
                {
                    _received.Add((value.TransmissionId, value.State, files));
                }
            }

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }

            public (TransmissionState State, int Files)[] Of(TransmissionId id)
            {
                lock (_received) return _received.Where(s => s.Id == id).Select(s => (s.State, s.Files)).ToArray();
            }

            public async Task WaitForAsync(TransmissionId id, TransmissionState state, CancellationToken ct)
            {
                while (!Of(id).Any(s => s.State == state))
                {
                    await Task.Delay(100, ct);
                }
            }
        }
    }
}
