/*
 * Turns each kind of gains entry into one or more key/value dictionaries, hands them to
 * GainsLogExtension.Gains with the class logger and a GainsType, and then passes the same entry
 * object to the injected aggregate collector. Every Add overload follows the same path: build the
 * dictionary, include the timestamp only when it is set, add a fixed label string under a category
 * key and usually the entry's value, log, then aggregate. Overloads that report several values
 * build one dictionary per value. The collector is the only instance state used across calls.
 */
using System.Collections.Generic;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Optimizer.Environment.Extension;
using System;
using System.Globalization;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    public class GainEntryWriter : IGainEntryWriter
    {
        /// <summary>
        /// Static, so every writer instance passes this same logger to each Gains call.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GainEntryWriter));

        /// <summary>
        /// Assigned only in the constructor and never checked for null; with a null collector each
        /// Add would still make its Gains call and then throw at Aggregate.
        /// </summary>
        private IAggregateCollector _AggregateCollector;
        
        public GainEntryWriter(IAggregateCollector aggregateCollector)
        {
            _AggregateCollector = aggregateCollector;
        }
        
        public void Add(PowerChargeModeEntry powerChargeModeEntry)
        {
            Dictionary<string, object> logData = new Dictionary<string, object>();
            // An unset DateTime equals DateTime.MinValue, so an entry whose Timestamp was never
            // assigned gets no Timestamp key at all rather than a MinValue one.
            if (powerChargeModeEntry.Timestamp > DateTime.MinValue)
            {
                logData.Add( GainsLogKeyName.Timestamp.ToString(), powerChargeModeEntry.Timestamp);
            }

            // The label is the fixed text "chargeModeType", not read from the entry; the mode
            // values go under FromValue and ToValue as the entry's own objects, without string
            // conversion.
            logData.Add( GainsLogKeyName.ChargeMode.ToString(), "chargeModeType");
            logData.Add( GainsLogKeyName.FromValue.ToString(), powerChargeModeEntry.FromMode);
            logData.Add( GainsLogKeyName.ToValue.ToString(), powerChargeModeEntry.ToMode);
            
            GainsLogExtension.Gains( _Logger, GainsType.ChargeMode, logData);
            // Aggregation runs after the Gains call, so if that call throws, this entry is not
            // aggregated.
            _AggregateCollector.Aggregate(powerChargeModeEntry);
        }

        public void Add(AdaptiveWorkloadOptimizationEntry adaptiveEntry)
        {
            Dictionary<string, object> logData = new Dictionary<string, object>();
            if (adaptiveEntry.Timestamp > DateTime.MinValue)
            {
                logData.Add( GainsLogKeyName.Timestamp.ToString(), adaptiveEntry.Timestamp);
            }

            // This overload logs only the label under its category key and adds no Value key.
            logData.Add( GainsLogKeyName.AdaptiveWorkloadOptimizationGains.ToString(), "activatedCount");
            
            GainsLogExtension.Gains( _Logger, GainsType.AdaptiveWorkloadOptimizationGains, logData);
            _AggregateCollector.Aggregate(adaptiveEntry);
        }
        
        public void Add(NetworkScoreEntry networkScoreEntry)
        {
            Dictionary<string, object> logData = new Dictionary<string, object>();
            if (networkScoreEntry.Timestamp > DateTime.MinValue)
            {
                logData.Add( GainsLogKeyName.Timestamp.ToString(), networkScoreEntry.Timestamp);
            }

            logData.Add( GainsLogKeyName.NetworkGains.ToString(), "networkScore");
            // The score is converted with its parameterless ToString(), unlike the audio minutes
            // below, which are formatted with the invariant culture.
            logData.Add(GainsLogKeyName.Value.ToString(), networkScoreEntry.NetworkScore.ToString());
            
            GainsLogExtension.Gains( _Logger, GainsType.NetworkGains, logData);
            _AggregateCollector.Aggregate(networkScoreEntry);
        }

        public void Add(NetworkDailyEntry networkDailyEntry)
        {
            Dictionary<string, object> logDataVoiceModeCount = new Dictionary<string, object>();
            if (networkDailyEntry.Timestamp > DateTime.MinValue)
            {
                logDataVoiceModeCount.Add( GainsLogKeyName.Timestamp.ToString(), networkDailyEntry.Timestamp);
            }
            
            logDataVoiceModeCount.Add( GainsLogKeyName.NetworkGains.ToString(), "voiceModeCount");
            logDataVoiceModeCount.Add(GainsLogKeyName.Value.ToString(), networkDailyEntry.VoiceModeCount.ToString());
            
            // This second dictionary gets no Timestamp key, even when the entry has one; only the
            // voice mode dictionary carries it.
            Dictionary<string, object> logDataDataPrioritizationCount = new Dictionary<string, object>();
            logDataDataPrioritizationCount.Add( GainsLogKeyName.NetworkGains.ToString(), "dataPrioritizationCount");
            logDataDataPrioritizationCount.Add(GainsLogKeyName.Value.ToString(), networkDailyEntry.DataPrioritizationCount.ToString());
            
            // Both dictionaries go out in one Gains call under the same GainsType, voice mode
            // first and data prioritization second.
            GainsLogExtension.Gains( _Logger, GainsType.NetworkGains, logDataVoiceModeCount, logDataDataPrioritizationCount);
            _AggregateCollector.Aggregate(networkDailyEntry);
        }
        
        public void Add(UpdWalkAwayLockEntry updWalkAwayLockEntry)
        {
            Dictionary<string, object> logData = new Dictionary<string, object>();
            if (updWalkAwayLockEntry.Timestamp > DateTime.MinValue)
            {
                logData.Add( GainsLogKeyName.Timestamp.ToString(), updWalkAwayLockEntry.Timestamp);
            }

            // The three Upd overloads differ only in this trigger string and the entry type; all
            // log under GainsType.UpdGains.
            logData.Add( GainsLogKeyName.UpdTrigger.ToString(), "WAL");
            
            GainsLogExtension.Gains( _Logger, GainsType.UpdGains, logData);
            _AggregateCollector.Aggregate(updWalkAwayLockEntry);
        }
        
        public void Add(UpdOnlookerDetectedEntry updOnlookerDetectedEntry)
        {
            Dictionary<string, object> logData = new Dictionary<string, object>();
            if (updOnlookerDetectedEntry.Timestamp > DateTime.MinValue)
            {
                logData.Add( GainsLogKeyName.Timestamp.ToString(), updOnlookerDetectedEntry.Timestamp);
            }

            logData.Add( GainsLogKeyName.UpdTrigger.ToString(), "OD");
            
            GainsLogExtension.Gains( _Logger, GainsType.UpdGains, logData);
            _AggregateCollector.Aggregate(updOnlookerDetectedEntry);
        }
        
        public void Add(UpdWalkAwayMuteEntry updWalkAwayMuteEntry)
        {
            Dictionary<string, object> logData = new Dictionary<string, object>();
            if (updWalkAwayMuteEntry.Timestamp > DateTime.MinValue)
            {
                logData.Add( GainsLogKeyName.Timestamp.ToString(), updWalkAwayMuteEntry.Timestamp);
            }

            logData.Add( GainsLogKeyName.UpdTrigger.ToString(), "WAM");
            
            GainsLogExtension.Gains( _Logger, GainsType.UpdGains, logData);
            _AggregateCollector.Aggregate(updWalkAwayMuteEntry);
        }

        public void Add(AudioEntry audioEntry)
        {
            Dictionary<string, object> noiseFiltering = new Dictionary<string, object>();
            if (audioEntry.Timestamp > DateTime.MinValue)
            {
                noiseFiltering.Add( GainsLogKeyName.Timestamp.ToString(), audioEntry.Timestamp);
            }
            noiseFiltering.Add( GainsLogKeyName.AudioGains.ToString(), "noiseFilteringMins");
            // Floor truncates partial minutes, e.g. 90 seconds gives TotalMinutes 1.5 and the
            // value "1", while 59 seconds gives "0"; the invariant culture keeps the text free of
            // locale-specific formatting.
            noiseFiltering.Add( GainsLogKeyName.Value.ToString(), Math.Floor(audioEntry.NoiseFilteringTime.TotalMinutes).ToString(CultureInfo.InvariantCulture));

            GainsLogExtension.Gains( _Logger, GainsType.AudioGains, noiseFiltering);
            _AggregateCollector.Aggregate(audioEntry);
        }

        public void Add(CollaborationEntry collaborationEntry)
        {
            Dictionary<string, object> micTapCount = new Dictionary<string, object>();
            if (collaborationEntry.Timestamp > DateTime.MinValue)
            {
                micTapCount.Add( GainsLogKeyName.Timestamp.ToString(), collaborationEntry.Timestamp);
            }
            // Only this first collaboration dictionary carries the Timestamp key; the three built
            // after it hold just the label and value.
            micTapCount.Add( GainsLogKeyName.CollaborationGains.ToString(), "micphoneTapCount");
            micTapCount.Add( GainsLogKeyName.Value.ToString(), collaborationEntry.MicphoneTapCount.ToString());
            
            Dictionary<string, object> screenTapCount = new Dictionary<string, object>();
            screenTapCount.Add( GainsLogKeyName.CollaborationGains.ToString(), "screenShareTapCount");
            screenTapCount.Add( GainsLogKeyName.Value.ToString(), collaborationEntry.ScreenShareTapCount.ToString());
            
            Dictionary<string, object> chatTapCount = new Dictionary<string, object>();
            chatTapCount.Add(GainsLogKeyName.CollaborationGains.ToString(), "chatTapCount");
            chatTapCount.Add( GainsLogKeyName.Value.ToString(), collaborationEntry.ChatTapCount.ToString());

            Dictionary<string, object> cameraTapCount = new Dictionary<string, object>();
            cameraTapCount.Add( GainsLogKeyName.CollaborationGains.ToString(), "cameraTapCount");
            cameraTapCount.Add( GainsLogKeyName.Value.ToString(), collaborationEntry.CameraTapCount.ToString());
            
            // The four dictionaries are passed in a fixed order, microphone, screen share, chat
            // and then camera, all in one Gains call.
            GainsLogExtension.Gains( _Logger, GainsType.CollaborationGains, micTapCount, screenTapCount, chatTapCount, cameraTapCount);
            _AggregateCollector.Aggregate(collaborationEntry);
        }
    }
}
