/*
 * Reads and changes client settings through contract calls made by interface and method name,
 * resolving setting names typed by the user without regard to case. A name is first checked and
 * its first segment mapped to a contract interface name; the item is then found by listing its
 * siblings with a wildcard pattern and comparing ignoring case, with a direct fetch as the
 * fallback. SetItemValue checks the read-only flag, beta gating, supported-value lists and type
 * conversion before writing. The proximity, walk-away and charging-mode setters read other
 * settings as preconditions and then delegate to it. LockItem changes only the locked metadata,
 * and ImportItem combines value and lock changes, unlocking a locked item before writing and
 * applying the requested lock afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Torritix.Obviria.FrameworkCore;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Optimizer.Cli.Exceptions;
using PlatformType =
    Torritix.Enterprise.Client.Framework.Contract.ProximitySensor.PlatformType;

namespace Torritix.Optimizer.Cli
{
    /// <summary>
    /// Holds no instance state; every lookup and write goes through the static helpers below, so
    /// instance and static entry points behave the same.
    /// </summary>
    internal abstract class SettingsAction : BaseAction
    {
        [ExcludeFromCodeCoverage]
        private static Result SetValue(SettingsName name, object value)
        {
            // The contract result is cast directly to Result, so a return of any other type throws
            // InvalidCastException here.
            return (Result)InvokeContractMethod(
                "ISettings",
                nameof(ClientUtility.ClientReference.Settings.SetValue),
                name, value);
        }

        [ExcludeFromCodeCoverage]
        private static void SetMetadata(SettingsName name,
            SettingsBaseItemMetadata metadata)
        {
            InvokeContractMethod("ISettings",
                nameof(ClientUtility.ClientReference.Settings.SetMetadata),
                name, metadata);
        }

        [ExcludeFromCodeCoverage]
        private static IReadOnlyList<SettingsItem> GetItemList(string pattern = "*")
        {
            return
                (IReadOnlyList<SettingsItem>)InvokeContractMethod(
                    "ISettings",
                    nameof(ClientUtility.ClientReference.Settings.GetItemList),
                    pattern);
        }

        [ExcludeFromCodeCoverage]
        private static SettingsItem GetItem(string settingsName)
        {
            return (SettingsItem)InvokeContractMethod(
                "ISettings",
                nameof(ClientUtility.ClientReference.Settings.GetItem),
                new SettingsName(settingsName));
        }


        /// <summary>
        /// Takes the first dot segment of each item name, skips items where it is empty, strips one
        /// leading "I", removes duplicates and then applies the rename mapping; for example
        /// "IProximitySensor.State" yields "ProximitySensor" before the rename is applied.
        /// </summary>
        public IReadOnlyList<string> GetCategoryList()
        {
            return
                GetItemList()
                    .Where(item => !string.IsNullOrEmpty(item.Name.Invariant.ToString().Split('.')[0]))
                    .Select(item => Regex.Replace(item.Name.Invariant.ToString().Split('.')[0], "^I", ""))
                    .Distinct()
                    .Select(CliContractMapping.PostProcessForRename)
                    .ToList();
        }

        /// <summary>
        /// Uses the same filter as GetCategoryList, so an item named "" or ".X" is never returned.
        /// </summary>
        public IReadOnlyList<SettingsItem> GetAllItems()
        {
            return
                GetItemList()
                    .Where(item => !string.IsNullOrEmpty(item.Name.Invariant.ToString().Split('.')[0]))
                    .ToList();
        }

        protected SettingsAction(CommandOptionRule commandOptionRule) : base(commandOptionRule)
        {
        }

        /// <summary>
        /// Turns a category typed in any case into the exact interface name; for example
        /// "proximitysensor" becomes "IProximitySensor" if such an interface exists. If the
        /// contract assembly is not loaded or no interface matches, the input is returned with only
        /// "I" prefixed and its casing unchanged.
        /// </summary>
        private static string GetContractIgnoreCase(string categoryName)
        {
            categoryName = "I" + categoryName;
            var contractAssembly = AppDomain.CurrentDomain.GetAssemblies().Where(assembly => assembly.GetName().Name == "Torritix.Enterprise.Client.Framework.Contract").FirstOrDefault();
            if (contractAssembly != null)
            {
                // Only interfaces in that one assembly that implement IContract are candidates,
                // and the first one whose name matches ignoring case wins.
                var matchingType = contractAssembly.GetTypes().Where((Type item) => item.IsInterface && item.GetInterfaces().Any(subItem => subItem == typeof(IContract))).ToList().Where((Type contractType) => string.Equals(categoryName, contractType.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (matchingType != null)
                {
                    categoryName = matchingType.Name;
                }
            }
            return categoryName;
        }

        /// <summary>
        /// Only the first segment is rewritten; later segments keep the caller's casing, so
        /// "proximitysensor.state" becomes "IProximitySensor.state". Lookups then compare whole
        /// names ignoring case.
        /// </summary>
        private static string AdjustSettingName(string settingName)
        {
            // Validation runs on the name as typed, before the "I" prefix is added.
            CheckSettingItemName(settingName);
            string[] split = settingName.Split('.');
            split[0] = GetContractIgnoreCase(split[0]);
            return string.Join(".", split);
        }

        private static void CheckSettingItemName(string settingItemName)
        {
            // The first segment is compared to "LorveVan" using ordinal, case-sensitive equality
            // on the raw name, so only that exact spelling is caught by the legacy rule.
            var legacyMetrics = new string[4] { "LorveVan", "Suggestions", "StickyBanners", "Urls" };
            string[] split = settingItemName.Split('.');
            // Rejects names with fewer than two parts or an empty part, such as "A." or "A..B",
            // and the four-part names under LorveVan.Suggestions,
            // StickyBanners or Urls, which are reported as not found.
            if (split.Length < 2 || (split.Any(slice => string.IsNullOrEmpty(slice)) || (split.Length == 4 && split[0].Equals(legacyMetrics[0]) && (split[1].Equals(legacyMetrics[1], StringComparison.Ordinal) || split[1].Equals(legacyMetrics[2], StringComparison.Ordinal) || split[1].Equals(legacyMetrics[3], StringComparison.Ordinal)))))
            {
                throw new InvalidValueProvidedException("Setting property \"" + settingItemName + "\" not found");
            }
        }

        /// <summary>
        /// Replaces the last segment with "*" so a single list call returns the item's siblings;
        /// for example "IProximitySensor.state" becomes "IProximitySensor.*". Callers pass names
        /// already checked to have at least two segments.
        /// </summary>
        private static string GetSettingPattern(string settingName)
        {
            string[] split = settingName.Split('.');
            split[split.Length - 1] = "*";
            return string.Join(".", split);
        }

        [ExcludeFromCodeCoverage]
        public SettingsItem GetItemIgnoreCase(string name)
        {
            string settingName = AdjustSettingName(name);
            // If no sibling matches ignoring case, the exact adjusted name is fetched directly,
            // and that result may be null.
            return GetItemList(GetSettingPattern(settingName)).FirstOrDefault(item => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase)) ?? GetItem(settingName);
        }

        [ExcludeFromCodeCoverage]
        public IReadOnlyList<SettingsItem> GetItemListByCategory(string category)
        {
            string contractName = GetContractIgnoreCase(category);
            // Keeps only items whose first segment equals the resolved contract name, ignoring
            // case.
            return (from item in GetItemList(contractName + ".*")
                    where string.Equals(item.Name.Invariant.ToString().Split(new char[1] { '.' })[0], contractName, StringComparison.OrdinalIgnoreCase)
                    select item).ToList();
        }

        public static Result SetItemValue(string name, object value)
        {
            string settingName = AdjustSettingName(name);

            // Internal items are excluded from this case-insensitive match; if nothing matches,
            // the adjusted name is fetched exactly as written.
            var setting = GetItemList(GetSettingPattern(settingName)).Where(x => x.Metadata.IsInternal == false).FirstOrDefault(item => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase));
            if (setting == null)
            {
                setting = GetItem(settingName);
                if (setting == null)
                {
                    return SettingsChangeResult.Fail(FailCode.UnsupportedSetting, "The setting name may be invalid or not present at this time because the parent feature has been disabled.");
                }
            }

            // Read-only settings are refused before any value is parsed or converted.
            if (setting.Metadata.IsReadOnly)
            {
                return SettingsChangeResult.ReadOnly();
            }
            string stringValue = value.ToString();
            // A boolean listed as a beta feature may only be switched on while
            // ILorveVan.BetaFeatures is true; switching it off is always
            // allowed.
            if ((setting.Value.Invariant is bool) && ("true".Equals(stringValue, StringComparison.OrdinalIgnoreCase)) && ((string[])InvokeContractMethod("ILorveVan",
                       nameof(ILorveVan.RetrieveBetaFeaturesList))).Any(feature => feature.Equals(settingName, StringComparison.OrdinalIgnoreCase)) && !(bool)GetItem("ILorveVan.BetaFeatures").Value.Invariant)
            {
                return SettingsChangeResult.Fail(FailCode.NonBetaApp);
            }
            // For a string setting with a supported-value list, the input is matched ignoring case
            // and replaced by the stored spelling; for example, with ["Auto","Manual"] the input
            // "auto" is written as "Auto". Without a list, the value passes through unchanged.
            if (setting.Value.Invariant is string)
            {
                DisplayableValue<string>[] settingValue = setting.Metadata.SupportedValues;
                if (settingValue != null)
                {
                    List<string> supportedValues = settingValue.Select(v => v.Invariant).ToList();
                    int index = supportedValues.FindIndex(x => x.Equals(stringValue, StringComparison.OrdinalIgnoreCase));
                    if (index == -1)
                    {
                        return SettingsChangeResult.Fail(FailCode.InvalidParameter, string.Format("Value ({0}) does not match any of the supported values", value));
                    }
                    value = supportedValues[index];
                }
            }
            else if (setting.Value.Invariant != null)
            {
                // Any other non-null setting is converted from text using the converter for the
                // type of its current value; for example, a bool setting accepts "TRUE" as true.
                // If the current value is null, the input object is written as given.
                TypeConverter converter = TypeDescriptor.GetConverter(setting.Value.Invariant.GetType());
                try
                {
                    value = converter.ConvertFromString(stringValue);
                }
                catch (Exception ex)
                {
                    // A conversion failure surfaces as InvalidValueProvidedException carrying the
                    // converter's message, not as a failed Result.
                    throw new InvalidValueProvidedException(ex.Message);
                }
            }
            // Writes under the stored item's own name, so the service receives its canonical
            // casing rather than the casing the caller typed.
            return SetValue(setting.Name.Invariant, value);
        }

        /// <summary>
        /// All three contract queries run on every call, even when the value is "false".
        /// </summary>
        public Result SetProximitySensorStateValue(string name, string value, bool isForce)
        {
            PlatformType currentPlatform = (PlatformType)InvokeContractMethod("IProximitySensor",
                       nameof(IProximitySensor.GetPlatform));

            bool isLatitudeDesktop = (SensorCategory)InvokeContractMethod("IProximitySensor",
                       nameof(IProximitySensor.GetSensorCategory)) ==
                         SensorCategory.LatitudeDesktop;

            bool isDPeMInstalled = (bool)InvokeContractMethod("IProximitySensor",
                      nameof(IProximitySensor.IsDPeMInstalled));

            // Enabling is blocked only when the platform is one of the three listed, the sensor
            // category is LatitudeDesktop and DPeM is installed. For example, OptiPlex with DPeM
            // installed and value "True" returns UnsupportedField unless isForce is set.
            if ((currentPlatform == PlatformType.OptiPlex
                || currentPlatform == PlatformType.PrecisionMobile
                || currentPlatform == PlatformType.LatitudeDesktop
                ) && isLatitudeDesktop && isDPeMInstalled
                && value.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                if (!isForce)
                {
                    return new FailResult(FailCode.UnsupportedField);
                }

                return SetItemValue(name, value);
            }

            return SetItemValue(name, value);
        }

        public Result SetProximityWalkAwayLockTimer(string name, string value)
        {
            // The timer check applies only when the sensor category is not OnboardSensor.
            bool showLockWalkAwayTimer = !((SensorCategory)InvokeContractMethod("IProximitySensor",
                       nameof(IProximitySensor.GetSensorCategory)) ==
                                           SensorCategory.OnboardSensor);

            SettingsItem proximitySensorState = GetItem("IProximitySensor.State");
            SettingsItem proximitySensorWalkAwayLock = GetItem("IProximitySensor.WalkAwayLock");

            // The write is refused when State is true and WalkAwayLock is false. If either item is
            // missing, the null-conditional makes the test false and the write proceeds.
            if (showLockWalkAwayTimer && (bool?)proximitySensorState?.Value.Invariant == true && (bool?)proximitySensorWalkAwayLock?.Value.Invariant == false)
            {
                return new FailResult(FailCode.LockWalkAwayTimerValueNotSet);
            }

            return SetItemValue(name, value);
        }

        public Result SetPowerChargingModeValue(string name, string value)
        {
            // The value is read before the write so that a write which succeeds but changes
            // nothing can be detected.
            SettingsItem settingBefore = GetItemIgnoreCase(name);
            Result result = SetItemValue(name, value);
            if (Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsChangeResultEx.IsFailed(result))
            {
                return result;
            }

            // The before and after values are compared as strings. Any request that leaves the
            // value unchanged, including one equal to the current value, is reported as
            // SettingLocked.
            if (GetItemIgnoreCase(name).Value.Invariant.ToString() == settingBefore.Value.Invariant.ToString())
            {
                return new FailResult(FailCode.SettingLocked, "Charging Mode is locked and can't be changed.");
            }

            return result;
        }

        public Result SetWalkAwayMuteValue(string name, string value)
        {
            try
            {
                bool isNotOnboardSensor = !((SensorCategory)InvokeContractMethod("IProximitySensor",
                       nameof(IProximitySensor.GetSensorCategory)) ==
                                    SensorCategory.OnboardSensor);


                SettingsItem proximitySensorState =
                    GetItem("IProximitySensor.State");

                SettingsItem proximitySensorLock =
                    GetItem("IProximitySensor.WalkAwayLock");

                SettingsItem proximitySensorLookAwayDetect =
                    GetItem("IProximitySensor.LookAwayDetect");

                SettingsItem proximitySensorKeepAlive =
                  GetItem("IProximitySensor.KeepAlive");

                // Enabling requires a non-onboard sensor with State true and at least one of
                // WalkAwayLock, LookAwayDetect or KeepAlive true. A missing item counts as not
                // true, and disabling is never checked.
                if (value.ToLower().Equals("true") && isNotOnboardSensor && (bool?)proximitySensorState?.Value.Invariant == true &&
                    (bool?)proximitySensorLock?.Value.Invariant != true &&
                    (bool?)proximitySensorLookAwayDetect?.Value.Invariant != true &&
                    (bool?)proximitySensorKeepAlive?.Value.Invariant != true
                )
                {
                    return new FailResult(FailCode.UnsupportedField,
                        "Enabling Walk Away Mute requires Walk Away Lock, Look Away Dim, or No Lock On Presence to be enabled.");
                }
                return SetItemValue(name, value);
            }
            catch (Exception)
            {
                // Any exception in the checks or in SetItemValue, including a conversion error, is
                // reported with the same message as the failed precondition.
                return new FailResult(FailCode.UnsupportedField,
                       "Enabling Walk Away Mute requires Walk Away Lock, Look Away Dim, or No Lock On Presence to be enabled.");
            }
        }

        public static Result LockItem(string name, bool isLock)
        {
            string settingName = AdjustSettingName(name);
            // Resolves the item exactly as SetItemValue does, including the internal-item filter
            // and the direct fallback.
            SettingsItem settingItem = GetItemList(GetSettingPattern(settingName)).Where(x => x.Metadata.IsInternal == false).FirstOrDefault((SettingsItem item) => string.Equals(item.Name.Invariant.ToString(), settingName, StringComparison.OrdinalIgnoreCase));
            if (settingItem == null)
            {
                settingItem = GetItem(settingName);
                if (settingItem == null)
                {
                    return SettingsChangeResult.Fail(FailCode.UnsupportedSetting, "The setting name may be invalid or not present at this time because the parent feature has been disabled.");
                }
            }
            if (settingItem.Metadata.IsReadOnly)
            {
                return SettingsChangeResult.ReadOnly();
            }

            // Only the isLocked field is set in the metadata passed here. SetMetadata returns
            // nothing, so Success is reported whenever no exception is thrown.
            SetMetadata(settingItem.Name.Invariant,
                new SettingsBaseItemMetadata(isLocked: (Optional<bool>)isLock));
            return SettingsChangeResult.Success();
        }

        public static Result ImportItem(string name, object value, bool isLocked)
        {
            // The item is fetched directly by its adjusted name, whereas LockItem and SetItemValue
            // each resolve the name again themselves.
            var storedSetting = GetItem(AdjustSettingName(name));
            if (storedSetting == null)
            {
                return SettingsChangeResult.Fail(FailCode.UnsupportedSetting, "The setting name may be invalid or not present at this time because the parent feature has been disabled.");
            }
            // The incoming value is cast to string and compared to the localized display value,
            // not the invariant one; a non-string value makes the cast throw.
            if ((string)value == storedSetting.Value.Localized && isLocked == storedSetting.Metadata.IsLocked)
            {
                return SettingsChangeResult.Success();
            }
            else if ((string)value == storedSetting.Value.Localized)
            {
                // The value is already current, so only the lock state is applied.
                return LockItem(name, isLocked);
            }
            else
            {
                if (storedSetting.Metadata.IsLocked)
                {
                    // A locked item is unlocked before the write, and the requested lock state is
                    // applied after it whatever the write returned.
                    LockItem(name, false);
                }
                Result toReturn = SetItemValue(name, value);
                LockItem(name, isLocked);
                // Only the write's result is returned; the results of the LockItem calls are
                // ignored.
                return toReturn;
            }

        }
    }
}
