using System;
using System.Collections.Generic;

namespace Torritix.Enterprise.Client.Framework.Contract.Audio
{
    /// <summary>
    /// Audio features, and the voice signature (solo mode) enrollment of audio endpoints.
    /// </summary>
    public interface IAudio : IContract
    {
        string[] GetAudioSupportedFeaturesList();

        bool IsAudioDriverCurrent();

        bool SyncServerData(string syncType);

        Version GetMAVersion();

        List<VoiceSignatureInfoData> EnrolledDeviceInfoList();

        List<VoiceSignatureInfoData> UnEnrolledDeviceInfoList();

        bool DeleteEnrollmentDeviceInfo(VoiceSignatureInfoData data);

        EnrollmentResult GetEnrollmentFinalResult();

        bool SetEnrollmentDeviceInfo(VoiceSignatureInfoData data);

        bool StartSoloModeRecording(EnrollmentStep step, TimeSpan duration);

        bool StopSoloModeRecording(EnrollmentStep step);

        bool IsSoloModeRecording();

        EnrollmentResult GetSoloModeRecordingResult();
    }

    public sealed class VoiceSignatureInfoData
    {
        public string EndpointId { get; set; }

        public string EndpointShortName { get; set; }

        public string EndpointLongName { get; set; }

        public DateTime SignatureDate { get; set; }

        public int EndpointConnectionState { get; set; }

        public int EndpointConnectionType { get; set; }
    }

    public enum EnrollmentStep
    {
    }

    public enum EnrollmentResult
    {
        VerificationSuccessful = 0,
        InvalidAndRetry,
        FinalVerificationFailed,
    }

    /// <summary>
    /// Whether dynamic volume can be enabled on the current endpoints (setting IsDynamicVolumeCanBeEnabled).
    /// </summary>
    public enum DynamicVolumeEnabledState
    {
        DynamicVolumeUnInitialized = 0,
        DynamicVolumeDisabled,
        DynamicVolumePartiallyEnabled,
        DynamicVolumeFullyEnabled,
        ENABLED = DynamicVolumeFullyEnabled,
    }
}
