/*
 * Reads a cumulative gains XML log and returns the most recent entry that can be turned into the
 * requested kind of result item. GetLatestResultItem opens the file with shared read/write access
 * and walks the CumulativeGainsEntry elements from the last one in the document towards the first.
 * Each entry needs a Data element, a parseable CreationTime and a GainsMetric element before its
 * metric goes to the converter chosen by the requested Type. A converter returns null when the
 * metric lacks the keys it needs, and a parse error is caught for that entry alone; either way the
 * search moves on to the next older entry. Every failure path ends in a null result rather than an
 * exception.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
using System.Linq;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Keeps only the file path and reads the file again on each call, so nothing read from the log
    /// is carried from one call to the next.
    /// </summary>
    public class CumulativeGainsReader : ICumulativeGainsReader
    {
        /// <summary>
        /// Shared by all instances; it takes debug messages for skipped entries and error messages
        /// when the file or a creation time cannot be read.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(CumulativeGainsReader));
        /// <summary>
        /// Set once by the constructor and opened on every GetLatestResultItem call; a missing file
        /// shows up only as an error logged by the outer catch.
        /// </summary>
        private string _CumulativeGainsFullPath;
        /// <summary>
        /// Trigger codes compared, ignoring case, with each Trigger's UpdTrigger value in
        /// ConvertToUpdResultItem; each code selects which of the three counts on UpdResultItem
        /// receives that trigger's Count.
        /// </summary>
        private const string _UpdWalkAwayLockTriggerType = "WAL";
        private const string _UpdOnlookerDetectedTriggerType = "OD";
        private const string _UpdWalkAwayMuteTriggerType = "WAM";

        /// <summary>
        /// Stores the path without opening or checking it, so a bad path is noticed only when
        /// GetLatestResultItem runs.
        /// </summary>
        public CumulativeGainsReader(string cumulativeGainsFullPath)
        {
            _CumulativeGainsFullPath = cumulativeGainsFullPath;
        }

        /// <summary>
        /// Returns the newest entry that converts to the given type, or null in any of these cases:
        /// the file is missing or unreadable, it holds exactly two bytes, it fails to parse as XML,
        /// no entry fits, or the type is none of the seven handled result item types.
        /// </summary>
        public GainsResultItem GetLatestResultItem(Type type)
        {
            // The outermost catch covers opening and reading the file; failures are logged as
            // errors and fall through to the final return null.
            try // Handle GainsResultItem manipulate exception
            {
                // FileShare.ReadWrite lets other readers and writers share the file while this
                // read runs.
                using (FileStream fs = new FileStream(_CumulativeGainsFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // A file of exactly two bytes is treated as holding no entries and yields null
                    // without being parsed.
                    if (fs.Length == 2)
                    {
                        return null;
                    }

                    // This catch covers XDocument.Load and the walk over the entries; a load
                    // failure is logged as a corrupted file and leads to null.
                    try
                    {
                        XDocument doc = XDocument.Load(fs);

                        // Iterate the CumulativeGains from bottom, because we waned the latest
                        var results = doc.Descendants(CumulativeGainsLogKeyName.CumulativeGainsEntry.ToString()).Reverse();

                        // Because the sequence is reversed, the first entry that converts wins.
                        // For example, take entries E1, E2 and E3 in file order where only E1 and
                        // E2 hold all four network keys: a NetworkResultItem request returns E2.
                        foreach (XElement entry in results)
                        {
                            // An exception from one entry, such as a non-numeric count reaching
                            // int.Parse, is logged at debug level and skips only that entry, so an
                            // older entry can still be returned.
                            try
                            {
                                XElement data = entry.Element(CumulativeGainsLogKeyName.Data.ToString());
                                if (data == null)
                                {
                                    continue;
                                }

                                // An entry whose CreationTime is absent or can't be parsed comes
                                // back as DateTime.MinValue and is skipped. A stored value that
                                // itself parses to DateTime.MinValue is skipped the same way.
                                DateTime creationTime = RetrieveCreationTime(entry);
                                if (creationTime == DateTime.MinValue)
                                {
                                    continue;
                                }

                                XElement gainsMetric = data.Element(CumulativeGainsLogKeyName.GainsMetric.ToString());
                                if (gainsMetric == null)
                                {
                                    continue;
                                }

                                // Dispatch is by exact Type equality, so a subclass of a handled
                                // type matches no branch. When no branch matches, every entry
                                // falls through and the method returns null after the loop.
                                if (type == typeof(PowerResultItem))
                                {
                                    PowerResultItem result = ConvertToPowerResultItem(creationTime, gainsMetric);
                                    if (result != null)
                                    {
                                        return result;
                                    }
                                }
                                else if (type == typeof(PowerSwitchedResultItem))
                                {
                                    PowerSwitchedResultItem result = ConvertToPowerSwitchedResultItem(creationTime, gainsMetric);
                                    if (result != null)
                                    {
                                        return result;
                                    }
                                }
                                else if (type == typeof(UpdResultItem))
                                {
                                    UpdResultItem result = ConvertToUpdResultItem(creationTime, gainsMetric);
                                    if (result != null)
                                    {
                                        return result;
                                    }
                                }
                                else if (type == typeof(AudioResultItem))
                                {
                                    AudioResultItem result = ConvertToAudioResultItem(creationTime, gainsMetric);
                                    if (result != null)
                                    {
                                        return result;
                                    }
                                }
                                else if (type == typeof(NetworkResultItem))
                                {
                                    NetworkResultItem result = ConvertToNetworkResultItem(creationTime, gainsMetric);
                                    if (result != null)
                                    {
                                        return result;
                                    }
                                }
                                else if (type == typeof(AdaptiveWorkloadOptimizationResultItem))
                                {
                                    AdaptiveWorkloadOptimizationResultItem result = ConvertToAdaptiveWorkloadOptimizationResultItem(creationTime, gainsMetric);
                                    if (result != null)
                                    {
                                        return result;
                                    }
                                }
                                else if (type == typeof(CollaborationResultItem))
                                {
                                    CollaborationResultItem result = ConvertToCollaborationResultItem(creationTime, gainsMetric);
                                    if (result != null)
                                    {
                                        return result;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _Logger.Debug("Not match result item type, skip", ex);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("CumulativeGains file is corrupted", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("CumulativeGains file operations error", ex);
            }
            // Reached after any logged failure, or when the loop ends without a match.
            return null;
        }

        /// <summary>
        /// Parses the entry's CreationTime child with DateTime.Parse under the current culture. A
        /// missing child throws on .Value and bad text throws in Parse; both are logged and become
        /// DateTime.MinValue, which the caller uses as its skip marker.
        /// </summary>
        private DateTime RetrieveCreationTime(XElement entry)
        {
            DateTime result = DateTime.MinValue;
            try
            {
                result = DateTime.Parse(entry.Element(CumulativeGainsLogKeyName.CreationTime.ToString()).Value);
            }
            catch (Exception ex)
            {
                _Logger.Error("Retrieve creationTime failed", ex);
            }
            return result;
        }

        /// <summary>
        /// Needs both CurrentMode and ChargeModeChange, and passes the entry over if either is
        /// absent. A non-integer ChargeModeChange throws, which the caller's per-entry catch also
        /// turns into a skip.
        /// </summary>
        private PowerResultItem ConvertToPowerResultItem(DateTime creationTime, XElement gainsMetric)
        {
            XElement currentMode = gainsMetric.Element(CumulativeGainsLogKeyName.CurrentMode.ToString());
            XElement chargeModeChange = gainsMetric.Element(CumulativeGainsLogKeyName.ChargeModeChange.ToString());
            if (currentMode == null || chargeModeChange == null)
            {
                return null;
            }

            PowerResultItem result = new PowerResultItem();
            result.CreationTime = creationTime;
            result.ChargeModeChange = int.Parse(chargeModeChange.Value);
            result.CurrentMode = currentMode.Value;

            return result;
        }

        /// <summary>
        /// Needs both FromMode and ToMode and copies their text unchanged; nothing is parsed, so
        /// any entry holding both elements succeeds.
        /// </summary>
        private PowerSwitchedResultItem ConvertToPowerSwitchedResultItem(DateTime creationTime, XElement gainsMetric)
        {
            XElement fromMode = gainsMetric.Element(CumulativeGainsLogKeyName.FromMode.ToString());
            XElement toMode = gainsMetric.Element(CumulativeGainsLogKeyName.ToMode.ToString());
            if (fromMode == null || toMode == null)
            {
                return null;
            }

            PowerSwitchedResultItem result = new PowerSwitchedResultItem();
            result.CreationTime = creationTime;
            result.FromMode = fromMode.Value;
            result.ToMode = toMode.Value;

            return result;
        }

        /// <summary>
        /// Gathers every Trigger element under the metric and folds their counts into one item;
        /// with no Trigger elements it returns null, so the caller tries an older entry.
        /// </summary>
        private UpdResultItem ConvertToUpdResultItem(DateTime creationTime, XElement gainsMetric)
        {
            var triggers = gainsMetric.Elements(CumulativeGainsLogKeyName.Trigger.ToString());
            UpdResultItem result = new UpdResultItem();
            result.CreationTime = creationTime;
            // cacheResult refers to the same object as result, so counts set through it land on
            // the item already stamped with creationTime.
            UpdResultItem cacheResult = result;
            if (triggers.Count() == 0)
            {
                return null;
            }

            // Each trigger is handled on its own. For a Trigger with UpdTrigger "wal" and Count
            // "3", the case-insensitive match sets WalkAwayLockTriggerredCount to 3. A later
            // Trigger with the same code overwrites the earlier count, and codes other than the
            // three constants are ignored.
            foreach (var item in triggers)
            {
                // A Trigger missing its UpdTrigger or Count child, or holding a non-integer Count,
                // throws here and is dropped without logging; the counts from the other triggers
                // stay in place.
                try
                {
                    if (string.Compare(item.Element(CumulativeGainsLogKeyName.UpdTrigger.ToString()).Value, _UpdWalkAwayLockTriggerType, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        cacheResult.WalkAwayLockTriggerredCount = int.Parse(item.Element(CumulativeGainsLogKeyName.Count.ToString()).Value);
                    }
                    else if (string.Compare(item.Element(CumulativeGainsLogKeyName.UpdTrigger.ToString()).Value, _UpdOnlookerDetectedTriggerType, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        cacheResult.OnlookerDetectedTriggerredCount = int.Parse(item.Element(CumulativeGainsLogKeyName.Count.ToString()).Value);
                    }
                    else if (string.Compare(item.Element(CumulativeGainsLogKeyName.UpdTrigger.ToString()).Value, _UpdWalkAwayMuteTriggerType, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        cacheResult.WalkAwayMuteTriggerredCount = int.Parse(item.Element(CumulativeGainsLogKeyName.Count.ToString()).Value);
                    }
                }
                catch { }
            }

            // Returned whenever at least one Trigger element existed, even if none matched a known
            // code; counts that were not set keep whatever value a new UpdResultItem starts with.
            return cacheResult;
        }

        /// <summary>
        /// Needs only NoiseFilteringMins, whose value is parsed with the invariant culture, so the
        /// stored number must use a decimal point, not a comma.
        /// </summary>
        private AudioResultItem ConvertToAudioResultItem(DateTime creationTime, XElement gainsMetric)
        {
            //Not even one key
            XElement noiseFilteringMins = gainsMetric.Element(CumulativeGainsLogKeyName.NoiseFilteringMins.ToString());
            if (noiseFilteringMins == null)
            {
                return null;
            }

            AudioResultItem result = new AudioResultItem();
            result.CreationTime = creationTime;
            // The stored value is minutes, so "90" gives a span of 1 hour 30 minutes and "1.5" one
            // of 90 seconds.
            result.SumOfNoiseFilteringTime = TimeSpan.FromMinutes(double.Parse(noiseFilteringMins.Value, CultureInfo.InvariantCulture));

            return result;
        }

        /// <summary>
        /// All four network keys must be present or the entry is skipped. Each is parsed as an int,
        /// and one bad value makes the whole entry fail in the caller's catch.
        /// </summary>
        private NetworkResultItem ConvertToNetworkResultItem(DateTime creationTime, XElement gainsMetric)
        {
            XElement networkScore = gainsMetric.Element(CumulativeGainsLogKeyName.NetworkScore.ToString());
            XElement networkScoreCount = gainsMetric.Element(CumulativeGainsLogKeyName.NetworkScoreCount.ToString());
            XElement voiceModeCount = gainsMetric.Element(CumulativeGainsLogKeyName.VoiceModeCount.ToString());
            XElement dataPrioritizationCount = gainsMetric.Element(CumulativeGainsLogKeyName.DataPrioritizationCount.ToString());
            if (networkScore == null || networkScoreCount == null || voiceModeCount == null || dataPrioritizationCount == null)
            {
                return null;
            }

            NetworkResultItem result = new NetworkResultItem();
            result.CreationTime = creationTime;
            result.NetworkScore = int.Parse(networkScore.Value);
            result.NetworkScoreCount = int.Parse(networkScoreCount.Value);
            result.VoiceModeCount = int.Parse(voiceModeCount.Value);
            result.DataPrioritizationCount = int.Parse(dataPrioritizationCount.Value);

            return result;
        }

        /// <summary>
        /// Requires ActivatedCount and parses it as an int; if it is absent, the caller moves on to
        /// an older entry.
        /// </summary>
        private AdaptiveWorkloadOptimizationResultItem ConvertToAdaptiveWorkloadOptimizationResultItem(DateTime creationTime, XElement gainsMetric)
        {
            XElement activatedCount = gainsMetric.Element(CumulativeGainsLogKeyName.ActivatedCount.ToString());
            if (activatedCount == null)
            {
                return null;
            }

            AdaptiveWorkloadOptimizationResultItem result = new AdaptiveWorkloadOptimizationResultItem();
            result.CreationTime = creationTime;
            result.ActivatedCount = int.Parse(activatedCount.Value);

            return result;
        }

        /// <summary>
        /// Requires all five tap and event counts; any absent key returns null, and a non-integer
        /// value throws into the caller's per-entry catch.
        /// </summary>
        private CollaborationResultItem ConvertToCollaborationResultItem(DateTime creationTime, XElement gainsMetric)
        {
            XElement micphoneTapCount = gainsMetric.Element(CumulativeGainsLogKeyName.MicphoneTapCount.ToString());
            XElement screenShareTapCount = gainsMetric.Element(CumulativeGainsLogKeyName.ScreenShareTapCount.ToString());
            XElement chatTapCount = gainsMetric.Element(CumulativeGainsLogKeyName.ChatTapCount.ToString());
            XElement cameraTapCount = gainsMetric.Element(CumulativeGainsLogKeyName.CameraTapCount.ToString());
            XElement TotalNumberOfCTPEvents = gainsMetric.Element(CumulativeGainsLogKeyName.TotalNumberOfCTPEvents.ToString());

            if (micphoneTapCount == null || screenShareTapCount == null || chatTapCount == null || cameraTapCount == null || TotalNumberOfCTPEvents == null)
            {
                return null;
            }

            CollaborationResultItem result = new CollaborationResultItem();
            result.CreationTime = creationTime;
            result.MicphoneTapCount = int.Parse(micphoneTapCount.Value);
            result.ScreenShareTapCount = int.Parse(screenShareTapCount.Value);
            result.ChatTapCount = int.Parse(chatTapCount.Value);
            result.CameraTapCount = int.Parse(cameraTapCount.Value);
            result.TotalNumberOfCTPEvents = int.Parse(TotalNumberOfCTPEvents.Value);

            return result;
        }
    }
}
