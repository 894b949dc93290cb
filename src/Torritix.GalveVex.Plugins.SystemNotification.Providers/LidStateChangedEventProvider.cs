/*
 * Reports laptop lid open and close from power-setting broadcasts received by the shared
 * Win32EventCore. Activate subscribes BaseMessageProcessor and registers the lid power-setting
 * GUID. That handler keeps only power-setting-change broadcasts and extracts the setting GUID and
 * data, and MessageProcessor turns the first data byte into an event passed to the
 * InitialEventProvider base. Users may ask at registration to receive the current lid state when
 * they activate.
 */
using System;
using System.Runtime.CompilerServices;
using PInvoke;
using BaseLidEvent = Torritix.GalveVex.Plugins.SystemNotification.Events.LidStateChangedEvent;
using LidUserArgument = Torritix.GalveVex.Plugins.SystemNotification.Events.LidStateChangedEvent.UserArgument;

namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    [DefaultProvider]
    internal class LidStateChangedEventProvider
        : InitialEventProvider<BaseLidEvent>
    {
        private readonly Sdk.Common.Utilities.Logging.IDtpLog
            _log = Shared.Log;

        /// <summary>
        /// The same GUID is registered with the core and used to filter incoming settings.
        /// </summary>
        protected Guid PowerSettingGuid => PowerSettingGuids.LidStateChangedGuid;

        private Win32EventCore _win32EventCore =>
            Win32EventCore.Instance;

        #region Private methods

        private void MessageProcessor(object sender, Win32MessageArgument msg, Guid psId, byte[] psData)
        {
            // Other power-setting changes reaching the shared core are traced and ignored.
            if (psId != PowerSettingGuid)
            {
                _log.Trace($"the power-setting GUID is not the interested one: {psId}");
                return;
            }

            // An empty payload is logged and dropped, since the state is read from its first byte.
            if (psData.Length == 0)
            {
                _log.Error("the power-setting data is missing");
                return;
            }

            _log.Debug($"LidStateChangeEvent is to be delivered: raw state = {psData[0]}");

            // A first byte of zero means Close and any nonzero value means Open; data {1} yields
            // Open. The raw message and bytes are kept in the event.
            var evt = new BaseLidEvent(psData[0] != 0 ? BaseLidEvent.LidState.Open : BaseLidEvent.LidState.Close,
                                   msg, psData);

            OnEventDelivery(evt);
        }

        #endregion

        #region NotificationProvider overrides

        public override void OnUserHandlerRegistration(Guid userId, object[] args)
        {
            // Null or empty args give false, one UserArgument gives its RequestCurrentStateEvent,
            // and one argument of another type or two or more arguments throw.
            bool isInitialStateEventRequested = (args?.Length == 1) switch
            {
                true when args[0] is LidUserArgument arg => arg.RequestCurrentStateEvent,
                _ when args is null || args.Length == 0            => false,
                _ => throw new ArgumentException(
                    "register LidStateChangedEvent requires none or one argument of type UserArgument>")
            };

            OnUserAdded(userId, isInitialStateEventRequested);
        }

        public override void OnUserHandlerDeregistration(Guid userId, object[] __)
        {
            OnUserRemoved(userId);
        }

        public override void Activate()
        {
            // Subscription and registration happen together under the core's Sync lock, matching
            // the paired removal in Deactivate.
            lock (_win32EventCore.Sync)
            {
                _win32EventCore.OnWin32MessagesReceived += BaseMessageProcessor;
                _win32EventCore.RegisterPowerSettingNotification(PowerSettingGuid);
            }
        }

        public override void Deactivate()
        {
            lock (_win32EventCore.Sync)
            {
                _win32EventCore.OnWin32MessagesReceived -= BaseMessageProcessor;
                _win32EventCore.DeregisterPowerSettingNotification(PowerSettingGuid);
            }
        }

        private void BaseMessageProcessor(object sender, Win32MessageArgument msg)
        {
            // WParam is cast unchecked to uint for comparison with POWER_SETTING_CHANGE; other
            // messages and broadcast types are ignored.
            if (msg.Message != User32.Constants.WM_POWERBROADCAST
                || unchecked((uint)msg.WParam) != User32.Constants.POWER_SETTING_CHANGE)
            {
                return;
            }

            // LParam points to the POWERBROADCAST_SETTING and is converted through ulong to nint
            // for the pointer argument.
            Win32EventCore.ExtractPowerSettingData(
                psPtr: (nint)(ulong)msg.LParam,
                out User32.POWERBROADCAST_SETTING ps,
                out byte[] data);

            MessageProcessor(sender, msg, ps.PowerSetting, data);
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
    }
}
