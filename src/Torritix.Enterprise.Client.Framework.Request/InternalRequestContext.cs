/*
 * Request context for internal callers, carrying only the contract type passed to
 * RequestContext.Create.
 */
using System;

namespace Torritix.Enterprise.Client.Framework.Request
{
    public sealed class InternalRequestContext : IRequestContext
    {
        public Type ContractType { get; }

        internal InternalRequestContext(Type contractType)
        {
            ContractType = contractType;
        }
    }
}
