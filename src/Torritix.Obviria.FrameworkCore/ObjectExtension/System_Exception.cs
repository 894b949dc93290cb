using System;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Exception
    {
        /// <summary>
        /// True when the exception or any exception inside it (inner exceptions, the parts of an
        /// AggregateException) is a TException.
        /// </summary>
        public static bool Contains<TException>(this Exception exception)
            where TException : Exception
        {
            if (exception == null)
            {
                return false;
            }
            if (exception is TException)
            {
                return true;
            }
            if (exception is AggregateException aggregate)
            {
                foreach (var inner in aggregate.InnerExceptions)
                {
                    if (inner.Contains<TException>())
                    {
                        return true;
                    }
                }
                return false;
            }
            return exception.InnerException.Contains<TException>();
        }
    }
}
