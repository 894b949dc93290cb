/*
 * Serializable LogFileClientException subtype built from a message alone, so StatusCode and
 * StatusMessage stay null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class LogFileClientConfigurationException : LogFileClientException
    {
        public LogFileClientConfigurationException(string message) : base(message)
        {

        }

    }
}
