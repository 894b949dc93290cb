/*
 * Declares one persisted boolean setting with a default of false, read and written through the Get
 * and Set helpers inherited from Config.
 */
using System.Diagnostics.CodeAnalysis;
using Torritix.Obviria.Configuration;
using Torritix.Enterprise.Client.Framework.Settings;

namespace Torritix.Optimizer.Plugin.SystemPowerConfiguration
{
    [ExcludeFromCodeCoverage]
    public sealed class PersistentSettings : Config<PersistentSettings>
    {
        static PersistentSettings()
        {
        }

        public static ConfigItem<bool> SyncThermalModeAndWindowsPowerSlider
        {
            get
            {
                // The metadata limits the value to the strings "True" and "False", allows no value
                // outside that list, and leaves the setting neither read-only nor hidden.
                return Get(defaultValue: false, metadata: new SettingsMetadata("Sync ThermalMode And Windows Power Slider",
                    allowedValues: new string[] { "True", "False" },
                    allowValuesNotInDiscreteList: false, readOnly: false, hidden: false
                ));
            }
            set
            {
                Set(value.GetValue());
            } }
    }
}
