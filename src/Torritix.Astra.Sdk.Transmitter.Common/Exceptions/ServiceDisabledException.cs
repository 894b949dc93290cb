/*
 * ServicePolicyException subtype; a message alone leaves the policy status fields null, while a
 * code plus a message records both.
 */
using System;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class ServiceDisabledException : ServicePolicyException
    {
        public ServiceDisabledException(string message) : base(message)
        {
        }

        public ServiceDisabledException(string code, string message) : base(code, message)
        {
        }
    }
}
