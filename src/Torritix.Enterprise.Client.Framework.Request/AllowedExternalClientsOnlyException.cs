/*
 * Exception thrown by ClientPermission.DemandExternal when the current thread's request context is
 * not external, so an internal or undefined context triggers it.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Enterprise.Client.Framework.Request
{
    [ExcludeFromCodeCoverage]
    public sealed class AllowedExternalClientsOnlyException : Exception
    {
        public AllowedExternalClientsOnlyException()
        { }

        public AllowedExternalClientsOnlyException(string message)
            : base(message)
        { }

        public AllowedExternalClientsOnlyException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Builds the instance with the fixed message that DemandExternal throws.
        /// </summary>
        public static AllowedExternalClientsOnlyException Create() => new AllowedExternalClientsOnlyException("The operation is expected to be called only by external clients");
    }
}
