/*
 * Lets users register device classes for notification through the shared Win32EventCore and keeps
 * each user's argument in a map. Activate and Deactivate attach and detach OnMessageReceived on
 * the core's message event. Registration stores the user's UserArgument and registers every listed
 * class ID with the core, and deregistration removes the user and deregisters the classes listed
 * in the argument it is given. Changes to the core's subscriptions and registrations are made
 * while holding its Sync lock.
 */
using System;
using System.Collections.Generic;

using BaseDeviceChangeEvent = Torritix.GalveVex.Plugins.SystemNotification.Events.DeviceChangeEvent;
using DeviceChangeEventArgument = Torritix.GalveVex.Plugins.SystemNotification.Events.DeviceChangeEvent.UserArgument;

namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    [DefaultProvider]
    internal partial class DeviceChangeEventProvider
        : BaseEventNotificationProvider<BaseDeviceChangeEvent>
    {
        /// <summary>
        /// Evaluated on each access, so every use goes to Win32EventCore.Instance.
        /// </summary>
        private Win32EventCore _win32EventCore =>
            Win32EventCore.Instance;

        /// <summary>
        /// Maps user ID to the argument given at registration; registering the same ID again
        /// replaces its entry. Guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<Guid, DeviceChangeEventArgument> _userMap = new();

        #region Base class overrides

        public override void Activate()
        {
            lock (_win32EventCore.Sync)
            {
                _win32EventCore.OnWin32MessagesReceived += OnMessageReceived;
            }
        }

        public override void Deactivate()
        {
            lock (_win32EventCore.Sync)
            {
                _win32EventCore.OnWin32MessagesReceived -= OnMessageReceived;
            }
        }

        public override void OnUserHandlerRegistration(Guid userId, object[] args)
        {
            // Accepts exactly one UserArgument; a null, empty or longer array, or an argument of
            // another type, throws.
            if (args?.Length != 1 || args[0] is not DeviceChangeEventArgument arg)
            {
                throw new ArgumentException(
                    "register DeviceChangeEvent requires exact one argument of type UserArgument>");
            }

            lock (_userMap)
            {
                _userMap[userId] = arg;
            }

            lock (_win32EventCore.Sync)
            {
                // Each device entry adds one registration on the core, keyed by its ClassId.
                arg.DeviceList.ForEach(
                    dev => _win32EventCore.RegisterDeviceNotification(dev.ClassId));
            }
        }

        public override void OnUserHandlerDeregistration(Guid userId, object[] args)
        {
            lock (_userMap)
            {
                _userMap.Remove(userId);
            }

            // Expects args[0] to be a UserArgument; the class IDs deregistered come from that
            // argument, not from the stored map entry.
            lock (_win32EventCore.Sync)
            {
                ((DeviceChangeEventArgument)args[0]).DeviceList.ForEach(
                    dev => _win32EventCore.DeregisterDeviceNotification(dev.ClassId));
            }
        }

        #endregion

        #region NotificationProvider stuff

        public override void OnStop()
        {
            base.OnStop();

            // Runs after the base stop and tells the shared core to exit.
            _win32EventCore.Exit();
        }

        #endregion

        private readonly Sdk.Common.Utilities.Logging.IDtpLog
            _log = Shared.Log;
    }
}
