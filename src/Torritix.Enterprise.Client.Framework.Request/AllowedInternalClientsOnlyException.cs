/*
 * Exception thrown by ClientPermission.DemandInternal when the current thread's request context is
 * not internal, so an external or undefined context triggers it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Request
{
    [ExcludeFromCodeCoverage]
    public sealed class AllowedInternalClientsOnlyException : Exception
    {
        public AllowedInternalClientsOnlyException()
        { }

        public AllowedInternalClientsOnlyException(string message)
            : base(message)
        { }

        public AllowedInternalClientsOnlyException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Builds the instance with the fixed message that DemandInternal throws.
        /// </summary>
        public static AllowedInternalClientsOnlyException Create() => new AllowedInternalClientsOnlyException("The operation is expected to be called only by internal clients");
    }
}
