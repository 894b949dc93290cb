/*
 * Watches WMI for Plug and Play entities being created or deleted and turns each into a
 * DeviceStateChangedEvent for delivery. Activate builds and starts a ManagementEventWatcher whose
 * EventArrived callback maps the event class to Insertion or Removal and delivers the entity's
 * properties. Deactivate and OnStop both release the watcher through DisposeWatcher.
 */
using System;
using System.Management;
using BaseDeviceStateChangedEvent = Torritix.GalveVex.Plugins.SystemNotification.Events.DeviceStateChangedEvent;

namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    internal class DeviceStateChangedEventProvider
        : BaseEventNotificationProvider<BaseDeviceStateChangedEvent>
    {
        #region private fields

        /// <summary>
        /// Set by Activate; DisposeWatcher dereferences it, so Activate has to run first.
        /// </summary>
        private ManagementEventWatcher _moWatcher;

        #endregion

        protected readonly Sdk.Common.Utilities.Logging.IDtpLog
            _log = Shared.Log;

        #region BaseEventNotificationProvider overrides

        public override void Activate()
        {
            // Polls every second for any instance operation whose target is a Win32_PnPEntity,
            // which includes modification events as well as creation and deletion.
            var wql = new WqlEventQuery()
            {
				EventClassName = "__InstanceOperationEvent",
				WithinInterval = new TimeSpan(0, 0, 1),
				Condition = "TargetInstance ISA 'Win32_PnPEntity'"
            };

            var scope = new ManagementScope("root\\CIMV2");
            _moWatcher = new ManagementEventWatcher(scope, wql);
            _moWatcher.EventArrived += OnEventArrivedHandler;
            _moWatcher.Start();
        }

        public override void Deactivate()
        {
            DisposeWatcher();
        }

        #endregion

        public override void OnStop()
        {
            DisposeWatcher();
        }

        #region Private methods

        private void OnEventArrivedHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                // TargetInstance holds the device object the operation applies to; its properties
                // go into the event.
                var obj = (ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value;

                // Only creation and deletion map to a state; any other event class, such as a
                // modification, falls through and nothing is delivered.
                switch (e.NewEvent.ClassPath.ClassName)
                {
                    case "__InstanceDeletionEvent":
                    DeliverEvent(new BaseDeviceStateChangedEvent(
                                                BaseDeviceStateChangedEvent.DeviceState.Removal,
                                                obj.Properties));;
                        break;

                    case "__InstanceCreationEvent":
                        DeliverEvent(new BaseDeviceStateChangedEvent(
                                                BaseDeviceStateChangedEvent.DeviceState.Insertion,
                                                obj.Properties));
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failure inside the watcher's
                // callback does not leave this handler.
                _log.Error("Failed to capture DeviceStateChangedEvent").Debug(
                    ex, "An exception occurred while capturing DeviceStateChangedEvent");
            }
        }

        /// <summary>
        /// Detaches the handler first, then stops the watcher and disposes it.
        /// </summary>
        private void DisposeWatcher()
        {
            _moWatcher.EventArrived -= OnEventArrivedHandler;
            _moWatcher.Stop();
            _moWatcher.Dispose();
        }

        #endregion
    }
}
