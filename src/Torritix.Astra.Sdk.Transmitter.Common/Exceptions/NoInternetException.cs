using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// Raised when the network is down or the host name cannot be resolved.
    /// </summary>
    [Serializable]
    public class NoInternetException : Exception
    {
        public NoInternetException(string message) : base(message)
        {
        }
    }
}
