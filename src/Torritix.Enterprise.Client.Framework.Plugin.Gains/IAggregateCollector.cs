using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Interface for communicating with an aggregate gains collector.
    /// </summary>
    public interface IAggregateCollector
    {
        /// <summary>
        /// Aggregates the collected <paramref name="powerChargeModeEntry"/>.
        /// </summary>
        /// <param name="powerChargeModeEntry">Charge Mode Entry.</param>
        void Aggregate(PowerChargeModeEntry powerChargeModeEntry);        

        /// <summary>
        /// Aggregates the collected <paramref name="adaptiveEntry"/>.
        /// </summary>
        /// <param name="adaptiveEntry">Adaptive Entry.</param>
        void Aggregate(AdaptiveWorkloadOptimizationEntry adaptiveEntry);

        /// <summary>
        /// Aggregates the collected <paramref name="networkScoreEntry"/>.
        /// </summary>
        /// <param name="networkScoreEntry">Aggregates the collected entry.</param>
        void Aggregate(NetworkScoreEntry networkScoreEntry);

        /// <summary>
        /// Aggregates the collected <paramref name="networkDailyEntry"/>.
        /// </summary>
        /// <param name="networkDailyEntry">Network Entry.</param>
        void Aggregate(NetworkDailyEntry networkDailyEntry);


        /// <summary>
        /// U+P Walk Away Lock Entry.
        /// <param name="walkAwayLockgentry">Walk Away Lock Entry.</param>
        /// </summary>
        void Aggregate(UpdWalkAwayLockEntry walkAwayLockgentry);

        /// <summary>
        /// U+P Onlooker Detected Entry.
        /// <param name="onlookerDetectedEntry">Onlooker Detected Entry.</param>
        /// </summary>
        void Aggregate(UpdOnlookerDetectedEntry onlookerDetectedEntry);

        /// <summary>
        /// U+P Walk Away Mute Entry.
        /// <param name="walkAwayMuteEntry">Walk Away Mute Entry.</param>
        /// </summary>
        void Aggregate(UpdWalkAwayMuteEntry walkAwayMuteEntry);

        /// <summary>
        /// CDN Audio Event
        /// </summary>
        /// <param name="audioEntry">CDN Audio Entry</param>
        void Aggregate(AudioEntry audioEntry);

        /// <summary>
        /// Teams CTP Event
        /// </summary>
        /// <param name="collaborationEntry">Teams CTP Entry</param>
        void Aggregate(CollaborationEntry collaborationEntry);
    }
}
