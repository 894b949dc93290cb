/*
 * Drives voice-signature enrollment and voice-isolation prompts on top of an external audio
 * service, converting device records between that service's VoiceSignatureInfoData and the client
 * contract's type of the same name. A recording is begun by StartSoloModeRecording, after which a
 * one-second timer counts up to the requested duration and asks the service to stop. The service
 * reports back through OnSoloModeRecordingStopped and OnEnrollmentFinalResult, which store results
 * that the getters later return. Other event handlers raise dialogs and toasts, or push
 * VoiceIsolation changes and client refreshes through the notifier.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Timers;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.Toast;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Optimizer.Plugin.Audio.DOUINotififer;
using Torritix.Optimizer.Plugin.Audio.Manager;
using TorritixOptimizerCommon;
using VoiceSignatureInfoData = Torritix.Enterprise.Client.Framework.Contract.Audio.VoiceSignatureInfoData;

namespace Torritix.Optimizer.Plugin.Audio.SoloMode
{
    public class SoloModeHelper
    {
        /// <summary>
        /// Year-month-day-hour-minute-second joined by hyphens on a 24-hour clock; used for both
        /// directions of the date conversion.
        /// </summary>
        private static readonly string DateTimeFormat = "yyyy-MM-dd-HH-mm-ss";
        private ExternalService _ExternalService;
        private ILog _Logger;
        private IDOUINotifier _DOUINotifier;

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so the tick can run at the
        /// same time as the public methods that touch the same fields.
        /// </summary>
        private Timer _enrollmentTimer = new Timer();

        private TimeSpan _enrollmentTotalDuration;

        private TimeSpan _enrollmentCurrentDuration;

        /// <summary>
        /// Holds the out-of-range value -1 until a successful StartSoloModeRecording stores the
        /// real step; the tick and the result log both read it.
        /// </summary>
        private EnrollmentStep _nCurrentEnrollmentStep = (EnrollmentStep)(-1);

        /// <summary>
        /// Both results start as InvalidAndRetry and are put back to it on each successful start,
        /// so a result from an earlier recording is not returned for a new one.
        /// </summary>
        private EnrollmentResult _enrollmentRecordingStepResult = EnrollmentResult.InvalidAndRetry;
        private EnrollmentResult _enrollmentFinalResult = EnrollmentResult.InvalidAndRetry;

        public SoloModeHelper(IExternalService externalService, ILog logger, IDOUINotifier doUINotifier)
        {
            // A direct cast: a null argument stays null, but an implementation of another type
            // throws InvalidCastException here.
            _ExternalService = (ExternalService)externalService;
            _Logger = logger;
            _DOUINotifier = doUINotifier;

            // The handler is attached once and the interval fixed at one second; the timer does
            // not run until StartSoloModeRecording.
            _enrollmentTimer.Elapsed += new ElapsedEventHandler(EnrollmentTimer_Tick);
            _enrollmentTimer.Interval = 1000;
        }

        private void EnrollmentTimer_Tick(object sender, EventArgs e)
        {
            // The count starts at zero and grows only after this check, so for a 3-second duration
            // the ticks see 0, 1, 2, 3 and the stop comes on the fourth tick, about four seconds
            // after the start.
            if (_enrollmentCurrentDuration.Equals(_enrollmentTotalDuration))
            {
                _enrollmentTimer.Stop();
                _ExternalService.StopSoloModeRecording(_nCurrentEnrollmentStep);
            }

            // The count still grows after the stop; this does no harm because the next start
            // resets it.
            _enrollmentCurrentDuration += new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 1);
        }

        public List<VoiceSignatureInfoData> EnrolledDeviceInfoList()
        {
            List<VoiceSignatureInfoData> returnList = new List<VoiceSignatureInfoData>();

            // The null-conditional call returns null when no service is held, and that case, like
            // a null array, yields an empty list instead of throwing.
            TorritixOptimizerCommon.VoiceSignatureInfoData[] enrolledList = _ExternalService?.GetEnrolledDeviceList();
            if (enrolledList != null)
            {
                foreach (TorritixOptimizerCommon.VoiceSignatureInfoData data in enrolledList)
                {
                    returnList.Add(ConvertToDOVoiceSignatureInfoData(data));
                }
            }

            return returnList;
        }

        public List<VoiceSignatureInfoData> UnEnrolledDeviceInfoList()
        {
            List<VoiceSignatureInfoData> returnList = new List<VoiceSignatureInfoData>();

            TorritixOptimizerCommon.VoiceSignatureInfoData[] enrolledList = _ExternalService?.GetUnEnrolledDeviceList();
            if (enrolledList != null)
            {
                foreach (TorritixOptimizerCommon.VoiceSignatureInfoData data in enrolledList)
                {
                    returnList.Add(ConvertToDOVoiceSignatureInfoData(data));
                }
            }

            return returnList;
        }

        public bool DeleteEnrollmentDeviceInfo(VoiceSignatureInfoData data)
        {
            // The setting is read before and after the delete, because removing a signature can
            // change whether voice isolation is on; the UI is notified only when the value
            // actually changed.
            bool oldFeatureState = _ExternalService.GetSettingValue<bool>("VoiceIsolation");
            TorritixOptimizerCommon.VoiceSignatureInfoData wavesData = ConvertToWavesVoiceSignatureInfoData(data);
            bool success = _ExternalService.DeleteEnrolledDevice(wavesData);
            bool newFeatureState = _ExternalService.GetSettingValue<bool>("VoiceIsolation");
            if (oldFeatureState != newFeatureState)
            {
                _DOUINotifier?.NotifyDOUI("IAudio.VoiceIsolation", oldFeatureState, newFeatureState);
            }

            return success;
        }

        public EnrollmentResult GetSoloModeRecordingResult()
        {
            return _enrollmentRecordingStepResult;
        }

        public bool IsSoloModeRecording()
        {
            return _ExternalService.IsSoloModeRecording();
        }

        public bool StartSoloModeRecording(EnrollmentStep step, TimeSpan duration)
        {
            // Both checks must pass: the service must accept the start and then report that it is
            // recording. Otherwise false is returned and the stored step, results and timer are
            // left untouched.
            if (_ExternalService.StartSoloModeRecording(step))
            {
                if (IsSoloModeRecording())
                {
                    _nCurrentEnrollmentStep = step;
                    _enrollmentFinalResult = EnrollmentResult.InvalidAndRetry;
                    _enrollmentRecordingStepResult = EnrollmentResult.InvalidAndRetry;
                    // The count goes back to zero before the timer starts, so the first tick
                    // compares zero with the new duration.
                    _enrollmentCurrentDuration = new TimeSpan(days: 0, hours: 0, minutes: 0, seconds: 0);
                    _enrollmentTotalDuration = duration;
                    _enrollmentTimer.Start();

                    return true;
                }
            }

            return false;
        }

        public bool StopSoloModeRecording(EnrollmentStep step)
        {
            // The timer is stopped first, so a later tick cannot also call the timer-driven
            // StopSoloModeRecording after the user has stopped the recording.
            _enrollmentTimer.Stop();
            return _ExternalService.StopSoloModeRecordingByUser(step);
        }

        public EnrollmentResult GetEnrollmentFinalResult()
        {
            return _enrollmentFinalResult;
        }

        public bool SetEnrollmentDeviceInfo(VoiceSignatureInfoData data)
        {
            TorritixOptimizerCommon.VoiceSignatureInfoData wavesData = ConvertToWavesVoiceSignatureInfoData(data);
            return _ExternalService.SetEnrollmentDeviceInfo(wavesData);
        }

        public void OnSoloModeRecordingStopped(object value)
        {
            _Logger.Info("OnSoloModeRecordingStopped");
            EnrollmentValidationStatus status;
            // Enum.TryParse accepts a member name or a numeric string; if parsing fails, the
            // stored result and the UI stay unchanged.
            if (Enum.TryParse(value.ToString(), out status))
            {
                _Logger.Info($"{_nCurrentEnrollmentStep} enrollment result {status}");
                // The cast keeps the numeric value, so each EnrollmentValidationStatus maps to the
                // EnrollmentResult member with the same number.
                _enrollmentRecordingStepResult = (EnrollmentResult)status;
                _DOUINotifier?.NotifyDOUI("IAudio.SoloModeRecordingResult", "True", "");
            }
        }

        public void OnEnrollmentFinalResult(object value)
        {
            _Logger.Info("EnrollmentFinalResult " + value.ToString());
            // Convert.ToBoolean takes a bool, or a string such as "True" or "False"; any other
            // string throws FormatException.
            if (Convert.ToBoolean(value))
            {
                _enrollmentFinalResult = EnrollmentResult.VerificationSuccessful;
            }
            else
            {
                _enrollmentFinalResult = EnrollmentResult.FinalVerificationFailed;
            }

            _DOUINotifier?.NotifyDOUI("IAudio.EnrollmentFinalResult", "True", "");

            if (_enrollmentFinalResult == EnrollmentResult.VerificationSuccessful)
            {
                // A length of one after a successful enrollment means this device is the only one
                // enrolled, so VoiceIsolation is reported as going from false to its current
                // value.
                int enrolledListLen = 1;
                if (enrolledListLen == _ExternalService?.GetEnrolledDeviceList().Length)
                {
                    bool voiceIsolation = _ExternalService.GetSettingValue<bool>("VoiceIsolation");
                    _DOUINotifier?.NotifyDOUI("IAudio.VoiceIsolation", false, voiceIsolation);
                }
            }
        }

        public void OnSoloModeVoiceBlocked()
        {
            _Logger.Info("OnSoloModeVoiceBlocked");
            // A missing service makes the expression null, which the ?? turns into false, so no
            // dialog is shown.
            if ((_ExternalService?.GetSettingValue<bool>("FrequentVoiceIsolationNotificationPreference")) ?? false)
            {
                GenericDialogTemplate soloModeVoiceBlockedDialog = new GenericDialogTemplate("VoiceIsolationFrequentOption", "IAudio",
                "Overlay_Audio_VoiceIsolationFrequent_Option_Title", string.Empty);
                soloModeVoiceBlockedDialog.AddButton("Overlay_Close_Button", "Close");
                soloModeVoiceBlockedDialog.AddButton("Overlay_Yes_Button", "Yes");
                soloModeVoiceBlockedDialog.AddKey("Overlay_Esc", "Esc");

                // If the notifier or router is null, the left side is null, which never equals
                // SUCCESS, so that case is also logged as a failure.
                if (ToastAddRemoveResult.SUCCESS != _DOUINotifier?.DOCommandRouter?.Get<IToast>().Add(soloModeVoiceBlockedDialog.ToToast()))
                {
                    _Logger.Error("Failed to pop up OSD VoiceIsolationFrequentOption");
                }
            }
        }

        public void OnFirstVoipSessionEnded(TorritixOptimizerCommon.VoiceSignatureInfoData voiceSignatureInfo)
        {
            _Logger.Info("First Voip Session Ended");
            string deviceName = voiceSignatureInfo.EndpointLongName;
            string deviceID = voiceSignatureInfo.EndpointId;
            var notification = new OneButtonToastTemplate("VoiceIsolation_FirstCallEnd_Toast", "IAudio", string.Empty,
                                                                  "Toast_Audio_VoiceIsolation_FirstCallEnd_Description", "AudioVoiceIsolationFirstCallEnd", "Toast_Audio_Enroll_Button");

            // The device name fills the {%value%} token in the description text, and the endpoint
            // id travels with the toast so that the enroll button can identify the device.
            notification.WordingTokenDictionary.Add("{%value%}", deviceName);
            notification.NotificationData.Add("EndpointId", deviceID);

            if (ToastAddRemoveResult.SUCCESS != _DOUINotifier?.DOCommandRouter?.Get<IToast>().Add(notification.ToToast()))
            {
                _Logger.Error("Failed to pop up VQM OSD VoiceIsolation_FirstCallEnd_Toast");
            }
        }

        public void OnNewDeviceConnectedWithoutVoiceSignature(TorritixOptimizerCommon.VoiceSignatureInfoData voiceSignatureInfo)
        {
            _Logger.Info("OnNewDeviceConnectedWithoutVoiceSignature");
            string deviceName = voiceSignatureInfo.EndpointLongName;
            string deviceID = voiceSignatureInfo.EndpointId;
            var notification = new OneButtonToastTemplate("VoiceIsolation_NewDeviceConnected_Toast", "IAudio", string.Empty,
                                                                  "Toast_Audio_VoiceIsolation_RegisterNewMicphone_Description", "AudioVoiceIsolationRegisterNewMicphone", "Toast_Audio_Enroll_Button");

            notification.WordingTokenDictionary.Add("{%value%}", deviceName);
            notification.NotificationData.Add("EndpointId", deviceID);

            if (ToastAddRemoveResult.SUCCESS != _DOUINotifier?.DOCommandRouter?.Get<IToast>().Add(notification.ToToast()))
            {
                _Logger.Error("Failed to pop up OSD VoiceIsolation_NewDeviceConnected_Toast");
            }
        }

        public void OnUserActionForSoloModeOSD(ActionInfo actionInfo)
        {
            _Logger.Info("VoiceIsolationFrequentOption User Action " + actionInfo.Action);
            // Only "Close" is acted on; "Yes", "Esc" and any other action are just logged.
            if (actionInfo.Action == "Close")
            {
                // The confirmation dialog and the VoiceIsolation update both depend on the snooze
                // succeeding; on failure only an error is logged.
                if (_ExternalService.SetSoloModeProcessingState(DO_SoloMode_ProcessingState.Snoozed))
                {
                    //Show Snooze Toast
                    GenericDialogTemplate SoloModeDialogTemplate = new GenericDialogTemplate("VoiceIsolationFrequentOptionConfirm", "IAudio",
                    $"Overlay_Audio_VoiceIsolationFrequent_Option_Confirm", string.Empty);
                    SoloModeDialogTemplate.AddKey("Overlay_Esc", "Esc");

                    if (ToastAddRemoveResult.SUCCESS != _DOUINotifier?.DOCommandRouter?.Get<IToast>().Add(SoloModeDialogTemplate.ToToast()))
                    {
                        _Logger.Error("Failed to pop up OSD VoiceIsolationFrequentOptionConfirm");
                    }

                    //Send updatedOSD
                    bool voiceIsolation = _ExternalService.GetSettingValue<bool>("VoiceIsolation");
                    // The setting is read after the snooze and sent as the old value, with false
                    // as the new one, telling the UI that isolation is now off.
                    _DOUINotifier?.NotifyDOUI("IAudio.VoiceIsolation", voiceIsolation, false);
                }
                else
                {
                    _Logger.Error("Failed to snooze solo mode processing");
                }
            }
        }

        #region ResetSoloMode

        public void HandleSoloModeOnVoipCallSessionEnded()
        {
            _Logger.Info("HandleSoloModeOnVoipCallSessionEnded");
            // The comparison with true makes a null service count as not initialized, and && then
            // skips the version and enabled-state checks, which would otherwise dereference it.
            if (true == _ExternalService?.IsInitialized && _ExternalService.MAVersion >= _ExternalService.MA12Version
                && SoloMode_EnabledState.DisabledForAllEndpoints != _ExternalService.GetSoloModeEnabledState())
            {
                bool voiceIsolation = _ExternalService.GetSettingValue<bool>("VoiceIsolation");
                _DOUINotifier?.NotifyDOUI("IAudio.VoiceIsolation", false, voiceIsolation);
            }
        }

        public void OnDefaultDeviceChanged()
        {
            _Logger.Info("SoloModeHelper OnDefaultDeviceChanged");
            // A refresh is sent unless solo mode is disabled for every endpoint.
            if (SoloMode_EnabledState.DisabledForAllEndpoints != _ExternalService.GetSoloModeEnabledState())
            {
                NotifyClientRefresh();
            }
        }
        #endregion

        private VoiceSignatureInfoData ConvertToDOVoiceSignatureInfoData(TorritixOptimizerCommon.VoiceSignatureInfoData wavesVoiceSignatureInfo)
        {
            VoiceSignatureInfoData voiceSignatureInfoData = new VoiceSignatureInfoData
            {
                EndpointId = wavesVoiceSignatureInfo.EndpointId,
                EndpointShortName = wavesVoiceSignatureInfo.EndpointShortName,
                EndpointLongName = wavesVoiceSignatureInfo.EndpointLongName,
            };

            DateTime dateRecorded;
            // Parsing is exact and culture-invariant; if the text does not match the format,
            // SignatureDate is left at its default instead of failing the conversion.
            if (DateTime.TryParseExact(wavesVoiceSignatureInfo.SignatureDate, DateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateRecorded))
            {
                voiceSignatureInfoData.SignatureDate = dateRecorded;
            }

            voiceSignatureInfoData.EndpointConnectionState = wavesVoiceSignatureInfo.EndpointConnectionState;
            voiceSignatureInfoData.EndpointConnectionType = wavesVoiceSignatureInfo.EndpointConnectionType;

            return voiceSignatureInfoData;
        }

        private TorritixOptimizerCommon.VoiceSignatureInfoData ConvertToWavesVoiceSignatureInfoData(VoiceSignatureInfoData doVoiceSignatureInfo)
        {
            return new TorritixOptimizerCommon.VoiceSignatureInfoData
            {
                EndpointId = doVoiceSignatureInfo.EndpointId,
                EndpointShortName = doVoiceSignatureInfo.EndpointShortName,
                EndpointLongName = doVoiceSignatureInfo.EndpointLongName,
                SignatureDate = doVoiceSignatureInfo.SignatureDate.ToString(DateTimeFormat),
                EndpointConnectionState = doVoiceSignatureInfo.EndpointConnectionState,
                EndpointConnectionType = doVoiceSignatureInfo.EndpointConnectionType
            };
        }

        private void NotifyClientRefresh()
        {
            _Logger.Info("NotifyClientRefresh");

            // The context is read here, before Task.Run, and the lambda uses this captured value;
            // if IsExternal yields null, the ?. passes a null ClientInfo to the message.
            Torritix.Enterprise.Client.Framework.Request.RequestContext.IsExternal(out ExternalRequestContext requestContext);

            // This call is placed under new Task to avoid deadlock with Control Service thread when calling SendMessage
            Task.Run(() =>
            {
                // The task is not awaited, so this method returns at once and any exception thrown
                // inside the task is never seen by the caller.
                _DOUINotifier?.DOCommandRouter?.Get<IClientAnnunciator>()
                   ?.SendMessage(new RefreshMessage(typeof(Torritix.Enterprise.Client.Framework.Contract.Audio.IAudio),
                       requestContext?.ClientInfo));
            });
        }
    }
}
