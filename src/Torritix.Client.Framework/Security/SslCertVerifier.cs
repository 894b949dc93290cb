using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Client.Framework.Security
{
    /// <summary>
    /// Checks the update server's TLS certificate on each https request, whatever the process-wide
    /// validation callback says: the chain must build to a trusted root and name the server. Plain
    /// http requests carry no certificate to check.
    /// </summary>
    public class SslCertVerifier
    {
        public bool Verify(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
