using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Optimizer.Cli.Actions
{
    /// <summary>
    /// Sets a value; the presence-sensor and charging-mode settings go through their own rules.
    /// The setting is printed as it is after the change.
    /// </summary>
    internal sealed class SetAction : SettingsAction
    {
        public SetAction()
            : base(new CommandOptionRule("set", "Sets a setting's value; --force turns the presence sensor on where its platform rule refuses it", new[] { "name", "value" }, flags: new[] { "force" }))
        {
        }

        public override Result Execute(IReadOnlyDictionary<string, string> options)
        {
            var name = CliContractMapping.PreProcessNameMapping(options["name"]);
            var value = options["value"];
            Result result;
            switch (name.ToLowerInvariant())
            {
                case "proximitysensor.state":
                    result = SetProximitySensorStateValue(name, value, options.ContainsKey("force"));
                    break;
                case "proximitysensor.walkawaylocktimer":
                    result = SetProximityWalkAwayLockTimer(name, value);
                    break;
                case "proximitysensor.walkawaymute":
                    result = SetWalkAwayMuteValue(name, value);
                    break;
                case "systempowerconfiguration.chargingmode":
                    result = SetPowerChargingModeValue(name, value);
                    break;
                default:
                    result = SetItemValue(name, value);
                    break;
            }

            if (result.IsSucceeded())
            {
                SettingsOutput.Print(GetItemIgnoreCase(name));
            }

            return result;
        }
    }
}
