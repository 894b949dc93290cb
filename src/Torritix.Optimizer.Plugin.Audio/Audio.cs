/*
 * Connects the host agent to an external audio service, which is created in the constructor and
 * initialized again on every activation. When initialization succeeds, OnActivate builds one
 * notifier and four feature helpers that all share the same service and logger. It then subscribes
 * to host setting events and to the service's value-change callback. Host setting changes are
 * pushed to the service as string values. Service callbacks are parsed into DOAPIValueType and
 * routed to the helpers. The IAudio members and the callback dispatch expect those helpers to
 * exist, so they depend on a successful OnActivate having run first.
 */
using System;
using System.Collections.Generic;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Optimizer.Environment.Extension;
using Torritix.Optimizer.Plugin.Audio.DOUINotififer;
using Torritix.Optimizer.Plugin.Audio.Manager;
using Torritix.Optimizer.Plugin.Audio.NoiseRider;
using Torritix.Optimizer.Plugin.Audio.Settings;
using Torritix.Optimizer.Plugin.Audio.SoloMode;
using Torritix.Optimizer.Plugin.Audio.Telemetry;
using Torritix.Optimizer.Plugin.Audio.VQM;
using MaxxAudioAPOShellFactory.Controller;

namespace Torritix.Optimizer.Plugin.Audio
{
    [PluginInfo("7744BAE8-9826-45EA-BC3B-4B599E69785A", "Audio", Description = "Waves audio plugin that integrates with Torritix Optimizer.", Version = "1.2.9")]
    public sealed class Audio : Plugin<Audio>, IAudio
    {
        /// <summary>
        /// One logger for all instances; it is also passed to every helper, so their messages share
        /// the same log.
        /// </summary>
        private static readonly Obviria.Logger.ILog _Logger = Obviria.Logger.LogManager.GetLogger(typeof(Audio));
        /// <summary>
        /// Assigned in the constructor; a failing Initialize there is only logged, so the plugin
        /// object is still built and OnActivate retries.
        /// </summary>
        private ExternalService _ExternalService;
        /// <summary>
        /// This notifier and the helpers below are created only on the successful branch of
        /// OnActivate and stay null when activation fails.
        /// </summary>
        private IDOUINotifier _DOUINotifier;
        private SoloModeHelper _SoloModeHelper;
        private VQMHelper _VqmHelper;
        private TelemetryHelper _TelemetryHelper;
        private NoiseRiderHelper _NoiseRiderHelper;
        public Audio(IAgent agent)
            : base(agent)
        {
            // Construction errors are caught so that a service problem does not stop the host from
            // loading the plugin.
            try
            {
                _ExternalService = new ExternalService();
                _ExternalService.Initialize();
            }
            catch (Exception ex)
            {
                _Logger.Error("Failed to construct audio plugin external service", ex);
            }
        }

        /// <summary>
        /// Configuration is backed by AudioConfig, whose values carry their own defaults.
        /// </summary>
        protected override IConfigurationHandler CreateConfigurationHandler()
        {
            _Logger.Info("Waves audio plugin CreateConfigurationHandler");
            return new ConfigurationHandler<AudioConfig>();
        }

        protected override ISettingsLocalization CreateSettingsLocalization()
        {
            return null;
        }
        /// <summary>
        /// The proxy handler gets a lambda rather than the field value, so it reads whichever
        /// _ExternalService instance exists when settings are requested.
        /// </summary>
        protected override SettingsRequestHandler[] CreateSettingsHandler()
        {
            return new SettingsRequestHandler[]
            {
                new ProxySettingsHandler(ProxySettings.Create(() => _ExternalService), null),
                new StaticSettingsHandler<Settings.Settings>(true)
            };
        }

        protected override void OnStart()
        {
        }

        protected override void OnActivate()
        {
            _Logger.Info("--> Waves audio plugin OnActivate");

            // Initialize runs again here, so a service that failed during construction can still
            // come up; IsInitialized then decides which branch runs.
            _ExternalService.Initialize();

            if (_ExternalService.IsInitialized)
            {
                // The notifier is built first because every helper constructor below takes it.
                _DOUINotifier = new DOUINotifierHelper(CommandRouter, _Logger);
                _SoloModeHelper = new SoloModeHelper(_ExternalService, _Logger, _DOUINotifier);
                _VqmHelper = new VQMHelper(_ExternalService, _Logger, _DOUINotifier);
                // Only the telemetry helper also receives the host Scheduler.
                _TelemetryHelper = new TelemetryHelper(_ExternalService, _Logger, Scheduler, _DOUINotifier);
                _NoiseRiderHelper = new NoiseRiderHelper(_ExternalService, _Logger, _DOUINotifier);

                PluginSettings.ValueChanging += PluginSettings_ValueChanging;
                PluginSettings.ValueChanged += PluginSettings_ValueChanged;
                PluginSettings.MetadataChanging += PluginSettings_MetadataChanging;
                PluginSettings.MetadataChanged += PluginSettings_MetadataChanged;

                PluginStateInfo = PluginStateInfo.Busy;
                // The service callback is attached only after all helpers exist, because
                // ExternalService_ValueChangeCallBackFromService calls into them without null
                // checks.
                _ExternalService.ValueChangeCallBackFromService += ExternalService_ValueChangeCallBackFromService;
                _Logger.Info("Waves audio plugin OnActivate succeeded");
            }
            else
            {
                // On failure, the plugin state comes from the service, and its State is logged as
                // the error code.
                PluginStateInfo = _ExternalService.GetPluginStateInfo();
                _Logger.Error("Failed to activate Waves audio plugin with error code " + PluginStateInfo.State.ToString());
            }

            // These run on both branches, so the host setting and the activity feed reflect the
            // service even when activation failed.
            UpdateAudioStateValue();
            UpdateActivityFeed();
            // Null-conditional because the telemetry helper exists only after a successful
            // activation.
            _TelemetryHelper?.InitializeVoIPTelemetryEvent();

            _Logger.Info("<--Waves audio plugin OnActivate");

        }

        protected override void OnDeactivate()
        {
            _Logger.Info("-->Waves audio plugin OnDeactivate");
            
            // Detaching mirrors the subscriptions in OnActivate; the callback is removed before
            // Release so no callback is dispatched during teardown.
            _ExternalService.ValueChangeCallBackFromService -= ExternalService_ValueChangeCallBackFromService;
            _ExternalService.Release();

            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            PluginSettings.MetadataChanging -= PluginSettings_MetadataChanging;
            PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;

            _Logger.Info("<--Waves audio plugin OnDeactivate");
        }

        /// <summary>
        /// Notifications are only logged; no helper is informed.
        /// </summary>
        protected override void OnNotification(Guid eventId, string source, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            _Logger.Info(string.Format("Received notification {0}", eventId));

        }

        /// <summary>
        /// Routes overlay button presses by the dialog friendly name, ignoring case;
        /// "VoiceQualityMonitoringOption" matches the name VQMHelper gives its option overlay, and
        /// any other name is ignored.
        /// </summary>
        protected override void OnUserAction(ActionInfo actionInfo)
        {
            if (string.Equals(actionInfo.FriendlyName, "VoiceQualityMonitoringOption", StringComparison.OrdinalIgnoreCase))
            {
                _VqmHelper.OnUserActionForVQMOSD(actionInfo);
            }
            else if (string.Equals(actionInfo.FriendlyName, "VoiceIsolationFrequentOption", StringComparison.OrdinalIgnoreCase))
            {
                _SoloModeHelper.OnUserActionForSoloModeOSD(actionInfo);
            }
        }
        #region IAudio



        /// <summary>
        /// Every IAudio voice-signature and enrollment member forwards unchanged to SoloModeHelper.
        /// </summary>
        public List<VoiceSignatureInfoData> EnrolledDeviceInfoList() => _SoloModeHelper.EnrolledDeviceInfoList();

        public List<VoiceSignatureInfoData> UnEnrolledDeviceInfoList() => _SoloModeHelper.UnEnrolledDeviceInfoList();

        public bool DeleteEnrollmentDeviceInfo(VoiceSignatureInfoData data) => _SoloModeHelper.DeleteEnrollmentDeviceInfo(data);

        public EnrollmentResult GetEnrollmentFinalResult() => _SoloModeHelper.GetEnrollmentFinalResult();

        public bool SetEnrollmentDeviceInfo(VoiceSignatureInfoData data) => _SoloModeHelper.SetEnrollmentDeviceInfo(data);

        public bool StartSoloModeRecording(EnrollmentStep step, TimeSpan duration) => _SoloModeHelper.StartSoloModeRecording(step, duration);

        public bool StopSoloModeRecording(EnrollmentStep step) => _SoloModeHelper.StopSoloModeRecording(step);

        public bool IsSoloModeRecording() => _SoloModeHelper.IsSoloModeRecording();

        public EnrollmentResult GetSoloModeRecordingResult() => _SoloModeHelper.GetSoloModeRecordingResult();

        #endregion
        private void PluginSettings_ValueChanging(object sender, ValueChangingEventArgs e)
        {
            
        }

        /// <summary>
        /// Only the State setting is forwarded. It is sent as bool.ToString text, for example a
        /// true value becomes "True" under the State key.
        /// </summary>
        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            if (e.Name.LastPart == nameof(Settings.Settings.State))
            {
                if (Settings.Settings.State.Value)
                {
                    _ExternalService.SetSettingValue(TorritixOptimizerCommon.DOAPIValueType.State.ToString(), true.ToString());


                }
                else
                {
                    _ExternalService.SetSettingValue(TorritixOptimizerCommon.DOAPIValueType.State.ToString(), false.ToString());
                }

            }
        }

        private void PluginSettings_MetadataChanging(object sender, MetadataChangingEventArgs e)
        {
            
        }

        /// <summary>
        /// A lock change on State is sent to the service as StateLock, and one on JackNotification
        /// as JackNotificationLock, each with the text "True" or "False".
        /// </summary>
        private void PluginSettings_MetadataChanged(object sender, MetadataChangedEventArgs e)
        {
            if (e.Name.LastPart == nameof(Settings.Settings.State))
            {
                _ExternalService.SetSettingValue(TorritixOptimizerCommon.DOAPIValueType.StateLock.ToString(), e.Metadata.IsLocked ? "True" : "False");
                
            }
            else if (TorritixOptimizerCommon.DOAPIValueType.JackNotification.ToString() == e.Name.LastPart)
            {
                _ExternalService.SetSettingValue(TorritixOptimizerCommon.DOAPIValueType.JackNotificationLock.ToString(), e.Metadata.IsLocked ? "True" : "False");
            }
        }

        /// <summary>
        /// Returns null when the service was never created.
        /// </summary>
        public string[] GetAudioSupportedFeaturesList()
        {
            return _ExternalService?.GetAudioSupportedFeaturesList();
        }

        /// <summary>
        /// Returns true only when both the own-noise and the others-noise removal settings read
        /// true; a null service makes each comparison false.
        /// </summary>
        public bool IsAudioDriverCurrent()
        {
            if (_ExternalService?.GetSettingValue<bool>(TorritixOptimizerCommon.DOAPIValueType.IsRemoveMyBackgroundNoiseSupported.ToString()) == true
                && _ExternalService?.GetSettingValue<bool>(TorritixOptimizerCommon.DOAPIValueType.IsRemoveOthersBackgroundNoiseSupported.ToString()) == true)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Returns true without sending anything when the recording notification preference is off
        /// or cannot be read; otherwise it returns the notifier's result.
        /// </summary>
        private bool SendRecordingSessionActivateNotifcation()
        {
            bool result = true;

            if(_ExternalService?.GetSettingValue<bool>(TorritixOptimizerCommon.DOAPIValueType.RecordingNotificationPreference.ToString())==true)
            {
                result = _DOUINotifier.SendRecordingSessionActivateNotifcationOSD();
            }
            return result;
        }

        /// <summary>
        /// Callback variant: value is parsed by name into SoloMode_EndpointSupportState. Supported
        /// selects the notification with solo mode, and every other parsed state selects the one
        /// without. An unparsable value or a disabled preference sends nothing and returns true.
        /// </summary>
        private bool SendRecordingSessionActivateNotifcation(object value)
        {
            _Logger.Info("SendRecordingSessionActivateNotifcation " + value.ToString());
            bool result = true;
            TorritixOptimizerCommon.SoloMode_EndpointSupportState supportState;

            
            if (_ExternalService?.GetSettingValue<bool>(TorritixOptimizerCommon.DOAPIValueType.RecordingNotificationPreference.ToString()) == true
                && Enum.TryParse(value.ToString(), out supportState))
            {
                if (supportState.Equals(TorritixOptimizerCommon.SoloMode_EndpointSupportState.Supported))
                {     
                    result = _DOUINotifier.SendRecordingSessionWithSoloModeActivateNotifcationOSD();
                }
                else
                {
                    result = _DOUINotifier.SendRecordingSessionWithoutSoloModeActivateNotifcationOSD();
                }
            }

            return result;
        }

        /// <summary>
        /// Only the "RecordingSessionActivateNotifcation" sync type, ignoring case, does anything;
        /// any other type returns false.
        /// </summary>
        public bool SyncServerData(string syncType)
        {
            bool bRet = false;
            if (syncType.Equals("RecordingSessionActivateNotifcation", StringComparison.InvariantCultureIgnoreCase))
            {
                bRet = SendRecordingSessionActivateNotifcation();
            }
            return bRet;
        }

        /// <summary>
        /// Null when the service was never created.
        /// </summary>
        public Version GetMAVersion()
        {
            return _ExternalService?.MAVersion;
        }

        /// <summary>
        /// Returns the service, or logs and throws PluginInvocationException naming the calling
        /// member, which CallerMemberName fills in.
        /// </summary>
        private IExternalService GetSampleInstance([System.Runtime.CompilerServices.CallerMemberName] string callerMemberName = null)
        {
            if (_ExternalService != null)
            {
                return _ExternalService;
            }

            string message = $"Unable to call IAudio.{callerMemberName} because a channel to the update service module was not initialized";
            _Logger.Error(message);
            throw new PluginInvocationException(message);
        }

        /// <summary>
        /// Writes an activity entry only when the persisted DriverInstalledStatus flips. For
        /// example, an initialized service with the flag false sets it true and logs Pass. A
        /// missing driver with the flag true sets it false and logs Action. If neither condition
        /// holds, nothing is done.
        /// </summary>
        private void UpdateActivityFeed()
        {
            _Logger.Info($"UpdateActivityFeed IsInitialized {_ExternalService.IsInitialized} DriverInstalledStatus {Settings.Settings.DriverInstalledStatus.Value} IsDriverNotInstalled {_ExternalService.IsDriverNotInstalled}");
            if (_ExternalService.IsInitialized)
            {
                if (!Settings.Settings.DriverInstalledStatus.Value)
                {
                    Settings.Settings.DriverInstalledStatus.Value = true;
                    _Logger.ActivityNormal(PerformanceFeedStatus.Pass, "PerfFeed_Feature_Title_Audio", "AUDIO", "PerfFeed_Audio_InstalledMissingAudioDriver", "Installed missing audio driver");
                }
            }
            else if (_ExternalService.IsDriverNotInstalled)
            {
                if (Settings.Settings.DriverInstalledStatus.Value)
                {
                    Settings.Settings.DriverInstalledStatus.Value = false;
                    _Logger.ActivityNormal(PerformanceFeedStatus.Action, "PerfFeed_Feature_Title_Audio", "AUDIO", "PerfFeed_Audio_MissingAudioDriver", "Your PC is missing an audio driver which can affect your audio experience.");
                }
            }
        }

        /// <summary>
        /// A null service reads as false. The setting is written only when it differs, so an
        /// unchanged value does not cause a needless setting change.
        /// </summary>
        private void UpdateAudioStateValue()
        {
            // Maintain State value according to the status from SDK
            var stateValueInSDK = _ExternalService?.GetSettingValue<bool>(TorritixOptimizerCommon.DOAPIValueType.State.ToString()) ?? false;
            if (stateValueInSDK != Settings.Settings.State.Value)
            {
                Settings.Settings.State.Value = stateValueInSDK;
            }
        }

        /// <summary>
        /// The service reports a parameter and a value. The parameter is parsed by name into
        /// DOAPIValueType, and the runtime type of value depends on which parameter it is.
        /// Unparsable parameters are logged, and parsed types without a branch are ignored.
        /// </summary>
        private void ExternalService_ValueChangeCallBackFromService(object parameter, object value)
        {
            TorritixOptimizerCommon.DOAPIValueType DOAPIValuetype;

            if (Enum.TryParse(parameter.ToString(), out DOAPIValuetype))
            {

                if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.VoiceMonitor_OverlayStyle))
                {
                    _VqmHelper.OnVQMOverlayStyleNotification(value);
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.VoipCallState))
                {
                    TorritixOptimizerCommon.DO_VoipCallState callstate;
                    // A parsed Stopped state runs the end-of-call cleanup first; NoiseRider is
                    // told of every parsed call state, Stopped included.
                    if (Enum.TryParse(value.ToString(), out callstate))
                    {
                        if (callstate.Equals(TorritixOptimizerCommon.DO_VoipCallState.Stopped))
                        {
                            OnVoipCallSessionStopped();
                        }

                        _NoiseRiderHelper.OnVoipCallStateChanged();
                    }

                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.DefaultDeviceState))
                {
                    _Logger.Info("Default Device State Callback");
                    _SoloModeHelper.OnDefaultDeviceChanged();
                    _NoiseRiderHelper.OnDefaultDeviceChanged();
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.SoloModeFirstSessionEnded))
                {
                    // For this parameter the service must supply a VoiceSignatureInfoData; any
                    // other type throws InvalidCastException.
                    TorritixOptimizerCommon.VoiceSignatureInfoData endpointVoiceSignatureInfoData = (TorritixOptimizerCommon.VoiceSignatureInfoData)value;
                    _SoloModeHelper.OnFirstVoipSessionEnded(endpointVoiceSignatureInfoData);
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.OsdCallBackWithEndpointLongNameAtMic))
                {
                    // The jack-microphone and general callbacks both go to the same handler and
                    // differ only in their log text.
                    TorritixOptimizerCommon.VoiceSignatureInfoData endpointVoiceSignatureInfoData = (TorritixOptimizerCommon.VoiceSignatureInfoData)value;
                    _Logger.Info("Enroll in Voice Separation for your audio jack microphone " + endpointVoiceSignatureInfoData.EndpointLongName);
                    _SoloModeHelper.OnNewDeviceConnectedWithoutVoiceSignature(endpointVoiceSignatureInfoData);
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.OsdCallBackWithEndpointLongName))
                {
                    TorritixOptimizerCommon.VoiceSignatureInfoData endpointVoiceSignatureInfoData = (TorritixOptimizerCommon.VoiceSignatureInfoData)value;
                    _Logger.Info("Enroll in Voice Separation for your " + endpointVoiceSignatureInfoData.EndpointLongName);
                    _SoloModeHelper.OnNewDeviceConnectedWithoutVoiceSignature(endpointVoiceSignatureInfoData);
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.SoloModeRecordingStopped))
                {
                    _SoloModeHelper.OnSoloModeRecordingStopped(value);

                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.SoloModeFinalResult))
                {
                    _SoloModeHelper.OnEnrollmentFinalResult(value);
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.SoloModeVoiceBlocked))
                {
                    _SoloModeHelper.OnSoloModeVoiceBlocked();
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.RecordingNotificationActivate))
                {
                    SendRecordingSessionActivateNotifcation(value);
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.DVoipCallSessionEnded))
                {
                    _NoiseRiderHelper.OnDynamicVolumeVoipSessionEnded();
                }
                else if (DOAPIValuetype.Equals(TorritixOptimizerCommon.DOAPIValueType.DynamicLoudnessEffectEnabledStateChanged))
                {
                    _NoiseRiderHelper.OnDynamicVolumeEnabledStateChanged();
                }
            }
            else
            {
                _Logger.Error("Unsupported callback parameter " + parameter.ToString());
            }
        }

        /// <summary>
        /// VQM cleanup runs before solo-mode cleanup at the end of each call.
        /// </summary>
        private void OnVoipCallSessionStopped()
        {
            _VqmHelper.HandleVQMOnVoipCallSessionEnded();
            _SoloModeHelper.HandleSoloModeOnVoipCallSessionEnded();
        }

    }
}
