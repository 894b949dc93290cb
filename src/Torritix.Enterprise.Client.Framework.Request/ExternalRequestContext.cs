/*
 * Represents a caller arriving over a service channel, lazily resolving its Windows security
 * identifier from a message header and deriving its permission level from that identifier's
 * built-in roles. Both values are computed on first access and cached in private fields, so
 * reading PermissionLevel first also triggers the identifier lookup.
 */
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Enterprise.Client.Framework.Contract;
using System.Linq;
using System.Security.Principal;
using System.ServiceModel;

namespace Torritix.Enterprise.Client.Framework.Request
{
    public sealed class ExternalRequestContext : IRequestContext
    {
        public const string HEADER_NAME = "SecurityID";
        public const string HEADER_NAMESPACE = "http://global.schema.org/validatednamedpipechannel";

        private SecurityIdentifier _SecurityIdentifier;
        private ClientPermissionLevel? _PermissionLevel;

        public ClientInfo ClientInfo { get; }

        public SecurityIdentifier SecurityIdentifier
        {
            get
            {
                // Read from the current service operation's request message, so first access must
                // happen while OperationContext.Current is set; a missing header makes FindHeader
                // return -1 and the reader lookup fail.
                if (_SecurityIdentifier == default)
                {
                    var messageHeaders = OperationContext.Current.RequestContext.RequestMessage.Headers;
                    var index = messageHeaders.FindHeader(HEADER_NAME, HEADER_NAMESPACE);
                    var reader = messageHeaders.GetReaderAtHeader(index);
                    _SecurityIdentifier = new SecurityIdentifier(reader.ReadString());
                }

                return _SecurityIdentifier;
            }
        }
        public ClientPermissionLevel PermissionLevel
        {
            get
            {
                if (!_PermissionLevel.HasValue)
                {
                    var securityIdentifier = SecurityIdentifier;
                    var builtInRoles = default(System.Collections.Generic.IReadOnlyList<WindowsBuiltInRole>);

                    try
                    {
                        builtInRoles = securityIdentifier.IdentityGetBuiltInRoles();
                    }
                    catch
                    {
                        // Any exception from the first role lookup falls back to
                        // WmiGetBuiltInRoles.
                        builtInRoles = securityIdentifier.WmiGetBuiltInRoles(false);
                    }

                    // Highest level wins, e.g. roles User and Administrator give Administrator; an
                    // empty role list gives the default, Guest.
                    _PermissionLevel = builtInRoles.Select(ClientPermissionLevelMap.Translate).OrderByDescending(item => item).FirstOrDefault();
                }

                return _PermissionLevel.Value;
            }
        }

        internal ExternalRequestContext(ClientInfo clientInfo)
        {
            ClientInfo = clientInfo;
        }
    }
}
