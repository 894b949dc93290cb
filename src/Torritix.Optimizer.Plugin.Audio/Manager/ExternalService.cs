/*
 * Wraps a MaxxAudio controller created by ControllerFactory and exposes its driver parameters as
 * named audio settings, a feature list, a plugin state and voice-enrollment data. Initialize must
 * succeed first, because most other methods check IsInitialized and return a default or a failure
 * while it is false. The event accessors, however, use the controller directly. GetSettingValue
 * and SetSettingValue map setting names onto MADevID parameters and convert between booleans or
 * enums and the driver's doubles. Other methods read or write single parameters, or copy
 * VoiceSignatureInfoData structures through unmanaged chunk buffers. The error code caught during
 * Initialize is kept and later translated by GetPluginStateInfo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Audio;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Optimizer.Plugin.Audio.Settings;
using MaxxAudioAPOShellFactory.Controller;
using MaxxAudioCommon;
using TorritixOptimizerCommon;
using VoiceSignatureInfoData = TorritixOptimizerCommon.VoiceSignatureInfoData;

namespace Torritix.Optimizer.Plugin.Audio.Manager
{
    public class ExternalService : IExternalService
    {
        /// <summary>
        /// This name is handed to ControllerFactory.Create in Initialize to choose the controller
        /// instance.
        /// </summary>
        private const string ControllerName = "TorritixOptimizer";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ExternalService));
        /// <summary>
        /// Null until Initialize creates it. Release sets it back to null.
        /// </summary>
        private IController _WavesController = null;
        /// <summary>
        /// Stays Success unless Initialize catches a MaxxAudioException. Nothing shown resets it,
        /// so IsDriverNotInstalled and GetPluginStateInfo keep reporting the caught failure.
        /// </summary>
        private MaxxAudioErrorCode _ErrorCode = MaxxAudioErrorCode.Success;
        /// <summary>
        /// Only these three error codes map to a dependency-failure state. GetPluginStateInfo turns
        /// every other code, Success included, into Inactive.
        /// </summary>
        private static readonly Dictionary<MaxxAudioErrorCode, PluginStateInfo> _ErrorCodeMap = new Dictionary<MaxxAudioErrorCode, PluginStateInfo>
        {
            { MaxxAudioErrorCode.ErrorDependencyFailureOnAudioAPOlX64, PluginStateInfo.HardDependencyFailure(DependencyFailCode.AudioAPOFailture) },
            { MaxxAudioErrorCode.ErrorDependencyFailureOnStudioDrivers, PluginStateInfo.SoftDependencyFailure(DependencyFailCode.PrereqsNotFound) },
            { MaxxAudioErrorCode.ErrorDependencyFailureOnWavesAPOService, PluginStateInfo.HardDependencyFailure(DependencyFailCode.AudioPackageNotFound) },
        };

        /// <summary>
        /// Stays an empty Version (0.0) until Initialize succeeds and reads the real version from
        /// the controller.
        /// </summary>
        public Version MAVersion { get; private set; } = new Version();
        public Version MA12Version { get; } = new Version("12.0.0.0");
        public bool IsInitialized { get; private set; } = false;
        /// <summary>
        /// True only when Initialize has caught the AudioAPO dependency error. It is false before
        /// Initialize runs and after any other failure.
        /// </summary>
        public bool IsDriverNotInstalled => (MaxxAudioErrorCode.ErrorDependencyFailureOnAudioAPOlX64 == _ErrorCode);

        public ExternalService() { }

        #region ValueChangeCallback
        /// <summary>
        /// ValueChangeCallback event
        /// </summary>
        public event ChangeNotificationCallback ValueChangeCallBackFromService
        {
            // Removing the handler before adding it keeps the same handler from being subscribed
            // twice when a caller adds it again. Both accessors use _WavesController directly, so
            // subscribing before Initialize has created it throws a NullReferenceException.
            add {
                _WavesController.ValueChangeCallback -= value;
                _WavesController.ValueChangeCallback += value;
            }
            remove { _WavesController.ValueChangeCallback -= value; }
        }
        #endregion ValueChangeCallback

        /// <summary>
        /// Temporary usage.
        /// This shold no be used when proper ISV(BIOS/Driver) method/functionality will be provided for invoking C# Module through PowerShell
        /// </summary>
        /// <param name="sampleFlag"></param>
        /// <returns>bool</returns>
        public bool SampleMethodInvokeISVFunctionality(bool sampleFlag)
        {
            // Returns true whatever sampleFlag is, and does nothing to the controller.
            return true;
        }

        #region WavesController methods
        public bool Initialize()
        {
            try
            {
                // Only the first call, or the first after Release, builds a controller. Later
                // calls just return the cached IsInitialized.
                if (_WavesController == null)
                {
                    var factory = new ControllerFactory();
                    _WavesController = factory.Create(ControllerName);
                    IsInitialized = _WavesController.Initialize("", 0, "");
                    // The version is read only after a successful init, so a failed init leaves
                    // MAVersion at 0.0.
                    if(IsInitialized)
                    {
                        MAVersion = _WavesController?.GetMAVersion();
                    }
                    _Logger.Info($"WavesController Initialize = {IsInitialized}");
                    // Must run after IsInitialized is set, because UpdateDOVersion does nothing
                    // while it is false.
                    UpdateDOVersion();
                }
            }
            catch (MaxxAudioException e)
            {
                // The code is kept so that IsDriverNotInstalled and GetPluginStateInfo can report
                // it later.
                _ErrorCode = e.ErrorCode;
                _Logger.Error("Failed to initialize WavesController", e);
            }
            return IsInitialized;
        }

        public bool IsVoipCallRunning()
        {
            bool isCalling = false;
            if (IsInitialized)
            {
                double value = 0;
                // Any nonzero capture-stream reading counts as a call in progress. A failed read
                // or an uninitialized controller gives false.
                if(_WavesController.GetParameter((uint)MADevID.kIsCapturingStream, out value))
                {
                    isCalling = value != 0 ? true : false;
                }
            }
            return isCalling;
        }

        public void Release()
        {
            if (_WavesController != null && IsInitialized)
            {
                _WavesController.Uninitialize();
                // Clearing the field lets a later Initialize build a fresh controller.
                _WavesController = null;
                IsInitialized = false;
            }
        }

        public bool IsDOPlatform()
        {
            bool value = false;
            if (IsInitialized)
            {
                double isDO = 0;
                // The read's success flag is ignored. Only a reading of exactly 1 counts as a DO
                // platform.
                _WavesController.GetParameter((uint)MADevID.kIsDOPlatform, out isDO);
                value = isDO == 1 ? true : false;
            }
            return value;
        }

        /// <summary>
        /// Each branch first sets a default and replaces it only when the controller is initialized
        /// and GetParameter succeeds, so an unavailable driver yields false or the branch's enum
        /// default instead of an exception. T must match the boxed type of the branch: bool for
        /// most names, and an enum for Environment and IsDynamicVolumeCanBeEnabled. Otherwise the
        /// final unboxing cast throws InvalidCastException.
        /// </summary>
        public T GetSettingValue<T>(string propertyName)
        {
            bool result = false;

            object propertyObject = null;
            double value = 0;

            // string.Equals is ordinal and case-sensitive, so "state" falls through to the
            // unknown-name branch.
            if (propertyName.Equals("State"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    // This is the same parameter SetSettingValue writes for State, where 1 means
                    // on.
                    result = _WavesController.GetParameter((uint)MADevID.kAudioEnabled, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("Audio3D"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kAudio3DEffect, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("Environment"))
            {
                propertyObject = DOEnvironmentProfile.NONE;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kCurrentEnvProfile, out value);
                    if (result)
                    {
                        // The double is cast straight to the enum, so a reading of 2.0 becomes the
                        // member with value 2. A number with no matching member still casts
                        // without error.
                        propertyObject = (DOEnvironmentProfile)value;
                    }
                }
            }
            else if (propertyName.Equals("IsNXOSEnabled"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kIsNXOSEnabled, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("JackNotification"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kShowJackNotification, out value);
                    if (result)
                    {
                        // The mapping is reversed: a driver 0 reads as true, which matches
                        // SetSettingValue writing 0 when the setting is true.
                        propertyObject = value == 0 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("IsRenderEffectSupported"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kIsRenderingStream, out value);
                    if (result)
                    {
                        // Here any nonzero rendering-stream reading counts as true, not only 1.
                        propertyObject = value == 0 ? false : true;
                    }
                }
            }
            else if (propertyName.Equals("IsCaptureEffectSupported"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kIsCaptureEffectSupported, out value);
                    if (result)
                    {
                        propertyObject = value == 0 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("AutoMute"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kAutomuteEnabled, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("IsAutoMuteSupported"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kIsSupportAutomute, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("StateLock"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kLockAudioEnabled, out value);
                    if (result)
                    {
                        // A driver value of 1 reads as true, matching SetSettingValue, which writes
                        // true as 1. JackNotificationLock below behaves the same way.
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("JackNotificationLock"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kLockShowJackNotification, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("RecordingNotificationPreference"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kRecordingWithSupeNCIndicator, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("RemoveMyBackgroundNoise"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kSupeNCMIC, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("RemoveOthersBackgroundNoise"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kSupeNCSpeaker, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("IsRemoveMyBackgroundNoiseSupported"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kIsSupportedSupeNCMIC, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("IsRemoveOthersBackgroundNoiseSupported"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kIsSupportedSupeNCSpeaker, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("IsDOEnvironmentProfileSupported"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kIsDOEnvironmentProfileSupported, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                    else
                    {
                        /* For MA 12+ */
                        propertyObject = true;
                        // A failed read is reported as supported, and forcing result to true also
                        // keeps the error log below from firing.
                        result = true;
                    }
                }
            }
            else if (propertyName.Equals("VoiceQualityMonitoring"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kVoiceQualityMonitoring, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("VoiceIsolation"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kVoiceIsolation, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else if (propertyName.Equals("FrequentVoiceIsolationNotificationPreference"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kShowVoiceIsolationNotification, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    } 
                }
            }
            else if (propertyName.Equals("IsDynamicVolumeCanBeEnabled"))
            {
                // Unlike the other branches, the fallback is ENABLED, so an uninitialized
                // controller or a failed read still reports the feature as one that can be
                // enabled.
                propertyObject = DynamicVolumeEnabledState.ENABLED;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kIsDynamicLoudnessCanBeEnabled, out value);
                    if (result)
                    {
                        propertyObject = (DynamicVolumeEnabledState)value;
                    }
                }
            }
            else if (propertyName.Equals("DynamicVolume"))
            {
                propertyObject = false;
                if (IsInitialized)
                {
                    result = _WavesController.GetParameter((uint)MADevID.kDynamicLoudness, out value);
                    if (result)
                    {
                        propertyObject = value == 1 ? true : false;
                    }
                }
            }
            else
            {
                // An unknown name leaves null. The cast at the end then yields null for a
                // reference T and throws NullReferenceException for a value type such as bool.
                propertyObject = null;
            }

            // result is false for unknown names and whenever the controller is not initialized, so
            // those cases are logged as errors too.
            if (!result)
            {
                _Logger.Error("_WavesController.GetParameter " + propertyName + " Failed");
            }
            _Logger.Info($"GetSettingValue {propertyName} --> {propertyObject}");

            return (T)propertyObject;
        }

        /// <summary>
        /// Returns Fail when the controller is not initialized, the name is unknown, a precondition
        /// below blocks the change or the driver rejects the write, and Success otherwise. Booleans
        /// are written as 1 and 0, except JackNotification, which is written reversed.
        /// </summary>
        public Result SetSettingValue(object propertyName, object propertyValue)
        {
            _Logger.Info($"SetSettingValue {propertyName} --> {propertyValue}");

            bool result = false;
            double value = 0;
            // Stays AudioSetFail for every property except AutoMute, whose branch switches it
            // before writing.
            FailCode failCode = FailCode.AudioSetFail;
            if (IsInitialized)
            {
                // State is handled ahead of the guard below, because the guard depends on it:
                // State can be changed even while audio is off.
                if (propertyName.ToString().Equals("State"))
                {
                    // Convert.ToBoolean accepts bools, numbers and strings such as "True", and
                    // throws on other input.
                    value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                    result = _WavesController.SetParameter((uint)MADevID.kAudioEnabled, value);
                }
                else
                {
                    // When Audio.State is known to be false, only the lock properties may change.
                    // If the State setting or its value is null, the comparison is false and the
                    // change goes ahead.
                    if ((false == (bool?)Settings.Settings.State?.Value) && 
                        (false == IsLockProperty(propertyName.ToString())))
                    {
                        return SettingsChangeResult.Fail(FailCode.AudioSetFail, new DisplayableValue<string>("Cannot change audio setting when Audio.State is false"));
                    }

                    if (propertyName.ToString().Equals("Audio3D"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kAudio3DEffect, value);
                    }
                    else if (propertyName.ToString().Equals("Environment"))
                    {
                        DOEnvironmentProfile envProfile = DOEnvironmentProfile.NONE;
                        // TryParse accepts a member name or a numeric string. IsDefined then
                        // rejects numbers that match no member, leaving result false so the method
                        // fails.
                        if (Enum.TryParse((string)propertyValue, out envProfile) && Enum.IsDefined(typeof(DOEnvironmentProfile), envProfile))
                        {
                            value = (int)envProfile;
                            result = _WavesController.SetParameter((uint)MADevID.kCurrentEnvProfile, value);
                        }
                    }
                    else if (propertyName.ToString().Equals("JackNotification"))
                    {
                        // The encoding is reversed: true writes 0 and false writes 1, mirroring
                        // the read in GetSettingValue.
                        value = Convert.ToBoolean(propertyValue) ? 0 : 1;
                        result = _WavesController.SetParameter((uint)MADevID.kShowJackNotification, value);
                    }
                    else if (propertyName.ToString().Equals("AutoMute"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kAutomuteEnabled, value);
                        // AutoMute is the only branch that reports its own fail code.
                        failCode = FailCode.AutoMuteSetFail;
                    }
                    else if (propertyName.ToString().Equals("StateLock"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kLockAudioEnabled, value);
                    }
                    else if (propertyName.ToString().Equals("JackNotificationLock"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kLockShowJackNotification, value);
                    }
                    else if (propertyName.ToString().Equals("RecordingNotificationPreference"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kRecordingWithSupeNCIndicator, value);
                    }
                    else if (propertyName.ToString().Equals("RemoveMyBackgroundNoise"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kSupeNCMIC, value);
                    }
                    else if (propertyName.ToString().Equals("RemoveOthersBackgroundNoise"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kSupeNCSpeaker, value);
                    }
                    else if (propertyName.ToString().Equals("VoiceQualityMonitoring"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kVoiceQualityMonitoring, value);
                    }
                    else if (propertyName.ToString().Equals("VoiceIsolation"))
                    {
                        // The enrollment check runs whether VoiceIsolation is being turned on or
                        // off, so with no enrolled device even turning it off fails.
                        VoiceSignatureInfoData[] enrolledDeviceList = GetEnrolledDeviceList();
                        if (0 == enrolledDeviceList.Length)
                        {
                            return SettingsChangeResult.Fail(FailCode.AudioSetFail, new DisplayableValue<string>("Cannot set VoiceIsolation when there is no device enrolled"));
                        }

                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kVoiceIsolation, value);
                    }
                    else if (propertyName.ToString().Equals("FrequentVoiceIsolationNotificationPreference"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kShowVoiceIsolationNotification, value);
                    }
                    else if (propertyName.Equals("DynamicVolume"))
                    {
                        value = Convert.ToBoolean(propertyValue) ? 1 : 0;
                        result = _WavesController.SetParameter((uint)MADevID.kDynamicLoudness, value);
                    }
                }
            }
            // Unknown names and an uninitialized controller also end here, with value still 0 in
            // the message.
            if (!result)
            {
                string failureMessage = string.Format("_WavesController.SetParameter {0} --> {1} Failed", propertyName, value);
                return SettingsChangeResult.Fail(failCode, new DisplayableValue<string>(failureMessage));
            }

            return SettingsChangeResult.Success();
        }

        /// <summary>
        /// Each of the four probes goes through GetSettingValue, so an uninitialized controller
        /// yields an empty array. The names returned differ from the setting names probed; for
        /// example, a true IsNXOSEnabled adds Audio3DOverSpeaker.
        /// </summary>
        public string[] GetAudioSupportedFeaturesList()
        {
            var featureList = new List<string>();

            if (GetSettingValue<bool>("IsAutoMuteSupported"))
            {
                featureList.Add("AutoMute");
            }

            if(GetSettingValue<bool>("IsNXOSEnabled"))
            {
                featureList.Add("Audio3DOverSpeaker");
            }

            if (GetSettingValue<bool>("IsRemoveMyBackgroundNoiseSupported"))
            {
                featureList.Add("NNRcapture");
            }

            if (GetSettingValue<bool>("IsRemoveOthersBackgroundNoiseSupported"))
            {
                featureList.Add("NNRrender");
            }

            return featureList.ToArray();
        }

        public PluginStateInfo GetPluginStateInfo()
        {
            // ContainsKey guards the lookup, so codes outside the map fall through to Inactive.
            if (_ErrorCode != MaxxAudioErrorCode.Success && _ErrorCodeMap.ContainsKey(_ErrorCode))
            {
                return _ErrorCodeMap[_ErrorCode];
            }
            return PluginStateInfo.Inactive;
        }

        /// <summary>
        /// Inform current DO version to driver
        /// </summary>
        /// <returns></returns>
        private bool UpdateDOVersion()
        {
            bool result = false;
            double value = 0;
            if (IsInitialized)
            {
                // Falls back to this assembly when there is no entry assembly, as happens when the
                // process was started from unmanaged code.
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                string version = $"{assembly.GetName().Version.Major}.{assembly.GetName().Version.Minor}";
                _Logger.Info("DO Version " + version);
                // The en-US culture makes the dot the decimal separator whatever the machine
                // locale is, so version 3.5 is sent as the double 3.5.
                if (Double.TryParse(version, NumberStyles.Number, CultureInfo.CreateSpecificCulture("en-US"), out value))
                {
                    _Logger.Info("Version parse success");
                    result = _WavesController.SetParameter((uint)MADevID.kUnifiedAppDOVer, value);
                }
            }
            _Logger.Info($"UpdateDOVersion {value} --> {result}");
            return result;
        }

        private bool IsLockProperty(string propertyName)
        {
            // Only these two settings get past the Audio.State guard in SetSettingValue.
            return (propertyName.Equals("StateLock") ||
                propertyName.Equals("JackNotificationLock"));
        }

        /// <summary>
        /// Both device lists come from the same chunk reader and differ only in the chunk type
        /// requested.
        /// </summary>
        public VoiceSignatureInfoData[] GetUnEnrolledDeviceList()
        {
            return GetVoiceSignaturesInfoList(DOChunkValueType.UNENROLLMENT_DEVICE_INFO);
        }

        public VoiceSignatureInfoData[] GetEnrolledDeviceList()
        {
            return GetVoiceSignaturesInfoList(DOChunkValueType.ENROLLMENT_DEVICE_INFO);
        }

        public bool DeleteEnrolledDevice(VoiceSignatureInfoData voiceSignature)
        {
            return UpdateEnrollmentDeviceInfoToDriver(DOChunkValueType.ENROLLMENT_DEVICE_INFO_TO_DELETE, voiceSignature);
        }

        public bool SetEnrollmentDeviceInfo(VoiceSignatureInfoData voiceSignature)
        {
            // Returns false without touching the driver when the controller is not initialized.
            if (!IsInitialized)
            {
                return false;
            }
            return UpdateEnrollmentDeviceInfoToDriver(DOChunkValueType.NEW_ENROLLMENT_DEVICE_INFO, voiceSignature);
        }

        public bool IsSoloModeRecording()
        {
            if (!IsInitialized)
            {
                return false;
            }

            double value = 0;
            bool isSoloModeRecording = false;
            if (_WavesController.GetParameter((uint)MADevID.kSoloModeIsRecording, out value))
            {
                // Any nonzero reading means recording is in progress, and a failed read yields
                // false.
                isSoloModeRecording = value != 0 ? true : false;
            }
            return isSoloModeRecording;
        }

        public bool StartSoloModeRecording(EnrollmentStep enrollmentStep)
        {
            if (!IsInitialized)
            {
                return false;
            }
            // The enrollment step is sent as its numeric enum value converted to a double. The
            // driver's result is returned unchanged.
            return _WavesController.SetParameter((uint)MADevID.kStartSoloModeRecording, (double)enrollmentStep);
        }

        public bool StopSoloModeRecording(EnrollmentStep enrollmentStep)
        {
            if (!IsInitialized)
            {
                return false;
            }
            return _WavesController.SetParameter((uint)MADevID.kStopSoloModeRecording, (double)enrollmentStep);
        }

        /// <summary>
        /// Differs from StopSoloModeRecording only in the parameter id written.
        /// </summary>
        public bool StopSoloModeRecordingByUser(EnrollmentStep enrollmentStep)
        {
            if (!IsInitialized)
            {
                return false;
            }
            return _WavesController.SetParameter((uint)MADevID.kStopSoloModeRecordingByUser, (double)enrollmentStep);
        }

        public bool SetSoloModeProcessingState(DO_SoloMode_ProcessingState soloModeProcessingState)
        {
            if (!IsInitialized)
            {
                return false;
            }
            // The processing state is sent as its numeric enum value, following the same pattern
            // as the solo-mode recording calls.
            return _WavesController.SetParameter((uint)MADevID.kSoloModeProcessingState, (double)soloModeProcessingState);
        }

        /// <summary>
        /// Uses a two-call pattern. The first GetChunk, with a null buffer, only reports chunkSize,
        /// which is then treated as an element count. The buffer is sized as count times the
        /// marshalled struct size and filled by a second call. A failed first call or a count of
        /// zero returns an empty array, which SetSettingValue relies on for its VoiceIsolation
        /// check.
        /// </summary>
        private VoiceSignatureInfoData[] GetVoiceSignaturesInfoList(DOChunkValueType chunkValueType)
        {
            System.UInt64 chunkSize = 0;
            IntPtr chunkBuffer = IntPtr.Zero;
            VoiceSignatureInfoData[] voiceSignatures = new VoiceSignatureInfoData[0];
            if (_WavesController.GetChunk((uint)chunkValueType, IntPtr.Zero, ref chunkSize) && chunkSize > 0)
            {
                // Allocate HGlobal memory for data
                chunkBuffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(
                    (int)chunkSize * System.Runtime.InteropServices.Marshal.SizeOf(typeof(VoiceSignatureInfoData)));

                // Call GetChunk to get data
                _WavesController.GetChunk((uint)chunkValueType, chunkBuffer, ref chunkSize);

                // Get all voice signature info
                voiceSignatures = new VoiceSignatureInfoData[chunkSize];
                for (ulong index = 0; index < chunkSize; index++)
                {
                    // Elements lie back to back, so if the struct marshals to 40 bytes, element 2
                    // starts at byte offset 80.
                    int offset = Marshal.SizeOf(typeof(VoiceSignatureInfoData)) * (int)index;
                    IntPtr arrayItemPtr = new IntPtr(chunkBuffer.ToInt64() + offset);
                    voiceSignatures[index] = Marshal.PtrToStructure<VoiceSignatureInfoData>(arrayItemPtr);
                }
            }

            // Release allocated HGlobal memory
            System.Runtime.InteropServices.Marshal.FreeHGlobal(chunkBuffer);

            return voiceSignatures;
        }

        /// <summary>
        /// Copies one structure into a newly allocated unmanaged buffer and passes it with its
        /// marshalled byte size. The chunk type chosen by the caller tells the driver what to do
        /// with the data. Only MaxxAudioException is caught, and in that case the method returns
        /// false.
        /// </summary>
        private bool UpdateEnrollmentDeviceInfoToDriver(DOChunkValueType enrollmentChunkValueType, VoiceSignatureInfoData voiceSignatureInfo)
        {
            bool result = false;
            try
            {
                IntPtr enrollmentBuffer = Marshal.AllocHGlobal((int)Marshal.SizeOf(voiceSignatureInfo));
                // fDeleteOld is false because the buffer has just been allocated and holds no
                // earlier structure.
                Marshal.StructureToPtr(voiceSignatureInfo, enrollmentBuffer, false);
                result = _WavesController.SetChunk((uint)enrollmentChunkValueType, enrollmentBuffer, (ulong)Marshal.SizeOf(voiceSignatureInfo));
                Marshal.FreeHGlobal(enrollmentBuffer);
            }
            catch (MaxxAudioException ex)
            {
                _Logger.Error($"Failed to Update Enrollment Device Info to Driver with DOChunkValueType {enrollmentChunkValueType}", ex);
            }
            return result;
        }

        public bool SetVoiceQualityMonitorNotifyingState(DO_VoiceQualityMonitor_NotifyingState vqmNotifyingState)
        {
            bool result = false;
            if (!IsInitialized)
            {
                return false;
            }

            // The state enum is cast to uint before it is passed, and the requested state is
            // logged together with the driver's result.
            result = _WavesController.SetParameter((uint)MADevID.kSetVoiceQualityState, (uint)vqmNotifyingState);
            _Logger.Info($"SetVoiceQualityMonitorNotifyingState to {vqmNotifyingState} return {result}");
            return result;
        }

        public SoloMode_EnabledState GetSoloModeEnabledState()
        {
            // BLOCKED_BY_NCSELECT is returned when the controller is not initialized or the read
            // fails.
            var soloModeEnabledState = SoloMode_EnabledState.BLOCKED_BY_NCSELECT;
            if (IsInitialized)
            {
                double soloModeState = 0;
                bool result = false;
                result = _WavesController.GetParameter((uint)MADevID.kGetSoloModeEnabled, out soloModeState);
                if (result)
                {
                    // The reading is formatted as text and parsed back, so 2.0 becomes "2" and
                    // maps to the member with value 2. TryParse also accepts numbers that name no
                    // member.
                    Enum.TryParse<SoloMode_EnabledState>(soloModeState.ToString(), out soloModeEnabledState);
                }
            }
            return soloModeEnabledState;
        }
        #endregion WavesController methods
    }
}
