/*
 * Registers a native callback for Windows effective power mode notifications and turns each
 * reported mode into an EffectivePowerModeEvent. Activate registers and keeps the returned handle,
 * and Deactivate unregisters it and clears it. The callback validates the mode before passing it
 * to the InitialEventProvider base, which caches the latest event and sends it to active users.
 * Every user is registered as wanting the current state on activation.
 */
using System;
using PInvoke;

using BaseEPMEvent = Torritix.GalveVex.Plugins.SystemNotification.Events.EffectivePowerModeEvent;
using DtpException = Torritix.GalveVex.Sdk.Exceptions.DtpException;
using EffectivePowerMode_Event = Torritix.GalveVex.Plugins.SystemNotification.Events.EFFECTIVE_POWER_MODE;

namespace Torritix.GalveVex.Plugins.SystemNotification.Providers
{
    [DefaultProvider]
    internal class EffectivePowerModeEventProvider
        : InitialEventProvider<BaseEPMEvent>
    {
        #region Base class overrides

        public override void Activate()
        {
            // Created once and kept in a field so the delegate stays reachable while native code
            // may call it; later activations reuse it.
            if (_callbackDelegate is null)
            {
                _callbackDelegate = EffectivePowerModeCallback;
            }

            int ret = PowerProfile.PowerRegisterForEffectivePowerModeNotifications(
                1u,
                _callbackDelegate,
                IntPtr.Zero,
                out IntPtr handle);
            // A result other than ERROR_SUCCESS becomes a DtpException carrying that code as its
            // HResult.
            if (ret != (int)Win32ErrorCode.ERROR_SUCCESS)
            {
                throw new DtpException("unable to register for effective power mode notifications")
                {
                    HResult = ret,
                };
            }
            // A success code with a zero handle is also treated as failure, so the stored handle
            // is nonzero after a successful Activate.
            if (handle == IntPtr.Zero)
            {
                throw new DtpException("got null handle from the registration of effective power mode notifications");
            }

            _registrationHandle = handle;
        }

        public override void Deactivate()
        {
            PowerProfile.PowerUnregisterFromEffectivePowerModeNotifications(_registrationHandle);
            _registrationHandle = IntPtr.Zero;
        }

        public override void OnUserHandlerRegistration(Guid userId, object[] e)
        {
            // Always passes true, so a newly activated user gets the last known mode if no event
            // has reached them yet.
            OnUserAdded(userId, true);
        }

        public override void OnUserHandlerDeregistration(Guid userId, object[] e)
        {
            OnUserRemoved(userId);
        }

        #endregion

        #region private fields

        private readonly Sdk.Common.Utilities.Logging.IDtpLog
            _log = Shared.Log;

        private IntPtr _registrationHandle = IntPtr.Zero;

        private PowerProfile.EFFECTIVE_POWER_MODE_CALLBACK _callbackDelegate = null;

        #endregion

        #region private methods

        private void EffectivePowerModeCallback(int mode, nint e)
        {
            var modeValue = (EffectivePowerMode_Event)mode;
            // Numbers that are not defined in the enum are logged and dropped, so they never
            // become the cached state.
            if (!Enum.IsDefined(modeValue))
            {
                _log.Error($"received value of effective power mode is invalid: {mode}");
                return;
            }

            OnEventDelivery(new BaseEPMEvent(modeValue));
        }

        #endregion
    }
}
