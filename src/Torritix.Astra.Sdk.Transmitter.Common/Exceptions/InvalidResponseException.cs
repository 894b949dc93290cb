using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    /// <summary>
    /// A custom exception if the response cannot be handled by class
    /// </summary>
    [Serializable]
    public class InvalidResponseException : ServicePolicyException
    {
        /// <summary>
        /// Used when a service response cannot be handled.
        /// </summary>
        public InvalidResponseException(string message) : base(message)
        {
        }

        public InvalidResponseException(string code, string message) : base(code, message)
        {
        }
    }
}
