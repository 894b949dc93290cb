using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EventManagerHandler = Torritix.Client.Framework.Common.EventManagerHandler;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Battery;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Monitor;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Notification;
using Torritix.Obviria.Scheduler;
using Xunit;

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// The plugin manager's state rules, over a storage that holds a bootstrap IMonitor plugin
    /// and loads an IBattery plugin.
    /// </summary>
    public sealed class PluginManagerTests : IDisposable
    {
        private readonly string _ListFile = Path.GetTempFileName();
        private readonly FakePlugin _Monitor = new MonitorPlugin();
        private readonly FakePlugin _Battery = new BatteryPlugin();

        public void Dispose() => File.Delete(_ListFile);

        [Fact]
        public void AFailedActivationIsReportedWithItsFailCode()
        {
            _Battery.OnActivate = () => _Battery.PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.ConfigurationError);
            var manager = Create("<Unlicensed><Item>IBattery</Item></Unlicensed>");

            Assert.False(manager.TryActivatePlugin(typeof(IBattery), out _));
            Assert.Equal(DependencyFailCode.ConfigurationError, Assert.Throws<DependencyFailureException>(() => manager.ActivatePlugin(typeof(IBattery))).FailCode);
            Assert.Equal(1, _Battery.Activations);
        }

        [Fact]
        public void ConcurrentRequestsActivateAPluginOnceAndAllSeeItActivated()
        {
            _Battery.OnActivate = () =>
            {
                _Battery.PluginStateInfo = new PluginStateInfo(PluginState.Activating);
                Thread.Sleep(300);
                _Battery.PluginStateInfo = PluginStateInfo.Inactive;
            };
            var manager = Create("<Unlicensed><Item>IBattery</Item></Unlicensed>");
            var watch = Stopwatch.StartNew();

            var requests = Enumerable.Range(0, 8).Select(_ => Task.Run(() => manager.TryActivatePlugin(typeof(IBattery), out IManagedPlugin plugin))).ToArray();

            Assert.All(requests, request => Assert.True(request.Result));
            Assert.InRange(watch.Elapsed, TimeSpan.Zero, TimeSpan.FromSeconds(5));
            Assert.Equal(1, _Battery.Activations);
        }

        [Fact]
        public void ABlockedContractIsNeitherLoadedNorActivated()
        {
            var manager = Create("<Unlicensed><Item>IBattery</Item></Unlicensed><Blocked><Item>IMonitor</Item><Item>IBattery</Item></Blocked>");

            Assert.Equal(PluginState.Blocked, Assert.Throws<InvalidPluginStateException>(() => manager.ActivatePlugin(typeof(IMonitor))).State);
            Assert.Throws<PluginNotFoundException>(() => manager.ActivatePlugin(typeof(IBattery)));
            Assert.Equal(0, _Monitor.Activations + _Battery.Activations);
        }

        [Fact]
        public void AnIdlePluginIsDeactivatedAndAFailedOneReset()
        {
            var manager = Create("<Unlicensed><Item>IBattery</Item></Unlicensed>");
            manager.ActivatePlugins();
            _Battery.PluginStateInfo = PluginStateInfo.ResetRequested;
            SetLastRequest(manager, typeof(IMonitor), DateTime.UtcNow.AddMinutes(-11));

            typeof(PluginManager).GetMethod("UpdatePluginStateTimer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(manager, new object[] { null });

            Assert.Equal(PluginState.Initial, _Monitor.PluginStateInfo.State);
            Assert.Equal(PluginState.Inactive, _Battery.PluginStateInfo.State);
            Assert.Equal(2, _Battery.Activations);
        }

        private PluginManager Create(string lists)
        {
            File.WriteAllText(_ListFile, "<Plugins>" + lists + "</Plugins>");
            var manager = new PluginManager(_ListFile, "plugin folder");
            manager.Create(new Storage(_Monitor, _Battery));
            return manager;
        }

        private static void SetLastRequest(PluginManager manager, Type contract, DateTime time)
        {
            var map = (System.Collections.IDictionary)typeof(PluginManager).GetField("_ContractTypePluginInfoMap", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            var info = map[contract];
            info.GetType().GetProperty("LastRequestTimestamp").SetValue(info, time);
        }

        private abstract class FakePlugin : IManagedPlugin
        {
            public Action OnActivate { get; set; }
            public int Activations { get; private set; }
            public string SettingsRootName => GetType().Name;
            public event PluginStateChangedEventHandler PluginStateChanged;
            public PluginState PluginState { get => PluginStateInfo.State; set => PluginStateInfo = new PluginStateInfo(value); }
            public PluginStateInfo PluginStateInfo { get; set; } = new PluginStateInfo(PluginState.Initial);

            public void OnActivatePlugin()
            {
                Activations++;
                PluginStateInfo = PluginStateInfo.Inactive;
                OnActivate?.Invoke();
            }

            public void OnDeactivatePlugin() => PluginStateInfo = new PluginStateInfo(PluginState.Initial);
            public void OnUserAction(ActionInfo actionInfo) { }
            public PluginStateInfo GetPluginState() => PluginStateInfo;
        }

        private sealed class MonitorPlugin : FakePlugin, IMonitor { }

        private sealed class BatteryPlugin : FakePlugin, IBattery { }

        /// <summary>Holds the bootstrap plugin; loads the other one for its wildcard.</summary>
        private sealed class Storage : IPluginStorage
        {
            private readonly FakePlugin _Bootstrap;
            private readonly FakePlugin _Loaded;

            public Storage(FakePlugin bootstrap, FakePlugin loaded)
            {
                _Bootstrap = bootstrap;
                _Loaded = loaded;
            }

            public List<IContract> LoadPlugins(IEnumerable<PluginSource> sourceList) =>
                sourceList.Cast<DirectoryPluginSource>().Single().Wildcards.Single() == "Torritix.*.Plugin.Battery.dll" ? new List<IContract> { (IContract)_Loaded } : new List<IContract>();

            public bool StartPlugin(IContract agentPlugin) => true;
            public IContract FindPluginByType(Type type) => null;
            public IEnumerable<IContract> FindPluginsByType(Type type) => new[] { (IContract)_Bootstrap };
            public IContract FindPluginByType(Type contractType, bool throwException) => null;
            public IContract FindPluginByContractName(string contractName, bool throwException) => null;
            public void RegisterForEvent(string eventName, EventManagerHandler handler) { }
            public bool TryActivatePlugin(Type contractType, out IManagedPlugin managedPlugin) => throw new NotSupportedException();
            public IManagedPlugin ActivatePlugin(Type contractType) => throw new NotSupportedException();
            public IPluginManager GetPluginManager() => null;
            public IEventManager GetEventManager() => null;
            public IScheduler GetScheduler() => null;
        }
    }
}
