// Stands in for the audio driver SDK's MaxxAudioCommon (error codes, exception, parameter ids); the
// driver is a device and is not here. Only the members 013 uses.
using System;

namespace MaxxAudioCommon
{
    public enum MaxxAudioErrorCode
    {
        Success = 0,
        ErrorDependencyFailureOnAudioAPOlX64,
        ErrorDependencyFailureOnStudioDrivers,
        ErrorDependencyFailureOnWavesAPOService,
    }

    public class MaxxAudioException : Exception
    {
        public MaxxAudioErrorCode ErrorCode { get; }

        public MaxxAudioException(MaxxAudioErrorCode errorCode)
            : base("MaxxAudio error " + errorCode)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// Driver parameter ids, passed to the controller as uint.
    /// </summary>
    public enum MADevID : uint
    {
        kAudioEnabled = 1,
        kLockAudioEnabled,
        kAudio3DEffect,
        kCurrentEnvProfile,
        kIsDOEnvironmentProfileSupported,
        kIsNXOSEnabled,
        kShowJackNotification,
        kLockShowJackNotification,
        kIsRenderingStream,
        kIsCapturingStream,
        kIsCaptureEffectSupported,
        kAutomuteEnabled,
        kIsSupportAutomute,
        kRecordingWithSupeNCIndicator,
        kSupeNCMIC,
        kSupeNCSpeaker,
        kIsSupportedSupeNCMIC,
        kIsSupportedSupeNCSpeaker,
        kVoiceQualityMonitoring,
        kSetVoiceQualityState,
        kVoiceIsolation,
        kShowVoiceIsolationNotification,
        kGetSoloModeEnabled,
        kSoloModeIsRecording,
        kSoloModeProcessingState,
        kStartSoloModeRecording,
        kStopSoloModeRecording,
        kStopSoloModeRecordingByUser,
        kIsDynamicLoudnessCanBeEnabled,
        kDynamicLoudness,
        kIsDOPlatform,
        kUnifiedAppDOVer,
    }
}
