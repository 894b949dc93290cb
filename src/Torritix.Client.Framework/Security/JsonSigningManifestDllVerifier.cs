using System.IO;
using System.Reflection;

namespace Torritix.Client.Framework.Security
{
    /// <summary>
    /// Reads an update manifest: JSON that a signed DLL holds as an embedded resource, so that the
    /// DLL's Authenticode signature covers it. The DLL must pass <see cref="PeAuthenticodeVerifier"/>.
    /// </summary>
    public class JsonSigningManifestDllVerifier
    {
        private readonly string _resourceName;

        /// <param name="resourceName">The name of the manifest's resource in the DLL.</param>
        public JsonSigningManifestDllVerifier(string resourceName)
        {
            _resourceName = resourceName;
        }

        /// <summary>
        /// Returns the manifest's JSON; null when the DLL is refused or holds no such resource, with
        /// the reason in <paramref name="refusal"/>.
        /// </summary>
        public string ReadManifest(string file, string[] certificateStores, string[] validCertificateHashes, out string refusal)
        {
            refusal = new PeAuthenticodeVerifier().GetRefusal(file, certificateStores, validCertificateHashes);
            if (refusal != null)
            {
                return null;
            }

            // Loaded from its bytes: each read sees the file as it is now. The DLL holds no code.
            using (Stream resource = Assembly.Load(File.ReadAllBytes(file)).GetManifestResourceStream(_resourceName))
            {
                if (resource == null)
                {
                    refusal = "it holds no resource " + _resourceName;
                    return null;
                }

                using (var reader = new StreamReader(resource))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
