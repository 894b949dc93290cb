using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;

namespace Torritix.Optimizer.Cli
{
    /// <summary>
    /// How the CLI shows settings and failures: a setting by its name without the contract's
    /// leading "I" (aliases applied), its value, lock state and supported values.
    /// </summary>
    internal static class SettingsOutput
    {
        public static string DisplayName(SettingsItem item)
        {
            return CliContractMapping.PostProcessForRename(Regex.Replace(item.Name.Invariant.ToString(), "^I", ""));
        }

        public static void Print(SettingsItem item)
        {
            var supportedValues = item.Metadata.SupportedValues;
            Console.WriteLine(DisplayName(item) + " = " + item.Value.Localized + "; Locked = " + item.Metadata.IsLocked
                + (item.Metadata.IsReadOnly ? "; ReadOnly" : string.Empty)
                + (supportedValues?.Length > 0 ? "; SupportedValues = " + string.Join(", ", supportedValues.Select(value => value.Invariant)) : string.Empty));
        }

        public static string Describe(FailResult fail)
        {
            return "Failed: " + fail.FailCode + (string.IsNullOrEmpty(fail.Reason) ? string.Empty : ": " + fail.Reason);
        }
    }
}
