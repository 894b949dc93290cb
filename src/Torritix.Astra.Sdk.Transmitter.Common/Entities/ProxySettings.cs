using System;
using System.Net;
using System.Security;

namespace Torritix.Astra.Sdk.Transmitter.Common.Entities
{
    public class ProxySettings
    {
        /// <summary>Proxy address</summary>
        public Uri ProxyUri { get; set; }

        /// <summary>User name to  authenticate the client proxy server</summary>
        ///  Optional property
        public string Username { get; set; }

        ///<summary>Password to be used authenticate client proxy server</summary>
        ///Optional property
        public SecureString Password { get; set; }

        /// <summary>Authentication domain information for enterprise</summary>
        public string Domain { get; set; }

        /// <summary>
        /// Ready-built proxy; the other properties describe the proxy address and its credentials.
        /// </summary>
        public IWebProxy Proxy { get; set; }
    }
}
