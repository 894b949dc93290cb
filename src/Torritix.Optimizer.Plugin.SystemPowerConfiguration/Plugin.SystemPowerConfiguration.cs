/*
 * Exposes battery, charging mode, advanced charge, peak shift and thermal mode control as a
 * plugin, passing reads and writes to an IPowerManagement service fetched from the command router
 * on each access. OnActivate starts a WMI watcher on a policy registry key. Unless DPM is
 * installed with a GPO lock, it then subscribes to settings and power slider events and, on a pool
 * thread, publishes setting metadata that describes what the hardware supports. External edits
 * pass through the ValueChanging and MetadataChanging handlers, which throw to reject changes that
 * fan failure, DPM GPO flags or dynamic charge and charging mode locks block; accepted changes are
 * pushed to clients through UsttEppMappingUtility. The public setters validate input, check the
 * same policies, compare against the current state to skip writes that change nothing, then write
 * and send per-day telemetry. PluginStateInfo is shared by activation, the registry handler and
 * the value-changed handler.
 */
using Torritix.Obviria.FrameworkCore.Storage;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Configuration;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Obviria.FrameworkCore;
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Common;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;
using Torritix.Enterprise.Client.Framework.Contract.Telemetry;
using Torritix.Enterprise.Client.Framework.Request;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Optimizer.Common;
using LorveVan;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace Torritix.Optimizer.Plugin.SystemPowerConfiguration
{
    [PluginInfo("E38C30D4-9E99-4958-B53F-88E0E35C6199", nameof(Plugin.SystemPowerConfiguration), Version = "1.0", Description = "System Power ConfigurationPlugin plugin that integrates with Torritix Optimizer.")]
    public sealed partial class SystemPowerConfiguration
                     : Plugin<SystemPowerConfiguration>, ISystemPowerConfiguration
    {
		/// <summary>
        /// Gets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(SystemPowerConfiguration));
        /// <summary>
        /// WQL prefix for registry tree change events under HKEY_LOCAL_MACHINE. It ends at
        /// "RootPath=" because OnActivate appends the quoted key path, with its backslashes
        /// doubled, to complete the query.
        /// </summary>
        const string Query = @"SELECT * FROM RegistryTreeChangeEvent WHERE Hive='HKEY_LOCAL_MACHINE' AND RootPath=";
       
        // monitor the GPO regestyr key watcher
        private ManagementEventWatcher _registryWatcher;
        /// <summary>
        /// Key path relative to HKEY_LOCAL_MACHINE, used to build the watcher query and to test for
        /// the key and create it. Both OnActivate and RegistryEventHandler create the key when it
        /// is absent, so the watcher always points at an existing key.
        /// </summary>
        const string _KeyQueryPath = @"SOFTWARE\Policies\Torritix";

        // Storing the persistent setting name.
        public const string PeakShiftStateSettingName = "PeakShiftState";
        /// <summary>
        /// These names are matched against e.Name.LastPart in every settings handler below, so
        /// renaming one changes which guards and notifications apply to that setting.
        /// ChargingModeSettingName and AdvancedChargeStateSettingName are also read back from
        /// PluginSettings.
        /// </summary>
        public const string PeakShiftBatteryThresholdSettingName = "PeakShiftBatteryThreshold";
        public const string ThermalModeSettingName = "ThermalMode";
        public const string SyncThermalModeAndWindowsPowerSliderName = "SyncThermalModeAndWindowsPowerSlider";
        public const string ChargingModeSettingName = "ChargingMode";
        public const string AdvancedChargeStateSettingName = "AdvancedChargeState";

        //Custom exception messages for when Local GPO is blocking this functionality
        public static readonly string FanFailureErrorMsg = "Thermal Management has been disabled due to critical fan failure.";
        public static readonly string AdvancedChargeErrorMsg = "Advanced Charge is not supported is this device.";
        /// <summary>
        /// The DPMGPO messages become the text of the Exception thrown by the changing handlers
        /// when DPM is installed and the matching GPO flag is set. The throw rejects the requested
        /// setting or metadata change.
        /// </summary>
        public static readonly string DPMGPOThermalModeErrorMsg = "Thermal Management is not available in Torritix Optimizer while Torritix Power Manager has a Global Policy in place.";
        public static readonly string DPMGPOPeakShiftErrorMsg = "Peak Shift is not available in Torritix Optimizer while Torritix Power Manager has a Global Policy in place.";
        public static readonly string DPMGPOChargingModeErrorMsg = "Charging Mode is not available in Torritix Optimizer while Torritix Power Manager has a Global Policy in place.";
        public static readonly string DPMGPOAdvancedChargeErrorMsg = "Advanced Charge is not available in Torritix Optimizer while Torritix Power Manager has a Global Policy in place.";

        /// <summary>
        /// Gets the power management.
        /// </summary>
        /// <value>
        /// The power management.
        /// </value>
        private IPowerManagement _Powermanagement => CommandRouter?.Get<IPowerManagement>();

        /// <summary>
        /// Gets the Toast.
        /// </summary>
        /// <value>
        /// The Toast.
        /// </value>
        private Contract.Toast.IToast _Toast => CommandRouter?.Get<Contract.Toast.IToast>();

        /// <summary>
        /// Gets a list of all battery slot information, sorted by BatteryNumber, or an empty list if the
        /// information is not available.  Most likely it will be exactly 1 battery, except
        /// for tower models.
        /// </summary>
        public IList<BatteryInformation> AllBatterySlots
        {
            // Re-queries the power management service on every read, so each caller gets a fresh
            // list rather than a cached one.
            get
            {
                // A null _Powermanagement, which can happen because the property uses ?., makes
                // the call throw NullReferenceException. That exception lands in the catch below,
                // like any driver failure, and the getter returns an empty list.
                try
                {
                    var allBatterySlots = _Powermanagement.GetAllBatteryInformation();
                    if (allBatterySlots != null)
                    {
                        // OrderBy sorts by BatteryNumber, so slots reported as numbers 2 and 1
                        // come back as [1, 2]. FirstActiveBatterySystemIndex and GetAllBatteryInfo
                        // rely on this order to pick and list batteries.
                        return allBatterySlots.OrderBy(x => x.BatteryNumber).ToList();
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Error("AllBatterySlots threw " + ex.Message, ex);
                }

                // The empty fallback lets callers use Count and FirstOrDefault without checking
                // for null. With no batteries, FirstActiveBatterySystemIndex becomes -1.
                return new List<BatteryInformation>();
            }
        }

        /// <summary>
        /// For a given battery (or an empty battery slot), determine if it should be considered active at all.
        /// </summary>
        /// <param name="battery"><see cref="BatteryInformation"/>For batteries, this comes from AllBatterySlots.  For empty battery slots, it can be constructed manually.</param>
        /// <returns>True if battery is active.</returns>
        private bool IsBatteryActive(BatteryInformation battery)
        {
            // A slot already flagged inactive is rejected without the more expensive health query.
            if (!battery.IsActive)
            {
                return false;
            }

            // An active slot still counts as inactive when the health query reports
            // GPOPolicyNotSupported or says no battery is installed. Both conditions must pass for
            // the result to be true.
            var batteryHealthInformation = _Powermanagement.GetBatteryHealthInformation(battery.SystemIndex);
            return (batteryHealthInformation.Error != ErrorEnum.GPOPolicyNotSupported )  && !batteryHealthInformation.FlagNoBatteryInstalled;
        }

        /// <summary>
        /// Get the first active battery system index if found
        /// </summary>
        /// <value>
        /// First battery slot index, or -1 if batteries not supported on this device
        /// </value>
        public int FirstActiveBatterySystemIndex => AllBatterySlots.FirstOrDefault(battery => IsBatteryActive(battery))?.SystemIndex ?? -1;

		/// <summary>
        /// Initializes a new instance of the <see cref="SystemPowerConfiguration" /> class.
		/// </summary>
		/// <param name="agent">The agent.</param>
		public SystemPowerConfiguration(IAgent agent)
			: base(agent)
		{
        }

		/// <summary>
		/// Creates the settings handler.
		/// This must be done because we need to check if DPM is installed to not support Toast Notification
		/// </summary>
		[ExcludeFromCodeCoverage]
		protected override SettingsRequestHandler[] CreateSettingsHandler() =>
			new SettingsRequestHandler[]
			{
			new StaticSettingsHandler<PersistentSettings>(true),
			new ProxySettingsHandler(ProxySettings.ProxySettingsItems),
			};

        /// <summary>
        /// Called when [activate].
		/// Initialize settings that responsible for saving plugin states and config values.
        /// </summary>
        protected override void OnActivate()
        {
            // Watcher setup has its own try, so a registry or WMI failure is only logged and the
            // policy check and subscriptions below still run.
            try
            {
                //Start watching for GPO changes
                if (_registryWatcher == null)
                {
                    // Ensure the key exists
                    if (!Registry.KeyExists(@"HKEY_LOCAL_MACHINE\" + _KeyQueryPath))
                    {
                        // The key is created before the watcher starts, so the query's RootPath
                        // names a key that exists.
                        Registry.CreateKey(@"HKEY_LOCAL_MACHINE\" + _KeyQueryPath);
                    }

                    // ensure double backslashes
                    string parsableQuery = Query + @"'" + _KeyQueryPath.Replace(@"\", @"\\") + @"'";

                    // Logs the finished query. Each single backslash in _KeyQueryPath appears
                    // doubled inside the quotes because WQL string literals need escaped
                    // backslashes.
                    _Logger.Info("OnActivate RegistryWatcher parsableQuery =" + parsableQuery);

                    // The watcher is created once. The null check above keeps a second OnActivate
                    // call from making another one while _registryWatcher is still set.
                    _registryWatcher = new ManagementEventWatcher(parsableQuery);
                    // The handler is attached before Start so that no event delivered right after
                    // Start is lost.
                    _registryWatcher.EventArrived += new EventArrivedEventHandler(RegistryEventHandler);
                    // Start delivers events asynchronously, so RegistryEventHandler runs on a WMI
                    // callback thread, not on the thread that called OnActivate.
                    _registryWatcher.Start();
                    // Logs success only after Start returns without throwing.
                    _Logger.Info("DPMGPO RegestryEvent watcher started");
                }
            }
            catch (Exception ex)
            {
                // Only the watcher setup failed at this point; activation goes on with the policy
                // check.
                _Logger.Error("OnActivate threw ", ex);
            }

            // When DPM is installed and GPO-locked, the plugin reports a soft dependency failure
            // and skips all subscriptions and metadata work. RegistryEventHandler re-evaluates the
            // same two flags later.
            if (DPMInfo.IsInstalled && DPMInfo.IsGPOLocked)
            {
                // Only the state is set on this path, so settings keep whatever metadata they
                // already had.
                PluginStateInfo = Contract.Common.PluginStateInfo.SoftDependencyFailure(DependencyFailCode.FailToComeUpSoftDependGPOLocking);
            }
            else
            {
                // Each handler is removed before it is added, so repeated activation leaves
                // exactly one subscription per event and no handler runs twice.
                PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
                PluginSettings.ValueChanging += PluginSettings_ValueChanging;
                PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
                PluginSettings.ValueChanged += PluginSettings_ValueChanged;
                PluginSettings.MetadataChanging -= PluginSettings_MetadataChanging;
                PluginSettings.MetadataChanging += PluginSettings_MetadataChanging;
                PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;
                PluginSettings.MetadataChanged += PluginSettings_MetadataChanged;
                try
                {
                    // The power slider subscription has its own try: when the notification source
                    // cannot be reached, the settings handlers stay attached and only the slider
                    // sync is lost.
                    PowerSaver.EventOccurred -= PowerSaver_EventOccurred;
                    PowerSaver.EventOccurred += PowerSaver_EventOccurred;
                }
                catch (Exception ex)
                {
                    // Windows' power mode notifications (powrprof) are missing: no power slider to follow.
                    _Logger.Error("OnActivate: power mode notifications unavailable ", ex);
                }

                //The first call can take a long time after boot (4-7 seconds), so call it asynchronously
                _ = Task.Run(() =>
                {
                    // Runs on a pool thread, so OnActivate returns before metadata is published.
                    // Every flag starts as unsupported, so a failed query leaves the feature
                    // marked as needing a restart.
                    bool peakShiftSupported = false;

                    try
                    {
                        // This query can throw, for example when _Powermanagement is null; the
                        // catch keeps peakShiftSupported false.
                        var peakShift = _Powermanagement.GetPeakShiftInformation();
                        // Peak shift counts as supported only when the driver returns an object
                        // whose Error is Success.
                        peakShiftSupported = peakShift != null && peakShift.Error == ErrorEnum.Success;
                    }
                    catch (Exception ex)
                    {
                        _Logger.Error("OnActivate threw ", ex);
                    }

                    // requiresRestart is the opposite of support. For example, a peak shift query
                    // that returns an Error other than Success sets requiresRestart true on both
                    // the state and threshold settings.
                    PluginSettings.SetMetadata(PeakShiftStateSettingName, new SettingsBaseItemMetadata(requiresRestart: !peakShiftSupported));
                    PluginSettings.SetMetadata(PeakShiftBatteryThresholdSettingName, new SettingsBaseItemMetadata(requiresRestart: !peakShiftSupported));

                    // Advanced charge starts as unsupported and only a successful battery property
                    // read can change it.
                    bool advChargeSupported = false;
                    // Collects the supported charge mode names as enum ToString text, to become
                    // the ChargingMode setting's possible values.
                    var chargingModeSupports = new List<string>(); ;

                    // One try covers the battery index lookup and the property read, so any
                    // failure leaves advanced charge unsupported and the mode list empty.
                    try
                    {
                        // The first active battery decides support; -1 means no active battery,
                        // and then every flag stays unsupported.
                        int batterySystemIndex = FirstActiveBatterySystemIndex;
                        if (batterySystemIndex >= 0)
                        {
                            //Get newest battery property from the system
                            var batteryProperty = _Powermanagement.GetBatteryProperty(batterySystemIndex);
                            // A property result that is null or not Success is ignored, the same
                            // as having no battery.
                            if (batteryProperty != null && batteryProperty.Error == ErrorEnum.Success)
                            {
                                //Check if advanced charge is supported
                                if (batteryProperty.SupportsAdvancedChargingMode)
                                {
                                    // Only sets the flag; the advanced charge metadata is written
                                    // after the try.
                                    advChargeSupported = true;
                                }

                                //Check which charging modes are supported
                                if (batteryProperty.SupportsStandardChargingMode)
                                {
                                    // Modes are added in the order Std, Expr, Ac, Adaptive,
                                    // Custom, the same order GetChargeModes uses when it builds
                                    // AvailableChargeModes.
                                    chargingModeSupports.Add(BatteryChargeMode.Std.ToString());
                                }
                                if (batteryProperty.SupportsExpressChargingMode)
                                {

                                    // Expr is added only when the battery reports express charging
                                    // support.
                                    chargingModeSupports.Add(BatteryChargeMode.Expr.ToString());
                                }
                                if (batteryProperty.SupportsPredominatelyAcChargingMode)
                                {
                                    // Ac is added only when the battery reports predominately-AC
                                    // charging support.
                                    chargingModeSupports.Add(BatteryChargeMode.Ac.ToString());
                                }
                                if (batteryProperty.SupportsAutoChargingMode)
                                {
                                    // The driver's auto mode is published under the name Adaptive.
                                    chargingModeSupports.Add(BatteryChargeMode.Adaptive.ToString());
                                }
                                if (batteryProperty.SupportsCustomChargingMode)
                                {
                                    // Custom is last, so when every mode is supported the list
                                    // ends with Custom.
                                    chargingModeSupports.Add(BatteryChargeMode.Custom.ToString());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Whatever modes were added before the exception are kept and still
                        // published below.
                        _Logger.Error("OnActivate threw ", ex);
                    }

                    // Advanced charge is marked as needing a restart unless the first active
                    // battery reported support.
                    PluginSettings.SetMetadata(AdvancedChargeStateSettingName, new SettingsBaseItemMetadata(requiresRestart: !advChargeSupported));
                    // Example: a battery supporting only standard and custom charging gives
                    // possibleValues ["Std", "Custom"] and requiresRestart false. With no active
                    // battery, the array is empty and requiresRestart is true.
                    PluginSettings.SetMetadata(ChargingModeSettingName, new SettingsBaseItemMetadata(possibleValues: chargingModeSupports.ToArray(), requiresRestart: chargingModeSupports.Count() == 0));

                    // Set meta data for: thermal mode
                    try
                    {
                        // A null or throwing result sends control to the catch, which marks both
                        // thermal settings as needing a restart.
                        var ustt = _Powermanagement.GetUsttInformation();

                        // Keeps each ThermalModeEnum value whose byte shares at least one bit with
                        // SupportedThermalModes. For example, a supported mask of binary 0101
                        // keeps values with bit 0 or bit 2 set. The resulting names are the only
                        // values the ThermalMode setting offers.
                        PluginSettings.SetMetadata(ThermalModeSettingName, new SettingsBaseItemMetadata(possibleValues: Enum.GetValues(typeof(ThermalModeEnum)).Cast<ThermalModeEnum>().Where(t => ((byte)t & (byte)ustt.SupportedThermalModes) > 0).Select(t => t.ToString()).ToArray()));

                        // When thermal mode and the Windows power slider can be kept in sync, the
                        // current thermal mode is pushed to the slider.
                        if (UsttEppMappingUtility.CanSync)
                        {
                            UsttEppMappingUtility.ApplyUsttToEppAsync(ustt.CurrentThermalMode);
                            // Busy is set while that sync is under way.
                            // PluginSettings_ValueChanged sets it back to Active only when syncing
                            // has been turned off.
                            PluginStateInfo = Contract.Common.PluginStateInfo.Busy;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when either the thermal query or the metadata write fails.
                        _Logger.Error("OnActivate threw ", ex);

                        // Both thermal-related settings are marked as needing a restart, so
                        // neither the sync toggle nor the mode looks usable.
                        PluginSettings.SetMetadata(SyncThermalModeAndWindowsPowerSliderName, new SettingsBaseItemMetadata(requiresRestart: true));
                        // Replaces any possibleValues metadata written above before the failure.
                        PluginSettings.SetMetadata(ThermalModeSettingName, new SettingsBaseItemMetadata(requiresRestart: true));
                    }

                    // Turn off dynamic charge and battery extender
                    try
                    {
                        // Counts every slot, active or not. With two or more slots, the dynamic
                        // charge and battery extender plugins are turned off through their State
                        // settings.
                        if (AllBatterySlots.Count > 1)
                        {
                            // Turn off dynamic charge and battery extender
                            foreach (var plugin in new[] { "IDynamicCharge", "IBatteryExtender" })
                            {
                                // Each plugin has its own try, so failing to turn off the first
                                // does not stop the attempt on the second.
                                try
                                {
                                    // Writes "<name>.State" = false through the shared ISettings
                                    // service.
                                    SetOtherPluginState(plugin, false);
                                }
                                catch (Exception ex)
                                {
                                    // Logs which plugin failed, because the loop goes on to the
                                    // next name.
                                    _Logger.Error("SetOtherPluginState(" + plugin + ", false) threw ", ex);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached only if reading AllBatterySlots or starting the loop throws.
                        _Logger.Error("OnActivate threw ", ex);
                    }
                });
            }
        }

        /// <summary>
        /// Called when [deactivate].
        /// </summary>
        protected override void OnDeactivate()
        {
            // Removing a handler that was never added does nothing, so this is harmless when
            // OnActivate skipped subscriptions because of the GPO lock.
            PluginSettings.ValueChanging -= PluginSettings_ValueChanging;
            PluginSettings.ValueChanged -= PluginSettings_ValueChanged;
            PluginSettings.MetadataChanging -= PluginSettings_MetadataChanging;
            PluginSettings.MetadataChanged -= PluginSettings_MetadataChanged;
            // The power slider handler is removed the same way.
            PowerSaver.EventOccurred -= PowerSaver_EventOccurred;
        }

        #region GPO DPM support methods
        /* Registry GPO change handler */
#pragma warning disable  IDE1006 // Naming Styles
        private void RegistryEventHandler(object sender, EventArrivedEventArgs e)
        {
            // Runs on the WMI event thread for any change under the watched key.
            _Logger.Info($"{nameof(RegistryEventHandler)} Received {e}");
            // The refresh message tells clients to re-read this plugin's contract. It is sent on a
            // pool task so the handler does not wait for delivery.
            _ = Task.Run(() => { CommandRouter.Get<Contract.ClientAnnunciator.IClientAnnunciator>().SendMessage(new Contract.ClientAnnunciator.RefreshMessage(typeof(ISystemPowerConfiguration))); });

            //Get the last known state
            var lastPluginState = PluginStateInfo;

            //Determine the GPO value
            if (DPMInfo.IsInstalled && DPMInfo.IsGPOLocked)
            {
                // A GPO lock always wins, whatever happens to the registry key.
                PluginStateInfo = Contract.Common.PluginStateInfo.SoftDependencyFailure(DependencyFailCode.FailToComeUpSoftDependGPOLocking);
            }
            else
            {
                //Get registry values
                try
                {
                    // If the key was deleted, the watcher is stopped, the key recreated and the
                    // watcher restarted, so it keeps watching an existing key.
                    if (!Registry.KeyExists(@"HKEY_LOCAL_MACHINE\" + _KeyQueryPath))
                    {
                        //Stop watching for GPO changes
                        _registryWatcher.Stop();

                        // Ensure the key exists
                        Registry.CreateKey(@"HKEY_LOCAL_MACHINE\" + _KeyQueryPath);

                        //Start watching for GPO changes
                        _registryWatcher.Start();
                    }
                }
                catch (Exception ex)
                {
                    // Only the key recovery failed; the plugin is still marked Active below.
                    _Logger.Error($"{nameof(RegistryEventHandler)}: Failed to restart DPMGPO RegestryEvent watcher ", ex);
                }

                //GPO is off
                PluginStateInfo = Contract.Common.PluginStateInfo.Active;
            }

            // The notification below is wrapped so that a client refresh failure cannot escape the
            // WMI event thread.
            try
            {
                // Clients are notified only on a real transition. Active to Active sends nothing,
                // while Active to SoftDependencyFailure sends one refresh carrying both states.
                if (!lastPluginState.Equals(PluginStateInfo))
                {
                    // Sends both the old and the new plugin state to clients.
                    UsttEppMappingUtility.NotifyClientRefresh(nameof(PluginState), lastPluginState, PluginStateInfo);
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(RegistryEventHandler)}:", ex);
            }
        }
#pragma warning restore IDE1006 // Naming Styles
        #endregion

        #region ISystemPowerConfiguration Members

        /// <summary>
        /// Get another plugin state
        /// </summary>
        /// <param name="name">Plugin or feature name</param>
        [ExcludeFromCodeCoverage]
        public bool GetOtherPluginState(string name) => (bool?)CommandRouter.Get<ISettings>()?.GetItem(name + ".State")?.Value.Invariant ?? default;

        /// <summary>
        /// Set another plugin state
        /// </summary>
        /// <param name="name">Plugin or feature name</param>
        /// <param name="enable">Opt to enable or disable the named plugin or feature.</param>
        [ExcludeFromCodeCoverage]
        public void SetOtherPluginState(string name, bool enable)
        {
            // Setting names are "<name>.State", so "IDynamicCharge" writes "IDynamicCharge.State".
            // If the ISettings service is unavailable, nothing is written.
            CommandRouter.Get<ISettings>()?.SetValue(name + ".State", enable);
        }

        /// <summary>
        /// Gets the peak shift information.
        /// </summary>
        /// <returns>Peak shift information.</returns>
        public PeakShift GetPeakShiftInformation()
        {
            // The driver result is returned unchanged, including results whose Error is not
            // Success.
            try
            {
                // This call can throw, for example when _Powermanagement is null; the catch below
                // turns that into a null result.
                return _Powermanagement.GetPeakShiftInformation();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown.
                _Logger.Error("GetPeakShiftInformation threw ", ex);
            }

            // Null means the read failed. SetPeakShiftInformation treats null as peak shift not
            // being supported.
            return null;
        }

        /// <summary>
        /// <seealso cref="ISystemPowerConfiguration.GetBatteryInfo"/>
        /// </summary>
        /// <returns><see cref="BatteryInfo"/> associated with the first found battery, or empty battery information</returns>
        public BatteryInfo GetBatteryInfo()
        {
            // Takes the entry for the lowest-numbered slot, active or not. FirstOrDefault yields
            // the type's default when there are no slots, and exceptions from GetAllBatteryInfo
            // propagate.
            return GetAllBatteryInfo().FirstOrDefault();
        }

        /// <summary>
        /// Get a list of BatteryInfo objects associated with every BatteryInformation returned by AllBatterySlots
        /// </summary>
        /// <returns><see cref="IList{BatteryInfo}"/>Information about all valid batteries on the system</returns>
        public IList<BatteryInfo> GetAllBatteryInfo()
        {
            // Unlike the other getters, this method logs and rethrows, so callers must handle
            // driver failures.
            try
            {
                // Holds one entry per slot, in AllBatterySlots order, including placeholders for
                // inactive slots.
                var batteryInfos = new List<BatteryInfo>();

                // Loops over the slots as sorted by BatteryNumber.
                foreach (var batteryInformation in AllBatterySlots)
                {
                    // An inactive slot still gets an entry, with only Health set to Unknown, so
                    // list positions match slot order.
                    if (!IsBatteryActive(batteryInformation))
                    {
                        // The placeholder entry has no charge modes or charging status.
                        batteryInfos.Add(new BatteryInfo { Health = BatteryHealthState.Unknown});
                        // Skips the health, property and report queries for this slot.
                        continue;
                    }

                    // This is the second health query for the same slot, because IsBatteryActive
                    // already made one.
                    var batteryHealthInformation = _Powermanagement.GetBatteryHealthInformation(batteryInformation.SystemIndex);

                    // The property supplies the location, the current charge mode and the
                    // supported mode flags.
                    var batteryProperty = _Powermanagement.GetBatteryProperty(batteryInformation.SystemIndex);

                    // The manufacturer flag is false only when FailureInformation is BadBmic.
                    var batteryInfo = new BatteryInfo
                    {
                        Location = batteryProperty.Location,
                        Manufacturer = batteryInformation.Manufacturer,
                        IsTorritix = batteryHealthInformation.FailureInformation != BatteryFailureCodeEnum.BadBmic,
                        SerialNumber = batteryInformation.SerialNumber,
                        PiecePartId = batteryInformation.PiecePartId,

                        // Get the current charge mode, used for both ChargingMode and advanced charging
                        CurrentChargeMode = (BatteryChargeMode)batteryProperty.CurrentChargeMode,
                    };

                    // AvailableChargeModes must be filled before the modify state is worked out,
                    // because DetermineChargeModeModifyState counts that list.
                    GetChargeModes(batteryProperty, batteryInfo);

                    // Determine charge mode modify state
                    batteryInfo.ChargeModeModifyState = DetermineChargeModeModifyState(batteryInfo, batteryProperty);

                    //Handle Failtures
                    if (batteryHealthInformation.FailureInformationAvailable && batteryHealthInformation.FailureInformation != BatteryFailureCodeEnum.NoError)
                    {
                        // A depleted warranty or a BadBmic failure removes all charge mode control
                        // but leaves Health and ChargeModeModifyState as set earlier. Any other
                        // failure code only marks Health as AtRisk.
                        if (batteryHealthInformation.FailureInformation == BatteryFailureCodeEnum.WarrantyDepleted ||
                            batteryHealthInformation.FailureInformation == BatteryFailureCodeEnum.BadBmic)
                        {
                            // NotProvided replaces the mode read from the driver.
                            batteryInfo.CurrentChargeMode = BatteryChargeMode.NotProvided;
                            // Clears the list that GetChargeModes just filled.
                            batteryInfo.AvailableChargeModes.Clear();
                        }
                        else
                        {
                            // The charge modes stay available under an AtRisk health state.
                            batteryInfo.Health = BatteryHealthState.AtRisk;
                        }
                    }
                    else if (batteryHealthInformation.HealthInformationAvailable)
                    {
                        // Used only when no failure is reported; the driver's health index is
                        // mapped to a BatteryHealthState.
                        batteryInfo.Health = ConvertBattHealthIndexToHealthState(batteryHealthInformation.HealthInformation);
                    }
                    else
                    {
                        // With neither failure nor health data, the battery shows no modes and is
                        // not modifiable, and Health keeps its default value.
                        batteryInfo.CurrentChargeMode = BatteryChargeMode.NotProvided;
                        // Clears the modes gathered by GetChargeModes.
                        batteryInfo.AvailableChargeModes.Clear();
                        // Overrides the state worked out by DetermineChargeModeModifyState.
                        batteryInfo.ChargeModeModifyState = BatteryChargeModeModifyFlag.ChargeModeNotModifyable;
                    }

                    // Type is computed from the entry after the failure handling above has
                    // adjusted its fields.
                    batteryInfo.Type = DetermineBatteryType(batteryInfo);

                    //Get charging status from the battery report
                    GetSystemChargingStatus(batteryInformation.SystemIndex, batteryInfo);

                    // Added only after the charging status from the battery report has been filled
                    // in.
                    batteryInfos.Add(batteryInfo);
                }

                // Contains one entry for every slot.
                return batteryInfos;
            }
            catch (Exception ex)
            {
                // Logs the failure before passing it on.
                _Logger.Error("GetAllBatteryInfo threw " + ex.Message, ex);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Sets the battery custom charge mode.
        /// </summary>
        /// <param name="customSetting">The custom setting.</param>
        /// <returns>As per BIOS command. Not supported or blocked value uses various negative values.</returns>
        public ErrorEnum SetBatteryCustomChargeMode(CustomChargeModeSettings customSetting)
        {
            // Checks run in order: null, range, DPM GPO, active battery, dynamic charge, advanced
            // charge, then the write. Every rejection returns an error code instead of throwing.
            if (customSetting == null)
            {
                // The log states why the call was rejected.
                _Logger.Error($"{nameof(SetBatteryCustomChargeMode)}: the given custom setting can not be null");
                // A null setting returns the same code as an out-of-range one.
                return ErrorEnum.DPMChargeModeNotSupported;
            }

            // Example: with Minimum 50 and Maximum 100, Start 50 with Stop 90 passes. Start 90
            // with Stop 90 fails because Start must be strictly below Stop, and Start 40 fails
            // because it is below Minimum.
            if (customSetting.Start < customSetting.Minimum ||
                customSetting.Stop > customSetting.Maximum ||
                customSetting.Start >= customSetting.Stop)
            {
                // Logs the range rejection.
                _Logger.Error($"{nameof(SetBatteryCustomChargeMode)}: custom setting value is out of bound.");
                // Same code as the null case.
                return ErrorEnum.DPMChargeModeNotSupported;
            }

            // GPO checks apply only when DPM is installed.
            if (DPMInfo.IsInstalled)
            {
                // Either the charging mode GPO flag or the advanced charge GPO flag blocks custom
                // charge ranges.
                if (DPMInfo.IsChargingModeGPOEnabled ||
                    DPMInfo.IsAdvancedChargeGPOEnabled)
                {
                    // Logs the policy block.
                    _Logger.Error($"{nameof(SetBatteryCustomChargeMode)}: DPM GPO is in place");
                    // Policy blocks return GPOPolicyNotSupported, not DPMChargeModeNotSupported.
                    return ErrorEnum.GPOPolicyNotSupported;
                }
            }

            // The range is written to the first active battery only.
            int batterySystemIndex = FirstActiveBatterySystemIndex;
            if (batterySystemIndex < 0)
            {
                // Logs that there is no battery to write to.
                _Logger.Error($"{nameof(SetBatteryCustomChargeMode)}: No available battery.");
                // No active battery returns the same code as a policy block.
                return ErrorEnum.GPOPolicyNotSupported;
            }

            //check dynamic charge
            try
            {
                // An enabled dynamic charge plugin blocks custom ranges. The state is read through
                // the static Instance and the shared ISettings service.
                if (Plugin<SystemPowerConfiguration>.Instance.GetOtherPluginState("IDynamicCharge"))
                {
                    return ErrorEnum.GPOPolicyNotSupported;
                }
            }
            catch (Exception ex)
            {
                // If the dynamic charge state cannot be read, the failure is only logged and the
                // write goes ahead.
                _Logger.Info($"{nameof(SetBatteryCustomChargeMode)}: try to get dynamic charge state failed: ", ex);
            }

            //check advanced charge
            try
            {
                // An advanced charge setting that is on in this plugin blocks custom ranges. A
                // missing item or a null value counts as off.
                if ((bool?)PluginSettings.GetItem(new SettingsName(AdvancedChargeStateSettingName))?.Value.Invariant == true)
                {
                    return ErrorEnum.GPOPolicyNotSupported;
                }
            }
            catch (Exception ex)
            {
                // A read failure is only logged, as for dynamic charge.
                _Logger.Info($"{nameof(SetBatteryCustomChargeMode)}: try to get advanced charge state failed: ", ex);
            }

            try
            {
                // The driver's result is returned unchanged, whether it is success or failure.
                return _Powermanagement.SetBatteryCustomChargingMode(
                    batterySystemIndex,
                    customSetting.Start,
                    customSetting.Stop);
            }
            catch (Exception ex)
            {
                // The log includes the battery index that was targeted.
                _Logger.Error($"{nameof(_Powermanagement.SetBatteryCustomChargingMode)}({batterySystemIndex}) threw ", ex);
            }

            // Reached only when the driver call threw.
            return ErrorEnum.DPMChargeModeNotSupported;
        }

        /// <summary>
        /// Sets the peak shift information.
        /// </summary>
        /// <param name="peakshift">The peakshift.</param>
        /// <returns>As per BIOS command. Not supported or blocked value uses various negative values.</returns>
        public ErrorEnum SetPeakShiftInformation(PeakShift peakshift)
        {
            // A null argument is rejected before any driver call.
            if (peakshift == null)
            {
                _Logger.Error($"{nameof(SetPeakShiftInformation)}: the given peakshift can not be null");
                // Returns the same code as a rejected custom charge setting.
                return ErrorEnum.DPMChargeModeNotSupported;
            }

            // Only the peak shift GPO flag applies here, while the charge setters check two flags.
            if (DPMInfo.IsInstalled && DPMInfo.IsPeakShiftGPOEnabled)
            {
                _Logger.Error($"{nameof(SetPeakShiftInformation)}: DPM GPO is in place");
                // A policy block is returned as GPOPolicyNotSupported.
                return ErrorEnum.GPOPolicyNotSupported;
            }

            // The current schedule is needed both to detect writes that change nothing and to work
            // out which days go to telemetry.
            var currentPeakShift = GetPeakShiftInformation();
            if (currentPeakShift == null)
            {
                // Logs that peak shift cannot be read.
                _Logger.Info($"{nameof(SetPeakShiftInformation)} not supported");
                // A failed read counts as not supported.
                return ErrorEnum.GPOPolicyNotSupported;
            }

            // Counts as unchanged when every day in the new settings matches the current day's
            // times and the battery threshold is equal. In that case Success is returned with no
            // driver write and no telemetry.
            if (IsPSDictDailySettingsEqual(currentPeakShift, peakshift) &&
                currentPeakShift.BatteryThreshold == peakshift.BatteryThreshold)
            {
                _Logger.Info($"Current peakshift setting is the same with new peakshift setting");
                // Reports success because nothing needed to change.
                return ErrorEnum.Success;
            }

            // Replaced by the driver's result.
            ErrorEnum result = ErrorEnum.Success;

            try
            {
                // Telemetry and the client refresh happen only after the driver reports Success;
                // any other result is returned without them.
                result = _Powermanagement.SetPeakShiftInformation(peakshift);
                if (result == ErrorEnum.Success)
                {
                    // Send telemetry for each day's peakshift settings change
                    SendPeakShiftUpdates(currentPeakShift, peakshift);

                    //Notify Client UI about new state
                    UsttEppMappingUtility.NotifyClientRefresh(PeakShiftStateSettingName, currentPeakShift, peakshift);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the write, telemetry or notification lands here.
                _Logger.Error($"{nameof(SetPeakShiftInformation)} threw ", ex);
                // Exceptions are mapped to DPMChargeModeNotSupported, even after a successful
                // driver write.
                result = ErrorEnum.DPMChargeModeNotSupported;
            }

            // Returns the driver's result or the mapped error.
            return result;
        }

        /// <summary>
        /// Gets the advanced charge information
        /// </summary>
        /// <returns>Advanced charge information</returns>
        public AdvancedCharge GetAdvancedChargeInformation()
        {
            // Every failure path returns null, which SetAdvancedChargeInformation reads as "not
            // supported".
            try
            {
                // Advanced charge is read from the first active battery only.
                int batterySystemIndex = FirstActiveBatterySystemIndex;
                if (batterySystemIndex < 0)
                {
                    // No active battery returns null without querying the driver.
                    return null;
                }

                //After the first battery, return advanced charge state
                var batteryProperty = _Powermanagement.GetBatteryProperty(batterySystemIndex);
                // A property that is null or not Success falls through to the null return.
                if (batteryProperty != null && batteryProperty.Error == ErrorEnum.Success)
                {
                    // Used to fold end times that run past midnight.
                    var oneDay = TimeSpan.FromDays(1);
                    // The version is copied from the driver's advanced charge mode.
                    var advancedCharge = new AdvancedCharge { Version = batteryProperty.AdvancedChargeMode.Version };
                    var dailySettings = batteryProperty.AdvancedChargeMode.DailySettings;
                    // Post process daily times.
                    // We want the duration to be our check in time for deferred charging and the end time to be when charging finishes.
                    foreach (DayOfWeek d in Enum.GetValues(typeof(DayOfWeek)))
                    {
                        // Every DayOfWeek gets an entry; days the driver does not report keep the
                        // constructor's default times.
                        AdvancedChargeDailySettings advChargeDaySettings = new AdvancedChargeDailySettings(d);

                        // The driver stores a start time and a work period. StartTime is parsed
                        // from the string form of BeginningOfDay, and EndTime is that start plus
                        // the parsed WorkPeriod.
                        if (dailySettings.ContainsKey(d))
                        {
                            // set start time
                            advChargeDaySettings.StartTime = TimeSpan.Parse($"{dailySettings[d].BeginningOfDay}");

                            // endtime of advancrd charge
                            advChargeDaySettings.EndTime = advChargeDaySettings.StartTime + TimeSpan.Parse($"{dailySettings[d].WorkPeriod}");
                        }

                        // if it's over a full day, we need to normalize it down to < 1 day
                        if (advChargeDaySettings.EndTime >= oneDay)
                        {
                            // Example: start 22:00 with a work period of 04:00 gives 26:00, which
                            // becomes 02:00 here.
                            advChargeDaySettings.EndTime -= oneDay;
                        }

                        // Adds the entry for this day, so the dictionary ends up with seven
                        // entries.
                        advancedCharge.DailySettings.Add(d, advChargeDaySettings);
                    }

                    // Reached only after all seven days are filled.
                    return advancedCharge;
                }
            }
            catch (Exception ex)
            {
                // Parse and driver failures alike end in the null return below.
                _Logger.Error($"{nameof(GetAdvancedChargeInformation)} threw ", ex);
            }

            return null;
        }

        /// <summary>
        /// Sets the advanced charge information
        /// </summary>
        /// <param name="newValue">The AdvancedCharge information to set.</param>
        /// <returns>As per BIOS command. Not supported or blocked value uses various negative values.</returns>
        public ErrorEnum SetAdvancedChargeInformation(AdvancedCharge newValue)
        {
            // A null argument is rejected before any driver call.
            if (newValue == null)
            {
                _Logger.Error($"{nameof(SetAdvancedChargeInformation)}: the given AdvancedCharge can not be null");
                // Returns the same code as an invalid day.
                return ErrorEnum.DPMChargeModeNotSupported;
            }

            // GPO checks apply only when DPM is installed.
            if (DPMInfo.IsInstalled)
            {
                // Either charge-related GPO flag blocks advanced charge changes, as in
                // SetBatteryCustomChargeMode.
                if (DPMInfo.IsChargingModeGPOEnabled ||
                    DPMInfo.IsAdvancedChargeGPOEnabled)
                {
                    // Logs the policy block.
                    _Logger.Error($"{nameof(SetAdvancedChargeInformation)}: DPM GPO is in place");
                    // Returned as GPOPolicyNotSupported.
                    return ErrorEnum.GPOPolicyNotSupported;
                }
            }

            // The current schedule sets which days are written and is the baseline for change
            // detection.
            var advCharge = GetAdvancedChargeInformation();
            if (advCharge == null)
            {
                // Logs that advanced charge cannot be read.
                _Logger.Error($"{nameof(SetAdvancedChargeInformation)} is not supported");
                // Null from the read counts as not supported.
                return ErrorEnum.GPOPolicyNotSupported;
            }

            // GetAdvancedChargeInformation always fills all seven days, so the loop below covers
            // the whole week.
            var curDailySettings = advCharge.DailySettings;
            // This is the caller's dictionary itself, so the loop below can add days to it.
            var newDailySettings = newValue.DailySettings;
            // Collects only the days whose settings changed, for telemetry.
            var updateSettings = new List<AdvancedChargeDailySettings>();

            // The driver payload carries the caller's Version, not the version that was read.
            var ustdAdvChargeConfig = new AdvancedChargeMode
            {
                Version = newValue.Version
            };
            // Loops over the current days, so the payload always contains a full week, with any
            // day the caller left out taken from the current settings.
            foreach (var current in curDailySettings.Values)
            {
                // Stays null when the day's times are invalid.
                AdvancedChargeModeDailySettings daily = null;
                // A day the caller supplied is converted, and it is recorded for telemetry when
                // the type's != operator finds it different from the current day.
                if (newDailySettings.ContainsKey(current.DayOfWeek))
                {
                    // The conversion returns null for invalid times, which the check below
                    // rejects.
                    daily = CreateAdvancedChargeModeDailySettings(newDailySettings[current.DayOfWeek]);
                    if (current != newDailySettings[current.DayOfWeek])
                    {
                        // Adds the day to the telemetry list.
                        updateSettings.Add(newDailySettings[current.DayOfWeek]);
                    }
                }
                else
                {
                    // A day the caller left out is written into the caller's own DailySettings, so
                    // newValue holds a full week when it is passed to the client refresh.
                    newDailySettings[current.DayOfWeek] = current;
                    // The current settings are re-encoded for the payload.
                    daily = CreateAdvancedChargeModeDailySettings(current);
                }

                // One invalid day rejects the whole call before anything is written.
                if (daily == null)
                {
                    _Logger.Error($"{nameof(SetAdvancedChargeInformation)}: the given start/end time of {current.DayOfWeek} is invalid");
                    // Returned before any driver write.
                    return ErrorEnum.DPMChargeModeNotSupported;
                }

                // Keyed by the converted entry's DayOfWeek.
                ustdAdvChargeConfig.DailySettings.Add(daily.DayOfWeek, daily);
            }

            // With no changed days, Success is returned without writing to the driver.
            if (!updateSettings.Any())
            {
                _Logger.Info($"{nameof(SetAdvancedChargeInformation)}: current AdvancedCharge setting is the same as new one.");
                // Reports success because nothing needed to change.
                return ErrorEnum.Success;
            }

            // Replaced by the driver's result.
            ErrorEnum result = ErrorEnum.Success;

            try
            {
                // Writes the whole week in one call.
                result = _Powermanagement.SetBatteryAdvancedChargeMode(ustdAdvChargeConfig);

                // Telemetry and the client refresh happen only on Success.
                if (result == ErrorEnum.Success)
                {
                    // Send telemetry for each day's advanced charge settings change
                    SendAdvancedChargeUpdates(updateSettings);

                    //Notify Client UI about new state
                    UsttEppMappingUtility.NotifyClientRefresh(AdvancedChargeStateSettingName, advCharge, newValue);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the write, telemetry or notification lands here.
                _Logger.Error($"{nameof(SetAdvancedChargeInformation)} threw ", ex);
                // Exceptions are mapped to DPMChargeModeNotSupported.
                result = ErrorEnum.DPMChargeModeNotSupported;
            }

            // Returns the driver's result or the mapped error.
            return result;
        }
        /// <summary>
        /// Send peak shift setting schedule changes
        /// </summary>
        /// <param name="current">Currently applied peakshift settings</param>
        /// <param name="next">New peakshift settings</param>
        private void SendPeakShiftUpdates(PeakShift current, PeakShift next)
        {
            // The current schedule is indexed with each key from the new schedule.
            var curDailySettings = current.DailySettings;
            var newDailySettings = next.DailySettings;

            // Loops over the days in the new schedule only; days present only in the current
            // schedule are not reported.
            foreach (var v in newDailySettings.Keys)
            {
                // Days whose start, end and charge times all match are skipped.
                if (IsPeakShiftDailySettingsEqual(curDailySettings[v], newDailySettings[v]))
                {
                    continue;
                }

                // A day counts as off when start, end and charge times are all equal in hours and
                // minutes. For example, all three at 00:00 gives "Disabled", while start 10:00
                // with end 14:00 gives "Enabled".
                var peakShiftIsOff = IsTimeSettingsEqual(newDailySettings[v].StartTime, newDailySettings[v].EndTime) &&
                                     IsTimeSettingsEqual(newDailySettings[v].EndTime, newDailySettings[v].ChargeTime);

                // Times are sent in the string form of TimeSetting.
                var telemetryKeyValuePairs = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("DayOfWeek", v.ToString()),
                    new KeyValuePair<string, string>("Action", (peakShiftIsOff ? "Disabled" : "Enabled")),
                    new KeyValuePair<string, string>("StartTime", $"{newDailySettings[v].StartTime}"),
                    new KeyValuePair<string, string>("EndTime", $"{newDailySettings[v].EndTime}"),
                    new KeyValuePair<string, string>("ChargeTime", $"{newDailySettings[v].ChargeTime}")
                };
                // Each day's event is sent on its own pool task. The router is looked up through
                // the static Instance at send time, and a missing router or telemetry service
                // leaves result null, which counts as a failure.
                _ = Task.Run(() =>
                {
                    bool? result = Plugin<SystemPowerConfiguration>.Instance.CommandRouter?
                        .Get<ITelemetry>()?
                        .Send(new ComplexEvent(new EventTag("SystemPowerConfiguration-PeakShiftConfig"), telemetryKeyValuePairs));
                    // GetValueOrDefault turns a null result into false, so a missing service is
                    // logged the same way as a refused send.
                    if (!result.GetValueOrDefault())
                    {
                        _Logger.Info(nameof(SendPeakShiftUpdates) + " telemetry failed to send)");
                    }
                });
            }
        }

        /// <summary>
        /// Send advanced charge setting schedule changes
        /// </summary>
        /// <param name="updateSettings">Target settings to send to DA</param>
        private void SendAdvancedChargeUpdates(IEnumerable<AdvancedChargeDailySettings> updateSettings)
        {
            // The telemetry service is fetched once for all days.
            var telemetry = Plugin<SystemPowerConfiguration>.Instance.CommandRouter?.Get<ITelemetry>();
            if (telemetry == null)
            {
                // Logs that the service is missing.
                _Logger.Info(nameof(SendAdvancedChargeUpdates) + ": Failed to get telemetry service.");
                // If the service is missing, no events are sent.
                return;
            }
            // The tag is shared by every event in this batch.
            var eventTag = new EventTag("SystemPowerConfiguration-AdvChargeConfig");

            foreach (var item in updateSettings)
            {
                // A new event object is made for each day, so each task sends its own key/value
                // pairs.
                var eventObj = new ComplexEvent { Tag = eventTag };
                // A day counts as enabled when either time is not zero; start and end both at
                // 00:00 gives "Disabled".
                var isAdvanceEnabled = TimeSpan.Zero != item.StartTime || TimeSpan.Zero != item.EndTime;

                // Times use the hh:mm pattern, so a start of 22:30 is sent as "22:30".
                eventObj.KeyValuePairs = new List<KeyValuePair<string, string>>() {
                    new KeyValuePair<string, string>("DayOfWeek", item.DayOfWeek.ToString()),
                    new KeyValuePair<string, string>("Action", (isAdvanceEnabled ? "Enabled" : "Disabled")),
                    new KeyValuePair<string, string>("StartTime", item.StartTime.ToString(@"hh\:mm")),
                    new KeyValuePair<string, string>("EndTime", item.EndTime.ToString(@"hh\:mm"))
                };

                // Each send runs on a pool task and does not block the setter.
                _ = Task.Run(() =>
                {
                    // A send that returns false is only logged.
                    if (!telemetry.Send(eventObj))
                    {
                        // The log names the day whose event failed.
                        _Logger.Info($"{nameof(SendAdvancedChargeUpdates)}: Failed to send {item.DayOfWeek}'s telemetry event.");
                    }
                });
            }
        }

        /// <summary>
        /// Comapre two dictionaries for equality
        /// </summary>
        /// <param name="current">Current PS config</param>
        /// <param name="next">New PS config to set</param>
        /// <returns></returns>
        private bool IsPSDictDailySettingsEqual(PeakShift current, PeakShift next)
        {
            // The current schedule is indexed with each key from the new schedule.
            var currentSettings = current.DailySettings;

            // All over the new schedule's days: an empty new schedule counts as equal, and days
            // present only in the current schedule are not compared.
            return next.DailySettings.All(d => IsPeakShiftDailySettingsEqual(currentSettings[d.Key], d.Value));
        }

        /// <summary>
        /// Compare two PeakShiftDailySettings
        /// </summary>
        /// <param name="current">Current daily PS config</param>
        /// <param name="next">New PS confog to set</param>
        /// <returns></returns>
        private bool IsPeakShiftDailySettingsEqual(PeakShiftDailySettings current, PeakShiftDailySettings next) =>
            current.DayOfWeek == next.DayOfWeek &&
            IsTimeSettingsEqual(current.StartTime, next.StartTime) &&
            IsTimeSettingsEqual(current.EndTime, next.EndTime) &&
            IsTimeSettingsEqual(current.ChargeTime, next.ChargeTime);

        /// <summary>
        /// Compare two TimeSettings
        /// </summary>
        /// <param name="current">Current TimeSetting</param>
        /// <param name="next">New TimeSetting</param>
        /// <returns></returns>
        private bool IsTimeSettingsEqual(TimeSetting current, TimeSetting next) =>
            current.Hours == next.Hours && current.Minutes == next.Minutes;

        /// <summary>
        /// Method translates AdvancedCharge config into AdvancedChargeModeDailySettings config understood by DA
        /// </summary>
        /// <param name="config">Incoming AdvancedChargeConfig settings</param>
        /// <returns></returns>
        private AdvancedChargeModeDailySettings CreateAdvancedChargeModeDailySettings(AdvancedChargeDailySettings config)
        {
            // Used to check that times are under a day and to wrap end times past midnight.
            var oneDay = TimeSpan.FromDays(1);
            // Start must be under 24 hours and fall on a quarter hour. For example, 07:10 is
            // rejected because 10 % 15 is 10. Only the minutes part is checked, not seconds.
            if (config.StartTime >= oneDay || (config.StartTime.Minutes % 15) != 0)
            {
                // Null marks the day as invalid for the caller.
                return null;
            }

            // End time follows the same rule as start time.
            if (config.EndTime >= oneDay || (config.EndTime.Minutes % 15) != 0)
            {
                // Null marks the day as invalid.
                return null;
            }

            // Negative when the window crosses midnight.
            var duration = config.EndTime - config.StartTime;

            // An end before the start means the window runs past midnight.
            if (config.EndTime < config.StartTime)
            {
                // Example: start 22:00 and end 02:00 give -20:00, plus one day makes 04:00. Equal
                // start and end give a zero duration.
                duration += oneDay;
            }

            var newConfig = new AdvancedChargeModeDailySettings(config.DayOfWeek)
            {
                BeginningOfDay = new TimeSetting(config.StartTime.Hours, (MinutesEnum)(byte)(config.StartTime.Minutes / 15)),
                WorkPeriod = new TimeSetting(duration.Hours, (MinutesEnum)(byte)(duration.Minutes / 15))
            };

            // Hours are stored directly and minutes as a quarter index, so a start of 07:45
            // becomes 7 hours with index 3, and a four-hour window becomes 4 hours with index 0.
            return newConfig;
        }

        /// <summary>
        /// Gets the fan failure mode.
        /// </summary>
        /// <returns>Fan mode</returns>
        public FanFailureModesEnum GetFanFailureMode()
        {
            // Unlike most getters, failures propagate to the caller.
            try
            {
                // The thermal query is made fresh on every call.
                var ustt = _Powermanagement.GetUsttInformation();

                // A null ustt throws here and is rethrown after logging.
                return ustt.FanFailureMode;
            }
            catch (Exception ex)
            {
                // Logs the message and the exception.
                _Logger.Error("GetFanFailureMode threw " + ex.Message, ex);
                // PluginSettings_ValueChanging does not catch this, so a failed fan query also
                // rejects thermal changes.
                throw;
            }
        }

        #endregion ISystemPowerConfiguration Members

        #region SettingsHandlers

        /// <summary>
        /// Pres the settings changing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ValueChangingEventArgs"/> instance containing the event data.</param>
        /// <exception cref="System.Exception">Charging Mode cannot be changed because your 3 year warranty on this battery has locked it</exception>
        /// <exception cref="System.Exception">Charging Mode cannot be changed because Advanced Charge Policy is enabled</exception>
        /// <exception cref="System.Exception">Charging Mode cannot be changed because Dynamic Charge Policy is enabled</exception>
        /// <exception cref="System.Exception">Advanced Charge cannot be changed because Dynamic Charge Policy is enabled and locked</exception>
        /// <exception cref="System.Exception">Advanced Charge cannot be changed because Charging Mode Policy is enabled and locked</exception>
        private void PluginSettings_ValueChanging(object sender,
            ValueChangingEventArgs e)
        {
            // Requests that RequestContext does not mark as external skip every check, so the
            // plugin's own writes are never rejected by these rules.
            if (IsInternalRequest())
            {
                // Internal writes return here without any checks.
                return;
            }

            // Only the last segment of the setting name is compared with the constants. Other
            // settings pass unchecked.
            switch (e.Name.LastPart)
            {
                // The thermal mode and the sync toggle share the same guards.
                case ThermalModeSettingName:
                case SyncThermalModeAndWindowsPowerSliderName:

                    // Any fan mode other than FanOn rejects the change. This check runs before the
                    // GPO check, so the fan message wins when both apply.
                    if (GetFanFailureMode() != FanFailureModesEnum.FanOn)
                    {
                        // The thrown exception rejects the change.
                        throw new Exception(FanFailureErrorMsg);
                    }

                    // A DPM thermal GPO blocks thermal changes.
                    if (DPMInfo.IsInstalled && DPMInfo.IsThermalModeGPOEnabled)
                    {
                        throw new Exception(DPMGPOThermalModeErrorMsg);
                    }

                    // No rule applied, so the change goes ahead.
                    break;

                // The peak shift state and threshold share the same guards.
                case PeakShiftStateSettingName:
                case PeakShiftBatteryThresholdSettingName:

                    // A DPM peak shift GPO blocks both settings.
                    if (DPMInfo.IsInstalled && DPMInfo.IsPeakShiftGPOEnabled)
                    {
                        throw new Exception(DPMGPOPeakShiftErrorMsg);
                    }

                    //Peak shift cannot be changed because Dynamic Charge Policy is enabled and locked
                    if (!IsDynamicChargeEnabledAndLocked())
                    {
                        // Dynamic charge that is off, or on but not locked, lets the change
                        // through.
                        break;
                    }

                    // Reached only when dynamic charge is both enabled and locked.
                    throw new Exception("Peak Shift cannot be changed because Dynamic Charge Policy is enabled and locked");

                // The charging mode setting is guarded by policy, current mode and dynamic charge
                // checks.
                case ChargingModeSettingName:

                    // GPO checks apply only when DPM is installed.
                    if (DPMInfo.IsInstalled)
                    {
                        // Either charge-related GPO flag blocks the change.
                        if (DPMInfo.IsChargingModeGPOEnabled ||
                            DPMInfo.IsAdvancedChargeGPOEnabled)
                        {
                            // Rejects with the charging mode GPO message.
                            throw new Exception(DPMGPOChargingModeErrorMsg);
                        }
                    }

                    // Reads the stored value, not the requested new value, so the checks below
                    // depend on the mode that is in effect now.
                    var chargeModeItem = PluginSettings.GetItem(new SettingsName(ChargingModeSettingName));

                    // A missing item or value becomes NotProvided, which passes the two mode
                    // checks.
                    var battChargeModePref = (BatteryChargeMode?)chargeModeItem?.Value.Invariant ?? BatteryChargeMode.NotProvided;

                    // A warranty-locked current mode rejects any change.
                    if (battChargeModePref == BatteryChargeMode.WarrantyLocked)
                    {
                        // Rejected because of the warranty lock.
                        throw new Exception("Charging Mode cannot be changed because your 3 year warranty on this battery has locked it");
                    }

                    // A current mode of AdvancedCharge rejects any charging mode change.
                    if (battChargeModePref == BatteryChargeMode.AdvancedCharge)
                    {
                        // Rejected because advanced charge is on.
                        throw new Exception("Charging Mode cannot be changed because Advanced Charge Policy is enabled");
                    }

                    // Check whether dynamic charge is enabled.
                    var enabled = false;
                    // If the dynamic charge state cannot be read, it counts as off and the change
                    // is allowed.
                    try
                    {
                        // Reads "IDynamicCharge.State" through the static Instance.
                        enabled = Plugin<SystemPowerConfiguration>.Instance.GetOtherPluginState("IDynamicCharge");
                    }
                    catch (Exception ex)
                    {
                        // Logs the failure and goes on with enabled left false.
                        _Logger.Error("Try to get dynamic charge state failed: ", ex);
                    }

                    // Enabled dynamic charge blocks the change even when it is not locked.
                    if (enabled)
                    {
                        // Rejected because dynamic charge is on.
                        throw new Exception("Charging Mode cannot be changed because Dynamic Charge Policy is enabled");
                    }

                    // All checks passed.
                    break;

                // Advanced charge is guarded by GPO, then a locked dynamic charge, then a locked
                // charging mode.
                case AdvancedChargeStateSettingName:

                    // GPO checks apply only when DPM is installed.
                    if (DPMInfo.IsInstalled)
                    {
                        // Either charge-related GPO flag blocks the change.
                        if (DPMInfo.IsChargingModeGPOEnabled ||
                            DPMInfo.IsAdvancedChargeGPOEnabled)
                        {
                            // Rejects with the advanced charge GPO message.
                            throw new Exception(DPMGPOAdvancedChargeErrorMsg);
                        }
                    }

                    //Advanced Charge cannot be changed because Dynamic Charge Policy is enabled and locked
                    if (IsDynamicChargeEnabledAndLocked())
                    {
                        // Rejected only when dynamic charge is both enabled and locked.
                        throw new Exception("Advanced Charge cannot be changed because Dynamic Charge Policy is enabled and locked");
                    }

                    //Advanced Charge cannot be changed because Charging Mode Policy is enabled and locked
                    if (IsChargingModeLocked())
                    {
                        // A locked charging mode blocks advanced charge whatever its value.
                        throw new Exception("Advanced Charge cannot be changed because Charging Mode Policy is enabled and locked");
                    }

                    // All checks passed.
                    break;
            }
        }

        /// <summary>
        /// Pres the settings change.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ValueChangedEventArgs" /> instance containing the event data.</param>
        private void PluginSettings_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Runs for every change, internal or external, after it has been accepted.
            _Logger.Info($"{nameof(PluginSettings_ValueChanged)}: LastPart {e.Name.LastPart}, ValueFrom {e.ValueFrom}, ValueTo {e.ValueTo}");

            // Reactions depend on the last segment of the setting name.
            switch (e.Name.LastPart)
            {
                // Turning sync on re-applies the current thermal mode to the power slider and sets
                // Busy. Turning it off puts the state back to Active only if it was Busy.
                case SyncThermalModeAndWindowsPowerSliderName:
                    // CanSync decides which branch runs.
                    if (UsttEppMappingUtility.CanSync)
                    {
                        // Without a power management service, the apply is skipped but the state
                        // still becomes Busy.
                        if (_Powermanagement != null)
                        {
                            // Pushes the current thermal mode to the slider.
                            UsttEppMappingUtility.ApplyUsttToEppAsync(_Powermanagement.GetUsttInformation().CurrentThermalMode);
                        }
                        // Marks the plugin busy.
                        PluginStateInfo = Contract.Common.PluginStateInfo.Busy;
                    }
                    else
                    {
                        // Any state other than Busy, such as a soft dependency failure, is left as
                        // it is.
                        if (PluginStateInfo == Contract.Common.PluginStateInfo.Busy)
                        {
                            // Returns from Busy to Active.
                            PluginStateInfo = Contract.Common.PluginStateInfo.Active;
                        }
                    }
                    //Send notification for Telemetry
                    UsttEppMappingUtility.NotifyClientRefresh(SyncThermalModeAndWindowsPowerSliderName, e.ValueFrom, e.ValueTo);

                    // The sync toggle sends no USTTStateChanged notification.
                    return;

                // These three settings share one router-wide notification.
                case ThermalModeSettingName:
                // A peak shift state change also sends the USTTStateChanged notification.
                case PeakShiftStateSettingName:
                // A threshold change sends the same notification.
                case PeakShiftBatteryThresholdSettingName:
                    //Notify the thermal mode state change
                    CommandRouter.NotifyAll(SystemPowerConfigurationEvent.USTTStateChanged, @"ThermalMode Optimized state", new List<NotificationArgument>()
                    { { "ThermalMode State", e.ValueTo } });

                    //Send notification for Telemetry
                    UsttEppMappingUtility.NotifyClientRefresh(e.Name.LastPart, e.ValueFrom, e.ValueTo);

                    // Every router subscriber receives the new value under "ThermalMode State",
                    // even when a peak shift setting changed.
                    break;

                // Charge settings only trigger a client refresh.
                case ChargingModeSettingName:
                // Advanced charge state changes are handled the same way.
                case AdvancedChargeStateSettingName:

                    // Sends the setting name and both values.
                    UsttEppMappingUtility.NotifyClientRefresh(e.Name.LastPart, e.ValueFrom, e.ValueTo);

                    // Other setting names get no reaction.
                    break;
            }
        }

        /// <summary>
        /// Determines whether [is internal request].
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [is internal request]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsInternalRequest()
           => !RequestContext.IsExternal(out ExternalRequestContext _);

        /// <summary>
        /// Pres the settings changing.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MetadataChangingEventArgs" /> instance containing the event data.</param>
        /// <exception cref="System.Exception">
        /// </exception>
        private void PluginSettings_MetadataChanging(object sender, MetadataChangingEventArgs e)
        {
            // Internal requests skip these checks, as in ValueChanging.
            if (IsInternalRequest())
            {
                // Internal metadata writes, such as those made by OnActivate, are never rejected.
                return;
            }

            // These checks cover only fan failure and the GPO flags, not the dynamic charge and
            // lock rules that ValueChanging applies.
            switch (e.Name.LastPart)
            {
                // The thermal mode and the sync toggle share the same guards.
                case ThermalModeSettingName:
                // The sync toggle uses the same thermal checks.
                case SyncThermalModeAndWindowsPowerSliderName:

                    // With no power management service, ?. yields null, which is not FanOn, so the
                    // change is rejected with the fan failure message.
                    if (_Powermanagement?.GetUsttInformation().FanFailureMode != FanFailureModesEnum.FanOn)
                    {
                        // Rejects the metadata change.
                        throw new Exception(FanFailureErrorMsg);
                    }

                    // A DPM thermal GPO blocks the metadata change.
                    if (DPMInfo.IsInstalled && DPMInfo.IsThermalModeGPOEnabled)
                    {
                        // Rejects with the thermal GPO message.
                        throw new Exception(DPMGPOThermalModeErrorMsg);
                    }
                    // The thermal checks passed.
                    break;

                // The peak shift settings check only the GPO flag.
                case PeakShiftStateSettingName:
                // The threshold shares the state's rule.
                case PeakShiftBatteryThresholdSettingName:

                    // GPO applies only when DPM is installed.
                    if (DPMInfo.IsInstalled && DPMInfo.IsPeakShiftGPOEnabled)
                    {
                        // Rejects with the peak shift GPO message.
                        throw new Exception(DPMGPOPeakShiftErrorMsg);
                    }
                    // The peak shift check passed.
                    break;

                // The charging mode metadata checks only the GPO flags.
                case ChargingModeSettingName:

                    // GPO checks apply only when DPM is installed.
                    if (DPMInfo.IsInstalled)
                    {
                        // Either charge-related flag blocks the change.
                        if (DPMInfo.IsChargingModeGPOEnabled ||
                            DPMInfo.IsAdvancedChargeGPOEnabled)
                        {
                            // Rejects with the charging mode GPO message.
                            throw new Exception(DPMGPOChargingModeErrorMsg);
                        }
                    }
                    // The charging mode check passed.
                    break;

                // The advanced charge metadata checks only the GPO flags.
                case AdvancedChargeStateSettingName:

                    // GPO checks apply only when DPM is installed.
                    if (DPMInfo.IsInstalled)
                    {
                        // Either charge-related flag blocks the change.
                        if (DPMInfo.IsChargingModeGPOEnabled ||
                            DPMInfo.IsAdvancedChargeGPOEnabled)
                        {
                            // Rejects with the advanced charge GPO message.
                            throw new Exception(DPMGPOAdvancedChargeErrorMsg);
                        }
                    }
                    // The advanced charge check passed.
                    break;
            }
        }

        /// <summary>
        /// Has no internal-request filter, so OnActivate's own possibleValues write for ThermalMode
        /// also triggers a re-apply here.
        /// </summary>
        private void PluginSettings_MetadataChanged(object sender, MetadataChangedEventArgs e)
        {
            // Only ThermalMode metadata changes get a reaction.
            switch (e.Name.LastPart)
            {
                // Re-applies the current thermal mode when syncing is possible and the service
                // exists.
                case ThermalModeSettingName:
                    // Both conditions are required before the apply.
                    if (UsttEppMappingUtility.CanSync && _Powermanagement != null)
                    {
                        // The thermal mode is pushed to the slider, as at activation.
                        UsttEppMappingUtility.ApplyUsttToEppAsync(_Powermanagement.GetUsttInformation().CurrentThermalMode);
                    }
                    // Other metadata changes are ignored.
                    break;
            }
        }

        /// <summary>
        /// Handles PowerManager event changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="powerMode"></param>
        private void PowerSaver_EventOccurred(object sender, EffectivePowerMode powerMode)
        {
            // Logs each power mode change received from Windows.
            _Logger.Info($"{nameof(PowerSaver_EventOccurred)} {powerMode}");
            // Sync runs in the other direction here, from the Windows power slider to thermal
            // mode, and only when syncing is possible.
            if (UsttEppMappingUtility.CanSync)
            {
                // Applies the slider's power mode to the thermal setting.
                UsttEppMappingUtility.ApplyEppToUsttAsync(powerMode);
            }
        }

        #endregion SettingsHandlers

        /// <summary>
        /// True only when the dynamic charge State value is true and its metadata is locked. A
        /// missing item or any exception gives false.
        /// </summary>
        private bool IsDynamicChargeEnabledAndLocked()
        {
            // Any failure while reading gives false.
            try
            {
                // Reads through the static Instance and the shared ISettings service, because the
                // setting belongs to another plugin, not to PluginSettings.
                var dynamicChargeItem = Plugin<SystemPowerConfiguration>.Instance.CommandRouter.Get<ISettings>()?.GetItem(new SettingsName("IDynamicCharge.State"));

                // A missing item or a null value counts as not enabled.
                var enabled = (bool?)dynamicChargeItem?.Value.Invariant == true;
                // Missing metadata counts as not locked.
                var locked = dynamicChargeItem?.Metadata?.IsLocked == true;

                // Both conditions are required.
                return enabled && locked;
            }
            catch (Exception ex)
            {
                // Logged at Info level; the result becomes false.
                _Logger.Info("Try to get dynamic charge state failed: ", ex);
            }

            // Reached only after an exception.
            return false;
        }

        /// <summary>
        /// Fills the charging status, plug state, charge rate, remaining time and charge level from
        /// one battery report plus a plug-state query.
        /// </summary>
        private void GetSystemChargingStatus(int systemIndex, BatteryInfo battery)
        {
            // The report is read for the given slot.
            var batteryReport = _Powermanagement.GetBatteryReport(systemIndex);

            // Copied straight from the report.
            battery.ChargingStatus = batteryReport.ChargeStatus;

            //Gets if the system is plugged in
            battery.IsPluggedIn = _Powermanagement.IsSystemPluggedIn();

            //Get charge rate
            if (batteryReport.ChargeStatus == BatteryChargeStatusEnum.Charging && batteryReport.ChargeRateInMilliwatts != -1 && batteryReport.FullChargeCapacityInMilliwattHours > 0)
            {
                // The rate is given as a percentage of full capacity per hour. For example, 15000
                // mW into a 60000 mWh battery gives 15000 * 100 / 60000 = 25. The value -1 marks a
                // reading as unavailable.
                battery.ChargeRate = batteryReport.ChargeRateInMilliwatts * 100 / batteryReport.FullChargeCapacityInMilliwattHours;
            }
            else if (batteryReport.ChargeStatus == BatteryChargeStatusEnum.Discharging && batteryReport.ChargeRateInMilliwatts != -1 && batteryReport.FullChargeCapacityInMilliwattHours != -1
                && batteryReport.FullChargeCapacityInMilliwattHours != 0)
            {
                // The discharging branch uses the same formula. In any status other than charging
                // or discharging, or with unavailable readings, ChargeRate is not assigned.
                battery.ChargeRate = batteryReport.ChargeRateInMilliwatts * 100 / batteryReport.FullChargeCapacityInMilliwattHours;
            }

            //Pass the estimated time remaining
            battery.EstimatedRemainTime = batteryReport.EstimatedUsageTimeRemaining;

            //Find out state of charge here.
            battery.ChargeLevel = batteryReport.ChargeLevel;
        }

        /// <summary>
        /// Get charge modes
        /// </summary>
        /// <param name="batteryProperty">Battery property returned by drive</param>
        /// <param name="battery">Battery Info passed to UI</param>
        private void GetChargeModes(BatteryProperty batteryProperty, BatteryInfo battery)
        {
            //Populate with the available charge modes
            battery.AvailableChargeModes = new List<BatteryChargeMode>();
            // The list is replaced on every call. Modes are added in the order Std, Expr, Ac,
            // Adaptive, Custom.
            if (batteryProperty.SupportsStandardChargingMode)
            {
                // Adds Std.
                battery.AvailableChargeModes.Add(BatteryChargeMode.Std);
            }
            // Express support adds Expr.
            if (batteryProperty.SupportsExpressChargingMode)
            {
                // Adds Expr.
                battery.AvailableChargeModes.Add(BatteryChargeMode.Expr);
            }
            // Predominately-AC support adds Ac.
            if (batteryProperty.SupportsPredominatelyAcChargingMode)
            {
                //P2.2 changed so that Primarily AC mode is presented to user
                battery.AvailableChargeModes.Add(BatteryChargeMode.Ac);
            }
            // Auto support is shown as Adaptive.
            if (batteryProperty.SupportsAutoChargingMode)
            {
                // Adds Adaptive.
                battery.AvailableChargeModes.Add(BatteryChargeMode.Adaptive);
            }
            // Custom limits are copied only when custom mode is supported; otherwise
            // CustomChargeModeSettings is not assigned here.
            if (batteryProperty.SupportsCustomChargingMode)
            {
                // Custom is added last, before its limits are filled in.
                battery.AvailableChargeModes.Add(BatteryChargeMode.Custom);

                // Fill the custom charge mode settings
                battery.CustomChargeModeSettings = new CustomChargeModeSettings(batteryProperty.CurrentStartChargingLimit,
                    batteryProperty.CurrentStopChargingLimit,
                    batteryProperty.AllowableStartChargingLimit,
                    batteryProperty.AllowableStopChargingLimit,
                    batteryProperty.Granularity);
            }
        }

        /// <summary>
        /// Determine charge mode modifiable state
        /// </summary>
        /// <param name="battery">Battery object passed to UI</param>
        /// <param name="batteryProperty">Battery property returned back from drive</param>
        /// <returns></returns>
        private static BatteryChargeModeModifyFlag DetermineChargeModeModifyState(BatteryInfo battery, BatteryProperty batteryProperty)
        {
            // The decision uses the driver's current charge mode, not the BatteryChargeMode cast
            // stored on the info object.
            BatteryChargeModeEnum currentChargeMode = batteryProperty.CurrentChargeMode;
            if (currentChargeMode == BatteryChargeModeEnum.AdvancedCharging)
            {
                // Advanced charging is reported as such, whatever modes are available.
                return BatteryChargeModeModifyFlag.AdvancedChargeEnabled;
            }
            else if (currentChargeMode == BatteryChargeModeEnum.DynamicChargingMode)
            {
                // Dynamic charging gets its own flag.
                return BatteryChargeModeModifyFlag.DynamicChargingMode;
            }
            else if (currentChargeMode == BatteryChargeModeEnum.Auto ||
                    currentChargeMode == BatteryChargeModeEnum.Primarily_AC ||
                    currentChargeMode == BatteryChargeModeEnum.Standard ||
                    currentChargeMode == BatteryChargeModeEnum.ExpressCharge)
            {
                // The four standard modes are modifiable only when at least one mode is available
                // to choose from.
                if (battery.AvailableChargeModes.Count >= 1)
                {
                    // At least one mode is available.
                    return BatteryChargeModeModifyFlag.Modifyable;
                }
                else
                {
                    // Returned when the list is empty.
                    return BatteryChargeModeModifyFlag.ChargeModeNotModifyable;
                }
            }
            else if (currentChargeMode == BatteryChargeModeEnum.CustomChargingMode)
            {
                // when a custom charge range is set, disable changing charging mode and advanced charge. 
                // The spc UI detects CustomChargeMode state perform the lock
                return BatteryChargeModeModifyFlag.Modifyable;
            }
            else
            {
                // Any other current mode is not modifiable.
                return BatteryChargeModeModifyFlag.ChargeModeNotModifyable;
            }
        }

        /// <summary>
        /// Convert BattHealhIndex to HealthState
        /// </summary>
        /// <param name="battHealthIndex">The battery health index.</param>
        /// <returns>HealthState enum</returns>
        private BatteryHealthState ConvertBattHealthIndexToHealthState(BatteryHealthEnum battHealthIndex)
        {
            //Following BattHealth to HealthState mapping
            switch (battHealthIndex)
            {
                // Each known health index maps to the state of the same name.
                case BatteryHealthEnum.Good:
                    // Good maps to Good.
                    return BatteryHealthState.Good;
                // Fair maps to Fair.
                case BatteryHealthEnum.Fair:
                    // Returns Fair.
                    return BatteryHealthState.Fair;
                // Poor maps to Poor.
                case BatteryHealthEnum.Poor:
                    // Returns Poor.
                    return BatteryHealthState.Poor;
                // FailedValidation maps to FailedValidation.
                case BatteryHealthEnum.FailedValidation:
                    // Returns FailedValidation.
                    return BatteryHealthState.FailedValidation;
                // Every other value, including ones added later, becomes Unknown.
                default: //Unknown
                    // Returns Unknown.
                    return BatteryHealthState.Unknown;
            }
        }

        /// <summary>
        /// Determine if charging mode is locked.
        /// </summary>
        /// <returns>True if charging mode settings are locked.</returns>
        private bool IsChargingModeLocked()
        {
            // A read failure counts as not locked.
            try
            {
                // A missing item or missing metadata gives false.
                return PluginSettings.GetItem(new SettingsName(ChargingModeSettingName))?.Metadata?.IsLocked == true;
            }
            catch (Exception ex)
            {
                // Logged at Info level.
                _Logger.Info("Try to get charging mode locked state failed: ", ex);
            }

            // Reached only after an exception.
            return false;
        }

        /// <summary>
        /// Determine if advanced charge is enabled and locked.
        /// </summary>
        /// <returns>True is advanced charge is enabled and locked.</returns>
        private bool IsAdvancedChargeEnabledAndLocked()
        {
            // True only when this plugin's advanced charge value is true and locked; any failure
            // gives false.
            try
            {
                // Read from this plugin's own settings.
                var advChargeState = PluginSettings.GetItem(new SettingsName(AdvancedChargeStateSettingName));

                // A missing item or a null value counts as not enabled.
                var enabled = (bool?)advChargeState?.Value.Invariant == true;
                // Missing metadata counts as not locked.
                var locked = advChargeState?.Metadata?.IsLocked == true;

                // Both conditions are required.
                return enabled && locked;
            }
            catch (Exception ex)
            {
                // Logged at Info level.
                _Logger.Info("Try to get advanced charge state failed: ", ex);
            }

            // Reached only after an exception.
            return false;
        }

        #region Toast
        /// <summary>
        /// Restore the BIOS alerts.
        /// </summary>
        /// <param name="exceptionFriendlyNames"></param>
        /// <returns> true if restore succeeded</returns>
        public bool RestoreBIOSAlerts(List<string> exceptionFriendlyNames = null)
        {
            // With DPM installed, this throws instead of returning false, and the throw happens
            // outside the try, so the caller receives it.
            if (DPMInfo.IsInstalled)
            {
                // The caller receives this exception.
                throw new Exception($"DPM is installed on the current platform");
            }

            //restore alerts
            try
            {
                // A missing toast service throws inside the try and ends in false.
                var disabledNames = _Toast.GetAllDisabledFriendlyNameByContractName("IBiosAlert");
                // With nothing disabled, true is returned without calling the enable method.
                if (disabledNames == null || disabledNames.Count == 0)
                {
                    // There is nothing to restore.
                    return true;
                }

                // Names listed as exceptions stay disabled.
                if (exceptionFriendlyNames != null)
                {
                    // Example: disabled A, B and C with exceptions [B] re-enables only A and C.
                    disabledNames = disabledNames.Where(alert => !exceptionFriendlyNames.Contains(alert)).ToList();
                }

                // The toast service's result is returned unchanged.
                return _Toast.EnableByFriendlyNames(disabledNames);
            }
            catch (Exception ex)
            {
                // Logs the failure and returns false below.
                _Logger.Error("Try to RestoreBIOSAlerts failed: ", ex);
            }

            // Reached only after an exception.
            return false;
        }

        /// <summary>
        /// Hide the BIOS alert when the friend nameis known.
        /// </summary>
        /// <param name="friendlyName">The friendly name.</param>
        /// <returns> true if success</returns>
        public bool HideBIOSAlert(string friendlyName)
        {
            // The name is disabled under the "IBiosAlert" contract, which GetAllDisabledBIOSAlerts
            // and RestoreBIOSAlerts also query.
            try
            {
                // Returns the toast service's result.
                return _Toast.DisableByFriendlyName(friendlyName, "IBiosAlert");
            }
            catch (Exception ex)
            {
                // The log names the alert.
                _Logger.Error($"Try to RestoreBIOSAlerts for {friendlyName} failed: ", ex);
            }

            // Reached only after an exception.
            return false;
        }

        /// <summary>
        /// Get all disabled BIOS alert used for loading setting from DPM gpo.
        /// </summary>
        /// <returns> list of disabled BIOS alerts</returns>
        public List<string> GetAllDisabledBIOSAlerts()
        {
            // The service's list is passed through unchanged; RestoreBIOSAlerts treats a null list
            // as empty.
            try
            {
                // Queries the "IBiosAlert" contract.
                return _Toast.GetAllDisabledFriendlyNameByContractName("IBiosAlert");
            }
            catch (Exception ex)
            {
                // Logs the failure.
                _Logger.Error("Try to GetAllDisabledBIOSAlerts failed: ", ex);
            }

            // An exception gives an empty list, not null.
            return new List<string>();
        }
        #endregion
    }
}
