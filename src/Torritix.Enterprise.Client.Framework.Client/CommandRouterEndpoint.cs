using System;
using System.Configuration;
using System.ServiceModel;
using System.Xml;

namespace Torritix.Enterprise.Client.Framework.Client
{
    /// <summary>
    /// Where a command router listens and how it is reached; the client and the service's
    /// dispatcher use the same.
    /// </summary>
    public static class CommandRouterEndpoint
    {
        /// <summary>
        /// The address the process's configuration gives the router (appSettings, keyed by the
        /// router id).
        /// </summary>
        public static Uri GetAddress(string routerId)
        {
            var address = ConfigurationManager.AppSettings[routerId];
            if (string.IsNullOrEmpty(address))
            {
                throw new ConfigurationErrorsException("No address is set for the command router \"" + routerId + "\" (appSettings key \"" + routerId + "\")");
            }

            return new Uri(address);
        }

        /// <summary>
        /// Listens on the address's host only (loopback); a settings list or a result of any size
        /// passes.
        /// </summary>
        public static BasicHttpBinding CreateBinding()
        {
            return new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact, MaxReceivedMessageSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
        }
    }
}
