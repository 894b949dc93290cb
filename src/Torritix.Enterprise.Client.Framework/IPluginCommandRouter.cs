using System;
using System.Collections.Generic;
using Torritix.Enterprise.Client.Framework.Agent;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.Notification;
using Torritix.Enterprise.Client.Framework.Contract.ServiceProxy;

namespace Torritix.Enterprise.Client.Framework
{
    /// <summary>
    /// How a plugin reaches the other plugins: their contracts, and events to all that listen.
    /// </summary>
    public interface IPluginCommandRouter
    {
        /// <summary>
        /// A proxy of the plugin implementing the contract, which activates it on each call; null
        /// when no plugin implements it.
        /// </summary>
        T Get<T>() where T : IContract;

        /// <summary>
        /// Sends the event to every plugin notified of it; the source is the caller's contract.
        /// </summary>
        void NotifyAll(Guid eventId, string eventType, IReadOnlyList<NotificationArgument> args);
    }

    /// <summary>
    /// The command router of one caller: calls through it run in the caller's internal request
    /// context (the contract proxies set it).
    /// </summary>
    public sealed class PluginCommandRouter : IPluginCommandRouter
    {
        private readonly IPluginStorage _Storage;
        private readonly Type _CallerContractType;

        /// <param name="callerContractType">Null for the host itself.</param>
        public PluginCommandRouter(IPluginStorage storage, Type callerContractType)
        {
            _Storage = storage;
            _CallerContractType = callerContractType;
        }

        public T Get<T>() where T : IContract
        {
            var callee = _Storage.FindPluginByType(typeof(T));
            if (callee == null)
            {
                return default(T);
            }

            return ContractProxyManager.CreateProxy(_CallerContractType, (T)callee, contractType => _Storage.GetPluginManager().ActivatePlugin(contractType));
        }

        public void NotifyAll(Guid eventId, string eventType, IReadOnlyList<NotificationArgument> args)
        {
            _Storage.GetEventManager().NotifyAll(eventId, _CallerContractType?.Name, eventType, args);
        }
    }
}
