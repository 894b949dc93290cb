/*
 * Reads, once for each plugin type, the single contract interface and the PluginInfo values of
 * TPlugin, and exposes them as static properties. The static constructor does all the work on
 * first access to any property. Because it is a type initializer, a failed check surfaces as a
 * TypeInitializationException on that access and on every later one for the same TPlugin.
 */
using Torritix.Client.Framework.Common;
using Torritix.Enterprise.Client.Framework.Contract;
using System;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework
{
    public static class PluginMetadata<TPlugin>
    {
        public static Type ContractType { get; }
        public static string Id { get; }
        public static string Name { get; }
        public static string Version { get; }
        public static string Description { get; }

        static PluginMetadata()
        {
            Type pluginType = typeof(TPlugin);

            // Keeps only interfaces whose inherited-interface list contains IContract, so
            // IContract itself never counts. Example: IFoo : IBar and IBar : IContract both match,
            // the count is 2, and the constructor throws.
            var contractImpls = pluginType.GetInterfaces()
                .Where(item => item.IsInterface && item.GetInterfaces().Any(subItem => subItem == typeof(IContract)))
                .ToList();
            if (contractImpls.Count == 1)
            {
                ContractType = contractImpls[0];
            }
            else
            {
                throw new InvalidOperationException("Generic argument is expected to be an object implementing a single IContract inherited interface");
            }

            // Passing inherit as false means a PluginInfo attribute declared only on a base class
            // is not found.
            var attribs = pluginType.GetCustomAttributes(typeof(PluginInfoAttribute), false);
            if (attribs.Length == 1)
            {
                PluginInfoAttribute pluginInfo = (PluginInfoAttribute)attribs[0];
                Id = pluginInfo.Id;
                Name = pluginInfo.Name;
                Version = pluginInfo.Version;
                Description = pluginInfo.Description;
            }
            else
            {
                throw new InvalidOperationException("Generic argument is expected to be an object decorated with a single PluginInfo attribute");
            }
        }
    }
}
