using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract.ClientAnnunciator;
using Torritix.Enterprise.Client.Framework.Contract.PowerManagement;
using Torritix.Enterprise.Client.Framework.Contract.PowerManager;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.SystemPowerConfiguration;

namespace Torritix.Optimizer.Plugin.SystemPowerConfiguration
{
    /// <summary>
    /// Keeps the thermal mode (USTT) and the Windows power slider (its power mode overlay, EPP) in
    /// step while SyncThermalModeAndWindowsPowerSlider is on, and tells clients of changed values.
    /// Battery optimized goes with best power efficiency, optimized performance with balanced, long
    /// running with best performance.
    /// </summary>
    internal static class UsttEppMappingUtility
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UsttEppMappingUtility));

        private static readonly Dictionary<ThermalModeEnum, Guid> _Overlays = new Dictionary<ThermalModeEnum, Guid>
        {
            { ThermalModeEnum.BatteryOptimized, new Guid("961cc777-2547-4f9d-8174-7d86181b8a7a") },
            { ThermalModeEnum.OptimizedPerformance, Guid.Empty },
            { ThermalModeEnum.LongRunning, new Guid("ded574b5-45a0-4f42-8737-46345c09c238") },
        };

        private static IPluginCommandRouter CommandRouter => Plugin<SystemPowerConfiguration>.Instance?.CommandRouter;

        /// <summary>
        /// Whether the user asked for thermal mode and power slider to follow each other.
        /// </summary>
        public static bool CanSync => PersistentSettings.SyncThermalModeAndWindowsPowerSlider.Value;

        /// <summary>
        /// Moves the power slider to the overlay of the thermal mode; Unknown leaves it.
        /// </summary>
        public static Task ApplyUsttToEppAsync(ThermalModeEnum thermalMode) => Task.Run(() =>
        {
            if (!_Overlays.TryGetValue(thermalMode, out Guid overlay))
            {
                return;
            }

            try
            {
                uint result = PowerSetActiveOverlayScheme(overlay);
                if (result != 0)
                {
                    _Logger.Error($"{nameof(ApplyUsttToEppAsync)}({thermalMode}): PowerSetActiveOverlayScheme returned {result}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ApplyUsttToEppAsync)}({thermalMode}) threw ", ex);
            }
        });

        /// <summary>
        /// Sets the thermal mode that goes with the new power mode through the ThermalMode setting,
        /// when the system supports that mode and it is not the current one.
        /// </summary>
        public static Task ApplyEppToUsttAsync(EffectivePowerMode powerMode) => Task.Run(() =>
        {
            var thermalMode = powerMode <= EffectivePowerMode.BatteryOptimized ? ThermalModeEnum.BatteryOptimized
                : powerMode < EffectivePowerMode.Performance ? ThermalModeEnum.OptimizedPerformance
                : ThermalModeEnum.LongRunning;
            try
            {
                var ustt = CommandRouter.Get<IPowerManagement>().GetUsttInformation();
                if (thermalMode == ustt.CurrentThermalMode || ((byte)thermalMode & (byte)ustt.SupportedThermalModes) == 0)
                {
                    return;
                }

                var result = CommandRouter.Get<ISettings>().SetValue(new SettingsName(nameof(ISystemPowerConfiguration) + "." + SystemPowerConfiguration.ThermalModeSettingName), thermalMode.ToString());
                _Logger.Info($"{nameof(ApplyEppToUsttAsync)}({powerMode}): {thermalMode} {result}");
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(ApplyEppToUsttAsync)}({powerMode}) threw ", ex);
            }
        });

        /// <summary>
        /// Tells the clients that a setting or the plugin state changed.
        /// </summary>
        public static void NotifyClientRefresh(string name, object valueFrom, object valueTo)
        {
            try
            {
                var sendResult = CommandRouter?.Get<IClientAnnunciator>()?.SendMessage(new SettingsChangedMessage(typeof(ISystemPowerConfiguration),
                    new List<ChangedSettings>
                    {
                        new ChangedSettings(new SettingsName(nameof(ISystemPowerConfiguration) + "." + name), valueFrom, valueTo)
                    }));
                if (sendResult != SendMessageResult.Success)
                {
                    _Logger.Error($"{nameof(NotifyClientRefresh)}: {name} not sent, result = {sendResult}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"{nameof(NotifyClientRefresh)}: {name} threw ", ex);
            }
        }

        [DllImport("powrprof.dll")]
        private static extern uint PowerSetActiveOverlayScheme(Guid overlaySchemeGuid);
    }
}
