/*
 * Builds the array of settings this plugin exposes through the settings framework: a BetaFeatures
 * switch plus per-element settings for suggestions, sticky banners and URLs. Each
 * ProxySettingsItem pairs a setting name with a setter delegate, a getter delegate and metadata.
 * For each displayable element, an empty type named after the element ID is emitted into a dynamic
 * assembly and used as the type argument of Status<>. This gives every element its own static
 * status storage, which LorveVan.ConfigureSetting then registers under the section named after the
 * element type.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections.Generic;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Enterprise.Client.Framework;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Settings;
using Torritix.Optimizer.Plugin.LorveVan.DisplayableElements;

namespace Torritix.Optimizer.Plugin.LorveVan
{
    internal sealed class ProxySettings
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ProxySettings));
        /// <summary>
        /// Filled by the static initializer when the class is first used; later reads return the
        /// same array.
        /// </summary>
        internal static ProxySettingsItem[] ProxySettingsItems { get; } = InitProxySettingsItems();

        private static ProxySettingsItem[] InitProxySettingsItems()
        {
            List<ProxySettingsItem> list = new List<ProxySettingsItem>();
            list.Add(new ProxySettingsItem(
                new SettingsName(nameof(BetaFeatures)),
                (value) =>
                {
                    // The new flag is stored first, and turning it on needs nothing more.
                    bool bValue = Convert.ToBoolean(value);
                    Settings.InternalBetaFeatures.Value = bValue;
                    if (bValue)  return SettingsChangeResult.Success(ValueSetState.Applied);
                    // turn off all the beta feature settings when bv isn't displaying
                    var settings = Plugin<LorveVan>.Instance.CommandRouter.Get<ISettings>();
                    // Turning beta visibility off also sets every listed beta feature to false. A
                    // failed result or an exception for one feature is logged and the loop goes
                    // on, and the change still reports Applied.
                    foreach (string item in BetaFeatures.FeatureList)
                    {
                        try
                        {
                            if (SettingsChangeResultEx.IsFailed(settings.SetValue(item, false)))
                            {
                                _Logger.Error("Failed to turn off beta feature " + item);
                            }
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error("Failed to turn off beta feature " + item, ex);
                        }
                    }
                    return SettingsChangeResult.Success(ValueSetState.Applied);
                },
                () => { return (object)(bool)Settings.InternalBetaFeatures.Value; },
                new SettingsMetadata(
                    "Visibility for all Beta features", // empty description means should not show in GUI
                    new string[] { $"{true}", $"{false}" },
                    false,
                    false,
                    false)
                )
            );

            // Element settings follow BetaFeatures in this order: suggestions, sticky banners,
            // then URLs.
            SetupDisplayableElementSettings(list, DisplayableElementType.Suggestion, LorveVan.SupportedSuggestions);
            SetupDisplayableElementSettings(list, DisplayableElementType.StickyBanner, LorveVan.SupportedStickies);
            SetupDisplayableElementSettings(list, DisplayableElementType.URL, LorveVan.Urls);

            return list.ToArray();
        }

        /// <summary>
        /// Appends settings for each element of one type to list. A null element list, an enum
        /// value with no name, or a missing ConfigureSetting method adds nothing for that type.
        /// </summary>
        private static void SetupDisplayableElementSettings(List<ProxySettingsItem> list, DisplayableElementType type, List<DisplayableElement> elements)
        {
            // Map type enum name to plugin name (section)
            string pluginName = Enum.GetName(typeof(DisplayableElementType), type);
            // Enum.GetName returns null for a value with no named member, so such a type is
            // rejected here.
            if (string.IsNullOrEmpty(pluginName))
            {
                _Logger.Error($"Not supported type {type}");
                return;
            }

            if (elements == null)
            {
                _Logger.Error($"{pluginName} not loaded");
                return;
            }

            MethodInfo configureSetting = typeof(LorveVan).GetMethod("ConfigureSetting");
            if (configureSetting == null)
            {
                _Logger.Error("Failed to get ConfigureSetting method");
                return;
            }

            // Each call builds its own run-only dynamic assembly, named with the LorveVan
            // namespace plus the section (for example ending in .Suggestion), so element types of
            // different sections sit in separate modules.
            AssemblyName assemblyName = new AssemblyName { Name = typeof(LorveVan).Namespace + @"." + pluginName };
            ModuleBuilder moduleBuilder = System.AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run).DefineDynamicModule(pluginName);

            foreach (var element in elements)
            {
                // Elements without an ID are skipped, since the ID names both the emitted type and
                // the settings.
                if (string.IsNullOrEmpty(element.ID))
                {
                    _Logger.Warn("ID for " + pluginName + " is missing. Skip the element.");
                    continue;
                }
                // The emitted type has no members and only makes Status<T> a distinct closed type
                // per element. Two elements with the same ID in one section make DefineType throw
                // ArgumentException.
                Type elementType = moduleBuilder.DefineType(element.ID, TypeAttributes.Public).CreateType();
                var statusClass = typeof(Status<>).MakeGenericType(elementType);

                // Value is looked up as a public static property of the closed Status type, and
                // the getter and setter below both capture this PropertyInfo.
                PropertyInfo statusProperty = statusClass.GetProperty("Value", BindingFlags.Static | BindingFlags.Public);

                if (statusProperty == null)
                {
                    _Logger.Error("Failed to get property Value from Status");
                    continue;
                }

                // ConfigureSetting is invoked on the plugin instance, closed over this element's
                // Status type, with the section name as its argument.
                configureSetting.MakeGenericMethod(statusClass).Invoke(Plugin<LorveVan>.Instance, new object[] { pluginName });

                // Add status
                ProxySettingsItem item = new ProxySettingsItem(
                    // setting name = plugin name + "." + component id + "." + setting "Status"
                    new SettingsName(pluginName + "." + element.ID + ".Status"),
                    (value) =>
                    {
                        // The stored value is read fresh on every set, so the checks below compare
                        // against what is persisted.
                        ConfigValue<DisplayableElementStatus> currentStatus = (ConfigValue<DisplayableElementStatus>)statusProperty.GetValue(null, null);
                        // Setting the current value again succeeds without a write, even when that
                        // value is Dismissed.
                        if ((DisplayableElementStatus)currentStatus == (DisplayableElementStatus)value)
                        {
                            return SettingsChangeResult.Success(ValueSetState.Applied);
                        }

                        // Dismissed is final: any change from Dismissed to another status fails
                        // with NotAllowed.
                        if ((DisplayableElementStatus)currentStatus == DisplayableElementStatus.Dismissed)
                        {
                            return SettingsChangeResult.Fail(FailCode.NotAllowed);
                        }

                        // The new status goes through the ConfigValue conversion and is written
                        // back through the static Value property.
                        currentStatus = (DisplayableElementStatus)value;
                        statusProperty.SetValue(null, currentStatus);
                        return SettingsChangeResult.Success(ValueSetState.Applied);
                    },
                    () => { return (DisplayableElementStatus)(ConfigValue<DisplayableElementStatus>)statusProperty.GetValue(null, null); },
                    new SettingsMetadata(
                        element.ID + " Status for " + element.Category + " plugin", // empty description means should not show in GUI
                        Enum.GetNames(typeof(DisplayableElementStatus)),
                        false,
                        false,
                        false)
                    );

                // For section StickyBanner and ID B1, this adds StickyBanner.B1.Status; for each
                // element, items are appended in the order Status, URL, Duration, Unit.
                list.Add(item);

                // Add Url
                if (!string.IsNullOrEmpty(element.URL))
                {
                    // The URL, Duration and Unit settings are added only when the element has that
                    // value. Their setters ignore the input and report Applied, and their getters
                    // return the element's own captured value.
                    item = new ProxySettingsItem(
                        new SettingsName(pluginName + "." + element.ID + ".URL"),
                        (value) =>
                        {
                            return SettingsChangeResult.Success(ValueSetState.Applied);
                        },
                        () => { return element.URL; },
                        new SettingsMetadata(
                            "Url for " + element.ID + " in " + element.Category + " plugin", // empty description means should not show in GUI
                            null,
                            true,
                            false,
                            false)
                        );

                    list.Add(item);
                }

                // Add duration
                if (!string.IsNullOrEmpty(element.Duration))
                {
                    // Same pattern as the URL setting, for the element's Duration.
                    item = new ProxySettingsItem(
                        new SettingsName(pluginName + "." + element.ID + ".Duration"),
                        (value) =>
                        {
                            return SettingsChangeResult.Success(ValueSetState.Applied);
                        },
                        () => { return element.Duration; },
                        new SettingsMetadata(
                            "Duration for " + element.ID + " in " + element.Category + " plugin", // empty description means should not show in GUI
                            null,
                            true,
                            false,
                            false)
                        );

                    list.Add(item);
                }

                // Add unit
                if (!string.IsNullOrEmpty(element.Unit))
                {
                    // Same pattern again, for the element's Unit.
                    item = new ProxySettingsItem(
                        new SettingsName(pluginName + "." + element.ID + ".Unit"),
                        (value) =>
                        {
                            return SettingsChangeResult.Success(ValueSetState.Applied);
                        },
                        () => { return element.Unit; },
                        new SettingsMetadata(
                            "Unit for " + element.ID + " in " + element.Category + " plugin", // empty description means should not show in GUI
                            null,
                            true,
                            false,
                            false)
                        );

                    list.Add(item);
                }
            }
        }
    }
}
