/*
 * Tracks the service's "IsDynamicVolumeCanBeEnabled" setting in a cached field and reports changes
 * through the UI notifier. The constructor seeds the cache if the service is already initialized.
 * The device, VoIP-call and setting-change handlers all log and run the same check, which re-reads
 * the setting and sends a notification only when it differs. A separate handler shows a toast when
 * a dynamic volume VoIP session ends.
 */
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Optimizer.Plugin.Audio.DOUINotififer;
using Torritix.Optimizer.Plugin.Audio.Manager;

namespace Torritix.Optimizer.Plugin.Audio.NoiseRider
{
    internal class NoiseRiderHelper
    {
        private ExternalService _ExternalService;
        private ILog _Logger;
        private IDOUINotifier _DOUINotifier;
        private DynamicVolumeEnabledState _CurrentDynamicVolumeEnabledState;

        public NoiseRiderHelper(IExternalService externalService, ILog logger, IDOUINotifier doUINotifier)
        {
            // A null argument stays null after the cast, and every check below then does nothing.
            // A non-null argument must be the concrete ExternalService or the cast throws.
            _ExternalService = (ExternalService)externalService;
            _Logger = logger;
            _DOUINotifier = doUINotifier;

            // Comparing with true turns a null service into false. When this is skipped, the cache
            // keeps its default value until a later check.
            if (true == _ExternalService?.IsInitialized)
            {
                _CurrentDynamicVolumeEnabledState = _ExternalService.GetSettingValue<DynamicVolumeEnabledState>("IsDynamicVolumeCanBeEnabled");
            }
        }
        public void OnDefaultDeviceChanged()
        {
            _Logger.Info("NoiseRiderHelper OnDefaultDeviceChanged");
            CheckDynamicVolumeEnabledState();
        }

        public void OnVoipCallStateChanged()
        {
            _Logger.Info("NoiseRiderHelper OnVoipCallStateChanged");
            CheckDynamicVolumeEnabledState();
        }

        public void OnDynamicVolumeEnabledStateChanged()
        {
            _Logger.Info("NoiseRiderHelper OnDynamicVolumeEnabledStateChanged");
            CheckDynamicVolumeEnabledState();
        }

        public void OnDynamicVolumeVoipSessionEnded()
        {
            _Logger.Info("NoiseRiderHelper OnDynamicVolumeVoipSessionEnded");
            var toast = new GenericActionCenterTemplate("AudioDynamicVolume", "IAudio",
                string.Empty, "Toast_Audio_DynamicVolume_Description");

            toast.AddButton("Toast_Audio_Change_Setting_Button", "AudioChangeSetting", ToastButtonType.Normal);
            // Add returning anything but 0 counts as failure. A missing notifier or router makes
            // the whole expression null, which also differs from 0, so the error is logged.
            if (0 != _DOUINotifier?.DOCommandRouter
                    ?.Get<IToast>()
                    .Add(toast.ToToast()))
            {
                _Logger.Error("Failed to pop up Dynamic Volume Voip Session Ended Toast");
            }
        }

        private void CheckDynamicVolumeEnabledState()
        {
            _Logger.Info("NoiseRiderHelper CheckDynamicVolumeEnabledState");
            // While the service is missing or not initialized no checks or notifications happen;
            // once it is ready, any difference from the cached state is reported and cached below.
            if (true != _ExternalService?.IsInitialized)
            {
                return;
            }
            DynamicVolumeEnabledState retrievedState = _ExternalService.GetSettingValue<DynamicVolumeEnabledState>("IsDynamicVolumeCanBeEnabled");
            if (!_CurrentDynamicVolumeEnabledState.Equals(retrievedState))
            {
                // Notifying before the cache is overwritten lets the message carry the previous
                // value. An unchanged setting sends nothing.
                _DOUINotifier?.NotifyDOUI("IAudio.IsDynamicVolumeCanBeEnabled", _CurrentDynamicVolumeEnabledState, retrievedState);
                _CurrentDynamicVolumeEnabledState = retrievedState;
            }
        }
    }
}
