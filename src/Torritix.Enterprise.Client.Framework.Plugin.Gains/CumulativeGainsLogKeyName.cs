namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Log key names defined for the cumulative gains entry type.
    /// </summary>
    internal enum CumulativeGainsLogKeyName
    {
        /// <summary>
        /// Key defined for the cumulative gains entry. Data within region is defined by the enum value of <see cref="GainsMetric"/>.
        /// </summary>
        CumulativeGainsEntry,

        /// <summary>
        /// Key defined for the gains entry creation time stamp.
        /// </summary>
        CreationTime,

        /// <summary>
        /// Key defined for the gains entry Data.
        /// </summary>
        Data,

        /// <summary>
        /// Key defined for the gains entry metric.
        /// </summary>
        GainsMetric,

        /// <summary>
        /// Key defined for the gains entry charge mode.
        /// </summary>
        CurrentMode,

        /// <summary>
        /// Key defined for the charge mode change details within the gains entry for charge mode.
        /// </summary>
        ChargeModeChange,

        /// <summary>
        /// Key name for the charge mode from value.
        /// </summary>
        FromMode,

        /// <summary>
        /// Key name for the charge mode To value.
        /// </summary>
        ToMode,

        /// <summary>
        /// Key detail defined for the count entry within Data.
        /// </summary>
        Trigger,

        /// <summary>
        /// Key detail defined for the count entry within Data.
        /// </summary>
        UpdTrigger,

        /// <summary>
        /// Key detail defined for the count entry within Data.
        /// </summary>
        Count,

        /// <summary>
        /// Key defined for the NoiseFilteringMins 
        /// </summary>
        NoiseFilteringMins,

        /// <summary>
        /// Key detail defined for the NetwrokScore entry within Data.
        /// </summary>
        NetworkScore,

        /// <summary>
        /// Key defined for the Network Score Count
        /// </summary>
        NetworkScoreCount,

        /// <summary>
        /// Key defined for the VoiceMode Count
        /// </summary>
        VoiceModeCount,

        /// <summary>
        /// Key defined for the Data Prioritization Count
        /// </summary>
        DataPrioritizationCount,
        #region ApplicationUsage

        /// <summary>
        /// Key to represent the ApplicationUsage entry.
        /// </summary>
        Application,

        /// <summary>
        /// Key defined for the AppName.
        /// </summary>
        AppName,

        /// <summary>
        /// Key defined for the CpuGains.
        /// </summary>
        CpuGains,

        /// <summary>
        /// Key defined for the MemGains.
        /// </summary>
        MemGains,
        #endregion

        #region CTP PersonState
        /// <summary>
        /// Key defined for the TotalMicphoneTapCount.
        /// </summary>
        MicphoneTapCount,

        /// <summary>
        /// Key defined for the TotalScreenShareTapCount.
        /// </summary>
        ScreenShareTapCount,

        /// <summary>
        /// Key defined for the TotalChatTapCount.
        /// </summary>
        ChatTapCount,

        /// <summary>
        /// Key defined for the TotalCameraTapCount.
        /// </summary>
        CameraTapCount,

        /// <summary>
        /// Total of the four tap counts above; it has no separate constant in GainsEntryConstant,
        /// so its name is used directly as the log key. Members carry implicit ordinal values, so
        /// inserting or reordering entries shifts every later value; add new keys at the end if the
        /// numeric value is ever stored or compared. The ActivatedCount entry follows the region
        /// and so stays last.
        /// </summary>
        TotalNumberOfCTPEvents,
        #endregion
        /// <summary>
        /// Key defined for the ActivatedCount.
        /// </summary>
        ActivatedCount
    }
}
