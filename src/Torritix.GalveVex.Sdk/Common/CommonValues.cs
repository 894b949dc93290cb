namespace Torritix.GalveVex.Sdk.Common
{
    /// <summary>
    /// Values the agent programs share.
    /// </summary>
    public static class CommonValues
    {
        /// <summary>
        /// Local machine certificate store that holds the signers of the agents' plugins.
        /// </summary>
        public const string TorritixTrustCertificateStore = "Trust";

        /// <summary>
        /// SHA-1 hashes of the certificates whose signed plugins the agents load: the project's
        /// test signing certificate (src/Torritix.Client.Framework/build/TestSigning.cer).
        /// </summary>
        public static readonly string[] ValidCertificateHashes =
        {
            "B0B4DD3A7851B17DB18FF2C3C1573314FEB89CA7"
        };
    }
}
