using System;

namespace Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem
{
    /// <summary>
    /// What a feature gained the user in total, as of CreationTime.
    /// </summary>
    public abstract class GainsResultItem
    {
        public DateTime CreationTime { get; set; }
    }

    public class PowerResultItem : GainsResultItem
    {
        public int ChargeModeChange { get; set; }

        public string CurrentMode { get; set; }
    }

    public class PowerSwitchedResultItem : GainsResultItem
    {
        public string FromMode { get; set; }

        public string ToMode { get; set; }
    }

    public class AdaptiveWorkloadOptimizationResultItem : GainsResultItem
    {
        public int ActivatedCount { get; set; }
    }

    public class NetworkResultItem : GainsResultItem
    {
        public int NetworkScoreCount { get; set; }

        public double NetworkScore { get; set; }

        public int DataPrioritizationCount { get; set; }

        public int VoiceModeCount { get; set; }
    }

    public class UpdResultItem : GainsResultItem
    {
        public int WalkAwayLockTriggerredCount { get; set; }

        public int OnlookerDetectedTriggerredCount { get; set; }

        public int WalkAwayMuteTriggerredCount { get; set; }
    }

    public class AudioResultItem : GainsResultItem
    {
        public TimeSpan SumOfNoiseFilteringTime { get; set; }
    }

    public class CollaborationResultItem : GainsResultItem
    {
        public int MicphoneTapCount { get; set; }

        public int ScreenShareTapCount { get; set; }

        public int ChatTapCount { get; set; }

        public int CameraTapCount { get; set; }

        public int TotalNumberOfCTPEvents { get; set; }
    }
}
