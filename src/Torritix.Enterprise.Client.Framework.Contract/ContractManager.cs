using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Enterprise.Client.Framework.Contract
{
    /// <summary>
    /// Maps contract names ("IAudio") to the contract interfaces of this assembly, and plugins to
    /// the contract they implement.
    /// </summary>
    public static class ContractManager
    {
        private static readonly Dictionary<string, Type> _Contracts = typeof(IContract).Assembly.GetTypes()
            .Where(item => item.IsInterface && item != typeof(IContract) && typeof(IContract).IsAssignableFrom(item))
            .ToDictionary(item => item.Name, item => item);

        /// <summary>
        /// Null for a name that is no contract.
        /// </summary>
        public static Type GetContract(string contractName)
        {
            return contractName != null && _Contracts.TryGetValue(contractName, out var contract) ? contract : null;
        }

        /// <summary>
        /// The most derived contract interface the plugin implements; null when it implements
        /// none beyond IContract.
        /// </summary>
        public static Type GetImplementedContract(this IContract contractPlugin)
        {
            var contracts = contractPlugin.GetType().GetInterfaces()
                .Where(item => item != typeof(IContract) && typeof(IContract).IsAssignableFrom(item))
                .ToList();
            return contracts.FirstOrDefault(item => !contracts.Any(other => other != item && item.IsAssignableFrom(other)));
        }
    }
}
