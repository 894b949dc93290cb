using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Constant defined for the various gains entry types.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class GainsEntryConstant
    {
        #region Charge Mode constants

        /// <summary>
        /// Key defined for the Data object holding the charge mode type (currently AC/DC).
        /// </summary>
        public const String ChargeModeType = "chargeModeType";
        #endregion

        #region Network constants

        /// <summary>
        /// Key defined for the Data object holding the current network score.
        /// </summary>
        public const String NetworkScore = "networkScore";
        #endregion
        #region Audio Constants

        /// <summary>
        /// Key defined for the Data object holding the count of Cumulative Voice Modes.
        /// </summary>
        public const String VoiceModeCount = "voiceModeCount";

        /// <summary>
        /// Key defined for the Data object holding the data prioritization count.
        /// </summary>
        public const String DataPrioritizationCount = "dataPrioritizationCount";
        #endregion

        #region U+P Constants, ("UpdatedObserverLockTrigger") defined
        /// <summary>
        /// Walk Away Lock Trigger Type
        /// </summary>
        public const String UpdWalkAwayLockTriggerType = "WAL";

        /// <summary>
        /// Onlooker Detection Trigger Type
        /// </summary>
        public const String UpdOnlookerDetectedTriggerType = "OD";

        /// <summary>
        /// Walk Away Mute Trigger Type
        /// </summary>
        public const String UpdWalkAwayMuteTriggerType = "WAM";
        #endregion

        #region CDM

        /// <summary>
        /// Key defined for the Data object holding the count of Noise Filtering Mins.
        /// </summary>
        public const String NoiseFilteringMins = "noiseFilteringMins";
        #endregion

        #region CTP person states
        /// <summary>
        /// Key defined for the Data object holding the  of microphone tap count.
        /// </summary>
        public const String MicphoneTapCount = "micphoneTapCount";

        /// <summary>
        /// Key defined for the Data object holding the of screen share tap count.
        /// </summary>
        public const String ScreenShareTapCount = "screenShareTapCount";

        /// <summary>
        /// Key defined for the Data object holding the  of chat tap count.
        /// </summary>
        public const String ChatTapCount = "chatTapCount";

        /// <summary>
        /// Key defined for the Data object holding the  of camera tap count.
        /// </summary>
        public const String CameraTapCount = "cameraTapCount";
        /// <summary>
        /// Key defined for the Data object holding the activated count.
        /// </summary>
        public const String ActivatedCount = "activatedCount";
        #endregion
    }
}
