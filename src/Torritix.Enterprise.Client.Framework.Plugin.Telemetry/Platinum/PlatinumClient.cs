using System;
using System.Net;
using Torritix.Obviria.Logger;

namespace Torritix.Enterprise.Client.Framework.Plugin.Telemetry.Platinum
{
    /// <summary>
    /// Shared state of the event and log file clients: the logger, the proxy choice and the proxy
    /// retry count.
    /// </summary>
    internal abstract class PlatinumClient
    {
        protected static readonly ILog _Logger = LogManager.GetLogger(typeof(PlatinumClient));

        /// <summary>
        /// Cleared after five failed proxy fixes; both clients then connect without a proxy.
        /// </summary>
        protected static bool UseProxy { get; set; } = true;

        protected static int ProxyFixRetries { get; set; }

        /// <summary>
        /// The system proxy of the current user, which resolves to the endpoint itself when it is
        /// bypassed.
        /// </summary>
        protected static IWebProxy _SelectProxy(Uri endpoint)
        {
            return WebRequest.GetSystemWebProxy();
        }

        /// <summary>
        /// Creates the output folder the SDK keeps its store in.
        /// </summary>
        protected static void InitializeFileSystem(PlatinumConfig config)
        {
            config.OutputPath.Create();
        }
    }
}
