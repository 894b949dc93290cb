using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Torritix.UnifiedAgent.Common;

namespace Torritix.Client.Framework.Agent
{
    /// <summary>
    /// Decides whether a plugin assembly may be loaded, as the agent's PluginValidationSchema says.
    /// </summary>
    internal static class PluginValidator
    {
        /// <summary>Returns null when the file may be loaded, otherwise why it is refused.</summary>
        internal static string GetRefusal(string file, IUnifiedAgentConfig config)
        {
            X509Certificate2 signer;
            try
            {
                signer = GetVerifiedSigner(file);
            }
            catch (Exception e)
            {
                return "its signature does not verify (" + e.Message + ")";
            }

            if (signer == null)
            {
                return "it is not signed";
            }

            if (!(config.ValidCertificateHashes ?? new string[0]).Contains(signer.Thumbprint, StringComparer.OrdinalIgnoreCase))
            {
                return $"its signer {signer.Subject} ({signer.Thumbprint}) is not a valid signer";
            }

            string[] stores = config.CertificateStores ?? new string[0];
            if (!stores.Any(store => IsInStore(store, signer)))
            {
                return $"its signer {signer.Subject} is in none of the certificate stores {string.Join(", ", stores)}";
            }

            if (config.PluginValidationSchema == PluginValidationSchema.TrustedSigner && !ChainsToTrustedRoot(signer))
            {
                return $"its signer {signer.Subject} does not chain to a trusted root";
            }

            return null;
        }

        /// <summary>
        /// Returns the signer of a PE file whose Authenticode signature and image digest verify, or
        /// null when the file carries no signature; throws when the signature does not verify.
        /// </summary>
        private static X509Certificate2 GetVerifiedSigner(string file)
        {
            byte[] image = File.ReadAllBytes(file);
            int optionalHeader = BitConverter.ToInt32(image, 0x3c) + 24;
            bool pe32Plus = BitConverter.ToUInt16(image, optionalHeader) == 0x20b;
            int securityDirectory = optionalHeader + (pe32Plus ? 112 : 96) + 4 * 8;
            int table = BitConverter.ToInt32(image, securityDirectory);
            if (table == 0 || BitConverter.ToInt32(image, securityDirectory + 4) == 0)
            {
                return null;
            }

            // WIN_CERTIFICATE: length (4), revision (2), type (2), then the PKCS #7 SignedData.
            var signedData = new SignedCms();
            signedData.Decode(image.Skip(table + 8).Take(BitConverter.ToInt32(image, table) - 8).ToArray());
            signedData.CheckSignature(true);
            SignerInfo signerInfo = signedData.SignerInfos[0];

            // The image digest leaves out the checksum, the security directory entry and the certificate table.
            using (HashAlgorithm digest = HashAlgorithm.Create(signerInfo.DigestAlgorithm.FriendlyName))
            {
                digest.TransformBlock(image, 0, optionalHeader + 64, null, 0);
                digest.TransformBlock(image, optionalHeader + 68, securityDirectory - optionalHeader - 68, null, 0);
                digest.TransformFinalBlock(image, securityDirectory + 8, table - securityDirectory - 8);

                // The signed SpcIndirectDataContent ends with the image digest.
                byte[] content = signedData.ContentInfo.Content;
                if (!content.Skip(content.Length - digest.Hash.Length).SequenceEqual(digest.Hash))
                {
                    throw new CryptographicException("the file was changed after it was signed");
                }
            }

            return signerInfo.Certificate;
        }

        private static bool IsInStore(string storeName, X509Certificate2 certificate)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                return store.Certificates.Find(X509FindType.FindByThumbprint, certificate.Thumbprint, false).Count > 0;
            }
            catch (CryptographicException)
            {
                return false;
            }
            finally
            {
                store.Close();
            }
        }

        private static bool ChainsToTrustedRoot(X509Certificate2 certificate)
        {
            var chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            return chain.Build(certificate);
        }
    }
}
