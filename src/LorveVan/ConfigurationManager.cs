/*
 * Keeps the application's settings up to date from a signed AppConfigSettings cab, either the one
 * in the install folder or one downloaded later. Initialize picks between the files already saved
 * in Current and the installed cab. LoadAppConfig checks the cab's signature, expands it, follows
 * IndexConfig.xml to a version config and merges the default, line-of-business and platform
 * configs in rising priority. SaveAppConfig then writes each group to its own XML file in Current,
 * with Metadata.xml alongside. SetupAutoUpdate should run after Initialize; it registers scheduler
 * events whose expiry triggers StartDownloadAsync, whose Completed callback repeats the load and
 * save under the shared lock. Other members read policy, feature and install flags from the
 * registry.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Verification;
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Serialization;
using Shell32;

namespace LorveVan
{
    /// <summary>
    /// ConfigurationManager is used to:
    /// 1. At very beginning get configurations and apply settings from the installed cab file
    /// 2. Periodically download new AppConfigSettings in the cloud and keep the AppConfigSettings folder updated
    /// </summary>
    public static class ConfigurationManager
    {
        // file and folder name definition
        private const string ROOT_FOLDER = "AppConfig";
        /// <summary>
        /// Layout under the environment folder's AppConfig root: Temporary holds a copy of the cab
        /// while it is expanded, Extracted receives the expanded files, Downloads receives fetched
        /// cabs, and Current holds the saved per-group XML files plus Metadata.xml.
        /// </summary>
        private const string TEMP_FOLDER = "Temporary";
        private const string EXTRACTED_FOLDER = "Extracted";
        private const string DOWNLOADS_FOLDER = "Downloads";
        private const string CURRENT_FOLDER = "Current";
        private const string METADATA_XML = "Metadata.xml";
        private const string CORE_SETTINGS_XML = "CoreSettings.xml";
        private const string CAB_FILE_NAME = "AppConfigSettings.cab";
        /// <summary>
        /// Entry file read from Extracted; its ConfigMaps name the version config file to use for
        /// each app version.
        /// </summary>
        private const string INDEX_CONFIG_FILE_NAME = "IndexConfig.xml";
        private const string SCHEDULER_FILE_NAME = "Scheduler.dat";
        private const string CONFIG_EXTENSION = ".xml";
        private const string SCHEDULER_FOLDER = "Schedule";

        // default application configuration value
        private const string DEFAULT_CONFIG_FILE_UPDATE_INTERVAL_IN_DAYS = "14";

        // scheduler eventId
        private const int REGULAR_UPDATE_EVENT_ID = 1;
        /// <summary>
        /// Event 1 is the recurring update from SetupAutoUpdate and event 2 the retry from
        /// RegisterOneTimeUpdate; Scheduler_AutoUpdate filters only by app id, so either event
        /// starts a download.
        /// </summary>
        private const int ONE_TIME_UPDATE_EVENT_ID = 2;
        private const string CAB_URL = "https://updater.example/Optimizer/Production/AppConfig/AppConfigSettings.cab";

        /// <summary>
        /// These readonly fields are set once in the static constructor, before any member of the
        /// class runs.
        /// </summary>
        private static readonly string _InstallFolder;
        private static readonly string _EnvironmentFolder;
        private static readonly ILog _Logger;
        /// <summary>
        /// Signature check on a cab path; LoadAppConfig refuses to copy or expand a cab for which
        /// it returns false.
        /// </summary>
        private static readonly Func<string, bool> _IsTorritixSigned;

        /// <summary>
        /// Used by LoadVersionConfig to pick a ConfigMap; the AppVersion appSetting overrides it in
        /// the static constructor, and "1.0" stays when that setting is missing or empty.
        /// </summary>
        private static readonly string _AppVersion = "1.0";
        /// <summary>
        /// Filled from SystemSKUNumber by LoadModelAndBiosId; LoadPlatformConfig uses it as the
        /// property name to look up, and skips the platform config when it is null or empty.
        /// </summary>
        private static string _BiosId = string.Empty;
        /// <summary>
        /// Set once in the static constructor from the WMI model string; LoadLobConfig skips the
        /// line-of-business config while it is Unknown.
        /// </summary>
        private static SystemModel _Model = SystemModel.Unknown;

        /// <summary>
        /// The class's full type name serves as the scheduler app id, so registration, lookup and
        /// the event filter all match on the same string.
        /// </summary>
        private static readonly string _AppId;
        /// <summary>
        /// Never assigned anything but null, so scheduled downloads report progress only to
        /// ProgressChanged.
        /// </summary>
        private static readonly IProgress<IFileTransferOperation> _AutoUpdateProgressChangedHandler = null;
        /// <summary>
        /// In-memory copy of what is saved as Metadata.xml. Initialize may replace it with the
        /// saved one, and the Load*Config helpers write file names into it as they run, so its
        /// fields change even when a load later fails.
        /// </summary>
        private static Metadata _Metadata = new Metadata();

        /// <summary>
        /// Stays null until SetupAutoUpdate runs; until then RegisterOneTimeUpdate does nothing.
        /// </summary>
        private static IScheduler _Scheduler;
        /// <summary>
        /// Serializes Initialize with the Completed branch of ProgressChanged, so a download cannot
        /// rewrite Current or _Metadata while startup is reading them.
        /// </summary>
        private static readonly object _Locker = new object();

        private static readonly IPathValidator _PathValidator = new PathValidator();

        /// <summary>
        /// Opened writable once at type load; any missing level along the HKLM\Software path makes
        /// the key null instead of throwing.
        /// </summary>
        private static readonly RegistryKey _TorritixOptimizerRegistryKey = Registry.LocalMachine
                ?.OpenSubKey("Software", true)
                ?.OpenSubKey("Torritix", true)
                ?.OpenSubKey("TorritixOptimizer", true);

        /// <summary>
        /// Holds admin policy values named after ConfigPolicyType members; read by GetConfigPolicy
        /// and cleared by DeleteConfigPoligy.
        /// </summary>
        private static readonly RegistryKey _ConfigPolicyRegistryKey = Registry.LocalMachine
                ?.OpenSubKey("Software", true)
                ?.OpenSubKey("Torritix", true)
                ?.OpenSubKey("TorritixOptimizer", true)
                ?.OpenSubKey("ConfigPolicy", true);

        /// <summary>
        /// Holds per-feature values named after FeatureName members, plus IsDefaultMode.
        /// </summary>
        private static readonly RegistryKey _FeatureRegistryKey = Registry.LocalMachine
                ?.OpenSubKey("Software", true)
                ?.OpenSubKey("Torritix", true)
                ?.OpenSubKey("TorritixOptimizer", true)
                ?.OpenSubKey("Features", true);

        /// <summary>
        /// Maps a feature to the plugin names GetExclusionList excludes when that feature is set to
        /// False; Power lists three comma-separated plugins, which are split apart there.
        /// </summary>
        private static readonly Dictionary<SelectedFeature.FeatureName, string> _FeatureNamePluginMap = new Dictionary<SelectedFeature.FeatureName, string>()
        {
            {SelectedFeature.FeatureName.Analytics, "IAnalytics" },
            {SelectedFeature.FeatureName.Applications, "IAppPerformance" },
            {SelectedFeature.FeatureName.Audio, "IAudio" },
            {SelectedFeature.FeatureName.Network, "INetwork" },
            {SelectedFeature.FeatureName.Power, "IBatteryExtender,IDynamicCharge,ISystemPowerConfiguration" },
            {SelectedFeature.FeatureName.PresenceDetection, "IProximitySensor" },
            {SelectedFeature.FeatureName.Collaboration, "ICollaboration" }
        };

        /// <summary>
        /// Model ids that match this pattern (after the last space and uppercased) map by their
        /// first letter in ConvertModelID. The second-character check there only tells 'A' from the
        /// other allowed characters. For example, "Torritix DA12345" trims to "DA12345" and maps to
        /// TorritixPremiumLaptops.
        /// </summary>
        private static readonly string _ModelIdPattern = "^[CDEPQMFR][ABC012789][MRST0-9][0-9]{4}$";
        /// <summary>
        /// Comes either from a kept Metadata.xml or from IndexConfig.xml during the last
        /// LoadAppConfig.
        /// </summary>
        public static string ProductId => _Metadata.ProductId;

        public static SystemModel Model => _Model;

        /// <summary>
        /// The only path under the install folder; every other path sits under the environment
        /// folder and is recomputed on each access.
        /// </summary>
        private static string InstalledConfigPath => Path.Combine(_InstallFolder, ROOT_FOLDER, CAB_FILE_NAME);

        private static string TempConfigFolderPath => Path.Combine(_EnvironmentFolder, ROOT_FOLDER, TEMP_FOLDER);

        private static string TempConfigPath => Path.Combine(TempConfigFolderPath, CAB_FILE_NAME);

        private static string DownloadedConfigFolderPath => Path.Combine(_EnvironmentFolder, ROOT_FOLDER, DOWNLOADS_FOLDER);

        private static string DownloadedConfigPath => Path.Combine(DownloadedConfigFolderPath, CAB_FILE_NAME);

        private static string ExtractedFolderPath => Path.Combine(_EnvironmentFolder, ROOT_FOLDER, EXTRACTED_FOLDER);

        private static string CurrentFolderPath => Path.Combine(_EnvironmentFolder, ROOT_FOLDER, CURRENT_FOLDER);

        /// <summary>
        /// Creates a new manager on each call; StartDownloadAsync disposes it when its using block
        /// ends.
        /// </summary>
        private static Func<IFileTransferManager> GetFileTransferManager = () => FileTransferManagerFactory.GetTransferManager(_AppId);

        /// <summary>
        /// Events registered by other apps on the shared scheduler also raise EventExpired; only
        /// those carrying this class's app id pass.
        /// </summary>
        private static Func<SchedulerEventArgs, bool> IsEventAcceptable = (args) => string.Equals(args.ScheduledEvent.AppID, _AppId);

        static ConfigurationManager()
        {
            // Static fields with initializers are set before this body runs, so _Logger is ready
            // before LoadModelAndBiosId logs any failure.
            _InstallFolder =  ApplicationData.InstallFolder;
            _EnvironmentFolder = ApplicationData.EnvironmentFolder;
            _Logger = LogManager.GetLogger(typeof(ConfigurationManager));
            _IsTorritixSigned = VerificationProvider.IsTorritixSigned;
            _AppId = typeof(ConfigurationManager).FullName;

            // load app version from config
            string version = System.Configuration.ConfigurationManager.AppSettings.Get("AppVersion");
            // An empty or missing appSetting keeps the "1.0" default.
            if (!string.IsNullOrEmpty(version))
            {
                _AppVersion = version;
            }

            // The model and BIOS id are read once for the life of the process, so later cab loads
            // all use the same LOB and platform keys.
            LoadModelAndBiosId(ref _Model, ref _BiosId);

        }

        /// <summary>
        /// Initialize ConfigurationManager by ensuring current AppConfig from installer is applied
        /// </summary>
        public static void Initialize()
        {
            try
            {
                // Held for the whole decision and save so a completed download cannot interleave
                // its own save with this one.
                lock (_Locker)
                {
                    //1. update AppConfigSettings if installed AppConfigSettings is newer
                    Directory.CreateDirectory(CurrentFolderPath);
                    // A null result, or metadata without a checksum or timestamp, falls through to
                    // reapplying the installed cab.
                    Metadata appconfigMetadata = Xml.Deserialize<Metadata>(new FileInfo(Path.Combine(CurrentFolderPath, METADATA_XML)));
                    FileInfo installedConfigFile = new FileInfo(InstalledConfigPath);
                    // File times are 100-nanosecond ticks as a long, so later comparisons are
                    // plain integer compares; null means no installed cab exists.
                    long? installedTimestamp = installedConfigFile.Exists ? (long?) installedConfigFile.CreationTime.ToFileTime() : null;
                    // Current is kept only when it is newer than the installed cab. For example, a
                    // saved Timestamp of "133000000000000000" against an installed creation time
                    // of 132900000000000000 keeps Current, while an equal or larger installed time
                    // reapplies the cab.
                    if (appconfigMetadata != null &&
                        !string.IsNullOrEmpty(appconfigMetadata.Checksum) &&
                        appconfigMetadata.Timestamp != null &&
                        (installedTimestamp == null || Convert.ToInt64(appconfigMetadata.Timestamp) > installedTimestamp))
                    {
                        // Only the metadata is adopted; the group files already in Current are
                        // left as they are.
                        _Metadata = appconfigMetadata;
                    }
                    else
                    {
                        // On failure the out value still holds the DefaultConfig instance created
                        // at the start of LoadAppConfig, and that is what gets saved below.
                        if (!LoadAppConfig(InstalledConfigPath, out var appconfigConfig))
                        {
                            // During startup the scheduler is normally not set yet, so this retry
                            // registration has no effect until SetupAutoUpdate has run.
                            RegisterOneTimeUpdate();
                            _Logger.Error("Initialize: Failed to load AppConfigSettings.cab. Use hard-coded default config.");
                        }

                        // No checksum is set on this path, so the saved metadata keeps whatever
                        // Checksum _Metadata already held; the next start keeps Current only if
                        // that checksum is non-empty.
                        _Metadata.Timestamp = installedTimestamp?.ToString();
                        SaveAppConfig(appconfigConfig);
                    }

                    // Writes the registry value on every start, whichever branch supplied
                    // ProductId.
                    UpdateProductId(ProductId); // Needed for silent install scenario.
                }
            }
            catch(Exception e)
            {
                _Logger.Error("ConfigurationManager: Failed to initialize by installed config: AppConfigSettings.cab", e);
            }

        }

        /// <summary>
        /// Update ProductId in the registry
        /// </summary>
        private static void UpdateProductId(string productId)
        {
            try
            {
                // Any failure, including a null registry key, is only logged.
                RegistryHelper.SetRegKeyString(_TorritixOptimizerRegistryKey, "ProductId", productId);

            }
            catch(Exception e)
            {
                _Logger.Error("Failed to update productId.", e);
            }
        }

        public static void ConfigureSettingsFile()
        {
            try
            {
                // The settings store is Configuration.cfg under the application's local path;
                // failure to set it up is logged and otherwise ignored.
                XmlFileStorage localStore = new XmlFileStorage(ApplicationData.GetLocalPathName("Configuration.cfg"));
                ConfigManager.Configure(typeof(PersistentSettings), new FirstReadLastWriteSelector(localStore), true);
                _Logger.Info("ConfigureSettingsFile - Persistent settings file configured.");

            }
            catch (Exception e)
            {
                _Logger.Error("ConfigureSettingsFile: Failed to configure persistent settings file. Exception: ", e);
            }
 
        }

        /// <summary>
        /// Set up regular AppConfig update 
        /// </summary>
        /// <param name="scheduler"></param>
        public static void SetupAutoUpdate(IScheduler scheduler)
        {
            try
            {
                //subscribe ScheduledEvent and register regular app config update
                _Scheduler = scheduler;
                // The handler is attached before the event is registered, so an event that expires
                // right away is still handled.
                _Scheduler.EventExpired += Scheduler_AutoUpdate;

                //register auto update in scheduler: every CheckForConfigFileUpdateIntervalInDays days
                string interval = Xml.Deserialize<AppConfig>(new FileInfo(Path.Combine(CurrentFolderPath,CORE_SETTINGS_XML)))
                    ?.Groups?.FirstOrDefault(g => "CoreSettings".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))
                    ?.Properties?.FirstOrDefault(p => "CheckForConfigFileUpdateIntervalInDays".Equals(p?.Name, StringComparison.OrdinalIgnoreCase))
                    ?.Value?.Text ?? DEFAULT_CONFIG_FILE_UPDATE_INTERVAL_IN_DAYS;
                // The interval comes from Current\CoreSettings.xml, which SaveAppConfig writes
                // from the group named CoreSettings; it falls back to 14 days. A non-numeric value
                // makes Convert.ToInt32 throw, so nothing is registered and the failure is only
                // logged. An existing event 1 is never re-registered, so a changed interval does
                // not reach an event that is already scheduled.
                if (!_Scheduler.GetEvents(_AppId).Any(e => e.EventID == (EventID)REGULAR_UPDATE_EVENT_ID))
                {
                    // The daily time of the recurring event is the clock time one hour after
                    // setup; for example, setup at 09:30 runs every N days at 10:30.
                    _Scheduler.RegisterEveryNumberOfDaysEvent(_AppId, (EventID)REGULAR_UPDATE_EVENT_ID, Convert.ToInt32(interval), DateTime.Now.AddHours(1).TimeOfDay);
                }
            }
            catch (Exception e)
            {
                _Logger.Error("ConfigurationManager: Failed to setup regular update in scheduler", e);
            }
            
        }

        /// <summary>
        /// Get the registry value for config policy. Return defaultValue if not found.
        /// </summary>
        /// <param name="configPolicy">The name of config policy registry value.</param>
        /// <param name="defaultValue">The default value of the config policy.</param>
        /// <returns>The value of the specified policy.</returns>
        public static ConfigPolicy.ConfigPolicyValue GetConfigPolicy(ConfigPolicy.ConfigPolicyType configPolicy, ConfigPolicy.ConfigPolicyValue defaultValue = ConfigPolicy.ConfigPolicyValue.NotFound)
        {
            try
            {
                // Reads the value named after the enum member and parses it ignoring case, so
                // "true" or "TRUE" gives True. A missing value yields the empty string, which
                // fails to parse and returns defaultValue; exceptions also return defaultValue.
                return Enum.TryParse<ConfigPolicy.ConfigPolicyValue>(RegistryHelper.GetRegKeyString(_ConfigPolicyRegistryKey, Enum.GetName(typeof(ConfigPolicy.ConfigPolicyType), configPolicy), string.Empty), true, out ConfigPolicy.ConfigPolicyValue val) ? val : defaultValue;
            }
            catch (Exception e)
            {
                _Logger.Error($"Failed to get config policy {Enum.GetName(typeof(ConfigPolicy.ConfigPolicyType), configPolicy)}, return default value {defaultValue}", e);
                return defaultValue;
            }
        }

        public static SelectedFeature.FeatureValue GetSelectedFeature(SelectedFeature.FeatureName featureName, SelectedFeature.FeatureValue defaultValue = SelectedFeature.FeatureValue.NotFound)
        {
            try
            {
                // Same scheme as GetConfigPolicy applied to the Features key: the value is named
                // after the FeatureName member, parsed ignoring case, and falls back to
                // defaultValue.
                return Enum.TryParse<SelectedFeature.FeatureValue>(RegistryHelper.GetRegKeyString(_FeatureRegistryKey, Enum.GetName(typeof(SelectedFeature.FeatureName), featureName), string.Empty), true, out SelectedFeature.FeatureValue val) ? val : defaultValue;
            }
            catch (Exception e)
            {
                _Logger.Error($"Failed to get feature selection for {Enum.GetName(typeof(SelectedFeature.FeatureName), featureName)}, return default value {defaultValue}", e);
                return defaultValue;
            }
        }

        public static bool IsDefaultInstallType()
        {
            // A missing value reads as "true" and returns true, but a present value that
            // bool.TryParse rejects, such as "yes", leaves result false.
            bool.TryParse(RegistryHelper.GetRegKeyString(_FeatureRegistryKey, "IsDefaultMode", "true"), out bool result);
            return result;

        }

        /// <summary>
        /// Return whether the install my is silent.
        /// </summary>
        /// <returns></returns>
        public static bool IsSilentInstall()
        {
            try
            {
                // Convert.ToBoolean accepts only "True" or "False" in any case; anything else
                // throws, and the catch turns that into false.
                return Convert.ToBoolean(RegistryHelper.GetRegKeyString(_TorritixOptimizerRegistryKey, "SilentInstall", Boolean.FalseString));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Return whether the install my is factory.
        /// </summary>
        /// <returns></returns>
        public static bool IsFactory()
        {
            try
            {
                // Same parse as IsSilentInstall, applied to the Factory value.
                return Convert.ToBoolean(RegistryHelper.GetRegKeyString(_TorritixOptimizerRegistryKey, "Factory", Boolean.FalseString));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Delete Factory registry value for true.
        /// </summary>
        public static void DeleteFactoryConfig()
        {
            // A missing key or value is ignored; the false argument keeps DeleteValue from
            // throwing when the value is absent.
            _TorritixOptimizerRegistryKey?.DeleteValue("Factory", false);
        }
    
        /// <summary>
        /// Gets the installed date time
        /// </summary>
        /// <returns>installed date, null or empty if not found</returns>
        public static string GetInstallDateTime()
        {
            try
            {
                // Returns the raw registry string with no date parsing, empty when the value is
                // missing and null only on exceptions.
                return RegistryHelper.GetRegKeyString(_TorritixOptimizerRegistryKey, "InstallDateTime", String.Empty);
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to get install date time.", e);
                return null;
            }
        }

        /// <summary>
        /// Gets the update date time
        /// </summary>
        /// <returns>update date, null or empty if not found</returns>
        public static string GetUpdateDateTime()
        {
            try
            {
                // Same contract as GetInstallDateTime, applied to the UpdateDateTime value.
                return RegistryHelper.GetRegKeyString(_TorritixOptimizerRegistryKey, "UpdateDateTime", String.Empty);
            }
            catch (Exception e)
            {
                _Logger.Error("Failed to get update date time.", e);
                return null;
            }
        }

        /// <summary>
        /// Gets if the user agrees to DPM uninstallation
        /// </summary>
        /// <returns>whether the user agrees to DPM uninstallation</returns>
        public static bool GetDPMUninstallationUserConsent()
        {
            try
            {
                // Any value other than a case-insensitive "True" or "False" throws inside
                // Convert.ToBoolean and yields false.
                return Convert.ToBoolean(RegistryHelper.GetRegKeyString(_TorritixOptimizerRegistryKey, "DPMUninstallationUserConsent", Boolean.FalseString));
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Return a list of exclusion plugins according to the ConfigPolicy registry values set by the admin.
        /// </summary>
        /// <returns></returns>
        public static List<string> GetExclusionList()
        {
            // A set, so a plugin excluded both by headless mode and by a feature value, such as
            // IAudio, appears once.
            var exclusionSet = new HashSet<string>();

            // headless mode
            if (GetConfigPolicy(ConfigPolicy.ConfigPolicyType.HeadlessMode) == ConfigPolicy.ConfigPolicyValue.True)
            {
                // Headless mode excludes these four plugins whatever the per-feature values say.
                exclusionSet.Add("IProximitySensor");
                exclusionSet.Add("IAudio");
                exclusionSet.Add("IAnalytics");
                exclusionSet.Add("ICollaboration"); 
            }

            // feature
            foreach (SelectedFeature.FeatureName feature in Enum.GetValues(typeof(SelectedFeature.FeatureName)))
            {
                // Only an explicit False excludes a feature; NotFound, True or an unparsable value
                // leaves its plugins in. For example, Power=False adds IBatteryExtender,
                // IDynamicCharge and ISystemPowerConfiguration.
                if (GetSelectedFeature(feature) == SelectedFeature.FeatureValue.False && _FeatureNamePluginMap.ContainsKey(feature))
                {
                    foreach (string plugin in _FeatureNamePluginMap[feature].Split(','))
                    {
                        exclusionSet.Add(plugin);
                    }
                }
            }

            // Logs only when something is excluded.
            if(exclusionSet.Count != 0)
            {
                _Logger.Info($"GetExclusionList: {string.Join(", ", exclusionSet.ToArray())} excluded per policy");
            }

            // The list follows the hash set's enumeration order, not the order in which plugins
            // were added.
            return exclusionSet.ToList<string>();
        }

        public static void DeleteConfigPoligy(ConfigPolicy.ConfigPolicyType configPolicyType)
        {
            // Nothing to delete when the ConfigPolicy key could not be opened.
            if(_ConfigPolicyRegistryKey == null)
            {
                return;
            }
            // A value outside the enum gives a null name, which the check below skips.
            string configPolicyValue = EnumGetName(configPolicyType);
            if(!string.IsNullOrEmpty(configPolicyValue))
            {
                _ConfigPolicyRegistryKey.DeleteValue(configPolicyValue, false);
            }
        }

        private static string EnumGetName<T>(T value) where T : Enum
        {
            return Enum.GetName(typeof(T), value);
        }

        /// <summary>
        /// Load the AppConfig field of a specified cab file
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="config">output, the AppConfigSettings will be merged into this param. If return false, it will hold a default AppConfig which should be used</param>
        /// <returns></returns>
        private static bool LoadAppConfig(string filePath, out AppConfig config)
        {
            // Set before any check so every return path, including failures, hands the caller a
            // usable config.
            config = new DefaultConfig();
            try
            {
                if (!File.Exists(filePath))
                {
                    _Logger.Error("LoadAppConfig: Config AppConfigSettings.cab does not exist");
                    return false;
                }

                // check cab content integrity
                if (!_IsTorritixSigned(filePath))
                {
                    // An unsigned cab is rejected before it is copied or expanded.
                    _Logger.Error("LoadAppConfig: Config AppConfigSettings.cab is not properly signed");
                    return false;
                }

                // expand cab files
                Directory.CreateDirectory(TempConfigFolderPath);
                // The copy in Temporary is what gets expanded; the finally block removes Temporary
                // on every path.
                File.Copy(filePath, TempConfigPath, true);
                // Extraction replaces the whole Extracted folder, so files from an earlier cab do
                // not linger.
                if (!ExpandCabFileInStaThread(TempConfigPath, ExtractedFolderPath))
                {
                    return false;
                }

                // load Index Config
                IndexConfig indexConfig = LoadIndexConfig();
                // LoadIndexConfig also stores ProductId into _Metadata before this check.
                if (indexConfig == null)
                {
                    _Logger.Error("LoadAppConfig: Failed to load IndexConfig.xml");
                    return false;
                }

                // load version config ( default + lob specific + platform specific)
                AppConfig versionConfig = LoadVersionConfig(indexConfig);
                // Without a version config there is no way to find the default, LOB or platform
                // file names, so the load stops here.
                if (versionConfig == null)
                {
                    _Logger.Error("LoadAppConfig: Failed to load version config " + _Metadata.VersionConfig);
                    return false;
                }
               
                // Each of these three may return null; MergeConfigs skips a null source, so a
                // missing LOB or platform config simply leaves the earlier values in place.
                AppConfig defaultConfig = LoadDefaultConfig(versionConfig);
                AppConfig lobConfig = LoadLobConfig(versionConfig);
                AppConfig platformConfig = LoadPlatformConfig(versionConfig);


                // merge configs with corresponding priority
                MergeConfigs(config, defaultConfig);
                // The order sets priority: LOB values override defaults and platform values
                // override both. For example, a property set to "1" in the default and "2" in the
                // platform config ends as "2".
                MergeConfigs(config, lobConfig);
                MergeConfigs(config, platformConfig);

                return true;
            }
            catch (Exception e)
            {
                _Logger.Error("LoadAppConfig: Failed to load AppConfigSettings.cab", e);
                return false;
            }
            finally
            {
                // delete Temporary directory
                try
                {
                    // Cleanup failures are logged and never change the result already chosen.
                    if (Directory.Exists(TempConfigFolderPath))
                    {
                        Directory.Delete(TempConfigFolderPath, true);
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error("LoadAppConfig: Failed to delete Temporary folder", e);
                }
            }
        }



        /// <summary>
        /// Merge higher priority AppConfigSettings into lower priority AppConfigSettings
        /// </summary>
        /// <param name="target">The target AppConfigSettings, will be modified</param>
        /// <param name="source"></param>
        private static void MergeConfigs(AppConfig target, AppConfig source)
        {
            // A null source adds nothing and leaves ConfigVersion untouched.
            if (target == null || source == null)
            {
                return;
            }

            // Each merge overwrites ConfigVersion, so the result carries the version of the last
            // non-null source merged.
            target.ConfigVersion = source.ConfigVersion;
            if (target.Groups == null)
            {
                // When the target has no groups, it takes a new list holding the source's own
                // Group objects.
                target.Groups = new List<Group>(source.Groups);
                return;
            }

            foreach (Group group in source.Groups)
            {
                // skip group if group name is null or empty
                if (string.IsNullOrEmpty(group.Name))
                {
                    continue;
                }

                // Groups are matched by name ignoring case, so "CoreSettings" and "coresettings"
                // merge into one group.
                Group targetGroup = target.Groups.FirstOrDefault(g => group.Name.Equals(g.Name, StringComparison.OrdinalIgnoreCase));
                if(targetGroup == null)
                {
                    // A new group gets a new property list, but the Property objects in it are
                    // still the source's.
                    target.Groups.Add(new Group(group.Name,
                        group.Properties == null ? null : new List<Property>(group.Properties)));
                    continue;
                }

                if (targetGroup.Properties == null)
                {
                    // A target group without properties takes a copy of the source list; a source
                    // without properties leaves existing target properties untouched.
                    targetGroup.Properties = group.Properties == null ? null : new List<Property>(group.Properties);
                } 
                else if (group.Properties != null)
                {
                    // merge properties
                    foreach (Property property in group.Properties)
                    {
                        // skip property if its name is null or empty
                        if (string.IsNullOrEmpty(property.Name))
                        {
                            continue;
                        }

                        // Properties are also matched by name ignoring case.
                        Property targetProperty = targetGroup.Properties.FirstOrDefault(p => property.Name.Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                        if (targetProperty == null)
                        {
                            // New Value and ValueList objects are built so later merges that
                            // overwrite this property do not change the source config.
                            targetGroup.Properties.Add(new Property(property.Name,
                                property.Value == null ? null : new Value(property.Value.Text),
                                property.ValueList == null ? null : new ValueList(new List<Value>(property.ValueList.Values))));
                            continue;
                        }

                        // source overrides whatever current value is present
                        targetProperty.Value = property.Value == null ? null : new Value(property.Value.Text);
                        // The source replaces both Value and ValueList, so a source property with
                        // no Value clears the target's Value.
                        targetProperty.ValueList = property.ValueList == null ? null : new ValueList(new List<Value>(property.ValueList.Values));
                    }

                }
            }
        }

        /// <summary>
        /// Load index config from extracted AppConfig
        /// </summary>
        /// <returns>Index config. When fail, return null</returns>
        private static IndexConfig LoadIndexConfig()
        {
            try
            {
                // Any exception, including a missing file or a null result, returns null.
                IndexConfig indexConfig = Xml.Deserialize<IndexConfig>(new FileInfo(Path.Combine(ExtractedFolderPath, INDEX_CONFIG_FILE_NAME)));
                // The ProductId is recorded as soon as the index is read, even if the rest of the
                // load fails.
                _Metadata.ProductId = indexConfig.ProductId;
                return indexConfig;

            }
            catch
            {
                _Logger.Error("LoadIndexConfig: Failed to get Index Config");
                return null;
            }

        }

        /// <summary>
        /// Load app version config
        /// </summary>
        /// <param name="indexConfig"></param>
        /// <returns></returns>
        private static AppConfig LoadVersionConfig(IndexConfig indexConfig)
        {
            AppConfig appconfig = null;
            try
            {
                // Prefers the map whose AppVersion equals _AppVersion exactly, else the first map.
                // For example, with maps for "1.0" and "2.0" and _AppVersion "2.1", the "1.0"
                // map's text is used.
                _Metadata.VersionConfig = indexConfig.ConfigMaps.FirstOrDefault(c => c.AppVersion.Equals(_AppVersion))?.Text
                    ?? indexConfig.ConfigMaps.FirstOrDefault()?.Text;

                if (string.IsNullOrEmpty(_Metadata.VersionConfig))
                {
                    _Logger.Error("LoadVersionConfig: Failed to get config from any version in IndexConfig.xml");
                    return null;
                }

                // The map text plus ".xml" is resolved under Extracted and read only when the
                // validator accepts it; otherwise the method returns null.
                if (_PathValidator.ValidateExistedFilePath(ExtractedFolderPath,_Metadata.VersionConfig + CONFIG_EXTENSION, out string filePath, true))
                {
                    appconfig = Xml.Deserialize<AppConfig>(new FileInfo(filePath));
                }
                
            }
            catch
            {
                _Logger.Error("LoadVersionConfig: Failed to get version Config");
            }
            return appconfig;

        }

        /// <summary>
        /// Load default app config
        /// </summary>
        /// <param name="versionConfig"></param>
        /// <returns></returns>
        private static AppConfig LoadDefaultConfig(AppConfig versionConfig)
        {
            AppConfig appConfig = null;
            try
            {
                // The default config's file name comes from property Default in group
                // DefaultConfig of the version config, both matched ignoring case.
                _Metadata.DefaultConfig = versionConfig?.Groups?.FirstOrDefault(g => "DefaultConfig".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))?.Properties
                    ?.FirstOrDefault(p => "Default".Equals(p?.Name, StringComparison.OrdinalIgnoreCase))?.Value?.Text;

                // The logged name here is empty, since this branch runs only when no name was
                // found.
                if (string.IsNullOrEmpty(_Metadata.DefaultConfig))
                {
                    _Logger.Error("LoadDefaultConfig: Failed to load " + _Metadata.DefaultConfig + CONFIG_EXTENSION);
                    return null;
                }

                if (_PathValidator.ValidateExistedFilePath(ExtractedFolderPath, _Metadata.DefaultConfig + CONFIG_EXTENSION, out string filePath, true))
                {
                    appConfig = Xml.Deserialize<AppConfig>(new FileInfo(filePath));
                }
                
            }
            catch
            {
                _Logger.Error("LoadDefaultConfig: Failed to get default Config");
            }
            return appConfig;

        }

        /// <summary>
        /// Load lob specific app config from extracted AppConfigSettings
        /// </summary>
        /// <param name="versionConfig"></param>
        /// <returns></returns>
        private static AppConfig LoadLobConfig(AppConfig versionConfig)
        {
            AppConfig appConfig = null;
            try
            {
                // Without a known model there is no property name to look up.
                if (_Model == SystemModel.Unknown)
                {
                    _Logger.Error("LoadLobConfig: Failed to load Lob config due to unknown model");
                    return null;
                }

                // The LOB file name is the property in group ConfigByLOB named after the model's
                // enum name; no match is logged as info, not as an error.
                _Metadata.LobConfig = versionConfig.Groups?.FirstOrDefault(g => "ConfigByLOB".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))?.Properties
                    ?.FirstOrDefault(p => _Model.ToString().Equals(p?.Name, StringComparison.OrdinalIgnoreCase))?.Value?.Text;

                if (string.IsNullOrEmpty(_Metadata.LobConfig))
                {
                    _Logger.Info("LoadLobConfig: Failed to get lobConfig");
                    return null;
                }

                if (_PathValidator.ValidateExistedFilePath(ExtractedFolderPath, _Metadata.LobConfig + CONFIG_EXTENSION, out string filePath, true))
                {
                    appConfig = Xml.Deserialize<AppConfig>(new FileInfo(filePath));
                }
               
            }
            catch
            {
                _Logger.Error("LoadLobConfig: Failed to get lobConfig");
            }
            return appConfig;
        }

        /// <summary>
        /// Load platform specific app config from extracted AppConfigSettings
        /// </summary>
        /// <param name="versionConfig"></param>
        /// <returns></returns>
        private static AppConfig LoadPlatformConfig(AppConfig versionConfig)
        {
            AppConfig appConfig = null;
            try
            {
                // Without a BIOS id there is no property name to look up.
                if (string.IsNullOrEmpty(_BiosId))
                {
                    _Logger.Error("LoadPlatformConfig: Failed to load platform config due to null or empty BiosId");
                    return null;
                }

                // The platform file name is the property in group ConfigByPlatform named after the
                // BIOS id, matched ignoring case.
                _Metadata.PlatformConfig = versionConfig.Groups?.FirstOrDefault(g => "ConfigByPlatform".Equals(g?.Name, StringComparison.OrdinalIgnoreCase))?.Properties
                    ?.FirstOrDefault(p => _BiosId.Equals(p?.Name, StringComparison.OrdinalIgnoreCase))?.Value?.Text;

                if (string.IsNullOrEmpty(_Metadata.PlatformConfig))
                {
                    _Logger.Info("LoadPlatformConfig: Unknown platform: " + _BiosId);
                    return null;
                }

                if (_PathValidator.ValidateExistedFilePath(ExtractedFolderPath, _Metadata.PlatformConfig + CONFIG_EXTENSION, out string filePath, true))
                {
                    appConfig = Xml.Deserialize<AppConfig>(new FileInfo(filePath));
                }
               
            }
            catch
            {
                _Logger.Error("LoadPlatformConfig: Failed to get Platform Config");
            }
            return appConfig;
        }

        /// <summary>
        /// Convert model id to model name type.
        /// </summary>
        /// <param name="modelId">Model id from WMI.</param>
        /// <returns>Model type.</returns>
        internal static SystemModel ConvertModelID(string modelId)
        {
            // Null or empty input returns Unknown without touching the regex.
            if (string.IsNullOrEmpty(modelId))
            {
                return SystemModel.Unknown;
            }

            SystemModel model;

            try
            {
                int index = modelId.LastIndexOf(" ");
                // Only the last space-separated token is checked, uppercased. For example, "xyz
                // q2r1234" becomes "Q2R1234", which matches the pattern and maps to the pro
                // desktop value by its first letter.
                string trimmedId = index == -1 ? modelId.ToUpper() : modelId.Substring(index + 1).ToUpper();
                
                if (Regex.IsMatch(trimmedId, _ModelIdPattern))
                {
                    // The pattern admits only these eight first letters, so a match always lands
                    // on one of the named cases.
                    switch (trimmedId[0])
                    {
                        case 'C':
                            return SystemModel.TorritixChromebooks;
                        case 'D':
                            if (trimmedId[1] == 'A')
                            {
                                return SystemModel.TorritixPremiumLaptops;
                            }
                            return SystemModel.TorritixLaptops;
                        case 'E':
                            return SystemModel.TorritixDesktops;
                        case 'P':
                            return SystemModel.TorritixProLaptops;
                        case 'Q':
                            return SystemModel.TorritixProDesktops;
                        case 'M':
                            return SystemModel.TorritixProMaxLaptops;
                        case 'F':
                            return SystemModel.TorritixProMaxDesktops;
                        case 'R':
                            return SystemModel.TorritixProRuggedLaptops;
                        default:
                            return SystemModel.Unknown;
                    }
                }

                // Fallback for ids that do not match the pattern: the first enum name, in
                // Enum.GetNames order, found anywhere in the whole uppercased id wins.
                SystemModel tempModel = SystemModel.Unknown;
                foreach (string modelName in Enum.GetNames(typeof(SystemModel)))
                {
                    if (modelId.ToUpper().Contains(modelName.ToUpper()))
                    {
                        // Parsing a name taken from the enum itself succeeds, so tempModel becomes
                        // that member.
                        Enum.TryParse(modelName, true, out tempModel);

                        break;
                    }
                }

                model = tempModel;

            }
            catch (Exception e)
            {
                _Logger.Error("ConvertModelID: Failed. ModelID: " + modelId + " " + e.Message);
                model = SystemModel.Unknown;
            }
            return model;
        }

        /// <summary>
        /// Load system Model and BIOS id
        /// </summary>
        /// <param name="model">system model</param>
        /// <param name="biosId">system bios Id</param>
        private static void LoadModelAndBiosId(ref SystemModel model, ref string biosId)
        {
            try
            {
                // Queries WMI for the model string and SKU number; the SKU number becomes the BIOS
                // id.
                using (ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(new SelectQuery("Select Model, SystemSKUNumber from Win32_ComputerSystem")))
                {
                    foreach (ManagementBaseObject propData in moSearcher.Get())
                    {
                        // Each row overwrites both outputs, so with several rows the last one
                        // wins; with none, both keep their initial Unknown and empty values.
                        model = ConvertModelID((string)propData.GetPropertyValue("Model"));
                        biosId = (string)propData.GetPropertyValue("SystemSKUNumber");
                    }
                }
            }
            catch (Exception e)
            {
                // On failure both values stay as they were, which disables the LOB and platform
                // configs for this process.
                _Logger.Error("LoadModelAndBiosId: Failed to load LOB or BIOS ID. " + e.Message);
            }

        }

        /// <summary>
        /// Start a STA thread to expand an cab file by using Shell
        /// </summary>
        /// <param name="cabFile">cab full file name</param>
        /// <param name="destFolder">destination folder full name</param>
        /// <returns></returns>
        private static bool ExpandCabFileInStaThread(string cabFile, string destFolder)
        {
            bool expanded = false;
            try
            {
                // get absolute path
                cabFile = Path.IsPathRooted(cabFile) ? cabFile : Path.Combine(Directory.GetCurrentDirectory(), cabFile);
                // Relative paths are resolved against the current directory before they are handed
                // to the Shell, which is given absolute paths here.
                destFolder = Path.IsPathRooted(destFolder) ? destFolder : Path.Combine(Directory.GetCurrentDirectory(), destFolder);

                // The Shell COM object is created on a dedicated STA thread, and the result flag
                // is shared through the closure.
                Thread thread = new Thread(() =>
                {
                    try
                    {
                        if (Directory.Exists(destFolder))
                        {
                            // The destination is emptied first so only files from this cab remain.
                            Directory.Delete(destFolder, true);
                        }
                        Directory.CreateDirectory(destFolder);
                        Type shellType = Type.GetTypeFromCLSID(new Guid("13709620-C279-11CE-A49E-444553540000"));
                        Shell shell = (Shell)Activator.CreateInstance(shellType);
                        // Copies every item of the cab's Shell namespace into the destination
                        // folder, with the option bits passed as given.
                        shell.NameSpace(destFolder).CopyHere(shell.NameSpace(cabFile).Items(), 16 + 1024 + 4);
                        // Set only after CopyHere returns; any exception leaves it false.
                        expanded = true;
                    }
                    catch (Exception e)
                    {
                        _Logger.Error("ExpandCabFileInStaThread: Files cannot be extracted", e);
                    }
                });

                // The apartment state must be set before Start; Join then blocks the caller until
                // extraction ends, so the flag is final when read.
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                thread.Join();
                return expanded;
            }
            catch(Exception e)
            {
                _Logger.Error("ExpandCabFileInStaThread: Failed to start STA thread to expand AppConfigSettings.cab", e);
                return false;
            }
        }

        /// <summary>
        /// Save AppConfig and Metadata
        /// </summary>
        /// <param name="appConfig"></param>
        private static void SaveAppConfig(AppConfig appConfig)
        {
            try
            {
                // Files are written with an absolute path to Current, which Initialize has already
                // created.
                string savedFolder = Path.GetFullPath(CurrentFolderPath);

                // save configs
                foreach (Group group in appConfig.Groups)
                {
                    AppConfig config = new AppConfig
                    {
                        Groups = new List<Group>() { group }
                    };

                    // Each group goes to its own file named after the group, for example group
                    // CoreSettings to Current\CoreSettings.xml; files from groups missing in this
                    // config are not removed.
                    string fileName = group.Name + CONFIG_EXTENSION;
                    // A group name that is itself a rooted path is not written.
                    if (!Path.IsPathRooted(fileName))
                    {
                        Xml.Serialize(config, new FileInfo(Path.Combine(savedFolder, fileName)));
                    }

                }

                // save metadata
                _Metadata.ConfigVersion = appConfig.ConfigVersion;
                // Metadata is written after the group files, with the merged config's version
                // stamped on it.
                Xml.Serialize(_Metadata, new FileInfo(Path.Combine(savedFolder, METADATA_XML)));
            }
            catch (Exception e)
            {
                _Logger.Error("SaveAppConfig: Failed to update configuration", e);
            }

        }

        /// <summary>
        /// Convert Obviria FileTransfer to .NET Task
        /// </summary>
        /// <param name="cancellationToken">To cancel background task</param>
        /// <param name="progress">Progress to report downloading progress, option</param>
        /// <returns>result: will downloaded AppConfigSettings be applied</returns>
        public static async Task<bool> StartDownloadAsync(CancellationToken cancellationToken, IProgress<IFileTransferOperation> progress = null)
        {

            // Completed by the ProgressChanged event handler below, or by the cancellation
            // callback.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            // A default registration is safe to dispose in finally when no callback was
            // registered.
            CancellationTokenRegistration ctr = new CancellationTokenRegistration();
            try
            {
                // Returns before any folder or transfer is created, and without scheduling a
                // retry.
                if (cancellationToken.IsCancellationRequested)
                {
                    _Logger.Info("StartDownloadAsync: Task canceled");
                    return false;
                }

                // set up transfer event and cancellation
                Progress<IFileTransferOperation> asyncProcess = new Progress<IFileTransferOperation>(ProgressChanged);
                // Progress<T> calls the constructor callback, ProgressChanged, before this event,
                // so the cab is checked and saved before the task result is set. Completed gives
                // true even when ProgressChanged dropped the cab as unchanged or older.
                asyncProcess.ProgressChanged += (s, e) =>
                {
                    progress?.Report(e);

                    switch (e.TransferStatus)
                    {
                        case TransferOperationStatus.Canceled:
                            tcs.TrySetCanceled();
                            break;

                        case TransferOperationStatus.Failed:
                            tcs.TrySetResult(false);
                            break;

                        case TransferOperationStatus.Completed:
                            tcs.TrySetResult(true);
                            break;

                        case TransferOperationStatus.Running:
                        case TransferOperationStatus.Pending:
                        default:
                            break;
                    }
                };
                // Downloads is created for this transfer and removed in finally once the task has
                // finished.
                Directory.CreateDirectory(DownloadedConfigFolderPath);

                // download cab file
                Uri uri = new Uri(CAB_URL);
                using (IFileTransferManager fileTransferManager = GetFileTransferManager())
                {
                    IFileTransferOperation transfer = await fileTransferManager.CreateOperationAsync(uri, DownloadedConfigPath, asyncProcess).ConfigureAwait(false);
                    // The proxy for the download address is read from the default system proxy and
                    // set explicitly on the transfer.
                    transfer.Proxy = new System.Net.WebProxy(System.Net.WebRequest.DefaultWebProxy.GetProxy(uri)); // to evade the bug that async web request returns empty proxy setting
                    
                    // set up cancellation
                    if (cancellationToken.CanBeCanceled)
                    {
                        // Cancellation stops the transfer and cancels the task; the registration
                        // is disposed in finally.
                        ctr = cancellationToken.Register(() =>
                        {
                            _Logger.Info("StartDownloadAsync: Task canceled");
                            transfer.Cancel();
                            tcs.TrySetCanceled();
                        });
                    }

                    transfer.NoProgressTimeout = 0; //infinite
                    transfer.Start();
                    // Awaiting a canceled task throws, and the catch then sees the task canceled
                    // and skips the retry; an already-canceled task returns false directly.
                    return (tcs.Task.IsCanceled) ? false : await tcs.Task.ConfigureAwait(false);
                }

            }
            catch (Exception e)
            {
                // Only non-cancellation failures schedule a retry a day later.
                if (!tcs.Task.IsCanceled)
                {
                    RegisterOneTimeUpdate();
                }

                _Logger.Error("StartDownloadAsync: Failed to start downloading AppConfigSettings.cab " + e.StackTrace, e);
                return false;
            }
            finally
            {
                ctr.Dispose();
                try
                {
                    // The downloaded cab has already been processed by ProgressChanged when this
                    // runs, so removing Downloads loses nothing.
                    if (Directory.Exists(DownloadedConfigFolderPath))
                    {
                        Directory.Delete(DownloadedConfigFolderPath, true);
                    }
                }
                catch (Exception e)
                {
                    _Logger.Error("LoadAppConfig: Failed to delete Downloads folder", e);
                }
            }

        }

        /// <summary>
        /// Progress event handler for IFileTranfer
        /// </summary>
        /// <param name="transfer"></param>
        private static void ProgressChanged(IFileTransferOperation transfer)
        {
            // check Exception first since exception may occur in any event (not only FAILED event)
            if (transfer.Exception != null)
            {
                // An exception on any status schedules a retry and stops processing, even for a
                // Completed report.
                RegisterOneTimeUpdate();
                _Logger.Warn($"{nameof(ProgressChanged)}: Failed to download {CAB_FILE_NAME} {transfer.Exception}");
                return;
            }

            if (transfer.TransferStatus == TransferOperationStatus.Canceled)
            {
                _Logger.Info("ProgressChanged: Download was canceled. File AppConfigSettings.cab");
                return;
            }

            if (transfer.TransferStatus == TransferOperationStatus.Failed)
            {
                RegisterOneTimeUpdate();
                _Logger.Warn($"ProgressChanged: Failed to download AppConfigSettings.cab");
                return;
            }

            if (transfer.TransferStatus == TransferOperationStatus.Completed)
            {
                _Logger.Info("ProgressChanged: Successfully download AppConfigSettings.cab");
                try
                {
                    lock (_Locker)
                    {
                        //1. Do nothing and return if the local AppConfig.cab is same or newer
                        string cabSha256 = GetSha2HashString(DownloadedConfigPath);

                        // Compares the uppercase hex SHA-256 of the download with the saved
                        // checksum; an identical cab is neither reloaded nor saved.
                        if (cabSha256.Equals(_Metadata.Checksum))
                        { // no need for update
                            return;
                        }

                        // The local creation time of the downloaded file is its timestamp; an
                        // equal timestamp counts as not older and is applied.
                        long cabTimestamp = File.GetCreationTime(DownloadedConfigPath).ToFileTime();
                        if (_Metadata.Timestamp != null && cabTimestamp < Convert.ToInt64(_Metadata.Timestamp))
                        {// Older AppConfigSettings
                            _Logger.Info($"Downloaded config ({cabTimestamp}) is older than current config ({_Metadata.Timestamp}). Drop the downloaded config."); 
                            return;
                        }

                        //2. load AppConfigSettings and apply settings. register one-time update if loading fails
                        if (!LoadAppConfig(DownloadedConfigPath, out AppConfig appConfig))
                        {
                            // On a load failure the checksum and timestamp are not updated, so the
                            // next download of the same cab is tried again.
                            RegisterOneTimeUpdate();
                            _Logger.Error("ProgressChanged: Failed to load AppConfigSettings.cab");
                            return;
                        }

                        // save if completed
                        _Metadata.Checksum = cabSha256;
                        // Checksum and timestamp are stored only after a successful load, so
                        // SaveAppConfig writes them together with the new group files.
                        _Metadata.Timestamp = cabTimestamp.ToString();
                        SaveAppConfig(appConfig);
                    }
                }
                catch (Exception e)
                {
                    // Errors while hashing, loading or saving schedule a retry and cancel the
                    // transfer.
                    RegisterOneTimeUpdate();
                    _Logger.Error("ProgressChanged: Failed to load or save AppConfigSettings.cab", e);
                    transfer.Cancel();
                }
            }
        }

        /// <summary>
        /// Callback for auto update in the scheduler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private static void Scheduler_AutoUpdate(object sender, SchedulerEventArgs args)
        {
            // Both the recurring and the one-time event pass this filter, so a retry runs the same
            // download path.
            if (!IsEventAcceptable(args))
                return;

            // download config cab
            StartDownloadAsync(CancellationToken.None, _AutoUpdateProgressChangedHandler).ContinueWith(task =>
            {
                // A faulted task or a false result schedules a retry; RegisterOneTimeUpdate skips
                // registering when event 2 already exists, so overlapping failure paths leave a
                // single retry.
                if (task.IsFaulted || !task.Result)
                {
                    RegisterOneTimeUpdate();
                    _Logger.Warn($"{nameof(Scheduler_AutoUpdate)} Failed to update configurations {task.Exception}");
                    return;
                }

                // Reached only when the download returned true, which includes a completed
                // download that was skipped as unchanged.
                if (task.IsCompleted)
                {
                    _Logger.Info($"{nameof(Scheduler_AutoUpdate)} Successfully update configurations automatically");
                }
            });    
               }

        /// <summary>
        /// Register one time update in the scheduler for failure cases
        /// </summary>
        private static void RegisterOneTimeUpdate()
        {
            // Before SetupAutoUpdate there is no scheduler, so failures at that stage are only
            // logged.
            if (_Scheduler == null)
            {
                return;
            }

            // At most one pending retry exists at a time; an existing event 2 is left unchanged.
            if (!_Scheduler.GetEvents(_AppId).Any(e => e.EventID == (EventID)ONE_TIME_UPDATE_EVENT_ID))
            {
                // The retry fires one day after the failure.
                _Scheduler.RegisterOneTimeEvent(_AppId, (EventID)ONE_TIME_UPDATE_EVENT_ID, DateTime.Now.AddDays(1));
            }
        }

        /// <summary>
        /// Get SHA256 value string of the file
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string GetSha2HashString(string path)
        {
            string theSHA2HashString = string.Empty;
            using (var sha256 = new SHA256Cng())
            using (var fs = new StreamReader(path))
            {
                // The raw file bytes are hashed through the reader's base stream; BitConverter
                // gives "AB-01" for the bytes 0xAB 0x01 and removing the dashes leaves "AB01", so
                // a SHA-256 digest becomes 64 uppercase hex characters.
                theSHA2HashString = BitConverter.ToString(sha256.ComputeHash(fs.BaseStream)).Replace("-", "");
            }

            return theSHA2HashString;
        }

    }
}
