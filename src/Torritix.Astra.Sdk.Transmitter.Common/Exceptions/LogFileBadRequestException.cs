/*
 * Serializable LogFileClientException subtype built from a message only, leaving StatusCode and
 * StatusMessage null.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class LogFileBadRequestException : LogFileClientException
    {
        public LogFileBadRequestException(string message) : base(message)
        {

        }

    }
}
