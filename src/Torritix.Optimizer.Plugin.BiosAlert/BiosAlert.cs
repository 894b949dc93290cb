using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.BiosAlert;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.DtpAdapter;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Plugin.BiosAlert
{
    /// <summary>
    /// The BIOS alerts for the other plugins: while active it is subscribed to them through the
    /// data-platform adapter, and raises each alert it receives as BiosAlertEvent.OnEvent, with the
    /// alert's event type (Privacy_CameraLocked, AlsStatusChange_Dark, ...).
    /// </summary>
    [PluginInfo("8B15B87A-C48C-4D51-821E-00F55C751B00", "BiosAlert", Version = "1.0", Description = "BIOS alert plugin.")]
    public sealed class BiosAlert : Plugin<BiosAlert>, IBiosAlert
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BiosAlert));

        private static readonly Guid AppId = new Guid("8B15B87A-C48C-4D51-821E-00F55C751B00");

        private static readonly List<Type> Datatypes = new List<Type> { typeof(BiosAlertMessage) };

        public BiosAlert(IAgent agent)
            : base(agent)
        {
        }

        protected override void OnActivate()
        {
            if (!CommandRouter.Get<IDtpAdapter>().Subscribe(AppId, typeof(IBiosAlert), Datatypes))
            {
                PluginStateInfo = PluginStateInfo.HardDependencyFailure(DependencyFailCode.ServiceUnavailable);
                _Logger.Error("OnActivate: the data platform takes no subscription to the BIOS alerts");
            }
        }

        protected override void OnDeactivate()
        {
            CommandRouter.Get<IDtpAdapter>().Unsubscribe(AppId, Datatypes);
        }

        public void ReceiveSubscriptionData(List<StampedDatatypeItem> items)
        {
            foreach (var alert in items.Select(item => item.Value).OfType<BiosAlertMessage>())
            {
                _Logger.Info($"{nameof(ReceiveSubscriptionData)}: BIOS alert {alert.EventType}");
                CommandRouter.NotifyAll(BiosAlertEvent.OnEvent, alert.EventType, new NotificationArgumentList());
            }
        }
    }
}
