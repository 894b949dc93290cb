/*
 * Verifies a file's Authenticode signatures with WinVerifyTrust and collects one SigningInfo per
 * signer: the certificate, a timestamp and the hash algorithm name. A first call with state action
 * IGNORE learns the number of secondary signatures, on systems where signature settings are used.
 * Then each signature index gets a VERIFY call that opens provider state, which is walked with the
 * WTHelper functions, and a CLOSE call in finally. All unmanaged buffers (path, file info,
 * settings, trust data, action GUID) are allocated up front and outlive every call. The managed
 * structs are pushed into them with Update before a call and read back with AsStructure after it.
 */
using Torritix.Obviria.FrameworkCore.Unmanaged;
using Torritix.Obviria.Interop;
using static Torritix.Obviria.Interop.Global;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Collections.Generic;

namespace Torritix.Obviria.Verification
{
    internal sealed class Authenticode
    {
        private readonly String _PathName;

        /// <summary>
        /// The path is checked only here; the file can still change or vanish before GetSigningInfo
        /// runs.
        /// </summary>
        public Authenticode(String strPathName)
        {
            if (strPathName == null)
            {
                throw new ArgumentNullException("strPathName");
            }
            else if (!File.Exists(strPathName))
            {
                throw new ArgumentException("File '" + strPathName + "' does not exists");
            }

            _PathName = strPathName;
        }

        public List<SigningInfo> GetSigningInfo()
        {
            var results = new List<SigningInfo>();

            using (HGlobalString pathName = new HGlobalString(_PathName))
            using (HGlobalStructure<WINTRUST_FILE_INFO> fileInfo = new HGlobalStructure<WINTRUST_FILE_INFO>(value => value.cbStruct, new WINTRUST_FILE_INFO()
            {
                pcwszFilePath = pathName,
                hFile = IntPtr.Zero,
                pgKnownSubject = IntPtr.Zero,
            }))
            {
                // GET_SECONDARY_SIG_COUNT asks the first call to fill cSecondarySigs, which is
                // read back after it.
                WINTRUST_SIGNATURE_SETTINGS signatureSettings = new WINTRUST_SIGNATURE_SETTINGS()
                {
                    dwIndex = 0,
                    dwFlags = WSS.GET_SECONDARY_SIG_COUNT,
                    cSecondarySigs = 0,
                    dwVerifiedSigIndex = 0,
                    pCryptoPolicy = IntPtr.Zero
                };

                // WINTRUST_SIGNATURE_SETTINGS is only supported on Windows 8 and later 
                using (UnmanagedBuffer signatureSettingsBuffer = Environment.OSVersion.Version > new Version(6, 2, 0, 0) ?
                    new HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>(value => value.cbStruct, ref signatureSettings) :
                    (UnmanagedBuffer)new HGlobalBuffer(0))
                {
                    // This first pass uses IGNORE, so it keeps no state data to close. Revocation
                    // is checked for the whole chain but, with CACHE_ONLY_URL_RETRIEVAL, only from
                    // cached data.
                    WINTRUST_DATA data = new WINTRUST_DATA()
                    {
                        pPolicyCallbackData = IntPtr.Zero,
                        pSIPClientData = IntPtr.Zero,
                        dwUIChoice = WTD_UI.NONE,
                        fdwRevocationChecks = WTD_REVOKE.WHOLECHAIN,
                        dwUnionChoice = WTD_UNION_CHOICE.FILE,
                        pFile = fileInfo,
                        dwStateAction = WTD_STATEACTION.IGNORE,
                        hWVTStateData = IntPtr.Zero,
                        pwszURLReference = IntPtr.Zero,
                        dwProvFlags = WTD_PROV.CACHE_ONLY_URL_RETRIEVAL,
                        dwUIContext = WTD_UICONTEXT.EXECUTE,
                        pSignatureSettings = signatureSettingsBuffer
                    };

                    using (HGlobalStructure<WINTRUST_DATA> dataBuffer = new HGlobalStructure<WINTRUST_DATA>(value => value.cbStruct, ref data))
                    using (HGlobalBuffer actionBuffer = new HGlobalBuffer(new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}").ToByteArray()))
                    {
                        Int32 errorCode = WinTrust.WinVerifyTrust(Global.INVALID_HANDLE_VALUE, actionBuffer, dataBuffer);

                        // Any non-zero result, for example an unsigned file or an untrusted chain,
                        // throws, so a caller never receives an empty list for such a file.
                        if (errorCode != 0)
                        {
                            throw new ExternalException("WinVerifyTrust failed", errorCode);
                        }

                        if (signatureSettingsBuffer != IntPtr.Zero)
                        {
                            // Reads back the settings the first call filled in, including
                            // cSecondarySigs.
                            signatureSettings = ((HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>)signatureSettingsBuffer).AsStructure();
                        }

                        // The primary signature plus the secondaries: cSecondarySigs of 1 gives
                        // two passes, for indices 0 and 1; where settings are not used it stays 0,
                        // giving one pass.
                        Int32 signatureCount = signatureSettings.cSecondarySigs + 1;

                        for (Int32 i = 0; i < signatureCount; i++)
                        {
                            if (signatureSettingsBuffer != IntPtr.Zero)
                            {
                                // VERIFY_SPECIFIC with dwIndex makes this pass verify only the
                                // signature at index i.
                                signatureSettings.dwIndex = i;
                                signatureSettings.dwFlags = WSS.VERIFY_SPECIFIC;
                                ((HGlobalStructure<WINTRUST_SIGNATURE_SETTINGS>)signatureSettingsBuffer).Update(ref signatureSettings);
                            }

                            data.dwStateAction = WTD_STATEACTION.VERIFY;
                            // Cleared so each VERIFY opens fresh state, which the CLOSE call in
                            // the finally block releases.
                            data.hWVTStateData = IntPtr.Zero;
                            dataBuffer.Update(ref data);

                            errorCode = WinTrust.WinVerifyTrust(Global.INVALID_HANDLE_VALUE, actionBuffer, dataBuffer);

                            try
                            {
                                if (errorCode != 0)
                                {
                                    throw new ExternalException(String.Format("WinVerifyTrust for signature index {0}", i), errorCode);
                                }

                                // Reads back the struct to pick up the hWVTStateData handle set by
                                // the VERIFY call.
                                data = dataBuffer.AsStructure();

                                IntPtr providerData = WinTrust.WTHelperProvDataFromStateData(data.hWVTStateData);
                                CRYPT_PROVIDER_DATA cryptProviderData = (CRYPT_PROVIDER_DATA)Marshal.PtrToStructure(providerData, typeof(CRYPT_PROVIDER_DATA));

                                for (Int32 j = 0; j < cryptProviderData.csSigners; j++)
                                {
                                    IntPtr signerPointer = WinTrust.WTHelperGetProvSignerFromChain(providerData, j, false, 0);
                                    CRYPT_PROVIDER_SGNR cryptProviderSigner = (CRYPT_PROVIDER_SGNR)Marshal.PtrToStructure(signerPointer, typeof(CRYPT_PROVIDER_SGNR));
                                    CMSG_SIGNER_INFO signerInfo = (CMSG_SIGNER_INFO)Marshal.PtrToStructure(cryptProviderSigner.psSigner, typeof(CMSG_SIGNER_INFO));

                                    String hashAlgorithmFriendlyName = null;
                                    // The OID is read as an ANSI string and turned into a friendly
                                    // name via Oid; with no OID the name stays null.
                                    if (signerInfo.HashAlgorithm.pszObjId != IntPtr.Zero)
                                    {
                                        String hashOID = Marshal.PtrToStringAnsi(signerInfo.HashAlgorithm.pszObjId);
                                        if (hashOID != null) hashAlgorithmFriendlyName = new Oid(hashOID).FriendlyName;
                                    }

                                    // A time is taken only when both the high and low halves of
                                    // sftVerifyAsOf differ from the provider's system time;
                                    // otherwise default(DateTime). The two 32-bit halves form one
                                    // FILETIME, and the UInt32 cast stops a negative low half from
                                    // sign-extending over the high bits. For example, high 1 and
                                    // low 0 give 4294967296 intervals of 100 ns after 1601.
                                    DateTime signingTimestamp = cryptProviderSigner.sftVerifyAsOf.dwHighDateTime != cryptProviderData.sftSystemTime.dwHighDateTime &&
                                        cryptProviderSigner.sftVerifyAsOf.dwLowDateTime != cryptProviderData.sftSystemTime.dwLowDateTime ?
                                        DateTime.FromFileTime(((long)cryptProviderSigner.sftVerifyAsOf.dwHighDateTime << 32) | (UInt32)cryptProviderSigner.sftVerifyAsOf.dwLowDateTime) :
                                        default(DateTime);

                                    // Index 0 of this signer's chain is taken as the signing
                                    // certificate.
                                    CRYPT_PROVIDER_CERT cryptProviderCertificate = (CRYPT_PROVIDER_CERT)Marshal.PtrToStructure(WinTrust.WTHelperGetProvCertFromChain(signerPointer, 0), typeof(CRYPT_PROVIDER_CERT));

                                    // A zero cbStruct is skipped, so a signer may add no entry.
                                    if (cryptProviderCertificate.cbStruct > 0)
                                    {
                                        X509Certificate2 certificate = new X509Certificate2(cryptProviderCertificate.pCert);

                                        results.Add(new SigningInfo(certificate, signingTimestamp, hashAlgorithmFriendlyName));
                                    }
                                }
                            }
                            finally
                            {
                                // Runs even when verification failed or reading the data threw,
                                // releasing the state that VERIFY opened; its result is ignored.
                                data.dwStateAction = WTD_STATEACTION.CLOSE;
                                dataBuffer.Update(ref data);

                                WinTrust.WinVerifyTrust(Global.INVALID_HANDLE_VALUE, actionBuffer, dataBuffer);
                            }
                        }
                    }
                }
            }

            // Entries are ordered by signature index, then by signer within each signature.
            return results;
        }
    }
}
