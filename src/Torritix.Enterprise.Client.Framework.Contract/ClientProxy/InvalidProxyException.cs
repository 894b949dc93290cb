/*
 * Declares an exception type with no members of its own; each constructor passes its arguments
 * unchanged to Exception.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Contract.ClientProxy
{
    public class InvalidProxyException : Exception
    {
        public InvalidProxyException() : base() { }
        public InvalidProxyException(string message) : base(message) { }
        public InvalidProxyException(string message, Exception innerException) : base(message, innerException) { }
    }
}
