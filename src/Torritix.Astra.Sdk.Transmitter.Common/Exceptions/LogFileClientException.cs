/*
 * Serializable base for the log-file client exceptions; it can carry a status code and status
 * message, which subclasses may also set through the protected setters.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class LogFileClientException : Exception
    {
        #region Properties

        public string StatusCode { get; protected set; }

        public string StatusMessage { get; protected set; }

        #endregion

        #region Constructors

        public LogFileClientException()
        {
        }

        public LogFileClientException(string message) : base(message)
        {
        }

        public LogFileClientException(Exception exc) : base(exc.Message, exc)
        {

        }

        /// <summary>
        /// Only this constructor fills StatusCode and StatusMessage, and statusMessage also becomes
        /// Message; for example, ("400", "Bad blob") gives Message "Bad blob".
        /// </summary>
        public LogFileClientException(string statusCode, string statusMessage) : base(statusMessage)
        {
            StatusCode = statusCode;
            StatusMessage = statusMessage;
        }

        public LogFileClientException(string message, Exception inner) : base(message, inner)
        {
        }

        #endregion
    }
}
