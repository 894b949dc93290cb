/*
 * An immutable record of one signer, as built by Authenticode: its certificate, a timestamp
 * (default when none was found) and a hash algorithm name (null when unknown).
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Obviria.Verification
{
    internal class SigningInfo
    {
        public X509Certificate2 Certificate { get; }
        public DateTime Timestamp { get; }
        public String HashAlgorithm { get; }

        public SigningInfo(X509Certificate2 certificate, DateTime timestamp, String hashAlgorithm)
        {
            Certificate = certificate;
            Timestamp = timestamp;
            HashAlgorithm = hashAlgorithm;
        }
    }
}
