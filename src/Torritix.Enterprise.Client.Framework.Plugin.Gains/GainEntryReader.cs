/*
 * Reads one XML gains log per entry kind and returns every entry of the requested kind as a list,
 * newest first. The folder path and a map from entry Type to file name are fixed at construction.
 * GetGainEntries looks up the file for the type, opens it with shared read/write access and walks
 * the GainEntry elements from the end of the document. Each entry needs at least one Data child
 * and a parseable Timestamp before its Data elements go to the converter chosen by the type.
 * Converters check a tag inside the Data and return null for entries of another kind, which are
 * left out; an exception inside one entry drops that entry silently, while file and XML load
 * failures are logged.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Keeps only the folder and the file map; every call reads the file again, so results show the
    /// file's contents at the time of the call.
    /// </summary>
    public class GainEntryReader : IGainEntryReader
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GainEntryReader));
        /// <summary>
        /// Joined with a file name from _GainsFileName to form the path opened for each type.
        /// </summary>
        private string _GainsFolderPath;
        /// <summary>
        /// Maps each requested entry Type to its file name inside the folder. The caller's
        /// dictionary is stored as given, so changes the caller makes to it later are seen here.
        /// Types absent from it yield an empty list.
        /// </summary>
        private Dictionary<Type, string> _GainsFileName;

        /// <summary>
        /// Uses the dictionary indexer, which throws KeyNotFoundException for a type with no
        /// mapping; GetGainEntries checks ContainsKey first, so calls from there never reach that
        /// case.
        /// </summary>
        private string GetGainsFullPath(Type type)
        {
            return System.IO.Path.Combine(_GainsFolderPath, _GainsFileName[type]);
        }

        /// <summary>
        /// Stores both arguments as given; nothing is opened until GetGainEntries runs.
        /// </summary>
        public GainEntryReader(string gainsFolderPath, Dictionary<Type, string> gainsFileNames)
        {
            _GainsFolderPath = gainsFolderPath;
            _GainsFileName = gainsFileNames;
        }

        /// <summary>
        /// Returns a new list on every call. The list is empty for a type with no mapping, a
        /// missing or unreadable file, a two-byte file, or XML that fails to load.
        /// </summary>
        public List<GainsDataEntry> GetGainEntries(Type type)
        {
            List<GainsDataEntry> results = new List<GainsDataEntry>();

            if (!_GainsFileName.ContainsKey(type))
            {
                return results;
            }

            try // Handle GainsDataEntry manipulate exception
            {
                // FileShare.ReadWrite lets other readers and writers share the log file while this
                // read runs.
                using (FileStream fs = new FileStream(GetGainsFullPath(type), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // A file of exactly two bytes is treated as holding no entries and returns the
                    // empty list without being parsed.
                    if (fs.Length == 2)
                    {
                        return results;
                    }

                    // Catches XDocument.Load failures and logs them as a corrupted file; the
                    // method still returns the list.
                    try
                    {
                        XDocument doc = XDocument.Load(fs);

                        // Iterate the Gains from bottom, because we wanted the latest
                        var entries = doc.Descendants(GainsLogKeyName.GainEntry.ToString()).Reverse();

                        // Since the entries are reversed, the list comes out in reverse document
                        // order: entries A, B and C in the file give C, B, A.
                        foreach (XElement entry in entries)
                        {
                            // Any exception in this entry, such as .Value read on a missing child
                            // element or a non-numeric value, drops only this entry and is not
                            // logged.
                            try
                            {
                                var gainsData = entry.Elements(GainsLogKeyName.Data.ToString());
                                // Entries without a Data child are skipped, so when the converters
                                // call FirstOrDefault they always get an element, never null.
                                if (gainsData.Count() == 0)
                                {
                                    continue;
                                }

                                // A Timestamp that is absent or can't be parsed comes back as
                                // DateTime.MinValue, which marks the entry to be skipped.
                                DateTime entryTime = RetrieveEntryDateTime(entry);
                                if (entryTime == DateTime.MinValue)
                                {
                                    continue;
                                }

                                // Stays null when the type has a file mapping but matches none of
                                // the nine branches, so such a type yields an empty list; matching
                                // is by exact Type equality.
                                GainsDataEntry gainsEntry = null;
                                if (type == typeof(PowerChargeModeEntry))
                                {
                                    gainsEntry = ConvertToPowerChargeModeEntry(entryTime, gainsData);
                                }
                                else if (type == typeof(AdaptiveWorkloadOptimizationEntry))
                                {
                                    gainsEntry = ConvertToAdaptiveWorkloadOptimizationEntry(entryTime, gainsData);
                                }
                                else if (type == typeof(NetworkScoreEntry))
                                {
                                    gainsEntry = ConvertToNetworkScoreEntry(entryTime, gainsData);
                                }
                                else if (type == typeof(NetworkDailyEntry))
                                {
                                    gainsEntry = ConvertToNetworkDailyEntry(entryTime, gainsData);
                                }
                                else if (type == typeof(UpdWalkAwayLockEntry))
                                {
                                    gainsEntry = ConvertToUpdWalkAwayLockEntry(entryTime, gainsData);
                                }
                                else if (type == typeof(UpdOnlookerDetectedEntry))
                                {
                                    gainsEntry = ConvertToUpdOnlookerDetectedEntry(entryTime, gainsData);
                                }
                                else if (type == typeof(UpdWalkAwayMuteEntry))
                                {
                                    gainsEntry = ConvertToUpdWalkAwayMuteEntry(entryTime, gainsData);
                                }
                                else if (type == typeof(AudioEntry))
                                {
                                    gainsEntry = ConvertToAudioEntry(entryTime, gainsData);
                                }
                                else if (type == typeof(CollaborationEntry))
                                {
                                    gainsEntry = ConvertToCollaborationEntry(entryTime, gainsData);
                                }

                                if (gainsEntry != null)
                                {
                                    results.Add(gainsEntry);
                                }
                            }
                            catch { }
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("Gains file is corrupted", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Gains file operations error", ex);
            }
            return results;
        }

        /// <summary>
        /// Parses the Timestamp child with DateTime.Parse under the current culture; a missing
        /// child or bad text is logged and becomes DateTime.MinValue.
        /// </summary>
        private DateTime RetrieveEntryDateTime(XElement entry)
        {
            DateTime result = DateTime.MinValue;
            try
            {
                result = DateTime.Parse(entry.Element(GainsLogKeyName.Timestamp.ToString()).Value);
            }
            catch (Exception ex)
            {
                _Logger.Error("Retrieve timestamp failed", ex);
            }
            return result;
        }

        /// <summary>
        /// Looks only at the first Data element and keeps it when its ChargeMode text equals
        /// "chargeModeType", ignoring case. FromValue and ToValue are copied as text; if either is
        /// absent, reading .Value throws and the entry is dropped.
        /// </summary>
        private PowerChargeModeEntry ConvertToPowerChargeModeEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            var data = datas.FirstOrDefault();
            XElement chargeMode = data.Element(GainsLogKeyName.ChargeMode.ToString());
            XElement fromValue = data.Element(GainsLogKeyName.FromValue.ToString());
            XElement toValue = data.Element(GainsLogKeyName.ToValue.ToString());

            if (string.Compare(chargeMode.Value, "chargeModeType", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return null;
            }

            PowerChargeModeEntry result = new PowerChargeModeEntry();
            result.Timestamp = timestamp;
            result.FromMode = fromValue.Value;
            result.ToMode = toValue.Value;

            return result;
        }

        /// <summary>
        /// Checks only the tag of the first Data element; the returned entry carries only the
        /// timestamp, and no value is read.
        /// </summary>
        private AdaptiveWorkloadOptimizationEntry ConvertToAdaptiveWorkloadOptimizationEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            var data = datas.FirstOrDefault();
            XElement workloadGains = data.Element(GainsLogKeyName.AdaptiveWorkloadOptimizationGains.ToString());

            if (string.Compare(workloadGains.Value, "activatedCount", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return null;
            }

            AdaptiveWorkloadOptimizationEntry result = new AdaptiveWorkloadOptimizationEntry();
            result.Timestamp = timestamp;

            return result;
        }

        /// <summary>
        /// Keeps the first Data element when its NetworkGains tag is "networkScore", ignoring case,
        /// and parses its Value as an int.
        /// </summary>
        private NetworkScoreEntry ConvertToNetworkScoreEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            var data = datas.FirstOrDefault();
            XElement networkGains = data.Element(GainsLogKeyName.NetworkGains.ToString());
            XElement value = data.Element(GainsLogKeyName.Value.ToString());

            if (string.Compare(networkGains.Value, "networkScore", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return null;
            }

            NetworkScoreEntry result = new NetworkScoreEntry();
            result.Timestamp = timestamp;
            result.NetworkScore = int.Parse(value.Value);

            return result;
        }

        /// <summary>
        /// Unlike the single-item converters, this one scans every Data element, with -1 meaning
        /// "not seen". Data items tagged dataPrioritizationCount with Value 4 and voiceModeCount
        /// with Value 2 give 4 and 2. If the voiceModeCount item is missing, VoiceModeCount stays
        /// -1 and null is returned. A later item with the same tag overwrites the earlier one, and
        /// other tags are ignored.
        /// </summary>
        private NetworkDailyEntry ConvertToNetworkDailyEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            NetworkDailyEntry result = new NetworkDailyEntry();
            result.Timestamp = timestamp;
            result.DataPrioritizationCount = -1;
            result.VoiceModeCount = -1;

            foreach (var data in datas)
            {
                XElement networkGains = data.Element(GainsLogKeyName.NetworkGains.ToString());
                XElement value = data.Element(GainsLogKeyName.Value.ToString());

                if (string.Compare(networkGains.Value, "dataPrioritizationCount", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    result.DataPrioritizationCount = int.Parse(value.Value);
                }
                else if (string.Compare(networkGains.Value, "voiceModeCount", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    result.VoiceModeCount = int.Parse(value.Value);
                }
            }

            // The check is for any negative value, so a stored negative count also leaves the
            // entry out.
            if (result.DataPrioritizationCount < 0 || result.VoiceModeCount < 0)
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Keeps the entry when the first Data's UpdTrigger is "WAL", ignoring case; the result has
        /// only the timestamp. The next two converters follow the same pattern for "OD" and "WAM".
        /// </summary>
        private UpdWalkAwayLockEntry ConvertToUpdWalkAwayLockEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            var data = datas.FirstOrDefault();
            XElement updGains = data.Element(GainsLogKeyName.UpdTrigger.ToString());

            if (string.Compare(updGains.Value, "WAL", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return null;
            }

            UpdWalkAwayLockEntry result = new UpdWalkAwayLockEntry();
            result.Timestamp = timestamp;

            return result;
        }

        private UpdOnlookerDetectedEntry ConvertToUpdOnlookerDetectedEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            var data = datas.FirstOrDefault();
            XElement updGains = data.Element(GainsLogKeyName.UpdTrigger.ToString());

            if (string.Compare(updGains.Value, "OD", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return null;
            }

            UpdOnlookerDetectedEntry result = new UpdOnlookerDetectedEntry();
            result.Timestamp = timestamp;

            return result;
        }

        private UpdWalkAwayMuteEntry ConvertToUpdWalkAwayMuteEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            var data = datas.FirstOrDefault();
            XElement updGains = data.Element(GainsLogKeyName.UpdTrigger.ToString());

            if (string.Compare(updGains.Value, "WAM", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return null;
            }

            UpdWalkAwayMuteEntry result = new UpdWalkAwayMuteEntry();
            result.Timestamp = timestamp;

            return result;
        }

        /// <summary>
        /// Requires the first Data's AudioGains tag to be "noiseFilteringMins" and reads Value as
        /// minutes with the invariant culture, so "45" becomes a 45-minute span and "0.5" one of 30
        /// seconds.
        /// </summary>
        private AudioEntry ConvertToAudioEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            var data = datas.FirstOrDefault();
            XElement audioGains = data.Element(GainsLogKeyName.AudioGains.ToString());
            XElement value = data.Element(GainsLogKeyName.Value.ToString());

            if (string.Compare(audioGains.Value, "noiseFilteringMins", StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                return null;
            }

            AudioEntry result = new AudioEntry();
            result.Timestamp = timestamp;
            result.NoiseFilteringTime = TimeSpan.FromMinutes(double.Parse(value.Value, System.Globalization.CultureInfo.InvariantCulture));

            return result;
        }

        /// <summary>
        /// Scans all Data elements as the network daily converter does, with -1 marking each of the
        /// four counts as unseen. All four tags must appear with non-negative integers, or null is
        /// returned; a repeated tag keeps its last value.
        /// </summary>
        private CollaborationEntry ConvertToCollaborationEntry(DateTime timestamp, IEnumerable<XElement> datas)
        {
            CollaborationEntry result = new CollaborationEntry();
            result.Timestamp = timestamp;
            result.MicphoneTapCount = -1;
            result.ScreenShareTapCount = -1;
            result.ChatTapCount = -1;
            result.CameraTapCount = -1;

            foreach (var data in datas)
            {
                XElement collaborationGains = data.Element(GainsLogKeyName.CollaborationGains.ToString());
                XElement value = data.Element(GainsLogKeyName.Value.ToString());

                if (string.Compare(collaborationGains.Value, "micphoneTapCount", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    result.MicphoneTapCount = int.Parse(value.Value);
                }
                else if (string.Compare(collaborationGains.Value, "screenShareTapCount", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    result.ScreenShareTapCount = int.Parse(value.Value);
                }
                else if (string.Compare(collaborationGains.Value, "chatTapCount", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    result.ChatTapCount = int.Parse(value.Value);
                }
                else if (string.Compare(collaborationGains.Value, "cameraTapCount", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    result.CameraTapCount = int.Parse(value.Value);
                }
            }

            // For example, Data items for microphone, screen share and chat taps with none for the
            // camera leave CameraTapCount at -1, so this entry is left out of the list.
            if (result.MicphoneTapCount < 0 || result.ScreenShareTapCount < 0 || result.ChatTapCount < 0 || result.CameraTapCount < 0)
            {
                return null;
            }

            return result;
        }
    }
}
