/*
 * Declares a separate exception type, so callers can catch this case apart from others; it adds no
 * state beyond Exception.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    public class ProxyNotFoundException : Exception
    {
        public ProxyNotFoundException() : base() { }
        public ProxyNotFoundException(string message) : base(message) { }
        /// <summary>
        /// Keeps the causing exception reachable through InnerException.
        /// </summary>
        public ProxyNotFoundException(string message, Exception innerException) : base(message, innerException) { }
    }
}
