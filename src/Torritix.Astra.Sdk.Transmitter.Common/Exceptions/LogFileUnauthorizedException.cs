/*
 * Serializable LogFileClientException subtype created from a message only, leaving StatusCode and
 * StatusMessage null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class LogFileUnauthorizedException : LogFileClientException
    {
        public LogFileUnauthorizedException(string message) : base(message)
        {

        }

    }
}
