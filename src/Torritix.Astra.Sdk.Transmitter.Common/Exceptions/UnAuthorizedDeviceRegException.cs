using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// Exception Thrown when SDK is failed to register with Torritix as an authorized client
    /// </summary>
    public class UnAuthorizedDeviceRegException : Exception
    {
        public UnAuthorizedDeviceRegException()
        {
        }
        public UnAuthorizedDeviceRegException(string message) : base(message)
        {
        }

        public UnAuthorizedDeviceRegException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
