/*
 * ILog extension methods that write gains data as custom logging events. Gains picks its log level
 * from a fixed table keyed by GainsType, and turns each dictionary argument into a numbered,
 * nested property set. CumulativeGains always uses the cumulative level and attaches a metric tree
 * made of composites and leaves. Both methods cast the logger to ILogCustom, so the logger passed
 * in must implement it.
 */
using System;
using System.Collections.Generic;
using Torritix.Obviria.Logger;

namespace Torritix.Optimizer.Environment.Extension
{
    public enum GainsType
    {
        Power,
        AppPerf,
        Network,
        UserPresence,
        Audio,
        Collaboration,
        AdaptiveWorkloadOptimization,

        /// <summary>
        /// The names the Gains plugin uses for the same types.
        /// </summary>
        ChargeMode = Power,
        /// <summary>
        /// Each alias shares the value of a primary member, so UpdGains and UserPresenceGains both
        /// equal UserPresence and map to the same log level; Enum.GetName on a shared value may
        /// return an alias rather than the primary name.
        /// </summary>
        PowerGains = Power,
        NetworkGains = Network,
        UserPresenceGains = UserPresence,
        UpdGains = UserPresence,
        AudioGains = Audio,
        CollaborationGains = Collaboration,
        AdaptiveWorkloadOptimizationGains = AdaptiveWorkloadOptimization
    }

    public interface IGainsMetric
    {
        string Key { get; set; }
    }

    /// <summary>
    /// A group of metrics; logged, it reads as its children by key, in order.
    /// </summary>
    public class GainsMetricComposite : IGainsMetric, IEnumerable<KeyValuePair<string, object>>
    {
        public string Key { get; set; }
        public List<IGainsMetric> Children { get; } = new List<IGainsMetric>();

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            foreach (var child in Children)
            {
                // A leaf child yields its string value. Any other child, such as a nested
                // composite, is yielded as the object itself, so a nested group shows up as an
                // enumerable of its own pairs. Duplicate keys are kept as they are.
                yield return new KeyValuePair<string, object>(child.Key, child is GainsMetricLeaf leaf ? leaf.Value : (object)child);
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class GainsMetricLeaf : IGainsMetric
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    public static class GainsLogExtension
    {
        /// <summary>
        /// Covers all seven distinct GainsType values; an undefined value cast to GainsType throws
        /// KeyNotFoundException at the lookup in _Gains.
        /// </summary>
        private static Dictionary<GainsType, LogLevel> _LevelDictionary =  new Dictionary<GainsType, LogLevel>()
        {
            { GainsType.Power,GainsLogLevel.PowerGains },
            { GainsType.AppPerf, GainsLogLevel.AppPerfGains },
            { GainsType.AdaptiveWorkloadOptimization, GainsLogLevel.AdaptiveWorkloadOptimizationGains },
            { GainsType.Network, GainsLogLevel.NetworkGains },
            { GainsType.UserPresence, GainsLogLevel.UPDGains },
            { GainsType.Audio, GainsLogLevel.AudioGains},
            { GainsType.Collaboration, GainsLogLevel.CollaborationGains }
        };

        private static Action<ILog, GainsType, object[]> _Gains = (log, gainsType, dataList) =>
        {
            var logCustom = (ILogCustom)log;
            LogPropertyDictionary LogData = new LogPropertyDictionary();
            // Only Dictionary<string, object> arguments are logged, and a skipped argument uses no
            // index, so the arguments (dictA, "x", dictB) produce the properties Data0 and Data1.
            int i = 0;
            foreach (object obj in dataList)
            {
                Dictionary<string, object> myDictionary = obj as Dictionary<string, object>;
                if (null != myDictionary)
                {
                    LogPropertyDictionary myLogData = new LogPropertyDictionary();
                    foreach (var kv in myDictionary)
                    {
                        myLogData.Add(kv.Key, kv.Value);
                    }
                    LogData.Add(string.Format("Data{0}", i++), myLogData);
                }
            }
            // The event is written even when no argument was a dictionary; its property set is
            // then empty.
            logCustom.Custom(new LoggingEvent(_LevelDictionary[gainsType], string.Empty, null, log.Name, LogData));
        };
        private static Action<ILog, GainsType, IGainsMetric> _CumulativeGains = (log, gainsType, gainsMetrics) =>
        {
            var logCustom = (ILogCustom)log;
            // The metric object is stored as it is, so a composite reaches the logger as an
            // enumerable of key/value pairs.
            var logData = new LogPropertyDictionary
            {
                { "GainsType", Enum.GetName(typeof(GainsType),gainsType) },
                { "GainsMetric", gainsMetrics }
            };

            logCustom.Custom(new LoggingEvent(GainsLogLevel.CumulativeGains, string.Empty, null, log.Name, logData));
        };
        public static void Gains(this ILog log,GainsType gainsType, params object[] dataList)
        {
            _Gains(log, gainsType,dataList);
        }
        public static void CumulativeGains(this ILog log,GainsType gainsType, IGainsMetric gainsMetrics)
        {
            _CumulativeGains(log, gainsType,gainsMetrics);
        }
    }
}
