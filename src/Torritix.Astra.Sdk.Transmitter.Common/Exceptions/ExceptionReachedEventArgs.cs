/*
 * Event arguments that carry one exception to handlers; the exception is set once in the
 * constructor and read through ExceptionDetails.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    public class ExceptionReachedEventArgs : EventArgs
    {
        public ExceptionReachedEventArgs(Exception exception)
        {
            ExceptionDetails = exception;
        }

        #region Properties

        public Exception ExceptionDetails { get; }

        #endregion
    }
}
