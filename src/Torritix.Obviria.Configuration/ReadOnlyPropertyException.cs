/*
 * Defines an exception type whose three constructors pass an optional message and inner exception
 * straight to the base Exception constructors.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Obviria.Configuration
{
    [ExcludeFromCodeCoverage]
    public class ReadOnlyPropertyException : Exception
    {
        public ReadOnlyPropertyException()
        {
        }

        public ReadOnlyPropertyException(string message) : base(message)
        {
        }

        /// <summary>
        /// The inner exception becomes InnerException, so the failure that caused this one stays
        /// available to whoever catches it.
        /// </summary>
        public ReadOnlyPropertyException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
