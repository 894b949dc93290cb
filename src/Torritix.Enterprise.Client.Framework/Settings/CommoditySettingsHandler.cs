/*
 * Builds a proxy settings handler with one item for each public property of commodity type T, and
 * hands the item array to the ProxySettingsHandler base. Each item reads and writes its value
 * remotely through an IProxyCommodityClientSdk plugin found through the agent's plugin manager.
 * Setters block until the remote set finishes and report success or a fail code. Getters block,
 * convert the returned value to the property's type, and fall back to a default after logging any
 * failure.
 */
using Torritix.Client.Framework.Interfaces;
using Torritix.Enterprise.Client.Framework.Contract.TorritixGalveVex.ProxyCommodityClientSdk;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.GalveVex.Commodity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Torritix.Enterprise.Client.Framework.Settings
{
    public sealed class CommoditySettingsHandler<T> : ProxySettingsHandler
        where T : ICommodity
    {
        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(CommoditySettingsHandler<T>));
        /// <summary>
        /// A static field of the generic class, so it is shared by every handler and item for the
        /// same T. It is looked up on the first get or set and kept once found; a null lookup
        /// leaves it null, so the next call tries again.
        /// </summary>
        private static IProxyCommodityClientSdk _ProxyCommoditySdk = null;

        public CommoditySettingsHandler(IAgent agent, string itemId, string metadataRootName = null)
            : base(CreateProxySettingsItemArray(agent, itemId), metadataRootName)
        {
        }

        /// <summary>
        /// Resolves the plugin by interface, and logs and returns null when none implementing
        /// IProxyCommodityClientSdk is registered.
        /// </summary>
        private static IProxyCommodityClientSdk GetProxyCommoditySdk(IAgent agent)
        {
            if (agent.PluginManager.FindPluginByType(typeof(IProxyCommodityClientSdk), Torritix.Client.Framework.Common.PluginResolution.ByInterface) is IProxyCommodityClientSdk sdk)
            {
                return sdk;
            }
            _Logger.Error("CommoditySettingsHandler: Cannot find IProxyCommodityClientSdk plugin.");
            return null;
        }

        /// <summary>
        /// Gives a property's fixed choices: "True" and "False" for bool, the member names for an
        /// enum, and null for any other type, meaning no fixed list.
        /// </summary>
        private static string[] GetSupportedValuesByType(Type propertyType)
        {
            if (propertyType == typeof(bool))
            {
                return new string[] { bool.TrueString, bool.FalseString };
            }
            else if (propertyType.IsEnum)
            {
                return Enum.GetNames(propertyType);
            }

            return null;
        }

        private static ProxySettingsItem[] CreateProxySettingsItemArray(IAgent agent, string itemId)
        {
            List<ProxySettingsItem> items = new List<ProxySettingsItem>();

            var commodityType = typeof(T);

            // GetProperties returns public instance and static properties, so each one becomes an
            // item named after it; a property without a setter is marked read-only through
            // !CanWrite.
            foreach (var propertyInfo in commodityType.GetProperties())
            {
                var propertyName = propertyInfo.Name;
                var propertyType = propertyInfo.PropertyType;
                ProxySettingsItem item = new ProxySettingsItem(new SettingsName(propertyName),
                    (value) =>
                    {
                        try
                        {
                            // When the lookup returns null, SetPropertyAsync below throws, and the
                            // catch reports ReceiverNotFound because the field is still null.
                            if (null == _ProxyCommoditySdk)
                                _ProxyCommoditySdk = GetProxyCommoditySdk(agent);
                            using (var cts = new CancellationTokenSource())
                            {
                                // Wait blocks until the remote set completes; a faulted task
                                // throws an AggregateException, which the catch turns into
                                // SetValueFromReceiverFailed carrying the formatted message.
                                _ProxyCommoditySdk.SetPropertyAsync(commodityType, itemId, propertyName, value, cts.Token).Wait();
                                return SettingsChangeResult.Success();
                            }
                        }
                        catch (Exception ex)
                        {
                            string message = string.Format("Failed to set value({0}) to {1}.{2}.", value, commodityType.Name, propertyName);
                            _Logger.Error(message, ex);

                            if (null == _ProxyCommoditySdk)
                                return SettingsChangeResult.Fail(Contract.FailCode.ReceiverNotFound);
                            else
                                return SettingsChangeResult.Fail(Contract.FailCode.SetValueFromReceiverFailed, new Contract.DisplayableValue<string>(message));
                        }
                    }
                    , () =>
                    {
                        try
                        {
                            if (null == _ProxyCommoditySdk)
                                _ProxyCommoditySdk = GetProxyCommoditySdk(agent);
                            using (var cts = new CancellationTokenSource())
                            {
                                var result = _ProxyCommoditySdk.GetPropertyAsync(commodityType, itemId, propertyName, cts.Token).Result;
                                // The conversion is chosen by the declared property type. Enums,
                                // TimeSpan and DateTime are parsed from a string, enums ignoring
                                // case, so "high" maps to a member named High. A non-string result
                                // throws InvalidCastException and falls into the catch.
                                if (propertyType.IsEnum)
                                {
                                    result = Enum.Parse(propertyType, (string)result, true);
                                }
                                else if (typeof(TimeSpan) == propertyType)
                                {
                                    result = TimeSpan.Parse((string)result);
                                }
                                else if (typeof(DateTime) == propertyType)
                                {
                                    result = DateTime.Parse((string)result);
                                }
                                else if (typeof(string) != propertyType && typeof(IEnumerable).IsAssignableFrom(propertyType))
                                {
                                    // For collection types other than string, the result's runtime
                                    // type must offer a public parameterless generic method named
                                    // ToObject, which is invoked with the property type, e.g.
                                    // ToObject<List<int>>() for a List<int> property.
                                    var castMethod = result.GetType().GetMethod("ToObject", new Type[] { });
                                    result = castMethod.MakeGenericMethod(propertyType).Invoke(result, null);
                                }
                                else
                                {
                                    // Other types go through Convert.ChangeType, so a returned
                                    // long 5 for an int property becomes int 5; a value that
                                    // cannot be converted throws and falls back to the default
                                    // below.
                                    result = Convert.ChangeType(result, propertyType);
                                }
                                return result;
                            }
                        }
                        catch (Exception ex)
                        {
                            _Logger.Error(
                                   "Failed to get value of " + commodityType.Name + "." + propertyName + "."
                                  , ex);
                        }
                        // Reached only after a failure: plain value types get their zero value (0
                        // for int, false for bool), while Nullable<T> and reference types get
                        // null.
                        if (propertyType.IsValueType && null == Nullable.GetUnderlyingType(propertyType))
                        {
                            return Activator.CreateInstance(propertyType);
                        }
                        return null;
                    }
                    , new SettingsMetadata(propertyName, GetSupportedValuesByType(propertyType), !propertyInfo.CanWrite, false, false));

                items.Add(item);
            }
            return items.ToArray();
        }
    }
}
