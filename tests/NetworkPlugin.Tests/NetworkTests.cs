using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using IntelConnectApi;
using Serialize.Linq.Extensions;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Network;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Xunit;

namespace NetworkPluginTests
{
    /// <summary>
    /// Each test calls the Network plugin through the service's command router while the Intel
    /// connectivity stand-in plays the device: Profiles Home, Office and Cafe; Home (score 60),
    /// Office (80, a public network) and the unprofiled Guest (40) in range.
    /// </summary>
    public sealed class NetworkTests : IClassFixture<NetworkFixture>
    {
        private readonly NetworkFixture _Service;

        public NetworkTests(NetworkFixture service)
        {
            _Service = service;
            IntelConnectService.Reset();
            IntelConnectService.Profiles.AddRange(new[] { "Home", "Office", "Cafe" });
            IntelConnectService.InRange.Add(new AccessPoint { Ssid = "Home", Bssid = "02:00:00:00:01:01", Score = 60 });
            IntelConnectService.InRange.Add(new AccessPoint { Ssid = "Office", Bssid = "02:00:00:00:02:01", Score = 80, NetworkType = "Public" });
            IntelConnectService.InRange.Add(new AccessPoint { Ssid = "Guest", Bssid = "02:00:00:00:03:01", Score = 40 });
        }

        private INetwork Network => _Service.Network;

        private ISettings Settings => _Service.Settings;

        private static T WaitFor<T>(Func<T> read, Func<T, bool> done)
        {
            T value = read();
            for (int wait = 0; !done(value) && wait < 100; wait++)
            {
                Thread.Sleep(100);
                value = read();
            }

            return value;
        }

        /// <summary>Runs the action with network optimization (the State setting) on.</summary>
        private void WithStateOn(Action action)
        {
            Assert.True(Settings.SetValue("INetwork.State", true).IsSucceeded());
            try
            {
                action();
            }
            finally
            {
                Settings.SetValue("INetwork.State", false);
            }
        }

        [Fact]
        public void TheServiceActivatesNetworkOverTheStandIns()
        {
            // With optimization on, the plugin's own check finds no connectivity services here.
            Assert.Equal(DependencyFailCode.ExternalFeatureInitFailCode01, Assert.IsType<DependencyFailurePluginStateInfo>(_Service.FirstState).FailCode);
            Assert.Equal(PluginState.Busy, _Service.ActivatedState.State);
            Assert.Contains("IntelConnectApi.dll version", _Service.ServiceLog);
            Assert.Contains("NOTIFICATION PIPE CONNECTED - boot 1", _Service.ServiceLog);
        }

        [Fact]
        public void TheTelemetryLogIsWrittenInTheServiceDataFolder()
        {
            Assert.True(File.Exists(Path.Combine(_Service.DataFolder, "TorritixOptimizer", "Network.log")));
        }

        [Fact]
        public void SsidAndAccessPointListsAreSetAndReadBack()
        {
            Assert.True(Network.SetNetworkSSIDPreferredList(new List<string> { "Office", "Home" }));
            Assert.Equal(new[] { "Office", "Home" }, Network.GetNetworkSSIDPreferredList());
            // The plugin splits the profiled networks by the adapter's in-range list: one that leaves
            // the range moves to the out-of-range list, which keeps the profiled order.
            IntelConnectService.InRange.RemoveAll(accessPoint => accessPoint.Ssid == "Home");
            Assert.Equal(new[] { "Office" }, Network.GetNetworkSSIDWithinRangeList());
            Assert.Equal(new[] { "Home", "Cafe" }, Network.GetNetworkSSIDOutOfRangeList());
            Assert.Contains("\"ssid\":\"Office\"", (string)Settings.GetValue("INetwork.CandidatesListJson"));
            Assert.Contains("\"ssid\":\"Guest\"", (string)Settings.GetValue("INetwork.NonCandidatesListJson"));

            // The deny and allow lists change only with optimization on.
            Assert.False(Settings.SetValue("INetwork.DenylistJson", "[[\"Guest\",\"any\"]]").IsSucceeded());
            WithStateOn(() =>
            {
                Assert.True(Settings.SetValue("INetwork.DenylistJson", "[[\"Guest\",\"any\"]]").IsSucceeded());
                Assert.True(Settings.SetValue("INetwork.AllowlistJson", "[\"Home\"]").IsSucceeded());
                Assert.Equal("[[\"Guest\",\"any\"]]", Settings.GetValue("INetwork.DenylistJson"));
                Assert.Equal("[\"Home\"]", Settings.GetValue("INetwork.AllowlistJson"));
            });
        }

        [Fact]
        public void TrafficPriorityIsSetAndRead()
        {
            WithStateOn(() =>
            {
                Assert.True(Settings.SetValue("INetwork.OptimizeTraffic", true).IsSucceeded());
                Network.SetNetworkTrafficPriority(new List<TrafficType> { TrafficType.Streaming, TrafficType.RealTime, TrafficType.Default });
                Assert.Equal(new List<TrafficType> { TrafficType.Streaming, TrafficType.RealTime, TrafficType.Default }, Network.GetNetworkTrafficPriority());
                Assert.Equal("[\"Streaming\",\"Conference\",\"Cloud\"]", Settings.GetValue("INetwork.TrafficPriority"));
                var duplicate = Assert.Throws<NetworkPlugin.Settings.PluginSettingException>(() => Network.SetNetworkTrafficPriority(new List<TrafficType> { TrafficType.Streaming, TrafficType.Streaming, TrafficType.Default }));
                Assert.Equal(FailCode.InvalidArgument, duplicate.GetFailCode());
                Settings.SetValue("INetwork.OptimizeTraffic", false);
            });
            Assert.Equal(FailCode.UnableConnectService, Assert.Throws<NetworkPlugin.Settings.PluginSettingException>(() => Network.SetNetworkTrafficPriority(new List<TrafficType> { TrafficType.Default })).GetFailCode());
        }

        [Fact]
        public void NetworkContextCallsWorkOnTheContextsTheStandInReports()
        {
            // The connections are given from outside.
            _Service.Device("IntelConnect", "connect Home");
            WaitFor(() => Network.GetConnectedNetworkSSID(), ssids => ssids != null && ssids.SequenceEqual(new[] { "Home" }));
            _Service.Device("IntelConnect", "connect Office");
            WaitFor(() => Network.GetConnectedNetworkSSID(), ssids => ssids != null && ssids.SequenceEqual(new[] { "Office" }));

            var connected = Network.GetConnectedNetworks().Single();
            Assert.Equal(("Office", ContextualNetworkType.Public, true), (connected.NetworkID, connected.NetworkType, connected.IsNew));
            Assert.Equal(new[] { "Office", "Home" }, Network.GetNetworkContextHistory().Select(context => context.NetworkID));
            Assert.True(Network.RemoveNetworkContext("Home"));
            Assert.False(Network.RemoveNetworkContext("Home"));
            Assert.Equal(new[] { "Office" }, Network.GetNetworkContextHistory().Select(context => context.NetworkID));
            Network.ClearNetworkContextHistory();
            Assert.Null(Network.GetNetworkContextHistory());
        }

        [Fact]
        public void ProxiedSettingsAreListedSetAndKeptOverARestart()
        {
            var names = Settings.GetItemList("INetwork.*").Select(item => item.Name.Invariant.ToString()).ToList();
            Assert.Contains("INetwork.State", names);
            Assert.Contains("INetwork.TrafficPriority", names);
            Assert.Contains("INetwork.SSIDPreferredList", names);
            Assert.False(Settings.SetValue("INetwork.ServiceAvailable", true).IsSucceeded());

            WithStateOn(() =>
            {
                Assert.True(Settings.SetValue("INetwork.OptimizeTraffic", true).IsSucceeded());
                Assert.True(Settings.SetValue("INetwork.TrafficPriority", "Cloud").IsSucceeded());
                Settings.SetValue("INetwork.OptimizeTraffic", false);
            });
            _Service.Stop();
            _Service.Start();

            Assert.Equal("[\"Cloud\",\"Conference\",\"Streaming\"]", Settings.GetValue("INetwork.TrafficPriority"));
            Assert.Equal(false, Settings.GetValue("INetwork.State"));
            Assert.Contains("\"CacheOfTrafficPriority\":\"[\\\"Cloud\\\",", File.ReadAllText(Path.Combine(_Service.DataFolder, "TorritixOptimizer", "NetworkPluginSettings.json")));
            Assert.Equal(PluginState.Busy, WaitFor(() => { Network.IsDBSCapable(); return Network.GetPluginState().State; }, state => state == PluginState.Busy));
        }

        /// <summary>
        /// Connects to one network and, with optimization on, lets AP selection switch to the
        /// better one by itself; returns the switch's NetworkChanged event.
        /// </summary>
        private NetworkContextEventArgs AutoSwitch(string from, string to)
        {
            var subscriber = new Subscriber();
            _Service.Events.RegisterIncluding(subscriber, NetworkContextEvent.NetworkChanged);
            try
            {
                NetworkContextEventArgs switched = null;
                WithStateOn(() =>
                {
                    IntelConnectService.Connect(from);
                    subscriber.Next(from);
                    IntelConnectService.BetterNetworkFound(to);
                    switched = subscriber.Next(to);
                });
                return switched;
            }
            finally
            {
                _Service.Events.Unregister(subscriber);
            }
        }

        [Fact]
        public void AConnectionReachesSubscribersAsNetworkChangedWithItsTelemetryAndGains()
        {
            var since = DateTime.Now;
            Assert.Equal("Home", AutoSwitch("Home", "Office").PreviousNetworkContext.NetworkID);

            var filter = ((Expression<Func<GainsDataEntry, bool>>)(entry => entry.Timestamp >= since)).ToExpressionNode();
            Assert.Equal(33, _Service.Router.Get<IGains>().SelectGainsDataEntry(filter).OfType<NetworkScoreEntry>().Single().NetworkScore);
            var gain = Network.GetAPSwitchGainInfo();
            Assert.Equal(("Home", "Office", 33), (gain.FromName, gain.ToName, gain.GainPercentage));
            Assert.NotNull(_Service.Backend.WaitFor(received => (string)received.Body["Tag"] == "Network-ComplexEvent-Connected" && received.Body.ToString().Contains("Office"), TimeSpan.FromSeconds(20)));
            Assert.NotNull(_Service.Backend.WaitFor(received => (string)received.Body["Tag"] == "Network-ComplexEvent-Autoswitch", TimeSpan.FromSeconds(20)));
        }

        [Fact]
        public void ASwitchFromANetworkScoredZeroIsSavedWithNoGain()
        {
            IntelConnectService.InRange.Add(new AccessPoint { Ssid = "Cafe", Bssid = "02:00:00:00:04:01", Score = 0 });
            AutoSwitch("Cafe", "Office");

            var gain = Network.GetAPSwitchGainInfo();
            Assert.Equal(("Cafe", "Office", 0), (gain.FromName, gain.ToName, gain.GainPercentage));
        }

        [Fact]
        public void AnApSuggestionRaisesTheBetterNetworkToastWhoseConnectActionAcceptsIt()
        {
            // With optimization off, AP selection only suggests.
            IntelConnectService.Connect("Home");
            IntelConnectService.BetterNetworkFound("Office");
            var toastPlugin = _Service.Router.Get<IToast>();
            var toast = WaitFor(() => toastPlugin.GetList().SingleOrDefault(item => item.FriendlyName == "BetterScoringNetwork"), item => item != null);
            Assert.Equal("'Office' appears to be a better network connection. Set up your network settings.", toast.Description);

            Assert.True(toastPlugin.ActionTriggered(new ActionInfo { ContractName = "INetwork", ToastId = toast.Id, Action = "ConnectSuggested" }));
            Assert.Equal(new[] { "Office" }, WaitFor(() => Network.GetConnectedNetworkSSID(), ssids => ssids.SequenceEqual(new[] { "Office" })));
        }

        /// <summary>A plugin that takes the NetworkChanged events.</summary>
        private sealed class Subscriber : IContract, IPluginNotificationHandler
        {
            private readonly BlockingCollection<NetworkContextEventArgs> _Received = new BlockingCollection<NetworkContextEventArgs>();

            /// <summary>The next change to that network (earlier ones may still be on their way).</summary>
            public NetworkContextEventArgs Next(string networkID)
            {
                NetworkContextEventArgs args;
                do
                {
                    Assert.True(_Received.TryTake(out args, 10000));
                }
                while (args.CurrentNetworkContext?.NetworkID != networkID);
                return args;
            }

            public void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
            {
                _Received.Add((NetworkContextEventArgs)args.Single(arg => arg.Name == "NetworkContext").Value);
            }

            public void OnUserAction(ActionInfo actionInfo)
            {
            }

            public PluginStateInfo GetPluginState() => PluginStateInfo.Active;
        }
    }
}
