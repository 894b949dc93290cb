using System;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Client.Framework.Common;
using Torritix.GalveVex.Sdk.Common.Identifiers;

namespace Torritix.GalveVex.Sdk.Common.PluginInterfaces
{
    /// <summary>Files kept protected for a time, under an id.</summary>
    public interface ISecureFileStorePlugin : IFrameworkPlugin
    {
        /// <summary>Takes a copy of the file and keeps it for the retention time.</summary>
        Task StoreFileAsync(SecureFileId id, string filePath, TimeSpan retention, CancellationToken ct);

        /// <summary>Writes the kept file into a temporary file for the client; returns its path and when the kept file expires.</summary>
        Task<(string FilePath, DateTimeOffset Expiration)> RetrieveFileAsync(SecureFileId id, ClientAppId clientAppId, CancellationToken ct);

        Task RemoveFileAsync(SecureFileId id, CancellationToken ct);
    }
}
