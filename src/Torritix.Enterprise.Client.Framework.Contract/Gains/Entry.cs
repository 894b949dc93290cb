using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Gains.Entry
{
    /// <summary>
    /// One thing a feature did for the user, at a time.
    /// </summary>
    public abstract class GainsDataEntry
    {
        public DateTime Timestamp { get; set; } = DateTime.Now;
    }

    public class PowerChargeModeEntry : GainsDataEntry
    {
        public string FromMode { get; set; }

        public string ToMode { get; set; }
    }

    public class AdaptiveWorkloadOptimizationEntry : GainsDataEntry
    {
    }

    public class NetworkScoreEntry : GainsDataEntry
    {
        public double NetworkScore { get; set; }
    }

    public class NetworkDailyEntry : GainsDataEntry
    {
        public int VoiceModeCount { get; set; }

        public int DataPrioritizationCount { get; set; }
    }

    public class UpdWalkAwayLockEntry : GainsDataEntry
    {
    }

    public class UpdOnlookerDetectedEntry : GainsDataEntry
    {
    }

    public class UpdWalkAwayMuteEntry : GainsDataEntry
    {
    }

    public class AudioEntry : GainsDataEntry
    {
        public TimeSpan NoiseFilteringTime { get; set; }
    }

    public class CollaborationEntry : GainsDataEntry
    {
        public int MicphoneTapCount { get; set; }

        public int ScreenShareTapCount { get; set; }

        public int ChatTapCount { get; set; }

        public int CameraTapCount { get; set; }
    }
}
