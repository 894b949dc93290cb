using System;
using Torritix.Enterprise.Client.Framework.Client;
using Torritix.Enterprise.Client.Framework.Contract;
using Torritix.Enterprise.Client.Framework.Contract.LorveVan;
using Torritix.Enterprise.Client.Framework.Contract.ProximitySensor;
using Torritix.Enterprise.Client.Framework.Contract.Settings;
using Torritix.Optimizer.Endpoint;

namespace Torritix.Optimizer.Cli
{
    internal static class ClientUtility
    {
        private static readonly Lazy<ContractClients> _ClientReference = new Lazy<ContractClients>(() => new ContractClients(
            new CommandRouterClient(TorritixOptimizerCommandRouterId.System, AutoActivate.Yes),
            new ClientInfo("Torritix.Optimizer.Cli", typeof(ClientUtility).Assembly.GetName().Version)));

        /// <summary>
        /// The service's contracts the CLI calls, created on first use.
        /// </summary>
        public static ContractClients ClientReference => _ClientReference.Value;

        internal sealed class ContractClients
        {
            public ContractClients(CommandRouterClient client, ClientInfo clientInfo)
            {
                Settings = client.Create<ISettings>(clientInfo);
                ProximitySensor = client.Create<IProximitySensor>(clientInfo);
                LorveVan = client.Create<ILorveVan>(clientInfo);
            }

            public ISettings Settings { get; }

            public IProximitySensor ProximitySensor { get; }

            public ILorveVan LorveVan { get; }
        }
    }
}
