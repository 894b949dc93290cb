using System;
using System.Runtime.InteropServices;
using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;

namespace Torritix.Obviria.Interop
{
    /// <summary>
    /// Declarations of wintrust.dll (Authenticode verification), as wintrust.h lays them out.
    /// </summary>
    public static class WinTrust
    {
        private const string WINTRUST = "wintrust.dll";

        [DllImport(WINTRUST, ExactSpelling = true, SetLastError = false)]
        public static extern Int32 WinVerifyTrust(IntPtr hwnd, IntPtr pgActionID, IntPtr pWVTData);

        [DllImport(WINTRUST, ExactSpelling = true)]
        public static extern IntPtr WTHelperProvDataFromStateData(IntPtr hStateData);

        [DllImport(WINTRUST, ExactSpelling = true)]
        public static extern IntPtr WTHelperGetProvSignerFromChain(IntPtr pProvData, Int32 idxSigner, [MarshalAs(UnmanagedType.Bool)] bool fCounterSigner, Int32 idxCounterSigner);

        [DllImport(WINTRUST, ExactSpelling = true)]
        public static extern IntPtr WTHelperGetProvCertFromChain(IntPtr pSgnr, Int32 idxCert);
    }

    public enum WTD_UI : int
    {
        NONE = 2
    }

    public enum WTD_REVOKE : int
    {
        WHOLECHAIN = 1
    }

    public enum WTD_UNION_CHOICE : int
    {
        FILE = 1
    }

    public enum WTD_STATEACTION : int
    {
        IGNORE = 0,
        VERIFY = 1,
        CLOSE = 2
    }

    [Flags]
    public enum WTD_PROV : int
    {
        CACHE_ONLY_URL_RETRIEVAL = 0x00001000
    }

    public enum WTD_UICONTEXT : int
    {
        EXECUTE = 0
    }

    [Flags]
    public enum WSS : int
    {
        VERIFY_SPECIFIC = 0x00000001,
        GET_SECONDARY_SIG_COUNT = 0x00000002
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINTRUST_FILE_INFO
    {
        public Int32 cbStruct;
        public IntPtr pcwszFilePath;
        public IntPtr hFile;
        public IntPtr pgKnownSubject;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINTRUST_SIGNATURE_SETTINGS
    {
        public Int32 cbStruct;
        public Int32 dwIndex;
        public WSS dwFlags;
        public Int32 cSecondarySigs;
        public Int32 dwVerifiedSigIndex;
        public IntPtr pCryptoPolicy;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WINTRUST_DATA
    {
        public Int32 cbStruct;
        public IntPtr pPolicyCallbackData;
        public IntPtr pSIPClientData;
        public WTD_UI dwUIChoice;
        public WTD_REVOKE fdwRevocationChecks;
        public WTD_UNION_CHOICE dwUnionChoice;
        public IntPtr pFile;
        public WTD_STATEACTION dwStateAction;
        public IntPtr hWVTStateData;
        public IntPtr pwszURLReference;
        public WTD_PROV dwProvFlags;
        public WTD_UICONTEXT dwUIContext;
        public IntPtr pSignatureSettings;
    }

    /// <summary>
    /// The leading fields of CRYPT_PROVIDER_DATA, up to the system time.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_PROVIDER_DATA
    {
        public Int32 cbStruct;
        public IntPtr pWintrustData;
        public Int32 fOpenedFile;
        public IntPtr hWndParent;
        public IntPtr pgActionID;
        public IntPtr hProv;
        public Int32 dwError;
        public Int32 dwRegSecuritySettings;
        public Int32 dwRegPolicySettings;
        public IntPtr psPfns;
        public Int32 cdwTrustStepErrors;
        public IntPtr padwTrustStepErrors;
        public Int32 chStores;
        public IntPtr pahStores;
        public Int32 dwEncoding;
        public IntPtr hMsg;
        public Int32 csSigners;
        public IntPtr pasSigners;
        public Int32 csProvPrivData;
        public IntPtr pasProvPrivData;
        public Int32 dwSubjectChoice;
        public IntPtr pPDSip;
        public IntPtr pszUsageOID;
        public Int32 fRecallWithState;
        public FILETIME sftSystemTime;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_PROVIDER_SGNR
    {
        public Int32 cbStruct;
        public FILETIME sftVerifyAsOf;
        public Int32 csCertChain;
        public IntPtr pasCertChain;
        public Int32 dwSignerType;
        public IntPtr psSigner;
        public Int32 dwError;
        public Int32 csCounterSigners;
        public IntPtr pasCounterSigners;
        public IntPtr pChainContext;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_INTEGER_BLOB
    {
        public Int32 cbData;
        public IntPtr pbData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_ALGORITHM_IDENTIFIER
    {
        public IntPtr pszObjId;
        public CRYPT_INTEGER_BLOB Parameters;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CMSG_SIGNER_INFO
    {
        public Int32 dwVersion;
        public CRYPT_INTEGER_BLOB Issuer;
        public CRYPT_INTEGER_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
        public CRYPT_ALGORITHM_IDENTIFIER HashEncryptionAlgorithm;
        public CRYPT_INTEGER_BLOB EncryptedHash;
        public CRYPT_INTEGER_BLOB AuthAttrs;
        public CRYPT_INTEGER_BLOB UnauthAttrs;
    }

    /// <summary>
    /// The leading fields of CRYPT_PROVIDER_CERT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CRYPT_PROVIDER_CERT
    {
        public Int32 cbStruct;
        public IntPtr pCert;
    }
}
