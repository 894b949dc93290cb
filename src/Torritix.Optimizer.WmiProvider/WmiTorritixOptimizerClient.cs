#nullable enable

using System;
using System.Reflection;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Optimizer.WmiProvider
{
    static class WmiTorritixOptimizerClient
    {
        static readonly Torritix.Enterprise.Client.Framework.Contract.ClientInfo _ClientInfo = new Torritix.Enterprise.Client.Framework.Contract.ClientInfo("doWmiProv.Client", Assembly.GetExecutingAssembly().GetName().Version);
        static CommandRouterClient? _Client = null;
        static SettingsProxy? _Settings = null;
        static LorveVanProxy? _Configuration = null;

        private static bool InitClient(bool force_reinit)
        {
            if (!force_reinit && _Client != null)
            {
                return true;
            }
            try
            {
                CommandRouterClient _client = new CommandRouterClient(Torritix.Optimizer.Endpoint.TorritixOptimizerCommandRouterId.System, AutoActivate.Yes);
                _Settings = new SettingsProxy(() => { return _client.Create<Torritix.Enterprise.Client.Framework.Contract.Settings.ISettings>(_ClientInfo); });
                _Configuration = new LorveVanProxy(() => { return _client.Create<Torritix.Enterprise.Client.Framework.Contract.LorveVan.ILorveVan>(_ClientInfo); });
                _Client = _client;
                return true;
            }
            catch (Exception e)
            {
                WmiDebug.Error("InitClient: Exception " + e.Message);
                return false;
            }
        }

        /**
         * try converting settings item to wmi attribute
         * @return WmiAttribute, or null if no attribute can be built from the item
         */
        private static WmiAttribute? BuildAttribute(Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsItem item)
        {
            const string langcode = "en-US";
            string name = (string)item.Name.Invariant;
            name = WmiContractMapping.PostProcessForRename(name);
            if (name.StartsWith("I")) {
                name = name.Substring(1);
            }
            else {
                WmiDebug.Info("BuildAttribute: " + name + " is unsupported - skip");
                return null;
            }
            if (item.Metadata.IsInternal) {
                WmiDebug.Info("BuildAttribute: " + name + " is internal - skip.");
                return null;
            }
            WmiDebug.Info("BuildAttribute: name: " + name + " ----------------");
            if (item.Value.Invariant == null)
            {
                WmiDebug.Info("BuildAttribute: skip item with null value");
                return null;
            }
            string displayName = item.Metadata.Description.Localized;
            string currVal = item.Value.Invariant.ToString();
            int possibleValueCount = item.Metadata.SupportedValues?.Length ?? 0;
            String[] possibleVals;
            if (possibleValueCount != 0) {
                possibleVals = new String[possibleValueCount];
                for (int i = 0; i < possibleValueCount; i++)
                {
                    possibleVals[i] = item.Metadata.SupportedValues![i].Invariant;
                    WmiDebug.Info(String.Format("BuildAttribute: possibleVals {0}: {1}", i, possibleVals[i]));
                }
            }
            else {
                possibleValueCount = 1;
                possibleVals = new String[possibleValueCount];
                possibleVals[0] = currVal;
                WmiDebug.Info(String.Format("BuildAttribute: possibleVal {0}: {1}", 0, possibleVals[0]));
            }
            bool readOnly = item.Metadata.IsReadOnly;
            bool isLocked = item.Metadata.IsLocked;
            Type valueType = item.Value.Invariant.GetType();
            // bool => enum
            if (valueType.IsEnum || valueType == typeof(bool) || item.Metadata.SupportedValues?.Length > 0) {
                WmiDebug.Info(String.Format("BuildAttribute: {0}", valueType));
                return new WmiEnumerationAttribute(readOnly, name, langcode, displayName, currVal, possibleVals, isLocked);
            }
            else if (valueType == typeof(string)) {
                WmiDebug.Info(String.Format("BuildAttribute: {0}", valueType));
                return new WmiStringAttribute(readOnly, name, langcode, displayName, currVal, possibleVals, isLocked);
            }
            else if (valueType == typeof(Int64) ||
                 valueType == typeof(Int16) ||
                 valueType == typeof(Int32) ||
                 valueType == typeof(UInt64) ||
                 valueType == typeof(UInt32) ||
                 valueType == typeof(UInt16)) {
                WmiDebug.Info(String.Format("BuildAttribute: {0}", valueType));
                return new WmiIntegerAttribute(readOnly, name, langcode, displayName, currVal, possibleVals, isLocked);
            } else
            {
                WmiDebug.Info(String.Format("BuildAttribute: skip this type {0}", valueType));
                return null;
            }
        }

        private static bool ShouldExclude(SettingsItem item)
        {
            SettingsName name = item.Name.Invariant;
            return (name.PartCount == 4
                && name.FirstPart == "ILorveVan"
                && (name[1] == "Suggestions" || name[1] == "StickyBanners" || name[1] == "Urls"));
        }

        /**
         * @return List of WmiAttribute from DO settings items, or null if DO is down
         */
        public static List<WmiAttribute>? GetAttributes()
        {
            WmiDebug.Info("WmiTorritixOptimizerClient: GetAttributes: enter");
            if (!InitClient(false)) {
                WmiDebug.Info("GetAttributes: no client");
                return null;
            }
            // gets the whole settings list from DO
            IReadOnlyList<SettingsItem>? items = _Settings!.GetItemList();
            if (items == null) {
                WmiDebug.Error("GetAttributes: no settings from DO");
                return null;
            }
            WmiDebug.Info(String.Format("GetAttributes: got {0} settings", items.Count));
            List<WmiAttribute> ret = new List<WmiAttribute>();
            foreach (SettingsItem item in items) {
                if (ShouldExclude(item)) {
                    continue;
                }
                // convert settings items into wmi attribute
                // note there could be some not convertable items
                WmiAttribute? attr = BuildAttribute(item);
                if (attr != null) {
                    ret.Add(attr);
                }
            }
            return ret;
        }

        private static bool IsValidSettingName(string settingItemName) 
        {
            string[] slicedNames = settingItemName.Split(new char[] {'.'});
            if (slicedNames.Length >= 2 && !slicedNames.Any(slice => String.IsNullOrEmpty(slice))) {
                return slicedNames.Length != 4
                    || !(slicedNames[0] == "LorveVan" 
                    && (slicedNames[1] == "Suggestions" || slicedNames[1] == "StickyBanners" || slicedNames[1] == "Urls"));
            }
            return false;
        }

        /**
         * @return WmiAttribute with the given name, or null if DO is down or the attribute name doesn't exist
         */
        public static WmiAttribute? GetAttributeByName(string settingName) 
        {
            WmiDebug.Info("GetAttributeByName: enter");
            if (!InitClient(false)) {
                WmiDebug.Info("GetAttributeByName: no client");
                return null;
            }
            if (!IsValidSettingName(settingName)) {
                WmiDebug.Info("Setting name is invalid");
                return null;
            }
            settingName = WmiContractMapping.PreProcessNameMapping(settingName);
            SettingsItem? item = _Settings!.GetItem(new SettingsName("I" + settingName));
            if (item == null) {
                WmiDebug.Info("GetAttributeByName: no matching attr found");
                return null;
            }
            WmiDebug.Info("GetAttributeByName: found");
            return BuildAttribute(item);
        }

        /**
         * Set value for the given attr
         * @param settingName settings item name
         * @param settingValue the value to set
         * @return status
         */
        public static WmiSetAttributeStatus SetAttributeValue(string settingName, string settingValue)
        {
            WmiDebug.Info("SetAttributeValue: enter");
            if (!InitClient(false)) {
                WmiDebug.Info("SetAttributeValue: no client");
                return WmiSetAttributeStatus.Failed;
            }
            try {
                if (!IsValidSettingName(settingName)) {
                    WmiDebug.Info("Setting name is invalid");
                    return WmiSetAttributeStatus.Failed;
                }
                settingName = WmiContractMapping.PreProcessNameMapping(settingName);
                WmiContractMapping.DemandCompatible(settingName);
                
                Torritix.Enterprise.Client.Framework.Contract.Result result;
                // make sure BetaFeatures is enabled before setting beta feature
                if (String.Equals("true", settingValue, StringComparison.OrdinalIgnoreCase)) 
                {
                    String[] betaFeatures;
                    try {
                        betaFeatures = _Configuration!.RetrieveBetaFeaturesList();    
                    } catch (Exception e) {
                        betaFeatures = new String[] { "INetwork.OptimizeTraffic" };
                        WmiDebug.Error(": Exception on RetrieveBetaFeaturesList :" + e.Message);
                    }
                    if (betaFeatures.Any(feature => feature.Equals("I" + settingName, StringComparison.OrdinalIgnoreCase))) {
                        SettingsItem item = _Settings!.GetItem((SettingsName)"ILorveVan.BetaFeatures");
                        // not allow setting to 1,/!\ since this scenario is unlikely, suppose BetaFeatures is bool here
                        if (!(bool)item.Value.Invariant) {
                            WmiDebug.Info("Cannot turn on this feature when BetaFeatures is disabled");
                            return WmiSetAttributeStatus.Failed;
                        }
                    }
                }
                result = _Settings!.SetValue(new SettingsName("I" + settingName), settingValue);
                if (Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsChangeResultEx.IsSucceeded(result)) {
                    WmiDebug.Info("SetAttributeValue: ret true");
                    return WmiSetAttributeStatus.Success;
                } else {
                    if (Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsChangeResultEx.IsCancelled(result)) {
                        WmiDebug.Info("SetAttributeValue: cancelled !");
                    }
                    else if (Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsChangeResultEx.IsFailed(result)) {
                        WmiDebug.Info("SetAttributeValue: failed ");
                    }
                    else {
                        WmiDebug.Info("SetAttributeValue: why ret false ??? ");
                    }
                    return WmiSetAttributeStatus.Failed;
                }
            } catch (Exception e) {
                WmiDebug.Error("SetAttributeValue: Exception Setting " + settingName + " to Value = " + settingValue + " :" + e.Message);
                return WmiSetAttributeStatus.Failed;
            }
        }

        public static WmiLockAttributeStatus LockAttribute(string settingName, bool locked)
        {
            WmiDebug.Info("LockAttribute: enter");
            if (!InitClient(false)) {
                WmiDebug.Info("LockAttribute: no client");
                return WmiLockAttributeStatus.Failed;
            }
            try {
                if (!IsValidSettingName(settingName)) {
                    WmiDebug.Info("Setting name is invalid");
                    return WmiLockAttributeStatus.Failed;
                }
                // add "I" prefix to settingName as UI doesn't have it
                settingName = WmiContractMapping.PreProcessNameMapping(settingName);
                WmiContractMapping.DemandCompatible(settingName);
                SettingsName name = new SettingsName("I" + settingName);
                Torritix.Obviria.FrameworkCore.Optional<bool> isSuccess = locked;
                var metadata = new Torritix.Enterprise.Client.Framework.Contract.Settings.SettingsBaseItemMetadata(default, default, default, default, isSuccess);
                _Settings!.SetMetadata(name, metadata);
                return WmiLockAttributeStatus.Success;
            }
            catch (Exception modeEx) {
                WmiDebug.Error(String.Format("LockAttribute: Exception setting {0} to Locked {1} :{2}", settingName, locked, modeEx.Message));
                return WmiLockAttributeStatus.Failed;
            }
        }
    }
}
