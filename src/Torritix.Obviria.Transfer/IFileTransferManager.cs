using System;
using System.Threading.Tasks;

namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// Creates the downloads of one application; disposing it cancels those still running.
    /// </summary>
    public interface IFileTransferManager : IDisposable
    {
        Task<IFileTransferOperation> CreateOperationAsync(Uri source, string destinationPath, IProgress<IFileTransferOperation> progress);
    }
}
