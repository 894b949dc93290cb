/*
 * Exception subtype with empty, message and message-plus-inner constructors; unlike most of its
 * sibling exceptions, it carries no Serializable attribute.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    public class HttpRetryException : Exception
    {
        #region Constructors

        public HttpRetryException()
        {
        }

        public HttpRetryException(string message) : base(message)
        {
        }

        public HttpRetryException(string message, Exception inner) : base(message, inner)
        {
        }

        #endregion
    }
}
