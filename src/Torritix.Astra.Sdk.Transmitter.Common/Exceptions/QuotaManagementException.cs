/*
 * Serializable ServicePolicyException subtype; the code-and-message constructor records both as
 * the policy status, while the empty one leaves them null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torritix.Astra.Sdk.Transmitter.Common.Exceptions
{
    [Serializable]
    public class QuotaManagementException : ServicePolicyException
    {
        public QuotaManagementException()
        {
        }

        public QuotaManagementException(string code, string message) : base(code, message)
        {
        }
    }
}
