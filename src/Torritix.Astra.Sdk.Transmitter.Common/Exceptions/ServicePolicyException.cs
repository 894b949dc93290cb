/*
 * Serializable base for service-policy failures, carrying an optional status code and status
 * message that subclasses may also set.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class ServicePolicyException : Exception
    {
        public string ServicePolicyReturnStatusCode { get; protected set; }

        public string ServicePolicyReturnStatusMessage { get; protected set; }

        #region Constructors

        public ServicePolicyException()
        {
        }

        public ServicePolicyException(string message) : base(message)
        {
        }

        /// <summary>
        /// Only this constructor sets the status fields, and statusMessage also becomes Message;
        /// for example, ("403", "Disabled") gives Message "Disabled". The other constructors leave
        /// both fields null.
        /// </summary>
        public ServicePolicyException(string statusCode, string statusMessage) : base(statusMessage)
        {
            ServicePolicyReturnStatusCode = statusCode;
            ServicePolicyReturnStatusMessage = statusMessage;
        }

        public ServicePolicyException(string message, Exception inner) : base(message, inner)
        {
        }
        #endregion
    }
}
