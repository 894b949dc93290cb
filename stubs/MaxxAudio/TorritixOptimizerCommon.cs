// Stands in for the value types the audio driver SDK shares with the optimizer (TorritixOptimizerCommon);
// the driver is a device and is not here. Only the members 013 uses.
using System.Runtime.InteropServices;

namespace TorritixOptimizerCommon
{
    /// <summary>
    /// Names of the values the driver reports through ValueChangeCallback.
    /// </summary>
    public enum DOAPIValueType
    {
        State,
        StateLock,
        JackNotification,
        JackNotificationLock,
        RecordingNotificationPreference,
        RecordingNotificationActivate,
        IsRemoveMyBackgroundNoiseSupported,
        IsRemoveOthersBackgroundNoiseSupported,
        VoiceQualityMonitoring,
        VoiceMonitor_OverlayStyle,
        VoipCallState,
        DVoipCallSessionEnded,
        DefaultDeviceState,
        DynamicLoudnessEffectEnabledStateChanged,
        OsdCallBackWithEndpointLongName,
        OsdCallBackWithEndpointLongNameAtMic,
        SoloModeFirstSessionEnded,
        SoloModeRecordingStopped,
        SoloModeFinalResult,
        SoloModeVoiceBlocked,
    }

    public enum DOChunkValueType : uint
    {
        ENROLLMENT_DEVICE_INFO = 1,
        UNENROLLMENT_DEVICE_INFO,
        NEW_ENROLLMENT_DEVICE_INFO,
        ENROLLMENT_DEVICE_INFO_TO_DELETE,
    }

    public enum DOEnvironmentProfile
    {
        NONE = 0,
        QuietRoom,
        NoisyOffice,
        MultipleVoices,
        RecordingStudio,
    }

    public enum DO_VoipCallState
    {
        Stopped = 0,
        Started,
    }

    public enum DO_VoiceQualityMonitor_OverlayStyle
    {
        None = 0,
        Default,
        Option,
        Confirmation,
    }

    public enum DO_VoiceQualityMonitor_NotifyingState
    {
        Postpone = 1,
        Disable,
    }

    public enum DO_SoloMode_ProcessingState
    {
        Snoozed = 1,
    }

    public enum SoloMode_EnabledState
    {
        NotSupported = 0,
        Enabled,
        DisabledForAllEndpoints,
        BLOCKED_BY_NCSELECT,
    }

    public enum SoloMode_EndpointSupportState
    {
        NotSupported = 0,
        Supported,
    }

    /// <summary>
    /// Result of one recording step; the values are those of the contract's EnrollmentResult.
    /// </summary>
    public enum EnrollmentValidationStatus
    {
        VerificationSuccessful = 0,
        InvalidAndRetry,
        FinalVerificationFailed,
    }

    /// <summary>
    /// One audio endpoint's voice signature, exchanged with the driver as a chunk of fixed size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct VoiceSignatureInfoData
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string EndpointId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string EndpointShortName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string EndpointLongName;

        /// <summary>
        /// yyyy-MM-dd-HH-mm-ss
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string SignatureDate;

        public int EndpointConnectionState;

        public int EndpointConnectionType;
    }
}
