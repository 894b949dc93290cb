using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Serialize.Linq.Extensions;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Settings;
using Xunit;

namespace Torritix.Optimizer.Service.Tests
{
    /// <summary>
    /// Each test starts the service, calls its plugins through the service's own command router
    /// and stops it.
    /// </summary>
    public sealed class ServiceTests : IClassFixture<ServiceFixture>, IDisposable
    {
        private readonly ServiceFixture _Service;

        public ServiceTests(ServiceFixture service)
        {
            _Service = service;
            _Service.Start();
        }

        private IPluginCommandRouter Router => _Service.CommandRouter;

        public void Dispose() => _Service.Stop();

        [Fact]
        public void StartActivatesGainsAndTheFrameworkPlugins()
        {
            Assert.Equal(PluginState.Inactive, Router.Get<IGains>().GetPluginState().State);
            Assert.All(new IContract[] { Router.Get<ISettings>(), Router.Get<IToast>(), Router.Get<IClientAnnunciator>() }, plugin => Assert.Equal(PluginState.Inactive, plugin.GetPluginState().State));
        }

        [Fact]
        public void GainsSumsTheEntriesSent()
        {
            var gains = Router.Get<IGains>();
            var since = DateTime.Now.AddMinutes(-1);
            gains.SendGainsData(new CollaborationEntry { MicphoneTapCount = 1, ChatTapCount = 2 });
            gains.SendGainsData(new CollaborationEntry { MicphoneTapCount = 3, CameraTapCount = 4 });

            var cumulative = gains.GetCumulativeGains().OfType<CollaborationResultItem>().Single();
            Assert.Equal(new[] { 4, 0, 2, 4, 10 }, new[] { cumulative.MicphoneTapCount, cumulative.ScreenShareTapCount, cumulative.ChatTapCount, cumulative.CameraTapCount, cumulative.TotalNumberOfCTPEvents });

            var filter = ((Expression<Func<GainsDataEntry, bool>>)(entry => entry.Timestamp >= since)).ToExpressionNode();
            Assert.Equal(new[] { 1, 3 }, gains.SelectGainsDataEntry(filter).OfType<CollaborationEntry>().Select(entry => entry.MicphoneTapCount).OrderBy(count => count));
            Assert.Equal(10, gains.Select(filter).OfType<CollaborationResultItem>().Single().TotalNumberOfCTPEvents);
            Assert.Empty(gains.SelectGainsDataEntry(((Expression<Func<GainsDataEntry, bool>>)(entry => entry.Timestamp < since)).ToExpressionNode()));

            // Entries shorter than a minute still add up.
            gains.SendGainsData(new AudioEntry { NoiseFilteringTime = TimeSpan.FromSeconds(30) });
            gains.SendGainsData(new AudioEntry { NoiseFilteringTime = TimeSpan.FromSeconds(30) });
            Assert.Equal(TimeSpan.FromMinutes(1), gains.GetCumulativeGains().OfType<AudioResultItem>().Single().SumOfNoiseFilteringTime);
        }

        [Fact]
        public void SettingsListsSetsAndKeepsAValueOverARestart()
        {
            const string name = "IToast.GlobalNotificationsEnabled";
            var settings = Router.Get<ISettings>();
            Assert.Equal(new[] { name, "IToast.DisabledContractNames", "IToast.DisabledFriendlyNames" }.OrderBy(item => item), settings.GetItemList("IToast.*").Select(item => item.Name.Invariant.ToString()).OrderBy(item => item));
            Expression<Predicate<SettingsBaseItemMetadata>> visible = metadata => !metadata.IsInternal.Value;
            Assert.Equal(name, settings.GetItemList("itoast.*", visible.ToExpressionNode()).Single().Name.Invariant.ToString());
            Assert.Empty(settings.GetItemList("IGains.*"));

            Assert.True(settings.SetValue(name, false).IsSucceeded());
            _Service.Stop();
            _Service.Start();

            Assert.Equal(false, Router.Get<ISettings>().GetValue(name));
            Assert.False(Router.Get<IToast>().GetGlobalNotificationsEnabled());
            Router.Get<IToast>().SetGlobalNotificationsEnabled(true);
        }

        [Fact]
        public void SettingsRefusesLockedUnsupportedAndUnknownValues()
        {
            var settings = Router.Get<ISettings>();
            Assert.Throws<UnsupportedValueException>(() => settings.SetValue("IToast.GlobalNotificationsEnabled", "maybe"));
            Assert.Throws<PropertyNotFoundException>(() => settings.GetValue("IPowerManager.Settings.ChargeMode"));
            Assert.True(settings.SetMetadata("IToast.GlobalNotificationsEnabled", new SettingsBaseItemMetadata(isLocked: true)).IsSucceeded());
            Assert.True(settings.GetItem("IToast.GlobalNotificationsEnabled").Metadata.IsLocked);
            Assert.Throws<PropertyLockedException>(() => settings.SetValue("IToast.GlobalNotificationsEnabled", false));
            settings.SetMetadata("IToast.GlobalNotificationsEnabled", new SettingsBaseItemMetadata(isLocked: false));
        }

        [Fact]
        public void ToastKeepsShownToastsAndLeavesOutTurnedOffOnes()
        {
            var toast = Router.Get<IToast>();
            toast.Add(new OneButtonToastTemplate("Shown", "IGains", "Title", "Text", "open", "Open").ToToast());
            toast.DisableByContractName("IAudio");
            toast.Add(new OneButtonToastTemplate("Hidden", "IAudio", "Title", "Text", "open", "Open").ToToast());

            Assert.Equal(new[] { "Shown" }, toast.GetList().Select(item => item.FriendlyName));
            Assert.Contains("Toast toast IGains/Shown (OneButtonToastTemplate): \"Title\" \"Text\" [Open=open]", _Service.ServiceLog);
            Assert.True(toast.ActionTriggered(new ActionInfo { ContractName = "IGains", ToastId = toast.GetList().Single().Id, Action = "open" }));
            Assert.Empty(toast.GetList());
            toast.EnableAll();
        }

        [Fact]
        public void RegisteredClientsReceiveTheMessagesSent()
        {
            var annunciator = Router.Get<IClientAnnunciator>();
            var client = new ClientDescriptor(new ClientInfo("Tests", new Version(1, 0)));
            var connection = annunciator.RegisterClient(client);
            var message = new RefreshMessage(typeof(IGains));
            Assert.Equal(SendMessageResult.Success, annunciator.SendMessage(message));

            Assert.Same(message, ClientAnnunciatorPlugin.Instance.Receive(connection).Single());
            Assert.True(annunciator.UnregisterClient(client));
            Assert.False(annunciator.ListenersExist());
        }
    }
}
