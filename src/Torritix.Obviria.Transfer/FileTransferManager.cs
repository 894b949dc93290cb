using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.Obviria.Transfer
{
    internal sealed class FileTransferManager : IFileTransferManager
    {
        private readonly List<FileTransferOperation> _Operations = new List<FileTransferOperation>();

        public string AppId { get; }

        public FileTransferManager(string appId)
        {
            AppId = appId;
        }

        public Task<IFileTransferOperation> CreateOperationAsync(Uri source, string destinationPath, IProgress<IFileTransferOperation> progress)
        {
            var operation = new FileTransferOperation(source, destinationPath, progress);
            lock (_Operations)
            {
                _Operations.Add(operation);
            }
            return Task.FromResult<IFileTransferOperation>(operation);
        }

        public void Dispose()
        {
            lock (_Operations)
            {
                foreach (var operation in _Operations)
                {
                    if (operation.TransferStatus == TransferOperationStatus.Pending || operation.TransferStatus == TransferOperationStatus.Running)
                    {
                        operation.Cancel();
                    }
                }
                _Operations.Clear();
            }
        }
    }
}
