using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Plugin.DataStore;
using Torritix.GalveVex.Sdk.Common.Identifiers;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces;
using Torritix.GalveVex.Sdk.Common.PluginInterfaces.DataManager;
using Torritix.GalveVex.Sdk.Common.Utilities.BaseClasses;
using Torritix.GalveVex.Sdk.Exceptions.Configuration;
using Torritix.UnifiedAgent.Common;
using Xunit;

namespace Torritix.GalveVex.Tests
{
    /// <summary>
    /// A data manager on <see cref="BaseDataManager"/>, joined to the data-store plugin by an agent
    /// as a sub-agent joins them.
    /// </summary>
    public class DataManagerTests : IDisposable
    {
        private const string SubAgentKey = @"HKEY_CURRENT_USER\Software\Torritix\GalveVexTests";
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly Agent _agent;
        private readonly TestDataManager _manager;
        private readonly CancellationToken _ct = new CancellationTokenSource(TimeSpan.FromSeconds(30)).Token;

        public DataManagerTests()
        {
            _agent = new Agent(new UnifiedAgentConfig(Guid.NewGuid(), Guid.NewGuid())
            {
                ProductName = "GalveVexTests",
                LogRootFolder = _folder,
                AgentDataDirectory = _folder
            });
            var dataStore = new DataStorePlugin(_agent);
            _manager = new TestDataManager();
            _agent.StartPlugin(dataStore);
        }

        public void Dispose()
        {
            _manager.Stop();
            _agent.Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Torritix\GalveVexTests", false);
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task KnownAppRegistersAndADeregisterRequestInTheRegistryRemovesIt()
        {
            var app = new ClientAppId("{2b7a1c55-0e3f-4d8a-9c61-7f2e4b8d3a10}");
            await _manager.AddKnownApps(new[] { new ClientApplication(app, "Sample") });

            Assert.True(await _manager.SaveClientRegistrationAsync(app, _ct));
            Assert.True(await _manager.IsClientRegisteredAsync(app, _ct));
            Assert.Equal("Sample", await _manager.GetClientApplicationNameAsync(app, _ct));
            await Assert.ThrowsAsync<ClientAlreadyRegisteredException>(() => _manager.SaveClientRegistrationAsync(app, _ct));

            Registry.SetValue(@"HKEY_CURRENT_USER\Software\Torritix\GalveVexTests\Registration", app.ToString(), "Deregister");
            while (await _manager.IsClientRegisteredAsync(app, _ct))
            {
                await Task.Delay(200, _ct);
            }

            Assert.Empty(await _manager.GetRegisteredAppsAsync(_ct));
            Assert.Equal(app, Assert.Single(await _manager.GetKnownApplicationsAsync(_ct)).clientAppId);
        }

        [Fact]
        public async Task SubscriberToAllItemsGetsEveryStreamedItem()
        {
            var client = new ClientAppId("{5d0f3e92-6b14-4c7a-8e25-1a9c7b3f6d48}");
            var datatype = new DatatypeId("{0c8e5a71-3d29-4f6b-a1e7-9b4d2c6f8e03}");
            var observer = new Observer();
            var first = new Item();
            var second = new Item();

            var other = new Observer();
            using (await _manager.SubscribeToDatatypeAsync(new ClientAppId("{8a3c6e14-2f97-4b5d-b0c8-6e1d9f4a7b25}"), datatype, ItemId.All, other, _ct))
            {
                using (await _manager.SubscribeToDatatypeAsync(client, datatype, ItemId.All, observer, _ct))
                {
                    await _manager.Stream(datatype, new[] { (new ItemId("first"), (IEnumerable<IDatatypeItem>)new[] { first }), (new ItemId("second"), new[] { second }) });
                }

                // One client's leaving keeps the other's subscription.
                await _manager.Stream(datatype, new[] { (new ItemId("first"), (IEnumerable<IDatatypeItem>)new[] { first }) });
            }

            DatatypeStreamingArg arg = Assert.Single(observer.Received);
            Assert.True(arg.ItemId.IsAll);
            Assert.Equal(new IDatatypeItem[] { first, second }, arg.Items);
            Assert.Equal(2, other.Received.Count);
        }

        private sealed class TestDataManager : BaseDataManager
        {
            public TestDataManager() : base("TestDM", SupportFlags.Registration | SupportFlags.Streaming, "GalveVexTests")
            {
            }

            protected override string SubAgentKey => DataManagerTests.SubAgentKey;

            public Task AddKnownApps(IEnumerable<ClientApplication> apps) => AddKnownAppsAsync(apps, CancellationToken.None);

            public Task Stream(DatatypeId datatype, IEnumerable<(ItemId, IEnumerable<IDatatypeItem>)> data) => StreamDataAsync(datatype, data, CancellationToken.None);

            public void Stop() => OnStop();

            protected override Task PeriodicCleanupAsync(CancellationToken ct) => Task.CompletedTask;
        }

        private sealed class Observer : IObserver<DatatypeStreamingArg>
        {
            public List<DatatypeStreamingArg> Received { get; } = new List<DatatypeStreamingArg>();

            public void OnNext(DatatypeStreamingArg value) => Received.Add(value);

            public void OnError(Exception error)
            {
            }

            public void OnCompleted()
            {
            }
        }

        private sealed class Item : IDatatypeItem
        {
        }
    }
}
