using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Provides the functionality to add gain entries to the collect gains workflow.
    /// </summary>
    public interface IGainEntryWriter
    {
        /// <summary>
        /// Add <paramref name="powerChargeModeEntry"/> for charge mode to the gains workflow.
        /// </summary>
        /// <param name="powerChargeModeEntry">Power charge mode entry.</param>
        void Add(PowerChargeModeEntry powerChargeModeEntry);
        
        /// <summary>
        /// Add <paramref name="adaptiveEntry"/> for charge mode to the gains workflow.
        /// </summary>
        /// <param name="adaptiveEntry">adaptive entry.</param>
        void Add(AdaptiveWorkloadOptimizationEntry adaptiveEntry);

        /// <summary>
        /// Add <paramref name="networkScoreEntry"/> for network to the gains workflow.
        /// Interface method defined to add network entry.
        /// This would describe the Network score number.
        /// </summary>
        /// <param name="networkScoreEntry">Network Score Entry</param>
        void Add(NetworkScoreEntry networkScoreEntry);

        /// <summary>
        /// Add <paramref name="networkDailyEntry"/> for network to the gains workflow.
        /// Interface method defined to add network entry.
        /// This would describe the time count for the network in connected mode for the day.
        /// </summary>
        /// <param name="networkDailyEntry">Network Entry</param>
        void Add(NetworkDailyEntry networkDailyEntry);

        /// <summary>
        /// Add <paramref name="updWalkAwayLockEntry"/> to the gains workflow.
        /// Interface method defined to add entries to track how many times Walk Away Locks occur.
        /// <param name="updWalkAwayLockEntry">U+P Walk Away Lock Entry.</param>
        /// </summary>
        void Add(UpdWalkAwayLockEntry updWalkAwayLockEntry);

        /// <summary>
        /// Add <paramref name="updOnlookerDetectedEntry"/> to the gains workflow.
        /// Interface method defined to add entries to track how many times Onlooker Detections occur.
        /// <param name="updOnlookerDetectedEntry">U+P Onlooker Detected Entry.</param>
        /// </summary>
        void Add(UpdOnlookerDetectedEntry updOnlookerDetectedEntry);

        /// <summary>
        /// Add <paramref name="updWalkAwayMuteEntry"/> to the gains workflow.
        /// Interface method defined to add entries to track how many times Walk Away Mute occur.
        /// <param name="updWalkAwayMuteEntry">U+P Walk Away Mute Entry.</param>
        /// </summary>
        void Add(UpdWalkAwayMuteEntry updWalkAwayMuteEntry);

        /// <summary>
        /// Add <paramref name="audioEntry"/> to the gains workflow.
        /// Interface method defined to add audio entry for CDN FilterStatus Change event.
        /// <param name="audioEntry">Audio Entry</param>
        /// </summary>
        void Add(AudioEntry audioEntry);

        /// <summary>
        /// Add <paramref name="collaborationEntry"/> to the gains workflow.
        /// Interface method defined to add teams ctp  entry for teams FilterStatus Change event.
        /// <param name="collaborationEntry">Teams CTP Entry</param>
        /// </summary>
        void Add(CollaborationEntry collaborationEntry);
    }
}
