using System;
using Torritix.Client.Framework.Agent;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Client.Framework.Security
{
    /// <summary>
    /// Verifies the Authenticode signature of a PE file (an installer, a signed manifest DLL) as the
    /// agent verifies its plugins: the signature and the image digest must verify, the signer's
    /// certificate hash must be listed and one of the certificate stores must hold it.
    /// </summary>
    public class PeAuthenticodeVerifier
    {
        /// <summary>Returns null when the file passes, otherwise why it is refused.</summary>
        public string GetRefusal(string file, string[] certificateStores, string[] validCertificateHashes)
        {
            return PluginValidator.GetRefusal(file, new UnifiedAgentConfig(Guid.Empty, Guid.Empty)
            {
                CertificateStores = certificateStores,
                ValidCertificateHashes = validCertificateHashes
            });
        }
    }
}
