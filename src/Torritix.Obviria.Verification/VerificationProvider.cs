using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Obviria.Verification
{
    public static class VerificationProvider
    {
        private const String TorritixOrganization = "Torritix";

        /// <summary>
        /// True only when the file's Authenticode signature verifies and one of its signer
        /// certificates is issued to the Torritix organization. A missing file, an unsigned or
        /// untrusted file, or a system without WinVerifyTrust gives false.
        /// </summary>
        public static Boolean IsTorritixSigned(String path)
        {
            try
            {
                return new Authenticode(path).GetSigningInfo().Any(info => IsTorritixCertificate(info.Certificate));
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static Boolean IsTorritixCertificate(X509Certificate2 certificate)
        {
            return new X500DistinguishedName(certificate.SubjectName).Decode(X500DistinguishedNameFlags.UseNewLines)
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Any(part => part.Trim().StartsWith("O=" + TorritixOrganization, StringComparison.OrdinalIgnoreCase));
        }
    }
}
