/*
 * Guards operations using the caller kind and permission level held in the thread's current
 * RequestContext, throwing instead of returning a result.
 */
using Torritix.Enterprise.Client.Framework.Contract;
using System;

namespace Torritix.Enterprise.Client.Framework.Request
{
    public static class ClientPermission
    {
        public static void Demand(ClientPermissionLevel level)
        {
            // Only external callers are level-checked; internal or undefined contexts pass any
            // demand.
            if (RequestContext.IsExternal(out var context))
            {
                // Compares the enum's integer values, e.g. a PowerUser (2) context demanding
                // Administrator (3) throws, while demanding User (1) passes.
                if (context.PermissionLevel < level)
                {
                    throw new UnauthorizedAccessException("Client permission level is lower than the demanded level for the requested operation");
                }
            }
        }

        public static void DemandInternal()
        {
            if (!RequestContext.IsInternal(out _))
            {
                throw AllowedInternalClientsOnlyException.Create();
            }
        }

        public static void DemandExternal()
        {
            if (!RequestContext.IsExternal(out _))
            {
                throw AllowedExternalClientsOnlyException.Create();
            }
        }
    }
}
