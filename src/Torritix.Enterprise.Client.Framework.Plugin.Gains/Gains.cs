/*
 * Records gain events from several features in per-feature XML files and turns them into summary
 * result items. SendGainsData routes an incoming entry by its concrete type to a shared static
 * writer, which is built on an aggregate collector and a reader of the cumulative gains file.
 * Select reads stored entries through SelectGainsDataEntry, filters them with a caller-supplied
 * serialized expression, and folds each feature's entries into one or two result items.
 * GetCumulativeGains instead returns the latest stored cumulative item per feature. OnStart binds
 * the persistent settings file, which GetInstallationDate uses to cache the install date read from
 * the registry.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Gains;
using Torritix.Enterprise.Client.Framework.Contract.Gains.Entry;
using Torritix.Enterprise.Client.Framework.Contract.Gains.ResultItem;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Microsoft.Win32;
using Serialize.Linq.Nodes;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Plugin.Gains
{
    /// <summary>
    /// Plugin exposing the gains API; all readers and writers are static, so every instance shares
    /// the same files and aggregation state.
    /// </summary>
    [PluginInfo("0DCB184E-1D2D-4DB6-BD0E-75597EB634A4", "Gains", Version = "1.0", Description = "Gains Plugin.")]
    public sealed class Gains : Plugin<Gains>, IGains
    {
        #region Const

        /// <summary>
        /// Maps each entry type to the XML file that holds it; the two network types share one file
        /// and the three Upd types share another, so the reader must still tell them apart by type
        /// within a file.
        /// </summary>
        private static readonly Dictionary<Type, string> _GainsFileName = new Dictionary<Type, string>
        {
            { typeof(PowerChargeModeEntry), "PowerGains.xml" },
            { typeof(AdaptiveWorkloadOptimizationEntry), "AdaptiveWorkloadOptimizationGains.xml" },
            { typeof(NetworkScoreEntry), "NetworkGains.xml" },
            { typeof(NetworkDailyEntry), "NetworkGains.xml" },
            { typeof(UpdWalkAwayLockEntry), "UPDGains.xml" },
            { typeof(UpdOnlookerDetectedEntry), "UPDGains.xml" },
            { typeof(UpdWalkAwayMuteEntry), "UPDGains.xml" },
            { typeof(AudioEntry), "AudioGains.xml" },
            { typeof(CollaborationEntry), "CollaborationGains.xml" }
        };
        /// <summary>
        /// Registry key and value holding the install date that GetInstallationDate parses as an
        /// eight-digit year-month-day string.
        /// </summary>
        private const string _TorritixOptimizerInstallationRegistryKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{1344E072-D68B-48FF-BD2A-C1CCCC511A50}";
        private const string _TorritixOptimizerInstallationRegistryValueName = "InstallDate";
        /// <summary>
        /// Setting name looked up through ISettings to get the live charge mode.
        /// </summary>
        private const string _ChargeModeSettingName = "IPowerManager.Settings.ChargeMode";

        /// <summary>
        /// Entry files and the cumulative file both sit in a Gains folder under the application's
        /// local data folder.
        /// </summary>
        private static readonly string _GainEntriesFolder = Path.Combine(ApplicationData.LocalFolder, "Gains");
        private static readonly string _CumulativeGainsFullPath = Path.Combine(_GainEntriesFolder, "CumulativeGains.xml");

        /// <summary>
        /// Construction order matters: the cumulative reader feeds the aggregate collector, which
        /// the entry writer then uses, so all written entries go through the same collector.
        /// </summary>
        private static readonly ICumulativeGainsReader _CumulativeGainsReader = new CumulativeGainsReader(_CumulativeGainsFullPath);
        private static readonly IAggregateCollector _AggregateCollector = new AggregateCollector(_CumulativeGainsReader);
        private static readonly IGainEntryWriter _GainEntryWriter = new GainEntryWriter(_AggregateCollector);
        private static readonly IGainEntryReader _GainEntryReader = new GainEntryReader(_GainEntriesFolder, _GainsFileName);
        /// <summary>
        /// Registry.GetValue returns null when the key is missing and the empty-string default when
        /// the value is missing, and both end up on the error path of GetInstallationDate.
        /// </summary>
        private readonly Func<object> _GetInstallDate = () => Registry.GetValue(_TorritixOptimizerInstallationRegistryKeyName, _TorritixOptimizerInstallationRegistryValueName, string.Empty);
        /// <summary>
        /// Unboxes the setting value straight to ChargingModes, so a stored value of another type
        /// throws an InvalidCastException to the caller.
        /// </summary>
        private readonly Func<IPluginCommandRouter, ChargingModes> _GetCurrentChargeMode =
            (commandRouter) => (ChargingModes)commandRouter.Get<ISettings>().GetValue(new SettingsName(_ChargeModeSettingName));
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Gains));

        #endregion

        [ExcludeFromCodeCoverage]
        public Gains(IAgent agent)
            : base(agent)
        { }

        #region Plugin Methods

        /// <summary>
        /// Binds PersistentSettings to its file before any call reads or writes the cached install
        /// date.
        /// </summary>
        protected override void OnStart()
        {
            ConfigurePersistentSettingsFile();
        }

        /// <summary>
        /// Returns the cached install date when one exists; otherwise it parses the registry value,
        /// caches it and returns it, or returns DateTime.MinValue on failure.
        /// </summary>
        public DateTime GetInstallationDate()
        {
            // DateTime.MinValue means nothing is cached yet; it is also the failure result, so a
            // failed read is retried on the next call.
            if (PersistentSettings.InstallationTime != DateTime.MinValue)
            {
                return PersistentSettings.InstallationTime;
            }

            // A registry value that is not a string, such as a DWORD, becomes null here and is
            // treated like a missing value.
            var installationDate = _GetInstallDate() as string;
            if (string.IsNullOrEmpty(installationDate))
            {
                _Logger.Error("Invalid DO InstallDate Key");
                return DateTime.MinValue;
            }

            // Only an exact eight-digit year-month-day string parses; separators or a time part
            // make it fail, and the value is not cached.
            if (!DateTime.TryParseExact(installationDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime resultDateTime))
            {
                _Logger.Error("Invalid DO InstallDate value");
                return DateTime.MinValue;
            }

            // The date is cached only after a successful parse, so later calls skip the registry.
            PersistentSettings.InstallationTime = resultDateTime;
            _Logger.Info($"DO Install/Update Date: {resultDateTime}");
            return resultDateTime;
        }

        /// <summary>
        /// Builds a list from the latest cumulative item of each feature type, leaving out any type
        /// with no stored item.
        /// </summary>
        public List<GainsResultItem> GetCumulativeGains()
        {
            List<GainsResultItem> cumulativeGains = new List<GainsResultItem>();

            // The stored charge mode may be stale, so it is replaced with the live setting; if
            // that lookup throws, nothing here catches it and the whole call fails.
            var powerResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(PowerResultItem)) as PowerResultItem;
            if (powerResultItem != null)
            {
                powerResultItem.CurrentMode = _GetCurrentChargeMode(CommandRouter).ToString();
                cumulativeGains.Add(powerResultItem);
            }

            // Items are added in a fixed order: power, Upd, audio, network, adaptive workload,
            // collaboration.
            var updResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(UpdResultItem)) as UpdResultItem;
            if (updResultItem != null)
            {
                cumulativeGains.Add(updResultItem);
            }

            var audioResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(AudioResultItem)) as AudioResultItem;
            if (audioResultItem != null)
            {
                cumulativeGains.Add(audioResultItem);
            }


            var networkResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(NetworkResultItem)) as NetworkResultItem;
            if (networkResultItem != null)
            {
                cumulativeGains.Add(networkResultItem);
            }

            var aWOResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(AdaptiveWorkloadOptimizationResultItem)) as AdaptiveWorkloadOptimizationResultItem;
            if (aWOResultItem != null)
            {
                cumulativeGains.Add(aWOResultItem);
            }
            var collaborationResultItem = _CumulativeGainsReader.GetLatestResultItem(typeof(CollaborationResultItem)) as CollaborationResultItem;
            if (collaborationResultItem != null)
            {
                cumulativeGains.Add(collaborationResultItem);
            }
            // The list is empty, not null, when no cumulative items exist.
            return cumulativeGains;
        }

        /// <summary>
        /// Hands a single entry to the writer according to its runtime type.
        /// </summary>
        public void SendGainsData(GainsDataEntry gainsData)
        {
            // Each case passes the entry with its concrete static type, so the Add call binds to
            // that type rather than to GainsDataEntry; the first matching case wins.
            switch (gainsData)
            {
                case PowerChargeModeEntry powerEntry:
                    _GainEntryWriter.Add(powerEntry);
                    break;

                case AdaptiveWorkloadOptimizationEntry aWOEntry:
                    _GainEntryWriter.Add(aWOEntry);
                    break;
                case NetworkScoreEntry networkScoreEntry:
                    _GainEntryWriter.Add(networkScoreEntry);
                    break;
                case NetworkDailyEntry networkDailyEntry:
                    _GainEntryWriter.Add(networkDailyEntry);
                    break;
                case UpdWalkAwayLockEntry walkAwayLockEntry:
                    _GainEntryWriter.Add(walkAwayLockEntry);
                    break;
                case UpdOnlookerDetectedEntry onlookerDetectedEntry:
                    _GainEntryWriter.Add(onlookerDetectedEntry);
                    break;
                case UpdWalkAwayMuteEntry walkAwayMuteEntry:
                    _GainEntryWriter.Add(walkAwayMuteEntry);
                    break;
                case AudioEntry audioEntry:
                    _GainEntryWriter.Add(audioEntry);
                    break;
                case CollaborationEntry collaborationEntry:
                    _GainEntryWriter.Add(collaborationEntry);
                    break;
                default:
                    // Discard all other types.
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Returns summary items computed from the stored entries that pass the filter, one feature
        /// family at a time.
        /// </summary>
        public List<GainsResultItem> Select(ExpressionNode filter)
        {
            var results = new List<GainsResultItem>();
            // Any exception from compiling the filter escapes here, since this call is outside the
            // try blocks.
            var entries = SelectGainsDataEntry(filter);
            // Each family is aggregated in its own try block, so one failing family is logged and
            // skipped while the others still contribute results.
            try
            {
                var powerEntries = entries.OfType<PowerChargeModeEntry>().ToList();
                // Unlike the other families, power always adds a PowerResultItem, even when no
                // power entries matched.
                results.AddRange(AggregatePowerChargeModeEntry(powerEntries));
            }
            catch (Exception e)
            {
                _Logger.Error("Get power gains result failed", e);
            }
            try
            {
                var aWOEntries = entries.OfType<AdaptiveWorkloadOptimizationEntry>().ToList();
                results.AddRange(AggregateAdaptiveWorkloadOptimizationEntry(aWOEntries));
            }
            catch (Exception e)
            {
                _Logger.Error("Get adaptive workload optimization gains result failed", e);
            }
            try
            {
                var networkScoreEntries = entries.OfType<NetworkScoreEntry>().ToList();
                var networkDailyEntries = entries.OfType<NetworkDailyEntry>().ToList();
                results.AddRange(AggregateNetworkEntry(networkScoreEntries, networkDailyEntries));
            }
            catch (Exception e)
            {
                _Logger.Error("Get network gains result failed", e);
            }

            try
            {
                var walkAwayLockEntries = entries.OfType<UpdWalkAwayLockEntry>().ToList();
                var onlookerDetectedEntries = entries.OfType<UpdOnlookerDetectedEntry>().ToList();
                var walkAwayMuteEntries = entries.OfType<UpdWalkAwayMuteEntry>().ToList();
                results.AddRange(AggregateUpdEntry(walkAwayLockEntries, onlookerDetectedEntries, walkAwayMuteEntries));
            }
            catch (Exception e)
            {
                _Logger.Error("Get upd gains result failed", e);
            }

            try
            {
                var audioEntries = entries.OfType<AudioEntry>().ToList();
                results.AddRange(AggregateAudioEntry(audioEntries));
            }
            catch (Exception e)
            {
                _Logger.Error("Get audio gains result failed", e);
            }

            try
            {
                var collaborationEntries = entries.OfType<CollaborationEntry>().ToList();
                results.AddRange(AggregateCollaborationEntry(collaborationEntries));
            }
            catch (Exception e)
            {
                _Logger.Error("Get collaboration gains result failed", e);
            }

            return results;
        }


        /// <summary>
        /// Reads every stored entry type, keeps the ones the filter accepts, and returns them
        /// grouped by family in a fixed order.
        /// </summary>
        public List<GainsDataEntry> SelectGainsDataEntry(ExpressionNode filter)
        {
            List<GainsDataEntry> entries = new List<GainsDataEntry>();

            // The serialized expression is turned into a delegate once and reused for every entry
            // type.
            Func<GainsDataEntry, bool> gainsDataEntryFilter = filter.ToExpression<Func<GainsDataEntry, bool>>().Compile();


            // A read failure is logged per family; within the network and Upd blocks, entry types
            // read before the failure stay in the result while the later ones are lost.
            try
            {
                var powerEntries = _GainEntryReader
                    .GetGainEntries(typeof(PowerChargeModeEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<PowerChargeModeEntry>()
                    .ToList();
                entries.AddRange(powerEntries);
            }
            catch (Exception e)
            {
                _Logger.Error("Get power gains failed", e);
            }

            try
            {
                var aWOEntries = _GainEntryReader
                    .GetGainEntries(typeof(AdaptiveWorkloadOptimizationEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<AdaptiveWorkloadOptimizationEntry>()
                    .ToList();
                entries.AddRange(aWOEntries);
            }
            catch (Exception e)
            {
                _Logger.Error("Get adaptive workload optimization gains failed", e);
            }

            try
            {
                var networkScoreEntries = _GainEntryReader
                    .GetGainEntries(typeof(NetworkScoreEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<NetworkScoreEntry>()
                    .ToList();
                entries.AddRange(networkScoreEntries);
                // The daily entries come from the same network file as the score entries, but they
                // are read separately by type.
                var networkDailyEntries = _GainEntryReader
                    .GetGainEntries(typeof(NetworkDailyEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<NetworkDailyEntry>()
                    .ToList();
                entries.AddRange(networkDailyEntries);
            }
            catch (Exception e)
            {
                _Logger.Error("Get network gains failed", e);
            }

            try
            {
                var walkAwayLockEntries = _GainEntryReader
                    .GetGainEntries(typeof(UpdWalkAwayLockEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<UpdWalkAwayLockEntry>()
                    .ToList();
                entries.AddRange(walkAwayLockEntries);
                var onlookerDetectedEntries = _GainEntryReader
                    .GetGainEntries(typeof(UpdOnlookerDetectedEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<UpdOnlookerDetectedEntry>()
                    .ToList();
                entries.AddRange(onlookerDetectedEntries);
                var walkAwayMuteEntries = _GainEntryReader
                    .GetGainEntries(typeof(UpdWalkAwayMuteEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<UpdWalkAwayMuteEntry>()
                    .ToList();
                entries.AddRange(walkAwayMuteEntries);
            }
            catch (Exception e)
            {
                _Logger.Error("Get upd gains failed", e);
            }
            try
            {
                var audioEntries = _GainEntryReader
                    .GetGainEntries(typeof(AudioEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<AudioEntry>()
                    .ToList();
                entries.AddRange(audioEntries);
            }
            catch (Exception e)
            {
                _Logger.Error("Get audio gains failed", e);
            }
            try
            {
                var collaborationEntries = _GainEntryReader
                    .GetGainEntries(typeof(CollaborationEntry))
                    .Where(gainsDataEntryFilter)
                    .OfType<CollaborationEntry>()
                    .ToList();
                entries.AddRange(collaborationEntries);
            }
            catch (Exception e)
            {
                _Logger.Error("Get collaboration gains failed", e);
            }
            return entries;
        }
        #region Private Methods
        /// <summary>
        /// Returns the later of two times; on a tie it returns b, which is the same value.
        /// </summary>
        private DateTime MaxOfDateTime(DateTime a, DateTime b)
        {
            return a > b ? a : b;
        }
        /// <summary>
        /// Produces a PowerResultItem with the change count and live charge mode, plus a
        /// PowerSwitchedResultItem describing the latest switch when any entries exist.
        /// </summary>
        private List<GainsResultItem> AggregatePowerChargeModeEntry(List<PowerChargeModeEntry> entries)
        {
            List<GainsResultItem> results = new List<GainsResultItem>();
            // Count is never negative, so this block always runs, and the power item is produced
            // even for an empty list.
            if (entries.Count >= 0)
            {
                var chargingMode = _GetCurrentChargeMode(CommandRouter);
                // With no entries, the creation time is the current local time and
                // ChargeModeChange is 0; with three entries, ChargeModeChange is 3 and the time is
                // their latest timestamp.
                var maxPowerDateTime = entries.Count == 0 ? DateTime.Now : entries.Select(e => e.Timestamp).Max();
                var powerResultItem = new PowerResultItem
                {
                    CreationTime = maxPowerDateTime,
                    ChargeModeChange = entries.Count,
                    CurrentMode = chargingMode.ToString()
                };
                results.Add(powerResultItem);

                if (entries.Count > 0)
                {
                    // The maximum came from this same list, so a match always exists; if several
                    // entries share that timestamp, the first one in list order supplies FromMode
                    // and ToMode.
                    var lastPowerChargeModeEntry = entries.Where(p => p.Timestamp == maxPowerDateTime).FirstOrDefault();

                    var powerSwitchedResultItem = new PowerSwitchedResultItem
                    {
                        CreationTime = maxPowerDateTime,
                        FromMode = lastPowerChargeModeEntry.FromMode,
                        ToMode = lastPowerChargeModeEntry.ToMode,
                    };
                    results.Add(powerSwitchedResultItem);
                }
            }

            return results;
        }

        /// <summary>
        /// Yields one item holding the latest timestamp and the number of activations, or nothing
        /// for an empty list.
        /// </summary>
        private List<GainsResultItem> AggregateAdaptiveWorkloadOptimizationEntry(List<AdaptiveWorkloadOptimizationEntry> entries)
        {
            List<GainsResultItem> results = new List<GainsResultItem>();
            if (entries.Count > 0)
            {
                var adaptiveWorkloadOptimizationResultItem = new AdaptiveWorkloadOptimizationResultItem
                {
                    CreationTime = entries.Select(e => e.Timestamp).Max(),
                    ActivatedCount = entries.Count,
                };
                results.Add(adaptiveWorkloadOptimizationResultItem);
            }
            return results;
        }

        /// <summary>
        /// Combines score and daily entries into one network item when either list has entries.
        /// </summary>
        private List<GainsResultItem> AggregateNetworkEntry(List<NetworkScoreEntry> scoreEntries, List<NetworkDailyEntry> dailyEntries)
        {
            List<GainsResultItem> results = new List<GainsResultItem>();
            if (scoreEntries.Count > 0 || dailyEntries.Count > 0)
            {
                // DateTime.MinValue stands in for an empty side, so MaxOfDateTime picks the other
                // side's latest time.
                DateTime maxDateTimeScoreDataEntry = DateTime.MinValue;
                DateTime maxDateTimeDailyDataEntry = DateTime.MinValue;
                if (scoreEntries.Count > 0)
                {
                    maxDateTimeScoreDataEntry = scoreEntries.Select(e => e.Timestamp).Max();
                }
                if (dailyEntries.Count > 0)
                {
                    maxDateTimeDailyDataEntry = dailyEntries.Select(e => e.Timestamp).Max();
                }

                var networkResultItem = new NetworkResultItem
                {
                    CreationTime = MaxOfDateTime(maxDateTimeScoreDataEntry, maxDateTimeDailyDataEntry),
                    NetworkScoreCount = scoreEntries.Count,
                    NetworkScore = scoreEntries.Count == 0 ? 0 : Convert.ToInt32(Math.Round(scoreEntries.Select(s => s.NetworkScore).Average(), 0)),
                    DataPrioritizationCount = dailyEntries.Select(d => d.DataPrioritizationCount).Sum(),
                    VoiceModeCount = dailyEntries.Select(d => d.VoiceModeCount).Sum(),
                };
                results.Add(networkResultItem);
            }

            return results;
        }

        /// <summary>
        /// Counts walk-away lock, onlooker and walk-away mute triggers and stamps the summary with
        /// the latest time among the three lists.
        /// </summary>
        private List<GainsResultItem> AggregateUpdEntry(List<UpdWalkAwayLockEntry> walEntries, List<UpdOnlookerDetectedEntry> odEntries, List<UpdWalkAwayMuteEntry> wamEntries)
        {
            List<GainsResultItem> results = new List<GainsResultItem>();
            // A summary is built only when walk-away lock, onlooker or walk-away mute entries exist.
            if (walEntries.Count > 0 || odEntries.Count > 0 || wamEntries.Count > 0)
            {
                DateTime maxDateTimeWalDataEntry = DateTime.MinValue;
                DateTime maxDateTimeODDataEntry = DateTime.MinValue;
                if (walEntries.Count > 0)
                {
                    maxDateTimeWalDataEntry = walEntries.Select(e => e.Timestamp).Max();
                }
                if (odEntries.Count > 0)
                {
                    maxDateTimeODDataEntry = odEntries.Select(e => e.Timestamp).Max();
                }

                var updResultItem = new UpdResultItem
                {
                    CreationTime = MaxOfDateTime(MaxOfDateTime(maxDateTimeWalDataEntry, maxDateTimeODDataEntry), wamEntries.Count > 0 ? wamEntries.Select(e => e.Timestamp).Max() : DateTime.MinValue),
                    WalkAwayLockTriggerredCount = walEntries.Count,
                    OnlookerDetectedTriggerredCount = odEntries.Count,
                    WalkAwayMuteTriggerredCount = wamEntries.Count,
                };
                results.Add(updResultItem);
            }
            return results;
        }
        /// <summary>
        /// Totals the noise filtering time of all audio entries into one item.
        /// </summary>
        private List<GainsResultItem> AggregateAudioEntry(List<AudioEntry> entries)
        {
            List<GainsResultItem> results = new List<GainsResultItem>();
            if (entries.Count > 0)
            {
                var audioResultItem = new AudioResultItem
                {
                    CreationTime = entries.Select(e => e.Timestamp).Max(),
                    SumOfNoiseFilteringTime = TimeSpan.FromMinutes(entries.Select(e => e.NoiseFilteringTime.TotalMinutes).Sum()),
                };
                results.Add(audioResultItem);
            }
            return results;
        }

        /// <summary>
        /// Sums each collaboration tap counter over all entries and derives their total.
        /// </summary>
        private List<GainsResultItem> AggregateCollaborationEntry(List<CollaborationEntry> entries)
        {
            List<GainsResultItem> results = new List<GainsResultItem>();
            if (entries.Count > 0)
            {
                var collaborationResultItem = new CollaborationResultItem
                {
                    CreationTime = entries.Select(e => e.Timestamp).Max(),
                    MicphoneTapCount = entries.Select(e => e.MicphoneTapCount).Sum(),
                    ScreenShareTapCount = entries.Select(e => e.ScreenShareTapCount).Sum(),
                    ChatTapCount = entries.Select(e => e.ChatTapCount).Sum(),
                    CameraTapCount = entries.Select(e => e.CameraTapCount).Sum()

                };
                // The total is computed after the four sums are set; tap counts of 2, 1, 0 and 3
                // give 6.
                collaborationResultItem.TotalNumberOfCTPEvents = collaborationResultItem.MicphoneTapCount + collaborationResultItem.ScreenShareTapCount + collaborationResultItem.ChatTapCount + collaborationResultItem.CameraTapCount;
                results.Add(collaborationResultItem);
            }
            return results;
        }
        #endregion

        #region Private
        /// <summary>
        /// Configures the settings file; if that throws, it deletes the file and configures it once
        /// more, and a second failure propagates to OnStart.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal static void ConfigurePersistentSettingsFile()
        {
            try
            {
                ConfigureFile(false);
            }
            catch (Exception ex)
            {
                _Logger.Error("ConfigurePersistentSettingsFile: Exception: ", ex);
                // Deleting first lets a fresh file replace one that could not be loaded.
                ConfigureFile(true);
            }
        }

        /// <summary>
        /// Attaches PersistentSettings to Gains.cfg in local application data through an XML
        /// storage, optionally deleting the existing file first.
        /// </summary>
        [ExcludeFromCodeCoverage]
        internal static void ConfigureFile(bool deleteFile)
        {
            var configPath = ApplicationData.GetLocalPathName("Gains.cfg");

            // File.Delete does not throw when the file is already absent.
            if (deleteFile)
            {
                File.Delete(configPath);
            }

            var xmlFile = new XmlFileStorage(configPath);
            var selector = new FirstReadLastWriteSelector(new ConfigStorage[] { xmlFile });
            // Binds the PersistentSettings type to this single-storage selector, and the
            // persistent settings then use Gains.cfg.
            ConfigManager.Configure(typeof(PersistentSettings), selector, true);
            _Logger.Info("Persistent settings file configured.");
        }
        #endregion
    }
}
